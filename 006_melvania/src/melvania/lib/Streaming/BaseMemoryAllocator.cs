using System;
using System.Collections;
using System.Threading;

namespace melvania.lib.Streaming {
/// <summary>
/// A fixed pool of samples of one type for the input pin that owns it. GetBuffer waits until a
/// sample comes back through NotifyFree.
/// </summary>
public class BaseMemoryAllocator : IMemoryAllocator
{
	protected int m_Count;
	protected Type m_SampleType;
	protected IPin m_Host;
	protected Queue m_Free = new Queue();
	protected bool m_Commited;
	int m_MaxUsed;

	public BaseMemoryAllocator(int size, Type sampleType, IPin host)
	{
		m_Count = size;
		m_SampleType = sampleType;
		m_Host = host;
	}
	public int SampleCount { get { return m_Count; } }
	public bool Commited { get { return m_Commited; } }
	/// <summary>
	/// Most samples out of the pool at one time.
	/// </summary>
	public int MaxUsed { get { return m_MaxUsed; } }

	/// <summary>
	/// A sample type with an int constructor gets the host pin's packet size, any other its
	/// parameterless constructor.
	/// </summary>
	protected virtual CMediaSample CreateNewSample()
	{
		if(m_SampleType.GetConstructor(new Type[] { typeof(int) }) != null)
			return (CMediaSample)Activator.CreateInstance(m_SampleType, new object[] { m_Host.PacketSize });
		return (CMediaSample)Activator.CreateInstance(m_SampleType);
	}
	public bool Commit()
	{
		lock(m_Free) {
			if(m_Commited)
				return true;
			m_Free.Clear();
			for(int i=0; i<m_Count; i++) {
				CMediaSample smp = CreateNewSample();
				smp.Owner = this;
				smp.IsInUse = false;
				m_Free.Enqueue(smp);
			}
			m_Commited = true;
			Monitor.PulseAll(m_Free);
		}
		return true;
	}
	public bool Decommit()
	{
		lock(m_Free) {
			m_Commited = false;
			m_Free.Clear();
			Monitor.PulseAll(m_Free);
		}
		return true;
	}
	public CMediaSample GetBuffer()
	{
		lock(m_Free) {
			if(!m_Commited)
				Commit();
			while(m_Free.Count == 0)
				Monitor.Wait(m_Free);
			CMediaSample smp = (CMediaSample)m_Free.Dequeue();
			smp.IsInUse = true;
			if(m_Count - m_Free.Count > m_MaxUsed)
				m_MaxUsed = m_Count - m_Free.Count;
			return smp;
		}
	}
	public void NotifyFree(CMediaSample smp)
	{
		lock(m_Free) {
			smp.IsInUse = false;
			if(m_Commited) {
				m_Free.Enqueue(smp);
				Monitor.Pulse(m_Free);
			}
		}
	}
}
}
