using System;
using melvania.sc.ScanLib;

namespace melvania.sc.MelraVex
{
	/// <summary>
	/// Geometry of a spherical scan: the mirror draws one vertical line per turn while the pan
	/// turns by HRes, so the pan speed and the pass time follow from the mirror speed, the
	/// horizontal resolution and the sector.
	/// </summary>
	public class SphericalScannerInfo : ScannerInfo, ISphericalInfoProvider
	{
		private double m_StartAngle = 0;
		private double m_Sector = 360;
		private double m_MirrorSpeed = 25;	// mirror turns per second
		private double m_VRes = 0.036;		// degrees between points of a line
		private double m_HRes = 0.036;		// degrees between lines
		private bool m_ChkZero = true;
		private Int64 m_DataLength;

		public SphericalScannerInfo(ModuleManager _modules) : base(_modules)
		{
		}

		public double StartAngle { get { return m_StartAngle; } set { m_StartAngle = value; } }
		public double Sector { get { return m_Sector; } set { m_Sector = value; } }
		public double MirrorSpeed { get { return m_MirrorSpeed; } set { m_MirrorSpeed = value; } }
		public double VRes { get { return m_VRes; } set { m_VRes = value; } }
		public double HRes { get { return m_HRes; } set { m_HRes = value; } }
		public bool ChkZero { get { return m_ChkZero; } set { m_ChkZero = value; } }
		public Int64 DataLength { get { return m_DataLength; } set { m_DataLength = value; } }

		// pan turns per second
		public double PanSpeed { get { return m_MirrorSpeed * m_HRes / 360.0; } }

		// seconds for the sector
		public double Time0 { get { return m_Sector / 360.0 / PanSpeed; } }
	}
}
