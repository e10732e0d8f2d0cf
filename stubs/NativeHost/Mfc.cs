// Stand-in for the MFC classes that 005_part's program derives from and calls: plain declarations of the native classes, reached only by pointer.

public struct CObject { }

public struct CRuntimeClass { }

public struct CDumpContext { }

public struct CArchive { }

public struct CObArray { }

public struct CWnd { }

public struct CDialog { }

public struct CDataExchange { }

public struct CStatic { }

public struct CComboBox { }

public struct CButton { }

public struct CEdit { }

public struct CMenu { }

public struct CPaintDC { }

public struct CStdioFile { }

public struct CFileException { }

public struct CFileDialog { }

public struct CWinApp { }

public struct CCommandLineInfo { }

public struct AFX_MSGMAP { }

public struct AFX_MODULE_STATE { }
