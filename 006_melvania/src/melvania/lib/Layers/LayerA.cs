/*
 * LayerA wraps a Mem grid with a name and a source type, and takes its NX by NY size from that
 * grid. IsEditable holds only for the Editable type. LayerComposite owns a blank MemI of its size.
 * Each read of its BitMask builds a new mask by folding its Layers' masks, in order, cell by cell
 * onto an empty one.
 */
using System;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.lib.Layers
{
	/// <summary>
	/// A numeric layer: one value per cell in Array. It has no mask of its own.
	/// </summary>
	public class LayerA : ILayer
	{
		protected string m_name;
		protected Mem m_mem;
		protected LayerSourceType m_type;
		event LayerEventHandler m_changed;

		public LayerA( string name, Mem mem ) : this( name, mem, LayerSourceType.Numeric )
		{
		}

		public LayerA( string name, Mem mem, LayerSourceType type )
		{
			m_name = name;
			m_mem = mem;
			m_type = type;
		}

		public int NX { get { return m_mem.NX; } }
		public int NY { get { return m_mem.NY; } }
		public LayerSourceType LayerType { get { return m_type; } }
		public string Name { get { return m_name; } }
		public bool IsEditable() { return m_type == LayerSourceType.Editable; }
		public void Subscribe( LayerEventHandler eh ) { m_changed += eh; }
		public void UnSubscribe( LayerEventHandler eh ) { m_changed -= eh; }
		public Mem Array { get { return m_mem; } }
		public virtual BitMask BitMask { get { return null; } }

	}

	/// <summary>
	/// A mask made from other layers' masks, left to right: Layers[0] Operations[0] Layers[1]
	/// Operations[1] Layers[2] …; a missing operation counts as OR.
	/// </summary>
	public class LayerComposite : LayerA
	{
		private System.Collections.ArrayList m_layers = new System.Collections.ArrayList();
		private System.Collections.ArrayList m_ops = new System.Collections.ArrayList();

		public LayerComposite( string name, int nx, int ny ) : base( name, new MemI( nx, ny ), LayerSourceType.Composite )
		{
		}

		public System.Collections.ArrayList Layers { get { return m_layers; } }
		public System.Collections.ArrayList Operations { get { return m_ops; } }

		public override BitMask BitMask
		{
			get
			{
				// Every entry of Layers must give a non-null mask that can be read at each of this
				// layer's NX by NY cells. A plain LayerA gives null.
				BitMask res = new BitMask( NX, NY );
				for ( int i = 0; i < m_layers.Count; i++ )
				{
					BitMask b = ((ILayer)m_layers[i]).BitMask;
					// The first layer is ORed onto the empty mask, so it is copied, and layer i
					// then uses Operations[i-1]. With layers A, B and C and only AND in
					// Operations, the result is (A AND B) OR C.
					LayerOperation op = i == 0 ? LayerOperation.OR : ( m_ops.Count >= i ? (LayerOperation)m_ops[i - 1] : LayerOperation.OR );
					for ( int y = 0; y < NY; y++ )
						for ( int x = 0; x < NX; x++ )
						{
							bool a = res[x, y], v = b[x, y];
							// SUB clears the cells set in v, and any other operation acts as OR.
							res[x, y] = op == LayerOperation.AND ? a && v : op == LayerOperation.SUB ? a && !v : op == LayerOperation.XOR ? a != v : a || v;
						}
				}
				return res;
			}
		}
	}
}
