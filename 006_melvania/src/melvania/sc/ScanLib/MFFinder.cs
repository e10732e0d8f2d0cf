/*
 * Plans one low and up to two high measurement frequencies from the synthesizer frequency FSynt,
 * using integer dividers and multipliers so that each frequency fits whole periods into the window
 * length WP. The expected order is SetWP, which also fixes R = WP/RCoeff, then SetLF, then SetHF
 * for each high-frequency id; GetLFreqList, GetWPList, GetClosestWP and HFreqSeq offer candidate
 * values beforehand. Settings live in fields and in HFreqs, a table of MF_RFSet keyed by id 0 or
 * 1. The GetFreqState methods copy these settings into different state objects, SetState loads
 * them back from a FreqStateLH, and DumpZENDENIX prints them as configuration text.
 */
using System;
using System.IO;
using System.Collections;

using norlania.lib.math;

namespace melvania.sc.ScanLib
{
	public class MFFinder
	{
		int RCoeff = 2;
		int RefDividerA = 8;
		/// <summary>
		/// Low-frequency divider. Zero means the exported states carry no low frequency; otherwise
		/// the low frequency is FSynt/RefDividerB. In bit-sequence mode it holds WP.
		/// </summary>
		int RefDividerB;
		double FSynt = 80;
		/// <summary>
		/// Window length; SetWP keeps it a multiple of RCoeff, and R holds WP/RCoeff.
		/// </summary>
		int WP;
		int R;
		/// <summary>
		/// When non-zero and CheckMultLF is off, HFreqSeq uses this in place of R to build its
		/// frequency grid.
		/// </summary>
		int FSyntDivider;
		int K0 = 1;

		public bool UseLF = true;
		public bool UseBitSequence;
		/// <summary>
		/// Number of low-frequency periods per window, set by SetLF and SetState.
		/// </summary>
		int WWL;
		int LAdcS;

		/// <summary>
		/// When set together with an active low frequency, HFreqSeq coarsens its grid to the GCD of
		/// its divider and RefDividerB.
		/// </summary>
		public bool CheckMultLF;

		Hashtable HFreqs = new Hashtable();

		public int NPointsL{ get { return WWL; } }
		public int WinLength{ get { return WP; } }

		public MFFinder(double fsynt)
		{
			FSynt = fsynt;
		}

		public MFFinder(double fsynt, int rdiva, int rcoeff)
		{
			FSynt = fsynt;
			RCoeff = rcoeff;
			RefDividerA = rdiva;
		}

		public void SetFSyntDivider(int _FSyntDivider)
		{
			FSyntDivider = _FSyntDivider;
		}

		/// <summary>
		/// K0 applies only to id 0: GetMainHF and GetDF divide by it, while the LHH exports and the
		/// dump multiply that entry's multipliers by it.
		/// </summary>
		public void SetK0(int K)
		{
			if (K != 1 && K != 2 && K != 4 && K != 8)
				throw new Exception("MFFinder - illegal K0=" + K);
			K0 = K;
		}

		/// <summary>
		/// In bit-sequence mode the candidates are whole multiples of FSynt/WP within the range.
		/// For example, FSynt=80 and WP=800 give a step of 0.1, so the range 0.25 to 0.5 yields
		/// 0.3, 0.4 and 0.5. The result depends on WP, so SetWP must come first.
		/// </summary>
		public double[] GetLFreqList(double minfreq, double maxfreq)
		{
			if (UseBitSequence)
			{
				double fs = FSynt/WP;
				int im1 = (int)Math.Ceiling(minfreq/fs);
				int im2 = (int)(maxfreq/fs);	
				double[] _fl_sel = new double[im2-im1+1];
				for (int n=im1; n<=im2; n++)
					_fl_sel[n-im1] = fs*n;
				return _fl_sel;
			}


			// Otherwise the candidates are FSynt/il for il from floor(FSynt/minfreq) down to 4,
			// skipping RefDividerA. For example, FSynt=80, minfreq=10 and RefDividerA=8 give 80/7,
			// 80/6, 80/5 and 80/4; maxfreq is not used here.
			int il1 = (int)(FSynt/minfreq);
			int ilc = il1-3;
			if (il1>=RefDividerA)
				ilc--;

			double[] fl_ref = new double[ilc];

			int index = 0;
			for (int il = il1; il>=4; il--)
				if (il!=RefDividerA)
					fl_ref[index++] = FSynt/il;
			return fl_ref;
		}

