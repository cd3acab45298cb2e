internal unsafe partial class Module
{
    public static std.storage_value* InitStorageValue(std.storage_value* self, std.storage_allocator* _Al)
    {
        return self;
    }

    public static std.storage_allocator* StorageAllocator(std.storage_allocator* self)
    {
        return self;
    }

    /// <summary>
    /// Stores the element address as a 32-bit integer, which is all the iterator holds.
    /// </summary>
    public static std.storage_vector.iterator* InitStorageIterator(std.storage_vector.iterator* self, DataStorage* _Ptr)
    {
        *(int*)self = (int)_Ptr;
        return self;
    }

    public static DataStorage* StorageIteratorPointer(std.storage_vector.iterator* self)
    {
        return *(DataStorage**)self;
    }

    /// <summary>
    /// Compares the raw addresses, so two iterators are equal only when they point at the same
    /// element.
    /// </summary>
    public static bool StorageEqual(std.storage_vector.const_iterator* self, std.storage_vector.const_iterator* _Right)
    {
        return *(int*)self == *(int*)_Right;
    }

    public static uint StringLength(std.basic_string* self)
    {
        return *(uint*)((nint)self + 20);
    }

    /// <summary>
    /// Makes the same choice as StringPointer: the heap pointer at offset 4 when capacity is 16 or
    /// more, otherwise the inline characters at offset 4.
    /// </summary>
    public static sbyte* StringBuffer(std.basic_string* self)
    {
        return (16 <= *(uint*)((nint)self + 24) ? (sbyte*)*(int*)((nint)self + 4) : (sbyte*)((nint)self + 4));
    }

    public static void DeallocateChars(std.char_allocator* self, sbyte* _Ptr, uint size)
    {
        delete(_Ptr);
    }

    /// <summary>
    /// Matches the cut-off checked in StorageBuy and returned by StorageAllocatorMaxSize.
    /// </summary>
    public static uint StorageMaxSize(std.storage_vector* self)
    {
        return 536870911;
    }

    public static std.storage_allocator* StorageAllocator(std.storage_allocator* self, std.storage_allocator* other)
    {
        return self;
    }

    public static void DeallocateStorage(std.storage_allocator* self, DataStorage* _Ptr, uint size)
    {
        delete(_Ptr);
    }

    public static DataStorage* AllocateStorage(std.storage_allocator* self, uint _Count)
    {
        return (DataStorage*)@new(_Count << 3);
    }

    public static std.storage_vector.const_iterator* InitStorageConstIterator(std.storage_vector.const_iterator* self, DataStorage* _Ptr)
    {
        *(int*)self = (int)_Ptr;
        return self;
    }

    public static DataStorage* StorageConstIteratorPointer(std.storage_vector.const_iterator* self)
    {
        return *(DataStorage**)self;
    }

    /// <summary>
    /// _Ptr must be NUL-terminated, because strlen decides how many characters AssignString copies.
    /// </summary>
    public static std.basic_string* ConstructString(std.basic_string* self, sbyte* _Ptr)
    {
        *(int*)((nint)self + 24) = 15;
        *(int*)((nint)self + 20) = 0;
        *(sbyte*)((nint)self + 4) = 0;
        AssignString(self, _Ptr, strlen(_Ptr));
        return self;
    }

    public static uint StringMaxSize(std.basic_string* self)
    {
        return 4294967294u;
    }

    public static uint StorageAllocatorMaxSize(std.storage_allocator* self)
    {
        return 536870911;
    }

    /// <summary>
    /// _Off counts elements, and &lt;&lt; 3 turns it into bytes, so 3 moves 24 bytes forward.
    /// </summary>
    public static std.storage_vector.iterator* AdvanceStorageIterator(std.storage_vector.iterator* self, int _Off)
    {
        *(int*)self = *(int*)self + (_Off << 3);
        return self;
    }

    /// <summary>
    /// &gt;&gt; 3 on the signed difference keeps the sign: 16 bytes ahead gives 2, and 16 bytes
    /// behind gives -2.
    /// </summary>
    public static int StorageDistance(std.storage_vector.const_iterator* self, std.storage_vector.const_iterator* _Right)
    {
        return *(int*)self - *(int*)_Right >> 3;
    }

    /// <summary>
    /// Measures the NUL-terminated text with strlen, then hands text and length to the counted
    /// overload.
    /// </summary>
    public static std.basic_string* AssignString(std.basic_string* self, sbyte* _Ptr)
    {
        return AssignString(self, _Ptr, strlen(_Ptr));
    }

    public static std.char_allocator* CharAllocator(std.char_allocator* self)
    {
        return self;
    }

    /// <summary>
    /// Allocates one byte per character and adds nothing, so any room for a terminator must already
    /// be counted in _Count.
    /// </summary>
    public static sbyte* AllocateChars(std.char_allocator* self, uint _Count)
    {
        return (sbyte*)@new(_Count);
    }

    public static uint CharAllocatorMaxSize(std.char_allocator* self)
    {
        return uint.MaxValue;
    }

    /// <summary>
    /// Tells whether _Ptr points into the characters currently held, meaning begin &lt;= _Ptr &lt;
    /// begin + length. Begin is the inline buffer or the heap pointer, depending on capacity. For
    /// inline text of length 5 at address B, B + 4 gives true and B + 5 gives false. Addresses are
    /// compared as unsigned 32-bit values.
    /// </summary>
    public static bool StringInside(std.basic_string* self, sbyte* _Ptr)
    {
        sbyte* buffer;
        int begin;
        if (16 > *(uint*)((nint)self + 24))
        {
            buffer = (sbyte*)((nint)self + 4);
            begin = (int)buffer;
        }
        else
        {
            buffer = (sbyte*)((nint)self + 4);
            begin = *(int*)buffer;
        }

        if ((uint)_Ptr >= (uint)begin)
        {
            int start;
            if (16 <= *(uint*)((nint)self + 24))
            {
                start = *(int*)buffer;
            }
            else
            {
                start = (int)buffer;
            }

            if ((uint)(*(int*)((nint)self + 20) + start) > (uint)_Ptr)
            {
                return true;
            }
        }

        return false;
    }

    public static DataStorage* CopyStorage(DataStorage* _First, DataStorage* _Last, DataStorage* _Dest)
    {
        return CopyStorageItems(_First, _Last, _Dest, default);
    }

    public static void DestroyStorageRange(DataStorage* _First, DataStorage* _Last, std.storage_allocator* _Al)
    {
    }

    public static void FillStorage(DataStorage* _First, uint _Count, DataStorage* _Val, std.storage_allocator* _Al)
    {
        FillStorageItems(_First, _Count, _Val, _Al, default);
    }

    public static DataStorage* StorageCopyRange(std.storage_vector* self, DataStorage* _First, DataStorage* _Last, DataStorage* _Ptr)
    {
        return UninitializedCopyStorageItems(_First, _Last, _Ptr, (std.storage_allocator*)self, default);
    }
}
