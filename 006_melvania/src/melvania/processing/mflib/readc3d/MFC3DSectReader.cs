/*
 * Decodes one section of an aggregate stream into a flat integer array of timed samples, one
 * sample per point, holding 4 values per frequency channel and a pair of values per encoder.
 * ReadInfo must run first: it checks the header, sets the point, channel and encoder counts, and
 * builds the difference decoders from the descriptor words. The first ReadPoint or ReadAllPoints
 * call then decodes the whole body once through those decoders. When error fixing is requested,
 * points are split into segments at time jumps, short segments are dropped, and each encoder's
 * pulses are turned into angles and interpolated to every point's time. Error counts collect in
 * the static MFReadStatistics counters.
 */
using System;
using melvania.processing.mflib.common;
using melvania.lib.Gen;
using norlania.lib.math;

namespace melvania.processing.mflib.readc3d
{
  public class MFC3DSectReader:IC3DSectReader
  {
    private static int __nemt = 0;
    /// <summary>
    /// Counts the fewer-than-two-pulses log messages across all instances, so that at most 100 are
    /// written.
    /// </summary>
    private static int __ncnt = 0;
    private MFC3DFile m_src;
    /// <summary>
    /// Starts as the total section length; ReadInfo subtracts the header, so afterwards it holds
    /// the byte length of the encoded point body.
    /// </summary>
    private int m_sectlen;
    private DynamicIntArray m_buf;
    /// <summary>
    /// Decoded points, m_ptlen ints each: the time, then SX, SY, BX, BY for each channel, then one
    /// pair per encoder. Before fixing, a pair is (time offset, raw pulses), and a first slot of -1
    /// means no reading. After FixAngles, a pair is (interpolated angle, 0).
    /// </summary>
    int[] m_pts;
    int[] m_nextpoint;
    int m_ptlen;
    int m_curpt;
    int m_NPt;
    int m_NConv;
    int m_NEnc;
    int[] m_NPulses;
    /// <summary>
    /// Number of points kept, which is smaller than m_NPt when time-error segments are dropped.
    /// </summary>
    int m_ActPt;
    int m_SType;
    int m_PanStart;
    int m_PanEnd;
    /// <summary>
    /// With the defaults 400 and 0.5 and no absolute delay, _FixAngles uses a delay of 200; a tag 4
    /// header overrides the window length.
    /// </summary>
    int m_WindowLength = 400;
    double m_delayCf = 0.5;
    double m_delayAbs;
    ReadD2 m_RTime;
    ReadPoints[] m_RPoints;
    ReadAngles[] m_RAngles;
    /// <summary>
    /// Mask for the valid bits of each decoded encoder time offset; the all-ones value and the
    /// value one below it act as no-reading markers.
    /// </summary>
    int m_angtmask;

    public MFC3DSectReader(MFC3DFile src, int sectlen, DynamicIntArray buf)
    {
      m_src = src;
      m_sectlen = sectlen;
      m_buf = buf;
      m_pts = null;
    }

    /// <summary>
    /// Sets the delay used in _FixAngles as _abs + window length * _cf, so it only affects points
    /// decoded after this call.
    /// </summary>
    public void SetDelay(double _abs, double _cf) {
      m_delayCf = _cf;
      m_delayAbs = _abs;
    }

