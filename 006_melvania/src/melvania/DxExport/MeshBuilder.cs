/*
 * IMeshBuilder returns a ConstructInfo delegate, which yields MemFPT, MemIF and MemI buffers
 * through out parameters; VecPair pairs two vectors with a weight.
 */
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.DxExport
{
	public interface IMeshBuilder
	{
		ConstructInfo MeshInfoHandler();
	}

	namespace Trans
	{
		internal struct VecPair
		{	internal VD3 fix;
			internal VD3 mov;
			internal double W;
		}
	}

	public delegate void ConstructInfo(out MemFPT fp, out MemIF F, out MemI VM);
}
