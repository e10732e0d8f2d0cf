/*
 * Stores one set of per-ray correction values and serves them both as a reader (IRayCorrData) and
 * as a writer (IRayCorrSetter). The three table structs live in their own fields, and every other
 * value sits in a CorrData instance that all getters and setters share. PushInformation copies
 * this object's contents into another setter, in a fixed order, and finishes with Close. The DA
 * table is kept internally with every odd entry from index 3 on divided by 16667. PushInformation
 * undoes that scaling before sending, so a push into another OParCorrData reproduces the stored
 * table.
 */
using System;

using System.Xml.Serialization;


using melvania.lib.Interfaces;
using melvania.lib.Gen;

using melvania.corrstructs;

namespace melvania.CorrLib
{
  public class OParCorrData : IRayCorrData,
                               IRayCorrSetter
  {
    public String m_fidx;
    
    
    public ACorrStruct m_acorr;
    public AngDistCorrStruct m_adcorr;
    public DistDistCorrStruct m_ddcorr;
    public CorrData m_CorrData;


    public OParCorrData()
    {
     
      // Created up front because nearly every getter and setter dereferences m_CorrData without a
      // null check.
      m_CorrData = new CorrData();

    }

    #region IRayCorrData Members


    public string FIdx { get { return m_fidx; } }

    virtual public double[] LTempLaser { get { return m_CorrData.LTempLaser; } }
    virtual public double[] LTempReceiver { get { return m_CorrData.LTempReceiver; } }
    virtual public double[] LTempBoard { get { return m_CorrData.LTempBoard; } }
    /// <summary>
    /// No RM temperature table is kept, and SetLTempRM discards its input, so this is null even
    /// after a push.
    /// </summary>
    virtual public double[] LTempRM { get { return null; } }
    virtual public ACorrStruct ACorr { get { return m_acorr; } }
    virtual public DistDistCorrStruct DCorr { get { return m_ddcorr; } }
    virtual public double Freq { get { return m_CorrData.m_Freq; } }
    virtual public int WaveLength { get { return m_CorrData.m_L0; } }
    virtual public int ZPhase { get { return m_CorrData.m_Ph0; } }
    virtual public AngDistCorrStruct ADCorr { get { return m_adcorr; } }
    virtual public bool InvFreq { get { return false; } }
    /// <summary>
    /// Evaluates the stored base-amplitude polynomial at BaseAmp through CorrData.PolynomVal, and
    /// returns 0.0 when no polynomial has been set.
    /// </summary>
    virtual public double BaseAmplCorr(double BaseAmp)
    {

      
      if (m_CorrData.BAmpPol != null)
      {
        return CorrData.PolynomVal(m_CorrData.BAmpPol, BaseAmp);
      }
      return 0.0;
    }
    virtual public double[] BAmpPol { get { return m_CorrData.BAmpPol; } }
    virtual public int IFCorr { get { return m_CorrData.IFCorr; } }
    public double GainValue { get { return m_CorrData.m_GainValue; } }
    public double[] DACorr { get { return m_CorrData.m_DACorr; } }
    virtual public double[] MarkerData { get { return m_CorrData.m_MarkerData; } }
    virtual public double OptXTX { get { return m_CorrData.OXTX; } }
    virtual public double OptXTY { get { return m_CorrData.OXTY; } }
    virtual public double MaxXTalk { get { return m_CorrData.MaxXTValue; } }
    #endregion

    /// <summary>
    /// Every scalar and array value is sent, even when it is null or zero, so those fields are
    /// overwritten on the target. The three structs are sent only when present, so a null struct
    /// leaves the target's previous table in place. Close is called last, after all setters.
    /// </summary>
    public void PushInformation(IRayCorrSetter irs)
    {
      

      irs.SetFreqIdx(m_fidx);
      irs.SetFreq(this.m_CorrData.m_Freq);
      irs.SetZPhase(this.m_CorrData.m_Ph0);

      
      irs.SetLTempLaser(m_CorrData.LTempLaser);
      irs.SetLTempReceiver(m_CorrData.LTempReceiver);
      irs.SetLTempBoard(m_CorrData.LTempBoard);
      
      irs.SetBAmpPol(m_CorrData.BAmpPol);
      irs.SetOptXT(m_CorrData.OXTX, m_CorrData.OXTY);
      irs.SetIFCorr(m_CorrData.IFCorr);
      irs.SetMarkerData(m_CorrData.m_MarkerData);
      irs.SetGainValue(m_CorrData.m_GainValue);
      irs.SetXorFlag(m_CorrData.XorFlag);
      irs.SetMaxXTalk(m_CorrData.MaxXTValue);

      // SetDACorr scales the odd entries from index 2 on, so they go out in their original units.
      double[] da = m_CorrData.m_DACorr;
      if (da != null)
      {
        // Cloned so that scaling back up does not alter m_DACorr, which must stay in its divided
        // form.
        da = (double[]) da.Clone();
        for (int i = 2; i + 1 < da.Length; i += 2)
        {
          // Example: a stored entry 3 of 2.0 is sent as 33334.0, and the receiving SetDACorr
          // divides it back to 2.0. Entries 0, 1, 2 and all even indices pass through unchanged.
          da[i + 1] = da[i + 1] * 16667.0;
        }
      }
      irs.SetDACorr(da);

      if(m_ddcorr != null)
      {
        irs.SetDCorr(m_ddcorr.CStart, m_ddcorr.CStep, m_ddcorr.Tbl);
      }
      if (m_adcorr != null)
      {
        irs.SetAnglDistCorr(m_adcorr.AnStart, m_adcorr.AnStep, m_adcorr.AnWidth, m_adcorr.AnTbl);
      }
      if (m_acorr != null)
      {
        // The step is always passed as 1 here, whatever step value the ACorr table was originally
        // set with.
        irs.SetACorr(1, m_acorr.ACorr);
      }


      irs.Close();


    }





    #region IRayCorrSetter Members

    public void SetFreqIdx(string fidx) { m_fidx = fidx; }
    /// <summary>
    /// Nothing needs to be flushed here, because each setter writes its value directly.
    /// </summary>
    public void Close() { }
    public void SetACorr(int step, int[] val) { m_acorr = new ACorrStruct(step, val); }
    public void SetACorrVar(int[] val) { m_acorr = new ACorrStruct(val); }
    public void SetAnglDistCorr(int start, int step, int width, int[] val) { m_adcorr = new AngDistCorrStruct(start, step, width, val); }
    public void SetBAmpPol(double[] val) { m_CorrData.BAmpPol = val; }
    public void SetDCorr(int start, int step, int[] val) { m_ddcorr = new DistDistCorrStruct(start, step, val); }
    public void SetFreq(double val) { m_CorrData.SetFreqValue(val);}
    public void SetIFCorr(int val) { m_CorrData.IFCorr = val; }
    public void SetLTempBoard(double[] val) { m_CorrData.LTempBoard = val; }
    public void SetLTempLaser(double[] val) { m_CorrData.LTempLaser = val; }
    public void SetLTempRM(double[] val) { }
    public void SetLTempReceiver(double[] val) { m_CorrData.LTempReceiver = val; }
    public void SetMarkerData(double[] val) { m_CorrData.m_MarkerData = val; }
    public void SetOptXT(double x, double y)
    {
      m_CorrData.OXTX = x; m_CorrData.OXTY = y;
    }
    public void SetZPhase(int val) { m_CorrData.m_Ph0 = val; }

    /// <summary>
    /// The null is assigned first so that passing null clears the table. Otherwise a copy is
    /// stored, so later changes by the caller to its own array do not reach this object.
    /// </summary>
    public void SetDACorr(double[] val)
    {
      m_CorrData.m_DACorr = val;
      if (val != null)
      {
        m_CorrData.m_DACorr = (double[]) val.Clone();
        for (int i = 2; i < val.Length; i += 2)
        {
          // Reads from val rather than the copy, so the division is applied exactly once per
          // entry: 33334 becomes 2.0.
          m_CorrData.m_DACorr[i + 1] = val[i + 1] / 16667.0;
        }
        
      }
    }

    #endregion

    #region IRayCorrSetter Members


    public void SetGainValue(double val)
    {
      m_CorrData.m_GainValue = val;
    }

    #endregion


    #region IRayCorrSetter Members


    public void SetXorFlag(int val)
    {
      m_CorrData.XorFlag = val;
    }

    public void SetMaxXTalk(double val)
    {
      m_CorrData.MaxXTValue = val;
    }

    #endregion
  }
}
