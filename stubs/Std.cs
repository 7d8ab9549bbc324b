// Stand-in for the parts of the C++ standard library and boost that the module calls: the vectors'
// length errors, the string reference and the tag and allocator types of its templates.
using System.Runtime.InteropServices;

internal partial class Module
{
    // "vector too long": each vector kind's length error.
    public static unsafe void ThrowLengthError(ItemVector* vector)
    {
        throw new System.ArgumentOutOfRangeException("count", "vector too long");
    }

    public static unsafe void ThrowLengthError(ByteVector* vector)
    {
        throw new System.ArgumentOutOfRangeException("count", "vector too long");
    }

    public static unsafe void ThrowLengthError(CharVector* vector)
    {
        throw new System.ArgumentOutOfRangeException("count", "vector too long");
    }

    public static unsafe sbyte* StringRefText(StringRef* text)
    {
        return (sbyte*)*(int*)text;
    }
}

// A string reference: its text pointer at +0.
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct StringRef { }

namespace std
{
    internal struct _Scalar_ptr_iterator_tag { }

    internal struct _Nonscalar_ptr_iterator_tag { }

    // The allocators of the item, control and resource-item vectors.
    internal struct int_allocator { }

    internal struct control_allocator { }

    internal struct res_item_allocator { }

    // Its message's StringRef at +12.
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct logic_error { }

    // A language entry: its CLangDescr at +4.
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct language_entry { }
}

namespace boost
{
    internal struct noncopyable { }
}
