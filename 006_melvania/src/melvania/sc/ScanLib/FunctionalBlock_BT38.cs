/*
 * Two frequency drivers that turn a frequency-state object into hardware settings and a list of
 * conversion parameters. FBFreqBASiLabs drives the ADC reference dividers, activates the
 * communication module's LVDS link, and programs a Signal and a Heterodyne synthesizer, each with
 * two oscillators. It then caches the resulting frequencies and, when a low frequency is active,
 * updates the modulation filter. Init must run first, because it resolves the synthesizers, the
 * main frequency and the ADC that SetFrequencies uses. FBFreqBT38 handles only two low-frequency
 * generators, A and B, and configures nothing but the ADC dividers.
 */
using System;
using System.Collections;
using melvania.sc.ScanStreaming;
using melvania.sc.HWCore;
using melvania.lib.HWEnv;
using melvania.lib.Gen;

namespace melvania.sc.ScanLib {

	public class FBFreqBASiLabs : FBFreqBase {
		/// <summary>
		/// Last state given to SetFrequencies. It is stored before any validation, so
		/// RestoreFrequency replays whatever was passed last, even if that call threw.
		/// </summary>
		protected IFState m_savedFreqState;
		/// <summary>
		/// Resolved by role in Init. SetFrequencies throws if it is still null.
		/// </summary>
		public IFSynth Heterodyne;
		public IFSynth Signal;
		/// <summary>
		/// Cached from the last call that completed, and returned by Freq, LFreq and DF.
		/// </summary>
		protected double hfreq;
		protected double lfreq;
		protected double df;
		/// <summary>
		/// Synthesizer readback results: index 0 is the Signal synthesizer and index 1 is the
		/// Heterodyne.
		/// </summary>
		int[] m_frst = new int[2];

        public int[] FrDiagStatus
        {
            get { return m_frst; }
        }

		public override double Freq
		{ get { return hfreq; } }
		public override double LFreq
		{ get { return lfreq; } }
		public override double DF
		{ get { return df; } }
		
