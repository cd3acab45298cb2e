internal unsafe partial class Module
{
    /// <summary>
    /// Frees the whole format buffer and zeroes the pointers. No per-element step is taken, since
    /// FormatDestroy does nothing.
    /// </summary>
    public static void FormatTidy(std.format_vector* self)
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
    /// Returns the address just past the filled formats: 4 formats starting at _Ptr end at _Ptr +
    /// 80 bytes.
    /// </summary>
    public static tagFORMATETC* FormatUninitializedFill(std.format_vector* self, tagFORMATETC* _Ptr, uint _Count, tagFORMATETC* _Val)
    {
        FillFormatItems(_Ptr, _Count, _Val, (std.format_allocator*)self, default);
        return (tagFORMATETC*)((byte*)_Ptr + _Count * 20u);
    }

    public static std.format_value* InitFormatValue(std.format_value* self, std.format_allocator* _Al)
    {
        return self;
    }

    public static std.format_allocator* FormatAllocator(std.format_allocator* self)
    {
        return self;
    }

    public static std.format_allocator* FormatAllocator(std.format_allocator* self, std.format_allocator* other)
    {
        return self;
    }

    public static std.format_vector.const_iterator* InitFormatConstIterator(std.format_vector.const_iterator* self, tagFORMATETC* _Ptr)
    {
        *(int*)self = (int)_Ptr;
        return self;
    }

    public static bool FormatEqual(std.format_vector.const_iterator* self, std.format_vector.const_iterator* _Right)
    {
        return (*(tagFORMATETC**)self == *(tagFORMATETC**)_Right);
    }

    public static tagFORMATETC* FormatIteratorValue(std.format_vector.iterator* self)
    {
        return *(tagFORMATETC**)self;
    }

    /// <summary>
    /// Matches the cut-off checked in FormatBuy and returned by FormatAllocatorMaxSize.
    /// </summary>
    public static uint FormatMaxSize(std.format_vector* self)
    {
        return 214748364;
    }

    public static void FormatDestroy(std.format_vector* self, tagFORMATETC* _First, tagFORMATETC* _Last)
    {
    }

    /// <summary>
    /// The size argument is ignored, and the block is freed by its pointer alone.
    /// </summary>
    public static void DeallocateFormats(std.format_allocator* self, tagFORMATETC* _Ptr, uint size)
    {
        delete(_Ptr);
    }

    public static tagFORMATETC* AllocateFormats(std.format_allocator* self, uint _Count)
    {
        return (tagFORMATETC*)@new(_Count * 20);
    }

    public static std.format_vector.iterator* InitFormatIterator(std.format_vector.iterator* self, tagFORMATETC* _Ptr)
    {
        *(int*)self = (int)_Ptr;
        return self;
    }

    /// <summary>
    /// _Off counts whole formats, so 2 moves 40 bytes forward and -1 moves 20 bytes back.
    /// </summary>
    public static std.format_vector.iterator* AdvanceFormatIterator(std.format_vector.iterator* self, int _Off)
    {
        *(int*)self = *(int*)self + _Off * 20;
        return self;
    }

    public static uint FormatAllocatorMaxSize(std.format_allocator* self)
    {
        return 214748364;
    }
}
