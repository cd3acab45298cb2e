/*
 * Builds three COM objects by hand in native memory: a data object holding FORMATETC/STGMEDIUM
 * pairs, a format enumerator and a drop source. Each object's first 32 bits hold the address of a
 * method table, filled once with function pointers to the static methods here, so a native caller
 * reaches GetData, Next or QueryContinueDrag through that table. SetData appends or replaces
 * entries in the data object's storage vector. DataObjectFind locates those entries for GetData
 * and QueryGetData, and DataObjectDestroy releases every one. The enumerator walks its own copy of
 * the formats with a cursor.
 */
using System;
using System.Runtime.InteropServices;

internal unsafe partial class Module
{
    /// <summary>
    /// HRESULTs these methods return; the three DRAGDROP_S codes are success values that steer the
    /// drag loop.
    /// </summary>
    private const int E_NOINTERFACE = -2147467262;
    private const int DV_E_FORMATETC = -2147221404;
    private const int DRAGDROP_S_DROP = 262400;
    private const int DRAGDROP_S_CANCEL = 262401;
    private const int DRAGDROP_S_USEDEFAULTCURSORS = 262402;
    private const uint MK_LBUTTON = 1;
    internal const uint TYMED_HGLOBAL = 1;
    internal const uint DVASPECT_CONTENT = 1;
    internal const uint CLSCTX_INPROC_SERVER = 1;

    /// <summary>
    /// Compared in Supports; every object here also answers to IID_IUnknown.
    /// </summary>
    private static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");
    private static readonly Guid IID_IDataObject = new Guid("0000010E-0000-0000-C000-000000000046");
    private static readonly Guid IID_IEnumFORMATETC = new Guid("00000103-0000-0000-C000-000000000046");
    private static readonly Guid IID_IDropSource = new Guid("00000121-0000-0000-C000-000000000046");
    internal static readonly Guid IID_IDropTargetHelper = new Guid("4657278B-411B-11D2-839A-00C04FD918D0");
    internal static readonly Guid CLSID_DragDropHelper = new Guid("4657278A-411B-11D2-839A-00C04FD918D0");

