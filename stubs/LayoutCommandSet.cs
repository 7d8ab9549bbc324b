// Stand-in for the form designer's layout commands. .NET's form designer adds handlers for the
// StandardCommands that Module's Align..., SizeTo..., ...Space... and Center... members invoke;
// Mono's System.Design has none, so these are added to the host's menu command service here.
using System.ComponentModel.Design;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

internal class LayoutCommandSet
{
    // New bounds of the selected controls, in the order of the selection, from their bounds now.
    private delegate void GroupRule(Rectangle[] bounds, Control reference, Size grid);

    // New bounds of one control.
    private delegate Rectangle Rule(Rectangle bounds, Rectangle reference, Size grid);

    // New bounds of a row of controls sorted by X, the vertical commands working on flipped bounds.
    private delegate void SpacingRule(Rectangle[] row, int step);

    private readonly IDesignerHost host;
    private readonly IMenuCommandService menuCommandService;

    private LayoutCommandSet(IDesignerHost host, IMenuCommandService menuCommandService)
    {
        this.host = host;
        this.menuCommandService = menuCommandService;
    }

    public static void Add(IDesignerHost host, IMenuCommandService menuCommandService)
    {
        LayoutCommandSet set = new LayoutCommandSet(host, menuCommandService);
        set.Add(StandardCommands.AlignLeft, 2, Each((b, r, g) => { b.X = r.X; return b; }));
        set.Add(StandardCommands.AlignRight, 2, Each((b, r, g) => { b.X = r.Right - b.Width; return b; }));
        set.Add(StandardCommands.AlignTop, 2, Each((b, r, g) => { b.Y = r.Y; return b; }));
        set.Add(StandardCommands.AlignBottom, 2, Each((b, r, g) => { b.Y = r.Bottom - b.Height; return b; }));
        set.Add(StandardCommands.AlignVerticalCenters, 2, Each((b, r, g) => { b.X = r.X + (r.Width - b.Width) / 2; return b; }));
        set.Add(StandardCommands.AlignHorizontalCenters, 2, Each((b, r, g) => { b.Y = r.Y + (r.Height - b.Height) / 2; return b; }));
        set.Add(StandardCommands.AlignToGrid, 1, Each((b, r, g) => new Rectangle(Round(b.X, g.Width), Round(b.Y, g.Height), b.Width, b.Height)));
        set.Add(StandardCommands.SizeToGrid, 1, Each((b, r, g) => new Rectangle(b.X, b.Y,
            System.Math.Max(g.Width, Round(b.Width, g.Width)), System.Math.Max(g.Height, Round(b.Height, g.Height)))));
        set.Add(StandardCommands.SizeToControl, 2, Each((b, r, g) => new Rectangle(b.Location, r.Size)));
        set.Add(StandardCommands.SizeToControlWidth, 2, Each((b, r, g) => { b.Width = r.Width; return b; }));
        set.Add(StandardCommands.SizeToControlHeight, 2, Each((b, r, g) => { b.Height = r.Height; return b; }));
        foreach (bool vertical in new[] { false, true })
        {
            set.Add(vertical ? StandardCommands.VertSpaceConcatenate : StandardCommands.HorizSpaceConcatenate, 2, Spacing(vertical, (row, step) =>
            {
                for (int k = 1; k < row.Length; k++)
                {
                    row[k].X = row[k - 1].Right;
                }
            }));
            set.Add(vertical ? StandardCommands.VertSpaceIncrease : StandardCommands.HorizSpaceIncrease, 2, Spacing(vertical, (row, step) =>
            {
                for (int k = 1; k < row.Length; k++)
                {
                    row[k].X += k * step;
                }
            }));
            set.Add(vertical ? StandardCommands.VertSpaceDecrease : StandardCommands.HorizSpaceDecrease, 2, Spacing(vertical, (row, step) =>
            {
                for (int k = 1; k < row.Length; k++)
                {
                    row[k].X -= k * step;
                }
            }));
            set.Add(vertical ? StandardCommands.VertSpaceMakeEqual : StandardCommands.HorizSpaceMakeEqual, 3, Spacing(vertical, (row, step) =>
            {
                // The first and last stay; the space between them is shared out evenly.
                int gap = (row[row.Length - 1].Right - row[0].X - row.Sum(b => b.Width)) / (row.Length - 1);
                for (int k = 1; k < row.Length - 1; k++)
                {
                    row[k].X = row[k - 1].Right + gap;
                }
            }));
            set.Add(vertical ? StandardCommands.CenterVertically : StandardCommands.CenterHorizontally, 1, Center(vertical));
        }
    }

