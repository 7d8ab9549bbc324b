/*
 * Tests the form editor's Module commands against a live designer host. A shared fixture builds a
 * FormEditor, a block of two host ints, and the native editor wired to both. Each test drives the
 * editor through Module calls, then checks the host's root form, its selection or those ints.
 * Root, Selection and Control<T> all read through formEditor.host, so a test sees exactly what the
 * editor changed. xUnit builds a fresh fixture for each test and disposes its FormEditor
 * afterwards.
 */
using System.ComponentModel.Design;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// The editor as the start creates and joins it.
public abstract unsafe class EditorFixture : System.IDisposable
{
    /// <summary>
    /// Field initializers run before the constructor body, so this exists by the time it is handed
    /// to Start.CreateEditor.
    /// </summary>
    protected readonly FormDesigner.FormEditor formEditor = Start.CreateFormEditor();
    /// <summary>
    /// Two ints the editor writes into: index 0 after a selection change and index 1 after a
    /// component change, as the listener test shows.
    /// </summary>
    protected readonly int* hostInts = (int*)Module.AllocateMemory(8);
    private protected readonly CFormEditorEx* editor;

    protected EditorFixture()
    {
        // Both ints are zeroed before the editor is created, so later assertions start from known
        // values rather than whatever the allocation held.
        hostInts[0] = 0;
        hostInts[1] = 0;
        editor = Start.CreateEditor(formEditor, hostInts);
    }

    public void Dispose()
    {
        formEditor.Dispose();
    }

    protected Form Root
    {
        get { return (Form)formEditor.host.RootComponent; }
    }

    protected ISelectionService Selection
    {
        get { return (ISelectionService)formEditor.host.GetService(typeof(ISelectionService)); }
    }

    /// <summary>
    /// Single() throws unless the root holds exactly one direct child of type T, which lets each
    /// test name a control by its type alone.
    /// </summary>
    protected Control Control<T>()
    {
        return Root.Controls.OfType<T>().Cast<Control>().Single();
    }
}

public unsafe class EditorTests : EditorFixture
{
    [Fact]
    public void ResizeSelectedControlsToText_sizes_controls_to_their_text_and_skips_the_rest()
    {
        Control checkBox = Control<CheckBox>();
        // Created after the editor: not in its tree of CControls.
        Control outside = (Control)formEditor.host.CreateComponent(typeof(Button));
        outside.Text = "A long text outside the tree";
        Root.Controls.Add(outside);
        // Sizes are captured before the command so the test can show that the root and the outside
        // button stay unchanged.
        System.Drawing.Size rootSize = Root.Size, outsideSize = outside.Size;
        System.Drawing.Size textSize;
        // The text is measured with the check box's own font, which is the measure the expected
        // ClientSize is built from.
        using (System.Drawing.Graphics graphics = checkBox.CreateGraphics())
        {
            textSize = graphics.MeasureString(checkBox.Text, checkBox.Font).ToSize();
        }

        // The root and the outside button are selected along with the check box to show that both
        // are skipped.
        Selection.SetSelectedComponents(new object[] { Root, checkBox, outside });
        Module.ResizeSelectedControlsToText(editor);
        // A second run keeps the size: both sides come from the text alone.
        Module.ResizeSelectedControlsToText(editor);

        // The expected client size is the measured text plus 18 in width and 20 in height; for
        // example, a text of 40×13 gives 58×33.
        Assert.Equal(new System.Drawing.Size(textSize.Width + 18, textSize.Height + 20), checkBox.ClientSize);
        Assert.Equal(rootSize, Root.Size);
        Assert.Equal(outsideSize, outside.Size);
    }

    [Fact]
    public void ToggleGridVisibility_hides_then_shows_the_grid()
    {
        // RunInitializer sets gridVisible to true, as ModuleTests shows, so the first toggle below
        // hides the grid.
        Module.RunInitializer();
        System.ComponentModel.PropertyDescriptorCollection properties = System.ComponentModel.TypeDescriptor.GetProperties(Root);

        Module.ToggleGridVisibility(editor);
        // The toggle writes through the root's property descriptors, and both DrawGrid and
        // SnapToGrid follow the same flag.
        Assert.Equal(false, properties["DrawGrid"].GetValue(Root));
        Assert.Equal(false, properties["SnapToGrid"].GetValue(Root));

        Module.ToggleGridVisibility(editor);
        Assert.Equal(true, properties["DrawGrid"].GetValue(Root));
        Assert.Equal(true, properties["SnapToGrid"].GetValue(Root));

        // An unknown name sets nothing and still closes the transaction.
        Module.SetRootComponentProperty(editor, "NoSuchProperty", 1);
        Assert.False(formEditor.host.InTransaction);
    }

    [Fact]
    public void GetSelectionState_reports_the_form_alone_or_the_count()
    {
        Selection.SetSelectedComponents(new object[] { Root });
        // A selection holding only the root reports 1.
        Assert.Equal(1, Module.GetSelectionState(editor));

        Selection.SetSelectedComponents(new object[] { Control<Button>(), Control<Label>() });
        // Two controls without the root report 4.
        Assert.Equal(4, Module.GetSelectionState(editor));

        *(byte*)((nint)editor + 0x8C) = 0;
        // Once the byte at offset 0x8C of the editor is cleared, the state reads 0 even though the
        // selection is unchanged.
        Assert.Equal(0, Module.GetSelectionState(editor));
    }

    [Fact]
    public void The_listener_fills_the_host_ints_and_registers_Revert()
    {
        Control button = Control<Button>();
        Selection.SetSelectedComponents(new object[] { button });
        // Selecting a single button makes the listener write 3 to the first int and leave the
        // second at 0.
        Assert.Equal(3, hostInts[0]);
        Assert.Equal(0, hostInts[1]);

        // The Text change goes through the property descriptor rather than the setter, so the
        // designer host is told of it; the second int then reads 1.
        System.ComponentModel.TypeDescriptor.GetProperties(button)["Text"].SetValue(button, "Apply");
        Assert.Equal(1, hostInts[1]);

        Assert.NotNull(((IMenuCommandService)formEditor.host.GetService(typeof(IMenuCommandService))).FindCommand(FormDesigner.FormMenuCommands.Revert));
    }

    [Fact]
    public void OnSize_gives_the_FormEditor_the_new_size()
    {
        // The second argument is 0 here, and the last two give the new width and height.
        Module.OnSize(editor, 0, 320, 240);

        Assert.Equal(new System.Drawing.Size(320, 240), formEditor.Size);
    }
}
