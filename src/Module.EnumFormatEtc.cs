internal unsafe partial class Module
{
    /// <summary>
    /// Counts the same way as DropSourceRelease. At zero, EnumFormatEtcDestroy frees the format
    /// buffer, and then the enumerator itself is deleted.
    /// </summary>
    public static uint EnumFormatEtcRelease(ShellUtils.CEnumFormatEtc* self)
    {
        uint _Result = --*(uint*)((nint)self + 4);
        if (_Result == 0)
        {
            EnumFormatEtcDestroy(self);
            delete(self);
        }

        return _Result;
    }

    /// <summary>
    /// Bit 1 of flags decides whether the enumerator's own memory is freed after its format buffer.
    /// The original pointer is returned either way.
    /// </summary>
    public static void* EnumFormatEtcDelete(ShellUtils.CEnumFormatEtc* self, uint flags)
    {
        EnumFormatEtcDestroy(self);
        if ((flags & 1) != 0)
        {
            delete(self);
        }

        return self;
    }

    /// <summary>
    /// The format vector starts at offset 8, so its first, last and end pointers sit at offsets 12,
    /// 16 and 20 of the enumerator. The buffer is freed as one block and the pointers are zeroed,
    /// leaving the cursor at 24 as it was.
    /// </summary>
    public static void EnumFormatEtcDestroy(ShellUtils.CEnumFormatEtc* self)
    {
        std.format_vector* formats = (std.format_vector*)((nint)self + 8);
        void* buffer = (void*)*(int*)((nint)formats + 4);
        if (buffer != null)
        {
            delete(buffer);
        }

        *(int*)((nint)formats + 4) = 0;
        *(int*)((nint)formats + 8) = 0;
        *(int*)((nint)formats + 12) = 0;
    }

    public static int EnumFormatEtcSkip(ShellUtils.CEnumFormatEtc* self, uint count)
    {
        int first = *(int*)((nint)self + 12);
        // FORMATETC entries are 20 bytes, so 60 bytes between first and last is 3 formats. An
        // unallocated vector counts as 0.
        int size = (first != 0 ? (*(int*)((nint)self + 16) - first) / 20 : 0);
        // The cursor is at offset 24. With 3 formats, cursor 1 and count 2, the result is 3, the
        // end, so the cursor moves there; past the end, S_FALSE is returned and it stays where it was.
        uint position = count + *(uint*)((nint)self + 24);
        if (position > (uint)size)
        {
            return S_FALSE;
        }

        *(uint*)((nint)self + 24) = position;
        return S_OK;
    }

    /// <summary>
    /// Moves the cursor back to the first format. The format list itself is unchanged.
    /// </summary>
    public static int EnumFormatEtcReset(ShellUtils.CEnumFormatEtc* self)
    {
        *(int*)((nint)self + 24) = 0;
        return S_OK;
    }

    /// <summary>
    /// A null out pointer is rejected before anything is allocated.
    /// </summary>
    public static int EnumFormatEtcClone(ShellUtils.CEnumFormatEtc* self, IEnumFORMATETC** clone)
    {
        if (clone == null)
        {
            return E_POINTER;
        }

        ShellUtils.CEnumFormatEtc* result;
        // Uses the same guarded allocation as DataObjectEnumFormatEtc. Here the new enumerator is
        // built from this enumerator's format vector at offset 8, not from a data object's
        // storage.
        ShellUtils.CEnumFormatEtc* memory = (ShellUtils.CEnumFormatEtc*)@new(28u);
        bool constructed = false;
        try
        {
            if (memory != null)
            {
                result = EnumFormatEtcConstruct(memory, (std.format_vector*)((nint)self + 8));
            }
            else
            {
                result = null;
            }

            constructed = true;
        }
        finally
        {
            if (!constructed) delete(memory);
        }

        // On allocation failure, *clone is left as the caller had it, unlike
        // DataObjectEnumFormatEtc, which zeroes its out pointer first. On success the cursor at
        // offset 24 is copied, so if the original stands at 2, the clone also continues from entry
        // 2.
        if (result == null)
        {
            return E_OUTOFMEMORY;
        }

        *(int*)((nint)result + 24) = *(int*)((nint)self + 24);
        *clone = (IEnumFORMATETC*)result;
        return S_OK;
    }

    /// <summary>
    /// The three pointers at offsets 4, 8 and 12 start at zero. This is the empty state that
    /// FormatSize and FormatCapacity report as 0.
    /// </summary>
    public static std.format_vector* ConstructFormatVector(std.format_vector* self)
    {
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        *(int*)((nint)self + 12) = 0;
        return self;
    }

    public static void DestroyFormatVector(std.format_vector* self)
    {
        void* buffer = (void*)*(int*)((nint)self + 4);
        if (buffer != null)
        {
            delete(buffer);
        }

        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        *(int*)((nint)self + 12) = 0;
    }

    public static std.format_vector.const_iterator* FormatBegin(std.format_vector* self, std.format_vector.const_iterator* _Left)
    {
        *(int*)_Left = *(int*)((nint)self + 4);
        return _Left;
    }

    public static std.format_vector.const_iterator* FormatEnd(std.format_vector* self, std.format_vector.const_iterator* _Right)
    {
        *(int*)_Right = *(int*)((nint)self + 8);
        return _Right;
    }

    /// <summary>
    /// Divides the bytes from first to last by the 20-byte FORMATETC size: 100 bytes gives 5
    /// formats.
    /// </summary>
    public static uint FormatSize(std.format_vector* self)
    {
        int first = *(int*)((nint)self + 4);
        return (uint)(first != 0 ? (*(int*)((nint)self + 8) - first) / 20 : 0);
    }

    /// <summary>
    /// Storage iterators hold a raw element address. Begin copies the first pointer at offset 4,
    /// and end copies the one-past-last pointer at offset 8.
    /// </summary>
    public static std.storage_vector.const_iterator* StorageBegin(std.storage_vector* self, std.storage_vector.const_iterator* _Left)
    {
        *(int*)_Left = *(int*)((nint)self + 4);
        return _Left;
    }

    public static std.storage_vector.const_iterator* StorageEnd(std.storage_vector* self, std.storage_vector.const_iterator* _Right)
    {
        *(int*)_Right = *(int*)((nint)self + 8);
        return _Right;
    }

    public static DataStorage* StorageConstIteratorValue(std.storage_vector.const_iterator* self)
    {
        return *(DataStorage**)self;
    }

    /// <summary>
    /// Advances by one 8-byte element.
    /// </summary>
    public static std.storage_vector.const_iterator* IncrementStorageConstIterator(std.storage_vector.const_iterator* self)
    {
        *(int*)self = *(int*)self + 8;
        return self;
    }

    public static tagFORMATETC* FormatConstIteratorValue(std.format_vector.const_iterator* self)
    {
        return *(tagFORMATETC**)self;
    }

    /// <summary>
    /// Advances by one 20-byte FORMATETC.
    /// </summary>
    public static std.format_vector.const_iterator* IncrementFormatConstIterator(std.format_vector.const_iterator* self)
    {
        *(int*)self = *(int*)self + 20;
        return self;
    }

    public static bool FormatNotEqual(std.format_vector.const_iterator* self, std.format_vector.const_iterator* _Right)
    {
        return *(tagFORMATETC**)self != *(tagFORMATETC**)_Right;
    }

    /// <summary>
    /// Computes end (offset 12) minus first, divided by 20: a 200-byte block holds 10 formats.
    /// </summary>
    public static uint FormatCapacity(std.format_vector* self)
    {
        int first = *(int*)((nint)self + 4);
        return (uint)(first != 0 ? (*(int*)((nint)self + 12) - first) / 20 : 0);
    }

    public static std.format_vector.iterator* FormatBegin(std.format_vector* self, std.format_vector.iterator* _Left)
    {
        *(int*)_Left = *(int*)((nint)self + 4);
        return _Left;
    }

    public static std.format_vector.iterator* FormatEnd(std.format_vector* self, std.format_vector.iterator* _Right)
    {
        *(int*)_Right = *(int*)((nint)self + 8);
        return _Right;
    }

    /// <summary>
    /// As in StorageBuy, the pointers are cleared first, and a zero request returns false with no
    /// allocation. On success, first and last both point at the new block, and end lies _Capacity *
    /// 20 bytes past it; for example, 3 formats reserve 60 bytes.
    /// </summary>
    public static bool FormatBuy(std.format_vector* self, uint _Capacity)
    {
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        *(int*)((nint)self + 12) = 0;
        if (_Capacity == 0)
        {
            return false;
        }

        // 214748364 times 20 still fits in 32 bits, since 4294967295 / 20 is about 214748364.75;
        // larger requests go to FormatTooLong before any allocation.
        if (_Capacity > 214748364)
        {
            FormatTooLong(self);
        }

        uint _Count = _Capacity * 20;
        void* buffer = @new(_Count);
        *(int*)((nint)self + 4) = (int)buffer;
        *(int*)((nint)self + 8) = (int)buffer;
        *(int*)((nint)self + 12) = (int)_Count + (int)buffer;
        return true;
    }
}
