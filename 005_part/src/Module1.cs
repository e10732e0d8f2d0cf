/*
 * Module1 collects the native entry points of an MFC dialog application and the managed glue
 * around them, all as static members of one partial class. Much of it is extern declarations bound
 * to native functions. The written methods either forward to those functions (dialog data
 * exchange, runtime-class lookups, object factories), read or write fields of native objects at
 * fixed byte offsets, or run the module's lifetime: per-domain start-up and unload, a
 * reference-counted lock, and growable lists of exit callbacks. The factories allocate with @new
 * and hand the block to DeletePointer if the constructor throws. SdkRoot and StringRoot keep a
 * managed object reachable from native memory by storing a GCHandle value in their first 4-byte
 * field; offsets of 4 bytes per pointer throughout assume a 32-bit process. The static fields are
 * marked FixedAddressValueType so each keeps one fixed address that native code can take.
 */
using System.Runtime.InteropServices;
using System;
using System.Security;
using System.Runtime.ConstrainedExecution;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;

internal unsafe partial class Module1
{
/// <summary>
/// Set to 1 by the first DomainUnload through Interlocked.Exchange, so unload work runs at most
/// once; only ResetUninitialized puts it back to 0.
/// </summary>
[FixedAddressValueType]
internal static int Uninitialized;
/// <summary>
/// The Progress.State flags here are only ever set back to Uninitialized by the Reset methods in
/// this class; nothing here advances them.
/// </summary>
[FixedAddressValueType]
internal static Progress.State InitializedVtables;
[FixedAddressValueType]
internal static bool IsDefaultDomain;
[FixedAddressValueType]
internal static Progress.State InitializedNative;
/// <summary>
/// DomainUnload does no unload work while this is 0, so a domain that never finished initializing
/// is not torn down by it.
/// </summary>
[FixedAddressValueType]
internal static int Initialized;
[FixedAddressValueType]
internal static Progress.State InitializedPerProcess;
[FixedAddressValueType]
internal static Progress.State InitializedPerAppDomain;
/// <summary>
/// Capacity, in 4-byte slots, of the app-domain exit list; _initatexit_app_domain starts it at 32
/// and _atexit_helper grows it when the list is full.
/// </summary>
[FixedAddressValueType]
internal static uint __exit_list_size_app_domain;
/// <summary>
/// The begin and end pointers of the exit list are kept in encoded form (EncodePointer), so they
/// must go through DecodePointer before any arithmetic and be encoded again after being moved.
/// </summary>
[FixedAddressValueType]
internal static delegate*<void>* __onexitbegin_app_domain;
[FixedAddressValueType]
internal static delegate*<void>* __onexitend_app_domain;
/// <summary>
/// A raw GCHandle value for the lock object, or null; GetLockHandle turns a non-null value back
/// into a GCHandle, and SetLockObject clears it before storing a new lock.
/// </summary>
[FixedAddressValueType]
internal static void* lockHandle;
/// <summary>
/// Number of outstanding InitializeLock references; AddLockReference resets it to 0 when it creates
/// the lock, and RemoveLockReference destroys the lock when it falls back to 0.
/// </summary>
[FixedAddressValueType]
internal static int lockCount;

/// <summary>
/// Reverses EncodePointer; _atexit_helper decodes the stored list bounds with it before computing
/// the used size.
/// </summary>
[DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
[SecurityCritical]
[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
[SuppressUnmanagedCodeSecurity]
public static extern void* DecodePointer(void* Ptr);

[DllImport("MSVCR100.dll", EntryPoint = "_encoded_null", CallingConvention = CallingConvention.Cdecl)]
[SecurityCritical]
[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
[SuppressUnmanagedCodeSecurity]
public static extern void* _encoded_null();

/// <summary>
/// _atexit_helper and the two _initatexit methods pass every exit-list bound through this before
/// storing it, so a stored bound is never a plain address.
/// </summary>
[DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
[SuppressUnmanagedCodeSecurity]
[SecurityCritical]
public static extern void* EncodePointer(void* Ptr);

[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
[SuppressUnmanagedCodeSecurity]
[STAThread]
internal static extern uint _wWinMainCRTStartup();

/// <summary>
/// EnableControl and DisableControl call this with 1 and 0; the control's window handle is read out
/// of the native object rather than passed in.
/// </summary>
[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int EnableWindow(HWND__* hWnd, int enable);

/// <summary>
/// The window handle is read as a 4-byte int at byte offset 32 of the native control object and
/// cast to a handle, so this relies on that 32-bit layout; a control without a created window would
/// yield whatever that field holds.
/// </summary>
internal static void EnableControl(CWnd* control)
{
    EnableWindow((HWND__*)*(int*)((nint)control + 32), 1);
}

/// <summary>
/// Same handle read as EnableControl at offset 32, passing 0 so the window stops taking input.
/// </summary>
internal static void DisableControl(CWnd* control)
{
    EnableWindow((HWND__*)*(int*)((nint)control + 32), 0);
}

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void DeleteArray(void* block);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void delete(void* block);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int CreateDialogWindow(CDialog* dialog, ushort* templateName, CWnd* parent);

/// <summary>
/// Exchanges nothing; a window that uses this moves no values between its controls and fields.
/// </summary>
internal static void WndDoDataExchange(CWnd* wnd, CDataExchange* pDX)
{
}

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void DDX_Text(CDataExchange* pDX, int controlId, double* value);

/// <summary>
/// Dump, validity check and serialization for a plain object are all empty here, so calling them
/// has no effect on the object or the archive.
/// </summary>
internal static void ObjectDump(CObject* obj, CDumpContext* dc)
{
}

internal static void ObjectAssertValid(CObject* obj)
{
}

internal static void ObjectSerialize(CObject* obj, CArchive* ar)
{
}

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void DialogDestructor(CDialog* dialog);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern CDialog* DialogConstructor(CDialog* dialog, uint templateId, CWnd* parent);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern CRuntimeClass* DialogRuntimeClass();

internal static CRuntimeClass* DiscoveryScanBaseClass()
{
    return DialogRuntimeClass();
}

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void AfxThrowInvalidArgException();

/// <summary>
/// Binds controls 1006, 1007 and 1008 to three doubles laid out 8 bytes apart at offsets 152, 160
/// and 168 of the dialog. The direction comes from pDX, so the same three calls fill the edits from
/// the fields or read the edits back into them.
/// </summary>
internal static void DiscoveryScanDoDataExchange(DDiscoveryScan* dialog, CDataExchange* pDX)
{
    DDX_Text(pDX, 1006, (double*)((nint)dialog + 152));
    DDX_Text(pDX, 1007, (double*)((nint)dialog + 160));
    DDX_Text(pDX, 1008, (double*)((nint)dialog + 168));
}

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern ATL.CStringT* AssignString(ATL.CStringT* target, ATL.CStringT* source);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int AskUser(ushort* prompt, ATL.CStringT* answer, int* choice, AskUserCallback* callback, uint* options, tagLOGFONTW* font, int* result);

/// <summary>
/// Turns a numeric template ID into the resource-name pointer the native overload expects, whose
/// value is the ID itself. The (ushort) cast keeps only the low 16 bits: ID 130 becomes pointer
/// value 130, while 0x10005 would become 5.
/// </summary>
internal static int CreateDialogWindow(CDialog* dialog, uint nIDTemplate, CWnd* pParentWnd)
{
    return CreateDialogWindow(dialog, (ushort*)(ushort)nIDTemplate, pParentWnd);
}

/// <summary>
/// The scan parameter-set dialog reports the dialog runtime class as its base, so runtime type
/// checks treat it as a dialog.
/// </summary>
internal static CRuntimeClass* ScanParamSetsBaseClass()
{
    return DialogRuntimeClass();
}

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void SetWndText(CWnd* wnd, ushort* text);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void StringDestructor(ATL.CStringT* str);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern ATL.CStringT* StringConstructor(ATL.CStringT* str);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern ushort* GetStringChars(ATL.CSimpleStringT* str);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int SendMessageW(HWND__* hWnd, uint message, uint wParam, int lParam);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int DialogOnInitDialog(CDialog* dialog);

/// <summary>
/// Binds seven controls to objects embedded in the dialog, each 116 bytes after the previous one:
/// 148, 264, 380 and so on up to 844. Control 1011 comes first, then 1013 through 1018; 1012 is not
/// bound here.
/// </summary>
internal static void ScanParamSetsDoDataExchange(DScanParamSets* dialog, CDataExchange* pDX)
{
    DDX_Control(pDX, 1011, (CWnd*)((nint)dialog + 148));
    DDX_Control(pDX, 1013, (CWnd*)((nint)dialog + 264));
    DDX_Control(pDX, 1014, (CWnd*)((nint)dialog + 380));
    DDX_Control(pDX, 1015, (CWnd*)((nint)dialog + 496));
    DDX_Control(pDX, 1016, (CWnd*)((nint)dialog + 612));
    DDX_Control(pDX, 1017, (CWnd*)((nint)dialog + 728));
    DDX_Control(pDX, 1018, (CWnd*)((nint)dialog + 844));
}

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void DDX_Control(CDataExchange* pDX, int controlId, CWnd* control);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void StaticDestructor(CStatic* control);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern CWnd* WndConstructor(CWnd* wnd);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void WndDestructor(CWnd* wnd);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void ComboBoxDestructor(CComboBox* comboBox);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern ATL.CStringT* StringMid(ATL.CStringT* str, ATL.CStringT* result, int position);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern ATL.CStringT* StringLeft(ATL.CStringT* str, ATL.CStringT* result, int count);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern ATL.CStringT* StringConstructor(ATL.CStringT* str, ushort* text, int length);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern ATL.CStringT* StringConstructor(ATL.CStringT* str, sbyte* text, int length);

/// <summary>
/// The dialog argument is ignored; every instance returns the same class-level message map.
/// </summary>
internal static AFX_MSGMAP* ScanParamSetsGetMessageMap(DScanParamSets* dialog)
{
    return ScanParamSetsGetThisMessageMap();
}

/// <summary>
/// The base OnInitDialog runs first, so the controls and the first data exchange are in place
/// before te is called. Its return value is discarded; returning 1 asks Windows to put the focus on
/// the default control.
/// </summary>
internal static int ScanParamSetsOnInitDialog(DScanParamSets* dialog)
{
    DialogOnInitDialog((CDialog*)dialog);
    te(dialog);
    return 1;
}

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void* malloc(uint size);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void free(void* block);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern uint ArchiveRead(CArchive* archive, void* buffer, uint size);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern uint AfxReadStringLength(CArchive* archive, int* charSize);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void ArchiveWrite(CArchive* archive, void* buffer, uint size);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void AfxWriteStringLength(CArchive* archive, uint length, int unicode);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void AfxClassInit(CRuntimeClass* runtimeClass);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern CRuntimeClass* InstBaseRuntimeClass();

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void ArchiveFillBuffer(CArchive* archive, uint bytesNeeded);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void AfxThrowArchiveException(int cause, ushort* archiveName);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void ArchiveFlush(CArchive* archive);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void InstBaseSerialize(SAInstBase* instrument, CArchive* archive);

/// <summary>
/// Allocates the 680-byte instrument object and runs its constructor. The flag becomes true only
/// after the constructor returns or when the allocation came back null, so if the constructor
/// throws the finally block hands the block to the unwind helper with DeletePointer, and the
/// exception keeps going. A null allocation returns null without calling the constructor.
/// </summary>
internal static CObject* CreateTorsaraObject()
{
    SATorsara* memory = (SATorsara*)@new(680u);
    bool constructed = false;
    SATorsara* result;
    try
    {
        if (memory != null)
        {
            result = TorsaraConstructor(memory);
            constructed = true;
        }
        else
        {
            result = null;
            constructed = true;
        }
    }
    finally
    {
        if (!constructed)
        {
            ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&DeletePointer), memory);
        }
    }
    return (CObject*)result;
}

/// <summary>
/// Only the Transform embedded at byte offset 48 is destroyed; the rest of the instrument object is
/// left as it is.
/// </summary>
internal static void TorsaraDestroyTransform(SATorsara* instrument)
{
    TransformDestructor((Transform*)((nint)instrument + 48));
}

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int StringsEqual(ushort* first, ushort* second);

/// <summary>
/// MarshalAs U1 makes the return read as a one-byte native bool; with the default 4-byte BOOL
/// marshalling, three bytes beyond the returned value would be read too.
/// </summary>
[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
[return: MarshalAs(UnmanagedType.U1)]
internal static extern bool VectorArrayAdd(VectorArray* array, Vector* vector);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern double VectorMagnitude(Vector* vector);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
[return: MarshalAs(UnmanagedType.U1)]
internal static extern bool VectorArrayContains(VectorArray* array, Vector* vector);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
[return: MarshalAs(UnmanagedType.U1)]
internal static extern bool VectorArrayGetAt(VectorArray* array, Vector* key, Vector* result);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int VectorArrayCount(VectorArray* array);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void InstBaseSetState(SAInstBase* instrument, int state);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void InstBaseDestructor(SAInstBase* instrument);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void Sleep(uint milliseconds);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void TransformDestructor(Transform* transform);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void StdioFileDestructor(CStdioFile* file);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void ProcessWaitingMessages(HWND__* hWnd);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void VectorClear(Vector* vector);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void TransformApply(Transform* transform, Vector* vector);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void TransformFromAxes(Transform* transform, Vector* origin, Vector* xAxis, Vector* yAxis);

/// <summary>
/// Raises the shared stop flag to 1, waits 100 ms, then runs the base destructor. The pause is the
/// only gap between raising the flag and the teardown; nothing here checks that any work reading
/// the flag has actually stopped.
/// </summary>
internal static void DestroyTorsara(SATorsara* instrument)
{
    *__imp_StopNow = 1;
    Sleep(100u);
    InstBaseDestructor((SAInstBase*)instrument);
}

internal static CRuntimeClass* TorsaraBaseClass()
{
    return InstBaseRuntimeClass();
}

/// <summary>
/// The first field holds the data pointer. When it equals the address just past that field (buffer
/// + 4), the data lives in the buffer's own inline storage and nothing is freed; any other value
/// came from AllocateCharHeap and goes to free. For a buffer at 0x1000, a pointer of 0x1004 means
/// inline storage.
/// </summary>
internal static void ReleaseCharBuffer(ATL.CTempBufferA* buffer)
{
    if (*(int*)buffer != (nint)buffer + 4)
    {
        FreeCharHeap(buffer);
    }
}

/// <summary>
/// Same inline-storage check as ReleaseCharBuffer, for the wide-character buffer.
/// </summary>
internal static void ReleaseWideBuffer(ATL.CTempBufferW* buffer)
{
    if (*(int*)buffer != (nint)buffer + 4)
    {
        FreeWideHeap(buffer);
    }
}

/// <summary>
/// ThrowHResult maps the out-of-memory code E_OUTOFMEMORY to an MFC memory exception, which does
/// not return, so the store below runs only with a non-null block. The address is stored as a
/// 4-byte int in the buffer's first field.
/// </summary>
internal static void AllocateCharHeap(ATL.CTempBufferA* buffer, uint nBytes)
{
    sbyte* data = (sbyte*)malloc(nBytes);
    if (data == null)
    {
        ThrowHResult(-2147024882);
    }
    *(int*)buffer = (int)data;
}

/// <summary>
/// Same as AllocateCharHeap for the wide buffer: a failed malloc throws, and a good block's address
/// goes into the first field.
/// </summary>
internal static void AllocateWideHeap(ATL.CTempBufferW* buffer, uint nBytes)
{
    ushort* data = (ushort*)malloc(nBytes);
    if (data == null)
    {
        ThrowHResult(-2147024882);
    }
    *(int*)buffer = (int)data;
}

/// <summary>
/// Frees the block named by the first field but leaves the field unchanged, so it must run once per
/// allocation; ReleaseCharBuffer is the caller that skips inline storage.
/// </summary>
internal static void FreeCharHeap(ATL.CTempBufferA* buffer)
{
    free((void*)*(int*)buffer);
}

internal static void FreeWideHeap(ATL.CTempBufferW* buffer)
{
    free((void*)*(int*)buffer);
}

/// <summary>
/// An ordinary static method, so its address can be passed as a function pointer to the unwind
/// helper that releases memory after a failed constructor.
/// </summary>
internal static void DeletePointer(void* block)
{
    delete(block);
}

/// <summary>
/// E_OUTOFMEMORY goes to AfxThrowMemoryException, which throws, so the OLE exception below is only
/// raised for any other code.
/// </summary>
internal static void ThrowHResult(int hr)
{
    if (hr == -2147024882)
    {
        AfxThrowMemoryException();
    }
    AfxThrowOleException(hr);
}

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void TransformReset(Transform* transform);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern Transform* TransformConstructor(Transform* transform);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern Vector* VectorConstructor(Vector* vector, double x, double y, double z);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int StdioFileReadString(CStdioFile* file, ATL.CStringT* line);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void VectorDestructor(Vector* vector);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern Vector* VectorConstructor(Vector* vector);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int StdioFileOpen(CStdioFile* file, ushort* fileName, uint openFlags, CFileException* error);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void StdioFileClose(CStdioFile* file);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern CStdioFile* StdioFileConstructor(CStdioFile* file);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern ATL.CStringT* StringConstructor(ATL.CStringT* str, ushort* text);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern ATL.CStringT* FileDialogGetPathName(CFileDialog* dialog, ATL.CStringT* result);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
[return: MarshalAs(UnmanagedType.U1)]
internal static extern bool StringIsEmpty(ATL.CSimpleStringT* str);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int FileDialogDoModal(CFileDialog* dialog);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern tagOFNW* FileDialogGetOptions(CFileDialog* dialog);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void FileDialogDestructor(CFileDialog* dialog);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void DeleteCriticalSection(_RTL_CRITICAL_SECTION* criticalSection);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern CFileDialog* FileDialogConstructor(CFileDialog* dialog, int openFileDialog, ushort* defaultExtension, ushort* fileName, uint flags, ushort* filter, CWnd* parent, uint size, int vistaStyle);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void CloudAddPoint(SAIPCloud* cloud, SAIPCloudBlockPt* point);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int SocketSendObject(QuickSock* socket, CObject* obj);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern uint CloudPointCount(SAIPCloud* cloud);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void LockDestructor(CriticalSectionLock* sectionLock);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern CriticalSectionLock* LockConstructor(CriticalSectionLock* sectionLock, CriticalSectionWrapper* section);

internal static void ResetInitializedVtables()
{
    InitializedVtables = Progress.State.Uninitialized;
}

internal static void ResetInitialized()
{
    Initialized = 0;
}

internal static void ResetInitializedPerProcess()
{
    InitializedPerProcess = Progress.State.Uninitialized;
}

internal static void ResetInitializedNative()
{
    InitializedNative = Progress.State.Uninitialized;
}

internal static void ResetInitializedPerAppDomain()
{
    InitializedPerAppDomain = Progress.State.Uninitialized;
}

internal static void ResetIsDefaultDomain()
{
    IsDefaultDomain = false;
}

internal static void ResetUninitialized()
{
    Uninitialized = 0;
}

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int DialogDoModal(CDialog* dialog);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern AFX_MODULE_STATE* AfxGetModuleState();

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void DialogCheckTemplate(CDialog* dialog, uint templateId, int flags, ushort* templateName, HINSTANCE__* instance);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void InstBaseRefresh(SAInstBase* instrument);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int ProgressSetStatus(GARSALIAProgress* progress, ATL.CStringT* text);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int ProgressSetTitle(GARSALIAProgress* progress, ATL.CStringT* text);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void ProgressDestructor(GARSALIAProgress* progress);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern GARSALIAProgress* ProgressConstructor(GARSALIAProgress* progress, ATL.CStringT* title, int* cancelled, int* position);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
[return: MarshalAs(UnmanagedType.U1)]
internal static extern bool CommandSocketConnected(CmdLineSocket* socket);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int AfxMessageBox(ushort* text, uint type, uint helpId);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int InstBaseStart(SAInstBase* instrument);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void PostQuitMessage(int exitCode);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern ATL.CStringT* StringConstructor(ATL.CStringT* str, ATL.CStringT* source);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void CloudDestructor(SAIPCloud* cloud);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int StringLength(ATL.CSimpleStringT* str);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern ATL.CStringT* AssignString(ATL.CStringT* target, ushort* text);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern SAIPCloud* CloudConstructor(SAIPCloud* cloud);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern CriticalSectionWrapper* CriticalSectionConstructor(CriticalSectionWrapper* section);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void* @new(uint size);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void AfxThrowMemoryException();

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void AfxThrowOleException(int hr);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void InstBaseShutdown(SAInstBase* instrument);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern SAInstBase* InstBaseConstructor(SAInstBase* instrument);

/// <summary>
/// Same allocate, construct and release-on-throw pattern as the other factories, for the 40-byte
/// scanner object. The status callbacks write up to offset 36 plus 4 bytes, exactly the 40 bytes
/// allocated.
/// </summary>
internal static CObject* CreateScannerObject()
{
    Scanner* memory = (Scanner*)@new(40u);
    bool constructed = false;
    Scanner* result;
    try
    {
        if (memory != null)
        {
            result = ScannerConstructor(memory);
            constructed = true;
        }
        else
        {
            result = null;
            constructed = true;
        }
    }
    finally
    {
        if (!constructed)
        {
            ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&DeletePointer), memory);
        }
    }
    return (CObject*)result;
}

/// <summary>
/// The callbacks take no object argument and write into whatever pScanner points at, so they only
/// work after pScanner has been set, and all of them update that one scanner. This one stores the
/// init result as a one-byte bool at offset 20.
/// </summary>
internal static void OnInitScannerDone([MarshalAs(UnmanagedType.U1)] bool success)
{
    *(bool*)((nint)pScanner + 20) = success;
}

/// <summary>
/// Scan progress goes into the int at offset 24, as passed; no range check is made.
/// </summary>
internal static void OnScanPctDone(int pctDone)
{
    *(int*)((nint)pScanner + 24) = pctDone;
}

/// <summary>
/// Scan completion is stored as a one-byte bool at offset 28.
/// </summary>
internal static void OnScanComplete([MarshalAs(UnmanagedType.U1)] bool complete)
{
    *(bool*)((nint)pScanner + 28) = complete;
}

/// <summary>
/// Processing progress goes into the int at offset 32, unchecked like the scan percentage.
/// </summary>
internal static void OnProcessPctDone(int pctDone)
{
    *(int*)((nint)pScanner + 32) = pctDone;
}

/// <summary>
/// The int at offset 36 receives 1 for success and 2 for failure; this method never writes 0, so a
/// 0 there means no result has been reported through it.
/// </summary>
internal static void OnProcessComplete([MarshalAs(UnmanagedType.U1)] bool processDoneSuccess)
{
    if (processDoneSuccess)
    {
        *(int*)((nint)pScanner + 36) = 1;
    }
    else
    {
        *(int*)((nint)pScanner + 36) = 2;
    }
}

/// <summary>
/// The SdkRoot at byte offset 4 holds a GCHandle to the managed SDK object; the call goes through
/// that target. If the root was constructed but never assigned, the target is null and the call
/// throws a NullReferenceException.
/// </summary>
[return: MarshalAs(UnmanagedType.U1)]
internal static bool ScannerDeleteScanFiles(Scanner* scanner)
{
    return SdkRootDereference((SdkRoot*)((nint)scanner + 4)).DeleteScanFiles();
}

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern ushort* StringToPointer(ATL.CSimpleStringT* str);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern CRuntimeClass* ObjectRuntimeClass();

/// <summary>
/// The scanner's base class is the plain object runtime class, not a dialog.
/// </summary>
internal static CRuntimeClass* ScannerBaseClass()
{
    return ObjectRuntimeClass();
}

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int ProgressSetRange(GARSALIAProgress* progress, int low, int high);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void Delay(double seconds, int processMessages);

/// <summary>
/// Allocates a normal GCHandle with no target and stores its value as a 4-byte int in the root's
/// first field. SdkRootAssign later changes the target without allocating again, and
/// SdkRootDestructor must run once to free it.
/// </summary>
[SecuritySafeCritical]
[DebuggerStepThrough]
internal static SdkRoot* SdkRootConstructor(SdkRoot* root)
{
    IntPtr handle = (IntPtr)GCHandle.Alloc((object)null);
    *(int*)root = (int)handle.ToPointer();
    return root;
}

/// <summary>
/// Frees the handle and zeroes the field. A second call would turn 0 back into a GCHandle and fail,
/// so each root is destroyed once.
/// </summary>
[SecurityCritical]
[DebuggerStepThrough]
internal static void SdkRootDestructor(SdkRoot* root)
{
    IntPtr intPtr = new IntPtr(*(int*)root);
    GCHandle gCHandle = (GCHandle)intPtr;
    gCHandle.Free();
    *(int*)root = 0;
}

/// <summary>
/// Replaces the handle's target in place; the handle value in native memory stays the same, so
/// native copies of the root see the new object.
/// </summary>
[DebuggerStepThrough]
[SecurityCritical]
internal static SdkRoot* SdkRootAssign(SdkRoot* root, TestSDK.sdkInterface target)
{
    IntPtr intPtr = new IntPtr(*(int*)root);
    GCHandle gCHandle = (GCHandle)intPtr;
    gCHandle.Target = (object)target;
    return root;
}

/// <summary>
/// Returns the current target cast to the SDK interface, or null if nothing has been assigned.
/// </summary>
[SecuritySafeCritical]
internal static TestSDK.sdkInterface SdkRootGet(SdkRoot* root)
{
    IntPtr intPtr = new IntPtr(*(int*)root);
    GCHandle gCHandle = (GCHandle)intPtr;
    return (TestSDK.sdkInterface)gCHandle.Target;
}

/// <summary>
/// Same lookup as SdkRootGet; ScannerDeleteScanFiles uses this one.
/// </summary>
[SecuritySafeCritical]
internal static TestSDK.sdkInterface SdkRootDereference(SdkRoot* root)
{
    IntPtr intPtr = new IntPtr(*(int*)root);
    GCHandle gCHandle = (GCHandle)intPtr;
    return (TestSDK.sdkInterface)gCHandle.Target;
}

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern ATL.CSimpleStringT* SimpleStringConstructor(ATL.CSimpleStringT* str, ATL.IAtlStringMgr* manager);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern ATL.IAtlStringMgr* AfxGetStringManager();

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void SimpleStringDestructor(ATL.CSimpleStringT* str);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void ObArraySetAtGrow(CObArray* array, int index, CObject* element);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void ObArrayRemoveAt(CObArray* array, int index, int count);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void ObArraySetSize(CObArray* array, int newSize, int growBy);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void ObArrayDestructor(CObArray* array);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern CObArray* ObArrayConstructor(CObArray* array);

/// <summary>
/// The name, a CString at offset 4, is copied through CString assignment so each set manages its
/// own string. Then six doubles are copied at offsets 16 to 56, ending at byte 64, the size the
/// factories allocate; bytes 0 to 3 and 8 to 15 are not copied.
/// </summary>
internal static void CopyScanParameterSet(ScanParameterSet* target, ScanParameterSet* source)
{
    AssignString((ATL.CStringT*)((nint)target + 4), (ATL.CStringT*)((nint)source + 4));
    *(double*)((nint)target + 16) = *(double*)((nint)source + 16);
    *(double*)((nint)target + 24) = *(double*)((nint)source + 24);
    *(double*)((nint)target + 32) = *(double*)((nint)source + 32);
    *(double*)((nint)target + 40) = *(double*)((nint)source + 40);
    *(double*)((nint)target + 48) = *(double*)((nint)source + 48);
    *(double*)((nint)target + 56) = *(double*)((nint)source + 56);
}

/// <summary>
/// Allocates 64 bytes and runs the copy constructor from source, with the same release of the block
/// if that constructor throws; unlike the CObject factories it returns the typed pointer.
/// </summary>
internal static ScanParameterSet* CloneScanParameterSet(ScanParameterSet* source)
{
    ScanParameterSet* memory = (ScanParameterSet*)@new(64u);
    bool constructed = false;
    ScanParameterSet* result;
    try
    {
        if (memory != null)
        {
            result = ScanParameterSetConstructor(memory, source);
            constructed = true;
        }
        else
        {
            result = null;
            constructed = true;
        }
    }
    finally
    {
        if (!constructed)
        {
            ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&DeletePointer), memory);
        }
    }
    return result;
}

internal static void ScanParameterSetAssertValid(ScanParameterSet* parameterSet)
{
}

/// <summary>
/// Same 64-byte allocation as CloneScanParameterSet, but with the default constructor, returned as
/// a CObject for runtime-class creation.
/// </summary>
internal static CObject* CreateScanParameterSetObject()
{
    ScanParameterSet* memory = (ScanParameterSet*)@new(64u);
    bool constructed = false;
    ScanParameterSet* result;
    try
    {
        if (memory != null)
        {
            result = ScanParameterSetConstructor(memory);
            constructed = true;
        }
        else
        {
            result = null;
            constructed = true;
        }
    }
    finally
    {
        if (!constructed)
        {
            ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&DeletePointer), memory);
        }
    }
    return (CObject*)result;
}