		/// <summary>
		/// Window lengths that fit both the low-frequency divider and RCoeff are the multiples of
		/// their LCM inside [wpmin, wpmax]. For example, FSynt=80, lf=10 and RCoeff=2 give 8, so
		/// the range 20-40 yields 24, 32 and 40. Returns null if there is no such multiple or the
		/// divider rounds to 0.
		/// </summary>
		public int[] GetWPList(double lf, int wpmin, int wpmax)
		{
			int rdiv = (int)(FSynt/lf + 0.5);
			if (rdiv==0)
				return null;
			rdiv = GCD.Lcm(rdiv, RCoeff);
			int im1 = (wpmin-1)/rdiv+1;
			int im2 = wpmax/rdiv;
			if (im1 > im2)
				return null;
			int[] ret = new int[im2-im1+1];
			for (int i=im1; i<=im2; i++)
				ret[i-im1] = i*rdiv;
			return ret;
		}

		/// <summary>
		/// Rounds wp0 to the nearest multiple, with halves rounded up: with a step of 8, 30 becomes
		/// 32. In bit-sequence mode only RCoeff constrains the result.
		/// </summary>
		public int GetClosestWP(int wp0, double lf)
		{
			if (UseBitSequence)
			{
				int dc = RCoeff;
                return (wp0+dc/2)/dc*dc;
			}
			int rdiv = (int)(FSynt/lf + 0.5);
			if (rdiv==0)
				return 0;
			rdiv = GCD.Lcm(rdiv, RCoeff);
			return (wp0+rdiv/2)/rdiv*rdiv;
		}

   		public bool SetWP(int wp)
		{
			if (wp%RCoeff != 0)
				return false;
			WP = wp;
			R = wp/RCoeff;
			return true;
		}

		/// <summary>
		/// A frequency of 0 switches the low frequency off by zeroing RefDividerB. Otherwise the
		/// frequency is snapped to a divider that must divide WP: FSynt=80 and freq=10.2 give
		/// rdiv=8 and a real 10, and WP=800 then gives WWL=100. In bit-sequence mode WWL is the
		/// rounded number of FSynt/WP steps instead.
		/// </summary>
		public bool SetLF(double freq, int adcs)
		{
			if (freq == 0)
			{
				RefDividerB = 0;
				UseLF = false;
				return true;
			}
			double frcorr = 0;
			int NPL = 0;

			if (UseBitSequence)
			{
				double fs = FSynt/WP;
				WWL = NPL = (int)(freq/fs+0.5);
				frcorr = NPL*fs;

				RefDividerB = WP;
			}
			else
			{
				int rdiv = (int)(FSynt/freq + 0.5);
				if (rdiv == 0)
					return false;

				if (WP%rdiv != 0)
					return false;
				frcorr = FSynt/rdiv;
				WWL = NPL = WP/rdiv;

				RefDividerB = rdiv;
			}
			UseLF = true;
			LAdcS = adcs;
			melvania.lib.Gen.LogWin.Default.Log.WriteLine("FrCorr={0:F4}, wwl={1}", frcorr, NPL);
			return true;
		}

		/// <summary>
		/// Returns the nearest grid frequency to f0 and the grid step FSynt/rm. For example, R=400
		/// and RefDividerA=8 give rm=3200 and a step of 0.025, so f0=100.01 becomes 100. With
		/// CheckMultLF on and RefDividerB=8, rm becomes GCD(3200, 8)=8, giving a step of 10.
		/// </summary>
		public double[] HFreqSeq(double f0)
		{
			int rm = R*RefDividerA;
			if (!CheckMultLF && FSyntDivider!=0)
				rm= FSyntDivider*RefDividerA;

			if (CheckMultLF && UseLF)
			{
				rm = GCD.Gcd(rm, RefDividerB);
			}
			double frstep = FSynt/rm;
			int rk = (int)(f0/frstep + 0.5);
			double fr0 = frstep*rk;
			return new double[] {fr0, frstep};
		}

