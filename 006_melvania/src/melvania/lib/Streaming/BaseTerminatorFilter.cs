/*
 * Sink stream filter that drops every sample, returning true so Run disposes it.
 */
using melvania.lib.HWEnv;

namespace melvania.lib.Streaming {
public abstract class BaseTerminatorFilter : BaseStreamFilter
{
	
	public BaseTerminatorFilter(string name, IFilterChain _chain) : base(name, _chain)
	{
	}
	protected override bool ProcessSample(string name, CMediaSample smp)
	{
	    return true;
	}
}
}
