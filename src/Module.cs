/*
 * Static helpers let native structures, reached by raw byte offsets, work with managed designer
 * objects. Each native handle slot keeps a GCHandle value in its first 32-bit word, which the
 * InitializeHandle, SetHandleTarget, Get...FromHandle and FreeHandle overloads create, fill, read
 * and release, in that order. The vector helpers treat a block as three 32-bit pointers at offsets
 * 4, 8 and 12 (first element, one past the last element, one past the capacity) over 4-byte
 * elements, and they keep first <= last <= end. The editor commands resolve the designer host
 * through the handle at offset 120 of the editor, then forward to menu, selection and change
 * services or to root-component properties. Resource serialization writes entries into a memory
 * stream and copies its bytes into a native buffer that is handed to the item.
 */
using System;
using System.Collections.Generic;
using System.Resources;

internal partial class Module
{
    public static unsafe void DestroyNoncopyable(boost.noncopyable* instance) { }

    // CDFM2Control
    public static unsafe void MarkControlAsForm(CDFM2Control* dealer, CControl* control)
    {
        // Adds the "Type" key to the Hashtable reached through the handle at offset 0x14 of the
        // control, and IsFormControl later reads the same key. Hashtable.Add throws
        // ArgumentException when the key already exists, so a control can be marked only once.
        GetTableFromHandle((TableHandle*)((nint)control + 0x14)).Add("Type", "System.Windows.Forms.Form");
    }


    // CFormEditorParam
    public static unsafe void DestroyFormEditorParam(CFormEditorParam* param)
    {
        // The parameter block starts with the ItemVector layout, so freeing the vector buffer and
        // zeroing its pointers is all the cleanup done here.
        TidyItemVector((ItemVector*)param);
    }

    /// <summary>
    /// Copy assignment runs in two stages: AssignItemVector deep-copies the element buffer, then
    /// the byte at offset 16 and the int at offset 20 are copied as plain values. The target
    /// pointer is returned so calls can be chained.
    /// </summary>
    public static unsafe CFormEditorParam* AssignFormEditorParam(CFormEditorParam* target, CFormEditorParam* source)
    {
        AssignItemVector((ItemVector*)target, (ItemVector*)source);
        *(byte*)((nint)target + 16) = *(byte*)((nint)source + 16);
        *(int*)((nint)target + 20) = *(int*)((nint)source + 20);
        return target;
    }

    // CResourceParser

    unsafe public static CResourceParser* AssignResourceParser(CResourceParser* target, CResourceParser* source)
    {
        // Neither object is read or written, and the target comes back as it was.
        return target;
    }

    // CControl

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static unsafe bool IsFormControl(CControl* control)
    {
        // The Contains check runs first because the Hashtable indexer returns null for a missing
        // key, and calling Equals on that null would throw. The && short-circuit keeps the second
        // lookup from running. The string must match exactly what MarkControlAsForm stores.
        return GetTableFromHandle((TableHandle*)((nint)control + 0x14)).Contains("Type") &&
            GetTableFromHandle((TableHandle*)((nint)control + 0x14))["Type"].Equals("System.Windows.Forms.Form");
    }

    // CControlList

    public static unsafe void DestroyItemVector(ItemVector* vector)
    {
        TidyItemVector(vector);
    }

    /// <summary>
    /// Deep-copies the source vector into the target in one of three ways, chosen by how many
    /// elements the target already holds and how much room it has. Assigning a vector to itself
    /// changes nothing.
    /// </summary>
    public static unsafe ItemVector* AssignItemVector(ItemVector* target, ItemVector* source)
    {
        if (target != source)
        {
            int sourceCount;
            // A null first pointer means no buffer has been allocated, so the count is taken as 0
            // instead of being computed from pointers that may not be meaningful.
            if (*(int*)((nint)source + 4) == 0)
            {
                sourceCount = 0;
            }
            else
            {
                // Subtraction binds tighter than the shift, so the byte distance is divided by 4.
                // For example, first 0x1000 and last 0x100C give 12 >> 2 = 3 elements.
                sourceCount = *(int*)((nint)source + 8) - *(int*)((nint)source + 4) >> 2;
            }

            if (sourceCount == 0)
            {
                // An empty source releases the target buffer entirely, so the target ends up with
                // no capacity rather than just zero elements.
                TidyItemVector(target);
            }
            else
            {
                int targetCount;
                if (*(int*)((nint)target + 4) == 0)
                {
                    targetCount = 0;
                }
                else
                {
                    targetCount = *(int*)((nint)target + 8) - *(int*)((nint)target + 4) >> 2;
                }

                if ((uint)sourceCount <= (uint)targetCount)
                {
                    // Case one: the source fits inside the elements already in use. It overwrites
                    // them from the start and pulls last back, so a 5-element target assigned 3
                    // elements ends with last at first + 12.
                    int* newLast = CopyItems((int*)*(int*)((nint)source + 4), (int*)*(int*)((nint)source + 8),
                        (int*)*(int*)((nint)target + 4), default(std._Scalar_ptr_iterator_tag));
                    // The scalar DestroyItems overload has an empty body, so the slots past the
                    // new end keep their old values and only the last pointer marks the shorter
                    // length.
                    DestroyItems(newLast, (int*)*(int*)((nint)target + 8), (std.int_allocator*)target, default(std._Scalar_ptr_iterator_tag));
                    *(int*)((nint)target + 8) = *(int*)((nint)target + 4) + sourceCount * 4;
                }
                else
                {
                    int targetCapacity;
                    if (*(int*)((nint)target + 4) == 0)
                    {
                        targetCapacity = 0;
                    }
                    else
                    {
                        // The capacity comes from the end-of-storage pointer at offset 12, again
                        // measured in 4-byte elements.
                        targetCapacity = *(int*)((nint)target + 12) - *(int*)((nint)target + 4) >> 2;
                    }

                    // Case two: the source is longer than the current contents but fits the
                    // capacity. The first targetCount elements overwrite the used slots and the
                    // rest are appended at the old last. With 2 used of 8 and a 5-element source,
                    // 2 are copied, 3 are appended, and last becomes first + 20.
                    if ((uint)sourceCount <= (uint)targetCapacity)
                    {
                        // middle is the source position just past the elements that overwrite
                        // existing slots, and it splits the source into an overwrite part and an
                        // append part.
                        int* middle = (int*)(*(int*)((nint)source + 4) + targetCount * 4);
                        CopyItems((int*)*(int*)((nint)source + 4), middle, (int*)*(int*)((nint)target + 4),
                            default(std._Scalar_ptr_iterator_tag));
                        *(int*)((nint)target + 8) = (int)UncheckedCopyItems(middle, (int*)*(int*)((nint)source + 8),
                            (int*)*(int*)((nint)target + 8), (std.int_allocator*)target, default(std._Scalar_ptr_iterator_tag));
                    }
                    else
                    {
                        // Case three: the capacity is too small. The old buffer is released before
                        // a new one of exactly sourceCount elements is requested, so the capacity
                        // after assignment equals the source length.
                        if (*(int*)((nint)target + 4) != 0)
                        {
                            DestroyItems((int*)*(int*)((nint)target + 4), (int*)*(int*)((nint)target + 8),
                                (std.int_allocator*)target, default(std._Scalar_ptr_iterator_tag));
                            delete((void*)*(int*)((nint)target + 4));
                        }

                        // sourceCount is nonzero here, so the zero-count false return of
                        // AllocateItemVector does not apply. The copy fills the fresh buffer and
                        // its end position becomes the new last.
                        if (AllocateItemVector(target, (uint)sourceCount))
                        {
                            *(int*)((nint)target + 8) = (int)UncheckedCopyItems((int*)*(int*)((nint)source + 4),
                                (int*)*(int*)((nint)source + 8), (int*)*(int*)((nint)target + 4),
                                (std.int_allocator*)target, default(std._Scalar_ptr_iterator_tag));
                        }
                    }
                }
            }
        }

        return target;
    }

