using System;
using System.Collections.Generic;

using norlania.lib.math.geom;

namespace melvania.processing.markers.align
{
	/// <summary>
	/// Holds one MarkerCorr per base marker pairing the base, given (expected) and found positions;
	/// status 0 means nothing found, 1 bad quality, 2 normal too rotated, 4 good.
	/// </summary>
	public class MarkersCorrSet
	{
		// ----- public fields
		public Matr Trans;                        ///< Base to Marker transformation
		public melvania.lib.Interfaces.IRayDeflector Defl;                      ///< Deflector
		public double ddmax;                      ///< max found marker - mrkPar.Distance
		public double qual_max;                   ///< max acceptable found marker "conjugation quality"
		public MarkerCorr[] Markers;              ///< array of markers
		public int NMarkers = 0;                  ///< number of markers in Markers
        /// <summary>
        /// Keeps only markers whose back-calculated column lies in [astart, astart+alen); with no
        /// deflector or alen == 0 nothing is added, so the set ends up empty.
        /// </summary>
        public void InitByBase(MarkerAA[] pts, melvania.lib.Interfaces.IRayDeflector defl, Matr trans, double qmax, int astart, uint alen)
		{
			Trans = trans;
			Defl = defl;
			NMarkers = pts.Length;
			var _list = new List<MarkerCorr>();
			qual_max = qmax;
			for (int i = 0; i < NMarkers; i++)
			{
				VD3 pt = pts[i].Point3D;
				// The base point is moved into the given frame first, so every later check works
				// on the transformed position.
				VD3 ptg = trans.Apply(ref pt);
				MarkerCorr mc = new MarkerCorr();
				mc.MBase = new MarkerAA(pts[i]);
				mc.MGiven = new MarkerAA(pts[i]);
				mc.MGiven.Point3D = ptg;
				mc.status = 4;
				bool bok = false;
				if (defl != null && alen != 0)
				{
					double p, f, r;
					norlania.lib.math.MyMath.ToSphere(ptg.X, ptg.Y, ptg.Z, out p, out f, out r);
					double x1, y1, z1;
					bool bok1 = defl.BackCalc(true, f, r, p, out x1, out y1, out z1);
					double x2, y2, z2;
					bool bok2 = defl.BackCalc(false, f, r, p, out x2, out y2, out z2);
					// Casting the difference to uint turns a negative offset into a huge value, so
					// one compare rejects both sides of the window.
					if (bok1 && (((uint)(norlania.lib.math.MyMath.IRound(x1) - astart)) < alen))
					{
						VD3 pg = new VD3(x1, y1, z1);
						mc.MGiven.PointSph = pg;
						// A candidate that falls within the duplicate radius of one already kept
						// counts as not found.
						bok = !MarkerInList(_list, pg);
					}
					if (bok2 && (((uint)(norlania.lib.math.MyMath.IRound(x2) - astart)) < alen))
					{
						// When both back-calculations are valid, the first one is stored and a
						// twin named with a "^^" suffix carries the second, so one base marker can
						// yield two entries.
						if (bok)
						{
							_list.Add(mc);
							mc = new MarkerCorr();
							mc.MBase = new MarkerAA(pts[i]);
							mc.MGiven = new MarkerAA(pts[i]);
							mc.MGiven.Point3D = ptg;
							mc.MGiven.Name=mc.MBase.Name = mc.MBase.Name + "^^";
						}
						VD3 pg = new VD3(x2, y2, z2);
						mc.MGiven.PointSph = pg;
						mc.status = 4;
						bok = !MarkerInList(_list, pg);
					}
					if (!bok) mc.status = 0;
				}
			   // NMarkers is reset from the list afterwards, because entries can be dropped or
			   // doubled here.
			   if(bok)_list.Add(mc);
			}
			Markers = _list.ToArray();
			NMarkers = Markers.Length;
		}

		// ----- public methods
		public MarkerAA[] GetGivenMarkers()
		{
			var mrk = new MarkerAA[NMarkers];
			for (int i = 0; i < NMarkers; i++)
			{
				mrk[i] = Markers[i].MGiven;
			}
			return mrk;
		}

