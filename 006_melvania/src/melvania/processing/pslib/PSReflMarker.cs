/*
 * Analyses per-section reflector marker readings of a pass, where MarkerInfo holds one leading
 * value and then an amplitude and phase pair per frequency. ImproveMap fills sections lacking
 * readings by copying or interpolating from neighbours. GetInfo fits straight lines over the
 * sections to one frequency's amplitude and chained phase, then reports mean, drift and RMS
 * spread. GetCharts returns per-section amplitude and phase for several frequencies as a table.
 */
using System;
using System.IO;
using System.Collections;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.processing.pslib
{
	internal class PSMarkerStat
	{
		internal double AmpAvg;
		internal double AmpVar;
		internal double AmpDrift;
		internal double AmpZENDENIX;

		internal double PhAvg;
		internal double PhVar;
		internal double PhDrift;
		internal double PhZENDENIX;

		internal void Print(TextWriter _tw, string fn)
		{
			_tw.WriteLine("Marker for {0}", fn);
			const double d65k = 65536.0;
			// Amplitudes are printed divided by 65536; Cf is the measured average over the
			// reference AmpZENDENIX.
			_tw.WriteLine("Intensity: Avg={0:F2}, Drift={1:F2}, Var={2:F2}, RRP={3:F2}, Cf={4:F6}"
				, AmpAvg/d65k, AmpDrift/d65k, AmpVar/d65k, AmpZENDENIX/d65k, AmpAvg/AmpZENDENIX);
			_tw.WriteLine("Phase: Avg={0:F0}, Drift={1:F0}, Var={2:F0}, RRP={3:F0}, Shift={4:F0}"
				, PhAvg, PhDrift, PhVar, PhZENDENIX, PhAvg-PhZENDENIX);
		}
	}


	public class PSReflMarker
	{
		// fill in missing info
		internal static void ImproveMap(PSSectItem[] sects, int nf)
		{
			int nsect = sects.Length;
			int n0 = -1;
			for (int i=0; i < nsect; i++)
			{
				if (sects[i] != null && sects[i].MarkerInfo != null && sects[i].MarkerInfo.Length>0)
				{
					int[] x1 = sects[i].MarkerInfo;
					if (n0 < 0)
					{
						// Sections before the first one with readings get a copy of it.
						for (int j=0; j < i; j++) if (sects[j] != null) sects[j].MarkerInfo = (int[])x1.Clone();
					}
					else
					{
						int[] x0 = sects[n0].MarkerInfo;
						for (int j=n0+1; j < i; j++)
						{
							if (sects[j] != null)
							{
								int[] x = new int[2*nf+1];
								sects[j].MarkerInfo = x;
								x[0] = x1[0];
								for (int f=0; f < nf; f++)
								{
									// Amplitude is interpolated linearly by section index; with
									// readings at sections 2 and 6, section 3 gets 3/4 of section
									// 2's value plus 1/4 of section 6's.
									double d = ((double)x1[2*f+1]*(j-n0)+(double)x0[2*f+1]*(i-j))/(i-n0);
									x[2*f+1] = norlania.lib.math.MyMath.IRound(d);
									// Phase is interpolated as an offset from x0, taking the
									// difference in int arithmetic first.
									d = x1[2*f+2]-x0[2*f+2];
									x[2*f+2] = x0[2*f+2]+norlania.lib.math.MyMath.IRound(d*(j-n0)/(i-n0));
								}
							}
						}
					}
					n0 = i;
				}
			}
			if (n0 >= 0)
			{
				// Sections after the last one with readings copy it; if no section has readings,
				// nothing changes.
				for (int j=n0+1; j < nsect; j++) if (sects[j] != null) sects[j].MarkerInfo = (int[])sects[n0].MarkerInfo.Clone();
			}
		}

		internal static PSMarkerStat GetInfo(PSSectItem[] sects, int f, int nf, PSFCorr fcorr)
		{
			SQMatr as_a = new SQMatr(2);
			SQMatr as_p = new SQMatr(2);
			double[] res = new double[3];

			int cnt = 0;
			// Phase chaining starts from the reference marker phase plus the zero offset.
			double p0 = fcorr.MarkerPhase + fcorr.OrigZPh;
			foreach (PSSectItem sect in sects)
			{
				if (sect != null)
				{
					int[] mi = sect.MarkerInfo;
					if (mi != null && mi.Length > 0)
					{
						// Each row holds a constant, the running index and the value; res[0] and
						// res[1] are later used as intercept and slope.
						res[0] = 1;
						res[1] = cnt;
						res[2] = mi[1+2*f];
						as_a.AddLine(res, 1);
						double p = mi[2+2*f];
						// p0 carries the previous result into each call, so each phase is related
						// to the one before it.
						p0 = MyMath.RFraction(p, p0, 4294967296.0);
						res[2] = p0;
						as_p.AddLine(res, 1);
						cnt++;
					}
				}
			}
			// A slope needs at least two sections with readings; otherwise the result is null.
			if (cnt < 2) return null;

			int wln = fcorr.WaveLength;
			const double d2_32 = 4294967296.0;
			PSMarkerStat stat = new PSMarkerStat();
			as_a.GetBest(res);
			// Avg is the line at the middle index, and Drift is its rise from first to last;
			// intercept 100, slope 2 and cnt 6 give Avg 105 and Drift 10.
			stat.AmpAvg = res[0]+res[1]*(cnt-1)/2;
			stat.AmpDrift = res[1]*(cnt-1);
			stat.AmpZENDENIX = fcorr.MarkerAmp;
			as_p.GetBest(res);
			double ppa = res[0]+res[1]*(cnt-1)/2;
			double ppd = res[1]*(cnt-1);
			// Converts phase units to length at wavelength/2^32 per unit.
			double step = wln/d2_32;
			stat.PhAvg = step*(ppa-fcorr.OrigZPh);
			stat.PhDrift = step*ppd;
			stat.PhZENDENIX = fcorr.MarkerPhase*step;
			int pnt = 0;
			double sa = 0, se = 0;
			foreach(PSSectItem sect in sects)
			{
				if (sect != null)
				{
					int[] mi = sect.MarkerInfo;
					if (mi != null && mi.Length > 0)
					{
						double a = mi[1+2*f];
						// Residual from the fitted line, with the index mapped onto -0.5..0.5
						// around the midpoint.
						sa += MyMath.sqr(stat.AmpAvg + stat.AmpDrift*(pnt/(double)(cnt-1)-0.5)-a);
						double p = ppa + ppd*(pnt/(double)(cnt-1)-0.5)-mi[2+2*f];
						p = MyMath.RFraction(p, d2_32);
						se += p*p;
						pnt++;
					}
				}
			}
			stat.AmpVar = Math.Sqrt(sa/pnt);
			stat.PhVar = Math.Sqrt(se/pnt)*step;
			return stat;
		}

		internal static float[,] GetCharts(PSC3DPass mpass, int f0, int nf, PSRayInfo fcorr)
		{
			// Each row is one section with readings, with columns alternating amplitude/65536 and
			// phase in wavelength units relative to OrigZPh for frequencies f0 to f0+nf-1.
			PSSectItem[] sects = mpass.Sects;
			ArrayList li = new ArrayList();
			int cnt = 0;
			double[] p0 = new double[nf];
			for (int i=0; i < nf; i++)
			{
				PSFCorr corr = fcorr.GetFCorr(f0+i);
				p0[i] = corr.MarkerPhase + corr.OrigZPh;
			}
			foreach (PSSectItem sect in sects)
			{
				if (sect != null)
				{
					int[] mi = sect.MarkerInfo;
					if (mi != null && mi.Length > 0)
					{
						for (int i=0; i < nf; i++)
						{
							li.Add((float)(mi[1+2*i]/65536.0));
							double p = mi[2+2*i];
							p0[i] = MyMath.RFraction(p, p0[i], 4294967296.0);
							PSFCorr corr = fcorr.GetFCorr(f0+i);
							int wln = corr.WaveLength;
							li.Add((float)((p0[i]-corr.OrigZPh)/4294967296.0*wln));
						}
						cnt++;
					}
				}
			}
			float[,] rv = new float[cnt,2*nf];
			// The flat list holds 2*nf values per counted section, in row order.
			for (int i=0; i < cnt; i++) for (int j=0; j < 2*nf; j++) rv[i,j] = (float)li[i*2*nf + j];
			return rv;
		}
	}
}