		public override FreqDriverType GetFreqDriverType() { return FreqDriverType.BASi4133; }
		/// <summary>
		/// Replays the saved state through SetFrequencies, which stores the same state again.
		/// </summary>
		public override void RestoreFrequency()
		{
			if (m_savedFreqState != null){
				Env.WriteLine("Restoring Frequency State");
				SetFrequencies(m_savedFreqState);
				return;
			}
			else
				Env.WriteLine("******Can not Restore Frequency State -- no saved state");
		}
		public override IConvParameters[] SetFrequencies(IFState fss)
		{
			// Saved first, so an extended state handed off to SetFrequencies_Ex is also remembered
			// here.
			m_savedFreqState = fss;
			string S;
			IADC_BR _adc = adc;

			// The extended state type is checked before the plain one and is handled entirely by
			// SetFrequencies_Ex.
			if (fss is FreqStateLHH_Ex)
				return SetFrequencies_Ex(fss as FreqStateLHH_Ex);

			if (! (fss is FreqStateLHH) )
				throw new ApplicationException("Wrong Frequency State object in FBFreqBASiLabs");

			FreqStateLHH fs = (fss as FreqStateLHH);
			S = fs.ToString();
			HWEnv.WriteLine("Setting Frequencies" + S);
			// Reference divider A is needed whenever either high frequency is active. Otherwise
			// reference A is turned off.
			if (fs.HFActive || fs.HF1Active) {
				adc.SetRefDivider(fs.RefDividerA);
			}else                            {
				adc.DisableRefA();
			}
			// The low divider is set only when all three conditions hold. For example, LFActive
			// with RefDividerB == 0 still disables the low frequency.
			if (fs.LFActive && fs.RefDividerB != 0 && fs.LFGenerationEnabled)
				_adc.SetLowDivider(fs.RefDividerB);
			else
				_adc.DisableLowFreq();

			// The communication module's LVDS link is activated before the synthesizers are
			// programmed.
			IMCBspModule com = manager.GetCommunicationModule().m_digital;
			melvania.sc.HWCore.LVDSModule com_lvds = com.LVDS;
			com_lvds.Activate();

			HWEnv.WriteLine(fs.ToString());
			IConvParameters convHA = null;
			// Only one of HF and HF1 may be active. Having both set throws before any synthesizer
			// is touched.
			if (fs.HFActive && fs.HF1Active)
				throw new ApplicationException(
					"Both High Frequencies are active -- not supported yet");
			if(Signal == null) throw new ApplicationException("Signal synth not found");
			if(Heterodyne == null) throw new ApplicationException("Heterodyne synth not found");

			FsSi4133 SIGNAL = Signal as FsSi4133;
			FsSi4133 HETERO = Heterodyne as FsSi4133;
			// On the Signal synthesizer, oscillator 0 serves HF with multiplier FSyntS and output
			// divider FSyntK0, and oscillator 1 serves HF1 with output divider 1. Each is enabled
			// only when HFGenerationEnabled is also set.
			if (fs.HFActive || fs.HF1Active){
				FOscState fo = new FOscState();
				fo.m_Enabled = fs.HFActive && fs.HFGenerationEnabled;
				if (fo.m_Enabled){
					fo.m_Divider = fs.FSyntR;
					fo.m_Multiplier = fs.FSyntS;
					fo.m_OutputDivider = fs.FSyntK0;
				}
				FOscState fo1 = new FOscState();
				fo1.m_Enabled = fs.HF1Active && fs.HFGenerationEnabled;
				if (fo1.m_Enabled){
					fo1.m_Divider = fs.FSyntR;
					fo1.m_Multiplier = fs.FSyntS;
					fo1.m_OutputDivider = 1;
				}

				FSynthStateSi4133 fst = new FSynthStateSi4133(fo, fo1);
				SIGNAL.SetFSynthState(fst);

				// Readback index: 0 if oscillator 0 is enabled, 1 if oscillator 1 is, otherwise
				// -1. For example, HFActive with generation disabled gives -1 here but 0 for the
				// Heterodyne below.
				m_frst[0] = SIGNAL.DiagnosticReadBack(
					fst.m_Osc[0].m_Enabled ? 0 : (fst.m_Osc[1].m_Enabled ? 1 : -1));

				// The Heterodyne synthesizer uses multiplier FSyntH, and its oscillators follow
				// only HFActive and HF1Active, regardless of HFGenerationEnabled.
				fo = new FOscState();
				fo.m_Enabled = fs.HFActive;
				if (fo.m_Enabled)
				{
					fo.m_Divider = fs.FSyntR;
					fo.m_Multiplier = fs.FSyntH;
					fo.m_OutputDivider = fs.FSyntK0;
				}
				fo1 = new FOscState();
				fo1.m_Enabled = fs.HF1Active;
				if (fo1.m_Enabled)
				{
					fo1.m_Divider = fs.FSyntR;
					fo1.m_Multiplier = fs.FSyntH;
					fo1.m_OutputDivider = 1;
				}

				fst = new FSynthStateSi4133(fo, fo1);
				HETERO.SetFSynthState(fst);

				m_frst[1] =  HETERO.DiagnosticReadBack(
					fst.m_Osc[0].m_Enabled ? 0 : (fst.m_Osc[1].m_Enabled ? 1 : -1));

				// The high-frequency conversion comes from whichever of HF or HF1 is active.
				if (fs.HFActive)
					convHA = fs.HConv;
				else
				if (fs.HF1Active)
					convHA = fs.HConv1;
			}
			else
			{
				// disable High frequencies -- IQ generation
				FOscState fo = new FOscState();
				fo.m_Enabled = false;
				FOscState fo1 = new FOscState();
				fo1.m_Enabled = false;
				FSynthStateSi4133 fst = new FSynthStateSi4133(fo, fo1);
				SIGNAL.SetFSynthState(fst);
				// Both synthesizers receive the same all-disabled state, so both readbacks use
				// index -1.
				this.m_frst[0] = SIGNAL.DiagnosticReadBack
					(	fst.m_Osc[0].m_Enabled ? 0 :
						(fst.m_Osc[1].m_Enabled ? 1 : -1)  );
				HETERO.SetFSynthState(fst);
				this.m_frst[1] = HETERO.DiagnosticReadBack
					(	fst.m_Osc[0].m_Enabled ? 0 :
					(fst.m_Osc[1].m_Enabled ? 1 : -1)  );
			}
			// The low-frequency conversion comes first, then the high-frequency one. For example,
			// LF with HF gives {LConv, HConv}, and HF1 alone gives {HConv1}. If nothing is active,
			// the call throws.
			IConvParameters[] Ret;
			if (fs.LFActive)
			{
				if (convHA != null)
					Ret = new IConvParameters[] {fs.LConv, convHA};
				else
					Ret = new IConvParameters[] {fs.LConv};
			}
			else
			if(convHA != null)
				Ret = new IConvParameters[] {convHA};
			else
				throw new ApplicationException(
					" No frequencies active in SetFrequencies");

			// The cached frequencies change only after a return array has been built, so a throw
			// above leaves the previous values in place.
			hfreq = fs.GetHFreq();
			lfreq = fs.GetLFreq();
			df = fs.DF;

			// The filter is set to the low frequency only when a modulation block exists and LF is
			// active.
			FBModulation m = manager.GetModulation();
			if(m != null)
				if(fs.LFActive)
					m.SetFilter(fs.GetLFreq());

			return Ret;
		}

