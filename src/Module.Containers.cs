internal unsafe partial class Module
{
    /// <summary>
    /// Assigns up to _Count characters of _Right from position _Roff; a string assigned from itself
    /// is moved in place by the other AssignString.
    /// </summary>
    public static std.basic_string* AssignString(std.basic_string* self, std.basic_string* _Right, uint _Roff, uint _Count)
    {
        uint _Num = StringLength(_Right) - _Roff;
        if (_Count > _Num)
        {
            _Count = _Num;
        }

        return AssignString(self, StringPointer(_Right) + _Roff, _Count);
    }

    /// <summary>
    /// Up to 15 characters stay inline; a longer text gets a block from AllocateChars, and the
    /// capacity becomes its length. A source inside the current text is moved in place, since
    /// freeing the block would lose it.
    /// </summary>
    public static std.basic_string* AssignString(std.basic_string* self, sbyte* _Ptr, uint _Count)
    {
        if (!StringInside(self, _Ptr) && *(uint*)((nint)self + 24) < _Count)
        {
            DestroyString(self);
            *(int*)((nint)self + 4) = (int)AllocateChars(CharAllocator((std.char_allocator*)self), _Count + 1);
            *(uint*)((nint)self + 24) = _Count;
        }

        sbyte* buffer = StringBuffer(self);
        MoveChars(buffer, _Ptr, _Count);
        *(uint*)((nint)self + 20) = _Count;
        buffer[_Count] = 0;
        return self;
    }

    public static void StorageTooLong(std.storage_vector* self)
    {
        ThrowTooLong();
    }

    public static void FormatTooLong(std.format_vector* self)
    {
        ThrowTooLong();
    }

    /// <summary>
    /// The vectors' length error: its message is the text of a logic_error built with the string
    /// helpers, thrown as a managed exception.
    /// </summary>
    private static void ThrowTooLong()
    {
        std.logic_error error;
        std.basic_string* message = (std.basic_string*)((nint)(&error) + 12);
        fixed (byte* text = System.Text.Encoding.ASCII.GetBytes("vector<T> too long\0"))
        {
            ConstructString(message, (sbyte*)text);
        }

        string result = new string(ErrorMessage(&error));
        DestroyString(message);
        throw new System.Exception(result);
    }

    public static void FillStorageItems(DataStorage* _First, uint _Count, DataStorage* _Val, std.storage_allocator* _Al, std._Nonscalar_ptr_iterator_tag category)
    {
        for (uint index = 0; index < _Count; index++)
        {
            memmove((void*)((nint)_First + index * 8), (void*)_Val, 8);
        }
    }

    /// <summary>
    /// Copies [_First, _Last) to _Dest and returns the end of the copy; memmove keeps an
    /// overlapping range intact.
    /// </summary>
    public static DataStorage* CopyStorageItems(DataStorage* _First, DataStorage* _Last, DataStorage* _Dest, std._Nonscalar_ptr_iterator_tag category)
    {
        uint _Count = (uint)((nint)_Last - (nint)_First);
        memmove(_Dest, _First, _Count);
        return (DataStorage*)((nint)_Dest + _Count);
    }

    public static DataStorage* MoveStorageItems(DataStorage* _First, DataStorage* _Last, DataStorage* _Dest, std._Nonscalar_ptr_iterator_tag category)
    {
        return CopyStorageItems(_First, _Last, _Dest, category);
    }

    public static DataStorage* UninitializedCopyStorageItems(DataStorage* _First, DataStorage* _Last, DataStorage* _Dest, std.storage_allocator* _Al, std._Nonscalar_ptr_iterator_tag category)
    {
        return CopyStorageItems(_First, _Last, _Dest, category);
    }

    public static void FillFormatItems(tagFORMATETC* _First, uint _Count, tagFORMATETC* _Val, std.format_allocator* _Al, std._Nonscalar_ptr_iterator_tag category)
    {
        for (uint index = 0; index < _Count; index++)
        {
            memmove((void*)((nint)_First + index * 20), (void*)_Val, 20);
        }
    }

    public static tagFORMATETC* CopyFormatItems(tagFORMATETC* _First, tagFORMATETC* _Last, tagFORMATETC* _Dest, std._Nonscalar_ptr_iterator_tag category)
    {
        uint _Count = (uint)((nint)_Last - (nint)_First);
        memmove(_Dest, _First, _Count);
        return (tagFORMATETC*)((nint)_Dest + _Count);
    }

    public static tagFORMATETC* UninitializedCopyFormatItems(tagFORMATETC* _First, tagFORMATETC* _Last, tagFORMATETC* _Dest, std.format_allocator* _Al, std._Nonscalar_ptr_iterator_tag category)
    {
        return CopyFormatItems(_First, _Last, _Dest, category);
    }

    /// <summary>
    /// Appends one element; a full block grows by half its capacity, or to the size needed, and
    /// the elements are copied over in order.
    /// </summary>
    public static void StoragePushBack(std.storage_vector* self, DataStorage* _Val)
    {
        uint size = StorageSize(self);
        DataStorage* last = (DataStorage*)*(int*)((nint)self + 8);
        if (size < StorageCapacity(self))
        {
            *(int*)((nint)self + 8) = (int)StorageUninitializedFill(self, last, 1, _Val);
            return;
        }

        if (StorageMaxSize(self) - size < 1)
        {
            StorageTooLong(self);
        }

        uint capacity = StorageCapacity(self);
        capacity = (StorageMaxSize(self) - capacity / 2 < capacity ? 0 : capacity + capacity / 2);
        if (capacity < size + 1)
        {
            capacity = size + 1;
        }

        DataStorage* buffer = AllocateStorage(StorageAllocator((std.storage_allocator*)self), capacity);
        DataStorage* end = StorageCopyRange(self, (DataStorage*)*(int*)((nint)self + 4), last, buffer);
        end = StorageUninitializedFill(self, end, 1, _Val);
        StorageTidy(self);
        *(int*)((nint)self + 4) = (int)buffer;
        *(int*)((nint)self + 8) = (int)end;
        *(int*)((nint)self + 12) = (int)buffer + (int)(capacity * 8);
    }

    public static void FormatPushBack(std.format_vector* self, tagFORMATETC* _Val)
    {
        uint size = FormatSize(self);
        tagFORMATETC* last = (tagFORMATETC*)*(int*)((nint)self + 8);
        if (size < FormatCapacity(self))
        {
            *(int*)((nint)self + 8) = (int)FormatUninitializedFill(self, last, 1, _Val);
            return;
        }

        if (FormatMaxSize(self) - size < 1)
        {
            FormatTooLong(self);
        }

        uint capacity = FormatCapacity(self);
        capacity = (FormatMaxSize(self) - capacity / 2 < capacity ? 0 : capacity + capacity / 2);
        if (capacity < size + 1)
        {
            capacity = size + 1;
        }

        tagFORMATETC* buffer = AllocateFormats(FormatAllocator((std.format_allocator*)self), capacity);
        tagFORMATETC* end = FormatCopyRange(self, (tagFORMATETC*)*(int*)((nint)self + 4), last, buffer);
        end = FormatUninitializedFill(self, end, 1, _Val);
        FormatTidy(self);
        *(int*)((nint)self + 4) = (int)buffer;
        *(int*)((nint)self + 8) = (int)end;
        *(int*)((nint)self + 12) = (int)buffer + (int)(capacity * 20);
    }

    /// <summary>
    /// A new enumerator over the FORMATETC of each of a data object's storages, its cursor at 0.
    /// </summary>
    public static ShellUtils.CEnumFormatEtc* EnumFormatEtcConstruct(ShellUtils.CEnumFormatEtc* self, std.storage_vector* storages)
    {
        *(int*)self = (int)EnumFormatEtcTable;
        *(int*)((nint)self + 4) = 1;
        std.format_vector* formats = ConstructFormatVector((std.format_vector*)((nint)self + 8));
        std.storage_vector.const_iterator position;
        std.storage_vector.const_iterator end;
        StorageBegin(storages, &position);
        StorageEnd(storages, &end);
        for (; StorageNotEqual(&position, &end); IncrementStorageConstIterator(&position))
        {
            FormatPushBack(formats, (tagFORMATETC*)*(int*)StorageConstIteratorValue(&position));
        }

        *(int*)((nint)self + 24) = 0;
        return self;
    }

    /// <summary>
    /// A new enumerator over a copy of another's formats, its cursor at 0.
    /// </summary>
    public static ShellUtils.CEnumFormatEtc* EnumFormatEtcConstruct(ShellUtils.CEnumFormatEtc* self, std.format_vector* _Right)
    {
        *(int*)self = (int)EnumFormatEtcTable;
        *(int*)((nint)self + 4) = 1;
        std.format_vector* formats = (std.format_vector*)((nint)self + 8);
        if (FormatBuy(formats, FormatSize(_Right)))
        {
            *(int*)((nint)formats + 8) = (int)FormatCopyRange(formats, (tagFORMATETC*)*(int*)((nint)_Right + 4), (tagFORMATETC*)*(int*)((nint)_Right + 8), (tagFORMATETC*)*(int*)((nint)formats + 4));
        }

        *(int*)((nint)self + 24) = 0;
        return self;
    }
}
