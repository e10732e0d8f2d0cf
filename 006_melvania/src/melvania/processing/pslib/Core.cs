/*
 * Turns packed scan sections into per-pass section maps, crosstalk offsets, an amplitude picture
 * and sampled chart tables. PSReadSect_CT.Process unpacks each buffer and fills a
 * PSSectMapEVResult with a section item, crosstalk sums or an amplitude line. PSReadEV_SP.Work
 * takes those results from its single source connector, collects them per tag and paints
 * amplitudes into a grid; Close then finishes the last tag and fills short row gaps. PSGetCharts
 * reads a file twice: CalcNPts counts one pass's map points, then PSGetCharts1 samples every
 * step-th point of a fractional range into a float table. Tags are read as decimal digits, with
 * the tens digit as the pass and the units digit as the kind (3 crosstalk, 4 map).
 */
using System;
using System.Diagnostics;
using melvania.lib.Gen;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.processing.pslib
{
  #region Packaging support

  /// <summary>
  /// Sync point with one source connector and no result connectors. A tag change in Work is what
  /// closes the previous tag, so the results of one tag must arrive together, and Close must run
  /// after the last Work.
  /// </summary>
  internal class PSReadEV_SP : PSSyncPoint
  {

    PSC3DHeader     m_header;
    PSRayInfo       m_rays;
    PSSecondHead    m_SHead = new  PSSecondHead();
    /// <summary>
    /// One descriptor per pass, built in the constructor; CloseTag writes crosstalk values and the
    /// section list into them.
    /// </summary>
    PSC3DPass[]     m_pass;

    internal PSC3DPass[]PassInfo
    {
        get { return m_pass;}
    }

    /// <summary>
    /// Returns null unless E/V parameters were given; otherwise builds a new wrapper around m_rsp
    /// on each call.
    /// </summary>
    internal RSPadCS ExpressView
    {
        get
        {
            if(m_rsp == null)
                return null;
            return new RSPadCS(m_rsp, m_EVpars);
        }
    }
    // tables for calculation XT delay
    double[,]       m_xt;
    /// <summary>
    /// Growable list of map section items for the current tag. Only the first m_MaxSectItem entries
    /// are live, and the list exists only when a map is made.
    /// </summary>
    PSSectItem[]    m_sects;
    int             m_MaxSectItem;
    /// <summary>
    /// Tag of the latest section item; zero means none yet, so the first item does not trigger
    /// CloseTag.
    /// </summary>
    int             m_lastTag;


    IScanPicCS      m_EVpars;
    RSPadM          m_rsp;
    /// <summary>
    /// Short-valued bed "A" of the pad, indexed [x, y]. Work writes amplitudes into it and Close
    /// fills its gaps.
    /// </summary>
    MemS            m_apic;
    int             m_NX;
    int             m_NY;
    bool            m_MakeMap;
    /// <summary>
    /// Creates the pad with an amplitude bed and a mask bed only when E/V parameters are given.
    /// Creates the crosstalk table (one row per frequency over all passes) and the section list
    /// only when a map is requested.
    /// </summary>
    public PSReadEV_SP(IScanPicCS _EVPars, PSC3DHeader _header, 
      PSC3DFile _file, bool _makeMap, PSConnector _cnt)
    {
      QRes = new PSConnector[0];
      QSrc = new PSConnector[] {_cnt};
      m_rays = _file.Rays;
      m_header = _header;
      m_MakeMap = _makeMap;
      m_EVpars = _EVPars;
      if(m_EVpars != null)
      {
        m_rsp = new RSPadM(m_EVpars.GridRect);
        m_rsp.AddBedS("A");
        m_rsp.AddBedB("Mask");
        m_apic = (MemS)m_rsp.GetBedArray("A");

        m_NX = m_apic.NX;
        m_NY = m_apic.NY;
      }
      if(m_MakeMap)
      {
        // Columns hold sum of X, sum of Y, sum of X²+Y² and the point count, matching the four
        // sums that ProcessXTalk produces.
        m_xt = new double[m_rays.NFreq, 4];
        m_sects = new PSSectItem[100];
        m_MaxSectItem = 0;
      }
      m_pass = new PSC3DPass[m_rays.NPass];
      for(int i=0; i<m_rays.NPass; i++)
      {
        m_pass[i] = new PSC3DPass(_file, i);
      }
    }

    public override bool TestResults()
    {
      return true;
    }

    /// <summary>
    /// Consumes one result. A null result returns early without releasing. Otherwise the section
    /// item, amplitude line and crosstalk sums are merged into this object's state.
    /// </summary>
    public override void Work(int prId)
    {
      PSSectMapEVResult eVRes = (PSSectMapEVResult)QSrc[0].GetResult();
      if(eVRes == null)
        return;
      if(eVRes.SI != null)
      {
        // A new tag closes the previous one first, so that tag's crosstalk and section list are
        // finished before data of the new tag is added.
        if(eVRes.SI.Tag != m_lastTag)
        {
          if(0 != m_lastTag)
            CloseTag();
          m_lastTag = eVRes.SI.Tag;
        }
        // Grows by 100 slots at a time; with 100 slots full, the next item goes into a new
        // 200-slot array.
        if(m_MaxSectItem >= m_sects.Length)
        {
          PSSectItem[] sci = new PSSectItem[m_MaxSectItem + 100];
          for(int i=0; i<m_sects.Length; i++)
            sci[i] = m_sects[i];
          m_sects = sci;
        }
        m_sects[m_MaxSectItem++] = eVRes.SI;
      }
      int[,] a = eVRes.AmpLine;
      for(int i=0; i<eVRes.LLine; i++)
      {
        // AmpLine rows are (y, x, amplitude). The amplitude is shifted right by 16 to fit the
        // short bed, so 0x00030000 is stored as 3.
        m_apic[a[i,1], a[i,0]] = (short)(a[i,2]>>16);
      }
      if(eVRes.XT != null)
      {
        int lop;
        // The pass digit of the current tag selects cp frequencies starting at global index lop.
        // Sums from successive sections therefore add into the shared table.
        int cp = m_rays.FreqsForPass((m_lastTag/10)%10, out lop);
        for(int fq = 0; fq<cp; fq++)
          for(int j=0; j<4; j++)
            m_xt[fq+lop, j] += eVRes.XT[fq,j];
      }
      // Released only after its amplitude line and crosstalk sums have been copied or added here.
      QSrc[0].ReleaseResult();
    }

    /// <summary>
    /// Finishes m_lastTag. Crosstalk tags (kind 3) turn their four sums into mean X, mean Y and a
    /// spread. Map tags (kind 4) give a trimmed copy of the section list to the pass and empty the
    /// list. Tags whose pass digit is not below the pass count are ignored.
    /// </summary>
    void CloseTag()
    {
      int tag = m_lastTag;
      if(0 == tag) return;
      int ipas = (m_lastTag%100)/10;
      int tpe  = m_lastTag%10;
      if(ipas >= m_rays.NPass)
        return;
      int df, cp;
      cp = m_rays.FreqsForPass(ipas, out df);
      if(m_MakeMap)
      {
        if(tpe == 3) // XTalk plot
        {
          for(int fq = 0; fq<cp; fq++)
          {
            int i = fq+df;
            double npt = m_xt[i,3];
            // Guards the division when no point was summed; the sums are then zero too, so the
            // means come out as zero.
            if(npt == 0) npt = 1;
            double xx = m_xt[i,0]/npt;
            double yy = m_xt[i,1]/npt;
            // Spread is the root of the mean square minus the squared mean, clamped at zero. For
            // points (1,0) and (3,0): mean (2,0), mean square 5, spread sqrt(5-4) = 1.
            double dd = Math.Sqrt(Math.Max(0, m_xt[i,2]/npt - (xx*xx + yy*yy)));
            m_rays.SetXT(fq+df, MyMath.Round(xx), MyMath.Round(yy));
            // The ray table is indexed by the global frequency, the pass by the local index fq.
            m_pass[ipas].SetXT(fq, MyMath.Round(xx), MyMath.Round(yy), MyMath.Round(dd));

            // Logged values are divided by 65536; the point count is format argument 4, so it
            // appears first in the text.
            LogWin.Default.LogMaint.WriteLine("Freq {0}: {4} points, XT=({1:F2},{2:F2}), XTD={3:F3}", 
              m_rays.GetFCorr(i).Name,
              xx/65536.0, yy/65536.0, dd/65536.0, npt);
          }
        }
        else if(tpe == 4)
        {
          // Copies only the live items, so the pass receives an array whose length equals NSect.
          PSSectItem[] smis = new PSSectItem[m_MaxSectItem];
          for(int i=0; i<m_MaxSectItem; i++)
            smis[i] = m_sects[i];
          m_pass[ipas].NSect = m_MaxSectItem;
          m_pass[ipas].Sects = smis;
          m_pass[ipas].Close();
          // Clears every slot but keeps the grown size, so the next map tag starts with an empty
          // list.
          for(int i=0; i<m_sects.Length; i++)
            m_sects[i] = null;
          m_MaxSectItem = 0;
        }
      }
    }
    
    /// <summary>
    /// The final tag is closed here because no later tag change in Work will close it.
    /// </summary>
    public override void Close()
    {
      if(m_MakeMap)
        CloseTag();
      if(m_EVpars != null)
      {
        // fill gaps
        for(int j=0; j<m_NY; j++)
        {
          // x0 is the column of the last positive amplitude in this row; -1 means none yet.
          int x0 = -1, amp0 = 0;
          for(int i=0; i<m_NX; i++)
          {
            int amp1 = m_apic[i,j];
            if(amp1 <= 0)
              continue;
            // Only gaps of 1 to 5 empty columns are filled, and x0 > 0 means a value in column 0
            // never starts a gap. Example: 100 at column 2 and 160 at column 5 give step 20, so
            // column 3 gets 120 and column 4 gets 140.
            if(x0 > 0 && x0 < i-1 && x0 >= i-6)
            {
              double step = (double)(amp1-amp0)/(i-x0);
              for(int k = x0+1; k < i; k++)
                m_apic[k,j] = (short)(amp0 + step*(k-x0));
            }
            x0 = i;
            amp0 = amp1;
          }
        }
      }

      CloseSP(); // must absolutely be the last!!
    }

    /// <summary>
    /// Skips tag closing and gap filling and only shuts down the sync point.
    /// </summary>
    public override void Abort()
    {
      CloseSP();
    }
  }


  /// <summary>
  /// Flat buffer of fixed-size point records plus a list of segment items. Point p starts at index
  /// p*LPt in Points.
  /// </summary>
  public class PSPtsLine
  { // linear set of points - results of map-decode
    public int[]                Points;
    public int                  NC, LPt; // ex: NC=2, LPt=7
    public int                  DX;
    public int                  NSeg;
    public PSPtsLineItem[]      Segs;
    /// <summary>
    /// Leaves both arrays null; Realloc and NewSeg both accept a null array.
    /// </summary>
    public PSPtsLine(){}
    public PSPtsLine(int nc, int npts, int dx)
    { // npts - max number of points
      NC     = nc;
      LPt    = 3 + 2*NC;
      Points = new int[LPt * npts];
      DX     = dx;
      NSeg   = 0;
      Segs   = new PSPtsLineItem[16];
    }
    /// <summary>
    /// Sets a new record layout and makes room for npts records with 50% spare. A buffer that is
    /// already large enough is reused, and a new buffer does not keep the old contents.
    /// </summary>
    public void Realloc(int nc, int npts, int dx)
    {
      NC   = nc;
      LPt  = 3 + 2*NC;
      DX   = dx;
      int needPt = LPt * npts;
      if(Points == null || needPt > Points.Length)
        Points = new int[needPt * 3 / 2];
    }
    /// <summary>
    /// Grows with the current LPt and keeps the existing data; BlockCopy counts bytes, hence
    /// Length*4 for ints. With LPt 7 and np 10, a 50-int buffer becomes 105 ints.
    /// </summary>
    public void CheckNPts(int np)
    {
      int needPt = LPt * np;
      if(needPt > Points.Length)
      {
        int[] T = new int[needPt * 3 / 2];
        Buffer.BlockCopy(Points, 0, T, 0, Points.Length*4);
        Points = T;
      }
    }
    /// <summary>
    /// Reserves the next segment index and returns it; the slot stays null for the caller to fill.
    /// Capacity grows to max(16, NSeg*3/2), so 16 full slots become 24.
    /// </summary>
    public int NewSeg()
    {
      int j = NSeg;
      if(Segs == null || Segs.Length <= NSeg)
      {
        PSPtsLineItem[] tmp = new PSPtsLineItem[Math.Max(16, NSeg*3/2)];
        for(int i=0; i<NSeg; i++)
          tmp[i] = Segs[i];
        Segs = tmp;
      }
      NSeg++;
      return j;
    }
  }

  public class PSGetCharts
  {
    /// <summary>
    /// First CalcNPts totals the pass's map points. Then from and to, as fractions of that total,
    /// become the first point and the end point for PSGetCharts1. With 10000 points, from 0.25, to
    /// 0.5 and step 10, points 2500..4999 give 250 rows. _sects receives one name per column.
    /// </summary>
    public static float[,]  GetCharts(PSC3DFile fx, double from, double to, int step, 
      int npass, bool saveSig, bool saveBase, out string[] _sects)
    {
      CalcNPts cale = new CalcNPts(npass);
      fx.ReadFile(null, cale, false);
      long totalPts = cale.NPts;
      PSGetCharts1 fxr = new PSGetCharts1(fx, (long)(from*totalPts), (long)(to*totalPts),
        step, npass, saveSig, saveBase);
      fx.ReadFile(null, fxr, true);
      fxr.Close();
      _sects = fxr.SNames;
      return fxr.Res;
    }
    
    /// <summary>
    /// Returns null when the file has no info for the pass. Otherwise it hands the pass's first
    /// global frequency and frequency count to the reflection-marker charts.
    /// </summary>
    public static float[,]  ReadRMarkerCharts(
      PSC3DFile fx, int npass)
    {
      PSC3DPass rdp = fx.GetPassInfo(npass);
      if(rdp == null)
        return null;
      int cf;
      int nf = fx.Rays.FreqsForPass(npass, out cf);
      return PSReflMarker.GetCharts(rdp, cf, nf, fx.Rays);
    }

    /// <summary>
    /// Returns null when the file has no info for the pass.
    /// </summary>
    public static float[,]  ReadTiltCharts(
      PSC3DFile fx, int npan, int npass)
    {
      PSC3DPass rdp = fx.GetPassInfo(npass);
      if(rdp == null)
        return null;
      return PSTilt.GetCharts(npan, rdp, fx.Rays);
    }
  }
  
  /// <summary>
  /// Fills a sampled table from the map sections (kind 4) of one pass. Columns 0 to 7 come from the
  /// map positions. When signals are saved, each frequency adds 2 columns (or 4 with base) of
  /// amplitude and phase. m_cNext carries the offset of the next wanted point across section
  /// boundaries.
  /// </summary>
  internal class PSGetCharts1 : IPSWorkSect
  {
    long  m_cNext;
    int   m_step;
    int   m_outPts;
    int   m_curOut;
    int   m_pass;

    int   m_lfr;
    int   m_nfr;
    bool  m_saveSig;// save amplitude and phase
    bool  m_saveBase;//save base amplitude and phase
    PSUnpackSection   m_pus = new PSUnpackSection();
    double[]          m_basePh;
    SectData          m_sd;
    int               m_nsec;
    internal string[] SNames;
    internal float[,] Res;

    internal PSGetCharts1(PSC3DFile fx, long _pfrom, long _pto, int _step, 
      int _npass, bool _savesig, bool _savebase)
    {
      m_step      = _step;
      m_pass      = _npass;
      // Base values are saved only together with signals.
      m_saveBase  = _savebase ? _savesig : false;
      m_saveSig   = _savesig;
      int off;
      m_nfr       = fx.Rays.FreqsForPass(_npass, out off);
      // Values per frequency, both in each unpacked point and in the table: 4 with base, 2 with
      // signals, 0 otherwise.
      m_lfr       = m_saveBase ? 4 : m_saveSig ? 2 : 0;
      m_pus.SetReadParams(fx.GetHeader().GetVRes().IUnits, 
        fx.Rays.Defl.APan, fx.Rays.Defl.AMirr, m_lfr);
      // Three frequencies with base give 8 + 4*3 = 20 columns.
      m_nsec      = 8+m_lfr*m_nfr;
      SNames      = new string[m_nsec];
      SNames[0]   = "AX";     SNames[1]   = "PX";
      SNames[2]   = "AY";     SNames[3]   = "PY";
      SNames[4]   = "AX2";    SNames[5]   = "DX";
      SNames[6]   = "AY2";    SNames[7]   = "DY";
      for(int j=0; j<m_nfr; j++)
      {
        string fname = fx.Rays.GetFCorr(j+off).Name;
        if(m_lfr >= 2)
        {
          SNames[8 +m_lfr*j] = fname+".Am";
          SNames[9 +m_lfr*j] = fname+".Ph";
        }
        if(m_lfr >= 4)
        {
          SNames[10+m_lfr*j] = fname+".BAm";
          SNames[11+m_lfr*j] = fname+".BPh";
        }
      }
      m_basePh = new double[m_nfr];

      // Row count rounded up: a range of 7 points with step 3 gives 3 rows, at offsets 0, 3 and 6.
      m_outPts = (int)((_pto-_pfrom+_step-1) / _step);
      m_curOut = 0;
      m_cNext  = _pfrom;
      Res      = new float[m_outPts, m_nsec];
    }

    /// <summary>
    /// Rejects other passes and kinds, and every section once the table is full.
    /// </summary>
    public bool NeedSection(int tag, int len)
    {
      return tag%100 == m_pass*10+4 && m_curOut < m_outPts;
    }

    /// <summary>
    /// Unpacks the section, reusing the previous SectData. If the next wanted point lies past this
    /// section, only its point count is subtracted. Otherwise it walks the six-int map records to
    /// the one holding that point. The four position channels are interpolated linearly from this
    /// record's start to the next record's start, and a row is written every m_step points.
    /// </summary>
    public void ProcSection(int tag, int len, byte[] B)
    {
      if((tag%100) != m_pass*10+4) return; // pass 0, SC
      if(m_curOut >= m_outPts)      return;
      m_sd = m_pus.Unpack(m_sd, tag, len, B);
      SectData sd   = m_sd;
      int nPt       = sd.NPts;
      // With m_cNext 1200 and a 1000-point section, the section is skipped and 200 remains for the
      // next one.
      if(m_cNext >= nPt)
      {
        m_cNext -= nPt;
        return;
      }
      int    ip     = (int)m_cNext;
      int    pt     = sd.LPt;
      int    xx     = sd.LFr;
      int    cPt    = 0;
      int[]     map = sd.Map;
      int      mEnd = sd.LMap*6;
      int[]   point = sd.Pts;
      for(int k=0; k<mEnd; k+=6)
      {
        int    slen = map[k+1];
        if(cPt+slen <= ip)
        {
          cPt += slen;
          continue;
        }
        int    X0   = map[k+2];
        int    Y0   = map[k+3];
        // Per-point step from this record's start value to that of the next record, which begins
        // six ints later; integer division truncates.
        int    XDx  = (map[k+8]-X0) / slen;
        int    XDy  = (map[k+9]-Y0) / slen;
        int    X1   = map[k+4];
        int    Y1   = map[k+5];
        int    YDx  = (map[k+10]-X1) / slen;
        int    YDy  = (map[k+11]-Y1) / slen;
        while(ip < cPt+slen && m_curOut < m_outPts)
        {
          Res[m_curOut,0] = (float)(
            (X0+XDx*(ip-cPt)) / 1.1930464711111112e+07);
          Res[m_curOut,2] = (float)(
            (Y0+XDy*(ip-cPt)) / 1.1930464711111112e+07);
          Res[m_curOut,4] = (float)(
            (X1+YDx*(ip-cPt)) / 1.1930464711111112e+07);
          Res[m_curOut,6] = (float)(
            (Y1+YDy*(ip-cPt)) / 1.1930464711111112e+07);
          // Each pair (a, b) becomes amplitude sqrt(a²+b²)/65536 and a phase in turns, Atan2/2π,
          // scaled by 65536.
          for(int j=0; j<m_nfr*m_lfr; j+=2)
          {
            double a = point[ip*pt+j];
            double b = point[ip*pt+j+1];
            double ph = Math.Atan2(b, a)/2/Math.PI;
            // For the second pair of each frequency, the phase is unwrapped against the previous
            // row by adding round(prev - ph). With prev 0.9 and ph -0.05, this gives 0.95.
            if(m_lfr >= 4 && j%m_lfr == 2)
            { // have base frequency phase and base frequency exists
              double pph = m_basePh[j/m_lfr];
              ph +=  Math.Round(pph - ph);
              m_basePh[j/m_lfr] = ph;
            }
            Res[m_curOut,  8+ j] = (float)(
              Math.Sqrt(a*a + b*b)/65536.0);
            Res[m_curOut,9+ j] = (float)(ph*65536.0);
          }
          ip      += m_step;
          m_curOut++;
        }
        cPt   += slen;
      }
      // Carries the overshoot into the next section: if ip ends at 1005 in a 1000-point section,
      // the next section starts at its point 5.
      m_cNext = ip-nPt;
    }

    /// <summary>
    /// Derives columns 1 and 3 from row-to-row changes in columns 0 and 2. Changes are wrapped into
    /// ±180, and those smaller than a tenth of the step are averaged. Each accepted change minus
    /// that mean, times 60, is added to the previous row; larger jumps repeat the previous value.
    /// Columns 5 and 7 get the wrapped difference of column 4 or 6 against column 0 or 2, times 60,
    /// and row 0 is left as written.
    /// </summary>
    internal void Close()
    {
      for(int cc = 0; cc<4; cc+=2)
      { // cc - channel: 0: X, 2: Y
        int npp = 0;
        double dph = 0;
        for(int i=1; i<m_curOut; i++)
        {
          double dif = Res[i,cc] - Res[i-1, cc];
          // Wrapping example: previous 355 and current 5 give -350, which becomes -350 + 360 = 10.
          dif = dif - Math.Round(dif/360)*360;
          if(Math.Abs(dif) < m_step*0.1)
          {
            dph += dif;
            npp++;
          }
        }
        dph /= npp;
        for(int i=1; i<m_curOut; i++)
        {
          double dif = Res[i,cc] - Res[i-1, cc];
          dif = dif - Math.Round(dif/360)*360;
          if(Math.Abs(dif) < m_step*0.1)
            Res[i,cc+1] = (float)(Res[i-1,cc+1]+(dif-dph)*60);
          else
            Res[i,cc+1] = Res[i-1,cc+1];
          dif = Res[i,cc+4] - Res[i,cc];
          dif = dif - Math.Round(dif/360)*360;
          Res[i,cc+5] = (float)(dif*60);
        }
      }
    }

    /// <summary>
    /// Finishes the derived columns of the rows already written.
    /// </summary>
    public void Abort()
    {
      Close();
    }
  }

  /// <summary>
  /// First of the two reads: sums NPts over the map sections (kind 4) of one pass, so chart
  /// fractions can be turned into point positions.
  /// </summary>
  internal class CalcNPts : IPSWorkSect
  {
    internal long NPts;
    int           m_npass;
    PSUnpackSection   m_pus = new PSUnpackSection();
    SectData          sd;
    internal CalcNPts(int npass)
    {
      m_npass = npass;
      NPts    = 0;
    }
    
    public bool NeedSection(int tag, int len)
    {
      return tag%100 == m_npass*10+4;
    }

    public void ProcSection(int tag, int len, byte[] B)
    {
      if((tag%100) != m_npass*10+4) return; // pass 0, SC
      sd = m_pus.Unpack(sd, tag, len, B);
      NPts  += sd.NPts;
    }

    public void Abort()
    {
    }

  }

  /// <summary>
  /// Carries one section's output from PSReadSect_CT.Process to PSReadEV_SP.Work: the section item,
  /// per-frequency crosstalk sums, and E/V rows of which the first LLine are valid.
  /// </summary>
  internal class PSSectMapEVResult
  {
    internal PSSectItem   SI;
    internal double[,]    XT;
    internal int[,]       AmpLine; // for E/V
    internal int          LLine;
    /// <summary>
    /// Keeps the buffer if it has enough rows; otherwise it allocates npt+256 rows without copying.
    /// </summary>
    internal void AllocLine(int npt)
    {
      if(AmpLine == null || npt > AmpLine.GetLength(0))
        AmpLine = new int[npt+256,3];
    }
    public static object Generate()
    {
      return new PSSectMapEVResult();
    }
  }

  /// <summary>
  /// Per-section worker. Unpacks a PSC3DBuf and fills a PSSectMapEVResult with crosstalk sums, a
  /// section item or E/V amplitude rows, depending on the tag kind and the settings.
  /// </summary>
  internal class PSReadSect_CT
  {
    bool            m_MakeMap;
    IScanPicCS      m_EVPars;
    PSRayInfo       m_rays;
    int             m_DV;

    internal PSReadSect_CT(IScanPicCS evPar, PSRayInfo rays, PSC3DHeader head, bool _MakeMap)
    {
      m_DV = head.GetVRes().IUnits;
      m_MakeMap = _MakeMap;
      m_EVPars = evPar;
      m_rays = rays;
    }

    /// <summary>
    /// The unpacker is created once per buffer object and kept in buf.PUS, and the unpacked
    /// SectData is stored back in buf.SD for reuse. Empty sections, and passes not below the ray
    /// info's pass count, return without output. A frequency count that differs from the ray info
    /// throws.
    /// </summary>
    internal bool Process(object _src, object _dst)
    {
      PSC3DBuf buf=(PSC3DBuf)_src;
      PSSectMapEVResult dst = (PSSectMapEVResult)_dst;
      if(buf.PUS == null)
      {
        buf.PUS = new PSUnpackSection();
        // 2: LFreq: cos and sin (amp & phase will be computed inside SURPhaser)
        buf.PUS.SetReadParams(m_DV, m_rays.Defl.APan, m_rays.Defl.AMirr, 2);
      }
      SectData sd   = buf.PUS.Unpack(buf.SD, buf.Tag, buf.LSect, buf.Buf);
      buf.SD        = sd;
      if(sd.NPts == 0)
        return true;
      int   ipas    = (buf.Tag/10)%10;
      int    tpe    = buf.Tag%10;
      int      nf   = sd.NF;
      if(ipas >= m_rays.NPass) // decode F3DC2 files with incorrect 5th band
        return true;

      int      df;
      int      cp   = m_rays.FreqsForPass(ipas, out df);
      if(cp != nf)
        throw new Exception(
          String.Format("Wrong number of freqs: pass={0}, zendenix: {1}, c3d: {2}", 
          ipas, cp, nf));

      if(m_MakeMap)
      {
        if(tpe == 3)      ProcessXTalk(buf, dst);
        else if(tpe == 4) dst.SI = GetMapItem(buf, m_rays, df);
      }
      // E/V rows come only from map sections of pass 0.
      if(m_EVPars != null && tpe == 4 && ipas == 0)
      {
        MakeEV(m_rays, df, sd, dst);
      }
      return true;
    }
        
    /// <summary>
    /// Walks every point along the map records and converts each position to picture coordinates
    /// with GetXYF. For consecutive inside points closer than 4 in both x and y, it writes one row
    /// per y pixel crossed, with the amplitude interpolated in y and x taken from the earlier
    /// point. Amplitudes come from the last frequency of the pass, which is the final pair of each
    /// point.
    /// </summary>
    void MakeEV(PSRayInfo rays, int df, SectData sd, PSSectMapEVResult dst)
    {
      int nFr   = sd.NF;
      int nPt   = sd.NPts;
      int lPt   = sd.LPt;
      int[] pts = sd.Pts;
      PSFCorr fq= rays.GetFCorr(df+nFr-1);

      dst.AllocLine(nPt);

      double x0=0.0, y0=0.0;
      int amp0=0;
      int pt = 0;
      int cpt = 0;
      bool store = false;

      int[] map      = sd.Map;
      int mEnd       = sd.LMap*6;
      int ceq          = 0;
      for(int k = 0; k<mEnd; k+=6)
      {
          int x0i = map[k + 2];
          int y0i = map[k + 3];
          int npti = map[k + 1];
          int dxi0= (map[k + 8] - x0i) / npti;
          int dyi0 = (map[k + 9] - y0i) / npti;
          for(int j=0; j<npti; j++)
          {
              double x1, y1;
              bool inside = m_EVPars.GetXYF(y0i, x0i, out x1, out y1);
              y0i += dyi0;
              x0i += dxi0;
              if(!inside)
                  store = false;
              else
              {
                  int ypt = (int)y1;
                  int amp1 = fq.GetPtAmp(pts[cpt + 2 * nFr - 2], pts[cpt + 2 * nFr - 1]);
                  if(amp1 < 0)
                      throw new System.Exception("Negative amplitude in ReadMap");
                  // Previous y 10.2 (pixel 10) with amp 100, and current y 13.2 (pixel 13) with
                  // amp 400, give pixels 11, 12 and 13 with amplitudes 180, 280 and 380.
                  if(store &&
                      Math.Abs(x1 - x0) < 4 &&
                      Math.Abs(y1 - y0) < 4 &&
                      pt != ypt)
                  {
                      int imin = Math.Min(pt, ypt)+1;
                      int imax = Math.Max(pt, ypt);
                      for(int ip = imin; ip <= imax; ip++)
                      {
                          double a = amp0 + (amp1-amp0)*(ip-y0)/(y1-y0);
                          dst.AmpLine[ceq, 0] = ip;
                          dst.AmpLine[ceq, 1] = (int)x0;
                          dst.AmpLine[ceq, 2] = (int)a;
                          if(dst.AmpLine[ceq, 2] < 0)
                              throw new System.Exception("Negative amplitude in ReadMap");
                          ceq++;
                          // Grows by half when the last row is used. AllocLine does not copy, so
                          // the old rows are copied here; both arrays have three columns, so the
                          // flat copy keeps the rows intact.
                          if(ceq == dst.AmpLine.GetLength(0))
                          {
                              int[,] old = dst.AmpLine;
                              dst.AllocLine(ceq*3/2);
                              Array.Copy(old, dst.AmpLine, old.Length);
                          }
                      }
                  }
                  store = true;
                  amp0   = amp1;
                  x0     = x1;
                  y0     = y1;
                  pt     = ypt;
              }
              // Advances to the next point record whether or not the point was inside.
              cpt += lPt;
          }
      }
      dst.LLine = ceq;
    }
    
    /// <summary>
    /// Builds the section item: buffer position, length, tag, point count, the first and last map
    /// sweep values, the count of downward sweep wraps, min and max pan, averaged marker values and
    /// tilt entries from the extra data.
    /// </summary>
    PSSectItem    GetMapItem(PSC3DBuf _src, PSRayInfo rays, int df)
    {
      SectData  sd  = _src.SD;
      int       nf  = sd.NF;
      int      ntt  = sd.NPts;
      int      lpt  = sd.LPt;
      int[]    pts  = sd.Pts;
      int[]    map  = sd.Map;
      int    lmap   = sd.LMap;

      PSSectItem si = new PSSectItem();
      si.Pos        = _src.Pos;
      si.Len        = _src.LSect;
      si.Tag        = _src.Tag;
      si.NPts       = ntt;
      si.WLen       = sd.WL;
      si.MirrStart  = map[2];
      si.MirrEnd    = map[6*lmap+2];
      int mrStart   = rays.Defl.MarkerStart;
      int mrEnd     = rays.Defl.MarkerEnd;
      // The unsigned compare tests whether map[2] lies in [mrStart, mrEnd) measured from mrStart
      // modulo 2^32.
      if((uint)(map[2]-mrStart) < (uint)(mrEnd-mrStart))
        si.StartInsideMarker     = true;
      si.MarkerInfo = new int[0];
      int panMin    = map[3];
      int panMax    = panMin;
      int timaPrev  = map[2];
      int nrf = 0;
      double[] sampZP = new double[nf];
      double[] sphsZP = new double[nf];
      for(int i=0; i<lmap; i++)
      { // count NZPass, MinPan, MaxPan
        int timaNext = map[6*i+8];
        // A next value below the previous one in unsigned order counts as one wrap.
        if((uint)timaNext < (uint)timaPrev)
          nrf++;
        timaPrev = timaNext;

        int pan = map[6*i+3];
        // Comparing the sign of the difference keeps min and max in wraparound order for nearby
        // values.
        if(pan-panMin < 0)
          panMin = pan;
        if(pan-panMax > 0)
          panMax = pan;
      }

      if(mrStart != mrEnd)
      { // count marker points
        int nmpt    = 0;
        int curpt   = 0;
        int start   = 0;
        timaPrev    = map[2];
        for(int i=0; i<lmap; i++)
        {
          int timaNext  = map[6*i+8];
          int npts      = map[6*i+1];
          if((uint)(timaPrev-mrStart) < (uint)(mrEnd-mrStart)
            || (uint)(timaNext-mrStart) < (uint)(mrEnd-mrStart))
          {
            // Sweep values inside a record are stepped by the integer dt, so only points whose
            // value falls in the marker range are averaged.
            int dt=(timaNext-timaPrev)/npts;
            int tim=timaPrev;
            for(int j=0; j<npts; j++)
            {
              if((uint)(tim-mrStart) < (uint)(mrEnd-mrStart))
              {
                int start1 = (start+j)*lpt;
                for(int k=0; k<nf; k++)
                {
                  PSFCorr fc = rays.GetFCorr(k+df);
                  int    samp, sphs;
                  fc.GetAmpDist(pts[start1+2*k],pts[start1+2*k+1], out samp, out sphs);
                  sampZP[k] += samp;

                  double   sph1 = sphs;
                  double   aph0 = (nmpt == 0) ? 0 : sphsZP[k]/nmpt;
                  sph1 = MyMath.RFraction(sph1, aph0, 4294967296.0);
                  sphsZP[k] += sph1;
                }
                nmpt++;
              }
              tim+=dt;
            }
          }
          timaPrev  = timaNext;
          start     +=npts;
        }
        if(nmpt != 0)
          SetMrk(si, sampZP, sphsZP, nmpt, nf);
      }

      si.NZPass     = nrf;
      si.PanMax     = panMax;
      si.PanMin     = panMin;
      si.TiltInfo   = new int[0];
      int k1    = 0;
      // Extra data is a chain of records whose first int is the record length. Type 341 appends
      // four ints to TiltInfo: the pan of map record jf, then three values from the record.
      while(k1 < sd.LExtra)
      {
        if(sd.Extra[k1+1] == 341)
        { // Valid tilt parity
          int sz = si.TiltInfo.Length;
          int[] inf = new int[sz+4];
          for(int jj=0; jj<sz; jj++)
            inf[jj]=si.TiltInfo[jj];
          int jf = sd.Extra[k1+2];
          inf[sz] = map[jf*6+3]; // Pan
          inf[sz+1] = sd.Extra[k1+4]; // ID
          inf[sz+2] = sd.Extra[k1+5]; // Number
          inf[sz+3] = sd.Extra[k1+6]; // even
          si.TiltInfo = inf;
        }
        k1 += sd.Extra[k1];
      }
      return si;
    }

    /// <summary>
    /// MarkerInfo layout is the point count followed by the rounded mean amplitude and mean phase
    /// per frequency, so 2 frequencies give 5 ints.
    /// </summary>
    void  SetMrk(PSSectItem sm, double[] samp, double[] sph, int nmpt, int nf)
    {
      if(nmpt == 0)
        return;
      int[] minfo   = new int[1+2*nf];
      minfo[0]      = nmpt;
      for(int i = 0; i<nf; i++)
      {
        minfo[1+i*2]= MyMath.IRound(samp[i]/nmpt);
        minfo[2+i*2]= MyMath.IRound(sph[i]/nmpt);
      }
      sm.MarkerInfo   = minfo;
    }

    /// <summary>
    /// Sums X, Y, X²+Y² and a count per frequency over the points of a crosstalk section. Work adds
    /// these sums across sections, and CloseTag turns them into means.
    /// </summary>
    void ProcessXTalk(PSC3DBuf _src, PSSectMapEVResult dst)
    {
      SectData  sd    = _src.SD;

      PSSectItem  si = new PSSectItem();
      si.Pos        = _src.Pos;
      si.Len        = _src.LSect;
      si.Tag        = _src.Tag;
      dst.SI        = si;

      int nf          = sd.NF;
      int npt         = sd.NPts;
      int lpt         = sd.LPt;
      int Lfr         = sd.LFr;
      int[] pts       = sd.Pts;
      int lTot        = npt*lpt;
      // large values correspond to memory buffers overwritten at the device by blank fields
      int RealAmpMax  = (1<<29);
      dst.XT          = new double[nf, 4];
      for(int i=0; i<lTot; i+= lpt)
      {
        // The range check reads the int right after the last frequency's values, at offset nf*Lfr;
        // points outside ±2^29 add nothing to any frequency.
        if(pts[i+nf*Lfr] < -RealAmpMax 
          || pts[i+nf*Lfr] > +RealAmpMax)
          continue;
        for(int j=0; j<nf; j++)
        {
          double X=pts[i+Lfr*j];
          double Y=pts[i+Lfr*j+1];
          dst.XT[j,0] += X;
          dst.XT[j,1] += Y;
          dst.XT[j,2] += X*X+Y*Y;
          dst.XT[j,3] += 1;
        }
      }
    }

  }
  #endregion
}