    public C3DSectHeader ReadInfo()
    {
      // The fixed part is five ints: tag, header length, point count, channel count and encoder
      // count, read in machine byte order through the pointer.
      byte[] b = m_src.ReadSect(20);
      if (b == null || b.Length < 20) {
        throw new Exception("Unsupported header format in Aggregate Stream: header too short");
      }
      int wr, sectlen;
      unsafe {
        fixed (byte* a = b) {
          wr = *(int*)a;
          sectlen = *(int*)(a + 4);
          m_NPt = *(int*)(a + 8);
          m_NConv = *(int*)(a + 12);
          m_NEnc = *(int*)(a + 16);
        }
      }
      bool ok = false;
      // Default for VarCprRead.NPORT, kept when the header has no such word (tags below 3).
      int coref = 64;
			switch (wr) {
			case 1:
				// Each tag has its own header length, checked in long arithmetic so that a huge
				// encoder count cannot wrap to a matching value. For example, tag 2 with two
				// encoders needs 36 + 24 = 60, which leaves 12 ints after the fixed part: 2 pulse
				// counts, 5 pan words and 5 descriptors. An unknown tag leaves ok false.
				ok = sectlen == 32 + 4L * m_NEnc;
				break;
			case 2:
				ok = sectlen == 36 + 12L * m_NEnc;
				break;
			case 3:
				ok = sectlen == 40 + 12L * m_NEnc;
				break;
			case 4:
			  ok = sectlen == 44 + 12L * m_NEnc;
			  break;
			}
			ok = ok && m_NEnc >= 0 && m_NConv >= 0 && m_NPt >= 0;
			if (!ok) {
				throw new Exception(string.Format("Unsupported header format in Aggregate Stream: tag={0}, len={1}",wr,sectlen));
			}
      // The remaining sectlen - 12 bytes follow the 20 already read, so the header takes sectlen +
      // 8 bytes in all, and that amount is taken off m_sectlen below.
      b = m_src.ContReadSect(sectlen - 12);
      if (b == null || b.Length < sectlen - 12) {
        throw new Exception(string.Format("Unsupported header format in Aggregate Stream: tag={0}, len={1}",wr,sectlen));
      }
      m_sectlen -= sectlen + 8;
      unsafe {
        fixed (byte* a = b) {
          int* w0 = (int*)a;
          // The optional words come first: the window length for tag 4 and above, then the port
          // value for tag 3 and above. w0 is advanced past them, so the later indices start at the
          // pulse counts.
          if (wr >= 4) {
            m_WindowLength = *w0++;
          }
          if (wr >= 3) {
            coref = *w0++;
          }
          // Written to a static field, so the value is shared by every reader.
          VarCprRead.NPORT = coref;
          m_NPulses = new int[m_NEnc];
          for (int i = 0; i < m_NEnc; i++) {
            m_NPulses[i] = w0[i];
          }
          int wr0 = m_NEnc;
          m_SType = -1;
          // Tags above 1 insert 2 * NEnc + 1 words after the pulse counts: the first is the
          // section type, the fourth and fifth are the pan start and end. Tag 1 leaves the type at
          // -1 and the pan fields unset.
          if (wr != 1) {
            m_SType = w0[wr0];
            m_PanStart = w0[wr0 + 3];
            m_PanEnd = w0[wr0 + 4];
            wr0 += 2 * m_NEnc + 1;
          }
          // Each descriptor word packs a parameter in its low byte, a left shift in the next byte
          // and another parameter in its top 16 bits; the time decoder ignores the shift byte and
          // uses 0.
          m_RTime = new ReadD2(w0[wr0] & 0xff, 0, w0[wr0] >> 16);
          m_RPoints = new ReadPoints[m_NConv];
          // All channels share one pair of descriptor words and all encoders share another pair,
          // but each gets its own decoder objects, because each decoder keeps its own prediction
          // state.
          for (int i = 0; i < m_NConv; i++) {
            m_RPoints[i] = new ReadPoints(w0[wr0+1],w0[wr0+2]);
          }
          m_RAngles = new ReadAngles[m_NEnc];
          for (int i = 0; i < m_NEnc; i++) {
            m_RAngles[i] = new ReadAngles(w0[wr0+3],w0[wr0+4]);
          }
          // The low byte of the angle-time descriptor is the bit count and the next byte is the
          // shift. With 10 and 2 the mask is ((1 << 10) - 1) << 2 = 0xFFC, because subtraction
          // binds tighter than shift.
          m_angtmask = (1 << (w0[wr0 + 3] & 0xff)) - 1 << ((w0[wr0 + 3] >> 8) & 0xff);
        }
      }
      // The pan limits are scaled by encoder 1's pulse count into fractions of a turn times 2^32,
      // the same angle units that _FixAngles produces.
      return new C3DSectHeader() { NEnc = m_NEnc, NFreq = m_NConv, PanStart = (((long)m_PanStart)<<32)/m_NPulses[1], PanEnd = (((long)m_PanEnd)<<32)/m_NPulses[1]};
    }

