internal unsafe partial class Module
{
    public static DataStorage* MoveStorage(DataStorage* _First, DataStorage* _Last, DataStorage* _Dest)
    {
        return MoveStorageItems(_First, _Last, _Dest, default);
    }

    /// <summary>
    /// _Count &lt;&lt; 3 gives the byte count for 8-byte elements, so 5 elements request 40 bytes.
    /// The hint is ignored.
    /// </summary>
    public static DataStorage* AllocateStorageBlock(uint _Count, DataStorage* hint)
    {
        return (DataStorage*)@new(_Count << 3);
    }

    /// <summary>
    /// Allocates one byte per character, and the hint is ignored.
    /// </summary>
    public static sbyte* AllocateCharBlock(uint _Count, sbyte* hint)
    {
        return (sbyte*)@new(_Count);
    }

    /// <summary>
    /// Returns a default tag value. Only its type matters, because the type selects the overload of
    /// the range helpers that runs.
    /// </summary>
    public static std._Nonscalar_ptr_iterator_tag StorageIteratorCategory(DataStorage** first, DataStorage** second)
    {
        return default;
    }

    public static void DestroyStorageRange(DataStorage* _First, DataStorage* _Last, std.storage_allocator* _Al, std._Nonscalar_ptr_iterator_tag category)
    {
    }

    public static DataStorage* UninitializedCopyStorage(DataStorage* _First, DataStorage* _Last, DataStorage* _Dest, std.storage_allocator* _Al)
    {
        return UninitializedCopyStorageItems(_First, _Last, _Dest, _Al, default);
    }

    public static void DestroyStorageElement(std.storage_allocator* self, DataStorage* _Ptr)
    {
    }

    public static void DestroyStorageItem(DataStorage* _Ptr)
    {
    }

    public static uint Three()
    {
        return 3;
    }

    public static IDropSource* AsDropSource(IDropSource* self)
    {
        return self;
    }

    /// <summary>
    /// The reference count lives at offset 4. The count after incrementing is returned.
    /// </summary>
    public static uint DropSourceAddRef(ShellUtils.DropSource* self)
    {
        return ++*(uint*)((nint)self + 4);
    }

    /// <summary>
    /// When the count reaches zero, DropSourceDestroy first frees the handle at offset 8, and then
    /// the object's own memory is deleted. The zero returned was read before that free.
    /// </summary>
    public static uint DropSourceRelease(ShellUtils.DropSource* self)
    {
        uint _Result = --*(uint*)((nint)self + 4);
        if (_Result == 0)
        {
            DropSourceDestroy(self);
            delete(self);
        }

        return _Result;
    }

    /// <summary>
    /// Bit 1 of flags decides whether the memory is freed after destruction. Either way the
    /// original pointer is returned.
    /// </summary>
    public static void* DropSourceDelete(ShellUtils.DropSource* self, uint flags)
    {
        DropSourceDestroy(self);
        if ((flags & 1) != 0)
        {
            delete(self);
        }

        return self;
    }

    /// <summary>
    /// Offset 8 holds a GCHandle stored as a 32-bit integer. Freeing it lets its target be
    /// collected, and the slot is zeroed afterwards.
    /// </summary>
    public static void DropSourceDestroy(ShellUtils.DropSource* self)
    {
        int* slot = (int*)((nint)self + 8);
        ((System.Runtime.InteropServices.GCHandle)new System.IntPtr(*slot)).Free();
        *slot = 0;
    }

    /// <summary>
    /// GCHandle.Alloc keeps the control reachable until FreeControlHandle runs. The handle is
    /// stored as a 32-bit integer in the first field.
    /// </summary>
    public static ControlHandle* ConstructControlHandle(ControlHandle* self, System.Windows.Forms.Control control)
    {
        *(int*)self = ((System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(control)).ToInt32();
        return self;
    }

    public static void FreeControlHandle(ControlHandle* self)
    {
        ((System.Runtime.InteropServices.GCHandle)new System.IntPtr(*(int*)self)).Free();
        *(int*)self = 0;
    }

    /// <summary>
    /// Rebuilds the GCHandle from the stored integer and returns its target cast to Control.
    /// ControlTarget does exactly the same.
    /// </summary>
    public static System.Windows.Forms.Control GetControl(ControlHandle* self)
    {
        return (System.Windows.Forms.Control)((System.Runtime.InteropServices.GCHandle)new System.IntPtr(*(int*)self)).Target;
    }

    public static System.Windows.Forms.Control ControlTarget(ControlHandle* self)
    {
        return (System.Windows.Forms.Control)((System.Runtime.InteropServices.GCHandle)new System.IntPtr(*(int*)self)).Target;
    }

    /// <summary>
    /// Forwards unchanged to GetObjectW.
    /// </summary>
    public static int GetObject(void* h, int c, void* pv)
    {
        return GetObjectW(h, c, pv);
    }

    public static IEnumFORMATETC* AsEnumFormatEtc(IEnumFORMATETC* self)
    {
        return self;
    }

    /// <summary>
    /// Uses the same reference count at offset 4 that EnumFormatEtcRelease decrements.
    /// </summary>
    public static uint EnumFormatEtcAddRef(ShellUtils.CEnumFormatEtc* self)
    {
        return ++*(uint*)((nint)self + 4);
    }
}