    /// <summary>
    /// The slot's first word holds the value that GCHandle.ToIntPtr produced. FromIntPtr rebuilds
    /// the handle and Target yields the object, or null if no target has been set. FromIntPtr
    /// throws InvalidOperationException on zero, so reading a slot after FreeHandle throws.
    /// </summary>
    unsafe public static object GetObjectFromHandle(ObjectHandle* handle)
    {
        return System.Runtime.InteropServices.GCHandle.FromIntPtr(new IntPtr(*(int*)handle)).Target;
    }

    /// <summary>
    /// Works like GetObjectFromHandle, but the cast throws InvalidCastException if the handle holds
    /// something other than a Hashtable. A null target gives a null table.
    /// </summary>
    unsafe public static System.Collections.Hashtable GetTableFromHandle(TableHandle* handle)
    {
        return (System.Collections.Hashtable)System.Runtime.InteropServices.GCHandle.FromIntPtr(new IntPtr(*(int*)handle)).Target;
    }

    /// <summary>
    /// The three pointers are zeroed first, so a zero count returns false and leaves a valid empty
    /// vector. A successful allocation sets last equal to first, because the buffer holds no
    /// elements yet. For count 3 at 0x2000, last is 0x2000 and end is 0x200C, and the caller moves
    /// last forward after copying in.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static unsafe bool AllocateItemVector(ItemVector* vector, uint count)
    {
        *(int*)((nint)vector + 4) = 0;
        *(int*)((nint)vector + 8) = 0;
        *(int*)((nint)vector + 12) = 0;

        if (count == 0u)
        {
            return false;
        }

        // 0x3FFFFFFF is the largest count whose byte size (count * 4) still fits in 32 bits.
        // Larger counts go to ThrowLengthError instead of allocating.
        if (count > 0x3FFFFFFFu)
        {
            ThrowLengthError(vector);
        }
        else
        {
            *(int*)((nint)vector + 4) = (int)AllocateMemory(count * 4u);
            *(int*)((nint)vector + 8) = *(int*)((nint)vector + 4);
            *(int*)((nint)vector + 12) = *(int*)((nint)vector + 4) + (int)count * 4;
        }

        return true;
    }

    /// <summary>
    /// The buffer is released only when first is non-null, and the pointers are zeroed in every
    /// case. A second call therefore finds first null and frees nothing.
    /// </summary>
    public static unsafe void TidyItemVector(ItemVector* vector)
    {
        if (*(int*)((nint)vector + 4) != 0)
        {
            DestroyItems((int*)*(int*)((nint)vector + 4), (int*)*(int*)((nint)vector + 8),
                (std.int_allocator*)vector, default(std._Scalar_ptr_iterator_tag));
            delete((void*)*(int*)((nint)vector + 4));
        }

        *(int*)((nint)vector + 4) = 0;
        *(int*)((nint)vector + 8) = 0;
        *(int*)((nint)vector + 12) = 0;
    }

    /// <summary>
    /// Returns an address 8 bytes into the node without reading memory, so a null node yields the
    /// non-null address 8.
    /// </summary>
    public static unsafe CPropValue* GetNodeValue(PropertyNode* node)
    {
        return (CPropValue*)((nint)node + 8);
    }

    public static unsafe CPropName* GetEntryName(PropertyEntry* entry)
    {
        // The name occupies the start of the entry, so the entry pointer itself is reinterpreted
        // with no offset.
        return (CPropName*)entry;
    }

    public static unsafe CPropValue* GetEntryValue(PropertyEntry* entry)
    {
        return (CPropValue*)((nint)entry + 8);
    }

    /// <summary>
    /// The second value sits 48 bytes in, and the first value starts at offset 8, so the first
    /// value can span at most 40 bytes before this one begins.
    /// </summary>
    public static unsafe CPropValue* GetEntryOtherValue(PropertyEntry* entry)
    {
        return (CPropValue*)((nint)entry + 48);
    }

    public static unsafe int* CopyItems(ItemVector* vector, ItemVector.const_iterator first, ItemVector.const_iterator last, int* dest)
    {
        // The vector is passed along as the allocator argument. Only the overload with the
        // nonscalar tag is chosen from here.
        return CopyItems(first, last, dest, (std.int_allocator*)vector);
    }

    public static unsafe int* CopyItems(ItemVector.const_iterator first, ItemVector.const_iterator last, int* dest, std.int_allocator* destContainer)
    {
        std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
        return CopyItems(first, last, dest, destContainer, tag);
    }

    /// <summary>
    /// Copies with memmove, so overlapping ranges are allowed. The result is the position one past
    /// the last element written: 3 elements copied to 0x3000 return 0x300C. An empty range copies
    /// nothing and returns dest.
    /// </summary>
    public static unsafe int* CopyItems(int* first, int* last, int* dest, std._Scalar_ptr_iterator_tag tag)
    {
        int count = (int)((nint)last - (nint)first >> 2);
        nint end = (nint)memmove(dest, first, (uint)(count * 4)) + count * 4;
        return (int*)end;
    }

    /// <summary>
    /// Plain ints need no destruction, so this overload does nothing and callers only adjust
    /// pointers.
    /// </summary>
    public static unsafe void DestroyItems(int* first, int* last, std.int_allocator* destContainer, std._Scalar_ptr_iterator_tag tag)
    {
    }