internal static CRuntimeClass* ScanParameterSetBaseClass()
{
    return ObjectRuntimeClass();
}

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void BrowseTreeOptionOn(SABrowseTree* tree);

/// <summary>
/// Only the array destructor runs; it releases the array's pointer storage but not the parameter
/// sets the pointers refer to.
/// </summary>
internal static void DestroyParameterSetArray(ParameterSetArray* array)
{
    ObArrayDestructor((CObArray*)array);
}

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int UpdateData(CWnd* wnd, int saveAndValidate);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int WndEnableWindow(CWnd* wnd, int enable);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void DialogOnOK(CDialog* dialog);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int BrowseTreeGetSelection(SABrowseTree* tree, ATL.CStringT* name, uint* address, ATL.CStringT* description);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void TranslateDialog(GARSALIALanguageSupport* languageSupport, CDialog* dialog, int dialogId);

/// <summary>
/// Looks for another entry with the same name, skipping position index so an entry can keep its own
/// name. The array count is the int at offset 12 and the element pointer at offset 8; each entry is
/// 4 bytes, and its name is the CString at offset 4. For names A, B, C and index 1, the name B
/// gives false and A gives true; an empty array or an index outside the range skips nothing.
/// </summary>
[return: MarshalAs(UnmanagedType.U1)]
internal static bool NameUsedByOther(ScanParamWrapper* wrapper, ATL.CStringT* name, int index)
{
    int current = 0;
    if (0 < *(int*)((nint)wrapper + 12))
    {
        do
        {
            if (current != index)
            {
                // Both this check and the loop bound read the count at offset 12; an index outside
                // it raises MFC's invalid-argument exception.
                if (current < 0 || current >= *(int*)((nint)wrapper + 4 + 8))
                {
                    AfxThrowInvalidArgException();
                    return false;
                }
                ScanParameterSet** entry = (ScanParameterSet**)(current * 4 + *(int*)((nint)wrapper + 4 + 4));
                if (StringsEqual(GetStringChars((ATL.CSimpleStringT*)name), GetStringChars((ATL.CSimpleStringT*)((nint)(*entry) + 4))) != 0)
                {
                    return true;
                }
            }
            current++;
        } while (current < *(int*)((nint)wrapper + 12));
    }
    return false;
}

