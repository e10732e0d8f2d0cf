using System;
using System.Collections;
using melvania.lib.StreamFormats;

namespace melvania.lib.Streaming {
/// <summary>
/// Common part of input and output pins: the host filter, the name, and the peer, packet size and
/// format of the link.
/// </summary>
public abstract class BasePin : IPin
{
	protected IFilter m_Host;
	protected string m_Name;
	protected IPin m_ConnectedTo;
	public int m_PacketSize;
	protected StreamFormatDescriptor m_Format;

	public BasePin(IFilter host, string name)
	{
		m_Host = host;
		m_Name = name;
	}
	public IFilter Host { get { return m_Host; } }
	public string Name { get { return m_Name; } }
	public abstract PinDir Dir { get; }
	public IPin ConnectedTo { get { return m_ConnectedTo; } set { m_ConnectedTo = value; } }
	public virtual int PacketSize { get { return m_PacketSize; } set { m_PacketSize = value; } }
	public StreamFormatDescriptor Format { get { return m_Format; } set { m_Format = value; } }
	public virtual bool IsLinked { get { return false; } }
	public virtual IPin LinkedTo { get { return null; } }
	public abstract bool Connect(IPin receive_pin);
	public abstract bool ReceiveConnection(IPin connector);
	public bool Reconnect(IPin receive_pin)
	{
		Disconnect();
		return Connect(receive_pin);
	}
	public virtual bool Disconnect()
	{
		IPin peer = m_ConnectedTo;
		m_ConnectedTo = null;
		if(peer != null && peer.ConnectedTo == this)
			peer.Disconnect();
		return true;
	}
}

/// <summary>
/// Hands samples to the connected input pin; buffers to fill come from that pin's allocator.
/// </summary>
public class BaseOutputPin : BasePin
{
	bool m_Active;
	public BaseOutputPin(IFilter host, string name) : base(host, name)
	{
	}
	public override PinDir Dir { get { return PinDir.Output; } }
	public bool IsActive { get { return m_Active; } }

	/// <summary>
	/// The input side takes this pin's packet size and format, then its host is told.
	/// </summary>
	public override bool Connect(IPin receive_pin)
	{
		if(receive_pin == null || receive_pin.Dir != PinDir.Input)
			return false;
		if(m_PacketSize != 0)
			receive_pin.PacketSize = m_PacketSize;
		if(m_Format != null)
			receive_pin.Format = m_Format;
		if(!receive_pin.ReceiveConnection(this))
			return false;
		m_ConnectedTo = receive_pin;
		return true;
	}
	public override bool ReceiveConnection(IPin connector)
	{
		return false;
	}
	public void Active()
	{
		BaseInputPin pin = m_ConnectedTo as BaseInputPin;
		if(pin != null)
			pin.Commit();
		m_Active = true;
	}
	public void Inactive()
	{
		m_Active = false;
	}
	public CMediaSample GetDeliveryBuffer()
	{
		BaseInputPin pin = m_ConnectedTo as BaseInputPin;
		if(pin == null)
			throw new ApplicationException(String.Format("Pin {0} is not connected", m_Name));
		return pin.GetBuffer();
	}
	/// <summary>
	/// With no peer the sample goes straight back to its pool.
	/// </summary>
	public bool Deliver(CMediaSample smp)
	{
		BaseInputPin pin = m_ConnectedTo as BaseInputPin;
		if(pin == null) {
			smp.Dispose();
			return false;
		}
		return pin.Receive(smp);
	}
	public bool DeliverEndOfStream()
	{
		BaseInputPin pin = m_ConnectedTo as BaseInputPin;
		if(pin == null)
			return false;
		pin.EndOfStream();
		return true;
	}
}

/// <summary>
/// Input pin that passes each sample to its host's callbacks. The allocator is made when the pin
/// is first committed, so a packet size set after connecting still counts.
/// </summary>
public class BaseInputPin : BasePin
{
	public IMemoryAllocator m_Allocator;
	protected int m_PoolSize;

	public BaseInputPin(IFilter host, string name, int pool) : base(host, name)
	{
		m_PoolSize = pool;
	}
	public override PinDir Dir { get { return PinDir.Input; } }
	public int SampleCount { get { return m_Allocator == null ? 0 : m_Allocator.SampleCount; } }

	/// <summary>
	/// A plain input pin uses no pool of its own.
	/// </summary>
	public virtual IMemoryAllocator CreateAllocator()
	{
		return null;
	}
	public bool Commit()
	{
		if(m_Allocator == null)
			m_Allocator = CreateAllocator();
		return m_Allocator == null || m_Allocator.Commit();
	}
	public CMediaSample GetBuffer()
	{
		Commit();
		if(m_Allocator == null)
			throw new ApplicationException(String.Format("Pin {0} has no allocator", m_Name));
		return m_Allocator.GetBuffer();
	}
	public override bool Connect(IPin receive_pin)
	{
		return receive_pin != null && receive_pin.Connect(this);
	}
	public override bool ReceiveConnection(IPin connector)
	{
		m_ConnectedTo = connector;
		m_Host.OnInPinAfterReceiveConnection(this);
		return true;
	}
	/// <summary>
	/// A sample the host refuses before taking it is disposed here.
	/// </summary>
	public virtual bool Receive(CMediaSample smp)
	{
		if(!m_Host.OnBeforeReceiveSample(m_Name, smp)) {
			smp.Dispose();
			return false;
		}
		return m_Host.OnAfterReceiveSample(m_Name, smp);
	}
	public virtual void EndOfStream()
	{
		m_Host.OnReceiveEndOfStream(m_Name);
	}
}

/// <summary>
/// Keeps received samples, and an EndOfStreamSample at the end, in a queue that the host's thread
/// drains (BaseStreamFilter.Run).
/// </summary>
public class BaseInputQueuePin : BaseInputPin
{
	Queue m_Samples = Queue.Synchronized(new Queue());
	int m_MaxLength;

	public BaseInputQueuePin(IFilter host, string name, int pool) : base(host, name, pool)
	{
	}
	public Queue Samples { get { return m_Samples; } }
	public int MaxLength { get { return m_MaxLength; } }

	public override bool Receive(CMediaSample smp)
	{
		if(!m_Host.OnBeforeReceiveSample(m_Name, smp)) {
			smp.Dispose();
			return false;
		}
		m_Samples.Enqueue(smp);
		if(m_Samples.Count > m_MaxLength)
			m_MaxLength = m_Samples.Count;
		return m_Host.OnAfterReceiveSample(m_Name, smp);
	}
	public override void EndOfStream()
	{
		m_Samples.Enqueue(new EndOfStreamSample());
		m_Host.OnReceiveEndOfStream(m_Name);
	}
}

/// <summary>
/// Queued input tied to an output pin of the same filter (DeclarePinLink).
/// </summary>
public class BaseInputQueueLinkedPin : BaseInputQueuePin
{
	BaseOutputPin m_Link;
	public BaseInputQueueLinkedPin(IFilter host, string name, BaseOutputPin link, int pool) : base(host, name, pool)
	{
		m_Link = link;
	}
	public override bool IsLinked { get { return true; } }
	public override IPin LinkedTo { get { return m_Link; } }
}

/// <summary>
/// Queued input that owns a pool of m_PoolSize samples made by CreateAllocator; the upstream
/// output fills them through GetDeliveryBuffer.
/// </summary>
public abstract class BasePacketInputPin : BaseInputQueuePin
{
	public BasePacketInputPin(IFilter host, string name, int pool) : base(host, name, pool)
	{
	}
	public abstract override IMemoryAllocator CreateAllocator();
}
}
