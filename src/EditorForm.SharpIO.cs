/// <summary>
/// Connects Windows Forms designer services to a native form editor. Attach stores the unmanaged
/// CFormEditorEx pointer, subscribes to component-change and selection-change events, and registers
/// a Revert menu command. Each change handler passes the stored pointer and event args to the
/// matching Module function, and does nothing while the pointer is null. OnRevert has an empty
/// body.
/// </summary>
internal class FormDesignerListener
{
    public unsafe CFormEditorEx* FormEditor;

    public unsafe void OnSelectionChanged(object sender, System.EventArgs e)
    {
        // Events that arrive before Attach has stored a pointer are dropped rather than forwarded.
        if (FormEditor != null)
        {
            Module.OnSelectionChanged(FormEditor, e);
        }
    }

    public unsafe void OnComponentChanged(object sender, System.ComponentModel.Design.ComponentChangedEventArgs e)
    {
        if (FormEditor != null)
        {
            Module.OnComponentChanged(FormEditor, e);
        }
    }

    public void OnRevert(object sender, System.EventArgs e)
    {
    }

    public unsafe void Attach(CFormEditorEx* formEditor, System.ComponentModel.Design.IDesignerHost host)
    {
        System.ComponentModel.Design.MenuCommand menuCommand;
        System.ComponentModel.Design.IMenuCommandService iMenuCommandService;
        System.ComponentModel.Design.ISelectionService iSelectionService = null;
        System.ComponentModel.Design.IComponentChangeService iComponentChangeService = null;
        // The pointer is stored before subscribing, so any event raised after subscription already
        // sees the editor.
        FormEditor = formEditor;
        iComponentChangeService = (System.ComponentModel.Design.IComponentChangeService)
            host.GetService(typeof(System.ComponentModel.Design.IComponentChangeService));
        iSelectionService = (System.ComponentModel.Design.ISelectionService)
            host.GetService(typeof(System.ComponentModel.Design.ISelectionService));
        iMenuCommandService = (System.ComponentModel.Design.IMenuCommandService)
            host.GetService(typeof(System.ComponentModel.Design.IMenuCommandService));
        // GetService results are cast without null checks, so a host lacking one of these services
        // throws here.
        iComponentChangeService.ComponentChanged += new System.ComponentModel.Design.ComponentChangedEventHandler(OnComponentChanged);
        iSelectionService.SelectionChanged += new System.EventHandler(OnSelectionChanged);
        menuCommand = new System.ComponentModel.Design.MenuCommand(new System.EventHandler(OnRevert),
            FormDesigner.FormMenuCommands.Revert);
        iMenuCommandService.AddCommand(menuCommand);
    }

    public unsafe FormDesignerListener()
    {
        // The handlers stay no-ops until Attach supplies an editor.
        FormEditor = null;
    }
}