		///////////////////////////////////////////////////////////////
		public bool SetHF(int id, double fr, int ww, int adcs, int adcb)
		{
			double frcorr = 0;
			int mult = 0;

			// This check makes rm*ww/WP, which equals RefDividerA*ww/RCoeff, an exact integer
			// below.
			if ((RefDividerA*ww)%RCoeff != 0)
				return false;

			// The multiplier always uses rm = R*RefDividerA, even when HFreqSeq snapped to a
			// coarser grid.
			int rm = R*RefDividerA;
			double[] d = HFreqSeq(fr);
			frcorr = d[0];

			mult = (int)(frcorr/FSynt*rm + 0.5);

			// The heterodyne multiplier is lower by ww periods per window. For example, rm=3200
			// and frequency 100 give mult=4000; ww=50 with WP=800 subtracts 200, giving 3800. An
			// existing entry for id is replaced.
			MF_RFSet ts = new MF_RFSet(FSynt/RefDividerA, R, mult, mult - rm*ww/WP, WP, ww, adcs, adcb);
			if (HFreqs.ContainsKey(id))
				HFreqs.Remove(id);
			ts.GetDF();
			HFreqs.Add(id, ts);

			melvania.lib.Gen.LogWin.Default.Log.WriteLine("FrCorr={0:F3}, multiplier={1}", frcorr, mult);
			return true;
		}

		public double GetMainHF(int id)
		{
			MF_RFSet ts = (MF_RFSet)HFreqs[id];
			if (ts == null)
				return 0;
			// FSynt*Ms/R/RefDividerA recovers the signal frequency: 80*4000/400/8 = 100.
			double f = FSynt*ts.Ms/ts.R/RefDividerA;
			if (id==0)
				f /= K0;
			return f;
		}

		public double GetDF(int id)
		{
			MF_RFSet ts = (MF_RFSet)HFreqs[id];
			if (ts == null)
				return 0;
			// The difference multiplier reduces this to FSynt*ww/WP, for example 80*50/800 = 5.
			double f = FSynt*(ts.Ms - ts.Mh)/ts.R/RefDividerA;
			if (id==0)
				f /= K0;
			return f;
		}

		public void ResetHF(int id)
		{
			if (HFreqs.ContainsKey(id))
				HFreqs.Remove(id);
		}

		public void GetFreqStateLH(melvania.lib.Interfaces.IFreqStateSetterH res)
		{
			// Uses only id 0. With no entry for id 0, no high-frequency settings are written; the
			// low-frequency settings are written either way.
			MF_RFSet ts = (MF_RFSet)HFreqs[0];
			if (ts != null)
			{
				res.SetHFConvParams(1, ts.WP, ts.WW, ts.ChS, ts.ChB);
				res.SetSynthParams(ts.Ms, ts.Mh, ts.R);
				res.SetSynthDivider(RefDividerA);
			}

			if (RefDividerB != 0)
			{
				res.SetLFConvParams(0, WP, WWL, LAdcS);
				res.SetLowFreqParams(RefDividerB, true);
			}
			else
			{
				res.SetLowFreqParams(0, false);
			}
		}

		/// <summary>
		/// Fills conversion slot 0 with the low frequency, slot 1 with the high frequency, slot 2
		/// with |WW-WWL| periods when useFM is set, and slot 3 with WW+WWL periods when useFP is
		/// set. Either shifted slot requires an active low frequency, otherwise the method throws.
		/// </summary>
		public void GetFreqStateLH_Ex(IFStateLH_Ex res, bool useFM, bool useFP)
		{
			MF_RFSet tsH = (MF_RFSet)HFreqs[0];
			if (RefDividerB != 0)
			{
				res.SetConvParams(0, WP, WWL, LAdcS, LAdcS);
				res.SetLowFreqParams(RefDividerB, true);
			}
			else if (useFP || useFM)
				throw new Exception("LH_Ex: low frequency required for shifted freqs");
			else res.SetLowFreqParams(0, false);
			if (tsH != null)
			{
				tsH.GetDF();
				res.SetConvParams(1, tsH.WP, tsH.WW, tsH.ChS, tsH.ChB);
				if (useFM)
					res.SetConvParams(2, tsH.WP, Math.Abs(tsH.WW-WWL), tsH.ChS, tsH.ChB);
				if (useFP)
					res.SetConvParams(3, tsH.WP, tsH.WW+WWL, tsH.ChS, tsH.ChB);
				res.SetSynthParams(tsH.Ms, tsH.Mh, tsH.R);
				res.SetSynthDivider(RefDividerA);
				res.GetDF();
			}
			else
			{
				res.SetSynthParams(0, 0, 0);
			}
		}


