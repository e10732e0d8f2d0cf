/*
 * Maps a scanner's pair of integer angles (mirror and pan, 2^32 units per turn) plus a range to a
 * 3D point, and maps points back to angles. InitAngles precomputes ray start points and directions
 * for 65537 mirror angles into VRay, using either a physical mirror model or second-order Fourier
 * series. GetRawRay interpolates that table, adds an optional pan-dependent Fourier term and
 * rotates the result by the pan angle. Setters fill the tables, offsets and inversion flags, and
 * Correct builds an adjusted copy and rebuilds its table. GeomRepr turns the Fourier and pan-table
 * parameters into a named, printable set.
 */
using System;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.lib;
using melvania.lib.Gen;
using melvania.lib.Interfaces;

namespace melvania.CorrLib
{
	/// <summary>
	/// Координатная математика сферического дифлектора.
	/// </summary>
	public class SphericalRayDeflector : IRayDeflector, IProjPoint, ISphericalRayDeflectorSetter, IRayDeflectorSetter
	{
		/// <summary>
		/// The angular fields below are in arc-seconds, and SetGeometry converts them with its
		/// Seconds factor; MirrorPos and the shifts are used as lengths.
		/// </summary>
		public double MirrorAxisAngle; // зенит оси зеркала
		public double MirrorAxisShift; // сдвиг оси зеркала от оси обсервации в сторону входа луча
		public double MirrorAngle; // наклон зеркала от зенита оси зеркала
		public double MirrorPos; // координата источника луча относительно вершины конуса (по лучу)
		public double RayDirX; // угловой наклон луча в сторону панорамирования
		public double RayDirY; // угловой наклон луча в сторону плоскости эксцентриситета
		public double RayShiftX; // сдвиг источника луча в сторону панорамирования
		public double RayShiftY; // сдвиг источника луча в сторону плоскости эксцентриситета
		public double MirrorPrec; // прецессия зеркала
		/// <summary>
		/// GetRawRay divides the pan reading, taken as unsigned, by this value before using it as
		/// an angle; Correct adds corr.PanCorr to it.
		/// </summary>
		public double PanEncoderCoeff; // коэффициент деления энкодера
		public bool PanInverted; // разворот энкодера
		public bool MirrorInverted; // разворот датчика угла зеркала
		public int[] MarkerAngles; // углы маркеров
		/// <summary>
		/// Entries are in angle units. SetMirrCorrTable stores LMirrCorr+1 entries, the last a copy
		/// of the first, so interpolation in the final segment can read idx+1.
		/// </summary>
		public int[] MirrCorr; 		// Таблица поправок угла отражения
		public int[] PanCorr; 		// Таблица поправок панорамирования
		public int LMirrCorr; // длина таблицы коррекции зеркала
		public int LPanCorr; // длина таблицы коррекции панорамирования
		public double[] Fourier; // параметры ряда Фурье для вычисления параметров луча
		public double[] FourierPan; // параметры поправки луча по углу панорамирования
		public int PanXorFlag = 0; // маска исключающего ИЛИ для канала панорамирования
		public int MirrorXorFlag = 0; // маска исключающего ИЛИ для канала зеркала
		/// <summary>
		/// Row i holds the ray for mirror angle i·65536 units: columns 0–2 the start point, 3–5 the
		/// direction. Within this class only Copy and Close allocate it, so one of them must run
		/// before InitAngles.
		/// </summary>
		private double[,] VRay; // прямая таблица направляющих векторов луча
		/// <summary>
		/// Ray start and unit direction of the physical model, set by SetGeometry.
		/// </summary>
		private VD3 RStart, RDir;
		private VD3 AxPt, AxDir; 	// точка и направление оси вращения зеркала
		private VD3 MirPt, MirVec; 	// точка и направление поверхности конуса
		private VD3 Up;
		/// <summary>
		/// Set by the UPZ and ZPan setters; while false, CorrectAY passes the pan angle through
		/// unchanged and ToAngRI skips the pan table.
		/// </summary>
		private bool m_haveUPZ = false;
		/// <summary>
		/// Offsets in angle units: m_ax is added to the mirror angle, and m_ay and m_zpan are pan
		/// offsets that the UPZ and ZPan setters keep mutually exclusive.
		/// </summary>
		private int m_ax = 0, m_ay = 0, m_zpan = 0;
		public int NPanPulses = 2368000, NMirrorPulses = 180000;

		public SphericalRayDeflector()
		{
		}

		public SphericalRayDeflector(ISphericalCorrData prv) :
			this()
		{
			prv.PushInformation(this);
		}

