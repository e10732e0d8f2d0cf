/*
 * Base for stream processors. The StreamFormat setter accepts only Version1_1
 * RawStreamFormatDescriptorV1 descriptors and copies their framing fields into protected fields
 * that subclasses read while parsing. Subclasses override the setter and call it first.
 */
using System;

namespace melvania.lib.StreamFormats
{
    public abstract class StreamProcessorBase : IStreamProcessor
    {
        #region Varisbles
        protected FramePaddingType m_FramePadding;
        protected StreamType m_StreamType;
        protected int PaddingCount;
        /// <summary>
        /// Used until a descriptor is assigned.
        /// </summary>
        protected int m_FrameSize = 1024;
        protected bool m_ZeroFillers;
        public RawStreamFormatDescriptorV1 m_FormatDescriptor;
        #endregion

        public StreamProcessorBase()
        {
        }

        public abstract bool ProcessBuffer(IWordMem _buf, uint _count);

        public virtual StreamFormatDescriptor StreamFormat
        {
            set
            {
                // Throws ApplicationException for any other version or descriptor type, before any
                // field changes.
                if (value.getVersion != FormatDescriptorVersions.Version1_1
                    || !(value is RawStreamFormatDescriptorV1))
                    throw new ApplicationException(String.Format("Incompatible StreamFormatDescription version: {0} type: {1}",
                        value.getVersion, value.GetType()));
                m_FormatDescriptor = (RawStreamFormatDescriptorV1)value;
                m_FramePadding = m_FormatDescriptor.getFramePadding;
                m_ZeroFillers = m_FormatDescriptor.ZeroFillers;
                m_FrameSize = m_FormatDescriptor.getFrameSize;
                m_StreamType = m_FormatDescriptor.getStreamType;
            }
        }

        public virtual void PrintStatistics(System.IO.TextWriter _log)
        {
        }

        public virtual void Reset()
        {
        }
    }

}
