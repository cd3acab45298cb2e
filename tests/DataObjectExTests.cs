/*
 * Drives DataObjectEx only through raw function pointers read from its native method tables, as a
 * COM caller would. Slot fetches a table entry, and EnumFormats asks the object for a format
 * enumerator. ReadAll walks that enumerator one 20-byte format record at a time, fetches each
 * format's storage and keeps its first 8 bytes. Id and Text build the expected format ids and
 * payloads. Each test keeps the managed object alive until its last native call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using ShellUtils;
using Xunit;

/// <summary>
/// A native caller of the data object: it holds GetDataObject() and calls only through the method
/// tables.
/// </summary>
public unsafe class DataObjectExTests
{
    internal static void* Slot(void* self, int index)
    {
        // Takes the object's first 32 bits as the address of its method table and returns the
        // pointer at index, so on the data object index 3 is GetData, 5 is QueryGetData and 8 is
        // EnumFormatEtc.
        return ((void**)(nint)(*(int*)self))[index];
    }

    internal static void* EnumFormats(IDataObject* native)
    {
        void* formats;
        // Direction 1 asks for the formats that can be read, and any non-zero result fails the
        // test.
        Assert.Equal(0, ((delegate* unmanaged[Stdcall]<void*, uint, void**, int>)Slot(native, 8))(native, 1, &formats));
        return formats;
    }

    /// <summary>Each format that Next gives, with the bytes that GetData hands over for it.</summary>
    internal static List<(ushort format, byte[] bytes)> ReadAll(IDataObject* native, void* formats)
    {
        var read = new List<(ushort, byte[])>();
        byte* format = stackalloc byte[20];
        // Asks for one record per call with no fetched count, and the loop stops at the first
        // non-zero result, so an object with no formats gives an empty list.
        while (((delegate* unmanaged[Stdcall]<void*, uint, byte*, uint*, int>)Slot(formats, 3))(formats, 1, format, null) == 0)
        {
            tagSTGMEDIUM medium;
            Assert.Equal(0, ((delegate* unmanaged[Stdcall]<void*, byte*, tagSTGMEDIUM*, int>)Slot(native, 3))(native, format, &medium));
            byte[] bytes = new byte[8];
            // Only the first 8 bytes are compared, which is why Text pads or cuts its string to
            // exactly that size.
            Marshal.Copy((IntPtr)medium.hGlobal, bytes, 0, bytes.Length);
            // The medium is released after its bytes are copied and before the next record is
            // fetched.
            Module.ReleaseStgMedium(&medium);
            // The format id is the first 16 bits of the record.
            read.Add((*(ushort*)format, bytes));
        }
        return read;
    }

    internal static ushort Id(string name)
    {
        // Pinning keeps the string's address fixed during the native call, and registering a name
        // again returns the same id, so the result matches what the object registered.
        fixed (char* text = name)
        {
            return (ushort)Module.RegisterClipboardFormatW((ushort*)text);
        }
    }

    /// <summary>The first 8 bytes of the text as zero-terminated UTF-16.</summary>
    static byte[] Text(string text)
    {
        // Appends four NULs and keeps four chars, so one becomes o, n, e, NUL and encodes to 8
        // bytes, while longer text is cut.
        return Encoding.Unicode.GetBytes((text + "\0\0\0\0").Substring(0, 4));
    }

    [Fact]
    public void NativeCallerGetsEveryFormatSetThroughEachOverload()
    {
        var data = new DataObjectEx();
        var raised = new List<string>();
        data.GlobalDataSet += (sender, e) => raised.Add(e.Format);
        data.SetData("Named", false, "one");
        data.SetData(typeof(string), "two");
        data.SetData("Bytes", new MemoryStream(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }));
        data.SetData(new MemoryStream(new byte[] { 9, 8, 7, 6, 5, 4, 3, 2 }));
        // A plain object under this name gives no readable format, so the expected list has four
        // entries and no Bitmap event is recorded.
        data.SetData("Bitmap", new object());

        IDataObject* native = data.GetDataObject();
        void* formats = EnumFormats(native);
        Assert.Equal(new[]
        {
            (Id("Named"), Text("one")),
            (Id("System.String"), Text("two")),
            (Id("Bytes"), new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }),
            (Id("System.IO.MemoryStream"), new byte[] { 9, 8, 7, 6, 5, 4, 3, 2 }),
        }, ReadAll(native, formats));
        // A count of 0 from Release on the enumerator shows that the test held its only reference.
        Assert.Equal(0u, ((delegate* unmanaged[Stdcall]<void*, uint>)Slot(formats, 2))(formats));
        // The set drops repeated event names before the comparison.
        Assert.Equal(new[] { "Named", "System.String", "Bytes", "System.IO.MemoryStream" }, new HashSet<string>(raised));

        // A 20-byte record for a name never set, with aspect at offset 8 and medium type at offset
        // 16 both 1, which QueryGetData must refuse with the code below.
        byte* never = stackalloc byte[20];
        *(ushort*)never = Id("Never set");
        *(uint*)(never + 8) = 1;
        *(uint*)(never + 16) = 1;
        Assert.Equal(unchecked((int)0x80040064), ((delegate* unmanaged[Stdcall]<void*, byte*, int>)Slot(native, 5))(native, never));
        // Starting at 1 shows that the call overwrites the out pointer: direction 2 gives no
        // enumerator and a non-zero success code.
        void* other = (void*)1;
        Assert.Equal(0x40000, ((delegate* unmanaged[Stdcall]<void*, uint, void**, int>)Slot(native, 8))(native, 2, &other));
        Assert.True(other == null);
        GC.KeepAlive(data);
    }

    [Fact]
    public void FormatSetAgainKeepsOneEntryWithTheSecondValue()
    {
        var data = new DataObjectEx();
        data.SetData("Again", "first");
        // The second value replaces the first under the same format instead of adding an entry.
        data.SetData("Again", "second");
        IDataObject* native = data.GetDataObject();
        Assert.Equal(new[] { (Id("Again"), Text("second")) }, ReadAll(native, EnumFormats(native)));
        GC.KeepAlive(data);
    }

    [Fact]
    public void SkipResetAndCloneKeepTheCursorAsTheirCommentsSay()
    {
        var data = new DataObjectEx();
        data.SetData("A", "a");
        data.SetData("B", "b");
        data.SetData("C", "c");
        IDataObject* native = data.GetDataObject();
        void* formats = EnumFormats(native);
        var skip = (delegate* unmanaged[Stdcall]<void*, uint, int>)Slot(formats, 4);
        // Room for three 20-byte records.
        byte* format = stackalloc byte[60];
        uint fetched;

        Assert.Equal(0, ((delegate* unmanaged[Stdcall]<void*, uint, byte*, uint*, int>)Slot(formats, 3))(formats, 1, format, &fetched));
        // Skipping 3 from cursor 1 with only 2 left returns 1, and the following Skip still
        // succeeds, so the failed Skip left the cursor at 1.
        Assert.Equal(1, skip(formats, 3));
        Assert.Equal(0, skip(formats, 1));
        void* clone;
        // The clone starts at the original's cursor, 2, so it reads only C, and the next Skip on
        // the original still succeeds, so reading the clone did not move it.
        Assert.Equal(0, ((delegate* unmanaged[Stdcall]<void*, void**, int>)Slot(formats, 6))(formats, &clone));
        Assert.Equal(new[] { Id("C") }, ReadAll(native, clone).ConvertAll(entry => entry.format));
        Assert.Equal(0, skip(formats, 1));

        // After Reset, asking for 5 fills 3 records and returns 1, with the records laid out at
        // 20-byte steps.
        Assert.Equal(0, ((delegate* unmanaged[Stdcall]<void*, int>)Slot(formats, 5))(formats));
        Assert.Equal(1, ((delegate* unmanaged[Stdcall]<void*, uint, byte*, uint*, int>)Slot(formats, 3))(formats, 5, format, &fetched));
        Assert.Equal(3u, fetched);
        Assert.Equal(new[] { Id("A"), Id("B"), Id("C") }, new[] { *(ushort*)format, *(ushort*)(format + 20), *(ushort*)(format + 40) });
        GC.KeepAlive(data);
    }
}
