/*
 * Base for a filter that runs on its own worker thread. The constructor builds input and output
 * pins from DeclarePinAttr attributes on the concrete type. _Start activates the output pins and
 * starts a thread that calls Run repeatedly. The loop ends when Run returns false, when m_stop
 * becomes nonzero, or after an OutOfMemoryException. Other exceptions from Run go to ProcessError,
 * which calls OnOuterError on every other filter reachable through connected pins and then logs
 * through OnInnerError. _Stop raises the flag, waits up to one second, aborts the thread if it is
 * still alive, and deactivates the output pins.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections;
using melvania.lib.HWEnv;

namespace melvania.lib.Streaming {

public abstract class BaseFilter : IFilter
{
	protected StreamWriter m_Log;
	public StreamWriter Log {
	    get { return m_Log; }
	}
	protected BaseOutputPin []m_OutPins;
	protected BaseInputPin []m_InPins;
	protected Thread m_Thread;
	/// <summary>
	/// Builds a new table keyed by pin name on every call, so a later pin with the same name
	/// replaces an earlier one; with no pins the table is empty, never null.
	/// </summary>
	public Hashtable OutPins { get { 
		Hashtable pins = new Hashtable();
		if(m_OutPins != null) {
			for(int i=0; i<m_OutPins.Length; i++) {
				pins[m_OutPins[i].Name] = m_OutPins[i];
			}
		}
		return pins; } }
	public Hashtable InPins { get {
		Hashtable pins = new Hashtable();
		if(m_InPins != null) {
			for(int i=0; i<m_InPins.Length; i++) {
				pins[m_InPins[i].Name] = m_InPins[i];
			}
		}
		return pins;
	} }
	/// <summary>
	/// Stop flag: 1 before start, set to 0 by _Start and incremented by _Stop; the worker loop runs
	/// only while it is exactly 0, and Stopped exposes it.
	/// </summary>
	protected int m_stop=1;

	public abstract void OnInPinAfterReceiveConnection(IPin _in);
	public abstract bool Run();
	/// <summary>
	/// Reads attributes of the runtime type, inherited ones included, so a derived class declares
	/// its pins with attributes rather than by creating them in its own constructor.
	/// </summary>
	public BaseFilter()
	{
		ArrayList outpins = new ArrayList();
		ArrayList inpins = new ArrayList();
		Type type = this.GetType();
		foreach(Attribute a in type.GetCustomAttributes(true))
		{
			DeclarePinAttr dm = a as DeclarePinAttr;
			if(dm != null) {
				IPin pin = dm.Instance(this);
				if(pin != null) {
					if(pin.Dir == PinDir.Output)
						outpins.Add(pin as BaseOutputPin);
					else
						inpins.Add(pin as BaseInputPin);
					// Lets a subclass add extra pins to the lists while they are still being
					// built; BaseStreamFilter adds linked input pins here.
					OnAfterCreatePin(pin, inpins, outpins);
				}
			}
		}
		// Pin arrays are left null rather than empty when there are no pins, so every loop over
		// them checks for null first.
		if(outpins.Count > 0)
			m_OutPins = (BaseOutputPin [])outpins.ToArray(typeof(BaseOutputPin));
		else
			m_OutPins = null;
		if(inpins.Count > 0)
			m_InPins = (BaseInputPin [])inpins.ToArray(typeof(BaseInputPin));
		else
			m_InPins = null;
	}
    public virtual void PrintStatistics(TextWriter _log)
    {
    }
	protected virtual void OnAfterCreatePin(IPin pin, ArrayList inpins, ArrayList outpins)
	{
	}

	public int Stopped { get { return m_stop; } }

	private void ThreadProc()
	{
		bool ok = true;
		while(m_stop == 0 && ok != false) {
		    try {
			ok = Run();
		        if(!ok)
		    		break;
		    } catch(System.Exception e) {
			ProcessError(e);
			// Only an OutOfMemoryException ends the loop; after any other exception Run is called
			// again while the flag is still 0.
			if(e is System.OutOfMemoryException) {
			    break;
			}
		    }
		}
	}
    /// <summary>
    /// Depth-first walk over pin connections in both directions, using graph as the visited set;
    /// head must not already be a key, because Hashtable.Add throws on a duplicate key.
    /// </summary>
    public void CollectGraph(BaseFilter head, Hashtable graph)
    {
	graph.Add(head, 0);
	if(head.m_InPins != null) {
	    for(int i=0; i<head.m_InPins.Length; i++) {
		if(head.m_InPins[i].ConnectedTo != null) {
		    BaseFilter tfilter = (head.m_InPins[i].ConnectedTo.Host as BaseFilter);
		    if(tfilter != null && !graph.Contains(tfilter)) {
			CollectGraph(tfilter, graph);
		    }
		}
	    }
	}
	if(head.m_OutPins != null) {
	    for(int i=0; i<head.m_OutPins.Length; i++) {
		if(head.m_OutPins[i].ConnectedTo != null) {
		    BaseFilter tfilter = (head.m_OutPins[i].ConnectedTo.Host as BaseFilter);

		    if(tfilter != null && !graph.Contains(tfilter)) {
			CollectGraph(tfilter, graph);
		    }
		}
	    }
	}
    }
    /// <summary>
    /// Returns OnInnerError's result, which ThreadProc ignores; the loop decision is made only by
    /// the exception type.
    /// </summary>
    protected bool ProcessError(Exception e)
    {
	Hashtable graph = new Hashtable();
	CollectGraph(this, graph);
	foreach(BaseFilter f in graph.Keys) {
	    if(f != this)
		f.OnOuterError(this);
	}
	return OnInnerError(e);
    }
    protected virtual bool OnInnerError(Exception e)
    {
	if(e != null) {
	    WriteToLog(e.Message);
	    WriteToLog(e.StackTrace);
	} else
	    WriteToLog("Unknown error!!!");
	return false;
    }
    protected virtual void OnOuterError(BaseFilter errorsrc)
    {
    }

    /// <summary>
    /// Falls back to the HWEnv writer when no log stream is set.
    /// </summary>
    protected void WriteToLog(string fmt, params object[] arg)
    {
	if(m_Log != null) {
	    m_Log.WriteLine(fmt, arg);
	} else
	    HWEnv.HWEnv.WriteLine(fmt, arg);
    }

    public bool _Start()	// to be run for all filters immeadiately
    {
		// A second call returns false while a thread exists; because _Stop clears m_Thread, the
		// filter can be started again after stopping.
		if(m_Thread != null)		// suppose to be run once
			return false;
		// Output pins are activated before the thread exists, so the first Run call can already
		// deliver through them.
		if(m_OutPins != null) {		// start any Output Pins first
			for(int i=0; i<m_OutPins.Length; i++) {
				m_OutPins[i].Active();
			}
		}
		m_stop = 0;
		ThreadStart ts = new ThreadStart(ThreadProc);
		Thread th = new Thread(ts);
		m_Thread = th;
		m_Thread.Name = GetType().Name;
		m_Thread.Start();
		return true;
    }
    public virtual void Start()		// virtual thread start
    {
    }
    public virtual void Stop()		// virtual thread stop
    {
    }

    
    public bool _Stop()		// non-virtual thread stop
    {
		// Any nonzero value stops the loop, and repeated calls keep it above zero, which
		// FilterChain.Stop reads as already stopping.
		Interlocked.Increment(ref m_stop);	// force to stop 
		if(m_Thread != null) {
			if(m_Thread.IsAlive) {
				m_Thread.Join(1000);	// give a second to stop
				if(m_Thread.IsAlive) {
					m_Thread.Abort();
				}
			}
			// Output pins are deactivated only when a thread had been started.
			m_Thread = null;
			// stop all output pins
			if(m_OutPins != null) {
				for(int i=0; i<m_OutPins.Length; i++) {
					m_OutPins[i].Inactive();
				}
			}
		}
		return true;
    }
    /// <summary>
    /// Blocks the caller until the worker thread ends; the result of _Start is ignored.
    /// </summary>
    public virtual bool StartSync()
    {
	_Start();
	SyncWaitStop();
	return true;
    }
    public virtual void SyncWaitStop()
    {
	if(m_Thread != null)
	    m_Thread.Join();
    }
    // wait until thread will be complete or cancel event will be set
    public virtual bool SyncWaitStop(WaitHandle cancel)
    {
	// Polls the thread in one-second joins and checks cancel for 10 ms between them; returns false
	// if cancel fires first, and true when the thread ends or none exists.
	if(m_Thread != null) {
	    while(!m_Thread.Join(1000)) {
		if(cancel.WaitOne(10, true))
		    return false;
	    }
	}
	return true;
    }
    /// <summary>
    /// Default hooks accept every sample and end of stream.
    /// </summary>
    public virtual bool OnBeforeReceiveSample(string pinname, CMediaSample smp)
    {
	return true;
    }
    public virtual bool OnAfterReceiveSample(string pinname, CMediaSample smp)
    {
	return true;
    }
    public virtual bool OnReceiveEndOfStream(string pinname)
    {
	return true;
    }
}
}