    /// <summary>
    /// Does the same byte copy as the scalar CopyItems but computes the count as unsigned.
    /// AssignItemVector uses it to append past last into unused capacity and to fill a fresh
    /// buffer.
    /// </summary>
    public static unsafe int* UncheckedCopyItems(int* first, int* last, int* dest, std.int_allocator* destContainer, std._Scalar_ptr_iterator_tag tag)
    {
        uint count = (uint)(int)((nint)last - (nint)first >> 2);
        nint end = (nint)memmove(dest, first, count * 4u) + (int)(count * 4u);
        return (int*)end;
    }

    public static unsafe sbyte* LogicErrorMessage(std.logic_error* error)
    {
        // The message text sits in a StringRef 12 bytes into the error object, and StringRefText
        // returns its character pointer.
        return StringRefText((StringRef*)((nint)error + 12));
    }

    // Managed object handles

    public static unsafe ObjectHandle* InitializeHandle(ObjectHandle* handle)
    {
        // GCHandle.Alloc with one argument makes a Normal handle with no target, so the slot holds
        // a valid handle before SetHandleTarget runs. A Normal handle keeps its target alive until
        // freed, so each InitializeHandle needs a matching FreeHandle.
        System.Runtime.InteropServices.GCHandle gcHandle = System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(int*)handle = System.Runtime.InteropServices.GCHandle.ToIntPtr(gcHandle).ToInt32();
        return handle;
    }

    public static unsafe void FreeHandle(ObjectHandle* handle)
    {
        System.Runtime.InteropServices.GCHandle gcHandle = System.Runtime.InteropServices.GCHandle.FromIntPtr(new IntPtr(*(int*)handle));
        // The word is zeroed after Free. A later Get or a second Free on the slot then fails in
        // FromIntPtr with InvalidOperationException instead of reaching the released handle.
        gcHandle.Free();
        *(int*)handle = 0;
    }

    public static unsafe ObjectHandle* SetHandleTarget(ObjectHandle* handle, object target)
    {
        System.Runtime.InteropServices.GCHandle gcHandle = System.Runtime.InteropServices.GCHandle.FromIntPtr(new IntPtr(*(int*)handle));
        // Assigning Target replaces the referenced object while the handle value stays the same,
        // so the native word does not need rewriting.
        gcHandle.Target = target;
        return handle;
    }

    public static unsafe TableHandle* InitializeHandle(TableHandle* handle)
    {
        // This is the same lifecycle as the ObjectHandle overloads, and the Hashtable target is
        // attached later through SetHandleTarget.
        System.Runtime.InteropServices.GCHandle gcHandle = System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(int*)handle = System.Runtime.InteropServices.GCHandle.ToIntPtr(gcHandle).ToInt32();
        return handle;
    }

    public static unsafe void FreeHandle(TableHandle* handle)
    {
        System.Runtime.InteropServices.GCHandle gcHandle = System.Runtime.InteropServices.GCHandle.FromIntPtr(new IntPtr(*(int*)handle));
        gcHandle.Free();
        *(int*)handle = 0;
    }

    public static unsafe TableHandle* SetHandleTarget(TableHandle* handle, System.Collections.Hashtable target)
    {
        System.Runtime.InteropServices.GCHandle gcHandle = System.Runtime.InteropServices.GCHandle.FromIntPtr(new IntPtr(*(int*)handle));
        gcHandle.Target = target;
        return handle;
    }

    public static unsafe ListHandle* InitializeHandle(ListHandle* handle)
    {
        // This slot follows the same create, set, read and free order, and it is meant to hold a
        // FormDesignerListener.
        System.Runtime.InteropServices.GCHandle gcHandle = System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(int*)handle = System.Runtime.InteropServices.GCHandle.ToIntPtr(gcHandle).ToInt32();
        return handle;
    }

    public static unsafe void FreeHandle(ListHandle* handle)
    {
        System.Runtime.InteropServices.GCHandle gcHandle = System.Runtime.InteropServices.GCHandle.FromIntPtr(new IntPtr(*(int*)handle));
        gcHandle.Free();
        *(int*)handle = 0;
    }

    public static unsafe ListHandle* SetHandleTarget(ListHandle* handle, FormDesignerListener target)
    {
        System.Runtime.InteropServices.GCHandle gcHandle = System.Runtime.InteropServices.GCHandle.FromIntPtr(new IntPtr(*(int*)handle));
        gcHandle.Target = target;
        return handle;
    }

    public static unsafe FormDesignerListener GetListFromHandle(ListHandle* handle)
    {
        // The cast throws InvalidCastException if the handle holds another type. An unset target
        // returns null.
        return (FormDesignerListener)System.Runtime.InteropServices.GCHandle.FromIntPtr(new IntPtr(*(int*)handle)).Target;
    }

    public static unsafe ControlHandle* InitializeHandle(ControlHandle* handle)
    {
        // The ControlHandle slot starts as an empty Normal handle, like the other slot types.
        System.Runtime.InteropServices.GCHandle gcHandle = System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(int*)handle = System.Runtime.InteropServices.GCHandle.ToIntPtr(gcHandle).ToInt32();
        return handle;
    }

    public static unsafe void FreeHandle(ControlHandle* handle)
    {
        System.Runtime.InteropServices.GCHandle gcHandle = System.Runtime.InteropServices.GCHandle.FromIntPtr(new IntPtr(*(int*)handle));
        gcHandle.Free();
        *(int*)handle = 0;
    }

    public static unsafe ControlHandle* SetHandleTarget(ControlHandle* handle, System.Windows.Forms.Control target)
    {
        System.Runtime.InteropServices.GCHandle gcHandle = System.Runtime.InteropServices.GCHandle.FromIntPtr(new IntPtr(*(int*)handle));
        gcHandle.Target = target;
        return handle;
    }

    public static unsafe System.Windows.Forms.Control GetControlFromHandle(ControlHandle* handle)
    {
        // A handle that has been initialized but never set returns null here rather than throwing.
        return (System.Windows.Forms.Control)System.Runtime.InteropServices.GCHandle.FromIntPtr(new IntPtr(*(int*)handle)).Target;
    }

    public static unsafe EditorHandle* InitializeHandle(EditorHandle* handle)
    {
        // The editor slot read by every editor command at offset 120 is created here with no
        // target. Commands that run before SetHandleTarget get a null editor.
        System.Runtime.InteropServices.GCHandle gcHandle = System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(int*)handle = System.Runtime.InteropServices.GCHandle.ToIntPtr(gcHandle).ToInt32();
        return handle;
    }

    public static unsafe void FreeHandle(EditorHandle* handle)
    {
        System.Runtime.InteropServices.GCHandle gcHandle = System.Runtime.InteropServices.GCHandle.FromIntPtr(new IntPtr(*(int*)handle));
        gcHandle.Free();
        *(int*)handle = 0;
    }

