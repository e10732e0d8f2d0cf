/*
 * Turns raw phase measurements into corrected distances, using per-frequency calibration data.
 * CorrLibProvider looks up a configuration by name and selects the calibration set for a frequency
 * index or a frequency value. It wraps that set in a CorrectorVD with a fresh CorrContext, which
 * the caller fills with temperatures, crosstalk, base amplitude, angles and refraction index.
 * Phase-domain steps (Correct) come before Convert and distance steps (CorrectAD) after, because
 * Convert turns a PhasePT into an AmpDistPT. GetQuickContext folds the point-independent parts
 * into a QuickContext that QuickCorrect reuses. VD3Math holds separate vector rotation and
 * reflection helpers.
 */
using System;

namespace melvania.CorrLib
{
	/// <summary>
	/// Static VD3 helpers; the rotation and reflection methods give true rotations and mirror
	/// images only for a unit-length axis or normal.
	/// </summary>
	public class VD3Math
	{
		public static double DotProduct( ref norlania.lib.math.geom.VD3 a, ref norlania.lib.math.geom.VD3 b)
		{
			return a.X*b.X + a.Y*b.Y + a.Z*b.Z;
		}

		public static norlania.lib.math.geom.VD3 CrossProduct( ref norlania.lib.math.geom.VD3 a, ref norlania.lib.math.geom.VD3 b)
		{
			return new norlania.lib.math.geom.VD3(a.Y*b.Z-a.Z*b.Y, a.Z*b.X-a.X*b.Z, a.X*b.Y-a.Y*b.X);
		}


		/// <summary>
		/// Adds b scaled by x into a in place; with x = -1 it subtracts, which the point methods
		/// use to make a point relative to Or.
		/// </summary>
		public static void NAdd( ref norlania.lib.math.geom.VD3 a, ref norlania.lib.math.geom.VD3 b, double x)
		{
			a.X+=b.X*x;
			a.Y+=b.Y*x;
			a.Z+=b.Z*x;
		}

		/// <summary>
		/// Sums Ax weighted by (Ax·vec)(1-cx), vec weighted by cx and Ax×vec weighted by sx, which
		/// is Rodrigues' rotation formula when cx and sx are the cosine and sine of one angle.
		/// </summary>
		public static norlania.lib.math.geom.VD3 RotateVector(ref norlania.lib.math.geom.VD3 vec, ref norlania.lib.math.geom.VD3 Ax, double cx, double sx)
		{
			double b=DotProduct(ref Ax, ref vec);
			norlania.lib.math.geom.VD3 c=CrossProduct(ref Ax, ref vec);
			norlania.lib.math.geom.VD3 ret=Ax;
			ret.NMul(b*(1-cx));
			NAdd(ref ret, ref vec, cx);
			NAdd(ref ret, ref c, sx);
			return ret;
		}

		/// <summary>
		/// Rotates about the axis line through Or: shift so Or is the origin, rotate, then shift
		/// back.
		/// </summary>
		public static norlania.lib.math.geom.VD3 RotatePoint(ref norlania.lib.math.geom.VD3 pt, ref norlania.lib.math.geom.VD3 Ax, ref norlania.lib.math.geom.VD3 Or, double cx, double sx)
		{
			norlania.lib.math.geom.VD3 v=pt;
			NAdd(ref v, ref Or, -1);
			norlania.lib.math.geom.VD3 v1=RotateVector(ref v, ref Ax, cx, sx);
			v1.NAdd(ref Or);
			return v1;
		}

		/// <summary>
		/// Subtracts twice the component along Nrm; for example, vec (1,2,3) with Nrm (0,0,1) gives
		/// (1,2,-3).
		/// </summary>
		public static norlania.lib.math.geom.VD3 ReflectVector(ref norlania.lib.math.geom.VD3 vec, ref norlania.lib.math.geom.VD3 Nrm)
		{
			double a=DotProduct(ref vec, ref Nrm);
			norlania.lib.math.geom.VD3 b=Nrm;
			b.NMul(-2*a);
			b.NAdd(ref vec);
			return b;
		}

		public static norlania.lib.math.geom.VD3 ReflectPoint(ref norlania.lib.math.geom.VD3 pt, ref norlania.lib.math.geom.VD3 Nrm, ref norlania.lib.math.geom.VD3 Or)
		{
			norlania.lib.math.geom.VD3 v=pt;
			NAdd(ref v, ref Or, -1);
			norlania.lib.math.geom.VD3 v1=ReflectVector(ref v, ref Nrm);
			v1.NAdd(ref Or);
			return v1;
		}

	}