		/// <summary>
		/// Entry 0 goes to synthesizer 0 with its multipliers scaled by K0, and entry 1 goes to
		/// synthesizer 1 with a factor of 1. A missing entry zeroes its synthesizer.
		/// </summary>
		public void GetFreqStateLHH(IFStateLHH res)
		{
			MF_RFSet ts0 = (MF_RFSet)HFreqs[0];
			if (ts0 != null)
			{
				ts0.GetDF();
				res.SetHFConvParams(0, 1, ts0.WP, ts0.WW, ts0.ChS, ts0.ChB);
				res.SetSynthParams(0, ts0.Ms*K0, ts0.Mh*K0, ts0.R, K0);
				res.SetSynthDivider(RefDividerA);
				res.GetDF();
			}
			else
			{
				res.SetSynthParams(0, 0, 0, 0, 0);
			}

			MF_RFSet ts1 = (MF_RFSet)HFreqs[1];
			if (ts1 != null)
			{
				ts1.GetDF();
				res.SetHFConvParams(1, 2, ts1.WP, ts1.WW, ts1.ChS, ts1.ChB);
				res.SetSynthParams(1, ts1.Ms, ts1.Mh, ts1.R, 1);
				res.SetSynthDivider(RefDividerA);
				res.GetDF1();
			}
			else
			{
				res.SetSynthParams(1, 0, 0, 0, 0);
			}
			if (RefDividerB != 0)
			{
				res.SetLFConvParams(0, WP, WWL, LAdcS);
				res.SetLowFreqParams(RefDividerB, true);
			}
			else
			{
				res.SetLowFreqParams(0, false);
			}
		}

		public void GetFreqStateLHH_Ex(IFStateLHH_Ex res, bool useFM, bool useFP)
		{
			MF_RFSet tsH0 = (MF_RFSet)HFreqs[0];
			MF_RFSet tsH1 = (MF_RFSet)HFreqs[1];
			if (tsH0 != null && tsH1 != null)
				throw new Exception("Can't create LHH_Ex with two high freqs");
			// At most one high frequency is allowed; it fills slots 1-3, and the synthesizer that
			// is not in use is zeroed.
			MF_RFSet ts = (tsH1 == null) ? tsH0 : tsH1;
			if (RefDividerB != 0)
			{
				res.SetConvParams(0, WP, WWL, LAdcS, LAdcS);
				if (UseBitSequence)
					res.SetLowFreqBitSeq(WP, 1, "Sum", new int[]{WWL}, new double[]{1}, null);
				else
					res.SetLowFreqParams(RefDividerB, true);
			}
			else if (useFP || useFM)
				throw new Exception("LHH_Ex: low frequency required for shifted freqs");
			else res.SetLowFreqParams(0, false);

			if (ts != null)
			{
				ts.GetDF();
				res.SetConvParams(1, ts.WP, ts.WW, ts.ChS, ts.ChB);
				if (useFM)
					res.SetConvParams(2, ts.WP, Math.Abs(ts.WW-WWL), ts.ChS, ts.ChB);
				if (useFP)
					res.SetConvParams(3, ts.WP, ts.WW+WWL, ts.ChS, ts.ChB);

				if (tsH0 != null)
				{
					res.SetSynthParams(0, tsH0.Ms*K0, tsH0.Mh*K0, tsH0.R, K0);
					res.SetSynthDivider(RefDividerA);
					res.GetDF();
					res.SetSynthParams(1, 0, 0, 0, 0);
				}
				else
				{
					res.SetSynthParams(1, tsH1.Ms, tsH1.Mh, tsH1.R, 1);
					res.SetSynthDivider(RefDividerA);
					res.GetDF1();
					res.SetSynthParams(0, 0, 0, 0, 0);
				}
			}
			else
			{
				res.SetSynthParams(0, 0, 0, 0, 0);
				res.SetSynthParams(1, 0, 0, 0, 0);
			}
		}