    public static unsafe EditorHandle* SetHandleTarget(EditorHandle* handle, FormDesigner.FormEditor target)
    {
        System.Runtime.InteropServices.GCHandle gcHandle = System.Runtime.InteropServices.GCHandle.FromIntPtr(new IntPtr(*(int*)handle));
        gcHandle.Target = target;
        return handle;
    }

    public static unsafe FormDesigner.FormEditor GetEditorFromHandle(EditorHandle* handle)
    {
        return (FormDesigner.FormEditor)System.Runtime.InteropServices.GCHandle.FromIntPtr(new IntPtr(*(int*)handle)).Target;
    }

    // ByteVector

    public static unsafe void DestroyByteVector(ByteVector* vector)
    {
        // ByteVector shares the three-pointer layout, so destruction is just tidying.
        TidyByteVector(vector);
    }

    /// <summary>
    /// Each element takes 4 bytes despite the type's name, because TidyByteVector treats the
    /// elements as CControl pointers. The zero-count and size-limit rules match AllocateItemVector.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static unsafe bool AllocateByteVector(ByteVector* vector, uint count)
    {
        *(int*)((nint)vector + 4) = 0;
        *(int*)((nint)vector + 8) = 0;
        *(int*)((nint)vector + 12) = 0;

        if (count == 0u)
        {
            return false;
        }

        // The same 32-bit byte-size limit as AllocateItemVector. Oversized counts go to
        // ThrowLengthError.
        if (count > 0x3FFFFFFFu)
        {
            ThrowLengthError(vector);
        }
        else
        {
            *(int*)((nint)vector + 4) = (int)AllocateMemory(count * 4u);
            *(int*)((nint)vector + 8) = *(int*)((nint)vector + 4);
            *(int*)((nint)vector + 12) = *(int*)((nint)vector + 4) + (int)count * 4;
        }

        return true;
    }

    public static unsafe void TidyByteVector(ByteVector* vector)
    {
        if (*(int*)((nint)vector + 4) != 0)
        {
            // The CControl pointer overload of DestroyItems is empty, so the controls pointed to
            // are not destroyed. Only the pointer array is freed.
            DestroyItems((CControl**)*(int*)((nint)vector + 4), (CControl**)*(int*)((nint)vector + 8),
                (std.control_allocator*)vector, default(std._Scalar_ptr_iterator_tag));
            delete((void*)*(int*)((nint)vector + 4));
        }

        *(int*)((nint)vector + 4) = 0;
        *(int*)((nint)vector + 8) = 0;
        *(int*)((nint)vector + 12) = 0;
    }

    // CharVector