/// <summary>
/// An index outside 0 to count-1 returns false without throwing. An index in range passes that
/// entry's name to UseParameterSet, so choosing by position ends up as a choice by name.
/// </summary>
[return: MarshalAs(UnmanagedType.U1)]
internal static bool UseParameterSetAt(ScanParamWrapper* wrapper, int idx)
{
    if (idx >= 0 && idx < *(int*)((nint)wrapper + 12))
    {
        if (idx < *(int*)((nint)wrapper + 4 + 8))
        {
            ScanParameterSet** entry = (ScanParameterSet**)(idx * 4 + *(int*)((nint)wrapper + 4 + 4));
            return UseParameterSet(wrapper, (ATL.CStringT*)((nint)(*entry) + 4));
        }
        AfxThrowInvalidArgException();
    }
    return false;
}

/// <summary>
/// Scans from index 0 and stops at the first name that StringsEqual reports as equal, writing its
/// position. *index is written only on success, so on false it keeps the caller's value; with two
/// entries named A, the first position is returned.
/// </summary>
[return: MarshalAs(UnmanagedType.U1)]
internal static bool FindParameterSet(ScanParamWrapper* wrapper, ATL.CStringT* name, int* index)
{
    int current = 0;
    if (0 < *(int*)((nint)wrapper + 12))
    {
        do
        {
            if (current < 0 || current >= *(int*)((nint)wrapper + 4 + 8))
            {
                AfxThrowInvalidArgException();
                return false;
            }
            ScanParameterSet** entry = (ScanParameterSet**)(current * 4 + *(int*)((nint)wrapper + 4 + 4));
            if (StringsEqual(GetStringChars((ATL.CSimpleStringT*)name), GetStringChars((ATL.CSimpleStringT*)((nint)(*entry) + 4))) != 0)
            {
                *index = current;
                return true;
            }
            current++;
        } while (current < *(int*)((nint)wrapper + 12));
    }
    return false;
}

