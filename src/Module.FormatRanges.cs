internal unsafe partial class Module
{
    /// <summary>
    /// Subtracts the stored addresses and then divides by 20. If self is 60 bytes past _Right the
    /// result is 3, and with the order reversed it is -3.
    /// </summary>
    public static int FormatDistance(std.format_vector.const_iterator* self, std.format_vector.const_iterator* _Right)
    {
        return (*(int*)self - *(int*)_Right) / 20;
    }

    public static void FillFormats(tagFORMATETC* _First, uint _Count, tagFORMATETC* _Val, std.format_allocator* _Al)
    {
        FillFormatItems(_First, _Count, _Val, _Al, default);
    }

    public static void DestroyFormatRange(tagFORMATETC* _First, tagFORMATETC* _Last, std.format_allocator* _Al)
    {
    }

    public static tagFORMATETC* FormatCopyRange(std.format_vector* self, tagFORMATETC* _First, tagFORMATETC* _Last, tagFORMATETC* _Ptr)
    {
        return UninitializedCopyFormatItems(_First, _Last, _Ptr, (std.format_allocator*)self, default);
    }

    public static tagFORMATETC* CopyFormats(tagFORMATETC* _First, tagFORMATETC* _Last, tagFORMATETC* _Dest)
    {
        return CopyFormatItems(_First, _Last, _Dest, default);
    }

    /// <summary>
    /// Requests _Count * 20 bytes in uint arithmetic. The hint is ignored.
    /// </summary>
    public static tagFORMATETC* AllocateFormatBlock(uint _Count, tagFORMATETC* hint)
    {
        return (tagFORMATETC*)@new(_Count * 20);
    }

    public static std._Nonscalar_ptr_iterator_tag FormatIteratorCategory(tagFORMATETC** first, tagFORMATETC** second)
    {
        return default;
    }

    public static void DestroyFormatRange(tagFORMATETC* _First, tagFORMATETC* _Last, std.format_allocator* _Al, std._Nonscalar_ptr_iterator_tag category)
    {
    }

    public static tagFORMATETC* UninitializedCopyFormats(tagFORMATETC* _First, tagFORMATETC* _Last, tagFORMATETC* _Dest, std.format_allocator* _Al)
    {
        return UninitializedCopyFormatItems(_First, _Last, _Dest, _Al, default);
    }

    public static void DestroyFormatElement(std.format_allocator* self, tagFORMATETC* _Ptr)
    {
    }

    public static void DestroyFormatItem(tagFORMATETC* _Ptr)
    {
    }

    /// <summary>
    /// Compares all 16 bytes of the two GUIDs. It returns 1 when they are equal and 0 otherwise,
    /// following the Win32 BOOL convention.
    /// </summary>
    public static int IsEqualGUID(_GUID* rguid1, _GUID* rguid2)
    {
        return memcmp((void*)rguid1, (void*)rguid2, 16) == 0 ? 1 : 0;
    }

    /// <summary>
    /// The pointer travels as a 32-bit int through InterlockedExchange. That call stores pNew
    /// atomically and returns the previous value.
    /// </summary>
    public static void* InterlockedExchangePointer(void** pp, void* pNew)
    {
        return (void*)InterlockedExchange((int*)pp, (int)pNew);
    }
}