		#region Поправки
		public int AX { get { return m_ax; } set { m_ax = value; } }
		/// <summary>
		/// Setting UPZ or ZPan switches pan correction on and zeroes the other offset, so the last
		/// one written wins.
		/// </summary>
		public int UPZ { get { return m_ay; } set { m_ay = value; m_haveUPZ = true; m_zpan = 0; } }
		public int ZPan { get { return m_zpan; } set { m_zpan = value; m_haveUPZ = true; m_ay = 0; } }
		public bool HaveUPZ {
			get { return m_haveUPZ; }
			set { m_haveUPZ = value; }
		}
		#endregion
		/// <summary>
		/// Deep copy: arrays are cloned and a fresh table is built from the copied parameters, so
		/// the copy's VRay does not share storage with this one.
		/// </summary>
		public SphericalRayDeflector Copy()
		{
			SphericalRayDeflector res = new SphericalRayDeflector();
			res.m_ax = m_ax;
			res.m_ay = m_ay;
			res.m_zpan = m_zpan;
			if(MarkerAngles != null)
				res.MarkerAngles = (int[]) MarkerAngles.Clone();
			res.MirrorAngle = MirrorAngle;
			res.MirrorAxisAngle = MirrorAxisAngle;
			res.MirrorAxisShift = MirrorAxisShift;
			res.MirrorPos = MirrorPos;
			res.PanEncoderCoeff = PanEncoderCoeff;
			res.PanInverted = PanInverted;
			res.MirrorInverted = MirrorInverted;
			res.RayDirX = RayDirX;
			res.RayDirY = RayDirY;
			res.RayShiftX = RayShiftX;
			res.RayShiftY = RayShiftY;
			res.MirrorPrec = MirrorPrec;
			res.Fourier = Fourier == null ? null : (double[]) Fourier.Clone();
			res.FourierPan = FourierPan == null ? null : (double[]) FourierPan.Clone();
			res.MirrCorr = MirrCorr == null ? null : (int[]) MirrCorr.Clone();
			res.PanCorr = PanCorr == null ? null : (int[]) PanCorr.Clone();
			res.LMirrCorr = LMirrCorr;
			res.LPanCorr = LPanCorr;
			res.m_haveUPZ = m_haveUPZ;
			// One spare row is allocated for interpolation from the last index. InitAngles fills
			// it with the same angle as row 0, since the angle wraps a full turn.
			res.VRay = new double[65536 + 1,6];
			res.InitAngles();
			return res;
		}
		// Рассчитывает единичные вектора луча для всех углов и сохраняет в VRay, а также задаёт RStart и RDir
		public void InitAngles()
		{
			SetGeometry();
			// The loop includes 65536 because 65536<<16 overflows int to 0, so the spare row gets
			// the ray for angle 0 and interpolation from row 65535 wraps to the start.
			for(int i = 0; i <= 65536; i++) {
				VD3 pt, vc;
				GetRay(i << 16, out pt, out vc);
				VRay[i, 0] = pt.X;
				VRay[i, 1] = pt.Y;
				VRay[i, 2] = pt.Z;
				VRay[i, 3] = vc.X;
				VRay[i, 4] = vc.Y;
				VRay[i, 5] = vc.Z;
			}
		}

		private void SetGeometry()
		{
			// Seconds equals π/(180·3600), the same factor written out on the precession line in
			// GetRay; it turns arc-second fields into radians.
			const double Seconds = 4.84813681109536E-06;
			// The mirror axis passes through (MirrorAxisShift, 0, 0) and tilts from +Y toward +Z
			// by MirrorAxisAngle.
			AxPt.Y = AxPt.Z = 0;
			AxPt.X = MirrorAxisShift;
			AxDir.X = 0;
			AxDir.Y = Math.Cos(MirrorAxisAngle * Seconds);
			AxDir.Z = Math.Sin(MirrorAxisAngle * Seconds);
			// Normal of the mirror surface. With MirrorAxisAngle and MirrorAngle both zero, it is
			// (0, sin(−π/4), −cos(−π/4)) = (0, −0.707, −0.707), a 45° mirror.
			double mirvec_z = (MirrorAxisAngle + MirrorAngle) * Seconds - Math.PI / 4;
			MirPt.X = 0;
			MirPt.Y = MirrorPos;
			// The mirror point lies on the tilted axis line: at distance MirrorPos along Y, its Z
			// rises by MirrorPos times the tangent of the axis angle.
			MirPt.Z = MirrorPos * Math.Tan(MirrorAxisAngle * Seconds);
			MirVec.X = 0;
			MirVec.Y = Math.Sin(mirvec_z);
			MirVec.Z = -Math.Cos(mirvec_z);
			RStart.X = RayShiftX;
			RStart.Y = 0;
			RStart.Z = RayShiftY;
			// RDir starts along +Y with small angular tilts toward X and Z, and the NDiv call uses
			// its length pyth(1, X, Z).
			RDir.X = RayDirX * Seconds;
			RDir.Y = 1;
			RDir.Z = RayDirY * Seconds;
			RDir.NDiv(MyMath.pyth(1, RDir.X, RDir.Z));
			// Up is the Z axis, about which GetRay applies mirror precession.
			Up.X = Up.Y = 0;
			Up.Z = 1;
		}