		// --- private methods
		private static bool MarkerInList(List<MarkerCorr> _mlist, VD3 _spg)
		{
			// The compare is on squared distance to avoid a square root; only X and Y of the
			// spherical point are used, each rounded to an integer first.
			double dist2lim = 6000000.0 * 6000000.0;
			foreach (var mg in _mlist)
			{
				VD3 g1 = mg.MGiven.PointSph;
				double w0 = norlania.lib.math.MyMath.IRound(g1.X - _spg.X);
				double h0 = norlania.lib.math.MyMath.IRound(g1.Y - _spg.Y);
				if ((w0 * w0 + h0 * h0) < dist2lim) return true;
			}
			return false;
		}

		/// <summary>
		/// add markers from another set with adding suffix
		/// </summary>
		/// <param name="mset1"> another set</param>
		/// <param name="suff">  suffix</param>
		public void AppendBy(MarkersCorrSet mset1, string suff)
		{
			int n1 = NMarkers;
			int n2 = mset1.NMarkers;
			// NMarkers is updated before the copy, so it matches the new array.
			NMarkers = n1 + n2;
			MarkerCorr[] _MCarr = new MarkerCorr[NMarkers];
			for (int i = 0; i < n1; i++)
			{                          // copy from given set to new array
				_MCarr[i] = Markers[i];                 // for given set
			}
			for (int i = 0; i < n2; i++)
			{                          // copy from another set to new array
				_MCarr[n1 + i] = mset1.Markers[i].AddSuff(suff); // with adding suffix
			}
			Markers = _MCarr;
		}

		// --------- find best markers correspondence function
		/// <summary>
		/// set .MF field in each marker from given marker array
		///              with closest to MG marker
		/// </summary>
		/// <param name="mrk">     array of markers </param>
		/// <param name="LimitNorm"> resrict angle between normal</param>
		public void FindBestCorr(MarkerAA[]/*ref*/ mrk, bool LimitNorm)
		{
			// Entries with status 0 start as used, so they never take a measured marker.
			bool[] mg = new bool[NMarkers];	// used flags
			VD3[] vpos = new VD3[NMarkers];	// normalized positions of required markers
			for (int i = 0; i < NMarkers; i++)
			{
				if (Markers[i].status == 0)
				{	// nothing found
					mg[i] = true;			// skip
					continue;
				}
				VD3 pt = Markers[i].MGiven.Point3D;
				double len = Math.Sqrt(pt.Dist2(new VD3()));
				if (len != 0) pt.NDiv(len);
				vpos[i] = pt;				// save normalized position
				mg[i] = false;			// not used yet
			}

			// mrk: measured marker coordinates
			// vpos: coordinates of required markers
			// mrk: sort by quality
			int n = mrk.Length; //  n>=NMarkers
			// Selection sort by ascending qual, best first, so better measured markers claim the
			// nearest free entry before worse ones do.
			for (int i = 0; i < n - 1; i++)
			{
				MarkerAA mi = mrk[i];
				for (int j = i + 1; j < n; j++)
				{
					MarkerAA mj = mrk[j];
					if (mj.qual < mi.qual)
					{   // from good to bad
						MarkerAA ms = mrk[j];
						mrk[j] = mi;
						mrk[i] = mi = ms;
					}
				}
				mrk[i] = mi;
			}
			// Matching uses only the direction, because both sides are normalized, so range does
			// not count; at most min(NMarkers, n) markers get assigned.
			for (int i = 0; i < NMarkers && i < n; i++)
			{
				VD3 pt = mrk[i].Point3D;
				double len = Math.Sqrt(pt.Dist2(new VD3()));
				if (len != 0) pt.NDiv(len);
				int jmin = -1;
				double dmin = double.MaxValue;
				for (int j = 0; j < NMarkers; j++)
					if (!mg[j])
					{
						double d = vpos[j].Dist2(pt);
						if (d < dmin)
						{
							dmin = d;
							jmin = j;
						}
					}
				if (jmin < 0) break;	// no free markers left
				Markers[jmin].MFound = mrk[i];
				if (LimitNorm)
				{
					double a = mrk[i].NormAngle;
					// 1.0471975511965976 rad is 60 degrees.
					if (a > 1.0471975511965976) Markers[jmin].status = 2;	// normal is too rotated
				}
				// SetDist runs before the quality check, so a status of 1 set afterwards overrides
				// any status SetDist sets.
				Markers[jmin].SetDist();
				if (mrk[i].qual > qual_max) Markers[jmin].status = 1;	// found marker quality is bad
				mg[jmin] = true;
			}
			// Entries that got no measured marker are forced to status 0 and given qual 1000 so
			// they read as the worst.
			for (int j = 0; j < NMarkers; j++)
				if (!mg[j])
				{
					Markers[j].MFound.qual = 1000d;
					Markers[j].status = 0;
				}
		}

