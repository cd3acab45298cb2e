internal unsafe partial class Module
{
    /// <summary>
    /// These are COM HRESULT values. Negative values mean failure, and zero or positive values mean
    /// success, so S_FALSE, OLE_S_USEREG and DATA_S_SAMEFORMATETC all pass a SUCCEEDED check.
    /// </summary>
    private const int S_OK = 0;
    private const int S_FALSE = 1;
    private const int E_NOTIMPL = -2147467263;
    private const int E_POINTER = -2147467261;
    private const int E_OUTOFMEMORY = -2147024882;
    private const int OLE_S_USEREG = 262144;
    private const int OLE_E_ADVISENOTSUPPORTED = -2147221501;
    private const int DATA_S_SAMEFORMATETC = 262448;

    /// <summary>
    /// Returns its argument unchanged. Only the pointer's static type changes, to the interface the
    /// caller asked for.
    /// </summary>
    public static IDataObject* AsDataObject(IDataObject* self)
    {
        return self;
    }

    public static IUnknown* AsUnknown(IUnknown* self)
    {
        return self;
    }

    /// <summary>
    /// Returns a fixed value without reading or changing any count. AddRef and Release on this data
    /// object therefore never free it here.
    /// </summary>
    public static uint DataObjectAddRef(ShellUtils.CDataObject* self)
    {
        return 2;
    }

    /// <summary>
    /// Returns 1 no matter how many calls came before. Unlike DropSourceRelease and
    /// EnumFormatEtcRelease, it deletes nothing.
    /// </summary>
    public static uint DataObjectRelease(ShellUtils.CDataObject* self)
    {
        return 1;
    }

    /// <summary>
    /// Always reports E_NOTIMPL. Filling a medium that the caller supplies is not offered, and
    /// *medium is left untouched.
    /// </summary>
    public static int DataObjectGetDataHere(ShellUtils.CDataObject* self, tagFORMATETC* format, tagSTGMEDIUM* medium)
    {
        return E_NOTIMPL;
    }

    /// <summary>
    /// Returns DATA_S_SAMEFORMATETC without writing to result. This tells the caller that the
    /// requested format is already canonical, so result keeps whatever the caller put there.
    /// </summary>
    public static int DataObjectGetCanonicalFormatEtc(ShellUtils.CDataObject* self, tagFORMATETC* format, tagFORMATETC* result)
    {
        return DATA_S_SAMEFORMATETC;
    }

    /// <summary>
    /// The out pointer is zeroed first, so every early or failing path hands back null. Only the
    /// get direction (DATADIR_GET, value 1) is served. For any other direction, OLE_S_USEREG tells
    /// OLE to read the formats from the registry instead. For a get request, a new enumerator is
    /// built over the storage vector at offset 4 of this object.
    /// </summary>
    public static int DataObjectEnumFormatEtc(ShellUtils.CDataObject* self, uint direction, IEnumFORMATETC** enumerator)
    {
        *(int*)enumerator = 0;
        if (direction != 1u)
        {
            return OLE_S_USEREG;
        }

        ShellUtils.CEnumFormatEtc* result;
        // The 28 bytes cover the enumerator fields read elsewhere: the count at 4, the vector
        // pointers at 12, 16 and 20, and the cursor at 24. If @new returns null, result becomes
        // null with no exception. The constructed flag stays false only if EnumFormatEtcConstruct
        // throws. The finally block then frees the raw block so it does not leak.
        ShellUtils.CEnumFormatEtc* memory = (ShellUtils.CEnumFormatEtc*)@new(28u);
        bool constructed = false;
        try
        {
            if (memory != null)
            {
                result = EnumFormatEtcConstruct(memory, (std.storage_vector*)((nint)self + 4));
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

        *enumerator = (IEnumFORMATETC*)result;
        // A null result comes only from @new returning null, and is reported as E_OUTOFMEMORY with
        // *enumerator also null.
        return (result != null ? S_OK : E_OUTOFMEMORY);
    }

    public static int DataObjectDAdvise(ShellUtils.CDataObject* self, tagFORMATETC* format, uint flags, IAdviseSink* sink, uint* connection)
    {
        return E_NOTIMPL;
    }

    public static int DataObjectDUnadvise(ShellUtils.CDataObject* self, uint connection)
    {
        return E_NOTIMPL;
    }

    public static int DataObjectEnumDAdvise(ShellUtils.CDataObject* self, IEnumSTATDATA** enumerator)
    {
        return OLE_E_ADVISENOTSUPPORTED;
    }

    /// <summary>
    /// Layout used by every string helper: the text or a heap pointer at offset 4, the length at
    /// 20, the capacity at 24. Capacity 15 with length 0 is the empty inline state, set before the
    /// copy so AssignString starts from a valid string.
    /// </summary>
    public static std.basic_string* ConstructString(std.basic_string* self, std.basic_string* _Right)
    {
        *(int*)((nint)self + 24) = 15;
        *(int*)((nint)self + 20) = 0;
        *(sbyte*)((nint)self + 4) = 0;
        AssignString(self, _Right, 0u, uint.MaxValue);
        return self;
    }

    /// <summary>
    /// A capacity of 16 or more means offset 4 holds a heap pointer, which is freed. Smaller
    /// capacities keep the text inline. Afterwards the string is back in the empty inline state, so
    /// a second call frees nothing.
    /// </summary>
    public static void DestroyString(std.basic_string* self)
    {
        if (16 <= *(uint*)((nint)self + 24))
        {
            delete((void*)*(int*)((nint)self + 4));
        }

        *(int*)((nint)self + 24) = 15;
        *(int*)((nint)self + 20) = 0;
        *(sbyte*)((nint)self + 4) = 0;
    }

    /// <summary>
    /// Offsets 4, 8 and 12 hold, in order, the first element, one past the last element, and the
    /// end of the allocated block. All three zero is the empty, unallocated vector, which
    /// StorageSize and StorageCapacity report as 0.
    /// </summary>
    public static std.storage_vector* ConstructStorageVector(std.storage_vector* self)
    {
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        *(int*)((nint)self + 12) = 0;
        return self;
    }

    /// <summary>
    /// Frees the whole block in one call, with no per-element cleanup. It then zeroes the three
    /// pointers so that a later destroy or tidy frees nothing twice.
    /// </summary>
    public static void DestroyStorageVector(std.storage_vector* self)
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

    public static std.storage_vector.iterator* StorageBegin(std.storage_vector* self, std.storage_vector.iterator* _Left)
    {
        *(int*)_Left = *(int*)((nint)self + 4);
        return _Left;
    }

    public static std.storage_vector.iterator* StorageEnd(std.storage_vector* self, std.storage_vector.iterator* _Right)
    {
        *(int*)_Right = *(int*)((nint)self + 8);
        return _Right;
    }

    public static DataStorage* StorageIteratorValue(std.storage_vector.iterator* self)
    {
        return *(DataStorage**)self;
    }

    /// <summary>
    /// Elements are 8 bytes, so one step adds 8 to the stored address.
    /// </summary>
    public static std.storage_vector.iterator* IncrementStorageIterator(std.storage_vector.iterator* self)
    {
        *(int*)self = *(int*)self + 8;
        return self;
    }

    public static bool StorageNotEqual(std.storage_vector.const_iterator* self, std.storage_vector.const_iterator* _Right)
    {
        return *(DataStorage**)self != *(DataStorage**)_Right;
    }

    /// <summary>
    /// A capacity of 16 or more means the text lives in a heap block whose pointer is at offset 4.
    /// Otherwise the characters themselves start at offset 4, with up to 15 fitting before the
    /// length at offset 20.
    /// </summary>
    public static sbyte* StringPointer(std.basic_string* self)
    {
        return (16 <= *(uint*)((nint)self + 24) ? (sbyte*)*(int*)((nint)self + 4) : (sbyte*)((nint)self + 4));
    }

    /// <summary>
    /// Nothing is stored, and the allocator argument is ignored.
    /// </summary>
    public static std.string_value* InitStringValue(std.string_value* self, std.char_allocator* _Al)
    {
        return self;
    }

    public static std.char_allocator* CharAllocator(std.char_allocator* self, std.char_allocator* other)
    {
        return self;
    }

    /// <summary>
    /// (end - first) &gt;&gt; 3 turns bytes into 8-byte elements: first 1000 and end 1064 give 64
    /// &gt;&gt; 3 = 8. An unallocated vector (first 0) reports 0 rather than subtracting from a
    /// null pointer.
    /// </summary>
    public static uint StorageCapacity(std.storage_vector* self)
    {
        int first = *(int*)((nint)self + 4);
        return (uint)(first != 0 ? *(int*)((nint)self + 12) - first >> 3 : 0);
    }

    public static uint StorageSize(std.storage_vector* self)
    {
        int first = *(int*)((nint)self + 4);
        // Uses the same arithmetic with the last pointer at offset 8: first 1000 and last 1024
        // give 24 >> 3 = 3 elements.
        return (uint)(first != 0 ? *(int*)((nint)self + 8) - first >> 3 : 0);
    }

    /// <summary>
    /// The pointers are cleared first, so a zero request leaves a valid empty vector and returns
    /// false without allocating. On success the vector has room for _Capacity elements but holds
    /// none. First and last both point at the new block, and end lies _Capacity * 8 bytes past it;
    /// for example, 4 elements reserve 32 bytes.
    /// </summary>
    public static bool StorageBuy(std.storage_vector* self, uint _Capacity)
    {
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        *(int*)((nint)self + 12) = 0;
        if (_Capacity == 0)
        {
            return false;
        }

        // 536870911 elements times 8 bytes still fits in 32 bits; larger requests go to StorageTooLong before
        // any allocation.
        if (_Capacity > 536870911)
        {
            StorageTooLong(self);
        }

        uint _Count = _Capacity * 8;
        void* buffer = @new(_Count);
        *(int*)((nint)self + 4) = (int)buffer;
        *(int*)((nint)self + 8) = (int)buffer;
        *(int*)((nint)self + 12) = (int)_Count + (int)buffer;
        return true;
    }

    /// <summary>
    /// Elements need no cleanup, so destroying any range does nothing. Freeing the memory is left
    /// to StorageTidy and DestroyStorageVector.
    /// </summary>
    public static void StorageDestroy(std.storage_vector* self, DataStorage* _First, DataStorage* _Last)
    {
    }

    /// <summary>
    /// Has the same effect as DestroyStorageVector: one delete of the whole block, then all three
    /// pointers zeroed.
    /// </summary>
    public static void StorageTidy(std.storage_vector* self)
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

    /// <summary>
    /// Returns the address just past the filled range: 3 elements starting at _Ptr end at _Ptr + 24
    /// bytes.
    /// </summary>
    public static DataStorage* StorageUninitializedFill(std.storage_vector* self, DataStorage* _Ptr, uint _Count, DataStorage* _Val)
    {
        FillStorageItems(_Ptr, _Count, _Val, (std.storage_allocator*)self, default);
        return (DataStorage*)((byte*)_Ptr + _Count * 8u);
    }
}