		/// <summary>
		/// Rebuilds the plan from saved state, keeping only high-frequency id 0. WP comes from the
		/// low-frequency conversion when that is active, otherwise from the high-frequency window.
		/// RCoeff is then re-derived as WP/R.
		/// </summary>
		public void SetState(FreqStateLH dat)
		{
			MF_RFSet ts = new MF_RFSet(dat.MainFrequency/dat.RefDividerA,
				dat.FSyntR, dat.FSyntS, dat.FSyntH, 
				dat.HConv.WindowLength, dat.HConv.NPeriods, dat.HConv.ADC0, dat.HConv.ADC1);	
			HFreqs = new Hashtable();
			HFreqs.Add(0, ts);

			UseLF = dat.LFActive;
			if (UseLF)
			{
				WP =  dat.LConv.WindowLength;
				WWL = dat.LConv.NPeriods;
				LAdcS = dat.LConv.ADC0;
			}
			else
			{
				WP =	ts.WP;
			}
			R = ts.R;
			RefDividerA = dat.RefDividerA;
			RefDividerB = dat.RefDividerB;
			RCoeff = WP/R;
		}

		/// <summary>
		/// Writes configuration, correction and hardware fragments to wr, defaulting to the log.
		/// Each frequency key is "F" followed by the frequency, or "None" when the frequency is
		/// absent; sections for absent frequencies are left out.
		/// </summary>
		public void DumpZENDENIX(TextWriter wr, string cfname)
		{
			if (wr == null)
				wr = melvania.lib.Gen.LogWin.Default.Log;
			if (cfname == null)
				cfname = "_name_";
			string None = "\"None\"";
			string s0 = None;
			string s1 = None;
			string s2 = None;

			if (UseLF)
				s0 = string.Format("\"F{0:F2}\"", FSynt/RefDividerB);
			if (HFreqs.ContainsKey(0))
			{
				MF_RFSet tsm0 = (MF_RFSet)HFreqs[0];
				// The frequency here uses the finder's R, not the entry's own R.
				double fh0 = FSynt/RefDividerA*tsm0.Ms/R;
				s1 = string.Format("\"F{0:F0}\"", fh0);
			}
			if (HFreqs.ContainsKey(1))
			{
				MF_RFSet tsm1 = (MF_RFSet)HFreqs[1];
				double fh1 = FSynt/RefDividerA*tsm1.Ms/R;
				s2 = string.Format("\"F{0:F0}\"", fh1);
			}

			wr.WriteLine("*** in <Configurations> ***");
			wr.WriteLine("    <Configuration Name=\"{0}\">", cfname);
			wr.WriteLine("    <Configuration1xMF Gains=\"G0;G1;G2;G3;G4;G5;G6;G7;G8;G9\">");
			wr.Write("      <MFPass Name=\"Pass1\" ");
			wr.Write("FL={0} ", s0);
			wr.Write("FH0={0} ", s1);
			wr.Write("FH1={0} ", s2);
			wr.WriteLine("/>");
			wr.WriteLine("    </Configuration1xMF>");
			wr.WriteLine("    </Configuration>");

			///////////
			wr.WriteLine("*** in <Corrections> ***");
			wr.WriteLine("  <corr:ResolveAmbiguityGroup>");
			double flref = RefDividerB==0 ? 0 : FSynt/RefDividerB;

			wr.WriteLine("    <corr:ResolveAmbiguity ConfNameKey=\"{0}\" AmbType=\"***\" " +
				"WP=\"{1}\" FAmb=\"{2:F5}\" />",
				cfname, WP, flref);
			wr.WriteLine("  </corr:ResolveAmbiguityGroup>");

			wr.WriteLine("  <corr:FrequencyGroup>");
			if (s0!=None)
			{
				wr.WriteLine("    <corr:Frequency FreqKey={0} Value=\"{1:F5}\" />", s0, FSynt/RefDividerB);
			}
			if (s1!=None)
			{
				MF_RFSet tsm0 = (MF_RFSet)HFreqs[0];
				double fh0 = FSynt/RefDividerA*tsm0.Ms/R;
				wr.WriteLine("    <corr:Frequency FreqKey={0} Value=\"{1:F3}\" />", s1, fh0);
			}
			if (s2!=None)
			{
				MF_RFSet tsm0 = (MF_RFSet)HFreqs[1];
				double fh0 = FSynt/RefDividerA*tsm0.Ms/R;
				wr.WriteLine("    <corr:Frequency FreqKey={0} Value=\"{1:F3}\" />", s2, fh0);
			}
			wr.WriteLine("  </corr:FrequencyGroup>");
			///////////
			wr.WriteLine("*** in <hwc:HardwareSettings> ***");
			// The FSyntDivider attribute is written from R.
			wr.WriteLine("    <hwc:CommonParameters WindowLength=\"{0}\" FSyntDivider=\"{1}\"  RefDividerA=\"{2}\"/>",
				WP, R, RefDividerA);
			wr.WriteLine("    <hwc:LFdevice>");
			wr.WriteLine("      <hwc:LFdevice_Parameters FreqKey={0}",s0);
			wr.WriteLine("        RefDividerB=\"{0}\" />", RefDividerB);
			wr.WriteLine("    </hwc:LFdevice>");
			if (s1!=None)
			{
				wr.WriteLine("    <hwc:HFDevice  RoleS=\"Signal\" RoleH=\"Heterodyne\">");
				wr.WriteLine("      <hwc:HFDevice_Parameters FreqKey={0} FreqType=\"FH0\"", s1);
				MF_RFSet tsm0 = (MF_RFSet)HFreqs[0];
				wr.WriteLine("        Active=\"true\"");
				wr.WriteLine("        DivK=\"{0}\"", K0);
				wr.WriteLine("        MultiplierS=\"{0}\"", tsm0.Ms*K0);
				wr.WriteLine("        MultiplierH=\"{0}\" />", tsm0.Mh*K0);
				wr.WriteLine("    </hwc:HFDevice>");
			}
			if (s2!=None)
			{
				wr.WriteLine("    <hwc:HFDevice  RoleS=\"Signal1\" RoleH=\"Heterodyne1\">");
				wr.WriteLine("      <hwc:HFDevice_Parameters FreqKey={0} FreqType=\"FH1\"", s2);
				MF_RFSet tsm0 = (MF_RFSet)HFreqs[1];
				wr.WriteLine("        Active=\"true\"");
				wr.WriteLine("        MultiplierS=\"{0}\"", tsm0.Ms);
				wr.WriteLine("        MultiplierH=\"{0}\" />", tsm0.Mh);
				wr.WriteLine("    </hwc:HFDevice>");
			}
			if (s0!=None)
			{
				wr.WriteLine("    <hwc:ConvDevice ID=\"0\">");
				wr.WriteLine("      <hwc:ConvDevice_Parameters FreqKey={0} FreqTypeKey=\"FL\"", s0);
				wr.WriteLine("        Active=\"true\"");
				wr.WriteLine("        NPeriods=\"{0}\"", WWL);
				wr.WriteLine("        ADC0=\"{0}\"", LAdcS);
				wr.WriteLine("        ADC1=\"{0}\" />", LAdcS);
				wr.WriteLine("    </hwc:ConvDevice>");
			}
			if (s1!=None)
			{
				wr.WriteLine("    <hwc:ConvDevice ID=\"1\">");
				wr.WriteLine("      <hwc:ConvDevice_Parameters FreqKey={0} FreqTypeKey=\"FH0\"", s1);
				MF_RFSet tsm0 = (MF_RFSet)HFreqs[0];
				wr.WriteLine("        Active=\"true\"");
				wr.WriteLine("        NPeriods=\"{0}\"", tsm0.WW);
				wr.WriteLine("        ADC0=\"{0}\"", tsm0.ChS);
				wr.WriteLine("        ADC1=\"{0}\" />", tsm0.ChB);
				wr.WriteLine("    </hwc:ConvDevice>");
			}
			if (s2!=None)
			{
				wr.WriteLine("    <hwc:ConvDevice ID=\"2\">");
				wr.WriteLine("      <hwc:ConvDevice_Parameters FreqKey={0} FreqTypeKey=\"FH1\"", s2);
				MF_RFSet tsm0 = (MF_RFSet)HFreqs[1];
				wr.WriteLine("        Active=\"true\"");
				wr.WriteLine("        NPeriods=\"{0}\"", tsm0.WW);
				wr.WriteLine("        ADC0=\"{0}\"", tsm0.ChS);
				wr.WriteLine("        ADC1=\"{0}\" />", tsm0.ChB);
				wr.WriteLine("    </hwc:ConvDevice>");
			}
		}

		/// <summary>
		/// Each row is a {minimum, maximum} pair.
		/// </summary>
		public static double[,] GetFrequenciesRangesBR15()
		{
			return new double[,]{{400, 999}, {200, 499}, {100, 255}, {50, 127}, {650, 999}};
		}

		public static double[,] GetFrequenciesRangesBR16()
		{
			return new double[,] {{770, 880}};
		}

	}
}
