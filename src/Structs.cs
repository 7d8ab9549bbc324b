/*
 * Declares the module's native structs with only their byte sizes, so that pointer types and
 * allocations match the native blocks while every member is read or written at a fixed offset.
 * Start.CreateEditor, for example, allocates and zeroes 0xF4 bytes for a CFormEditorEx before
 * writing to it at +92, +120, +124 and +0x8C.
 */
using System.Runtime.InteropServices;

// The module's native structs. Their members are reached only through fixed offsets (see Module),
// so each is declared with its size alone; pointers and GC handles are 4-byte ints.

[StructLayout(LayoutKind.Sequential, Size = 0xF4)]
internal struct CFormEditorEx { }

/// <summary>
/// Start.CreateControl fills it: the control's handle at +0, a child vector at +4 whose begin and
/// end pointers FindControl reads at +8 and +12, and a table handle at +0x14.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 0x18)]
internal struct CControl { }

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct ItemVector
{
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct const_iterator { }
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct ByteVector { }

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct CharVector { }

[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct CFormEditorParam { }

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct CRes2Control { }

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct StringBuffer
{
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct const_iterator { }
}

/// <summary>
/// SetResourceBytes keeps the byte pointer at +0, freeing any earlier one, and the count at +4.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct CResItem { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct ObjectHandle { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct TableHandle { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct ListHandle { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct ControlHandle { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct EditorHandle { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct CLangDescr { }

internal struct CDFM2Control { }

internal struct CResourceParser { }

internal struct CResourceParserProxy { }

internal struct CFile2Items { }

internal struct CPropName { }

internal struct CPropValue { }

internal struct PropertyNode { }

internal struct PropertyEntry { }