	public class CorrLibProvider : ICorrLibProvider
	{
		/// <summary>
		/// Default operation set; XTalk is not in it.
		/// </summary>
		public CorrectionOperation Enabled = (CorrectionOperation.OptXTalk|
			CorrectionOperation.ZPhase|
			CorrectionOperation.LTemp|
			CorrectionOperation.CBaseAmpl|CorrectionOperation.CDistAmpl|
			CorrectionOperation.CGain|CorrectionOperation.CDistDist|
			CorrectionOperation.LTempReceiver|CorrectionOperation.LTempBoard|
			CorrectionOperation.CAirRefraction);
		public CorrLibProvider(melvania.lib.RelPRV.IPrvContentS iprv)
		{
			m_iprv = iprv;
		}
		/// <summary>
		/// The call binds to the (String, int) overload, not the frequency-value one.
		/// </summary>
		public IRayCorr GetCorrector(int freqIdx)
		{
			String cfg = m_iprv.Config;
			return GetCorrector(cfg, freqIdx);
		}

		/// <summary>
		/// The loop never breaks, so if several passes lie within 0.1 of freq the last one wins; if
		/// none match, fidx stays -1 and is passed on as is.
		/// </summary>
		public IRayCorr GetCorrector(String xConfig, double freq)
		{
			melvania.lib.RelPRV.IPrvConfiguration cfg = m_iprv.GetConfiguration(xConfig);
			if(cfg==null)return null;
			RayInfoEx ri = new RayInfoEx(cfg);
			int fidx = -1;
			String[] fps = ri.FreqPasses();
			for(int i=0; i<fps.Length; i++)
			{
				double f = ri.Freq(fps[i]);
				if(Math.Abs(f-freq)>0.1)continue;
				fidx = ri.GetFreqNumber(fps[i]);
			}
			IRayCorrData corr = ri.Corrector(fidx);
			return MakeCorr(corr);
		}

		public IRayCorr GetCorrector(String xConfig, int freqIdx)
		{
			melvania.lib.RelPRV.IPrvConfiguration cfg = m_iprv.GetConfiguration(xConfig);
			if(cfg==null)return null;
			RayInfoEx ri = new RayInfoEx(cfg);
			IRayCorrData corr = ri.Corrector(freqIdx);
			return MakeCorr(corr);
		}

		/// <summary>
		/// A new CorrContext per corrector keeps context values separate; its temperatures start at
		/// the unset sentinel, so temperature corrections stay off until they are set.
		/// </summary>
		private IRayCorr MakeCorr(IRayCorrData data)
		{
			CorrContext ctx = new CorrContext();
			CorrectorVD ret = new CorrectorVD(data, ctx);
			return ret;
		}

		/// <summary>
		/// Takes the text after the last '#' and drops a leading 'F', so "A#G1#F2" gives "2"; with
		/// no '#' the whole string is used.
		/// </summary>
		private String FreqIdx(String xConfig)
		{
			int pos = xConfig.LastIndexOf("#");
			String suffix = xConfig.Substring(pos+1);
			if(suffix.StartsWith("F")) return suffix.Substring(1);
			return suffix;
		}

		private String GainName(String xConfig)
		{
			int pos1 = xConfig.IndexOf("#");
			int pos2 = xConfig.LastIndexOf("#");
			return xConfig.Substring(pos1+1, pos2-pos1);
		}

		/// <summary>
		/// Returns the text before the first '#', "A" for "A#G1#F2"; a name without '#' makes the
		/// length -1 and Substring throws.
		/// </summary>
		private String CfgName(String xConfig)
		{
			int pos1 = xConfig.IndexOf("#");
			return xConfig.Substring(0, pos1);
		}

		/// <summary>
		/// Returns the text before the last '#', "A#G1" for "A#G1#F2".
		/// </summary>
		private String CfgFullName(String xConfig)
		{
			int pos = xConfig.LastIndexOf("#");
			return xConfig.Substring(0, pos);
		}
		private melvania.lib.RelPRV.IPrvContentS m_iprv;

		private const int ANGS_PER_TURN = 32768;
		protected static float[,] CSv;
		/// <summary>
		/// The table is built lazily: row a holds the cosine and sine of a/32768 of a turn as
		/// floats, so a = 8192 is a quarter turn with cos about 0 and sin 1.
		/// </summary>
		private static float[,] CS
		{
			get
			{
				if(CSv==null) MakeCS();
				return CSv;
			}
		}
		private static void MakeCS()
		{
			if(CSv!=null)return;
			CSv=new float[ANGS_PER_TURN, 2];
			for(int a=0; a<ANGS_PER_TURN; a++)
			{
				double ang=2*Math.PI*a/ANGS_PER_TURN;
				double cos=Math.Cos(ang);
				double sin=Math.Sin(ang);
				CSv[a,0]=(float)cos;
				CSv[a,1]=(float)sin;
			}
		}

	}

