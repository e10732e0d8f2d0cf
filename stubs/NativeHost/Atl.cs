// Stand-in for the ATL string classes and buffers under the short names 005_part gives them (at: the string, au: its simple-string base, bd and be: the char and wide temporary buffers): plain declarations.

namespace ATL
{
    public struct at { }

    public struct au { }

    public struct bd { }

    public struct be { }

    public struct IAtlStringMgr { }
}