		// Рассчитывает вектора для данной точки зеркала
		private void GetRay(int ax, out VD3 pt, out VD3 vc)
		{
			double cos_ax = MyMath.Cos32(ax);
			double sin_ax = MyMath.Sin32(ax);
			// In the Fourier path, each of the five ray parameters is a0 + a1·cos + a2·sin +
			// a3·cos2 + a4·sin2 of the mirror angle, using cos²−sin² = cos 2a and 2·cos·sin = sin
			// 2a. Fourier[5j+k] holds term k of parameter j.
			if(Fourier != null) {
				for(int j = 0; j < 5; j++)
					ppbuf[j] = Fourier[5 * j] + cos_ax * Fourier[5 * j + 1] + sin_ax * Fourier[5 * j + 2] + (cos_ax * cos_ax - sin_ax * sin_ax) * Fourier[5 * j + 3] + 2.0 * cos_ax * sin_ax * Fourier[5 * j + 4];
				const double Seconds = 4.84813681109536E-06;
				// Parameters 0 and 1 are arc-second tilts of a direction pointing along −Z in the
				// unrotated frame, normalised by l; parameters 2–4 give the start point. Both are
				// then rotated about Y by the mirror angle.
				double x = ppbuf[1] * Seconds;
				double z0 = -1;
				double z = ppbuf[0] * Seconds;
				double l = Math.Sqrt(1.0 + x * x + z * z);
				vc = new VD3((x * cos_ax + z0 * sin_ax) / l, z / l, (z0 * cos_ax - x * sin_ax) / l);
				pt = new VD3(ppbuf[3] * cos_ax - ppbuf[4] * sin_ax, ppbuf[2], -ppbuf[4] * cos_ax - ppbuf[3] * sin_ax);
			}
			else {
				// In the physical path, inversion reverses the rotation sense here; below, it
				// turns the result half a turn about Z by negating X and Y.
				if(MirrorInverted)
					sin_ax = -sin_ax;
				// The mirror normal and a point on the mirror are turned about the axis by the
				// mirror angle, and the ray is then reflected in that plane.
				VD3 Normal = VD3Math.RotateVector(ref MirVec, ref AxDir, cos_ax, sin_ax);
				VD3 MirPoint = VD3Math.RotatePoint(ref MirPt, ref AxDir, ref AxPt, cos_ax, sin_ax);
				vc = VD3Math.ReflectVector(ref RDir, ref Normal);
				pt = VD3Math.ReflectPoint(ref RStart, ref Normal, ref MirPoint);
				// Precession rotates about Up by an angle whose sine is MirrorPrec in radians
				// times the cosine of the mirror angle, and rm is the matching cosine. The effect
				// is largest at mirror angle 0 and vanishes at a quarter turn.
				double prec_val = MirrorPrec * Math.PI / (3600.0 * 180.0) * cos_ax;
				double rm = Math.Sqrt(1.0 - prec_val * prec_val);
				vc = VD3Math.RotateVector(ref vc, ref Up, rm, prec_val);
				pt = VD3Math.RotateVector(ref pt, ref Up, rm, prec_val);
				if(MirrorInverted) {
					vc.X = -vc.X;
					vc.Y = -vc.Y;
					pt.X = -pt.X;
					pt.Y = -pt.Y;
				}
			}
		}

		// Рассчитывает одиночную точку для данных растровых координат скана и для заданной дальности
		public void GetSinglePoint(int ax, int ay, double D, out VD3 res)
		{
			// The mirror table is read at the uncorrected mirror angle, the pan table and offset
			// are applied next, and m_ax is added last.
			if(MirrCorr != null)
				ax = ax + MirrorCorrection(ax);
			ay = CorrectAY(ay);
			GetRawPoint(ax + m_ax, ay, D, out res);
		}

		// Расчёт одиночной точки для растровых координат скана
		public void GetRawPoint(int ax, int ay, double D, out VD3 res)
		{
			VD3 dir;
			GetRawRay(ax, ay, out res, out dir);
			res.X += D * dir.X;
			res.Y += D * dir.Y;
			res.Z += D * dir.Z;
		}
		// Расчёт одиночного луча для растровых координат скана
		public void GetRawRay(int ax, int ay, out VD3 pt, out VD3 vc)
		{
			int ayc = ay;
			int axc = ax;
			// The upper 16 bits, read unsigned so that negative angles wrap, pick the row; the
			// lower 16 bits are the blend weight. For example, ax = 0x00018000 gives ind 1 and ofs
			// 32768, the midpoint of rows 1 and 2; ax = −1 gives ind 65535 and leans almost fully
			// on the spare row.
			int ind = (int) ((uint) axc >> 16);
			int ofs = axc & 0xFFFF;
			double x = (VRay[ind, 3] * (65536 - ofs) + VRay[ind + 1, 3] * ofs) * (1.0 / 65536);
			double y = (VRay[ind, 4] * (65536 - ofs) + VRay[ind + 1, 4] * ofs) * (1.0 / 65536);
			double z = (VRay[ind, 5] * (65536 - ofs) + VRay[ind + 1, 5] * ofs) * (1.0 / 65536);
			double prad, pz0, pz, l, cosa, sina;
			// The pan-dependent term is evaluated at the pan reading minus m_ay and m_zpan, with
			// first and second harmonics (2c²−1 = cos 2θ, 2cs = sin 2θ). pz shifts the Y
			// component, and l moves the direction along the mirror rotation.
			if(FourierPan != null) {
				const double seconds = 4.84813681109536E-06;
				prad = MyMath.Cos32(ayc - m_ay - m_zpan);
				pz0 = MyMath.Sin32(ayc - m_ay - m_zpan);
				pz = (prad * FourierPan[0] + pz0 * FourierPan[1] + (2.0 * prad * prad - 1.0) * FourierPan[2] + 2.0 * prad * pz0 * FourierPan[3]) * seconds;
				l = (prad * FourierPan[4] + pz0 * FourierPan[5] + (2.0 * prad * prad - 1.0) * FourierPan[6] + 2.0 * prad * pz0 * FourierPan[7]) * seconds;
				cosa = MyMath.Cos32(axc);
				sina = MyMath.Sin32(axc);
				x += l * cosa;
				y += pz;
				z -= l * sina;
			}
			// The unsigned division by PanEncoderCoeff maps the encoder reading to angle units;
			// for example, a coefficient of 2 turns 0x80000000 into 0x40000000, a quarter turn.
			// PanInverted then reverses the sense.
			ayc = (int) (long) ((uint) ayc / PanEncoderCoeff);
			if(PanInverted)
				ayc = -ayc;
			// Direction and start point are both rotated about Z by the pan angle, and their Z
			// components stay unchanged.
			prad = MyMath.Cos32(ayc);
			pz0 = MyMath.Sin32(ayc);
			pz = -x * pz0 + y * prad;
			l = -x * prad - y * pz0;
			vc = new VD3(pz, l, z);
			x = (VRay[ind, 0] * (65536 - ofs) + VRay[ind + 1, 0] * ofs) * (1.0 / 65536);
			y = (VRay[ind, 1] * (65536 - ofs) + VRay[ind + 1, 1] * ofs) * (1.0 / 65536);
			z = (VRay[ind, 2] * (65536 - ofs) + VRay[ind + 1, 2] * ofs) * (1.0 / 65536);
			pt = new VD3(-x * pz0 + y * prad, -x * prad - y * pz0, z);
		}

