// Stand-in for the measurement host's native framework that 005_part's instrument plug-in is built on (instrument base, point clouds, browse tree, sockets, docking, progress, geometry): plain declarations of the native classes, reached only by pointer.

public struct SAInstBase { }

public struct SAIPCloud { }

public struct SAIPCloudBlockPt { }

public struct SABrowseTree { }

public struct QuickSock { }

public struct CmdLineSocket { }

public struct DockWrapper { }

public struct CDockingBtnCtrl { }

public struct CollectionNamePicker { }

public struct GARSALIAProgress { }

public struct GARSALIALanguageSupport { }

public struct Vector { }

public struct VectorArray { }

public struct Transform { }

public struct CriticalSectionWrapper { }

public struct CriticalSectionLock { }

public struct AskUserCallback { }
