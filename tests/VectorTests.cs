/*
 * Tests Module's vector routines by reading their storage through raw offsets. The int at offset 4
 * is the first item's address and the int at offset 8 is one past the last item, as Vector writes
 * them and Items reads them. Vector allocates the requested capacity, then appends each item by
 * storing it at the offset-8 address and advancing that address by 4. The assembly attribute turns
 * off xUnit's parallel execution, so the tests in every class run one at a time.
 */
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public unsafe class VectorTests
{
    // An ItemVector from the heap stand-in with the given capacity and items.
    private static ItemVector* Vector(uint capacity, params int[] items)
    {
        ItemVector* vector = (ItemVector*)Module.AllocateMemory(16);
        // Allocation gives the vector storage of the given capacity; the items are then appended
        // by hand.
        Module.AllocateItemVector(vector, capacity);
        foreach (int item in items)
        {
            *(int*)*(int*)((nint)vector + 8) = item;
            *(int*)((nint)vector + 8) += 4;
        }

        return vector;
    }

    private static int[] Items(void* vector)
    {
        int* first = (int*)*(int*)((nint)vector + 4);
        // The count is the byte distance from first to last divided by 4; for example, first
        // 0x1000 and last 0x100C give 3.
        return Enumerable.Range(0, (*(int*)((nint)vector + 8) - (int)first) / 4).Select(i => first[i]).ToArray();
    }

    [Theory]
    [InlineData(4u, 4, true)]   // the source fits in the target's size: overwritten and trimmed
    [InlineData(4u, 1, true)]   // it fits in the capacity: overwritten and appended
    [InlineData(1u, 1, false)]  // it does not fit: storage reallocated
    public void AssignItemVector_copies_the_source_in_each_case(uint targetCapacity, int targetCount, bool sameStorage)
    {
        ItemVector* target = Vector(targetCapacity, Enumerable.Range(1, targetCount).ToArray());
        // The first-item address is kept so that reuse of the storage can be told apart from
        // reallocation.
        int storage = *(int*)((nint)target + 4);

        Module.AssignItemVector(target, Vector(3, 7, 8, 9));

        Assert.Equal(new[] { 7, 8, 9 }, Items(target));
        // With a capacity of 4 the three items fit in place, but a capacity of 1 cannot hold them,
        // so the first address changes.
        Assert.Equal(sameStorage, storage == *(int*)((nint)target + 4));
    }

    [Fact]
    public void AssignItemVector_empties_on_an_empty_source_and_keeps_itself()
    {
        ItemVector* target = Vector(2, 5, 6);
        // Assigning a vector to itself leaves its items as they were.
        Module.AssignItemVector(target, target);
        Assert.Equal(new[] { 5, 6 }, Items(target));

        Module.AssignItemVector(target, Vector(0));
        // An empty source clears both the first address and the int at offset 12, rather than
        // keeping the empty storage.
        Assert.Equal(0, *(int*)((nint)target + 4));
        Assert.Equal(0, *(int*)((nint)target + 12));
    }

    [Fact]
    public void Allocate_reports_no_storage_for_zero_and_throws_past_the_limit()
    {
        ItemVector* items = Vector(2, 1, 2);
        // A capacity of zero returns false, and Items then finds no items at all.
        Assert.False(Module.AllocateItemVector(items, 0));
        Assert.Equal(new int[0], Items(items));

        void* vector = Module.AllocateMemory(16);
        // All three kinds of vector reject the same oversized count by throwing
        // ArgumentOutOfRangeException.
        Assert.Throws<System.ArgumentOutOfRangeException>(() => Module.AllocateItemVector((ItemVector*)vector, 0x40000000));
        Assert.Throws<System.ArgumentOutOfRangeException>(() => Module.AllocateByteVector((ByteVector*)vector, 0x40000000));
        Assert.Throws<System.ArgumentOutOfRangeException>(() => Module.AllocateCharVector((CharVector*)vector, 0x40000000));
    }

    [Fact]
    public void Control_and_resource_vectors_fill_copy_and_tidy()
    {
        ByteVector* controls = (ByteVector*)Module.AllocateMemory(16);
        Module.AllocateByteVector(controls, 4);
        CControl** first = (CControl**)*(int*)((nint)controls + 4);
        CControl* value = (CControl*)0x1234;
        // FillItems writes the value into the first two slots; slot 2 is set by hand and slot 3 is
        // left for the backward copy.
        Module.FillItems(first, 2, &value, (std.control_allocator*)controls, default(std._Scalar_ptr_iterator_tag));
        first[2] = (CControl*)0x99;
        // Shifting right by one inside the same storage keeps every item.
        Module.CopyItemsBackward(first, first + 3, first + 4, default(std._Scalar_ptr_iterator_tag));
        // Copying slots 0 to 2 backward into slots 1 to 3 gives 0x1234, 0x1234, 0x99 there, while
        // slot 0 keeps 0x1234.
        Assert.Equal(new[] { 0x1234, 0x1234, 0x1234, 0x99 }, Enumerable.Range(0, 4).Select(i => (int)first[i]).ToArray());
        Module.DestroyByteVector(controls);
        // Destroying the vector zeroes its first address.
        Assert.Equal(0, *(int*)((nint)controls + 4));

        CharVector* resources = (CharVector*)Module.AllocateMemory(16);
        Module.AllocateCharVector(resources, 3);
        CResItem** items = (CResItem**)*(int*)((nint)resources + 4);
        CResItem* item = (CResItem*)0x42;
        Module.FillItems(items, 1, &item, (std.res_item_allocator*)resources, default(std._Scalar_ptr_iterator_tag));
        // The single item is copied into slot 1, and the returned end points past the last slot
        // written, at items + 2.
        CResItem** end = Module.UncheckedCopyItems(items, items + 1, items + 1, (std.res_item_allocator*)resources, default(std._Scalar_ptr_iterator_tag));
        Assert.Equal(0x42, (int)items[1]);
        Assert.True(end == items + 2);
        Module.DestroyCharVector(resources);
        // Destroying the vector clears its int at offset 12.
        Assert.Equal(0, *(int*)((nint)resources + 12));
    }

    [Fact]
    public void Copy_through_iterators_and_the_vector_wrappers()
    {
        ItemVector* source = Vector(3, 4, 5, 6);
        ItemVector* dest = Vector(3);
        int first = *(int*)((nint)source + 4), last = *(int*)((nint)source + 8);
        // The iterators are raw first and last addresses reinterpreted as const_iterator;
        // CopyItems copies the three ints and returns the destination end.
        int* end = Module.CopyItems(dest, *(ItemVector.const_iterator*)&first, *(ItemVector.const_iterator*)&last,
            (int*)*(int*)((nint)dest + 4));
        Assert.Equal(new[] { 4, 5, 6 }, Enumerable.Range(0, 3).Select(i => ((int*)*(int*)((nint)dest + 4))[i]).ToArray());
        Assert.True(end == (int*)*(int*)((nint)dest + 4) + 3);

        // The 24-byte param starts with an item vector; its byte at offset 16 and its int at
        // offset 20 are copied along with the items.
        CFormEditorParam* param = (CFormEditorParam*)Module.AllocateMemory(24);
        Module.AllocateItemVector((ItemVector*)param, 0);
        CFormEditorParam* sourceParam = (CFormEditorParam*)Module.AllocateMemory(24);
        Module.AllocateItemVector((ItemVector*)sourceParam, 0);
        Module.AssignItemVector((ItemVector*)sourceParam, source);
        *(byte*)((nint)sourceParam + 16) = 1;
        *(int*)((nint)sourceParam + 20) = 77;
        Module.AssignFormEditorParam(param, sourceParam);
        Assert.Equal(new[] { 4, 5, 6 }, Items(param));
        Assert.Equal(1, *(byte*)((nint)param + 16));
        Assert.Equal(77, *(int*)((nint)param + 20));
        Module.DestroyFormEditorParam(param);
        // Destroying the param clears its first address.
        Assert.Equal(0, *(int*)((nint)param + 4));

        // This destroy routine is applied to an item vector, and it zeroes the int at offset 8.
        Module.DestroyRes2Control((CRes2Control*)source);
        Assert.Equal(0, *(int*)((nint)source + 8));
    }
}
