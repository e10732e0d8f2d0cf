/*
 * Queue-driven filter: input queue pins collect samples, and the receive hooks set m_Ready to wake
 * the worker. Each Run call takes at most one sample from the first non-empty queue pin, in pin
 * order. It passes the sample to ProcessSample, or passes an end marker to ProcessEndOfStream, and
 * then returns. When every queue is empty, Run waits on m_Ready for up to 30 seconds. Each output
 * pin named by a DeclarePinLink attribute gets a matching linked input queue pin during pin
 * creation.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Collections;

namespace melvania.lib.Streaming {

public abstract class BaseStreamFilter : BaseChainedFilter
{
    /// <summary>
    /// Auto-reset: each Set releases a single wait, and a Set made while nobody waits is kept only
    /// once, which is why Run rescans every queue after waking.
    /// </summary>
    protected AutoResetEvent m_Ready = new AutoResetEvent(false);

    public BaseStreamFilter(string name, IFilterChain _chain) : base(name, _chain)
    {
    }

    protected abstract bool ProcessSample(string name, CMediaSample smp);

    public override bool OnAfterReceiveSample(string pinname, CMediaSample smp)
    {
		m_Ready.Set();
		return true;
    }

    public override bool OnReceiveEndOfStream(string pinname)
    {
		m_Ready.Set();
		return true;
    }

    protected virtual bool ProcessEndOfStream(string name)
    {
		if(m_OutPins != null) {
			for(int i=0; i<m_OutPins.Length; i++) {
				if(m_OutPins[i].ConnectedTo != null) {
					m_OutPins[i].DeliverEndOfStream();
				}
			}
		}
		return true;
    }

    protected const int StreamTimeout = 30000;	// frame timeout
    protected override void OnOuterError(BaseFilter errorsrc)
    {
		try {
			// Pushes end of stream into each connected input, so this filter's own Run exits
			// through ProcessEndOfStream, then waits for its worker thread to end.
			for(int i=m_InPins.Length, j=0; j<i; j++) {
				if(m_InPins[j].ConnectedTo != null) {
					m_InPins[j].EndOfStream();
				}
			}
			SyncWaitStop();
		} 
		finally {
			base.OnOuterError(errorsrc);
		}
    }
    public virtual void OnEmptyQueue()
	{
	    WriteToLog(String.Format("10 sec. timeout: {0}", GetType().FullName));
	}
    public override bool Run() {
		bool ret;
		try {
			for(int i=m_InPins.Length, j=0; j<i; j++) {
			    BaseInputQueuePin pin = m_InPins[j] as BaseInputQueuePin;
			    if(pin != null) {
					Queue q = pin.Samples;
					CMediaSample smp = null;
					if(q.Count > 0) {
						smp = q.Dequeue() as CMediaSample;
						if(smp != null) {
							if(smp is EndOfStreamSample)
								return !ProcessEndOfStream(pin.Name); 	// call handler for EOS
							// The sample is disposed only when ProcessSample returns true; on
							// false it stays with the subclass.
							if(ProcessSample(pin.Name, smp))	// free media sample only within loop
								smp.Dispose();					// to give a chance of Lowlevel APIs to free it
						}
						// Returning after a single sample lets the worker loop check the stop flag
						// between samples.
						return true;
					}
			    }
			}
			// A timeout only calls OnEmptyQueue, and Run still returns true, so the worker keeps
			// waiting.
			bool ok = m_Ready.WaitOne(StreamTimeout, false);	// LongTimeout used to notify of deadlocks
			if(!ok)
			    OnEmptyQueue();
			ret = true;
		} catch(Exception e) {
			WriteToLog("Error in BaseStreamFilter:" + e.Message);
			WriteToLog(e.StackTrace);
			ret = false;
		}
		return ret;
    }

    protected override void OnAfterCreatePin(IPin pin, ArrayList inpins, ArrayList outpins)
    {
	BaseOutputPin outpin = pin as BaseOutputPin;
	if(outpin != null) {
	    Type type = this.GetType();
	    foreach(Attribute a in type.GetCustomAttributes(true))
	    {
		DeclarePinLink pl = a as DeclarePinLink;
		if(pl != null) {
		    if(pl.Link == outpin.Name) {
			IPin t = new BaseInputQueueLinkedPin(this, pl.Name, outpin, 0);
			inpins.Add(t);
		    }
		}
	    }
	}
    }
}
}
