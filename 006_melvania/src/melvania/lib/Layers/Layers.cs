/*
 * Declares the layer model behind image and mask views. ILayer is a named NX-by-NY grid carrying
 * its data array and bit mask. IAmpImage, IMaskImage and IMaskViewContent look layers up by name
 * and convert between pixel indices and coordinates. Change notification runs through
 * LayerEventHandler, which ILayer.Subscribe and UnSubscribe register.
 */
using System.Drawing;
using norlania.lib.math.geom;

namespace melvania.lib.Layers
{
	public delegate void BitMaskHandler(BitMask bmsk);

	public interface IAmpImage
	{
		ILayer GetILayer(string name);
		Bitmap GetImage(MEDTParams pars, string layer);
		double GetValue(int x, int y, string layer);
		/// <summary>
		/// GetX and GetIX convert in opposite directions between an int pixel index and a double
		/// coordinate. Because the reverse direction yields an int, a double does not generally
		/// survive the round trip.
		/// </summary>
		double GetX(int x);
		double GetY(int y);
		int GetIX(double x);
		int GetIY(double y);
		string[] Layers { get; }
		double[] MinMax(string layer);
		string OnMoveInfo(object obj, Point bmpPt, string vnam);
	}

	public interface ILayer
	{
		int NX { get; }
		int NY { get; }
		LayerSourceType LayerType { get; }
		string Name { get; }
		bool IsEditable();
		void Subscribe(LayerEventHandler eh);
		void UnSubscribe(LayerEventHandler eh);
		/// <summary>
		/// Fully qualified because only norlania.lib.math.geom is imported here.
		/// </summary>
		norlania.lib.math.Mem Array { get; }
		BitMask BitMask { get; }
	}

	public interface IMaskImage
	{
		ILayer GetILayer(string name);
		Bitmap GetImage(string name);
		BitMask GetMask(string name);
		string DefaultLayer { get; }
		string[] Layers { get; }
		MaskPictureColors GetColors();
		void SetMask(Bitmap bmp, string name);
		bool IsRO(string name);
		void AddLayer(ILayer il);
	}

	public interface IMaskViewContent
	{
		IRGB BackGround { get; }
		BitMask ActiveMask { get; }
		string ActiveMaskName { get; set; }
		double uvScale { get; set; }
		Color ActiveMaskColor { get; set; }
		string ActiveBackGround { get; set; }
		string SecondBackGround { get; set; }
		string[] Masks { get; }
		string[] BackGrounds { get; }
		string OnMoveInfo(object obj, Point bmpPt, string vnam);
		/// <summary>
		/// Fully qualified because melvania.lib.Gen is not imported in this file.
		/// </summary>
		void SetColor(string name, melvania.lib.Gen.IVal2Color ivc);
		melvania.lib.Gen.IVal2Color GetColor(string name);
		void SetVisible(string name, bool vis);
		bool GetVisible(string name);
		ILayer GetILayer(string name);
		void SetMask(BitMask msk, string name);
		double GetValue(int x, int y, string layer);
		void AddILayer(ILayer il, melvania.lib.Gen.IVal2Color ivc);
		double[] MinMax(string name);
		bool UseNegative { get; set; }
		double GetX(int x);
		double GetY(int y);
		int GetIX(double x);
		int GetIY(double y);
		/// <summary>
		/// Returns bool, unlike IProjPoint.ToProj, which returns void, so the two cannot be
		/// satisfied by one method.
		/// </summary>
		bool ToProj(ref VD3 pt, out VD3 res);
		bool FromProj(ref VD3 prj, out VD3 pt);
		bool GetPoint(int ix, int iy, double d, out VD3 pt);
		bool GetPointSph(int ix, int iy, double d, out VD3 pt);
		bool From3DTo2dF(ref VD3 pt3d, out VD2 pt2d);
		bool FromSphTo2dF(ref VD3 pt3d, out VD2 pt2d);
	}

	public interface IRGB
	{
		int NX { get; }
		int NY { get; }
		Bitmap GetImage();
		Bitmap GetImage(Rectangle rec_dst, double zoom);
		Color GetColor(int nx, int ny);
	}

	public delegate void LayerEventHandler(ILayer il);

	public enum LayerOperation
	{
		AND = 0,
		OR = 1,
		SUB = 2,
		XOR = 3,
	}

	public enum LayerSourceType
	{
		Mask = 0,
		Editable = 1,
		Composite = 2,
		Threshold = 3,
		Numeric = 4,
		Image = 5,
		Vector = 6,
	}

	public enum LayerTypeB
	{
		BN = 0,
		BA = 1,
	}

	public enum LayerTypeE
	{
		E = 0,
		A = 1,
	}

	public enum LayerTypeR
	{
		/// <summary>
		/// LayerTypeR and LayerTypeX each have one member at 0, so the default value always equals
		/// that member.
		/// </summary>
		M = 0,
	}

	public enum LayerTypeX
	{
		X = 0,
	}
}