		// Определение прохода зеркала и близости к границе прохода
		public bool QWedgesOrder(int ax, int ay, out bool unk)
		{
			// The sign bit of the offset mirror angle tells which half turn the angle is in: true
			// for 0..2^31−1. unk flags angles whose low 31 bits lie within m_DAngErr (2^20 units,
			// about 316 arc-seconds) of either half-turn boundary.
			ax += m_ax;
			int wa = ax & 0x7FFFFFFF;
			unk = (wa <= m_DAngErr || wa >= (0x80000000 - m_DAngErr));
			return (ax >= 0);
		}

		public void ToProj(ref VD3 pt, out VD3 proj)
		{
			proj = pt.ToSpherical();
		}

		public void FromProj(ref VD3 proj, out VD3 pt)
		{
			pt = proj.FromSpherical();
		}

		public IRayDeflector Primary()
		{
			return this;
		}

		public bool GoodPoint(ref VD3 pt)
		{
			// Rejects only points with both X and Z equal to zero, that is, points on the Y axis.
			return ((pt.X != 0) || (pt.Z != 0));
		}

		// переход от координат скана к углам блоков r и i, с учётом поправок
		public void ToAngRI(int ax, int ay, out int aF, out int aS)
		{
			// m_ay is added here whether or not m_haveUPZ is set, while the pan table is applied
			// only when it is.
			if(MirrCorr != null)
				ax += MirrorCorrection(ax);
			if(m_haveUPZ)
				ay += PanCorrection(ay - m_zpan);
			aF = ax + m_ax;
			aS = ay + m_ay;
		}
		public bool RadOnY { get { return false; } }
		public double GetRad(int da, double zdis)
		{
			// The result depends only on da; zdis does not enter.
			return Math.Abs(MyMath.Sin32(da));
		}
		public void SetRMax(double[] BB, double rmax) { }
		public VD3 GetPointByFS(int aFast, int aSlow, double d)
		{
			VD3 res;
			GetRawPoint(aFast, aSlow, d, out res);
			return res;
		}
		public int PanCorrection(int pa)
		{
			// Linear interpolation in a table of LPanCorr segments over a full turn. For example,
			// LPanCorr 20 and a turn fraction of 0.525 give fidx 10.5, so the result is the mean
			// of entries 10 and 11, truncated toward zero.
			if(PanCorr == null || LPanCorr == 0)
				return 0;
			double fidx = SphericalAngle.UnitsToDouble01(pa) * LPanCorr;
			int idx = (int) fidx;
			fidx -= idx;
			return (int) (fidx * PanCorr[idx + 1] + (1 - fidx) * PanCorr[idx]);
		}
		public int MirrorCorrection(int pa)
		{
			if(MirrCorr == null || LMirrCorr == 0)
				return 0;
			// Uses the same interpolation scheme as PanCorrection, over MirrCorr.
			double fidx = SphericalAngle.UnitsToDouble01(pa) * LMirrCorr;
			int idx = (int) fidx;
			fidx -= idx;
			return (int) (fidx * MirrCorr[idx + 1] + (1 - fidx) * MirrCorr[idx]);
		}

		/// <summary>
		/// Converts the point to range and two angles, then solves for both mirror passes. When
		/// both succeed, it keeps the pass whose pan result is nearer _medPan. The result packs
		/// pan, mirror angle and range into X, Y and Z, or is a zero vector when neither pass
		/// succeeds.
		/// </summary>
		public VD3 BackCalc1(VD3 _pt, int _medPan)
		{ // нужен для расчётов, связанных с маркерами
			double ap, am, _d;
			double _u, _v, _z;
			MyMath.ToSphere(_pt.X, _pt.Y, _pt.Z, out _z, out _u, out _v);
			bool ok1 = BackCalc(true, _u, _v, _z, out ap, out am, out _d);
			double ap2, am2, _d2;
			bool ok2 = BackCalc(false, _u, _v, _z, out ap2, out am2, out _d2);
			if(ok1 && ok2) {
				double ch1 = MyMath.IAbs(MyMath.IRound(ap) - _medPan);
				double ch2 = MyMath.IAbs(MyMath.IRound(ap2) - _medPan);
				if(ch1 < ch2)
					ok2 = false;
				else
					ok1 = false;
			}
			if(ok1)
				return new VD3(ap, am, _d);
			if(ok2)
				return new VD3(ap2, am2, _d2);
			return new VD3();
		}

