/*
 * Stream filter that passes each incoming sample to every connected output pin as a separate
 * clone.
 */
using System.Collections;
using melvania.lib.HWEnv;

namespace melvania.lib.Streaming {
public abstract class BaseMUXFilter : BaseStreamFilter
{

    public BaseMUXFilter(string name, FilterChain _chain) : base(name, _chain)
    {
    }

    protected override bool ProcessSample(string name, CMediaSample smp)
    {
	Hashtable outlist = OutPins;
	for(int i=0; i<m_OutPins.Length; i++) {
	    if(m_OutPins[i].ConnectedTo != null) {
		m_OutPins[i].Deliver(smp.Clone() as CMediaSample);
	    }
	}
	// Returning true lets Run dispose the original once every clone has been delivered.
	return true;
    }
}
}
