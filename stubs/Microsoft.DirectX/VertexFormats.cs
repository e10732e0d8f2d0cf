// Stand-in for Managed DirectX's Direct3D vertex format flags: the values 006's mesh vertex layout names.
using System;

namespace Microsoft.DirectX.Direct3D
{
	[Flags]
	public enum VertexFormats
	{
		Position = 0x002,
		Diffuse = 0x040
	}
}
