// Stand-in for the ATL string classes and buffers that 005_part uses (CStringT: the string, CSimpleStringT: its simple-string base, CTempBufferA and CTempBufferW: the char and wide temporary buffers): plain declarations.

namespace ATL
{
    public struct CStringT { }

    public struct CSimpleStringT { }

    public struct CTempBufferA { }

    public struct CTempBufferW { }

    public struct IAtlStringMgr { }
}