internal static CRuntimeClass* ScanParamWrapperBaseClass()
{
    return ObjectRuntimeClass();
}

internal static CRuntimeClass* ConnectionBaseClass()
{
    return DialogRuntimeClass();
}

/// <summary>
/// The browse tree at offset 160 spans up to 960, where the next control starts. Checkboxes 1020
/// and 1025 go into the ints at 1192 and 1196, which the option handlers below read; the other
/// controls sit 116 bytes apart.
/// </summary>
internal static void ConnectionDoDataExchange(DSAConnection* dialog, CDataExchange* pDX)
{
    DDX_Control(pDX, 1001, (CWnd*)((nint)dialog + 160));
    DDX_Control(pDX, 1007, (CWnd*)((nint)dialog + 960));
    DDX_Control(pDX, 1008, (CWnd*)((nint)dialog + 1076));
    DDX_Check(pDX, 1020, (int*)((nint)dialog + 1192));
    DDX_Check(pDX, 1025, (int*)((nint)dialog + 1196));
    DDX_Control(pDX, 1004, (CWnd*)((nint)dialog + 1200));
    DDX_Control(pDX, 1006, (CWnd*)((nint)dialog + 1316));
}

internal static AFX_MSGMAP* ConnectionGetMessageMap(DSAConnection* dialog)
{
    return ConnectionGetThisMessageMap();
}

