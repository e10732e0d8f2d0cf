/*
 * Builds an express-view picture of amplitudes. SetParam must run first: it lays out a grid with
 * columns from astart to aend and rows from asupport to atop, and a pad holding the amplitude
 * array. For each point whose angle lies in the range bounded by the support angle and its
 * negative, Process maps the angles to a grid cell and stores the main channel's amplitude there,
 * so a later point overwrites an earlier one. DoClose then passes the array to
 * MFCreatePartRSP.FillHorZeroes.
 */
using System;
using melvania.CorrLib;
using melvania.processing.mflib.common;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.processing.mflib.work
{
  public class MFCalcEV:MFProcessPoint
  {
    RSPadM m_rsp;
    MemS m_A;
    RayInfoEx m_conf;
    ScanPicCS m_cs;
    int[] m_RetAngle;
    int m_mainfr;
    int m_bottom;

    public MFCalcEV(RayInfoEx conf) {
      m_conf = conf;
      m_RetAngle = new int[3];
    }

    public override void SetNPass(int np)
    {
    }

    public override bool WantSect(C3DSectHeader head)
    {
      return true;
    }

    /// <summary>
    /// If the angle is outside the range, returns 0 followed by the range bounds; otherwise returns
    /// -1. The same array is returned on every call.
    /// </summary>
    public override int[] NextAngle(int[] val)
    {
      if (!AngleMath.AngleInside(val[0],m_bottom,-m_bottom)) {
        m_RetAngle[0] = 0;
        m_RetAngle[1] = m_bottom;
        m_RetAngle[2] = -m_bottom;
        return m_RetAngle;
      }
      m_RetAngle[0] = -1;
      return m_RetAngle;
    }

    public override void Process(AmpDistPT[] pt, int ax, int ay, bool qjmp, out bool wantIt)
    {
      if (!AngleMath.AngleInside(ax, m_bottom, -m_bottom)) {
        wantIt = false;
        return;
      }
      wantIt = true;
      int nx, ny;
      // GetXY takes the angles in (ay, ax) order; points that fall off the grid are accepted but
      // not stored.
      bool inside = m_cs.GetXY(ay, ax, out nx, out ny);
      if (inside) {
        short amp = (short)pt[m_mainfr].Amp;
				if (amp < 0) {
					throw new Exception("Error: Negative amplitude in Express View");
				}
				m_A[nx, ny] = amp;
      }
    }

    public override void DoClose()
    {
      MFCreatePartRSP.FillHorZeroes(m_A, m_A.NX, m_A.NY);
    }

    /// <summary>
    /// Create and fill a pad for future contaminated points
    /// </summary>
    public IScanPicCS SetParam(int finpmain, int EVResolution, int asupport, int atop, double astart, double aend)
    {
      m_mainfr = finpmain;
      m_bottom = asupport;
      // N Columns to the right of 90 deg
      int nr = (int)((uint)(aend - astart) / (uint)EVResolution);
      // Plus 16 columns to avoid errors when view is manually widened
      int nextra = 16;
      // Plus N columns to the left
      int nx = 2 * nr + nextra;
      // For the columns above, a span aend - astart of 1000 at resolution 10 gives nr = 100, nx =
      // 216 and XH1 = 116; the span is truncated through uint.
      int ny = (atop - asupport) / EVResolution;
      int a0 = MyMath.IRound(astart);
      // With an inverted pan, the x origin is the negated end angle instead of the start angle.
      if (m_conf.Deflector.IsPanInverted()) {
        a0 = -MyMath.IRound(aend);
      }
      m_cs = new ScanPicCS();
      m_cs.SetRays(m_conf.Deflector);
      m_cs.NX = nx;
      m_cs.NY = ny;
      m_cs.NX0 = m_cs.NX1 = nr;
      m_cs.XH1 = nr + nextra;
      m_cs.x0 = m_cs.x1 = a0;
      m_cs.y0 = asupport;
      m_cs.dx = m_cs.dy = EVResolution;
      // The pad spans the whole grid; bed A receives the amplitudes in Process, and a Mask bed is
      // added alongside it.
      m_rsp = new RSPadM(m_cs.GridRect);
      m_rsp.AddBedS("A");
      m_A = (MemS)m_rsp.GetBedArray("A");
      m_rsp.AddBedB("Mask");
      return m_cs;
    }

    public RSPadCS GetRSPad()
    {
      return new RSPadCS(m_rsp, m_cs);
    }
    
    public override void Abort()
    {
    }
  }
}
