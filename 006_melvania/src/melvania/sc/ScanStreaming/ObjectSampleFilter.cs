using melvania.lib.Streaming;
using System.Xml.Serialization;

namespace melvania.sc.ScanStreaming
{
    /// <summary>Extends FilterBase into a specific method of processing object 
    /// samples. You have to implement the ProcessSample method, using the ObjectSample
    /// type instead of a CMediaSample which is the "standard" throughout DS.
    /// The conversion between these types is handled automatically. This allows
    /// to directly apply object streaming to existing ScanStreaming applications
    /// written using DataSlicer.</summary>
    public abstract class ObjectSampleFilter : BaseFormattedStreamFilter
    {
        /// <summary>Your custom ObjectSample processing code here.</summary>
        protected abstract bool ProcessSample(ObjectSample smp);

        /// <summary>Constructor.</summary>
        public ObjectSampleFilter(string name, IFilterChain _chain) :
            base(name, _chain) { } 

        /// <summary>Generic handler, forwards each sample to the typed ProcessSample.</summary>
        protected override bool ProcessSample(string name, CMediaSample smp)
        {
            // Casting through object makes this a runtime type check, skipping any user-defined
            // conversion. It throws InvalidCastException unless the sample really is an
            // ObjectSample, and a null sample reaches ProcessSample as null.
            return ProcessSample((ObjectSample)(object)smp);
        }
    }
}
