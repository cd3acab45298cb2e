internal unsafe partial class Module
{
    /// <summary>
    /// Compares count bytes one by one. A return of 0 means equal, which is the result IsEqualGUID
    /// tests for.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("msvcrt.dll")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern int memcmp(void* left, void* right, uint count);

    /// <summary>
    /// Counts bytes up to the first zero byte. The text must be terminated, or the scan runs past
    /// the buffer.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("msvcrt.dll")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern uint strlen(sbyte* text);

    /// <summary>
    /// Copies count bytes and, unlike memcpy, gives the correct result when source and destination
    /// overlap. MoveChars relies on that.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("msvcrt.dll")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern void* memmove(void* destination, void* source, uint count);

    /// <summary>
    /// Allocates size bytes of native memory. The vector buffers, string blocks and 28-byte
    /// enumerators in these files come from here and go back through delete.
    /// DataObjectEnumFormatEtc and EnumFormatEtcClone test its result for null.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("msvcrt.dll", EntryPoint = "??2@YAPAXI@Z")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern void* @new(uint size);

    [System.Runtime.InteropServices.DllImport("msvcrt.dll", EntryPoint = "??3@YAPAXPAX@Z")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern void delete(void* pointer);

    /// <summary>
    /// Registers a clipboard format by its NUL-terminated UTF-16 name, or looks it up if already
    /// registered, and returns its id. The same name yields the same id for the rest of the
    /// session, and 0 means failure.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("user32.dll")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern uint RegisterClipboardFormatW(ushort* format);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern void __CxxUnregisterExceptionObject(void* storage, int rethrow);

    /// <summary>
    /// Raises a native C++ exception from an exception object and its throw information.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern void _CxxThrowException(void* exceptionObject, _s__ThrowInfo* throwInfo);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern int __CxxRegisterExceptionObject(void* exceptionPointers, void* storage);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern int __CxxQueryExceptionSize();

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern int __CxxDetectRethrow(void* exceptionPointers);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern int __CxxExceptionFilter(void* exceptionPointers, void* type, int adjectives, void* buffer);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern void ReportStringError(std._String_base* self);

    /// <summary>
    /// Frees whatever the medium holds according to its tymed, and releases pUnkForRelease when it
    /// is set.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("ole32.dll")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern void ReleaseStgMedium(tagSTGMEDIUM* medium);

    /// <summary>
    /// Copies one STGMEDIUM into another, duplicating the underlying data according to its tymed.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("ole32.dll")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern int CopyStgMedium(tagSTGMEDIUM* source, tagSTGMEDIUM* destination);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern void ReportStringFailure(std._String_base* self);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern void DestroyException(exception* self);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern void ReleaseNative(void* pointer);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Runtime.CompilerServices.SpecialName()]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern exception* ConstructException(exception* self, exception* other);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Runtime.CompilerServices.SpecialName()]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern exception* ConstructException(exception* self);

    /// <summary>
    /// Atomically stores value at target and returns the previous value. InterlockedExchangePointer
    /// is built on it.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("kernel32.dll")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern int InterlockedExchange(int* target, int value);

    /// <summary>
    /// Returns the identifier of the system's current ANSI code page.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern uint GetACP();

    /// <summary>
    /// Writes locale information of the given type as ANSI text into data. With size 0 it returns
    /// the buffer size needed; otherwise it returns the number of characters written, including the
    /// terminator, or 0 on failure.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern int GetLocaleInfoA(uint locale, uint type, sbyte* data, int size);

    /// <summary>
    /// Returns the calling thread's current locale identifier, which can be passed to
    /// GetLocaleInfoA as its locale.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern uint GetThreadLocale();

    /// <summary>
    /// dwOSVersionInfoSize must be set to the size of the structure before the call, or the call
    /// fails.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern int GetVersionExW(_OSVERSIONINFOW* info);

    /// <summary>
    /// Fills buffer with up to size bytes describing a GDI object and returns the number of bytes
    /// written, or 0 on failure. GetObject forwards to it.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern int GetObjectW(void* handle, int size, void* buffer);

    /// <summary>
    /// Creates an instance of the class classId and returns the interface interfaceId through
    /// result. A failing HRESULT leaves *result null.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("ole32.dll")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern int CoCreateInstance(_GUID* classId, IUnknown* outer, uint context, _GUID* interfaceId, void** result);

    /// <summary>
    /// Runs the modal drag loop until the user drops or cancels. During the loop it asks the drop
    /// source for cursor feedback and whether to continue, and it writes the chosen effect to
    /// *effect. OLE must already be initialised on the calling thread with OleInitialize.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("ole32.dll")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern int DoDragDrop(IDataObject* data, IDropSource* source, uint allowedEffects, uint* effect);

    /// <summary>
    /// Must balance each successful OleInitialize made on the same thread.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("ole32.dll")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern void OleUninitialize();

    /// <summary>
    /// Frees a GDI object handle such as a bitmap, brush or font, and returns nonzero on success.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern int DeleteObject(void* handle);

    /// <summary>
    /// reserved must be null. OLE must be initialised on a thread before clipboard or drag-and-drop
    /// calls such as DoDragDrop. A repeated call on the same thread returns S_FALSE and still needs
    /// its own OleUninitialize.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("ole32.dll")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern int OleInitialize(void* reserved);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern int InvokeNative(void* first, uint value, void* second);

    /// <summary>
    /// Copies a single character.
    /// </summary>
    public static void AssignChar(sbyte* _Left, sbyte* _Right)
    {
        *_Left = *_Right;
    }

    /// <summary>
    /// Returns the length in bytes up to the terminator, through strlen.
    /// </summary>
    public static uint CharLength(sbyte* _First)
    {
        return strlen(_First);
    }

    /// <summary>
    /// Uses memmove so the source and destination ranges may overlap, as when text is shifted
    /// within one buffer. Returns _First1.
    /// </summary>
    public static sbyte* MoveChars(sbyte* _First1, sbyte* _First2, uint _Count)
    {
        return (sbyte*)memmove(_First1, _First2, _Count);
    }

    /// <summary>
    /// Allocates nothing. It returns _Where so that an object can be built in memory already
    /// obtained, and size is ignored.
    /// </summary>
    public static void* @new(uint size, void* _Where)
    {
        return _Where;
    }

    /// <summary>
    /// Nothing is copied, and self is returned unchanged.
    /// </summary>
    public static std.allocator* CopyAllocator(std.allocator* self, std.allocator* other)
    {
        return self;
    }

    /// <summary>
    /// The message string is embedded at offset 12 of the error object. StringPointer then returns
    /// its inline or heap characters, depending on capacity.
    /// </summary>
    public static sbyte* ErrorMessage(std.logic_error* self)
    {
        return StringPointer((std.basic_string*)((nint)self + 12));
    }
}