		public bool BackCalc(bool pass, double u, double v, double z, out double ap, out double am, out double _d)
		{
			// MidA is half a turn, 2^31 units, and targets nearer than 10000 are rejected. The
			// target's zenith distance dt is compared with that of the ray at a reference mirror
			// angle (MidA above the horizon, 0 below). If dt is smaller, this pass cannot reach
			// the target.
			double MidA = 2147483648.0;
			double u1 = u, v1 = v;
			ap = am = _d = 0;
			if (z < 10000)
				return false;
			int amv = 0;
			VD3 pt;
			if(v1 > 0) {
				double dt = Math.PI / 2 - v1;
				GetRawPoint((int) MidA, 0, z, out pt);
				double z0 = MyMath.pyth(pt.X, pt.Y);
				double dth = Math.PI / 2 - Math.Atan2(pt.Z, z0);
				if(dt < dth)
					return false;
				// The offset from the reference angle is sqrt(dt² − dth²), placed before or after
				// it depending on pass. For example, dt 0.5 and dth 0.3 rad give 0.4 rad, about
				// 2.73e8 units.
				dth = Math.Sqrt(dt * dt - dth * dth);
				if(pass)
					amv = MyMath.IRound(MidA - dth * UnitsPerRadian);
				else
					amv = MyMath.IRound(MidA + dth * UnitsPerRadian);
			}
			else {
				double dt = v1 + Math.PI / 2;
				GetRawPoint(0, 0, z, out pt);
				double z0 = MyMath.pyth(pt.X, pt.Y);
				double dth = Math.PI / 2 + Math.Atan2(pt.Z, z0);
				if(dt < dth)
					return false;
				dth = Math.Sqrt(dt * dt - dth * dth);
				if(pass)
					amv = MyMath.IRound(dth * UnitsPerRadian);
				else
					amv = MyMath.IRound(2.0 * MidA - dth * UnitsPerRadian);
			}
			double _n = z;
			// The pan start is the azimuth in units; the second pass looks half a turn away, and
			// inversion flips the sign to match GetRawRay.
			int apv = MyMath.IRound(u1 * UnitsPerRadian);
			if(!pass)
				apv += MyMath.IRound(MidA);
			if(PanInverted)
				apv = -apv;
			double dpa = 0;
			double dma = 0;
			// Up to 21 correction steps. Each step nudges the range by the distance error,
			// converts the elevation and azimuth errors to units (azimuth wrapped by RFraction
			// over 2π) and subtracts them. The loop stops once both steps are under 3000 units,
			// about 0.9 arc-second, and true is returned after the loop in either case.
			for(int j = 0; j <= 20; j++) {
				GetRawPoint(amv, apv, _n, out pt);
				double z0 = MyMath.pyth(pt.X, pt.Y);
				double dtb = MyMath.pyth(z0, pt.Z);
				_n += z - dtb;
				double dthx = Math.Atan2(pt.Z, z0);
				dma = dthx - v;
				double dpd = Math.Atan2(pt.X, pt.Y);
				dpa = MyMath.RFraction(dpd - u, 2 * Math.PI);
				int dax = (int) ((pass ? dma : -dma) * UnitsPerRadian);
				int dch = (int) ((PanInverted ? -dpa : dpa) * UnitsPerRadian);
				amv -= dax;
				apv -= dch;
				const int ePsBc = 3000; // Precision
				if(dax < ePsBc && dax > -ePsBc && dch < ePsBc && dch > -ePsBc)
					break;
			}
			_d = _n;
			ap = apv;
			am = amv;
			ap = MyMath.IRound(ap);
//  Рассчитанные углы ap и am округляются (ограничение точности контроллера, записывающего данные)
//  Повторный расчёт для этих округленных углов даст несколько другие координаты (например, dtb изменится).
//  Добиваемся того, чтобы dtb и z совпадали
			GetRawPoint(amv, apv, _d, out pt);
			_d += z - pt.Dist();
			return true;
		}

		private int CorrectAY(int ay)
		{
			if(!m_haveUPZ)
				return ay;
			// The pan table is read at ay − m_zpan, and m_ay is then added.
			return ay + PanCorrection(ay - m_zpan) + m_ay;
		}

