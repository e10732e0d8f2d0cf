/*
 * Exposes a communication module as a functional block by forwarding nearly every property and
 * call to the wrapped IMCBspModule. Numeric version fields are passed through as they are. Their
 * string forms go through EnvPrint, which renders -1 as "undefined". SaveVersions reads three
 * registers from the module's Emb table and writes them as comment lines into a RecFile. Presence
 * checks and scan preparation are no-ops here: presence is always true and preparation returns a
 * zero timestamp.
 */
using System;
using System.Windows.Forms;
using melvania.lib.Interfaces;

using melvania.lib;
using melvania.lib.HWEnv;

using melvania.sc.ScanStreaming;
using melvania.sc.HWCore;
using melvania.lib.Gen;

namespace melvania.sc.ScanLib
{
	public class FBCommunicationModule:ModuleFunctionalBlock, IFBCommunicationBlock, ICommunicationModule
	{
		public IMCBspModule m_digital;
		public bool verbose = true;

        public bool bFIFOCTR_Present
        {
            get { return m_digital.bFIFOCTR_Present; }
        }

        public bool bFIFOCTR_Supported
        {
            get { return m_digital.bFIFOCTR_Supported; }
            set { m_digital.bFIFOCTR_Supported = value; }
        }

        public uint RSize
        {
            get { return m_digital.RSize; }
            set { m_digital.RSize = value; }
        }

        /// <summary>
        /// The module is required: a null argument throws, so forwarding members can rely on
        /// m_digital once construction succeeds.
        /// </summary>
        public FBCommunicationModule(melvania.sc.HWCore.IMCBspModule cm, ModuleBase m)
			: base(m)
		{
			m_digital = cm;
			if(m_digital == null)
				throw new ApplicationException("Failed to get Communication module in FBDigital");
		}

		public uint	DebugRate {
			get{ return m_digital.DebugRate; }
			set{ m_digital.DebugRate = value; }
		}

		public bool IsoInProgress { get{ return m_digital.IsoInProgress; } }

		public void StartDataStream()
		{
			m_digital.StartDataStream();
		}
		
		public bool InitializeHardware()
		{
			return m_digital.InitializeHardware();
		}

		public IsoType IsoMode
		{
			get { return m_digital.IsoMode; }
			set { m_digital.IsoMode = value; }
		}

		public bool EmulationMode
		{ get{ return m_digital.EmulationMode; } }

		/// <summary>
		/// The Id is simply the block name returned by name().
		/// </summary>
		public override string Id
		{
			get
			{
				string id;

				id = name();
				return id;
			}
		}
		public override string name()
		{ return "FBMainGenerator";}


		/// <summary>
		/// This block needs no preparation time before a scan.
		/// </summary>
		public override TimeStamp PrepareForScan()
		{
			return TimeStamp.Zero;
		}
		public override bool CheckHardwarePresence()
		{
			return true;
		}
		/// <summary>
		/// Returns "undefined" when num equals the sentinel def, and otherwise the decimal text.
		/// For example, (5, -1) gives "5" and (-1, -1) gives "undefined".
		/// </summary>
		public string EnvPrint(int num, int def)
		{
			if (num == def)
				return "undefined";
			else
				return "" + num;
		}
		public string EnvPrint(int num)
		{
			return EnvPrint(num, -1);
		}

        public int	ScannerVersionN { get { return m_digital.ScannerVersionN; } }
		public int	FirmwireVersionN { get { return m_digital.FirmwireVersionN; } }
		public int	ControllerVersionN { get { return m_digital.ControllerVersionN; } }
		public int	ScannerIdN { get { return m_digital.ScannerIdN; } }
        public int	ScannerRevNumN { get { return m_digital.ScannerRevNumN; } }
        public IEMB Emb { get { return m_digital.Emb; } }
        public int CBUSWait { get { return m_digital.CBUSWait; } }
        public int CBUSTimeOut { get { return m_digital.CBUSTimeOut; } }
        /// <summary>
        /// These string forms treat -1 as the not-set value through the single-argument EnvPrint.
        /// </summary>
        public string	ScannerId	{ get { return EnvPrint(m_digital.ScannerIdN); } }
		public string	ScannerRevNum	{ get { return EnvPrint(m_digital.ScannerRevNumN); } }
        public string ScannerVersion { get { return EnvPrint(m_digital.ScannerVersionN); } }
		public string FirmwireVersion { get { return EnvPrint(m_digital.FirmwireVersionN); } }
		public string ControllerVersion { get { return EnvPrint(m_digital.ControllerVersionN); } }
		public string Name { get { return m_digital.Name; } }

		public void StopDataStream()
		{
			m_digital.StopDataStream();
		}

		public void InitSignals()
		{
			m_digital.InitSignals();
		}

		/// <summary>
		/// Writes three comment lines such as "XILVER=&lt;n&gt;", reading each register fresh from
		/// Emb at the moment of the call.
		/// </summary>
		public void	SaveVersions(RecFile _r){
			_r.AddComment(String.Format("XILVER={0}", XILVER));
			_r.AddComment(String.Format("DSPVER={0}", DSPVER));
			_r.AddComment(String.Format("PGMVER={0}", PGMVER));
		}

		/// <summary>
		/// Each of these reads one entry of the module's Emb table, indexed by the EMB constant.
		/// </summary>
		public uint	XILVER { get {return m_digital.Emb[EMB.XILVER];} }
		public uint	DSPVER { get {return m_digital.Emb[EMB.DSPVER];} }
		public uint PGMVER { get {return m_digital.Emb[EMB.PGMVER];} }
		public uint VERNUM { get { return m_digital.Emb[EMB.VERNUM];} }
		public bool	DownloadADCMicrocode(byte[] XilCode, LVDSModule LVDSIndex)
		{
			return m_digital.DownloadADCMicrocode(XilCode, LVDSIndex);
		}

		public bool CheckMicrocodeLoaded()
		{
			return m_digital.XilinxLoaded();
		}
	}
}
