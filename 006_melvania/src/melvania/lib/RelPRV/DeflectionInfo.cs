/*
 * Holds deflection data as a read-only object: the constructors set every field once and the
 * properties only return them. The encoder support range is set only by the seven-argument
 * constructor.
 */
namespace melvania.lib.RelPRV
{
	/// <summary>
	/// Deflection data read from the corrections of a parameter file.
	/// </summary>
	public class DeflectionInfo : IDeflectionInfo
	{
		private DEFLECTIONSYSTEM m_type;
		private bool m_panInverted;
		private double m_ax;
		private double m_ay;
		/// <summary>
		/// False unless the seven-argument constructor ran; otherwise SupportStart and SupportEnd
		/// both stay 0.
		/// </summary>
		private bool m_encHaveSupport;
		private int m_supportStart;
		private int m_supportEnd;
		/// <summary>
		/// The caller's array reference is kept, so later changes to that array show through
		/// MarkerAngles.
		/// </summary>
		private int[] m_markerAngles;

		/// <summary>
		/// Chains to the five-argument constructor to set the shared fields, then turns support on.
		/// </summary>
		public DeflectionInfo( DEFLECTIONSYSTEM type, bool panInverted, double ax, double ay, int supportStart, int supportEnd, int[] markerAngles )
			: this( type, panInverted, ax, ay, markerAngles )
		{
			m_encHaveSupport = true;
			m_supportStart = supportStart;
			m_supportEnd = supportEnd;
		}

		public DeflectionInfo( DEFLECTIONSYSTEM type, bool panInverted, double ax, double ay, int[] markerAngles )
		{
			m_type = type;
			m_panInverted = panInverted;
			m_ax = ax;
			m_ay = ay;
			m_markerAngles = markerAngles;
		}

		public DEFLECTIONSYSTEM Type { get { return m_type; } }
		public bool PanInverted { get { return m_panInverted; } }
		public double AX { get { return m_ax; } }
		public double AY { get { return m_ay; } }
		public int SupportEnd { get { return m_supportEnd; } }
		public int SupportStart { get { return m_supportStart; } }
		public bool EncHaveSupport { get { return m_encHaveSupport; } }
		public int[] MarkerAngles { get { return m_markerAngles; } }
	}
}