    /// <summary>
    /// Returns the next kept point without its time: the 4 * NConv channel values, then the first
    /// slot of each encoder pair. Returns null once all m_ActPt points have been returned. The same
    /// array is reused on every call, and decoding from here never fixes angles.
    /// </summary>
    public int[] ReadPoint()
    {
      if (m_pts == null) {
        ReadAllPoints(false);
      }
      if (m_curpt == m_ActPt) {
        return null;
      }
      // The + 1 skips the point's time word.
      int pos = m_curpt * m_ptlen + 1;
      for(int i = 0;i<4 * m_NConv;i++)
        m_nextpoint[i] = m_pts[pos + i];
      int j = 4 * m_NConv;
      for (int i = 0; i < m_NEnc; i++) {
        m_nextpoint[i + j] = m_pts[pos + j + 2 * i];
      }
      m_curpt++;
      return m_nextpoint;
    }

    /// <summary>
    /// Returns the whole decoded buffer with its stride and its kept point count. Only the first
    /// decoding call decides whether errors are fixed; later calls return the same buffer whatever
    /// chtime is.
    /// </summary>
    public int ReadAllPoints(out int[] res, out int wpt, bool chtime, AddTilt adt)
    { // chtime indicates will fix reading errors
      if (m_pts == null) {
        ReadAllPoints(chtime);
      }
      res = m_pts;
      wpt = 1 + 4 * m_NConv + 2 * m_NEnc;
      return m_ActPt;
    }

    /// <summary>
    /// Decodes every point in stream order, because each decoder predicts from its own previous
    /// values. The values of points in a segment that is later dropped are still read, so the
    /// decoders stay in step with the bit stream.
    /// </summary>
    private void ReadAllPoints(bool chtime)
    {
      string strt = "";
      int ndt = 0;
      m_ptlen = 1 + 4 * m_NConv + 2 * m_NEnc;
      m_nextpoint = new int[m_ptlen];
      m_curpt = 0;
      int nword = m_ptlen * m_NPt;
      m_pts = m_buf.getArray(nword);
      byte[] _b = m_src.ContReadSect(m_sectlen);
      BitStream br = new BitStream(_b, 0, m_sectlen);
      m_ActPt = 0;
      int cactpt = 0;
      for (int pt = 0; pt < m_NPt; pt++) {
        int pos = m_ptlen * m_ActPt;
        int t = m_RTime.Read(br);
        // cactpt is the start of the current segment; the first point of a segment has no earlier
        // point to check against.
        if (m_ActPt != cactpt) {
          int dt = ((t - m_pts[pos - m_ptlen]) << 1);
          // The doubled difference must lie in 1..2047, so the raw step must be 1 to 1023. A
          // previous time of 5000 with t = 5300 gives 600 and passes; t = 4990 gives -20 and is a
          // time error.
          if (dt <= 0 || dt >= 2048) {
            MFReadStatistics.TimeErrSegments++;
            // With chtime, a segment shorter than 200 points is dropped by rewinding the write
            // position to its start. Otherwise the break is kept and a new segment begins at this
            // point.
            if (chtime && m_ActPt - cactpt < 200) {
              MFReadStatistics.TimeErrors += m_ActPt - cactpt;
              m_ActPt = cactpt;
              pos = m_ptlen * m_ActPt;
            }
            else {
              cactpt = m_ActPt;
            }
            
          }
        }
        
        m_pts[pos] = t;
        for (int j = 0; j < m_NConv; j++) {
          ReadPoints x = m_RPoints[j];
          m_pts[pos + 4 * j + 1] = x.CSX.Read(br);
          m_pts[pos + 4 * j + 2] = x.CSY.Read(br);
          m_pts[pos + 4 * j + 3] = x.CBX.Read(br);
          m_pts[pos + 4 * j + 4] = x.CBY.Read(br);
        }
        pos += 4 * m_NConv + 1;
        for (int j = 0; j < m_NEnc; j++) {
          // An all-ones time offset means no reading, and the pulse decoder is skipped for this
          // encoder.
          int tout = m_RAngles[j].CTime.Read(br) & m_angtmask;
          if (tout == m_angtmask) {
            m_pts[pos + 2 * j] = -1;
            continue;
          }
          int angle = m_RAngles[j].CPulses.Read(br);
          // An offset of mask - 1, or a zero pulse count, still consumes the pulse value but is
          // stored as no reading.
          if (tout == m_angtmask - 1||angle == 0) {
            m_pts[pos + 2 * j] = -1;
          }
          else {
            m_pts[pos + 2 * j] = tout;
            m_pts[pos + 2 * j + 1] = angle;
          }
          if (j == 1 && ndt < 4) { 
            strt += string.Format("({0}->{1},{2})",pt,angle,tout);
            ndt++;
          }
        }
        m_ActPt++;
      }
      // The last segment is also dropped when it is shorter than 200 points.
      if (chtime && m_ActPt - cactpt < 200) {
        m_ActPt = cactpt;
      }
      if (chtime && m_ActPt > 0) {
        FixAngles(m_pts, m_ActPt, m_NConv, m_NEnc, m_NPulses);
      }
    }