		/// <summary>
		/// Handles the extended state in the same way, with two differences. The low frequency is
		/// programmed as a bit sequence from BitTbl. The result is gathered from up to four
		/// conversion slots and is never an exception for having none.
		/// </summary>
		private IConvParameters[] SetFrequencies_Ex(FreqStateLHH_Ex fs)
		{
			string S;

			S = fs.ToString();
			HWEnv.WriteLine("Setting Frequencies" + S);
			if (fs.HFActive || fs.HF1Active)  adc.SetRefDivider(fs.RefDividerA);
			else                              adc.DisableRefA();

			if (fs.LFActive && fs.RefDividerB != 0 && fs.LFGenerationEnabled)
				adc.SetLowBitSeq(fs.RefDividerB, fs.BitTbl);
			else
				adc.DisableLowFreq();

			IMCBspModule com = manager.GetCommunicationModule().m_digital;
			melvania.sc.HWCore.LVDSModule com_lvds = com.LVDS;
			com_lvds.Activate();

			HWEnv.WriteLine(fs.ToString());
			if (fs.HFActive && fs.HF1Active)
				throw new ApplicationException(
					"Both High Frequencies are active -- not supported yet");
			if(Signal == null) throw new ApplicationException("Signal synth not found");
			if(Heterodyne == null) throw new ApplicationException("Heterodyne synth not found");

			FsSi4133 SIGNAL = Signal as FsSi4133;
			FsSi4133 HETERO = Heterodyne as FsSi4133;
			if (fs.HFActive || fs.HF1Active){
				FOscState fo = new FOscState();
				fo.m_Enabled = fs.HFActive && fs.HFGenerationEnabled;
				if (fo.m_Enabled){
					fo.m_Divider = fs.FSyntR;
					fo.m_Multiplier = fs.FSyntS;
					fo.m_OutputDivider = fs.FSyntK0;
				}
				FOscState fo1 = new FOscState();
				fo1.m_Enabled = fs.HF1Active && fs.HFGenerationEnabled;
				if (fo1.m_Enabled){
					fo1.m_Divider = fs.FSyntR;
					fo1.m_Multiplier = fs.FSyntS;
					fo1.m_OutputDivider = 1;
				}

				FSynthStateSi4133 fst = new FSynthStateSi4133(fo, fo1);
				SIGNAL.SetFSynthState(fst);

				m_frst[0] = SIGNAL.DiagnosticReadBack(
					fst.m_Osc[0].m_Enabled ? 0 : (fst.m_Osc[1].m_Enabled ? 1 : -1));

				fo = new FOscState();
				fo.m_Enabled = fs.HFActive;
				if (fo.m_Enabled)
				{
					fo.m_Divider = fs.FSyntR;
					fo.m_Multiplier = fs.FSyntH;
					fo.m_OutputDivider = fs.FSyntK0;
				}
				fo1 = new FOscState();
				fo1.m_Enabled = fs.HF1Active;
				if (fo1.m_Enabled)
				{
					fo1.m_Divider = fs.FSyntR;
					fo1.m_Multiplier = fs.FSyntH;
					fo1.m_OutputDivider = 1;
				}

				fst = new FSynthStateSi4133(fo, fo1);
				HETERO.SetFSynthState(fst);

				m_frst[1] =  HETERO.DiagnosticReadBack(
					fst.m_Osc[0].m_Enabled ? 0 : (fst.m_Osc[1].m_Enabled ? 1 : -1));
			}
			else
			{
				// disable High frequencies -- IQ generation
				FOscState fo = new FOscState();
				fo.m_Enabled = false;
				FOscState fo1 = new FOscState();
				fo1.m_Enabled = false;
				FSynthStateSi4133 fst = new FSynthStateSi4133(fo, fo1);
				SIGNAL.SetFSynthState(fst);
				this.m_frst[0] = SIGNAL.DiagnosticReadBack
					(	fst.m_Osc[0].m_Enabled ? 0 :
					(fst.m_Osc[1].m_Enabled ? 1 : -1)  );
				HETERO.SetFSynthState(fst);
				this.m_frst[1] = HETERO.DiagnosticReadBack
					(	fst.m_Osc[0].m_Enabled ? 0 :
					(fst.m_Osc[1].m_Enabled ? 1 : -1)  );
			}

			ArrayList Ret = new ArrayList();
			int i;
			// Slots 0–3 are taken in index order and empty ones skipped. For example, non-null
			// slots 0 and 2 give a two-element array, and all-null slots give an empty array.
			for(i = 0; i < 4; i++) {
				if(fs.GetConv(i) != null)
					Ret.Add(fs.GetConv(i));
			}
			IConvParameters[] Res = (IConvParameters[])Ret.ToArray(typeof(IConvParameters));

			hfreq = fs.GetHFreq();
			lfreq = fs.GetLFreq();
			df = fs.DF;

			FBModulation m = manager.GetModulation();
			if(m != null && fs.LFActive)
				m.SetFilter(fs.GetLFreq());
			return Res;
		}
		public override string GetInfo()
		{
			return String.Format("HF: {0:f3}, LF: {1:f3}, DF: {2:f3}",
				hfreq, lfreq, df);
		}