    /// <summary>
    /// Stdcall, so the pointers from GetFunctionPointerForDelegate follow the COM calling
    /// convention; the first parameter is the object itself, as the caller passes it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate int DataObjectQueryInterfaceMethod(ShellUtils.CDataObject* self, _GUID* iid, void** result);
    [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate uint DataObjectCountMethod(ShellUtils.CDataObject* self);
    [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate int DataObjectGetDataMethod(ShellUtils.CDataObject* self, tagFORMATETC* format, tagSTGMEDIUM* medium);
    [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate int DataObjectQueryGetDataMethod(ShellUtils.CDataObject* self, tagFORMATETC* format);
    [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate int DataObjectCanonicalMethod(ShellUtils.CDataObject* self, tagFORMATETC* format, tagFORMATETC* result);
    [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate int DataObjectSetDataMethod(ShellUtils.CDataObject* self, tagFORMATETC* format, tagSTGMEDIUM* medium, int release);
    [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate int DataObjectEnumFormatEtcMethod(ShellUtils.CDataObject* self, uint direction, IEnumFORMATETC** enumerator);
    [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate int DataObjectDAdviseMethod(ShellUtils.CDataObject* self, tagFORMATETC* format, uint flags, IAdviseSink* sink, uint* connection);
    [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate int DataObjectDUnadviseMethod(ShellUtils.CDataObject* self, uint connection);
    [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate int DataObjectEnumDAdviseMethod(ShellUtils.CDataObject* self, IEnumSTATDATA** enumerator);
    [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate int EnumFormatEtcQueryInterfaceMethod(ShellUtils.CEnumFormatEtc* self, _GUID* iid, void** result);
    [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate uint EnumFormatEtcCountMethod(ShellUtils.CEnumFormatEtc* self);
    [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate int EnumFormatEtcNextMethod(ShellUtils.CEnumFormatEtc* self, uint count, tagFORMATETC* formats, uint* fetched);
    [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate int EnumFormatEtcSkipMethod(ShellUtils.CEnumFormatEtc* self, uint count);
    [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate int EnumFormatEtcResetMethod(ShellUtils.CEnumFormatEtc* self);
    [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate int EnumFormatEtcCloneMethod(ShellUtils.CEnumFormatEtc* self, IEnumFORMATETC** clone);
    [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate int DropSourceQueryInterfaceMethod(ShellUtils.DropSource* self, _GUID* iid, void** result);
    [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate uint DropSourceCountMethod(ShellUtils.DropSource* self);
    [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate int DropSourceQueryContinueDragMethod(ShellUtils.DropSource* self, int escapePressed, uint keyState);
    [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate int DropSourceGiveFeedbackMethod(ShellUtils.DropSource* self, uint effect);

    /// <summary>
    /// Each class's method table is built once, in its interface's order, IUnknown's three first;
    /// the delegates stay alive in these fields for as long as the tables are used.
    /// </summary>
    private static readonly Delegate[] DataObjectMethods =
    {
        new DataObjectQueryInterfaceMethod(DataObjectQueryInterface), new DataObjectCountMethod(DataObjectAddRef),
        new DataObjectCountMethod(DataObjectRelease), new DataObjectGetDataMethod(DataObjectGetData),
        new DataObjectGetDataMethod(DataObjectGetDataHere), new DataObjectQueryGetDataMethod(DataObjectQueryGetData),
        new DataObjectCanonicalMethod(DataObjectGetCanonicalFormatEtc), new DataObjectSetDataMethod(DataObjectSetData),
        new DataObjectEnumFormatEtcMethod(DataObjectEnumFormatEtc), new DataObjectDAdviseMethod(DataObjectDAdvise),
        new DataObjectDUnadviseMethod(DataObjectDUnadvise), new DataObjectEnumDAdviseMethod(DataObjectEnumDAdvise),
    };
    /// <summary>
    /// Static initializers run in textual order, so each delegate array must stay above the table
    /// built from it, or MethodTable would receive null.
    /// </summary>
    private static readonly void* DataObjectTable = MethodTable(DataObjectMethods);

    private static readonly Delegate[] EnumFormatEtcMethods =
    {
        new EnumFormatEtcQueryInterfaceMethod(EnumFormatEtcQueryInterface), new EnumFormatEtcCountMethod(EnumFormatEtcAddRef),
        new EnumFormatEtcCountMethod(EnumFormatEtcRelease), new EnumFormatEtcNextMethod(EnumFormatEtcNext),
        new EnumFormatEtcSkipMethod(EnumFormatEtcSkip), new EnumFormatEtcResetMethod(EnumFormatEtcReset),
        new EnumFormatEtcCloneMethod(EnumFormatEtcClone),
    };
    private static readonly void* EnumFormatEtcTable = MethodTable(EnumFormatEtcMethods);

    private static readonly Delegate[] DropSourceMethods =
    {
        new DropSourceQueryInterfaceMethod(DropSourceQueryInterface), new DropSourceCountMethod(DropSourceAddRef),
        new DropSourceCountMethod(DropSourceRelease), new DropSourceQueryContinueDragMethod(DropSourceQueryContinueDrag),
        new DropSourceGiveFeedbackMethod(DropSourceGiveFeedback),
    };
    private static readonly void* DropSourceTable = MethodTable(DropSourceMethods);

    /// <summary>
    /// A block from new holding one native function pointer per method.
    /// </summary>
    private static void* MethodTable(Delegate[] methods)
    {
        // One slot per delegate, for example 12 × sizeof(void*) for the data object, filled in
        // array order so slot numbers match the interface.
        void** table = (void**)@new((uint)(methods.Length * sizeof(void*)));
        for (int index = 0; index < methods.Length; index++)
        {
            // The pointer stays valid only while its delegate is reachable, which the static
            // arrays above ensure.
            table[index] = (void*)Marshal.GetFunctionPointerForDelegate(methods[index]);
        }

        return table;
    }

    /// <summary>
    /// Writes self to *result for IUnknown and the object's own interface, else null.
    /// </summary>
    private static bool Supports(_GUID* iid, Guid own, void* self, void** result)
    {
        // Copied to a local because a static field's address can't be taken without pinning; own
        // is already a copy.
        Guid unknown = IID_IUnknown;
        bool supported = IsEqualGUID(iid, (_GUID*)&unknown) != 0 || IsEqualGUID(iid, (_GUID*)&own) != 0;
        *result = supported ? self : null;
        return supported;
    }

    public static ShellUtils.CDataObject* DataObjectConstruct(ShellUtils.CDataObject* self)
    {
        *(int*)self = (int)DataObjectTable;
        ConstructStorageVector((std.storage_vector*)((nint)self + 4));
        return self;
    }

    /// <summary>
    /// Releases every medium and frees each storage's FORMATETC and STGMEDIUM blocks.
    /// </summary>
    public static void DataObjectDestroy(ShellUtils.CDataObject* self)
    {
        std.storage_vector* storages = (std.storage_vector*)((nint)self + 4);
        std.storage_vector.const_iterator position;
        std.storage_vector.const_iterator end;
        StorageBegin(storages, &position);
        StorageEnd(storages, &end);
        for (; StorageNotEqual(&position, &end); IncrementStorageConstIterator(&position))
        {
            DataStorage* storage = StorageConstIteratorValue(&position);
            // The medium's contents are released before their block is freed, then the FORMATETC
            // block goes; each entry owns both blocks.
            ReleaseStgMedium((tagSTGMEDIUM*)*(int*)((nint)storage + 4));
            delete((void*)*(int*)((nint)storage + 4));
            delete((void*)*(int*)storage);
        }

        // The vector's own buffer is freed last, once the walk over its elements is done.
        DestroyStorageVector(storages);
    }

    public static int DataObjectQueryInterface(ShellUtils.CDataObject* self, _GUID* iid, void** result)
    {
        // On failure Supports has already nulled *result; on success the returned pointer carries
        // a new reference, as COM requires.
        if (!Supports(iid, IID_IDataObject, self, result))
        {
            return E_NOINTERFACE;
        }

        DataObjectAddRef(self);
        return S_OK;
    }

    /// <summary>
    /// The storage whose cfFormat and aspect equal the request's and whose tymed shares a bit
    /// with it, or null.
    /// </summary>
    private static DataStorage* DataObjectFind(ShellUtils.CDataObject* self, tagFORMATETC* format)
    {
        std.storage_vector* storages = (std.storage_vector*)((nint)self + 4);
        std.storage_vector.const_iterator position;
        std.storage_vector.const_iterator end;
        StorageBegin(storages, &position);
        StorageEnd(storages, &end);
        for (; StorageNotEqual(&position, &end); IncrementStorageConstIterator(&position))
        {
            DataStorage* storage = StorageConstIteratorValue(&position);
            nint stored = *(int*)storage;
            // Compares cfFormat (16 bits at 0), dwAspect at 8 and the tymed bitmask at 16; ptd and
            // lindex are not compared. A request with tymed 5 matches a stored 1, since 5 & 1 = 1,
            // while a request with 2 does not.
            if (*(ushort*)stored == *(ushort*)format && *(uint*)(stored + 8) == *(uint*)((nint)format + 8) && (*(uint*)(stored + 16) & *(uint*)((nint)format + 16)) != 0)
            {
                return storage;
            }
        }

        return null;
    }

    public static int DataObjectGetData(ShellUtils.CDataObject* self, tagFORMATETC* format, tagSTGMEDIUM* medium)
    {
        DataStorage* storage = DataObjectFind(self, format);
        if (storage == null)
        {
            return DV_E_FORMATETC;
        }

        // The caller gets its own copy to release; the stored medium stays with the object.
        return CopyStgMedium((tagSTGMEDIUM*)*(int*)((nint)storage + 4), medium);
    }

    public static int DataObjectQueryGetData(ShellUtils.CDataObject* self, tagFORMATETC* format)
    {
        // Same test as GetData, but nothing is copied.
        return (DataObjectFind(self, format) != null ? S_OK : DV_E_FORMATETC);
    }

    /// <summary>
    /// Stores a copy of the FORMATETC and the medium, taken as it is when release is set, else
    /// copied. A format set again replaces its earlier medium, which is released.
    /// </summary>
    public static int DataObjectSetData(ShellUtils.CDataObject* self, tagFORMATETC* format, tagSTGMEDIUM* medium, int release)
    {
        tagSTGMEDIUM* stored;
        DataStorage* storage = DataObjectFind(self, format);
        if (storage != null)
        {
            // An existing entry keeps its blocks; only the old medium contents are released before
            // being overwritten below.
            stored = (tagSTGMEDIUM*)*(int*)((nint)storage + 4);
            ReleaseStgMedium(stored);
        }
        else
        {
            // A 20-byte copy of the 32-bit FORMATETC, so the caller's struct need not outlive the
            // call; ptd is copied as an address.
            void* copy = @new(20u);
            memmove(copy, (void*)format, 20u);
            // Zeroed so the block holds an empty medium until it is filled below.
            stored = (tagSTGMEDIUM*)@new((uint)sizeof(tagSTGMEDIUM));
            *stored = default(tagSTGMEDIUM);
            // The entry is two 32-bit addresses, the FORMATETC block then the STGMEDIUM block,
            // copied into the vector by value.
            DataStorage element;
            *(int*)&element = (int)copy;
            *(int*)((nint)(&element) + 4) = (int)stored;
            // The entry is listed before its medium is filled, so it stays listed even if
            // CopyStgMedium then fails.
            StoragePushBack((std.storage_vector*)((nint)self + 4), &element);
        }

        // A nonzero release hands ownership over: the struct is copied bitwise, and the object now
        // releases it.
        if (release != 0)
        {
            *stored = *medium;
            return S_OK;
        }

        // Otherwise the medium is copied, and CopyStgMedium's result is returned.
        return CopyStgMedium(medium, stored);
    }

    public static int EnumFormatEtcQueryInterface(ShellUtils.CEnumFormatEtc* self, _GUID* iid, void** result)
    {
        // Same pattern as the data object's QueryInterface.
        if (!Supports(iid, IID_IEnumFORMATETC, self, result))
        {
            return E_NOINTERFACE;
        }

        EnumFormatEtcAddRef(self);
        return S_OK;
    }

    /// <summary>
    /// Copies up to count formats from the cursor and moves it past them; S_FALSE when fewer than
    /// count were left.
    /// </summary>
    public static int EnumFormatEtcNext(ShellUtils.CEnumFormatEtc* self, uint count, tagFORMATETC* formats, uint* fetched)
    {
        std.format_vector* list = (std.format_vector*)((nint)self + 8);
        uint position = *(uint*)((nint)self + 24);
        // This call advances the cursor by at most left, so it never moves past the size.
        uint left = FormatSize(list) - position;
        uint copied = (left < count ? left : count);
        // The vector's first-element address is at list + 4, and each FORMATETC is 20 bytes. With
        // two formats, cursor 1 and count 1: left 1, copied 1, first at base + 20, cursor 2, S_OK;
        // the next call copies 0 and returns S_FALSE.
        tagFORMATETC* first = (tagFORMATETC*)(*(int*)((nint)list + 4) + position * 20);
        CopyFormats(first, (tagFORMATETC*)((nint)first + copied * 20), formats);
        *(uint*)((nint)self + 24) = position + copied;
        // fetched may be null, so the count is written only when asked for.
        if (fetched != null)
        {
            *fetched = copied;
        }

        return (copied == count ? S_OK : S_FALSE);
    }

    public static ShellUtils.DropSource* DropSourceConstruct(ShellUtils.DropSource* self, System.Windows.Forms.Control control)
    {
        *(int*)self = (int)DropSourceTable;
        *(int*)((nint)self + 4) = 1;
        // The reference count starts at 1 for the creator, and the control is kept through a
        // GCHandle so native memory can refer to it as a 32-bit value.
        ConstructControlHandle((ControlHandle*)((nint)self + 8), control);
        return self;
    }

    public static int DropSourceQueryInterface(ShellUtils.DropSource* self, _GUID* iid, void** result)
    {
        if (!Supports(iid, IID_IDropSource, self, result))
        {
            return E_NOINTERFACE;
        }

        DropSourceAddRef(self);
        return S_OK;
    }

    /// <summary>
    /// Escape cancels even with the button down; a released left button drops.
    /// </summary>
    public static int DropSourceQueryContinueDrag(ShellUtils.DropSource* self, int escapePressed, uint keyState)
    {
        if (escapePressed != 0)
        {
            return DRAGDROP_S_CANCEL;
        }

        // Only the left-button bit is tested: keyState 1 keeps dragging with S_OK, while 0, or 2
        // with only the right button, drops.
        return ((keyState & MK_LBUTTON) == 0 ? DRAGDROP_S_DROP : S_OK);
    }

    public static int DropSourceGiveFeedback(ShellUtils.DropSource* self, uint effect)
    {
        // The effect is ignored; OLE shows its standard cursor for every effect.
        return DRAGDROP_S_USEDEFAULTCURSORS;
    }
}