/// <summary>
/// UpdateData with 1 copies the controls into the fields first; without it the int at 1192 would
/// still hold the previous check state. Any nonzero value turns the tree option on.
/// </summary>
internal static void ConnectionOnBrowseOptionChanged(DSAConnection* dialog)
{
    UpdateData((CWnd*)dialog, 1);
    if (*(int*)((nint)dialog + 1192) != 0)
    {
        BrowseTreeOptionOn((SABrowseTree*)((nint)dialog + 160));
    }
    else
    {
        BrowseTreeOptionOff((SABrowseTree*)((nint)dialog + 160));
    }
}

/// <summary>
/// After the same refresh, the check value at 1196 is passed unchanged as the enable argument to
/// the four advanced controls, so all four turn on or off together.
/// </summary>
internal static void ConnectionOnAdvancedOptionChanged(DSAConnection* dialog)
{
    UpdateData((CWnd*)dialog, 1);
    int enable = *(int*)((nint)dialog + 1196);
    WndEnableWindow((CWnd*)((nint)dialog + 960), enable);
    WndEnableWindow((CWnd*)((nint)dialog + 1076), enable);
    WndEnableWindow((CWnd*)((nint)dialog + 1200), enable);
    WndEnableWindow((CWnd*)((nint)dialog + 1316), enable);
}

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void BrowseTreeOptionOff(SABrowseTree* tree);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void BrowseTreeSetMask(SABrowseTree* tree, ushort first, ushort second);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void BrowseTreeClearMask(SABrowseTree* tree, ushort first, ushort second);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void BrowseTreeUpdate(SABrowseTree* tree);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void BrowseTreeClear(SABrowseTree* tree);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void BrowseTreeSetRoot(SABrowseTree* tree, ATL.CStringT* name, ATL.CStringT* description);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern HICON__* LoadIconW(HINSTANCE__* instance, ushort* iconName);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern HINSTANCE__* AfxFindResourceHandle(ushort* name, ushort* type);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void DDX_Check(CDataExchange* pDX, int controlId, int* value);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void ButtonDestructor(CButton* button);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void EditDestructor(CEdit* edit);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void BrowseTreeDestructor(SABrowseTree* tree);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern SABrowseTree* BrowseTreeConstructor(SABrowseTree* tree);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern CDialog* DialogConstructor(CDialog* dialog);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void CollectionNamePickerDestructor(CollectionNamePicker* picker);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void DockingButtonDestructor(CDockingBtnCtrl* button);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void ParseCommandLine(CWinApp* app, CCommandLineInfo* commandLineInfo);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void SetRegistryKey(CWinApp* app, ushort* registryKey);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int AfxMessageBox(uint promptId, uint type, uint helpId);

