// The start: the part of the native host program that loaded the module and created its editor.
// That program is not here, so this does what it did: load the module, make the designer with a
// form to edit, create the CFormEditorEx and join it, and show it in a window.
internal static class Start
{
    [System.STAThread]
    private static unsafe void Main()
    {
        Module.DllMain(null, 1, null);
        Module.RunInitializer();

        FormDesigner.FormEditor formEditor = CreateFormEditor();
        // The host's two ints: the selection state and the modified flag.
        int* hostInts = (int*)Module.AllocateMemory(8);
        hostInts[0] = 0;
        hostInts[1] = 0;
        System.Windows.Forms.Application.Run(new EditorWindow(formEditor, hostInts));
    }

    // A designer whose root form holds a few controls of different kinds and sizes.
    internal static FormDesigner.FormEditor CreateFormEditor()
    {
        FormDesigner.FormEditor formEditor = new FormDesigner.FormEditor();
        System.Windows.Forms.Form form = (System.Windows.Forms.Form)formEditor.host.RootComponent;
        form.Text = "Designed form";
        AddControl(formEditor, typeof(System.Windows.Forms.Label), "Name:", 16, 20, 60, 20);
        AddControl(formEditor, typeof(System.Windows.Forms.TextBox), "", 90, 16, 150, 24);
        AddControl(formEditor, typeof(System.Windows.Forms.CheckBox), "Remember me", 24, 64, 90, 24);
        AddControl(formEditor, typeof(System.Windows.Forms.Button), "OK", 160, 120, 75, 30);
        return formEditor;
    }

    private static void AddControl(FormDesigner.FormEditor formEditor, System.Type type, string text, int x, int y, int width, int height)
    {
        System.Windows.Forms.Control control = (System.Windows.Forms.Control)formEditor.host.CreateComponent(type);
        control.Text = text;
        control.SetBounds(x, y, width, height);
        ((System.Windows.Forms.Control)formEditor.host.RootComponent).Controls.Add(control);
    }

    // Creates the editor and joins it to the designer, as the host did before any command ran.
    internal static unsafe CFormEditorEx* CreateEditor(FormDesigner.FormEditor formEditor, int* hostInts)
    {
        CFormEditorEx* editor = (CFormEditorEx*)Module.AllocateMemory(0xF4);
        for (int offset = 0; offset < 0xF4; offset += 4)
        {
            *(int*)((nint)editor + offset) = 0;
        }

        Module.SetHandleTarget(Module.InitializeHandle((EditorHandle*)((nint)editor + 120)), formEditor);
        CControl* root = CreateControl((System.Windows.Forms.Control)formEditor.host.RootComponent);
        Module.MarkControlAsForm(null, root);
        *(int*)((nint)editor + 92) = (int)root;

        FormDesignerListener listener = new FormDesignerListener();
        Module.SetHandleTarget(Module.InitializeHandle((ListHandle*)((nint)editor + 124)), listener);
        listener.Attach(editor, formEditor.host);
        Module.SetHostPointers(editor, hostInts, hostInts + 1);
        *(int*)((nint)editor + 0x94 + 32) = formEditor.Handle.ToInt32();
        *(byte*)((nint)editor + 0x8C) = 1;
        return editor;
    }

    // A CControl for control and, in its child vector, one for each control under it.
    private static unsafe CControl* CreateControl(System.Windows.Forms.Control control)
    {
        CControl* result = (CControl*)Module.AllocateMemory(0x18);
        Module.SetHandleTarget(Module.InitializeHandle((ObjectHandle*)result), control);
        Module.SetHandleTarget(Module.InitializeHandle((TableHandle*)((nint)result + 0x14)), new System.Collections.Hashtable());
        Module.AllocateByteVector((ByteVector*)((nint)result + 4), (uint)control.Controls.Count);
        foreach (System.Windows.Forms.Control child in control.Controls)
        {
            *(int*)*(int*)((nint)result + 12) = (int)CreateControl(child);
            *(int*)((nint)result + 12) += 4;
        }

        return result;
    }
}