    // not used anymore
    private void FillAngles(long[] res)
    {
      int agloff = 1 + 4*m_NConv;
      for (int i = 0; i < m_NEnc; i++) {
        long val = m_pts[agloff + 2 * i];
        res[2 * i] = val;
        for (int pt = 1; pt < m_ActPt; pt++) {
          val += (int)(m_pts[m_ptlen * pt + agloff + 2 * i] - val);
        }
        res[2 * i + 1] = val;
      }
    }

    /// <summary>
    /// Splits the kept points into runs using the same time-jump test as decoding, and fixes each
    /// run separately, so interpolation never spans a break.
    /// </summary>
    public void FixAngles(int[] pts, int NPt, int NConv, int NEnc, int[] NPulses)
    { // fix reading errors and interpolate
      // This is the full point stride: time, channel values and encoder pairs.
      int agloff = 1 + 4 * NConv + 2 * NEnc;
      int p0 = 0;
      for (int pt = p0 + 1; pt < NPt; pt++) {
        int dt = (pts[agloff * pt] - pts[agloff * (pt - 1)]) << 1;
        if (dt <= 0 || dt >= 2048) {
          _FixAngles(pts, p0, pt, NConv, NEnc, NPulses);
          p0 = pt;
        }
      }
      _FixAngles(pts, p0, NPt, NConv, NEnc, NPulses);
    }