		/// <summary>
		/// Order matters: the main frequency and synthesizers are looked up before this block
		/// registers itself as the Freq role, and the ADC is bound last.
		/// </summary>
		public override void Init()
		{
			MainFreq = manager.GetMainFrequency();

			Heterodyne = FSynthByRole(FBRole.Heterodyne);
			Signal = FSynthByRole(FBRole.Signal);
			manager.Fblocks.AddFunctionalBlock(FBRole.Freq, this);
			InitBA();
		}
		/// <summary>
		/// Builds a state seeded with the main frequency and lets the configuration fill it for
		/// entry ip.
		/// </summary>
		public override IFStateLH FillFreqState(melvania.lib.RelPRV.IPrvConfiguration cfg, int ip)
		{
			FreqStateLH fs = new FreqStateLH(MainFrequency());
			cfg.FillFreqState(fs, ip);
			return fs;
		}

		/// <summary>
		/// The ADC must implement IADC_BRA. If it does not, a severe error is reported instead of
		/// thrown, and adc stays null.
		/// </summary>
		protected void InitBA()
		{
			IADC _adc = manager.GetADC();

			adc = _adc as IADC_BRA;
			if( adc == null)
				ModuleManager.ErrHandler.NotifyError(
					"Cannot Initialize Freq -- no ADC",
					ErrorLevel.Severe, ErrorLocation.ParameterFile);
		}
	}

}

namespace melvania.sc.ScanLib
{

	/// <summary>
	/// Driver for two low-frequency generators, A and B, with no synthesizers. It accepts only
	/// FreqStateLL.
	/// </summary>
	public class FBFreqBT38 : FBFreqBase
	{
		public double lfreqA = 0.0;
		public double lfreqB = 0.0;
		public override void Init()
		{
			MainFreq = manager.GetMainFrequency();

			manager.Fblocks.AddFunctionalBlock(FBRole.Freq, this);
			adc = manager.GetADC() as IADC_BRA;
			if(adc == null)
				ModuleManager.ErrHandler.NotifyError(
					"Cannot Initialize Freq -- no ADC",
					ErrorLevel.Severe, ErrorLocation.ParameterFile);
		}

		/// <summary>
		/// Freq and DF both report generator A's frequency.
		/// </summary>
		public override Double Freq
		{
			get{ return lfreqA; }
		}

		public override Double LFreq
		{
			get{ return lfreqB; }
		}

		public override double DF
		{
			get{ return lfreqA; }
		}
		public override IFStateLH FillFreqState(melvania.lib.RelPRV.IPrvConfiguration cfg, int ip)
		{
			throw new ApplicationException("FillFreqState not supported for BT38");
		}
		public override FreqDriverType GetFreqDriverType(){
			return FreqDriverType.BT38;
		}
		public override IConvParameters[] SetFrequencies(IFState fs0)
		{
			if (! (fs0 is FreqStateLL) )
				throw new ApplicationException("Wrong Frequency State object in FBFreqBT38");
			FreqStateLL fs = (FreqStateLL)fs0;

			// Each divider is set only when its generator is active and its divider is nonzero.
			// Otherwise that ADC path is disabled.
			if (fs.GeneratorA_Active && fs.RefDividerA != 0)
				adc.SetRefDivider(fs.RefDividerA);
			else
				adc.DisableRefA();

			if (fs.GeneratorB_Active && fs.RefDividerB != 0)
				adc.SetLowDivider(fs.RefDividerB);
			else
				adc.DisableLowFreq();
			HWEnv.WriteLine(fs.ToString());

			lfreqA = fs.GetLA_Freq();
			lfreqB = fs.GetLB_Freq();

			IConvParameters[] Ret;
			// Both low frequencies active gives {LAConv, LBConv}, and A alone gives {LAConv}.
			// Every other case, including neither active, returns {LBConv}.
			if (fs.LFA_Active && fs.LFB_Active)
			   Ret = new IConvParameters[] {fs.LAConv, fs.LBConv};
			else
			if (fs.LFA_Active)
				Ret = new IConvParameters[] {fs.LAConv};
			else
				Ret = new IConvParameters[] {fs.LBConv};
			return Ret;
		}
		public override string GetInfo()
		{
			return String.Format("LF0: {0:f3}, LF1: {1:f3}", lfreqA, lfreqB);
		}
		/// <summary>
		/// There is no saved state here, so the call only logs.
		/// </summary>
		public override void RestoreFrequency()
		{
			Env.WriteLine("******** RestoreFrequency -- not available in BT36");
		}
	}

}
