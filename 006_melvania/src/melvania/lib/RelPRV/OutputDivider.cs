/*
 * Read-only view of one output divider entry. Its division factor and frequency limits are read
 * from the wrapped entry on every access.
 */
namespace melvania.lib.RelPRV
{
    internal class OutputDivider:melvania.lib.Interfaces.IOutputDivider
    {
    readonly melvania.lib.RelPRVClasses.OutputDividerType m_o;
    internal OutputDivider(melvania.lib.RelPRVClasses.OutputDividerType _o)
    {
        m_o = _o;
    }


    #region IOutputDivider Members

    public int DivK
    {
        get { return m_o.DivK; }
    }

    public double HighFrequencyLimit
    {
        get { return m_o.HighFrequencyLimit; }
    }

    public double LowFrequencyLimit
    {
        get { return m_o.LowFrequencyLimit; }
    }

    #endregion
    }
}
