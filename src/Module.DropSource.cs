internal unsafe partial class Module
{
    public static DataStorage* MoveStorage(DataStorage* _First, DataStorage* _Last, DataStorage* _Dest)
    {
        std._Nonscalar_ptr_iterator_tag category = default(std._Nonscalar_ptr_iterator_tag);
        return MoveStorageItems(_First, _Last, _Dest, category);
    }

    public static DataStorage* AllocateStorageBlock(uint _Count, DataStorage* hint)
    {
        return (DataStorage*)@new(_Count << 3);
    }

    public static sbyte* AllocateCharBlock(uint _Count, sbyte* hint)
    {
        return (sbyte*)@new(_Count);
    }

    public static std._Nonscalar_ptr_iterator_tag StorageIteratorCategory(DataStorage** first, DataStorage** second)
    {
        std._Nonscalar_ptr_iterator_tag category = default(std._Nonscalar_ptr_iterator_tag);
        return category;
    }

    public static void DestroyStorageRange(DataStorage* _First, DataStorage* _Last, std.storage_allocator* _Al, std._Nonscalar_ptr_iterator_tag category)
    {
    }

    public static DataStorage* UninitializedCopyStorage(DataStorage* _First, DataStorage* _Last, DataStorage* _Dest, std.storage_allocator* _Al)
    {
        std._Nonscalar_ptr_iterator_tag category = default(std._Nonscalar_ptr_iterator_tag);
        return UninitializedCopyStorageItems(_First, _Last, _Dest, _Al, category);
    }

    public static void DestroyStorageElement(std.storage_allocator* self, DataStorage* _Ptr)
    {
    }

    public static void DestroyStorageItem(DataStorage* _Ptr)
    {
    }

    /// <summary>
    /// Constant used as a count by callers.
    /// </summary>
    public static uint Three()
    {
        return 3;
    }

    public static IDropSource* AsDropSource(IDropSource* self)
    {
        return self;
    }

    /// <summary>
    /// Reference count stored at offset 4.
    /// </summary>
    public static uint DropSourceAddRef(ShellUtils.DropSource* self)
    {
        uint* count = (uint*)((nint)self + 4);
        *(int*)count = *(int*)count + 1;
        return *(uint*)((nint)self + 4);
    }

    public static uint DropSourceRelease(ShellUtils.DropSource* self)
    {
        uint* count = (uint*)((nint)self + 4);
        *(int*)count = *(int*)count + -1;
        // The count is read before any delete, because self must not be touched once it has been
        // freed.
        uint _Result = *(uint*)((nint)self + 4);
        if (_Result == 0)
        {
            // At zero the GC handle is released before the memory is freed.
            DropSourceDestroy(self);
            delete((void*)self);
        }

        return _Result;
    }

    /// <summary>
    /// Flag bit 1 chooses whether the memory is also freed; without it only the contained handle is
    /// released.
    /// </summary>
    public static void* DropSourceDelete(ShellUtils.DropSource* self, uint flags)
    {
        DropSourceDestroy(self);
        if ((flags & 1) != 0)
        {
            delete((void*)self);
        }

        return (void*)self;
    }

    public static void DropSourceDestroy(ShellUtils.DropSource* self)
    {
        // Offset 8 holds a GCHandle stored as a 32-bit value; freeing it lets the garbage
        // collector reclaim the referenced object, and the slot is zeroed afterwards.
        uint* slot = (uint*)((nint)self + 8);
        System.Runtime.InteropServices.GCHandle handle;
        System.IntPtr pointer;
        pointer = default(System.IntPtr);
        pointer = new System.IntPtr(*(int*)slot);
        handle = (System.Runtime.InteropServices.GCHandle)pointer;
        System.Runtime.InteropServices.GCHandle target = handle;
        target.Free();
        *(int*)slot = 0;
    }

    public static ControlHandle* ConstructControlHandle(ControlHandle* self, System.Windows.Forms.Control control)
    {
        System.Runtime.InteropServices.GCHandle handle;
        // A normal handle keeps the control reachable from native memory until FreeControlHandle
        // frees it. The handle is stored as a 32-bit integer, so this layout assumes 32-bit
        // pointers.
        System.Runtime.InteropServices.GCHandle allocated = System.Runtime.InteropServices.GCHandle.Alloc((object)control);
        handle = allocated;
        System.IntPtr pointer = (System.IntPtr)handle;
        *(int*)self = pointer.ToInt32();
        return (ControlHandle*)self;
    }

    /// <summary>
    /// Must be called exactly once for each ConstructControlHandle; the slot is zeroed once the
    /// handle is freed.
    /// </summary>
    public static void FreeControlHandle(ControlHandle* self)
    {
        System.Runtime.InteropServices.GCHandle handle;
        System.IntPtr pointer;
        pointer = default(System.IntPtr);
        pointer = new System.IntPtr(*(int*)self);
        handle = (System.Runtime.InteropServices.GCHandle)pointer;
        System.Runtime.InteropServices.GCHandle target = handle;
        target.Free();
        *(int*)self = 0;
    }

    /// <summary>
    /// Converting a freed or zeroed handle back into a GCHandle throws, so this is valid only
    /// between construction and FreeControlHandle.
    /// </summary>
    public static System.Windows.Forms.Control GetControl(ControlHandle* self)
    {
        System.IntPtr pointer;
        pointer = default(System.IntPtr);
        pointer = new System.IntPtr(*(int*)self);
        System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)pointer;
        return (System.Windows.Forms.Control)handle.Target;
    }

    public static System.Windows.Forms.Control ControlTarget(ControlHandle* self)
    {
        System.Runtime.InteropServices.GCHandle handle;
        System.IntPtr pointer;
        pointer = default(System.IntPtr);
        pointer = new System.IntPtr(*(int*)self);
        handle = (System.Runtime.InteropServices.GCHandle)pointer;
        return (System.Windows.Forms.Control)handle.Target;
    }

    public static int GetObject(void* h, int c, void* pv)
    {
        return GetObjectW(h, c, pv);
    }

    public static IEnumFORMATETC* AsEnumFormatEtc(IEnumFORMATETC* self)
    {
        return self;
    }

    /// <summary>
    /// Reference count at offset 4, the same scheme as DropSource.
    /// </summary>
    public static uint EnumFormatEtcAddRef(ShellUtils.CEnumFormatEtc* self)
    {
        uint* count = (uint*)((nint)self + 4);
        *(int*)count = *(int*)count + 1;
        return *(uint*)((nint)self + 4);
    }
}
