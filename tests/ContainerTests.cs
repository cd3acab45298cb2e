/*
 * Drives the storage and format vectors and the string helpers directly on raw blocks from new.
 * The tests check forty appends element by element, oversized reservations that must throw before
 * allocating, and the switch from inline to heap text past 15 characters.
 */
using System;
using System.Text;
using Xunit;

/// <summary>
/// The vectors and strings that the data object's native half rests on.
/// </summary>
public unsafe class ContainerTests
{
    [Fact]
    public void VectorGrowthKeepsTheElementsInOrder()
    {
        std.storage_vector* storages = Module.ConstructStorageVector((std.storage_vector*)Module.@new(16));
        std.format_vector* formats = Module.ConstructFormatVector((std.format_vector*)Module.@new(16));
        // Twenty bytes make one FORMATETC, and its first 8 bytes double as a DataStorage.
        int* value = stackalloc int[5];
        // If construction leaves capacity 0, the growth rule gives capacities 1, 2, 3, 4, 6, 9,
        // 13, 19, 28, 42, so the elements are copied to a new block nine times.
        for (int index = 0; index < 40; index++)
        {
            // Sets both DataStorage fields, plus cfFormat and tymed at byte offsets 0 and 16 of
            // the FORMATETC.
            value[0] = value[1] = value[4] = index;
            Module.StoragePushBack(storages, (DataStorage*)value);
            Module.FormatPushBack(formats, (tagFORMATETC*)value);
        }

        Assert.Equal(40u, Module.StorageSize(storages));
        Assert.Equal(40u, Module.FormatSize(formats));
        for (int index = 0; index < 40; index++)
        {
            // Each vector's first-element address sits in its second int, at offset 4.
            int* storage = (int*)(*((int*)storages + 1) + index * 8);
            int* format = (int*)(*((int*)formats + 1) + index * 20);
            Assert.Equal(new[] { index, index, index, index }, new[] { storage[0], storage[1], format[0], format[4] });
        }
        Module.DestroyStorageVector(storages);
        Module.DestroyFormatVector(formats);
    }

    [Fact]
    public void RequestPastTheMaximumSizeThrowsTooLongBeforeAllocating()
    {
        std.storage_vector* storages = (std.storage_vector*)Module.@new(16);
        std.format_vector* formats = (std.format_vector*)Module.@new(16);
        Assert.Equal("vector<T> too long", Assert.Throws<Exception>(() => Module.StorageBuy(storages, Module.StorageMaxSize(storages) + 1)).Message);
        Assert.Equal("vector<T> too long", Assert.Throws<Exception>(() => Module.FormatBuy(formats, Module.FormatMaxSize(formats) + 1)).Message);
        // The first, last and end pointers still read zero, so nothing was allocated before the
        // throw.
        Assert.Equal(new[] { 0, 0, 0, 0, 0, 0 }, new[] { ((int*)storages)[1], ((int*)storages)[2], ((int*)storages)[3], ((int*)formats)[1], ((int*)formats)[2], ((int*)formats)[3] });
    }

    [Fact]
    public void StringsStayInlineUpTo15CharactersAndGoToTheHeapPastThat()
    {
        std.basic_string* text = stackalloc std.basic_string[1];
        std.basic_string* copy = stackalloc std.basic_string[1];
        foreach (string value in new[] { "fifteen chars!!", "sixteen chars!!!" })
        {
            fixed (byte* chars = Encoding.ASCII.GetBytes(value + "\0"))
            {
                Module.ConstructString(text, (sbyte*)chars);
            }
            Module.ConstructString(copy, text);
            bool inline = value.Length <= 15;
            // The 16-character value moves to the heap in both strings.
            Assert.Equal(inline, Module.StringPointer(text) == (sbyte*)text + 4);
            Assert.Equal(inline, Module.StringPointer(copy) == (sbyte*)copy + 4);
            Assert.Equal(value, new string(Module.StringPointer(copy)));
            Assert.Equal((uint)value.Length, Module.StringLength(copy));

            // Assigns 3 characters from position 8 of the string to itself, giving "cha" for both
            // values; the source lies inside the text, so it is moved in place.
            Module.AssignString(text, text, 8, 3);
            Assert.Equal(value.Substring(8, 3), new string(Module.StringPointer(text)));
            Module.DestroyString(text);
            Module.DestroyString(copy);
        }
    }
}