		/// <summary>
		/// return number of good matching
		///         status  == 4
		/// </summary>
		/// <returns> number of good matching</returns>
		public int NGoodMarkers()
		{
			int n = 0;
			foreach (MarkerCorr mc in Markers)
				if (mc.status == 4) n++;
			return n;
		}

		/// <summary>
		/// set .status = 4 for all markers with status == 3
		/// </summary>
		public void RemoveFarDist()
		{
			foreach (MarkerCorr mc in Markers)
				if (mc.status == 3)
					mc.status = 4;
		}
		public void SetBadNormals()
		{
			// Downgrades only entries of status 3 or 4 whose found normal is more than 60 degrees
			// off.
			foreach (MarkerCorr mc in Markers)
				if (mc.status >= 3 && mc.MFound.NormAngle > 1.0471975511965976)
					mc.status = 2;
		}

		/// <summary>
		/// Set for each base marker MF field -
		///     - closest given by name
		/// </summary>
		/// <param name="mrk"> array of given markers</param>
		/// <remarks> for names ended with ^^ <br/>  set the same marker as
		///             without ^^</remarks>
		public void SetFoundMarkersByNames(MarkerAA[]/*ref*/ mrk)
		{
			for (int i = 0; i < Markers.Length; i++)
			{
				string nm = Markers[i].MBase.Name;
				int j = -1;
				for (int k = 0; k < mrk.Length; k++)
				{
					// Takes the first measured marker with an exactly equal name; names with "^^"
					// need their own match.
					if (nm == mrk[k].Name)
					{
						j = k;
						break;
					}
				}
				if (j < 0)
				{		// not found
					Markers[i].MFound = new MarkerAA(nm, 0, 0, 0, MarkerType.Nomarker);
					Markers[i].status = 0;
				}
				else
				{
					Markers[i].MFound = new MarkerAA(mrk[j]);
					Markers[i].SetDist();
					if (mrk[j].qual > qual_max) Markers[i].status = 1;	// found marker quality is bad
					else Markers[i].status = 4;
				}
			}
		}
		public void SetFoundMarkers(MarkerAA[]/*ref*/ mrk)
		{
			// A length mismatch is logged but not stopped; a shorter mrk throws on indexing inside
			// the loop.
			if (mrk.Length != Markers.Length)
			{
				melvania.lib.Gen.LogWin.Default.LogEx.WriteLine("Error! Wrong length in MarkersCorrSet.SetFoundMarkers");
			}
			for (int i = 0; i < Markers.Length; i++)
			{
				Markers[i].MFound = new MarkerAA(mrk[i]);
				if (mrk[i].Type == MarkerType.Nomarker)
				{
					Markers[i].status = 0; // nothing has been found, all zeros
				}
				else
				{
					Markers[i].SetDist();
					if (mrk[i].qual > qual_max) Markers[i].status = 1;
				}
			}
		}

		/// <summary>
		///  return array of found markers from .MF fields
		///     in all markers where  status >= 2 ( good )
		///  and names correspond to MBase.name
		/// </summary>
		/// <returns> array of found markers</returns>
		public MarkerAA[] GetFoundMarkers()
		{
			var _list = new System.Collections.ArrayList();
			for (int i = 0; i < Markers.Length; i++)
			{
				if (Markers[i].status >= 2)
				{
					// Overwrites the found marker's name in place, so the returned objects share
					// identity with MFound.
					Markers[i].MFound.Name = Markers[i].MBase.Name;
					_list.Add(Markers[i].MFound);
				}
			}
			return (MarkerAA[])_list.ToArray(typeof(MarkerAA));
		}

