/*
 * Holds named filters in an ordered list, connects their pins and runs them. Filters without input
 * pins go to the front when added, and OrderChain moves filters without output pins to the end, so
 * the list runs roughly from sources to sinks. Start completes the connections, then starts every
 * filter in reverse list order, so downstream filters run before their sources. An incomplete
 * chain is reported, disconnected and rejected with an exception. Cancel and RunSync both end in
 * Stop, which stops the threads, may print statistics and disconnects the output pins.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using System.Text.RegularExpressions;
using System.IO;
using melvania.lib.HWEnv;

namespace melvania.lib.Streaming {
public class FilterChain : IFilterChain
{
	/// <summary>
	/// Manual reset, so once Cancel sets it, it stays set for every filter that reads StopEvent.
	/// </summary>
	protected ManualResetEvent m_Cancel;
	public ManualResetEvent StopEvent { get { return m_Cancel; } }
	
	private ArrayList m_Filters = new ArrayList();

	/// <summary>
	/// Struct entries compare by field values, which is how Remove finds an entry matching name and
	/// filter.
	/// </summary>
	private struct ChainElement {
	    public string m_Name;
	    public BaseFilter m_Filter;
	    public ChainElement(string name, BaseFilter filter) {
		m_Name = name;
		m_Filter = filter;
	    }
	}

	public FilterChain()
	{
		m_Cancel = new ManualResetEvent(false);
	}
	
	public BaseFilter this[int idx] {
	    get {
		ChainElement elem = (ChainElement)m_Filters[idx];
		return elem.m_Filter;
	    }
	}

	/// <summary>
	/// Linear search returning the first entry with that name, or null when there is none.
	/// </summary>
	public BaseFilter this[string name] {
	    get {
		foreach(ChainElement e in m_Filters) {
		    if(e.m_Name == name)
			return e.m_Filter;
		}
		return null;
	    }
	}
	/// <summary>
	/// A duplicate name returns false and stores nothing; BaseChainedFilter ignores this result.
	/// </summary>
	public bool AddFilter(string name, BaseFilter filter)
	{
		foreach(ChainElement e in m_Filters) {
		    if(e.m_Name == name)
			return false;
		}
		ChainElement c = new ChainElement(name, filter);
		// Relies on the filter's pins already existing, which holds because BaseFilter's
		// constructor runs first.
		if(filter.InPins.Count == 0) {
		    m_Filters.Insert(0, c);
		} else {
		    m_Filters.Add(c);
		}
		return true;
	}
	public void RemoveFilter(string name)
	{
	    foreach(ChainElement e in m_Filters) {
		if(e.m_Name == name) {
		    m_Filters.Remove(e);
		    break;
		}
	    }
	}
	/// <summary>
	/// Moves sinks to the end while keeping the relative order of both the sinks and the remaining
	/// filters.
	/// </summary>
	public void OrderChain()
	{
	    ArrayList remove = new ArrayList();
	    // collect sinks
	    foreach(ChainElement e in m_Filters) {
		if(e.m_Filter.OutPins.Count == 0) {
		    remove.Add(e);
		}
	    }
	    foreach(ChainElement e in remove)
		m_Filters.Remove(e);
	    // add sinks in the end
	    m_Filters.AddRange(remove);
	    // sinks are the last
	    
	}
	public int AddConnection(string rulesstring)
	{
		int count = 0;
	    // Each rule is "filter.pin=filter.pin;" and needs the semicolon; either side may name the
	    // output. For "dst.In=src.Out;", dst has no output pin "In", so the sides swap and src.Out
	    // connects to dst.In.
	    Regex expr = new Regex(@"(?<lfilter>\w+)\.(?<lpin>\w+)=(?<rfilter>\w+)\.(?<rpin>\w+);",RegexOptions.Compiled);
	    MatchCollection mc = expr.Matches(rulesstring);
	    foreach(Match m in mc) {
			BaseFilter lfilter = this[m.Result("${lfilter}")];
			BaseFilter rfilter = this[m.Result("${rfilter}")];
			// Rules naming an unknown filter are skipped without notice; the return value counts
			// only the connections made.
			if(lfilter != null && rfilter != null) {
				string lpinname = m.Result("${lpin}");
				string rpinname = "";
				if(lfilter.OutPins.ContainsKey(lpinname))
					rpinname = m.Result("${rpin}");
				else {
					rpinname = lpinname;
					lpinname = m.Result("${rpin}");
					// swap
					BaseFilter tfilter = lfilter;
					lfilter = rfilter;
					rfilter = tfilter;
					if(!lfilter.OutPins.ContainsKey(lpinname))
						continue; // pin not defined: warning
				}
				if(!rfilter.InPins.ContainsKey(rpinname))
					continue;	// pin not defined: warning
				((IPin)lfilter.OutPins[lpinname]).Connect((IPin)rfilter.InPins[rpinname]);
				count++;
			}
	    }
		return count;
	}
	/// <summary>
	/// True only when every input and output pin of every filter is connected.
	/// </summary>
	public bool CheckChainConnected()
	{
	    foreach(ChainElement e in m_Filters) {
		foreach(IPin pin in e.m_Filter.OutPins.Values) {
		    if(pin.ConnectedTo == null)
			return false;
		}
		foreach(IPin pin in e.m_Filter.InPins.Values) {
		    if(pin.ConnectedTo == null)
			return false;
		}
	    }
	    return true;
	}
	public void PrintUnConnected()
	{
	    foreach(ChainElement e in m_Filters) {
		foreach(BaseOutputPin pin in e.m_Filter.OutPins.Values) {
		    if(pin.ConnectedTo == null)
			HWEnv.HWEnv.WriteLine(String.Format("Unable to autoconnect: Filter: {0} Pin {1}", e.m_Name, pin.Name));
		}
		foreach(IPin pin in e.m_Filter.InPins.Values) {
		    if(pin.ConnectedTo == null)
			HWEnv.HWEnv.WriteLine(String.Format("Unable to autoconnect: Filter: {0} Pin {1}", e.m_Name, pin.Name));
		}
	    }
	}
	/// <summary>
	/// Auto-connection is allowed only if no filter has more than one free output or more than one
	/// free input; a filter with a single pin of a kind always passes.
	/// </summary>
	public bool CheckAutoConnection()
	{
	    foreach(ChainElement e in m_Filters) {
		// check for only one output pin available for connection
		int pincount = 0;
		if(e.m_Filter.OutPins.Count > 1) {
		    foreach(IPin pin in e.m_Filter.OutPins.Values) {
			if(pin.ConnectedTo == null)
			    pincount ++;
		    }
		}
		if(pincount > 1)
		    return false;
		// check for only one input pin available for connection
		pincount = 0;
		if(e.m_Filter.InPins.Count > 1) {
		    foreach(IPin pin in e.m_Filter.InPins.Values) {
			if(pin.ConnectedTo == null)
			    pincount ++;
		    }
		}
		if(pincount > 1)
		    return false;
	    }
	    return true;
	}
	void AutoConnectChain()
	{
	    // Links each filter to the next one in the list, so the last filter's outputs are never
	    // handled here. For [src, dec, sink], src's free output goes to dec's first free input and
	    // dec's output to sink's.
	    ChainElement []arr = (ChainElement [])m_Filters.ToArray(typeof(ChainElement));
	    for(int i=0; i<arr.Length-1; i++) {
		foreach(BaseOutputPin pin in arr[i].m_Filter.OutPins.Values) {
		    // Every output pin, even one already connected, must have a packet size and a format,
		    // or the whole start fails.
		    if(pin.PacketSize == 0)
			throw new ApplicationException(String.Format("Failed to propagate pin {0} for {1} because of zero PacketSize", pin.Name, arr[i].m_Name));
		    if(pin.Format == null)
			throw new ApplicationException(String.Format("Failed to propagate pin {0} for {1} because of null Format descriptor", pin.Name, arr[i].m_Name));

		    IPin goal = pin.ConnectedTo;
		    if(goal == null) {
			foreach(IPin pin2 in arr[i+1].m_Filter.InPins.Values) {
			    if(pin2.ConnectedTo == null) {
				goal = pin2;
				break;
			    }
			}
		    }

		    if(goal == null)
			throw new ApplicationException(String.Format("Failed to propagate pin {0} for {1} because no suitable link found", pin.Name, arr[i].m_Name));
		    // Packet size and format are copied downstream before Reconnect, including onto an
		    // existing connection's target.
		    goal.PacketSize = pin.PacketSize;
		    goal.Format = pin.Format;
		    pin.Reconnect(goal);
		}
	    }
	}
	void DisconnectChain()
	{
	    foreach(ChainElement e in m_Filters) {
		foreach(IPin pin in e.m_Filter.OutPins.Values)
		    pin.Disconnect();
	    }
	}
	public bool CompleteConnection()
	{
		OrderChain();
	    bool ret = CheckChainConnected();
	    // Auto-connection is tried only when the chain is not already complete and no filter is
	    // ambiguous.
	    if(!ret && CheckAutoConnection()) {
		AutoConnectChain();
		ret = CheckChainConnected();
	    }
	    return ret;
	}
	public virtual void Start()
	{
	    bool okay = CompleteConnection();
	    if(okay) {
		ChainElement []arr = (ChainElement [])m_Filters.ToArray(typeof(ChainElement));
		// Every worker thread starts before any Start hook runs, both passes going from the sinks
		// back to the sources.
		for(int i=arr.Length-1; i>=0; i--)
		{
		    arr[i].m_Filter._Start();
		}
		for(int i=arr.Length-1; i>=0; i--)
		{
		    arr[i].m_Filter.Start();
		}
	    } else {
		PrintUnConnected();
		DisconnectChain();
		throw new ApplicationException("Attempt to run unconnected chain");
	    }
	}
	public virtual void Stop()
	{
	    foreach(ChainElement e in m_Filters) {
			int ret = e.m_Filter.Stopped;
		// Returns from the whole method at the first filter already stopping. An unstarted filter
		// has m_stop 1, so later filters, the Stop hooks, the statistics and the disconnect are
		// all skipped.
		if(ret > 0)
		    return;	// already stopping
		e.m_Filter._Stop();
	    }
	    foreach(ChainElement e in m_Filters) {
			e.m_Filter.Stop();
	    }
      
		if (melvania.lib.HWEnv.HWDebugging.Trace.PrintStreamStatistics)
	    PrintStatistics(melvania.lib.HWEnv.HWEnv.Log);
	    DisconnectChain();
	}
	
	/// <summary>
	/// Waits without a time limit on each filter's thread, in list order.
	/// </summary>
	public void SyncWaitComplete()
	{
	    foreach(ChainElement e in m_Filters) {
		e.m_Filter.SyncWaitStop();
	    }
	    
	}
	public void Cancel() 
	{
	    try {				// must kill zombies
		// The event is set before waiting so stream filters can abort, and Stop runs even if the
		// wait throws.
		m_Cancel.Set();		// streamfilters abort stream
		SyncWaitComplete(); // wait for actual completion
	    } finally { 
		Stop();		// stop filters and threads
	    }
	}
	public void RunSync()
	{
	    try {
		// If Start fails, RunAsync has already called Stop, so the Stop in finally returns at once
		// on the first filter.
		RunAsync();
		SyncWaitComplete();
	    } catch(System.Exception e) {
		HWDebugging.DiagnosticMessage(e.ToString());
	    } finally {
		Stop();
	    }
	}
	public virtual void RunAsync()
	{
	    try {
		Start();
	    } catch(System.Exception e) {
		HWDebugging.DiagnosticMessage(e.ToString());
		Stop();
	    }
	}
	public virtual void PrintStatistics(TextWriter _log)
	{
	    foreach(ChainElement e in m_Filters) {
		_log.WriteLine(String.Format("\tStatistics for Filter {0} ", e.m_Name));
		e.m_Filter.PrintStatistics(_log);
		// Each input pin is treated as a BaseInputPin so its allocator and sample count can be
		// printed.
		foreach(BaseInputPin pin in e.m_Filter.InPins.Values) {
		    if(pin.m_Allocator == null)
			_log.WriteLine(String.Format("\t    InPin {0} - empty Allocator", pin.Name));
		    else
			_log.WriteLine(String.Format("\t    InPin {0} MaxSamples {1}", pin.Name, pin.SampleCount));
		    if(pin is BaseInputQueuePin) {
			BaseInputQueuePin qpin = pin as BaseInputQueuePin;
			_log.WriteLine(String.Format(" \t\tQueued Max Queue Length {0}", qpin.MaxLength));
		    }
		}
	    }
	}

	public virtual void BuildChainComponents()
	{
	}

}
}
