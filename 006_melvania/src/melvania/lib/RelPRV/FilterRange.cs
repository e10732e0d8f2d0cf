/*
 * Wraps one modulation filter range entry from a synthesizer configuration as an IFilterRange.
 */
namespace melvania.lib.RelPRV
{
    internal class FilterRange : melvania.lib.Interfaces.IFilterRange
    {
        readonly melvania.lib.RelPRVClasses.FilterRangeType m_f;
        internal FilterRange(melvania.lib.RelPRVClasses.FilterRangeType _f)
        {
            m_f = _f;
        }
    }
}