		// Создаёт копию с применёнными поправками
		public SphericalRayDeflector Correct(SphericalRICorr corr)
		{
			SphericalRayDeflector res = Copy();
			res.AX += MyMath.IRound(corr.AX);
			res.PanEncoderCoeff += corr.PanCorr;
			// With Fourier increments, the model stays in Fourier form and the physical mirror
			// fields are left unchanged; otherwise only the physical fields change. A missing
			// Fourier array starts as 25 zeros.
			if(corr.Fourier != null) {
				if(res.Fourier == null)
					res.Fourier = new double[5 * FOURIER_LENGTH];
				for(int i = 0; i < 5 * FOURIER_LENGTH && i < corr.Fourier.Length; i++)
					res.Fourier[i] += corr.Fourier[i];
				if(corr.FourierPan != null) {
					if(res.FourierPan == null)
						res.FourierPan = new double[8];
					// GetRawRay evaluates FourierPan at θ' = θ − φ with φ = m_ay + m_zpan, while
					// the increments are given for θ. Because a·cos θ + b·sin θ = (a·cos φ + b·sin
					// φ)·cos θ' + (b·cos φ − a·sin φ)·sin θ', each cos/sin pair is rotated by φ,
					// and by 2φ for the second harmonic.
					double cos1 = MyMath.Cos32(m_ay + m_zpan);
					double sin1 = MyMath.Sin32(m_ay + m_zpan);
					double cos2 = MyMath.Cos32(2 * (m_ay + m_zpan));
					double sin2 = MyMath.Sin32(2 * (m_ay + m_zpan));
					for(int i = 0; i < 8; i += 4) {
						res.FourierPan[i] += corr.FourierPan[i] * cos1 + corr.FourierPan[i + 1] * sin1;
						res.FourierPan[i + 1] += corr.FourierPan[i + 1] * cos1 - corr.FourierPan[i] * sin1;
						res.FourierPan[i + 2] += corr.FourierPan[i + 2] * cos2 + corr.FourierPan[i + 3] * sin2;
						res.FourierPan[i + 3] += corr.FourierPan[i + 3] * cos2 - corr.FourierPan[i + 2] * sin2;
					}
				}
			}
			else {
				res.MirrorAngle += corr.MA;
				res.MirrorAxisAngle += corr.MAA;
				res.RayDirX += corr.RDX;
				res.RayDirY += corr.RDY;
				res.MirrorPos += corr.MirrorPos;
				res.MirrorPrec += corr.MirrorPrec;
				res.RayShiftX += corr.RSX;
				res.RayShiftY += corr.RSY;
				res.MirrorAxisShift += corr.MAS;
			}
			if(corr.DPan != null) {
				bool haveDPan = false;
				foreach(double dp in corr.DPan)
					if(dp != 0)
						haveDPan = true;
				if(haveDPan) {
					// A zero-length pan table is replaced by 20 segments plus the wrap entry.
					if(res.LPanCorr == 0) {
						res.LPanCorr = 20;
						res.PanCorr = new int[res.LPanCorr + 1];
					}
					LogWin.Default.LogMaint.WriteLine("Correct DPan: res.m_ay={0}, res.m_zpan={1}", res.m_ay, res.m_zpan);
					for(int i = 0; i <= res.LPanCorr; i++) {
						double sum = 0;
						// The angle of entry i is its table position plus the pan offset as a
						// fraction of a turn. DPan holds cos/sin pairs for harmonics 1, 2, 3…, and
						// the arc-second sum is converted to units. The last entry gets the same
						// increment as entry 0 because every harmonic repeats after a full turn.
						double ang = ((double) i / res.LPanCorr + (res.m_ay + res.m_zpan) / 4294967296.0) * 2 * Math.PI;
						for(int h = 0; h < corr.DPan.Length / 2; h++)
							sum += (corr.DPan[2 * h] * Math.Cos(ang * (h + 1)) + corr.DPan[2 * h + 1] * Math.Sin(ang * (h + 1))) * UnitsPerSecond;
						res.PanCorr[i] += MyMath.Round(sum);
					}
				}
			}
			// The table is rebuilt last so that it reflects every change above.
			res.InitAngles();
			return res;
		}

		public void Close()
		{
			// Allocates the table, including the spare wrap row, and fills it from the current
			// parameters.
			VRay = new double[65536 + 1,6];
			InitAngles();
		}

		public void SetAX(double val)
		{
			// Converts arc-seconds to angle units: one arc-second is 2^32/1296000 ≈ 3314 units.
			m_ax = MyMath.IRound(val * UnitsPerSecond);
		}

		public void SetEncoderCoeff(double val)
		{
			PanEncoderCoeff = val;
		}

		public void SetMarkerAngles(int[] val)
		{
			MarkerAngles = (int[]) val.Clone();
		}

		public void SetFourier(double[] four)
		{
			if(four == null) {
				Fourier = null;
				return;
			}
			Fourier = (double[]) four.Clone();
		}
		public void SetFourierPan(double[] four)
		{
			if(four == null) {
				FourierPan = null;
				return;
			}
			FourierPan = (double[]) four.Clone();
		}

		public void SetMirror(double maa, double mas, double ma, double mp, double rdx, double rdy, double rsx, double rsy, double mpr)
		{
			MirrorAngle = ma;
			MirrorAxisAngle = maa;
			MirrorAxisShift = mas;
			MirrorPos = mp;
			RayDirX = rdx;
			RayDirY = rdy;
			RayShiftX = rsx;
			RayShiftY = rsy;
			MirrorPrec = mpr;
		}

		public void SetPanInverted(bool val, bool mval)
		{
			PanInverted = val;
			MirrorInverted = mval;
		}

