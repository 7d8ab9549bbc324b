// The host's editor window: it holds the FormEditor, offers every editor command in its Format menu,
// shows the host's two ints in its status bar and passes its size on to Module.OnSize.
internal unsafe class EditorWindow : System.Windows.Forms.Form
{
    /// <summary>
    /// Matches the Module command methods, each of which takes the native editor pointer; Add binds
    /// one of them to a menu item.
    /// </summary>
    private delegate void EditorCommand(CFormEditorEx* editor);

    /// <summary>
    /// Created by Start.CreateEditor and passed to every command and to Module.OnSize.
    /// </summary>
    private readonly CFormEditorEx* editor;
    /// <summary>
    /// Two ints owned outside the window: [0] is shown as the selection state, and [1] marks the
    /// form as modified when nonzero. Start.CreateEditor hands their addresses to the module
    /// through SetHostPointers.
    /// </summary>
    private readonly int* hostInts;
    private readonly System.Windows.Forms.ToolStripMenuItem format = new System.Windows.Forms.ToolStripMenuItem("Format");
    private readonly System.Windows.Forms.ToolStripStatusLabel status = new System.Windows.Forms.ToolStripStatusLabel();

    public EditorWindow(FormDesigner.FormEditor formEditor, int* hostInts)
    {
        this.hostInts = hostInts;
        Text = "Form editor";
        Size = new System.Drawing.Size(640, 480);
        // The panel stands for the editor's own window; the FormEditor is its embedded child.
        System.Windows.Forms.Panel panel = new System.Windows.Forms.Panel();
        panel.Dock = System.Windows.Forms.DockStyle.Fill;
        panel.Controls.Add(formEditor);
        System.Windows.Forms.MenuStrip menu = new System.Windows.Forms.MenuStrip();
        menu.Items.Add(format);
        System.Windows.Forms.StatusStrip statusStrip = new System.Windows.Forms.StatusStrip();
        statusStrip.Items.Add(status);
        Controls.Add(panel);
        Controls.Add(menu);
        Controls.Add(statusStrip);
        MainMenuStrip = menu;

        // Must come before the OnSize call at the end of the constructor, which passes editor.
        editor = Start.CreateEditor(formEditor, hostInts);
        Add("Align Left", Module.AlignLeft);
        Add("Align Right", Module.AlignRight);
        Add("Align Top", Module.AlignTop);
        Add("Align Bottom", Module.AlignBottom);
        Add("Align Horizontal Centers", Module.AlignHorizontalCenters);
        Add("Align Vertical Centers", Module.AlignVerticalCenters);
        Add("Align to Grid", Module.AlignToGrid);
        Add("Make Same Size", Module.SizeToControl);
        Add("Make Same Width", Module.SizeToControlWidth);
        Add("Make Same Height", Module.SizeToControlHeight);
        Add("Size to Grid", Module.SizeToGrid);
        Add("Horizontal Spacing: Increase", Module.HorizSpaceIncrease);
        Add("Horizontal Spacing: Decrease", Module.HorizSpaceDecrease);
        Add("Horizontal Spacing: Make Equal", Module.HorizSpaceMakeEqual);
        Add("Horizontal Spacing: Remove", Module.HorizSpaceConcatenate);
        Add("Vertical Spacing: Increase", Module.VertSpaceIncrease);
        Add("Vertical Spacing: Decrease", Module.VertSpaceDecrease);
        Add("Vertical Spacing: Make Equal", Module.VertSpaceMakeEqual);
        Add("Vertical Spacing: Remove", Module.VertSpaceConcatenate);
        Add("Center Horizontally", Module.CenterHorizontally);
        Add("Center Vertically", Module.CenterVertically);
        Add("Resize to Text", Module.ResizeSelectedControlsToText);
        Add("Toggle Grid", Module.ToggleGridVisibility);

        // Resize reports only later changes, so the call after it gives the module the panel's
        // starting client size.
        panel.Resize += (sender, e) => Module.OnSize(editor, 0, panel.ClientSize.Width, panel.ClientSize.Height);
        Module.OnSize(editor, 0, panel.ClientSize.Width, panel.ClientSize.Height);
        // The host reads its two ints whenever it is idle.
        System.Windows.Forms.Application.Idle += ShowHostInts;
    }

    private void Add(string text, EditorCommand command)
    {
        // The handler reads the editor field when the item is clicked, so every item acts on the
        // one native editor.
        format.DropDownItems.Add(text, null, (sender, e) => command(editor));
    }

    private void ShowHostInts(object sender, System.EventArgs e)
    {
        // For the ints 3 and 1 this reads "Selection state: 3   Modified"; for 3 and 0 the suffix
        // is left off.
        string text = "Selection state: " + hostInts[0] + (hostInts[1] != 0 ? "   Modified" : "");
        // The label is set only when the text changes, not at every idle event.
        if (status.Text != text)
        {
            status.Text = text;
        }
    }

    protected override void OnFormClosed(System.Windows.Forms.FormClosedEventArgs e)
    {
        // Application.Idle is a static event; without this line the closed window stays referenced
        // and its handler keeps reading hostInts.
        System.Windows.Forms.Application.Idle -= ShowHostInts;
        base.OnFormClosed(e);
    }
}