		/// <summary>
		/// find best permutation
		/// suitable for nmrk <= 10
		/// </summary>
		/// <param name="nmrk">  number of marker points</param>
		/// <param name="pbase"> base points</param>
		/// <param name="pmrk">  found points = for permutations</param>
		/// <param name="perm">  out parameter - permutation itself</param>
		/// <param name="dx">     out parameter - sum of differences of distances</param>
		/// <returns> sum of squared differences</returns>
		public static double GetPerm(int nmrk, VD3[] pbase, VD3[] pmrk, int[] perm, out double dx)
		{
			double[][] ab = new double[nmrk][];
			double[][] am = new double[nmrk][];
			int i;
			for (i = 0; i < nmrk; i++)
			{
				ab[i] = new double[nmrk];
				am[i] = new double[nmrk];
			}
			for (int j = 0; j < nmrk; j++)
				for (int k = j + 1; k < nmrk; k++)
				{             // distances
					ab[k][j] = ab[j][k] = norlania.lib.math.MyMath.pyth(pbase[j].X - pbase[k].X, pbase[j].Y - pbase[k].Y, pbase[j].Z - pbase[k].Z);
					am[k][j] = am[j][k] = norlania.lib.math.MyMath.pyth(pmrk[j].X - pmrk[k].X, pmrk[j].Y - pmrk[k].Y, pmrk[j].Z - pmrk[k].Z);
				}
			int[] pr = new int[nmrk];
			double sqMax = double.MaxValue;
			dx = 0;
			i = 0;
			pr[i] = -1;
			while (true)
			{                 // permutations
				// Depth-first odometer: pr[i] steps to the next value and goes back a level when
				// it reaches nmrk, and the loop ends when level 0 is exhausted.
				if (++pr[i] == nmrk)
				{
					i--;
					if (i < 0) break;		// all done
					continue;
				};
				bool bok = true;
				// A value already used at a shallower level is skipped, so only true permutations
				// reach the scoring step.
				for (int j = 0; j < i; j++)			// doing all permutations
					if (pr[j] == pr[i])
					{
						bok = false;
						break;
					}
				if (bok)
				{
					if (++i < nmrk)
					{			// forward
						pr[i] = -1;
						continue;
					}
					double sq = 0;
					double sdx = 0;
					// For each pair j,k the base distance is compared with the distance of the
					// permuted found pair; sq is the quantity minimised, and sdx is the signed sum
					// for that same best permutation.
					for (int j = 1; j < nmrk; j++)
					{
						for (int k = 0; k < j; k++)
						{
							sq += norlania.lib.math.MyMath.sqr(ab[j][k] - am[pr[j]][pr[k]]);
							sdx += ab[j][k] - am[pr[j]][pr[k]];
						}
					}
					if (sq < sqMax)
					{
						sqMax = sq;
						dx = sdx;
						for (int j = 0; j < nmrk; j++)
							perm[j] = pr[j];
					}
					i--;
				}
			}
			return sqMax;
		}

		/// <summary>
		///  find translation for 3 corresponding points
		/// </summary>
		/// <param name="pts0">  base point coordinates </param>
		/// <param name="pts">   scan point coordinates </param>
		/// <param name="perm">  permutation         </param>
		/// <param name="DMax">  out parameter - max differences of distances </param>
		/// <param name="DAvg">  out parameter - average differences of distances</param>
		/// <returns> found transformation</returns>
		public static Matr FindTrans(VD3[] pts0, VD3[] pts, int[] perm, out double DMax, out double DAvg)
		{
			int n = pts.Length;
			VD3[] ptp = new VD3[n];
			// Base points are reordered by perm, so ptp[i] corresponds to pts[i] before the fit.
			for (int i = 0; i < n; i++)  ptp[i] = pts0[perm[i]];
			Matr trans = MarkersAlign.DoAlign(pts, ptp, true);
			double dif2 = 0, dif21 = 0;
			for (int i = 0; i < n; i++)
			{
				VD3 ptt = trans.Apply(ref ptp[i]);
				double x = ptt.Dist2(pts[i]);
				dif2 = Math.Max(dif2, x);
				dif21 += x;
			}
			DMax = Math.Sqrt(dif2);
			// DMax is the worst single residual and DAvg is the RMS residual, both in point units.
			DAvg = Math.Sqrt(dif21 / n);
			return trans;
		}

