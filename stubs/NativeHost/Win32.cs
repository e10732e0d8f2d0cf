// Stand-in for the Win32 handles and structs that 005_part's native calls pass by pointer: plain declarations.

public struct HWND__ { }

public struct HINSTANCE__ { }

public struct HICON__ { }

public struct HMENU__ { }

public struct HDC__ { }

public struct tagRECT { }

public struct tagOFNW { }

public struct tagLOGFONTW { }

public struct tagINITCOMMONCONTROLSEX { }

public struct _RTL_CRITICAL_SECTION { }

public struct WSAData { }

public struct _GUID { }

public struct _EXCEPTION_POINTERS { }