    private static int Round(int value, int step)
    {
        return (int)System.Math.Round((double)value / step) * step;
    }

    private static Rectangle Flip(Rectangle bounds)
    {
        return new Rectangle(bounds.Y, bounds.X, bounds.Height, bounds.Width);
    }

    private static GroupRule Each(Rule rule)
    {
        return (bounds, reference, grid) =>
        {
            for (int i = 0; i < bounds.Length; i++)
            {
                bounds[i] = rule(bounds[i], reference.Bounds, grid);
            }
        };
    }

    private static GroupRule Spacing(bool vertical, SpacingRule rule)
    {
        return (bounds, reference, grid) =>
        {
            int[] order = Enumerable.Range(0, bounds.Length).OrderBy(i => vertical ? bounds[i].Y : bounds[i].X).ToArray();
            Rectangle[] row = order.Select(i => vertical ? Flip(bounds[i]) : bounds[i]).ToArray();
            rule(row, vertical ? grid.Height : grid.Width);
            for (int k = 0; k < order.Length; k++)
            {
                bounds[order[k]] = vertical ? Flip(row[k]) : row[k];
            }
        };
    }

    // The selection, as one block, is centred in its parent's client area.
    private static GroupRule Center(bool vertical)
    {
        return (bounds, reference, grid) =>
        {
            Rectangle block = bounds.Aggregate(Rectangle.Union);
            Size client = reference.Parent.ClientSize;
            Point offset = vertical ? new Point(0, (client.Height - block.Height) / 2 - block.Y)
                : new Point((client.Width - block.Width) / 2 - block.X, 0);
            for (int i = 0; i < bounds.Length; i++)
            {
                bounds[i].Offset(offset);
            }
        };
    }

    private void Add(CommandID command, int minimum, GroupRule rule)
    {
        // Each command is added always enabled and with no status handler, unlike the .NET
        // designer's layout commands, which disable themselves when too few controls are selected.
        // Here Run just returns without any change.
        menuCommandService.AddCommand(new MenuCommand((sender, e) => Run(minimum, rule), command));
    }

    // Acts on the selected controls other than the root, relative to the primary selection; with
    // fewer than minimum controls nothing changes.
    private void Run(int minimum, GroupRule rule)
    {
        ISelectionService selection = (ISelectionService)host.GetService(typeof(ISelectionService));
        Control[] controls = selection.GetSelectedComponents().OfType<Control>().Where(c => c != host.RootComponent).ToArray();
        Control reference = selection.PrimarySelection as Control;
        if (controls.Length < minimum || !controls.Contains(reference))
        {
            return;
        }

        System.ComponentModel.PropertyDescriptor gridSize = System.ComponentModel.TypeDescriptor.GetProperties(host.RootComponent)["GridSize"];
        Size grid = gridSize != null ? (Size)gridSize.GetValue(host.RootComponent) : new Size(8, 8);
        Rectangle[] bounds = controls.Select(c => c.Bounds).ToArray();
        rule(bounds, reference, grid);

        // One transaction, with every change through the property descriptors, so that the
        // component change service reports it.
        DesignerTransaction transaction = host.CreateTransaction("Layout");
        try
        {
            for (int i = 0; i < controls.Length; i++)
            {
                System.ComponentModel.PropertyDescriptorCollection properties = System.ComponentModel.TypeDescriptor.GetProperties(controls[i]);
                if (bounds[i].Location != controls[i].Location)
                {
                    properties["Location"].SetValue(controls[i], bounds[i].Location);
                }

                if (bounds[i].Size != controls[i].Size)
                {
                    properties["Size"].SetValue(controls[i], bounds[i].Size);
                }
            }
        }
        finally
        {
            transaction.Commit();
        }
    }
}
