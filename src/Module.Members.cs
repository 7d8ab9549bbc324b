internal partial class Module
{
    // The grid state that ToggleGridVisibility flips; InitializeModule sets it at load.
    public static bool gridVisible;

    // RunInitializer: the designer draws its grid when a form is loaded, so the first toggle hides it.
    public static void InitializeModule()
    {
        gridVisible = true;
    }

    // RunTerminator: the module holds nothing that needs tearing down.
    public static void TerminateModule()
    {
    }

    // Selection changed: the host's slot at +0xEC, where given, receives the selection state.
    public static unsafe void OnSelectionChanged(CFormEditorEx* editor, System.EventArgs e)
    {
        if (*(int*)((nint)editor + 0xEC) != 0)
        {
            *(int*)*(int*)((nint)editor + 0xEC) = GetSelectionState(editor);
        }
    }

    // Component changed: the host's slot at +0xF0, where given, marks the form as modified.
    public static unsafe void OnComponentChanged(CFormEditorEx* editor, System.ComponentModel.Design.ComponentChangedEventArgs e)
    {
        if (*(int*)((nint)editor + 0xF0) != 0)
        {
            *(int*)*(int*)((nint)editor + 0xF0) = 1;
        }
    }

    // Finds the CControl under root (root itself or a descendant through the child vectors at +4)
    // whose control is component; null when there is none.
    public static unsafe CControl* FindControl(int root, object component)
    {
        if (root == 0)
        {
            return null;
        }

        if (GetObjectFromHandle((ObjectHandle*)root) == component)
        {
            return (CControl*)root;
        }

        for (int* child = (int*)*(int*)((nint)root + 8); child != (int*)*(int*)((nint)root + 12); child = child + 1)
        {
            CControl* found = FindControl(*child, component);
            if (found != null)
            {
                return found;
            }
        }

        return null;
    }

    // A missing control or the form itself is skipped.
    public static unsafe bool ShouldSkipControl(CFormEditorEx* editor, CControl* control)
    {
        return control == null || IsFormControl(control);
    }

    // Copies the ints from first up to last into dest; returns one past the last written.
    public static unsafe int* CopyItems(ItemVector.const_iterator first, ItemVector.const_iterator last, int* dest,
        std.int_allocator* destContainer, std._Nonscalar_ptr_iterator_tag tag)
    {
        for (int* current = (int*)*(int*)&first; current != (int*)*(int*)&last; current = current + 1)
        {
            *dest = *current;
            dest = dest + 1;
        }

        return dest;
    }

    public static unsafe void SetResourceBytes(CResItem* item, byte* bytes, uint count)
    {
        if (*(int*)item != 0)
        {
            delete((void*)*(int*)item);
        }

        *(int*)item = (int)bytes;
        *(int*)((nint)item + 4) = (int)count;
    }

    public static unsafe void FreeLanguageDescriptor(CLangDescr* descriptor)
    {
        // The name's StringRef holds its text pointer at +0.
        delete((void*)*(int*)descriptor);
        *(int*)descriptor = 0;
    }
}
