/*
 * Holds a gain value and a correction table in public fields and exposes them read-only through
 * the IDACorrData properties.
 */
using melvania.lib.Interfaces;
using melvania.lib.Gen;
namespace melvania.CorrLib
{
  public class DACorrData : IDACorrData
  {
    public double m_Gain;
    public double [] m_DACorrTable;
    #region IDACorrData Members

    public double GainValue
    {
      get { return m_Gain; }
    }

    public double[] DACorrTable
    {
      get { return m_DACorrTable; }
    }

    #endregion
  }
}