    /// <summary>
    /// Works on points Pt0 to NPt - 1. For each encoder, a first pass drops repeated pulse counts
    /// and converts the rest to angles. Encoder 1 then has its last point set to the final angle
    /// and its pan outliers removed. A second pass replaces every point's pair with an angle
    /// interpolated along the line between consecutive good readings.
    /// </summary>
    public void _FixAngles(int[] pts, int Pt0, int NPt, int NConv, int NEnc, int[] NPulses)
    {
      int agloff = 1 + 4 * NConv + 2 * NEnc;
      int ptofs = 1 + 4 * NConv;
      int ncount = 0;
      int delay = (int)(m_delayAbs + m_WindowLength * m_delayCf);
      for (int enc = 0; enc < NEnc; enc++) { // check pulse errors
        int lastpulse = 0;
        bool was_good = false;
        int pt;
        // first, move jump to head
        for (pt = Pt0; pt < NPt; pt++) {
          // A pulse count equal to the previous good one is treated as a jump and removed.
          if (pts[agloff * pt + ptofs + 2 * enc] >= 0) {
            int pulse = pts[agloff * pt + ptofs + 2 * enc + 1];
            if (was_good && lastpulse == pulse) {
              // jump 
              pts[agloff * pt + ptofs + 2 * enc] = -1;
              pts[agloff * pt + ptofs + 2 * enc + 1] = 0;
            }
            else {
              lastpulse = pulse;
              was_good = true;
              // Pulses become a fraction of a turn times 2^32: with 3600 pulses per turn, 900
              // becomes 2^30, a quarter turn. Counts past half a turn wrap to negative in the int
              // cast.
              long lpl = ((long)(pulse))<<32;
              int panangl = (int)(lpl/NPulses[enc]);
              pts[agloff * pt + ptofs + 2 * enc+1] = panangl;
              if (panangl == 0) __nemt++;
            }
          }
        } // for pt
        // Encoder 1's last point in the run is marked valid (offset 0) with the last good pulse
        // count, so the tail ends at that angle. Outlying pan angles are then cleared before
        // interpolation.
        if (enc == 1) {  // after track end reset pan to final
          pts[agloff * (NPt - 1) + ptofs + 2 * enc] = 0;
          long lpl = ((long)(lastpulse))<<32;
          int panangl = (int)(lpl/NPulses[enc]);
          pts[agloff * (NPt - 1) + ptofs + 2 * enc+1] = panangl;
          CheckPanErrors(pts, Pt0, NPt, agloff, ptofs + 2 * enc);
        }
        int mleast = -1;
        int tlast = 0;
        int plast = 0;
        double pslope = 0.0;
        bool have_slope = false;
        for (pt = Pt0; pt < NPt; pt++) {
          int tout = pts[agloff * pt + ptofs + 2 * enc];
          if (tout < 0) continue;
          // The reading time is the point's time minus the encoder offset plus the delay, doubled
          // like the point times it is compared with.
          int time = (pts[agloff * pt] - tout + delay) << 1;
          int pulse = pts[agloff * pt + ptofs + 2 * enc + 1];
          // The first good reading sets mleast to Pt0, so the points before it are later
          // extrapolated backwards with the first slope.
          if (mleast < 0) {
            mleast = Pt0;
          }
          else {
            pslope = ((double)(pulse - plast)) / (time - tlast);
            have_slope = true;
            if (pslope < -100.0 || pslope > 2000.0) { 
              ncount++;
            }
            // Each point since the last good reading gets pulse - (time - t) * slope at its own
            // time t. For example, readings (100, 1000) and (200, 3000) give a slope of 20, and a
            // point at 150 gets 3000 - 50 * 20 = 2000. The result goes into the first slot of the
            // pair and the second slot is zeroed.
            for (int p = mleast; p < pt; p++) {
              int dt = (pts[agloff * p])<<1;
              double x = pulse - (time - dt) * pslope;
              pts[agloff * p + ptofs + 2 * enc] = MyMath.IRound(x);
              pts[agloff * p + ptofs + 2 * enc + 1] = 0;
            }
            mleast = pt;
          }
          tlast = time;
          plast = pulse;
        }
        if (mleast < 0) {
          __nemt++;
        }
        // The remaining points are extrapolated from the last reading with the last slope. With
        // one reading the slope is 0 and they all get that angle; with no readings they all get 0.
        for (int p = Math.Max(Pt0,mleast); p < NPt; p++) {
          int dt = (pts[agloff * p])<<1;
          double x = plast - (tlast - dt) * pslope;
          pts[agloff * p + ptofs + 2 * enc] = MyMath.IRound(x);
          pts[agloff * p + ptofs + 2 * enc + 1] = 0;
        }
        // The logged value is converted from 2^32 per turn to degrees.
        if (!have_slope && __ncnt < 100) {
          __ncnt++;
          LogWin.Default.Log.WriteLine("*** Less than two encoder pulses: Enc {0}, Points in section from {1} to {2}, plast={3:F3}",enc,Pt0,NPt,((double)(plast))/(0x100000000L / 360.0));
        }
      } // for enc
    }

    /// <summary>
    /// Up to 10 pan ranges stored as [low, high, hit count]. The array is static, so it is shared
    /// by all instances, and CheckPanErrors reuses its first entries on every call.
    /// </summary>
    static private int[,] PanTestArr = new int[10,3];

