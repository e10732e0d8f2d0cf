/*
 * Filter base that adds itself to its chain under a name at construction and exposes a replaceable
 * stop event.
 */
using System.Threading;


namespace melvania.lib.Streaming {
public abstract class BaseChainedFilter : BaseFilter
{
	protected ManualResetEvent m_Cancel;
	protected IFilterChain m_Chain;
	public ManualResetEvent StopEvent { get { return m_Cancel; } set { m_Cancel = value; } }

	public BaseChainedFilter(string name, IFilterChain _chain)
	{
		m_Chain = _chain;
		_chain.AddFilter(name, this);
	}
}
}