	public class CorrectorVD : IRayCorr
	{
		private IRayCorrData m_Data;
		private CorrContext m_Ctx;
		/// <summary>
		/// Computed once in the constructor; CorrectAD masks every request with it.
		/// </summary>
		private CorrectionOperation m_hasdata;
		public CorrectorVD()
		{
		}
		public CorrContext Context {get {return m_Ctx;}}
		public IRayCorrData Data {get {return m_Data;}}
		public CorrectorVD(IRayCorrData _Data, CorrContext _Ctx)
		{
			m_Ctx = _Ctx;
			m_Data = _Data;
			m_hasdata = HasData();
		}

		/// <summary>
		/// Phase is negated for inverted-frequency data, wrapped into [0,1) by p - floor(p), then
		/// scaled by WaveLength: -0.25 becomes 0.75 of a wavelength.
		/// </summary>
		public AmpDistPT Convert(PhasePT pt)
		{
			double a = pt.Ampl();
			double p = pt.Phase();
			if(m_Data.InvFreq)
			{
				p = -p;
			}
			p = (p-Math.Floor(p)) * m_Data.WaveLength;
			return new AmpDistPT(a, p);
		}

		public AmpDistPT TempCorr(AmpDistPT pt)
		{
			return TempCorr(pt, "Laser");
		}

		/// <summary>
		/// The result is pt unchanged for an unknown nt, a missing table, or a temperature at or
		/// below VERY_LOW_TEMP (the unset default); otherwise the polynomial value at T is added to
		/// Dist.
		/// </summary>
		public AmpDistPT TempCorr(AmpDistPT pt, String nt)
		{
			double[] tbl = null;
			double T = 0;
			switch(nt)
			{
				case "Laser":
					tbl = m_Data.LTempLaser;
					T = m_Ctx.TempLaser;
				break;
				case "Receiver":
					tbl = m_Data.LTempReceiver;
					T = m_Ctx.TempReceiver;
				break;
				case "Board":
					tbl = m_Data.LTempBoard;
					T = m_Ctx.TempBoard;
				break;
			}
			if(tbl == null || T <= CorrContext.VERY_LOW_TEMP)return pt;
			pt.Dist += CorrData.PolynomVal(tbl, T);
			return pt;
		}

		public PhasePT XTalkCorr(PhasePT pt)
		{
			return new PhasePT(pt.X-m_Ctx.XTalk.X, pt.Y-m_Ctx.XTalk.Y);
		}

		/// <summary>
		/// Subtracts both the context's external crosstalk and the fixed optical offset from the
		/// calibration data.
		/// </summary>
		public PhasePT OptXTalkCorr(PhasePT pt)
		{
			return new PhasePT(pt.X-m_Ctx.ExtXTalk.X -m_Data.OptXTX, 
				pt.Y-m_Ctx.ExtXTalk.Y-m_Data.OptXTY);
		}

		public AmpDistPT DistAmplCorr(AmpDistPT pt)
		{
			ACorrStruct acorr = m_Data.ACorr;
			if(acorr == null)return pt;
			pt.Dist+=acorr.GetCorr(pt.Amp);
			return pt;
		}

		/// <summary>
		/// This uses the context's BaseAmp, whereas QuickCorrect supplies its own base amplitude.
		/// </summary>
		public AmpDistPT BaseAmplCorr(AmpDistPT pt)
		{
			pt.Dist+=m_Data.BaseAmplCorr(m_Ctx.BaseAmp);
			return pt;
		}

		public AmpDistPT GainCorr(AmpDistPT pt)
		{
			pt.Dist += m_Data.IFCorr;
			return pt;
		}

		public AmpDistPT ZPhaseCorr(AmpDistPT pt)
		{
			pt.Dist += m_Data.ZPhase;
			return pt;
		}

		public double GetDCorr(double d, double aS, double aD)
		{
			return GetDCorr(d, aS, aD, m_Data);
		}