    /// <summary>
    /// Groups the valid pan angles of a run into ranges that grow in small steps, keeping at most
    /// 10 ranges by replacing the one with the fewest hits. If more than one range forms, every
    /// angle outside the range with the most hits is cleared as a pan error.
    /// </summary>
    private static void CheckPanErrors(int[] pts, int Pt0, int NPt, int step, int offset)
    { 
      int larr = 0;
      int last_set = -1;
      for (int pt = Pt0; pt < NPt; pt++) {
        if (pts[pt * step + offset] < 0) {
          continue;
        }
        int panangle = pts[pt * step + offset + 1]; 
        // A zero angle is counted and cleared without joining any range.
        if (panangle == 0) {
          MFReadStatistics.PanZero++;
          pts[pt * step + offset] = -1;
          continue;
        }
        // The last matched range is tried first; if it fails, all ranges are searched. TestNear
        // itself counts and widens whichever range matches.
        if (last_set < 0 || !TestNear(panangle, last_set)) {
          int k;
          for (k = 0; k < larr; k++) {
            if (TestNear(panangle, k)) {
              last_set = k;
              break;
            }
          }
          if (k < larr) {
            continue;
          }
          // When all 10 ranges are in use, the one with the fewest hits is replaced by a new range
          // holding just this angle.
          if (larr == 10) {
            last_set = MinSet(larr);
          }
          else {
            last_set = larr++;
          }
          PanTestArr[last_set, 1] = PanTestArr[last_set, 0] = panangle;
          PanTestArr[last_set, 2] = 1;
        }
      }
      if (larr > 1) {
        MFReadStatistics.PanErrSegments += larr - 1;
        int max_set = MaxSet(larr);
        int left = PanTestArr[max_set,0];
        int right = PanTestArr[max_set,1];
        for (int pt = Pt0; pt < NPt; pt++) {
          if (pts[pt * step + offset] < 0) {
            continue;
          }
          int panangl = pts[pt * step + offset + 1];
          // A single unsigned compare tests both bounds, because an angle below left gives a huge
          // unsigned difference.
          if ((uint)(panangl - left) > (uint)(right-left)) {
            MFReadStatistics.PanErrors++;
            pts[pt * step + offset+1] = 0;
            pts[pt * step + offset] = -1;
          }
        }
      }
    }

    /// <summary>
    /// Index of the range with the fewest hits; the first one wins ties.
    /// </summary>
    private static int MinSet(int larr)
    {
      int min = int.MaxValue;
      int minlast = 0;
      for (int i = 0; i < larr; i++) {
        if (PanTestArr[i,2] < min) {
          min = PanTestArr[i,2]; minlast = i;
        }
      }
      return minlast;
    }

    /// <summary>
    /// Index of the range with the most hits; the first one wins ties.
    /// </summary>
    private static int MaxSet(int larr)
    {
      int max = 0;
      int maxlast = 0;
      for (int i = 0; i < larr; i++) {
        if (PanTestArr[i,2] > max) {
          max = PanTestArr[i,2]; maxlast = i;
        }
      }
      return maxlast;
    }

    // check if angle to the left or right of segment boundaries
    private static bool TestNear(int u, int s)
    {
      int panmin = PanTestArr[s,0];
      int panmax = PanTestArr[s,1];
      int pandl = u - panmin;
      int pandr = u - panmax;
      // For an angle outside the range: if it is less than 10,000,000 below the low end or above
      // the high end, that end is widened; anything further away fails. In 2^32-per-turn units
      // that step is about 0.84 degrees.
      if ((uint)pandl > (uint)(panmax-panmin)) {
        if (pandl < 0 && pandl > -10000000) {
          PanTestArr[s, 0] = u;
        }
        else if (pandr > 0 && pandr < 10000000) {
          PanTestArr[s, 1] = u;
        }
        else return false;
      }
      // A match, either inside the range or after widening, adds a hit.
      PanTestArr[s,2]++;
      return true;
    }

