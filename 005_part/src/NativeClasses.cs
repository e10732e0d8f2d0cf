using System.Runtime.InteropServices;

// The program's own native classes, reached from Module1 only by pointer and raw offsets. The
// sizes are those that Module1 allocates.

internal struct CTorsaraApp { }

internal struct CTorsaraDlg { }

internal struct CAboutDlg { }

internal struct DDiscoveryScan { }

internal struct DScanParamSets { }

internal struct DSAConnection { }

[StructLayout(LayoutKind.Sequential, Size = 680)]
internal struct SATorsara { }

[StructLayout(LayoutKind.Sequential, Size = 40)]
internal struct Scanner { }

[StructLayout(LayoutKind.Sequential, Size = 64)]
internal struct ScanParameterSet { }

internal struct ScanParamWrapper { }

// The scan parameter sets' array.
internal struct ParameterSetArray { }

// The scanner's root holding a handle to its TestSDK.sdkInterface.
internal struct SdkRoot { }