[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
[SuppressUnmanagedCodeSecurity]
internal static extern int AfxSocketInit(WSAData* data);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int WinAppInitInstance(CWinApp* app);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int InitCommonControlsEx(tagINITCOMMONCONTROLSEX* controls);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void WinAppDestructor(CWinApp* app);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern CWinApp* WinAppConstructor(CWinApp* app, ushort* appName);

internal static void RegisterAppDestructor()
{
    // DestroyApp is registered to run at module exit.
    _atexit_m((delegate*<void>)(&DestroyApp));
}

/// <summary>
/// The instrument pointer is the 4-byte field at offset 192 of the application object; no null
/// check is made.
/// </summary>
internal static SAInstBase* GetInstrument(CTorsaraApp* app)
{
    return (SAInstBase*)*(int*)((nint)app + 192);
}

/// <summary>
/// Only the CWinApp destructor runs; no application-specific cleanup happens here.
/// </summary>
internal static void TorsaraAppDestructor(CTorsaraApp* app)
{
    WinAppDestructor((CWinApp*)app);
}

/// <summary>
/// Restart-manager settings: a 5000 ms recovery ping, no recovery parameter and no restart flags.
/// </summary>
internal static uint GetApplicationRecoveryPingInterval(CWinApp* app)
{
    return 5000u;
}

internal static void* GetApplicationRecoveryParameter(CWinApp* app)
{
    return null;
}

internal static uint GetApplicationRestartFlags(CWinApp* app)
{
    return 0u;
}

/// <summary>
/// All six restart-manager queries mask the same flag int at offset 172 and return the masked bit
/// itself, not 0 or 1. With flags 0x21 this returns 32 and SupportsRestartManager returns 1, so
/// callers must test for nonzero rather than compare with 1.
/// </summary>
internal static int SupportsApplicationRecovery(CWinApp* app)
{
    return *(int*)((nint)app + 172) & 32;
}

internal static int RestoreAutosavedFilesAtRestart(CWinApp* app)
{
    return *(int*)((nint)app + 172) & 16;
}

internal static int ReopenPreviousFilesAtRestart(CWinApp* app)
{
    return *(int*)((nint)app + 172) & 8;
}

internal static int SupportsAutosaveAtInterval(CWinApp* app)
{
    return *(int*)((nint)app + 172) & 4;
}

internal static int SupportsAutosaveAtRestart(CWinApp* app)
{
    return *(int*)((nint)app + 172) & 2;
}

internal static int SupportsRestartManager(CWinApp* app)
{
    return *(int*)((nint)app + 172) & 1;
}

/// <summary>
/// Only the CDialog destructor runs for the about box.
/// </summary>
internal static void AboutDialogDestructor(CAboutDlg* dialog)
{
    DialogDestructor((CDialog*)dialog);
}

internal static void AboutDialogDoDataExchange(CAboutDlg* dialog, CDataExchange* pDX)
{
}

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int DockDialog(DockWrapper* dock, CDialog* dialog, uint dialogId, int visible);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void GetWndText(CWnd* wnd, ATL.CStringT* text);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int StringToInteger(ATL.CStringT* text, int defaultValue);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void DialogOnCancel(CDialog* dialog);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int DrawIcon(HDC__* hDC, int x, int y, HICON__* hIcon);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int GetClientRect(HWND__* hWnd, tagRECT* rect);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int GetSystemMetrics(int index);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void PaintDCDestructor(CPaintDC* dc);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern CPaintDC* PaintDCConstructor(CPaintDC* dc, CWnd* wnd);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int IsIconic(HWND__* hWnd);

/// <summary>
/// The CString at 152 is exchanged as the text of control 1020. Control 1025 is exchanged twice, as
/// a check value into the int at 548 and as the control object at 788, in the order written. Most
/// control objects sit 116 bytes apart; the one at 156 takes 148 bytes.
/// </summary>
internal static void MainDialogDoDataExchange(CTorsaraDlg* dialog, CDataExchange* pDX)
{
    DDX_Text(pDX, 1020, (ATL.CStringT*)((nint)dialog + 152));
    DDX_Control(pDX, 1021, (CWnd*)((nint)dialog + 156));
    DDX_Control(pDX, 1011, (CWnd*)((nint)dialog + 304));
    DDX_Control(pDX, 1023, (CWnd*)((nint)dialog + 420));
    DDX_Check(pDX, 1025, (int*)((nint)dialog + 548));
    DDX_Check(pDX, 1026, (int*)((nint)dialog + 552));
    DDX_Control(pDX, 1014, (CWnd*)((nint)dialog + 556));
    DDX_Control(pDX, 1022, (CWnd*)((nint)dialog + 672));
    DDX_Control(pDX, 1025, (CWnd*)((nint)dialog + 788));
    DDX_Control(pDX, 1028, (CWnd*)((nint)dialog + 904));
}

internal static AFX_MSGMAP* MainDialogGetMessageMap(CTorsaraDlg* dialog)
{
    return MainDialogGetThisMessageMap();
}

/// <summary>
/// Returns the icon handle stored in the 4-byte field at offset 148 of the dialog.
/// </summary>
internal static HICON__* GetDialogIcon(CTorsaraDlg* dialog)
{
    return (HICON__*)*(int*)((nint)dialog + 148);
}

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int WndQuery(CWnd* wnd);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern ATL.CStringT* InstBaseGetName(SAInstBase* instrument, ATL.CStringT* result);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int InstBaseGetState(SAInstBase* instrument);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int AppendMenuW(HMENU__* hMenu, uint flags, uint itemId, ushort* text);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern CMenu* MenuFromHandle(HMENU__* hMenu);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern HMENU__* GetSystemMenu(HWND__* hWnd, int revert);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int DockAttach(DockWrapper* dock, SAInstBase* instrument);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void DockAddButton(DockWrapper* dock, CDockingBtnCtrl* button);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern DockWrapper* InstBaseGetDock(SAInstBase* instrument);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void DDX_Text(CDataExchange* pDX, int controlId, ATL.CStringT* value);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern CollectionNamePicker* CollectionNamePickerConstructor(CollectionNamePicker* picker, SAInstBase* instrument);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int WndSetValue(CWnd* wnd, uint itemId, int value);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern CDockingBtnCtrl* DockingButtonConstructor(CDockingBtnCtrl* button);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int LoadStringResource(ATL.CStringT* str, uint resourceId);

[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
[SuppressUnmanagedCodeSecurity]
internal static extern void* _getFiberPtrId();

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void _amsg_exit(int errorCode);

[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
[SuppressUnmanagedCodeSecurity]
internal static extern void __security_init_cookie();

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void _cexit();

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* exceptionPointers);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void terminate();

/// <summary>
/// uint.MaxValue is the "not inside" marker. Outside DllMain it is always safe, and inside the
/// vcclrit path too. Inside DllMain, only reasons other than DLL_PROCESS_DETACH (0) and
/// DLL_PROCESS_ATTACH (1) count as safe: reason 2 gives true, reason 1 gives false.
/// </summary>
[return: MarshalAs(UnmanagedType.U1)]
internal static bool IsSafeForManagedCode()
{
    bool inDllMain = __native_dllmain_reason != uint.MaxValue;
    if (!inDllMain)
    {
        return true;
    }
    bool inVcclrit = __native_vcclrit_reason != uint.MaxValue;
    if (inVcclrit)
    {
        return true;
    }
    return __native_dllmain_reason != 1u && __native_dllmain_reason != 0u;
}

/// <summary>
/// Keeps both the first failure and the one raised while cleaning up after it, so neither is lost.
/// </summary>
internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
{
    throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
}

internal static void ThrowModuleLoadException(string errorMessage)
{
    throw new ModuleLoadException(errorMessage);
}

internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
{
    throw new ModuleLoadException(errorMessage, innerException);
}

internal static void RegisterModuleUninitializer(EventHandler handler)
{
    ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
}

/// <summary>
/// Reads the native GUID fields in their standard layout: a 4-byte value at 0, two 2-byte values at
/// 4 and 6, then eight single bytes from 8 to 15, each in the process's byte order.
/// </summary>
[SecuritySafeCritical]
internal static Guid ToGuid(_GUID* guid)
{
    return new Guid((uint)*(int*)guid, *(ushort*)((nint)guid + 4), *(ushort*)((nint)guid + 6), *(byte*)((nint)guid + 8), *(byte*)((nint)guid + 9), *(byte*)((nint)guid + 10), *(byte*)((nint)guid + 11), *(byte*)((nint)guid + 12), *(byte*)((nint)guid + 13), *(byte*)((nint)guid + 14), *(byte*)((nint)guid + 15));
}

/// <summary>
/// Returns 0 and changes no module state; only a boxed constant is kept alive.
/// </summary>
[SecuritySafeCritical]
internal static int EmptyDomainCallback(void* cookie)
{
    GC.KeepAlive((object)int.MaxValue);
    return 0;
}

/// <summary>
/// True when the per-process part exists and has not run, or when the native part exists, has not
/// run and native start-up is still __uninitialized. If native start-up has already begun, only the
/// per-process test can make this true.
/// </summary>
[SecuritySafeCritical]
[return: MarshalAs(UnmanagedType.U1)]
internal static bool NeedsInitialization()
{
    return (DefaultDomainHasPerProcess() && !DefaultDomainInitializedPerProcess) || (DefaultDomainHasNative() && !DefaultDomainInitializedNative && __native_startup_state == __enative_startup_state.__uninitialized);
}

[return: MarshalAs(UnmanagedType.U1)]
internal static bool NeedsUninitialization()
{
    // Reports the DefaultDomainEntered flag as is.
    return DefaultDomainEntered;
}

/// <summary>
/// The message is set before the step so that, if that step throws and the failure reaches
/// InitializeLanguageSupport's catch, the exception carries this more specific text.
/// </summary>
[SecurityCritical]
internal static void InitializeDefaultDomain(LanguageSupport* support)
{
    StringRootAssign((StringRoot*)support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
    DefaultDomainInitialize();
}

/// <summary>
/// Same message-first pattern. DomainUnload is added to the module uninitializer, so domain unload
/// goes through its once-only guard.
/// </summary>
[SecurityCritical]
[DebuggerStepThrough]
internal static void RegisterUnloadHandler(LanguageSupport* support)
{
    StringRootAssign((StringRoot*)support, "The C++ module failed to load during registration for the unload events.\n");
    RegisterModuleUninitializer(new EventHandler(DomainUnload));
}

[SecurityCritical]
internal static void UninitializeAppDomain()
{
    _app_exit_callback();
}

[SecurityCritical]
internal static int UninitializeDefaultDomainCallback(void* cookie)
{
    // Exit callbacks run before any flag is cleared. The per-process and native flags are always
    // reset, so NeedsInitialization reports true again for those parts.
    _exit_callback();
    DefaultDomainInitializedPerProcess = false;
    // _cexit runs and the native start-up state resets only when
    // DefaultDomainInitializedNativeFromCCTOR was set. After that, start-up can run again.
    if (DefaultDomainInitializedNativeFromCCTOR)
    {
        _cexit();
        __native_startup_state = __enative_startup_state.__uninitialized;
        DefaultDomainInitializedNativeFromCCTOR = false;
    }
    DefaultDomainInitializedNative = false;
    return 0;
}

[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
[PrePrepareMethod]
[SecurityCritical]
internal static void DomainUnload(object source, EventArgs arguments)
{
    // Both conditions must hold: the domain finished initializing, and this is the first call,
    // since Exchange returns the old value and leaves 1. On a second unload notification, Exchange
    // returns 1 and nothing runs again.
    if (Initialized != 0 && Interlocked.Exchange(ref Uninitialized, 1) == 0)
    {
        // AllDomainsCount counts initialized domains. Only the domain that brings it to zero runs
        // the process-wide step.
        bool lastDomain = Interlocked.Decrement(ref AllDomainsCount) == 0;
        UninitializeAppDomain();
        if (lastDomain)
        {
            DefaultDomainUninitialize();
        }
    }
}

/// <summary>
/// Undoes the domain count added by InitializeLanguageSupport, without DomainUnload's guards. An
/// exception raised during this cleanup is wrapped with the original failure; the second catch
/// takes non-Exception throws and passes null as the nested one.
/// </summary>
[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
[DebuggerStepThrough]
[SecurityCritical]
internal static void CleanupAfterFailure(LanguageSupport* support, Exception innerException)
{
    try
    {
        bool lastDomain = Interlocked.Decrement(ref AllDomainsCount) == 0;
        UninitializeAppDomain();
        if (lastDomain)
        {
            DefaultDomainUninitialize();
        }
    }
    catch (Exception nested)
    {
        ThrowNestedModuleLoadException(innerException, nested);
    }
    catch
    {
        ThrowNestedModuleLoadException(innerException, null);
    }
}

/// <summary>
/// The language-support object is just a StringRoot here; constructing it allocates the handle that
/// holds the current failure message.
/// </summary>
[SecurityCritical]
internal static LanguageSupport* LanguageSupportConstructor(LanguageSupport* support)
{
    StringRootConstructor((StringRoot*)support);
    return support;
}

[SecurityCritical]
internal static void LanguageSupportDestructor(LanguageSupport* support)
{
    StringRootDestructor((StringRoot*)support);
}

/// <summary>
/// The increment and the counted flag sit in an empty try with the work in finally, a constrained
/// region, so they happen together or not at all. Cleanup only undoes the count when it was really
/// added. The thrown ModuleLoadException carries the latest message set on support, for example the
/// unload-registration text if that step failed.
/// </summary>
[DebuggerStepThrough]
[SecurityCritical]
[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
internal static void InitializeLanguageSupport(LanguageSupport* support)
{
    bool counted = false;
    RuntimeHelpers.PrepareConstrainedRegions();
    try
    {
        StringRootAssign((StringRoot*)support, "The C++ module failed to load.\n");
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
        }
        finally
        {
            Interlocked.Increment(ref AllDomainsCount);
            counted = true;
        }
        InitializeLanguageSupportCore(support);
    }
    catch (Exception failure)
    {
        if (counted)
        {
            CleanupAfterFailure(support, failure);
        }
        ThrowModuleLoadException(StringRootGet((StringRoot*)support), failure);
    }
    catch
    {
        if (counted)
        {
            CleanupAfterFailure(support, null);
        }
        ThrowModuleLoadException(StringRootGet((StringRoot*)support), (Exception)null);
    }
}

/// <summary>
/// Same handle layout as SdkRootConstructor: a GCHandle with no target, its value stored as a
/// 4-byte int in the first field.
/// </summary>
[SecuritySafeCritical]
[DebuggerStepThrough]
internal static StringRoot* StringRootConstructor(StringRoot* root)
{
    IntPtr handle = (IntPtr)GCHandle.Alloc((object)null);
    *(int*)root = (int)handle.ToPointer();
    return root;
}

/// <summary>
/// Frees the handle and zeroes the field; like SdkRootDestructor it must run exactly once per root.
/// </summary>
[SecurityCritical]
[DebuggerStepThrough]
internal static void StringRootDestructor(StringRoot* root)
{
    IntPtr intPtr = new IntPtr(*(int*)root);
    GCHandle gCHandle = (GCHandle)intPtr;
    gCHandle.Free();
    *(int*)root = 0;
}

/// <summary>
/// Changes only the target, so each module-load step can replace the failure message without a new
/// handle.
/// </summary>
[SecurityCritical]
[DebuggerStepThrough]
internal static StringRoot* StringRootAssign(StringRoot* root, string text)
{
    IntPtr intPtr = new IntPtr(*(int*)root);
    GCHandle gCHandle = (GCHandle)intPtr;
    gCHandle.Target = (object)text;
    return root;
}

/// <summary>
/// Returns the current message, or null if none has been assigned yet.
/// </summary>
[SecuritySafeCritical]
internal static string StringRootGet(StringRoot* root)
{
    IntPtr intPtr = new IntPtr(*(int*)root);
    GCHandle gCHandle = (GCHandle)intPtr;
    return (string)gCHandle.Target;
}

/// <summary>
/// Returns the boxed GCHandle for a stored non-null value, otherwise null; SetLockObject clears the
/// field before a new lock is stored.
/// </summary>
[SecurityCritical]
[DebuggerStepThrough]
internal static ValueType GetLockHandle()
{
    if (lockHandle != null)
    {
        IntPtr handle = new IntPtr(lockHandle);
        return (ValueType)GCHandle.FromIntPtr(handle);
    }
    return null;
}

[SecurityCritical]
[DebuggerStepThrough]
internal static void SetLockObject(object value)
{
    // The old handle value is dropped before _lock_Set stores the new object.
    lockHandle = null;
    _lock_Set(value);
}

[DebuggerStepThrough]
[return: MarshalAs(UnmanagedType.U1)]
[SecuritySafeCritical]
internal static bool IsLockInitialized()
{
    return _lock_Get() != null;
}

/// <summary>
/// The first reference creates the lock object and resets the count to 0 before the increment, so
/// it becomes 1. For example, three InitializeLock calls leave the count at 3, and three
/// ReleaseLock calls bring it to 0, which destroys the lock.
/// </summary>
[DebuggerStepThrough]
[SecurityCritical]
internal static void AddLockReference()
{
    if (!IsLockInitialized())
    {
        SetLockObject(new object());
        lockCount = 0;
    }
    lockCount++;
}

[SecurityCritical]
[DebuggerStepThrough]
internal static void RemoveLockReference()
{
    // _lock_Destruct runs when the last reference is removed.
    if (--lockCount == 0)
    {
        _lock_Destruct();
    }
}

/// <summary>
/// Monitor.Enter on a null object throws ArgumentNullException, so callers that can't be sure the
/// lock exists use TryEnterLock.
/// </summary>
[SecurityCritical]
[DebuggerStepThrough]
internal static void EnterLock()
{
    Monitor.Enter(_lock_Get());
}

[DebuggerStepThrough]
[SecurityCritical]
internal static void ExitLock()
{
    Monitor.Exit(_lock_Get());
}

/// <summary>
/// When no lock exists this returns false at once without waiting; _atexit_helper then returns -1
/// without registering anything.
/// </summary>
[SecurityCritical]
[DebuggerStepThrough]
[return: MarshalAs(UnmanagedType.U1)]
internal static bool TryEnterLock()
{
    bool result = false;
    if (IsLockInitialized())
    {
        EnterLock();
        result = true;
    }
    return result;
}

/// <summary>
/// Exits only if the lock still exists, and reports whether it did.
/// </summary>
[return: MarshalAs(UnmanagedType.U1)]
[SecurityCritical]
[DebuggerStepThrough]
internal static bool TryExitLock()
{
    bool result = false;
    if (IsLockInitialized())
    {
        ExitLock();
        result = true;
    }
    return result;
}

/// <summary>
/// Adds a reference and reports whether a lock now exists; after AddLockReference this is true
/// unless the lock object could not be stored.
/// </summary>
[SecurityCritical]
[DebuggerStepThrough]
[return: MarshalAs(UnmanagedType.U1)]
internal static bool InitializeLock()
{
    AddLockReference();
    return IsLockInitialized();
}

[SecurityCritical]
[DebuggerStepThrough]
internal static void ReleaseLock()
{
    RemoveLockReference();
}

/// <summary>
/// Appends func to an exit list whose begin and end are held encoded, holding the module lock while
/// it does. Returns 0 once func is stored, and -1 when func is null, no lock exists, or memory
/// can't be obtained even after the smaller retry. Capacity is counted in 4-byte slots through
/// __pexit_list_size.
/// </summary>
[SecurityCritical]
internal static int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, delegate*<void>** __ponexitend_e, delegate*<void>** __ponexitbegin_e)
{
    delegate*<void> registered = null;
    if (func == null)
    {
        return -1;
    }
    if (TryEnterLock())
    {
        try
        {
            try
            {
                delegate*<void>* begin = (delegate*<void>*)DecodePointer(*__ponexitbegin_e);
                delegate*<void>* end = (delegate*<void>*)DecodePointer(*__ponexitend_e);
                // The byte distance from begin to end; shifted right by 2 it gives the number of
                // 4-byte slots used.
                int usedBytes = (int)((byte*)end - (byte*)begin);
                // Grows only when the list is full. With 32 slots and 31 used, 31 < 31 is false
                // and the new entry takes the last slot; with 32 used, 31 < 32 grows the list
                // first.
                if (*__pexit_list_size - 1 < (uint)usedBytes >> 2)
                {
                    try
                    {
                        // The byte size grows by itself, but by at most 2048 bytes, so the slot
                        // count grows by at most 512. For example, 32 slots (128 bytes) grow to
                        // 256 bytes and 64 slots; 600 slots (2400 bytes) grow to 4448 bytes and
                        // 1112 slots.
                        uint currentBytes = *__pexit_list_size * 4;
                        uint extraBytes = currentBytes < 2048u ? currentBytes : 2048u;
                        IntPtr grown = Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr((int)(currentBytes + extraBytes)));
                        // The reallocation may move the block, so end is rebuilt from the new base
                        // plus the old byte count before begin is replaced.
                        end = (delegate*<void>*)((byte*)grown.ToPointer() + usedBytes);
                        begin = (delegate*<void>*)grown.ToPointer();
                        uint size = *__pexit_list_size;
                        *__pexit_list_size = size + (512u < size ? 512u : size);
                    }
                    catch (OutOfMemoryException)
                    {
                        // If the doubling reallocation runs out of memory, retry once with a much
                        // smaller step of four slots (16 bytes). A second out-of-memory falls to the
                        // outer catch and returns -1.
                        IntPtr grown = Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr((int)(*__pexit_list_size * 4 + 16)));
                        end = (delegate*<void>*)((byte*)grown.ToPointer() + usedBytes);
                        begin = (delegate*<void>*)grown.ToPointer();
                        *__pexit_list_size += 4u;
                    }
                }
                *end = func;
                // registered is set only after the store and the end advance, so the 0 returned
                // below means the entry really is in the list.
                end++;
                registered = func;
                *__ponexitbegin_e = (delegate*<void>*)EncodePointer(begin);
                *__ponexitend_e = (delegate*<void>*)EncodePointer(end);
            }
            catch (OutOfMemoryException)
            {
            }
        }
        finally
        {
            // Runs on every path through the try, including a swallowed out-of-memory, so the lock
            // taken by TryEnterLock is always released.
            TryExitLock();
        }
        if (registered != null)
        {
            return 0;
        }
    }
    return -1;
}

/// <summary>
/// Allocates 128 bytes, 32 slots of 4 bytes, and stores begin and end as the same encoded pointer,
/// an empty list of capacity 32. Returns 1 only when the lock is in place; otherwise 0, with no
/// list allocated.
/// </summary>
[DebuggerStepThrough]
[SecurityCritical]
internal static int _initatexit_m()
{
    bool flag = true;
    int result = 0;
    if (InitializeLock() == flag)
    {
        IntPtr intPtr = Marshal.AllocHGlobal(128);
        __onexitbegin_m = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
        __onexitend_m = __onexitbegin_m;
        __exit_list_size = 32u;
        result = 1;
    }
    return result;
}

/// <summary>
/// Same empty 32-slot list for the app-domain exit list, but this returns 1 whether or not the lock
/// was set up.
/// </summary>
[SecurityCritical]
[DebuggerStepThrough]
internal static int _initatexit_app_domain()
{
    bool flag = true;
    if (InitializeLock() == flag)
    {
        IntPtr intPtr = Marshal.AllocHGlobal(128);
        __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
        __onexitend_app_domain = __onexitbegin_app_domain;
        __exit_list_size_app_domain = 32u;
    }
    return 1;
}

/// <summary>
/// ThisModule only gives a type whose module handle is this module's; method tokens are resolved
/// against it.
/// </summary>
[DebuggerStepThrough]
internal static ModuleHandle GetThisModuleHandle()
{
    return typeof(ThisModule).Module.ModuleHandle;
}

/// <summary>
/// The pointer's value is taken as a metadata method token, not an address. It is resolved within
/// this module and its real entry point is returned; a value that isn't a method token of this
/// module makes ResolveMethodHandle throw.
/// </summary>
[DebuggerStepThrough]
[SecurityCritical]
internal static delegate*<void*> ResolveMethod(delegate*<void*> methodToken)
{
    RuntimeMethodHandle handle = GetThisModuleHandle().ResolveMethodHandle((int)(void*)methodToken);
    IntPtr functionPointer = handle.GetFunctionPointer();
    return (delegate*<void*>)functionPointer.ToPointer();
}
}