    /// <summary>
    /// Drops the reference to the decoded buffer.
    /// </summary>
    public void Close()
    {
      m_pts = null;
    }
  }

  /// <summary>
  /// First-order decoder: each read adds the decoded difference to a running total and returns the
  /// total shifted left by nl.
  /// </summary>
  class ReadD1
  {
    private int nb;
    private int nl;
    private VarCprRead vr;
    private int last;

    internal ReadD1(int _nb,int _nl,int _nc) {
      nb = _nb;
      nl = _nl;
      vr = new VarCprRead(nb,_nc);
    }

    internal int Read(BitStream br)
    {
      int dif = vr.Read(br);
      last += dif;
      return last << nl;
    }
  }

  /// <summary>
  /// Second-order decoder: the prediction is 2 * last1 - last2, the straight-line extension of the
  /// last two values, plus the decoded residual. With last2 = 10, last1 = 14 and a residual of 1 it
  /// returns 19 before the shift. The unshifted value is kept, so calls must follow stream order.
  /// </summary>
  class ReadD2
  {
    private int nb;
    private int nl;
    private VarCprRead vr;
    private int last1;
    private int last2;

    internal ReadD2(int _nb, int _nl, int _nc) {
      nb = _nb;
      nl = _nl;
      vr = new VarCprRead(nb, _nc);
    }

    internal int Read(BitStream br) {
      int dif = vr.Read(br);
      dif += 2 * last1 - last2;
      last2 = last1;
      last1 = dif;
      return dif<<nl;
    }
  }

  /// <summary>
  /// Decoders for one channel's four values; the SX/SY pair and the BX/BY pair each share one
  /// descriptor word.
  /// </summary>
  class ReadPoints
  {
    internal ReadD2 CSX;
    internal ReadD2 CSY;
    internal ReadD2 CBX;
    internal ReadD2 CBY;

    internal ReadPoints(int ws, int wb) {
      CSX = new ReadD2(ws & 255, (ws >>8) & 255 , ws>>16);
      CSY = new ReadD2(ws & 255, (ws >> 8) & 255, ws >> 16);
      CBX = new ReadD2(wb & 255, (wb >> 8) & 255, wb >> 16);
      CBY = new ReadD2(wb & 255, (wb >> 8) & 255, wb >> 16);
    }
  }

  /// <summary>
  /// Per-encoder decoders: the time offset is read directly with no prediction, and the pulse count
  /// uses second-order prediction with no shift.
  /// </summary>
  class ReadAngles
  {
    internal VarCprRead CTime;
    internal ReadD2 CPulses;

    internal ReadAngles(int bt, int bp) {
      CTime = new VarCprRead(bt & 255,(bt >> 8)&255,bt>>16);
      CPulses = new ReadD2(bp & 255, 0, bp>>16);
    }
  }

  /// <summary>
  /// Global error counters, filled while sections are decoded and fixed.
  /// </summary>
  public class MFReadStatistics
  {
    public static int TimeErrors = 0;
    public static int TimeErrSegments = 0;
    public static int PanErrors = 0;
    public static int PanErrSegments = 0;
    public static int PanZero = 0;

    public static void InitStatistics() {
      TimeErrSegments = TimeErrors = PanErrors = PanErrSegments = PanZero = 0;
    }
    

    /// <summary>
    /// Logs only when a segment count or the zero-angle count is nonzero, then resets all counters
    /// either way.
    /// </summary>
    public static void PrintStatistics()
    {
      if (TimeErrSegments != 0 || PanErrSegments != 0 || PanZero != 0) {
        LogWin.Default.Log.WriteLine("Time Errors: {0} points in {1} segments", TimeErrors, TimeErrSegments);
        LogWin.Default.Log.WriteLine("Pan Errors: {0} points in {1} segments", PanErrors, PanErrSegments);
        LogWin.Default.Log.WriteLine("Zero Pan Angles: {0}", PanZero);
      }
      InitStatistics();
    }
  }
}
