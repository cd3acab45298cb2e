using System.Runtime.InteropServices;

/// <summary>
/// Native types as a 32-bit build lays them out: each is read at byte offsets, so only its size
/// is declared. A stored address takes 32 bits.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _GUID { }

/// <summary>
/// cfFormat at 0 (16 bits), ptd at 4, dwAspect at 8, lindex at 12, tymed at 16.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 20)]
internal struct tagFORMATETC { }

/// <summary>
/// No offset fixes this one, so its handle and pUnkForRelease take the native pointer width.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct tagSTGMEDIUM
{
    public uint tymed;
    public void* hGlobal;
    public IUnknown* pUnkForRelease;
}

/// <summary>
/// The addresses of its FORMATETC block at 0 and its STGMEDIUM block at 4.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct DataStorage { }

[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct exception { }

/// <summary>
/// A GCHandle as a 32-bit value.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct ControlHandle { }

internal struct _s__ThrowInfo { }
internal struct _OSVERSIONINFOW { }

internal struct IUnknown { }
public struct IDataObject { }
internal struct IDropSource { }
internal struct IEnumFORMATETC { }
internal struct IAdviseSink { }
internal struct IEnumSTATDATA { }
internal struct IDropTargetHelper { }

namespace std
{
    internal struct allocator { }
    internal struct char_allocator { }
    internal struct storage_allocator { }
    internal struct string_value { }
    internal struct storage_value { }
    internal struct format_allocator { }
    internal struct format_value { }
    internal struct _String_base { }
    internal struct _Nonscalar_ptr_iterator_tag { }

    /// <summary>
    /// The text inline, or its heap address, at 4; the length at 20; the capacity at 24.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 28)]
    internal struct basic_string { }

    /// <summary>
    /// The message string at 12.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 40)]
    internal struct logic_error { }

    /// <summary>
    /// The vector of DataStorage: first at 4, last at 8, end of the block at 12. An iterator is
    /// written as int and read as a pointer, so it holds one pointer whose upper half stays zero.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct storage_vector
    {
        internal struct iterator { private System.IntPtr pointer; }
        internal struct const_iterator { private System.IntPtr pointer; }
    }

    /// <summary>
    /// The vector of tagFORMATETC, laid out as storage_vector.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct format_vector
    {
        internal struct iterator { private System.IntPtr pointer; }
        internal struct const_iterator { private System.IntPtr pointer; }
    }
}

namespace ShellUtils
{
    /// <summary>
    /// The method table at 0, the vector of DataStorage at 4.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 20)]
    internal struct CDataObject { }

    /// <summary>
    /// The method table at 0, the reference count at 4, the vector of formats at 8, the cursor at 24.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 28)]
    internal struct CEnumFormatEtc { }

    /// <summary>
    /// The method table at 0, the reference count at 4, the control's GCHandle at 8.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct DropSource { }
}
