/*
 * Tests Module functions that work on raw memory and window state, without a designer fixture.
 * Each test lays out the bytes a function reads, using AllocateMemory and fixed offsets, calls the
 * function, then reads the result back at those same offsets.
 */
using System.Collections;
using System.Resources;
using Xunit;

public unsafe class ModuleTests
{
    [Fact]
    public void MarkControlAsForm_makes_a_control_a_form()
    {
        // The control is 0x18 bytes long, with a handle at offset 0x14 that must point at a
        // Hashtable before IsFormControl can read the mark.
        CControl* control = (CControl*)Module.AllocateMemory(0x18);
        Module.InitializeHandle((TableHandle*)((nint)control + 0x14));
        Module.SetHandleTarget((TableHandle*)((nint)control + 0x14), new Hashtable());
        Assert.False(Module.IsFormControl(control));

        // The call works with a null first argument.
        Module.MarkControlAsForm(null, control);

        Assert.True(Module.IsFormControl(control));
        Module.FreeHandle((TableHandle*)((nint)control + 0x14));
    }

    [Fact]
    public void SerializeTo_keeps_the_entries_as_resources_bytes()
    {
        // A real .resources stream holds two entries of different types and is rewound, so the
        // reader starts at its header.
        System.IO.MemoryStream source = new System.IO.MemoryStream();
        ResourceWriter writer = new ResourceWriter(source);
        writer.AddResource("Title", "Editor");
        writer.AddResource("Count", 3);
        writer.Generate();
        source.Position = 0;
        // The item's first int is zeroed beforehand; after the call it holds the address of the
        // written bytes, and the int at offset 4 holds their length.
        CResItem* item = (CResItem*)Module.AllocateMemory(8);
        *(int*)item = 0;

        Module.SerializeTo(null, item, new ResourceReader(source));

        byte[] bytes = new byte[*(int*)((nint)item + 4)];
        System.Runtime.InteropServices.Marshal.Copy(new System.IntPtr(*(int*)item), bytes, 0, bytes.Length);
        Hashtable entries = new Hashtable();
        // Reading those bytes back with ResourceReader shows that the names, values and value
        // types survive.
        foreach (DictionaryEntry entry in new ResourceReader(new System.IO.MemoryStream(bytes)))
        {
            entries.Add(entry.Key, entry.Value);
        }

        Assert.Equal(2, entries.Count);
        Assert.Equal("Editor", entries["Title"]);
        Assert.Equal(3, entries["Count"]);
    }

    [Fact]
    public void DllMain_moves_the_module_state_and_RunInitializer_shows_the_grid()
    {
        AFX_MODULE_STATE* state = Module.AfxGetModuleState();
        *(int*)((nint)state + 32) = 5;
        *(int*)((nint)state + 44) = 6;
        // gridVisible is cleared first, so the final assertion shows that RunInitializer sets it.
        Module.gridVisible = false;

        Assert.Equal(1, Module.DllMain(null, 1, null));
        Module.RunInitializer();

        // The values written at offsets 32 and 44 move to offsets 28 and 40, and their source
        // slots are zeroed.
        Assert.Equal(5, *(int*)((nint)state + 28));
        Assert.Equal(6, *(int*)((nint)state + 40));
        Assert.Equal(0, *(int*)((nint)state + 32));
        Assert.Equal(0, *(int*)((nint)state + 44));
        Assert.True(Module.gridVisible);
    }

    [Fact]
    public void EnableControl_and_DisableControl_switch_the_window()
    {
        using (System.Windows.Forms.Button button = new System.Windows.Forms.Button())
        {
            // Reading button.Handle creates the real window; its handle value goes at offset 32,
            // where the enable calls read it.
            WindowHandle* window = (WindowHandle*)Module.AllocateMemory(36);
            *(int*)((nint)window + 32) = button.Handle.ToInt32();

            Module.DisableControl(window);
            Assert.False(button.Enabled);
            Module.EnableControl(window);
            Assert.True(button.Enabled);
        }
    }
}