		/// <summary>
		/// Returns the corrected distance d + correction, not only the correction. ai1 and ai2 are
		/// the ends of a span centred on aS with width aD: aS = 100 and aD = 20 give 90 and 110.
		/// </summary>
		public static double GetDCorr(double d, double aS, double aD, IRayCorrData corr)
		{
			int ai1 = norlania.lib.math.MyMath.IRound(aS-aD/2.0);
			int ai2 = norlania.lib.math.MyMath.IRound(aD+ai1);
			double ret = 0;
			DistDistCorrStruct cstr = corr.DCorr;
			if(cstr != null)
			{
				if(cstr.CStep!=0 && cstr.Tbl !=null)
				{
					ret = cstr.GetCorr(d);
				}
			}
			// The table has one row per distance step, each holding AnWidth values as coefficient
			// pairs, one pair per term.
			AngDistCorrStruct dcstr = corr.ADCorr;
			if(dcstr!=null && dcstr.AnTbl != null)
			{
				int npoints = dcstr.AnNPoints;
				// The integer part picks the row and the fraction is the blend weight; positions
				// below AnStart clamp to row 0, and at or past the last row that row is used
				// alone. AnStart 0, AnStep 10 and d 25 give row 2 with weight 0.5 toward row 3.
				double dind = (d-dcstr.AnStart)/dcstr.AnStep;
				if(dind < 0) dind = 0;
				int ind = (int)dind;
				dind-=ind;
				if(ind>=npoints-1)
				{
					ind=npoints-1;
					dind = 0;
				}
				int nangs = dcstr.AnWidth;
				for(int c=0; c<nangs/2; c++)
				{
					// The pair is weighted by cosine minus one and by sine of an index built from
					// both span ends and the DCorrInd factors.
					int indx=ai1*AngDistCorrStruct.DCorrInd[c, 0] +
						ai2*AngDistCorrStruct.DCorrInd[c, 1];
					double CS_1 = (norlania.lib.math.MyMath.Cos32(indx)-1);
					double SN_ = norlania.lib.math.MyMath.Sin32(indx);
					double u = dcstr.AnTbl[2*c+ind*nangs]*CS_1 + dcstr.AnTbl[2*c+1+ind*nangs]*SN_;
					// Skipping the blend at weight 0 also stops the clamped last row from reading
					// row ind+1.
					if(dind!=0)
					{
						u = u*(1-dind) + dind*
						(dcstr.AnTbl[2*c+(ind+1)*nangs]*CS_1 + 
							dcstr.AnTbl[2*c+1+(ind+1)*nangs]*SN_);
					}
					ret+=u;
				}
			}
			return d + ret;
		}

		public AmpDistPT DistDistCorr(AmpDistPT pt)
		{
			double val = GetDCorr(pt.Dist, m_Ctx.AS, m_Ctx.AD);
			pt.Dist = val;
			return pt;
		}
		
		/// <summary>
		/// Divides by the context index, 1.000292 by default, so 100 becomes about 99.9708.
		/// </summary>
		public AmpDistPT AirRefractionCorr(AmpDistPT pt)
		{
			pt.Dist = pt.Dist/Context.RefractionIndex;
			return pt;
		}
		
		public int GetAdjustedAmplitude(int Z, int A)
		{
			return AmpCorrector.GetAdjustedAmplitude(Z, A, m_Data.GainValue, m_Data.DACorr);
		}
		
		public IAmpCorrector GetAmpCorrector()
		{
			return new AmpCorrector(m_Data.GainValue, m_Data.DACorr);
		}
		
		public double GetGainValue()
		{
			return m_Data.GainValue;
		}

		/// <summary>
		/// These steps are not masked by HasData, so either runs whenever it is requested.
		/// </summary>
		public PhasePT Correct(PhasePT pt, CorrectionOperation opers)
		{
			if((opers & CorrectionOperation.XTalk) != 0)
			{
				pt = XTalkCorr(pt);
			}
			if((opers & CorrectionOperation.OptXTalk) != 0)
			{
				pt = OptXTalkCorr(pt);
			}
			return pt;
		}

		/// <summary>
		/// Additive shifts come first, so DistDistCorr sees the shifted distance and the refraction
		/// division scales the whole sum last.
		/// </summary>
		public AmpDistPT CorrectAD(AmpDistPT pt, CorrectionOperation opers)
		{
			opers = (opers & m_hasdata);
			
			if((opers & CorrectionOperation.CDistAmpl) != 0)
			{
				pt = DistAmplCorr(pt);
			}
			if((opers & CorrectionOperation.CGain) != 0)
			{
				pt = GainCorr(pt);
			}
			if((opers & CorrectionOperation.CBaseAmpl) != 0)
			{
				pt = BaseAmplCorr(pt);
			}
			if((opers & CorrectionOperation.LTemp) !=0)
			{
				pt = TempCorr(pt, "Laser");
			}
			if((opers & CorrectionOperation.LTempReceiver) !=0)
			{
				pt = TempCorr(pt, "Receiver");
			}
			if((opers & CorrectionOperation.LTempBoard) !=0)
			{
				pt = TempCorr(pt, "Board");
			}
			if((opers & CorrectionOperation.ZPhase) != 0)
			{
				pt = ZPhaseCorr(pt);
			}
			if((opers & CorrectionOperation.CDistDist) != 0)
			{
				pt = DistDistCorr(pt);
			}

			if((opers & CorrectionOperation.CAirRefraction) != 0)
			{
				pt = AirRefractionCorr(pt);
			}
			return pt;
		}