    public static unsafe void DestroyCharVector(CharVector* vector)
    {
        TidyCharVector(vector);
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static unsafe bool AllocateCharVector(CharVector* vector, uint count)
    {
        *(int*)((nint)vector + 4) = 0;
        *(int*)((nint)vector + 8) = 0;
        *(int*)((nint)vector + 12) = 0;

        if (count == 0u)
        {
            return false;
        }

        // The same 32-bit byte-size limit as AllocateItemVector. Oversized counts go to
        // ThrowLengthError.
        if (count > 0x3FFFFFFFu)
        {
            ThrowLengthError(vector);
        }
        else
        {
            *(int*)((nint)vector + 4) = (int)AllocateMemory(count * 4u);
            *(int*)((nint)vector + 8) = *(int*)((nint)vector + 4);
            *(int*)((nint)vector + 12) = *(int*)((nint)vector + 4) + (int)count * 4;
        }

        return true;
    }

    public static unsafe void TidyCharVector(CharVector* vector)
    {
        if (*(int*)((nint)vector + 4) != 0)
        {
            // The CResItem pointer overload of DestroyItems is empty, so only the pointer array is
            // released and the items stay alive.
            DestroyItems((CResItem**)*(int*)((nint)vector + 4), (CResItem**)*(int*)((nint)vector + 8),
                (std.res_item_allocator*)vector, default(std._Scalar_ptr_iterator_tag));
            delete((void*)*(int*)((nint)vector + 4));
        }

        *(int*)((nint)vector + 4) = 0;
        *(int*)((nint)vector + 8) = 0;
        *(int*)((nint)vector + 12) = 0;
    }

    /// <summary>
    /// Writes the single pointer held at value into count consecutive slots and rereads it on every
    /// pass. A count of 0 writes nothing, and 3 fills first[0] through first[2].
    /// </summary>
    public static unsafe void FillItems(CControl** first, uint count, CControl** value, std.control_allocator* destContainer, std._Scalar_ptr_iterator_tag tag)
    {
        CControl** current = first;
        while (count > 0u)
        {
            *current = *value;
            count = count - 1u;
            current = current + 1;
        }
    }

    public static unsafe void FillItems(CResItem** first, uint count, CResItem** value, std.res_item_allocator* destContainer, std._Scalar_ptr_iterator_tag tag)
    {
        CResItem** current = first;
        while (count > 0u)
        {
            *current = *value;
            count = count - 1u;
            current = current + 1;
        }
    }

    public static unsafe void DestroyItems(CControl** first, CControl** last, std.control_allocator* destContainer, std._Scalar_ptr_iterator_tag tag)
    {
    }

    /// <summary>
    /// Copies the range so it ends exactly at destEnd and returns the start of the destination
    /// block, which is memmove's return value, not its end. Two elements with destEnd 0x4010 are
    /// written at 0x4008, and 0x4008 is returned.
    /// </summary>
    public static unsafe CControl** CopyItemsBackward(CControl** first, CControl** last, CControl** destEnd, std._Scalar_ptr_iterator_tag tag)
    {
        int count = (int)((nint)last - (nint)first >> 2);
        return (CControl**)memmove((void*)((nint)destEnd - count * 4), first, (uint)(count * 4));
    }

    public static unsafe void DestroyItems(CResItem** first, CResItem** last, std.res_item_allocator* destContainer, std._Scalar_ptr_iterator_tag tag)
    {
    }

    /// <summary>
    /// memmove allows overlap, so a range can be moved to higher addresses within the same buffer
    /// without corrupting it.
    /// </summary>
    public static unsafe CResItem** CopyItemsBackward(CResItem** first, CResItem** last, CResItem** destEnd, std._Scalar_ptr_iterator_tag tag)
    {
        int count = (int)((nint)last - (nint)first >> 2);
        return (CResItem**)memmove((void*)((nint)destEnd - count * 4), first, (uint)(count * 4));
    }

    public static unsafe CControl** UncheckedCopyItems(CControl** first, CControl** last, CControl** dest, std.control_allocator* destContainer, std._Scalar_ptr_iterator_tag tag)
    {
        // The count goes through int before uint, so a positive byte distance converts unchanged.
        // The result is the end of the written block, as in the int overload.
        uint count = (uint)(int)((nint)last - (nint)first >> 2);
        nint end = (nint)memmove(dest, first, count * 4u) + (int)(count * 4u);
        return (CControl**)end;
    }

    public static unsafe CResItem** UncheckedCopyItems(CResItem** first, CResItem** last, CResItem** dest, std.res_item_allocator* destContainer, std._Scalar_ptr_iterator_tag tag)
    {
        uint count = (uint)(int)((nint)last - (nint)first >> 2);
        nint end = (nint)memmove(dest, first, count * 4u) + (int)(count * 4u);
        return (CResItem**)end;
    }

    // CFile2Items

    public static unsafe CFile2Items* ConstructFile2Items(CFile2Items* items)
    {
        // Returns the pointer without writing any field of the object.
        return items;
    }

    public static unsafe void DestroyFile2Items(CFile2Items* items)
    {
    }

    // CWnd

    public static unsafe void EnableControl(WindowHandle* window)
    {
        // The native window handle is read from offset 32, and EnableWindow with 1 enables the
        // window while 0 disables it.
        EnableWindow((HWND__*)*(int*)((nint)window + 32), 1);
    }

    public static unsafe void DisableControl(WindowHandle* window)
    {
        EnableWindow((HWND__*)*(int*)((nint)window + 32), 0);
    }

    public static unsafe void DoDataExchange(WindowHandle* window, CDataExchange* exchange)
    {
    }

    // CObject

    public static unsafe void DumpObject(CObject* instance, CDumpContext* context)
    {
    }

    public static unsafe void AssertValid(CObject* instance)
    {
    }

    public static unsafe void SerializeObject(CObject* instance, CArchive* archive)
    {
    }

    /// <summary>
    /// Releases the block through delete, so it must have come from the matching allocator.
    /// </summary>
    public static unsafe void FreeObject(void* pointer)
    {
        delete(pointer);
    }

    // CWinFormsControlSite

    public static unsafe void DestroyControlSite(CWinFormsControlSite* site)
    {
        // The site is released through its COleControlSite base view.
        ReleaseSite((COleControlSite*)site);
    }

    // CFormEditorEx

    public static unsafe int OnCreate(CFormEditorEx* editor, tagCREATESTRUCTW* createStruct)
    {
        // Win32 treats -1 returned from window creation handling as a failure, so a -1 from
        // WindowStyle aborts creation and any other value allows it.
        return WindowStyle((WindowHandle*)editor) == -1 ? -1 : 0;
    }

    public static unsafe void OnSize(CFormEditorEx* editor, uint type, int width, int height)
    {
        // The style result is discarded here, and only the call itself runs before the child is
        // resized.
        WindowStyle((WindowHandle*)editor);
        CFormEditorEx* child = (CFormEditorEx*)((nint)editor + 0x94);
        // The nonzero word at offset 32 of the embedded child at 0x94 shows its native window
        // exists. The child is moved only then, to fill the whole new client area and repaint.
        if (child != null && *(int*)((nint)child + 32) != 0)
            MoveWindow((WindowHandle*)((nint)editor + 0x94), 0, 0, width, height, 1);
    }

    public static unsafe void ReadGridSettings(CFormEditorEx* editor)
    {
    }

    public static unsafe void NoOpEditorAction(CFormEditorEx* editor)
    {
    }

    public static unsafe void AlignLeft(CFormEditorEx* editor)
    {
        System.ComponentModel.Design.IMenuCommandService menuService = null;

        // The host is reached through the FormEditor held by the handle at offset 120. GetService
        // returns null when no menu command service is registered, and the next call would then
        // throw NullReferenceException.
        menuService =
            (System.ComponentModel.Design.IMenuCommandService)
            GetEditorFromHandle((EditorHandle*)((nint)editor + 120)).host.GetService(
                 typeof(System.ComponentModel.Design.IMenuCommandService));

        // GlobalInvoke acts on the designer's current selection and returns false when the command
        // is not found. That result is ignored, so an unavailable command does nothing.
        menuService.GlobalInvoke(
            System.ComponentModel.Design.StandardCommands.AlignLeft);
    }

    public static unsafe void AlignBottom(CFormEditorEx* editor)
    {
        System.ComponentModel.Design.IMenuCommandService menuService = null;

        menuService =
            (System.ComponentModel.Design.IMenuCommandService)
            GetEditorFromHandle((EditorHandle*)((nint)editor + 120)).host.GetService(
                 typeof(System.ComponentModel.Design.IMenuCommandService));

        // This command uses the same host lookup and fire-and-forget invocation as AlignLeft, so
        // only the standard command id differs.
        menuService.GlobalInvoke(
            System.ComponentModel.Design.StandardCommands.AlignBottom);
    }

    public static unsafe void AlignHorizontalCenters(CFormEditorEx* editor)
    {
        System.ComponentModel.Design.IMenuCommandService menuService = null;

        menuService =
            (System.ComponentModel.Design.IMenuCommandService)
            GetEditorFromHandle((EditorHandle*)((nint)editor + 120)).host.GetService(
                 typeof(System.ComponentModel.Design.IMenuCommandService));

        menuService.GlobalInvoke(
            System.ComponentModel.Design.StandardCommands.AlignHorizontalCenters);
    }

    public static unsafe void AlignVerticalCenters(CFormEditorEx* editor)
    {
        System.ComponentModel.Design.IMenuCommandService menuService = null;

        menuService =
            (System.ComponentModel.Design.IMenuCommandService)
            GetEditorFromHandle((EditorHandle*)((nint)editor + 120)).host.GetService(
                 typeof(System.ComponentModel.Design.IMenuCommandService));

        menuService.GlobalInvoke(
            System.ComponentModel.Design.StandardCommands.AlignVerticalCenters);
    }

    public static unsafe void AlignRight(CFormEditorEx* editor)
    {
        System.ComponentModel.Design.IMenuCommandService menuService = null;

        menuService =
            (System.ComponentModel.Design.IMenuCommandService)
            GetEditorFromHandle((EditorHandle*)((nint)editor + 120)).host.GetService(
                 typeof(System.ComponentModel.Design.IMenuCommandService));

        menuService.GlobalInvoke(
            System.ComponentModel.Design.StandardCommands.AlignRight);
    }

    public static unsafe void AlignToGrid(CFormEditorEx* editor)
    {
        System.ComponentModel.Design.IMenuCommandService menuService = null;

        menuService =
            (System.ComponentModel.Design.IMenuCommandService)
            GetEditorFromHandle((EditorHandle*)((nint)editor + 120)).host.GetService(
                 typeof(System.ComponentModel.Design.IMenuCommandService));

        // AlignToGrid depends on the grid settings of the root component, which SetGridVisible
        // changes through DrawGrid and SnapToGrid.
        menuService.GlobalInvoke(
            System.ComponentModel.Design.StandardCommands.AlignToGrid);
    }

    public static unsafe void AlignTop(CFormEditorEx* editor)
    {
        System.ComponentModel.Design.IMenuCommandService menuService = null;

        menuService =
            (System.ComponentModel.Design.IMenuCommandService)
            GetEditorFromHandle((EditorHandle*)((nint)editor + 120)).host.GetService(
                 typeof(System.ComponentModel.Design.IMenuCommandService));

        menuService.GlobalInvoke(
            System.ComponentModel.Design.StandardCommands.AlignTop);
    }

    public static unsafe void HorizSpaceDecrease(CFormEditorEx* editor)
    {
        System.ComponentModel.Design.IMenuCommandService menuService = null;

        menuService =
            (System.ComponentModel.Design.IMenuCommandService)
            GetEditorFromHandle((EditorHandle*)((nint)editor + 120)).host.GetService(
                 typeof(System.ComponentModel.Design.IMenuCommandService));

        menuService.GlobalInvoke(
            System.ComponentModel.Design.StandardCommands.HorizSpaceDecrease);
    }

    public static unsafe void HorizSpaceIncrease(CFormEditorEx* editor)
    {
        System.ComponentModel.Design.IMenuCommandService menuService = null;

        menuService =
            (System.ComponentModel.Design.IMenuCommandService)
            GetEditorFromHandle((EditorHandle*)((nint)editor + 120)).host.GetService(
                 typeof(System.ComponentModel.Design.IMenuCommandService));

        menuService.GlobalInvoke(
            System.ComponentModel.Design.StandardCommands.HorizSpaceIncrease);
    }

    public static unsafe void HorizSpaceMakeEqual(CFormEditorEx* editor)
    {
        System.ComponentModel.Design.IMenuCommandService menuService = null;

        menuService =
            (System.ComponentModel.Design.IMenuCommandService)
            GetEditorFromHandle((EditorHandle*)((nint)editor + 120)).host.GetService(
                 typeof(System.ComponentModel.Design.IMenuCommandService));

        menuService.GlobalInvoke(
            System.ComponentModel.Design.StandardCommands.HorizSpaceMakeEqual);
    }

    public static unsafe void HorizSpaceConcatenate(CFormEditorEx* editor)
    {
        System.ComponentModel.Design.IMenuCommandService menuService = null;

        menuService =
            (System.ComponentModel.Design.IMenuCommandService)
            GetEditorFromHandle((EditorHandle*)((nint)editor + 120)).host.GetService(
                 typeof(System.ComponentModel.Design.IMenuCommandService));

        menuService.GlobalInvoke(
            System.ComponentModel.Design.StandardCommands.HorizSpaceConcatenate);
    }

    public static unsafe void SizeToControl(CFormEditorEx* editor)
    {
        System.ComponentModel.Design.IMenuCommandService menuService = null;

        menuService =
            (System.ComponentModel.Design.IMenuCommandService)
            GetEditorFromHandle((EditorHandle*)((nint)editor + 120)).host.GetService(
                 typeof(System.ComponentModel.Design.IMenuCommandService));

        // Resizing to match a control depends on the primary selection that the designer holds,
        // not on any state in this editor.
        menuService.GlobalInvoke(
            System.ComponentModel.Design.StandardCommands.SizeToControl);
    }

    public static unsafe void SizeToControlHeight(CFormEditorEx* editor)
    {
        System.ComponentModel.Design.IMenuCommandService menuService = null;

        menuService =
            (System.ComponentModel.Design.IMenuCommandService)
            GetEditorFromHandle((EditorHandle*)((nint)editor + 120)).host.GetService(
                 typeof(System.ComponentModel.Design.IMenuCommandService));

        menuService.GlobalInvoke(
            System.ComponentModel.Design.StandardCommands.SizeToControlHeight);
    }

    public static unsafe void SizeToGrid(CFormEditorEx* editor)
    {
        System.ComponentModel.Design.IMenuCommandService menuService = null;

        menuService =
            (System.ComponentModel.Design.IMenuCommandService)
            GetEditorFromHandle((EditorHandle*)((nint)editor + 120)).host.GetService(
                 typeof(System.ComponentModel.Design.IMenuCommandService));

        menuService.GlobalInvoke(
            System.ComponentModel.Design.StandardCommands.SizeToGrid);
    }

    public static unsafe void SizeToControlWidth(CFormEditorEx* editor)
    {
        System.ComponentModel.Design.IMenuCommandService menuService = null;

        menuService =
            (System.ComponentModel.Design.IMenuCommandService)
            GetEditorFromHandle((EditorHandle*)((nint)editor + 120)).host.GetService(
                 typeof(System.ComponentModel.Design.IMenuCommandService));

        menuService.GlobalInvoke(
            System.ComponentModel.Design.StandardCommands.SizeToControlWidth);
    }

    public static unsafe void VertSpaceDecrease(CFormEditorEx* editor)
    {
        System.ComponentModel.Design.IMenuCommandService menuService = null;

        menuService =
            (System.ComponentModel.Design.IMenuCommandService)
            GetEditorFromHandle((EditorHandle*)((nint)editor + 120)).host.GetService(
                 typeof(System.ComponentModel.Design.IMenuCommandService));

        menuService.GlobalInvoke(
            System.ComponentModel.Design.StandardCommands.VertSpaceDecrease);
    }

    public static unsafe void VertSpaceIncrease(CFormEditorEx* editor)
    {
        System.ComponentModel.Design.IMenuCommandService menuService = null;

        menuService =
            (System.ComponentModel.Design.IMenuCommandService)
            GetEditorFromHandle((EditorHandle*)((nint)editor + 120)).host.GetService(
                 typeof(System.ComponentModel.Design.IMenuCommandService));

        menuService.GlobalInvoke(
            System.ComponentModel.Design.StandardCommands.VertSpaceIncrease);
    }

    public static unsafe void VertSpaceMakeEqual(CFormEditorEx* editor)
    {
        System.ComponentModel.Design.IMenuCommandService menuService = null;

        menuService =
            (System.ComponentModel.Design.IMenuCommandService)
            GetEditorFromHandle((EditorHandle*)((nint)editor + 120)).host.GetService(
                 typeof(System.ComponentModel.Design.IMenuCommandService));

        menuService.GlobalInvoke(
            System.ComponentModel.Design.StandardCommands.VertSpaceMakeEqual);
    }

    public static unsafe void VertSpaceConcatenate(CFormEditorEx* editor)
    {
        System.ComponentModel.Design.IMenuCommandService menuService = null;

        menuService =
            (System.ComponentModel.Design.IMenuCommandService)
            GetEditorFromHandle((EditorHandle*)((nint)editor + 120)).host.GetService(
                 typeof(System.ComponentModel.Design.IMenuCommandService));

        // This is the same lookup and invoke pattern, and a missing service throws before any
        // command runs.
        menuService.GlobalInvoke(
            System.ComponentModel.Design.StandardCommands.VertSpaceConcatenate);
    }

    public static unsafe void CenterHorizontally(CFormEditorEx* editor)
    {
        System.ComponentModel.Design.IMenuCommandService menuService = null;

        menuService =
            (System.ComponentModel.Design.IMenuCommandService)
            GetEditorFromHandle((EditorHandle*)((nint)editor + 120)).host.GetService(
                 typeof(System.ComponentModel.Design.IMenuCommandService));

        menuService.GlobalInvoke(
            System.ComponentModel.Design.StandardCommands.CenterHorizontally);
    }

    public static unsafe void CenterVertically(CFormEditorEx* editor)
    {
        System.ComponentModel.Design.IMenuCommandService menuService = null;

        menuService =
            (System.ComponentModel.Design.IMenuCommandService)
            GetEditorFromHandle((EditorHandle*)((nint)editor + 120)).host.GetService(
                 typeof(System.ComponentModel.Design.IMenuCommandService));

        // Centering uses the same service path, so every one of these commands needs the editor
        // handle to be set first.
        menuService.GlobalInvoke(
            System.ComponentModel.Design.StandardCommands.CenterVertically);
    }

    public static unsafe void ResizeSelectedControlsToText(CFormEditorEx* editor)
    {
        System.Windows.Forms.Control c = null;
        System.ComponentModel.Design.ISelectionService s = null;
        CControl* ctrl;
        int i;
        System.Drawing.Graphics gr = null;
        object[] arg_array = null;
        System.ComponentModel.Design.IComponentChangeService srv = null;

        // Both services are fetched from the same host before the loop, so every selected
        // component is checked against one selection snapshot and announced to one change service.
        s = (System.ComponentModel.Design.ISelectionService)GetEditorFromHandle((EditorHandle*)(((nint)editor + 120))).host.GetService(typeof(System.ComponentModel.Design.ISelectionService));
        srv = (System.ComponentModel.Design.IComponentChangeService)GetEditorFromHandle((EditorHandle*)(((nint)editor + 120))).host.GetService(typeof(System.ComponentModel.Design.IComponentChangeService));
        if (s.SelectionCount != 0)
        {
            arg_array = new object[s.SelectionCount];
            // The selected components are copied into an array sized from the count at that
            // moment, and the loop indexes this copy.
            s.GetSelectedComponents().CopyTo(arg_array, 0);
            for (i = 0; i < s.SelectionCount; i += 1)
            {
                // FindControl maps a managed component back to its native control record, using
                // the pointer stored at offset 92 of the editor as its first argument.
                ctrl = FindControl((*(int *)(((nint)editor + 92))), arg_array[i]);
                // Components that ShouldSkipControl rejects are skipped before any change event, so
                // no unmatched OnComponentChanging is raised for them.
                if (ShouldSkipControl(editor, ctrl))
                {
                    continue;
                }
                // The native control's first word is an ObjectHandle, so the record pointer is
                // passed directly to obtain the managed Control.
                c = (System.Windows.Forms.Control)(GetObjectFromHandle((ObjectHandle *)(ctrl)));
                int iAutoSizingMargin = 10;
                // Passing null as the member announces that the whole component is changing. It
                // pairs with OnComponentChanged below so the designer can record the edit.
                srv.OnComponentChanging(GetObjectFromHandle((ObjectHandle *)(ctrl)), null);
                // The Graphics object comes from the control itself, so measurement uses that
                // control's device context. It is disposed right after use.
                gr = c.CreateGraphics();
                // Width is the measured text width plus 1.8 times the margin, and height the
                // measured text height plus twice the margin, so running it again keeps the size.
                // With margin 10 and text 52 by 13 px, the client size becomes 70 by 33.
                c.ClientSize = new System.Drawing.Size((int)((gr.MeasureString(c.Text, c.Font)).ToSize().Width + (iAutoSizingMargin * 1.8)), (gr.MeasureString(c.Text, c.Font)).ToSize().Height + (iAutoSizingMargin * 2));
                gr.Dispose();
                // The changed notification closes the pair opened by OnComponentChanging for this
                // component only.
                srv.OnComponentChanged(GetObjectFromHandle((ObjectHandle *)(ctrl)), null, null, null);
            }
        }
    }

    public static unsafe void SetRootComponentProperty(CFormEditorEx* editor, string propertyName, object value)
    {
        System.ComponentModel.Design.IDesignerHost host = null;
        System.ComponentModel.Design.DesignerTransaction tran = null;
        System.ComponentModel.IComponent root = null;
        System.ComponentModel.PropertyDescriptor prop = null;

        // A null host makes the method return without opening a transaction or touching any
        // property.
        host = GetEditorFromHandle((EditorHandle*)(((nint)editor + 120))).host;
        if (host != null)
        {
            tran = null;
            try
            {
                // The transaction is opened before the property lookup, so the change counts as
                // one designer unit. The finally block commits it on every exit, including the
                // early return for an unknown property. If CreateTransaction itself throws, tran
                // stays null and nothing is committed.
                tran = host.CreateTransaction();
                root = host.RootComponent;
                if (root != null)
                {
                    // The property is looked up by name through TypeDescriptor. A name the root
                    // does not expose returns null, and the method then exits without changing
                    // anything.
                    prop = System.ComponentModel.TypeDescriptor.GetProperties(root)[propertyName];
                    if (prop == null)
                    {
                        return;
                    }
                    prop.SetValue(root, value);
                }
                return;
            }
            finally
            {
                if (tran != null) tran.Commit();
            }
        }
    }

    public static unsafe void SetGridVisible(CFormEditorEx* editor, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool visible)
    {
        // Each call opens and commits its own transaction, so showing the grid and snapping to it
        // are recorded as two separate changes with the same value.
        SetRootComponentProperty(editor, "DrawGrid", visible);
        SetRootComponentProperty(editor, "SnapToGrid", visible);
    }

    unsafe public static void ToggleGridVisibility(CFormEditorEx* editor)
    {
        // gridVisible keeps the last state set here, not the designer's current value. Changing
        // the grid by other means puts the toggle out of step.
        gridVisible = !gridVisible;
        SetGridVisible(editor, gridVisible);
    }

    /// <summary>
    /// The second pointer goes to 0xf0 and the first to 0xec, so in memory the first comes before
    /// the second. Both are truncated to 32-bit words.
    /// </summary>
    unsafe public static void SetHostPointers(CFormEditorEx* editor, void * first, void * second)
    {
        *(int *)((nint)editor + 0xf0) = (int)second;
        *(int *)((nint)editor + 0xec) = (int)first;
    }

    /// <summary>
    /// Encodes the selection as a single number: 0 when the flag byte at 0x8c is clear, 1 when only
    /// the component behind the record at offset 92 is selected, otherwise count + 2. No selection
    /// gives 2, one other component 3, and two components 4, so values 0 and 1 never collide with
    /// counts.
    /// </summary>
    unsafe public static int GetSelectionState(CFormEditorEx* editor)
    {
        System.ComponentModel.Design.ISelectionService srv = null;
        object[] comps = null;

        if (*(byte *)((nint)editor + 0x8c) == 0)
        {
            return 0;
        }

        srv = (System.ComponentModel.Design.ISelectionService)GetEditorFromHandle((EditorHandle*)(((nint)editor + 120))).host.GetService(typeof(System.ComponentModel.Design.ISelectionService));
        comps = new object[srv.SelectionCount];
        srv.GetSelectedComponents().CopyTo(comps, 0);
        // The == compares references, so only that exact managed object counts as a match, not an
        // equal one.
        if (srv.SelectionCount == 1 && comps[0] == GetObjectFromHandle((ObjectHandle *)(*(int *)(((nint)editor + 92)))))
        {
            return 1;
        }

        return srv.SelectionCount + 2;
    }

    // Module entry

    public static unsafe int DllMain(HINSTANCE__* instance, uint reason, void* reserved)
    {
        // Reason 1 is process attach. The word at offset 32 moves to 28 and the one at 44 moves to
        // 40, and both sources are cleared afterwards.
        if (reason == 1u)
        {
            AFX_MODULE_STATE* state = AfxGetModuleState();
            *(int*)((nint)state + 28) = *(int*)((nint)state + 32);
            *(int*)((nint)state + 40) = *(int*)((nint)state + 44);
            *(int*)((nint)state + 32) = 0;
            *(int*)((nint)state + 44) = 0;
        }

        // Returning 1 for every reason means loading never fails because of this entry point.
        return 1;
    }

    public static void RunInitializer()
    {
        InitializeModule();
    }

    public static void RunTerminator()
    {
        TerminateModule();
    }

    public static void EmptyCallback()
    {
    }

    // CRes2Control

    public static unsafe void DestroyRes2Control(CRes2Control* control)
    {
        // CRes2Control begins with the ItemVector layout, so tidying that vector is its whole
        // teardown.
        TidyItemVector((ItemVector*)control);
    }

    // CResourceParser

    public static unsafe CResourceParser* ConstructResourceParser(CResourceParser* parser)
    {
        // Returns the pointer without initializing any field.
        return parser;
    }

    public static unsafe void DestroyResourceParser(CResourceParser* parser)
    {
    }

    unsafe public static void SerializeTo(CResourceParser* parser, CResItem* pResItem, IResourceReader resources)
    {
        // Every entry of the reader is copied into a ResourceWriter over a memory stream. A key
        // that is not a string throws InvalidCastException during the copy.
        System.Collections.IDictionaryEnumerator resEnumerator = resources.GetEnumerator();

        System.IO.MemoryStream mStream = new System.IO.MemoryStream();
        ResourceWriter rWriter = new ResourceWriter(mStream);

        while (resEnumerator.MoveNext())
        {
            rWriter.AddResource((string)resEnumerator.Key, resEnumerator.Value);
        }

        // Generate writes the accumulated resources into the stream, so it has to run before the
        // bytes are copied out. Otherwise the stream would be empty. The stream is closed only
        // after the copy finishes.
        rWriter.Generate();
        SerializeTo(parser, pResItem, mStream);
        mStream.Close();
    }

    unsafe public static void SerializeTo(CResourceParser* parser, CResItem* pResItem, System.IO.Stream cStream)
    {
        int cnt = 0;
        int ch = 0;
        // Length and Seek need a seekable stream. The buffer is sized to the full length before
        // reading starts, so the read position does not matter.
        int size = (int)cStream.Length;
        byte* buf = (byte*)AllocateBuffer((uint)size);

        cStream.Seek(0, System.IO.SeekOrigin.Begin);
        // The count check stops the loop at the allocated size even if the stream yields more
        // bytes, and end of stream ends it earlier.
        while ((ch = cStream.ReadByte()) != -1 && cnt < size)
        {
            *(sbyte*)((nint)buf + cnt) = (sbyte)ch;
            cnt = cnt + 1;
        }

        // The buffer goes to the item together with the length measured before reading.
        SetResourceBytes(pResItem, buf, (uint)size);
    }

    // StringBuffer iteration

    unsafe public static StringBuffer.const_iterator* Begin(StringBuffer* buffer, StringBuffer.const_iterator* result)
    {
        *(int*)result = *(int*)((nint)buffer + 4);
        return result;
    }

    unsafe public static StringBuffer.const_iterator* InitializeIterator(StringBuffer.const_iterator* iterator)
    {
        *(int*)iterator = 0;
        return iterator;
    }

    unsafe public static CResItem** GetIteratorItem(StringBuffer.const_iterator* iterator)
    {
        // The item pointer lives 8 bytes into the node the iterator refers to, and only its
        // address is computed here.
        return (CResItem**)(*(int*)iterator + 8);
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    unsafe public static bool IteratorsDiffer(StringBuffer.const_iterator* left, StringBuffer.const_iterator* right)
    {
        // Two iterators are the same position exactly when their stored words are equal.
        return *(int*)left != *(int*)right;
    }

    public static unsafe void DestroyLanguageEntry(std.language_entry* entry)
    {
        // The language descriptor is embedded 4 bytes into the entry, so only that part is freed
        // and the entry memory stays put.
        FreeLanguageDescriptor((CLangDescr*)((nint)entry + 4));
    }

    public static unsafe void ReleasePlacement(void* pointer, void* place)
    {
    }

    // CResourceParserProxy

    public static unsafe CResourceParserProxy* AssignResourceParserProxy(CResourceParserProxy* target, CResourceParserProxy* source)
    {
        // The source proxy is not read, and the target comes back as it was.
        return target;
    }

    public static unsafe CResourceParserProxy* ConstructResourceParserProxy(CResourceParserProxy* proxy)
    {
        return proxy;
    }

    public static unsafe void DestroyResourceParserProxy(CResourceParserProxy* proxy)
    {
    }
}