		/// <summary>
		///  set Markers by markers array in correspondence set
		/// </summary>
		/// <param name="mset">  array of corresponding markers: using field MFound</param>
		/// <param name="ucs">   arrays coordinate system</param>
		/// <param name="nm2">   how many markers has .status = 4 (out par)</param>
		/// <returns> markers dictionary</returns>
		/// <remarks>     with using .status == 4 - good
		///               .MF used for SphericalCoordinates</remarks>
		public static Markers GetMarkersByMarkersCorrSet(MarkersCorrSet mset, IScanPicCS ucs, out int nm2)
		{
			Markers Markers = new Markers();
			nm2 = 0;
			int n1 = mset.NMarkers;
			MarkerCorr[] omc = mset.Markers;     // old marker correspondence
			for (int i = 0; i < n1; i++)
			{	// use Spherical coord
				if (omc[i].status == 4)
				{       // set to new one
					nm2++;
					VD3 spro = omc[i].MFound.PointSph;
					VD3 vpro = omc[i].MFound.Point3D;
					int xp, yp;
					// Spherical X and Y are rounded to integers before mapping to the picture
					// coordinates.
					ucs.GetXY(norlania.lib.math.MyMath.IRound(spro.X), norlania.lib.math.MyMath.IRound(spro.Y), out xp, out yp);
					// The first marker with a given base name wins; later duplicates are only
					// logged.
					if (Markers[omc[i].MBase.Name] != null)
						melvania.lib.Gen.LogWin.Default.LogEx.WriteLine("*** Duplicated Name: {0}", omc[i].MBase.Name);
					else
					{
						Marker _rm = new Marker(omc[i].MFound);
						_rm.Pt2D = new System.Drawing.Point(xp, yp);
						Markers.AddMarker(_rm);
					}
				}
			}
			return Markers;
		}

		/// <summary>
		/// return average of MG.Point3D for each two sequential markers
		/// </summary>
		public void SetBaseByDual()
		{
			// Entries are assumed to be stored in pairs as InitByDual builds them; an odd NMarkers
			// indexes past the end.
			for (int j = 0; j < NMarkers; j += 2)
			{
				VD3 pt = Markers[j].MGiven.Point3D;
				pt.NAdd(ref Markers[j + 1].MGiven.Point3D);
				pt.NDiv(2);
				Markers[j].MBase.Point3D
						= Markers[j + 1].MBase.Point3D
						= pt;
			}
		}
		public void InitByDual(MarkerAA[,] mcomb, melvania.lib.Interfaces.IRayDeflector defl)
		{
			Trans = Matr.Identity;
			Defl = defl;
			ddmax = 1.0;
			qual_max = 0.1;
			int nm = 0;
			int m = mcomb.GetLength(0);
			for (int i = 0; i < m; i++)
				if (mcomb[i, 0] != null && mcomb[i, 1] != null) nm += 2;
			NMarkers = nm;
			Markers = new MarkerCorr[nm];
			nm = 0;
			for (int i = 0; i < m; i++)
			{
				if (mcomb[i, 0] != null && mcomb[i, 1] != null)
				{
					// This renames the caller's second marker in place so it matches the conjugate
					// naming that GetConjugate expects.
					mcomb[i, 1].Name = mcomb[i, 0].Name + "^^";
					var mc = new MarkerCorr();
					mc.MBase = new MarkerAA(mcomb[i, 0]);
					mc.MGiven = new MarkerAA(mcomb[i, 0]);
					mc.status = 4;
					Markers[nm++] = mc;
					mc = new MarkerCorr();
					mc.MBase = new MarkerAA(mcomb[i, 1]);
					mc.MGiven = new MarkerAA(mcomb[i, 1]);
					mc.status = 4;
					Markers[nm++] = mc;
				}
			}
		}
		public MarkerCorr GetConjugate(MarkerCorr mc, out bool bFirst)
		{
			string name = mc.MBase.Name;
			bFirst = true;
			// The "^^" suffix marks the second of a pair; bFirst tells which side mc is.
			if (name.EndsWith("^^"))
			{
				name = name.Substring(0, name.Length - 2);
				bFirst = false;
			}
			else name += "^^";
			for (int i = 0; i < NMarkers; i++)
			{
				if (Markers[i].MBase.Name == name) return Markers[i];
			}
			return null;
		}
		public void SetFalseBase()
		{
			foreach (MarkerCorr mc in Markers)
			{
				bool b;
				var mc2 = GetConjugate(mc, out b);
				if (mc2 != null)
				{
					// Only the first of each pair does the update, so each pair is averaged once.
					if (b)
					{
						VD3 p1 = mc.MFound.Point3D;
						VD3 p2 = mc2.MFound.Point3D;
						VD3 p3 = (p1 + p2) * 0.5;
						mc.MGiven.Point3D = p3;
						mc2.MGiven.Point3D = p3;
						mc.MBase.Point3D = p3;
						mc2.MBase.Point3D = p3;
					}
				}
			}
		}
	}
}