		/// <summary>
		/// Snapshot for QuickCorrect; rebuild it after context values change. Running (0,0) through
		/// Correct yields minus the total crosstalk, which is then negated back.
		/// </summary>
		public QuickContext GetQuickContext(CorrectionOperation opers)
		{
			QuickContext ret = new QuickContext();
			PhasePT pt0 = new PhasePT(0, 0);
			pt0 = Correct(pt0, opers);
			ret.xtalk = new PhasePT(-pt0.X, -pt0.Y);
			AmpDistPT apt = new AmpDistPT(10000, 0);
			// This is the set kept: these shifts add constants independent of amplitude and
			// distance, so starting from distance 0 leaves their sum in Dist, and the amplitude
			// 10000 has no effect on them.
			CorrectionOperation excl = CorrectionOperation.ZPhase|CorrectionOperation.LTemp|
				CorrectionOperation.CGain|CorrectionOperation.LTempReceiver|CorrectionOperation.LTempBoard;
			apt = CorrectAD(apt, (opers & excl));
			ret.shift = apt.Dist;
			return ret;
		}

		/// <summary>
		/// Distance-distance and air-refraction corrections are not applied on this path.
		/// </summary>
		public AmpDistPT QuickCorrect(PhasePT pt, QuickContext qcont, double baseamp)
		{
			AmpDistPT ret = Convert(new PhasePT(pt.X-qcont.xtalk.X, pt.Y-qcont.xtalk.Y));
			ret.Dist += (qcont.shift + m_Data.BaseAmplCorr(baseamp));
			ret = DistAmplCorr(ret);
			return ret;
		}

		/// <summary>
		/// A zero IFCorr or ZPhase sets no flag, since adding zero changes nothing; air refraction
		/// needs only the context, so its flag is always set.
		/// </summary>
		public CorrectionOperation HasData()
		{
			CorrectionOperation ret=(CorrectionOperation)0;
			if(m_Data.BAmpPol != null) ret|=CorrectionOperation.CBaseAmpl;
			if(m_Data.ACorr != null) ret|=CorrectionOperation.CDistAmpl;
			if(m_Data.IFCorr != 0) ret|=CorrectionOperation.CGain;
			if(m_Data.LTempLaser != null) ret|=CorrectionOperation.LTemp;
			if(m_Data.LTempReceiver != null) ret|=CorrectionOperation.LTempReceiver;
			if(m_Data.LTempBoard != null) ret|=CorrectionOperation.LTempBoard;
			if(m_Data.ZPhase != 0) ret|=CorrectionOperation.ZPhase;
			if(m_Data.DCorr != null) ret|=CorrectionOperation.CDistDist;
			ret|=CorrectionOperation.CAirRefraction;
			return ret;
		}
	}
	public class ProcessingConstants
	{
		/// <summary>
		/// Speed of light in m/s and a default refractive index for air; the private constructor
		/// prevents instances.
		/// </summary>
		public const double LightSpeed = 2.99792458e8;
		public const double RefractionIndex = 1.000292;
		private ProcessingConstants(){}
	}

	/// <summary>
	/// Mutable inputs that the caller sets before correcting; AS and AD give GetDCorr its angle
	/// span.
	/// </summary>
	public class CorrContext
	{
		public const double VERY_LOW_TEMP = -100;
		public double TempLaser = VERY_LOW_TEMP;
		public double TempReceiver = VERY_LOW_TEMP;
		public double TempBoard = VERY_LOW_TEMP;
		public PhasePT XTalk;
		public PhasePT ExtXTalk;
		public double BaseAmp;
		public double AS;
		public double AD;
		public double RefractionIndex = ProcessingConstants.RefractionIndex;
	}

	/// <summary>
	/// Holds GetQuickContext's output: the summed constant distance shift and the total crosstalk
	/// to subtract.
	/// </summary>
	public class QuickContext
	{
		public double shift;
		public PhasePT xtalk;
	}

}