		public void SetMirrCorrTable(int lv, int[] v)
		{
			// v holds lv segment values in arc-seconds and needs at least lv entries; entry lv
			// repeats entry 0 for interpolation across the wrap. With lv 0, LMirrCorr is 0, so
			// MirrorCorrection returns 0.
			MirrCorr = new int[lv + 1];
			for(int i = 0; i < lv; i++)
				MirrCorr[i] = MyMath.IRound(v[i] * UnitsPerSecond);
			MirrCorr[lv] = MirrCorr[0];
			LMirrCorr = lv;
		}

		public void SetPanCorrTable(int lv, int[] v)
		{
			// Uses the same layout as SetMirrCorrTable.
			PanCorr = new int[lv + 1];
			for(int i = 0; i < lv; i++)
				PanCorr[i] = MyMath.IRound(v[i] * UnitsPerSecond);
			PanCorr[lv] = PanCorr[0];
			LPanCorr = lv;
		}
		public void SetNPulses(int _npPan, int _npMirr)
		{
			NPanPulses = _npPan;
			NMirrorPulses = _npMirr;
		}
		/// <summary>
		/// Задаёт маски "исключающего или" для каналов сканера
		/// </summary>
		/// <param name="_PanXorFlag">Маска для канала панорамирования</param>
		/// <param name="_MirrorXorFlag">Маска для канала зеркала</param>
		public void SetXorFlags(int _PanXorFlag, int _MirrorXorFlag)
		{
			PanXorFlag = _PanXorFlag;
			MirrorXorFlag = _MirrorXorFlag;
		}
		public double GetAX()
		{
			return m_ax / UnitsPerSecond;
		}
		public bool HavePanZero()
		{
			return false;
		}
		public double GetAY()
		{
			return 0;
		}

		public int[] GetMirrCorrTable()
		{
			if(LMirrCorr == 0 || MirrCorr == null)
				return null;
			// Values come back in whole arc-seconds, without the wrap entry.
			int[] res = new int[LMirrCorr];
			for(int i = 0; i < LMirrCorr; i++)
				res[i] = MyMath.IRound(MirrCorr[i] / UnitsPerSecond);
			return res;
		}

		public int[] GetPanCorrTable()
		{
			if(LPanCorr == 0 || PanCorr == null)
				return null;
			int[] res = new int[LPanCorr];
			for(int i = 0; i < LPanCorr; i++)
				res[i] = MyMath.IRound(PanCorr[i] / UnitsPerSecond);
			return res;
		}
		public int[] GetMarkerAngles()
		{
			return MarkerAngles;
		}
		public bool IsPanInverted()
		{
			return PanInverted;
		}
		public bool IsMirrorInverted()
		{
			return MirrorInverted;
		}
		public double VAspect() { return 1.0; }
		public double HAspect() { return 1.0; }

		public void GetRay(int x, int y, out VD3 pt, out VD3 vc)
		{
			// The inputs are taken with offsets already included: the tables are read at the angle
			// minus m_ax, or minus m_zpan and m_ay, and no offset is added before GetRawRay.
			if(m_haveUPZ)
				y += PanCorrection(y - m_zpan - m_ay);
			if(MirrCorr != null)
				x += MirrorCorrection(x - m_ax);
			GetRawRay(x, y, out pt, out vc);
		}

		public GeomRepr GetGeomParameters()
		{
			// Only the Fourier parameters, the pan table and m_ax feed GeomRepr.
			return new GeomRepr(Fourier, PanCorr, LPanCorr, m_ax);
		}
		private const int FOURIER_LENGTH = 5;
		private const double UnitsPerSecond = 4294967296.0 / 1296000; // единиц угла на угловую секунду
		private const double UnitsPerRadian = 4294967296.0 / (2 * Math.PI); // единиц угла на радиан
		/// <summary>
		/// Scratch space for the five evaluated parameters of the Fourier path, overwritten on each
		/// call.
		/// </summary>
		private double[] ppbuf = new double[FOURIER_LENGTH];
		private const double m_DAngErr = 1 << 20;
	}

	// Параметры геометрии - выделены в отдельный класс
	public class GeomRepr
	{
		/// <summary>
		/// Arr holds 22 values in the order of Names; the properties are named views of the first
		/// 21.
		/// </summary>
		private const int LArr = 22;
		public double[] Arr;

		public double BeamOffsetN { get { return Arr[0]; } }
		public double BeamOffsetZ { get { return Arr[1]; } }
		public double TransitOffset { get { return Arr[2]; } }
		public double MirrorOffset { get { return Arr[3]; } }
		public double BirdBath { get { return Arr[4]; } }
		public double MarkerPos { get { return Arr[5]; } }
		public double VerticalIndexOffset { get { return Arr[6]; } }

		public double BeamTiltN { get { return Arr[7]; } }
		public double BeamTiltZ { get { return Arr[8]; } }
		public double TransitTilt { get { return Arr[9]; } }
		public double MirrorTilt { get { return Arr[10]; } }

		public double HEncX1 { get { return Arr[11]; } }
		public double HEncY1 { get { return Arr[12]; } }
		public double HEncX2 { get { return Arr[13]; } }
		public double HEncY2 { get { return Arr[14]; } }
		public double HEncX3 { get { return Arr[15]; } }
		public double HEncY3 { get { return Arr[16]; } }

		public double VEncX2 { get { return Arr[17]; } }
		public double VEncY2 { get { return Arr[18]; } }

		public double Contr1 { get { return Arr[19]; } }
		public double Contr2 { get { return Arr[20]; } }

