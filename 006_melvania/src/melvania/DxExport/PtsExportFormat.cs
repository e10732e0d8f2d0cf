/*
 * Lists the point-cloud export formats, together with a PTX writer contract that has size, coil,
 * close, abort and BTX-fill calls.
 */
using norlania.lib.math.geom;
using melvania.GB;
using melvania.GB.Ray;
using melvania.lib.Util;
using melvania.lib.SDK.Params;
using DVec = norlania.lib.types.Vector<double>;


namespace melvania.DxExport
{
	/// <summary>
	/// Members take the values 0 to 17 in declaration order; UNKNOWN is pinned at 100, so inserting
	/// a format does not move it, though it does move every later member.
	/// </summary>
	public enum PtsExportFormat
	{
		PLD,
		PTB,
		XYZ,
		XYZRGB,
		VX,
		GPD,
		PTC,
		MNS,
		PTS,
		PTX,
		BTX,
		BTXV2,
		DXF,
		DXFLINE,
		SC,
		XYZT,
		SPT,
		PIF,
		UNKNOWN = 100
	};

	public interface IMFSavePTX
	{
		void SetSize(int ncoil, int npt, double[,] matr);
		void AddCoil(int[,] pts, int mode, int _before, int _length);
		void Close();
		void Abort();
		void FillFromBTX(string fn, int mode, bool qsep);
	}
}
