internal unsafe partial class Module
{
    public static void FormatTidy(std.aa* self)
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

    public static tagFORMATETC* FormatUninitializedFill(std.aa* self, tagFORMATETC* _Ptr, uint _Count, tagFORMATETC* _Val)
    {
        std._Nonscalar_ptr_iterator_tag category = default(std._Nonscalar_ptr_iterator_tag);
        hu(_Ptr, _Count, _Val, (std.ab*)self, category);
        // Returns the address just past the filled run: count times 20 bytes.
        return (tagFORMATETC*)((byte*)_Ptr + _Count * 20u);
    }

    public static std.ac* InitFormatValue(std.ac* self, std.ab* _Al)
    {
        return (std.ac*)self;
    }

    public static std.ab* FormatAllocator(std.ab* self)
    {
        return self;
    }

    public static std.ab* FormatAllocator(std.ab* self, std.ab* other)
    {
        return (std.ab*)self;
    }

    public static std.aa.const_iterator* InitFormatConstIterator(std.aa.const_iterator* self, tagFORMATETC* _Ptr)
    {
        *(int*)self = (int)_Ptr;
        return (std.aa.const_iterator*)self;
    }

    public static bool FormatEqual(std.aa.const_iterator* self, std.aa.const_iterator* _Right)
    {
        return (*(tagFORMATETC**)self == *(tagFORMATETC**)_Right);
    }

    public static tagFORMATETC* FormatIteratorValue(std.aa.iterator* self)
    {
        return *(tagFORMATETC**)self;
    }

    public static uint FormatMaxSize(std.aa* self)
    {
        // Kept equal to the limit in FormatBuy so that byte sizes cannot overflow 32 bits.
        return 214748364;
    }

    public static void FormatDestroy(std.aa* self, tagFORMATETC* _First, tagFORMATETC* _Last)
    {
    }

    public static void DeallocateFormats(std.ab* self, tagFORMATETC* _Ptr, uint size)
    {
        delete((void*)_Ptr);
    }

    public static tagFORMATETC* AllocateFormats(std.ab* self, uint _Count)
    {
        // 20 bytes per FORMATETC.
        return (tagFORMATETC*)@new(_Count * 20);
    }

    public static std.aa.iterator* InitFormatIterator(std.aa.iterator* self, tagFORMATETC* _Ptr)
    {
        *(int*)self = (int)_Ptr;
        return (std.aa.iterator*)self;
    }

    public static std.aa.iterator* AdvanceFormatIterator(std.aa.iterator* self, int _Off)
    {
        *(int*)self = *(int*)self + _Off * 20;
        return (std.aa.iterator*)self;
    }

    public static uint FormatAllocatorMaxSize(std.ab* self)
    {
        return 214748364;
    }
}
