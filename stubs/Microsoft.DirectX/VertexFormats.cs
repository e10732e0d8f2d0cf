// Stand-in for Direct3D's flexible vertex format flags: which parts a vertex holds.
namespace Microsoft.DirectX.Direct3D
{
    [System.Flags]
    public enum VertexFormats
    {
        None = 0,
        Position = 0x2,
        Normal = 0x10,
        Diffuse = 0x40
    }
}
