/*
 * Runs each layout command by the name of its Module method against the root's button, label and
 * check box, then checks their bounds. Invoke binds the named static method to an EditorCommand
 * delegate and passes it the fixture's editor. Select builds a selection with a chosen primary
 * component, and the align and size cases show the label following that primary. Before a command,
 * hostInts[1] is reset so the test can tell whether the command reported a change.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

// The layout commands as the editor's members invoke them through the host's menu service.
public unsafe class LayoutCommandTests : EditorFixture
{
    /// <summary>
    /// Matches the signature of the Module command methods, so CreateDelegate can bind each of them
    /// by name.
    /// </summary>
    private delegate void EditorCommand(CFormEditorEx* editor);

    /// <summary>
    /// GetMethod looks up a public method by name, so a misspelled member fails here before any
    /// command runs.
    /// </summary>
    private void Invoke(string member)
    {
        ((EditorCommand)System.Delegate.CreateDelegate(typeof(EditorCommand), typeof(Module).GetMethod(member)))(editor);
    }

    private void Select(object primary, params object[] others)
    {
        // The others replace the selection first; then primary is added, then made primary, so it
        // ends up both selected and the primary component.
        Selection.SetSelectedComponents(others);
        Selection.SetSelectedComponents(new[] { primary }, System.ComponentModel.Design.SelectionTypes.Add);
        Selection.SetSelectedComponents(new[] { primary }, System.ComponentModel.Design.SelectionTypes.Primary);
    }

    [Theory]
    [InlineData("AlignLeft", 16, 20, 60, 20, 160, 20, 60, 20)]
    [InlineData("AlignRight", 16, 20, 60, 20, 172, 20, 60, 20)]
    [InlineData("AlignTop", 16, 20, 60, 20, 16, 120, 60, 20)]
    [InlineData("AlignBottom", 16, 20, 60, 20, 16, 132, 60, 20)]
    [InlineData("AlignVerticalCenters", 16, 20, 60, 20, 166, 20, 60, 20)]
    [InlineData("AlignHorizontalCenters", 16, 20, 60, 20, 16, 126, 60, 20)]
    [InlineData("AlignToGrid", 13, 21, 61, 3, 16, 24, 61, 3)]
    [InlineData("SizeToGrid", 13, 21, 61, 3, 13, 21, 64, 8)]
    [InlineData("SizeToControl", 16, 20, 60, 20, 16, 20, 72, 32)]
    [InlineData("SizeToControlWidth", 16, 20, 60, 20, 16, 20, 72, 20)]
    [InlineData("SizeToControlHeight", 16, 20, 60, 20, 16, 20, 60, 32)]
    public void Align_and_size_commands_follow_the_primary_selection_or_the_grid(string member, int x, int y, int width, int height,
        int newX, int newY, int newWidth, int newHeight)
    {
        Control button = Control<Button>(), label = Control<Label>();
        // The reference lies on the grid, which leaves it in place for the grid commands too.
        button.Bounds = new Rectangle(160, 120, 72, 32);
        // Worked values against the reference at (160,120) with size 72×32. AlignRight gives
        // 232−60=172 and AlignBottom gives 152−20=132. Vertical centres give 196−30=166 and
        // horizontal centres give 136−10=126. In the grid cases here, 13,21 moves to 16,24 and
        // 61×3 grows to 64×8.
        label.Bounds = new Rectangle(x, y, width, height);
        Select(button, label);
        // Cleared after Select, so only the command's own report is checked.
        hostInts[1] = 0;

        Invoke(member);

        Assert.Equal(new Rectangle(newX, newY, newWidth, newHeight), label.Bounds);
        Assert.Equal(new Rectangle(160, 120, 72, 32), button.Bounds);
        // Each command leaves the second host int at 1.
        Assert.Equal(1, hostInts[1]);
    }

    [Theory]
    [InlineData("HorizSpaceConcatenate", false, 30, 60)]
    [InlineData("HorizSpaceIncrease", false, 48, 116)]
    [InlineData("HorizSpaceDecrease", false, 32, 84)]
    [InlineData("HorizSpaceMakeEqual", false, 50, 100)]
    [InlineData("VertSpaceConcatenate", true, 30, 60)]
    [InlineData("VertSpaceIncrease", true, 48, 116)]
    [InlineData("VertSpaceDecrease", true, 32, 84)]
    [InlineData("VertSpaceMakeEqual", true, 50, 100)]
    public void Spacing_commands_move_all_but_the_first_along_the_row(string member, bool vertical, int middle, int last)
    {
        // Along the axis: the first at 10 (length 20), the middle at 40 (30), the last at 100 (40).
        Control first = Control<Label>(), second = Control<CheckBox>(), third = Control<Button>();
        System.Func<int, int, Rectangle> place = (position, length) =>
            vertical ? new Rectangle(10, position, 20, length) : new Rectangle(position, 10, length, 20);
        // The bounds are set out of order and the selection is passed out of order, so the results
        // show the controls being ordered by their position along the axis.
        third.Bounds = place(100, 40);
        first.Bounds = place(10, 20);
        second.Bounds = place(40, 30);
        Select(second, third, first);

        Invoke(member);

        Assert.Equal(place(10, 20), first.Bounds);
        // Concatenate puts the middle at 10+20=30 and the last at 30+30=60. MakeEqual splits the
        // 40 free units between 10 and 140 into gaps of 20, giving 50 and 100. Increase and
        // Decrease shift each later control by 8 more per step: 40±8 and 100±16.
        Assert.Equal(place(middle, 30), second.Bounds);
        Assert.Equal(place(last, 40), third.Bounds);
    }

    [Theory]
    [InlineData("CenterHorizontally", false)]
    [InlineData("CenterVertically", true)]
    public void Center_commands_centre_the_selection_as_one_block(string member, bool vertical)
    {
        Control label = Control<Label>(), button = Control<Button>();
        label.Bounds = new Rectangle(10, 10, 20, 20);
        button.Bounds = new Rectangle(50, 30, 40, 30);
        Select(button, label);

        Invoke(member);

        // The block is 80 wide and 50 high.
        Point start = vertical ? new Point(10, (Root.ClientSize.Height - 50) / 2) : new Point((Root.ClientSize.Width - 80) / 2, 10);
        Assert.Equal(start, label.Location);
        // The button keeps its offset within the block, 40 across and 20 down from the label.
        Assert.Equal(new Point(start.X + 40, start.Y + 20), button.Location);
    }

    [Fact]
    public void Too_few_controls_change_nothing()
    {
        Control button = Control<Button>();
        Rectangle bounds = button.Bounds;
        // The root is never one of the controls acted on.
        Select(button, Root);
        hostInts[1] = 0;

        // With the root left out only one control remains, so neither an align command nor a
        // spacing command moves it.
        Invoke("AlignLeft");
        Invoke("HorizSpaceConcatenate");

        Assert.Equal(bounds, button.Bounds);
        // Nor is a change reported: the second host int stays at 0.
        Assert.Equal(0, hostInts[1]);
    }
}
