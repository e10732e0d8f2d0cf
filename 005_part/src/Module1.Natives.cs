using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security;

// The rest of Module1: native functions and data of the same program that Module1.cs reaches by
// short name, declared the way Module1.cs declares its others.
internal unsafe partial class Module1 : CppCliRuntime
{
// The scanner object the status callbacks write into.
internal static Scanner* pScanner;
// Imported stop flag, watched by the instrument's worker code.
internal static int* __imp_StopNow;

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern AFX_MSGMAP* ScanParamSetsGetThisMessageMap();

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern AFX_MSGMAP* ConnectionGetThisMessageMap();

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern AFX_MSGMAP* MainDialogGetThisMessageMap();

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void te(DScanParamSets* dialog);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern SATorsara* TorsaraConstructor(SATorsara* instrument);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern Scanner* ScannerConstructor(Scanner* scanner);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern ScanParameterSet* ScanParameterSetConstructor(ScanParameterSet* parameterSet);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern ScanParameterSet* ScanParameterSetConstructor(ScanParameterSet* parameterSet, ScanParameterSet* source);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
[return: MarshalAs(UnmanagedType.U1)]
internal static extern bool UseParameterSet(ScanParamWrapper* wrapper, ATL.CStringT* name);

[DllImport("Torsara.exe", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
internal static extern void DestroyApp();
}

// The C++/CLI runtime's marker of this module: it lives in this assembly, since Module1 resolves
// method tokens against the module of this type.
internal static class ThisModule
{
}