		public GeomRepr()
		{
			Arr = new double[LArr];
		}

		public GeomRepr(double[] _FP, int[] _PanCorr, int _lPanCorr, int _ax)
		{
			// Units is 1296000/2^32, the inverse of UnitsPerSecond, so _ax and the table entries
			// come out in arc-seconds.
			const double Units = 0.00030174851417541504; // угловых секунд на единицу угла
			const double dw = 2.0 * Math.PI;
			Arr = new double[LArr];
			if(_FP != null) {
				// _FP follows the Fourier layout, index 5·parameter + term. For example, _FP[5] is
				// the constant term of parameter 1, and Arr[6] adds m_ax in arc-seconds to it.
				Arr[0] = _FP[16] - _FP[22];
				Arr[1] = -_FP[17];
				Arr[2] = -_FP[22];
				Arr[3] = -_FP[10];
				Arr[4] = _FP[20];
				Arr[5] = 0;
				Arr[6] = _FP[5] + (double) _ax * Units;
				Arr[7] = _FP[6];
				Arr[8] = -_FP[7];
				Arr[9] = _FP[7] + _FP[1];
				Arr[10] = _FP[0];
				Arr[17] = _FP[8];
				Arr[18] = _FP[9];
				Arr[19] = _FP[3];
				Arr[20] = _FP[4];
				Arr[21] = _FP[1];
			}
			// Harmonics 1–3 of the pan table are taken by discrete Fourier sums over its entries,
			// excluding the wrap entry. They are scaled by 2/L and to arc-seconds, and go into the
			// cos/sin slots 11–16.
			if(_PanCorr != null) {
				double panDw = dw / _lPanCorr;
				double crf = Units * 2 / _lPanCorr;
				for(int i = 0; i < _lPanCorr; i++) {
					for(int j = 1; j <= 3; j++) {
						Arr[9 + 2 * j] += _PanCorr[i] * Math.Cos(i * j * panDw) * crf;
						Arr[10 + 2 * j] += _PanCorr[i] * Math.Sin(i * j * panDw) * crf;
					}
				}
			}
		}

		public void AddZPh(double _zph)
		{
			Arr[4] += _zph;
		}

		public void SetMarkerPos(double _mpos)
		{
			// The marker position is relative to Arr[4], so AddZPh must run first for its shift to
			// be included.
			Arr[5] = Arr[4] + _mpos;
		}

		public GeomRepr Diff(GeomRepr _arg)
		{
			// Element-wise difference, this minus _arg.
			GeomRepr res = new GeomRepr();
			for(int i = 0; i < LArr; i++)
				res.Arr[i] = Arr[i] - _arg.Arr[i];
			return res;
		}

		public string GetText(string sep)
		{
			string res = "";
			string sp = "";
			foreach(double rr in Arr) {
				// Each value is written with two decimals through InvDouble, separated by sep, in
				// the same order as GetNames.
				res += sp + InvDouble.toString(rr, "F2");
				sp = sep;
			}
			return res;
		}

		/// <summary>
		/// Column headers that match Arr index by index.
		/// </summary>
		public static string[] Names = {
			"BeamOffsetN",
			"BeamOffsetZ",
			"TransitOffset",
			"MirrorOffset",
			"BirdBath",
			"MarkerPos",
			"VerticalIndexOffset",
			"BeamTiltN",
			"BeamTiltZ",
			"TransitTilt",
			"2*MirrorTilt",
			"HEncX1",
			"HEncY1",
			"HEncX2",
			"HEncY2",
			"HEncX3",
			"HEncY3",
			"VEncX2",
			"VEncY2",
			"dH(cos(2*V))",
			"dH(sin(2*V))",
			"BeamVsPanZ"
		};

		public static string GetNames(string sep)
		{
			string res = "";
			string sp = "";
			foreach(string nm in Names) {
				res += sp + nm;
				sp = sep;
			}
			return res;
		}
	}

	/// <summary>
	/// Holds the increments that SphericalRayDeflector.Correct applies. AX is rounded and added to
	/// the mirror offset in angle units, the other angular fields add to arc-second parameters, and
	/// DPan is read as cos/sin pairs, harmonic h+1 at indices 2h and 2h+1.
	/// </summary>
	public class SphericalRICorr
	{
		public double AX; // поправка по дуге (нужна для пересчёта углов маркеров)
		public double R;
		public double MA; // поворот плоскости зеркала вокруг оси вращения
		public double MAA; // наклон оси вращения зеркала
		public double RDX; // наклон луча в плоскости панорамирования
		public double RDY; // наклон луча в поперечной плоскости
		public double PanCorr; // поправка к коэффициенту передачи энкодера панорамирования
		public double MirrorPos; // координата источника по лучу
		public double MirrorPrec; // прецессия зеркала
		public double RSX; // сдвиг источника луча в сторону панорамирования
		public double RSY; // сдвиг источника луча в сторону поперечной плоскости
		public double MAS; // сдвиг оси вращения зеркала в сторону падения луча
		public double[] DPan = new double[6]; // 3 гармоники поправки панорамирования
		public double[] Fourier; // поправки к параметрам ряда Фурье для луча
		public double[] FourierPan; // поправки к параметрам луча по углу панорамирования (cos, sin, cos2, sin2)
		public DistDistCorrStruct DDCorr;
	}
}
