/*
 * Wraps arbitrary objects as streaming media samples so an input pin can pool them.
 * ObjectSampleInputPin.CreateAllocator hands its pool size and m_Factory to an
 * ObjectSampleAllocator, whose CreateNewSample calls the factory to give each new ObjectSample its
 * payload, so m_Factory has to be set on the pin before the allocator is created.
 */
using System;
using System.Collections;

using melvania.lib.Gen;
using melvania.lib.Streaming;

namespace melvania.sc.ScanStreaming
{
    /// <summary>
    /// used in COM and .Net services for Streaming samples
    /// </summary>
    [DeclareSampleMember("DONE", typeof(int))
    , DeclareSampleMember("DATA", typeof(Object))
    ]
    public class ObjectSample : CMediaSample
    {
        public Object m_data;

        public ObjectSample(Object _dat)
        {
            m_data = _dat;
        }

        /// <summary>
        /// Releases nothing; the payload stays referenced by m_data.
        /// </summary>
        public override void Destroy()
        {
        }

        /// <summary>
        /// Stores _dat and returns the previous payload, so a consumer can take the data and leave
        /// a replacement in the pooled sample.
        /// </summary>
        public Object SwapBuffers(Object _dat)
        {
            Object dat = m_data;
            m_data = _dat;
            return dat;
        }

    }

    /// <summary>
    /// Scan data allocator
    /// </summary>
    public class ObjectSampleAllocator : BaseMemoryAllocator
    {
        public static System.Collections.Hashtable Statistics = new Hashtable();

        /// <summary>
        /// Objects count
        /// </summary>
        public int m_PacketsCount;

        public ObjectSampleAllocator(
              int size
            , IPin _host
            , SampleDataFactory _fact
            ) : base(size, typeof(ObjectSample), _host)
        {
            m_Factory = _fact;
        }

        protected SampleDataFactory m_Factory;

        protected override CMediaSample CreateNewSample()
        {
            return new ObjectSample(m_Factory.Invoke());
        }

    }


    /// <summary>
    /// Input pin for scan data aggregations
    /// </summary>
    public class ObjectSampleInputPin : BasePacketInputPin
    {
        public SampleDataFactory m_Factory;

        public ObjectSampleInputPin(
            IFilter host
            , String name
            , int pool)
            : base(host, name, pool)
        {
        }

        public override IMemoryAllocator CreateAllocator()
        {
            return new ObjectSampleAllocator(m_PoolSize, this, m_Factory);
        }
    }
}
