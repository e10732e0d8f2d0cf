/*
 * Defines the serializable descriptors for a recorded data stream and the record sources inside
 * it, and reads and writes them with BinaryFormatter. A written descriptor has three parts: a
 * small FormatDescriptorVersion object, then the full descriptor, then zero bytes up to the
 * descriptor's Alignment. Deserialize reads the same three parts back and rejects any version
 * other than Version1_1, and any mismatch between the two objects. RecordStreamDescriptorV2
 * extends the stream chain with a Records table of RecordFormatDescriptor values. Each record
 * descriptor derives its source ID from a node number plus a fixed base.
 */
using System;
using System.Collections;

namespace melvania.lib.StreamFormats
{ //For Serialization
    #region Base Stream Formats
    [Serializable]
    public class FormatDescriptorVersion : ICloneable
    { // Information common to all descriptor versions
        /// <summary>
        /// Version tag written in front of every descriptor; Deserialize compares the tag object's
        /// value with the descriptor's own.
        /// </summary>
        protected FormatDescriptorVersions m_Version;
        public FormatDescriptorVersions getVersion { get { return m_Version; } }

        public FormatDescriptorVersion(FormatDescriptorVersions _ver)
        {
            m_Version = _ver;
        }
        /// <summary>
        /// Shallow copy: reference fields such as a Records table stay shared unless a subclass
        /// overrides Clone, as RecordStreamDescriptorV2 does.
        /// </summary>
        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Reads one descriptor written by StreamFormatDescriptor.Serialize, starting at the
        /// current stream position. It leaves the stream after the alignment padding, so further
        /// data can follow. Every type in the stream goes through DescriptorBinder, so an unlisted
        /// type stops the read with a SerializationException.
        /// </summary>
        public static StreamFormatDescriptor Deserialize(System.IO.Stream _file)
        {
            System.Runtime.Serialization.IFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            bf.Binder = new DescriptorBinder();
            StreamFormatDescriptor d = null;
            FormatDescriptorVersion v = (FormatDescriptorVersion)bf.Deserialize(_file);
            FormatDescriptorVersions vt = v.getVersion;
            // Only Version1_1 is accepted; any other tag throws before the descriptor object is
            // read.
            if (vt == FormatDescriptorVersions.Version1_1)
            {
                d = (StreamFormatDescriptor)bf.Deserialize(_file);
                if (d.getVersion == v.getVersion)
                {
                    // Padding is computed from the absolute stream position and the Alignment
                    // stored in the descriptor just read, mirroring Serialize. For example,
                    // position 37 with Alignment 4 gives rem 1, so 3 bytes are skipped and the
                    // stream stands at 40.
                    long pos = _file.Position;
                    int rem = (int)(pos % d.Alignment);
                    if (rem != 0)
                    {
                        byte[] alignment = new byte[d.Alignment - rem];
                        _file.Read(alignment, 0, d.Alignment - rem);
                    }
                    return d;
                }
                else throw new ApplicationException(String.Format("***Format descriptor deserialization failed: Version and Descriptor versions mismatch version {0} {1}", v.getVersion, d.getVersion));
            }
            else throw new ApplicationException(String.Format("***Format descriptor deserialization failed: Unsupported version {0} ", v.getVersion));

        }
        /// <summary>
        /// Wraps the bytes in a read-only MemoryStream starting at position 0, so alignment is
        /// counted from the array start. Bytes after the padding, such as the unused tail of a
        /// GetBuffer array from Serialize(), are never read.
        /// </summary>
        public static StreamFormatDescriptor Deserialize(byte[] _fd)
        {
            System.IO.Stream ms = new System.IO.MemoryStream(_fd, false);
            return Deserialize(ms);
        }

        private sealed class DescriptorBinder : System.Runtime.Serialization.SerializationBinder
        { // Only descriptor types of this library and Hashtable may be read
            /// <summary>
            /// Resolves a type by name in this library's assembly, matched by simple assembly name
            /// so the version is ignored. For any other assembly it resolves only a name exactly
            /// equal to Hashtable's full name. Every other request throws.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                System.Reflection.Assembly own = typeof(FormatDescriptorVersion).Assembly;
                Type t = null;
                if (new System.Reflection.AssemblyName(assemblyName).Name == own.GetName().Name)
                    t = own.GetType(typeName, false);
                else if (typeName == typeof(Hashtable).FullName)
                    t = typeof(Hashtable);
                if (t == null)
                    throw new System.Runtime.Serialization.SerializationException(String.Format("Type not allowed in format descriptor: {0}", typeName));
                return t;
            }
        }
    }

    [Serializable]
    public class StreamFormatDescriptor : FormatDescriptorVersion
    {

        /// <summary>
        /// Default 4 bytes. It is serialized with the descriptor, so the reader skips padding using
        /// the writer's value. It must be nonzero, since both Serialize and Deserialize take the
        /// position modulo it.
        /// </summary>
        public int Alignment = 4;

        public StreamFormatDescriptor(FormatDescriptorVersions _ver) :
            base(_ver)
        { // For deserialization
        }

        /// <summary>
        /// Serializes into a fresh MemoryStream, so the padding aligns relative to position 0 of
        /// the returned array.
        /// </summary>
        public byte[] Serialize()
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            Serialize(ms);
            byte[] bt = ms.GetBuffer();  // NB!!! Allocated buffer is bigger than actual length
            return bt;
        }

        /// <summary>
        /// Writes the version tag, then this object, then zero bytes until the stream position is a
        /// multiple of Alignment; Deserialize expects exactly this order. For example, position 41
        /// with Alignment 4 writes 3 zero bytes.
        /// </summary>
        public void Serialize(System.IO.Stream _file)
        {
            System.Runtime.Serialization.IFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            bf.Serialize(_file, new FormatDescriptorVersion(this.getVersion));
            bf.Serialize(_file, this);
            long pos = _file.Position;
            int rem = (int)(pos % Alignment);
            if (rem != 0)
            {
                byte[] alignment = new byte[Alignment - rem];
                _file.Write(alignment, 0, Alignment - rem);
            }
        }
    }

    /// <summary>
    /// Fixes the version to Version1_1, the only version accepted by Deserialize and
    /// StreamProcessorBase.StreamFormat, and adds the stream type.
    /// </summary>
    [Serializable]
    public class StreamFormatDescriptorV1 : StreamFormatDescriptor
    {
        public StreamType getStreamType { get { return m_StreamType; } }
        protected StreamType m_StreamType;

        public StreamFormatDescriptorV1(StreamType _type)
            : base(FormatDescriptorVersions.Version1_1)
        {
            m_StreamType = _type;
        }
    }

    /// <summary>
    /// Holds the framing settings that StreamProcessorBase copies when the descriptor is assigned:
    /// padding mode, zero-filler flag (true unless changed) and frame size in words.
    /// </summary>
    [Serializable]
    public class RawStreamFormatDescriptorV1 : StreamFormatDescriptorV1
    {
        public bool ZeroFillers { get { return m_ZeroFillers; } set { m_ZeroFillers = value; } }
        public FramePaddingType getFramePadding { get { return m_FramePadding; } }
        public FramePaddingType FramePadding { get { return m_FramePadding; } set { m_FramePadding = value; } }
        public int getFrameSize { get { return m_FrameSize; } }

        protected FramePaddingType m_FramePadding;
        protected bool m_ZeroFillers = true;
        public int m_FrameSize;
        /// <summary>
        /// The same count as the words RecordV2Extractor skips at the end of each frame when
        /// padding is EndOfFrameV2.
        /// </summary>
        public const int FramePaddingCountV2 = 4;

        public RawStreamFormatDescriptorV1(StreamType _type) : base(_type) { }
    }

    #endregion

    #region RAW

    [Serializable]
    public class StreamFormatDescriptorBY : RawStreamFormatDescriptorV1
    {
        public StreamFormatDescriptorBY(StreamType _type) : base(_type)
        {
            // Every descriptor derived from this class starts with a frame size of 1024 words.
            this.m_FrameSize = 1024;
        }
    }
    /// <summary>
    /// Raw stream descriptor with stream type RawV2. m_RawType selects the raw content, and
    /// SequentialTestStreamDescriptorBY sets it to TestSequential.
    /// </summary>
    [Serializable]
    public class RawStreamDescriptorBY : StreamFormatDescriptorBY
    {
        public RawStreamType m_RawType;

        public RawStreamDescriptorBY() : base(StreamType.RawV2)
        {
        }

        #region descriptor enumerations

        public enum RawStreamType
        {
            TestSequential
        }

        #endregion
    }

    [Serializable]
    public class SequentialTestStreamDescriptorBY : RawStreamDescriptorBY
    {
        public SequentialTestStreamDescriptorBY() : base()
        {
            this.m_RawType = RawStreamDescriptorBY.RawStreamType.TestSequential;
        }
    }

    #endregion


    /// <summary>
    /// Base for the entries of RecordStreamDescriptorV2.Records; it stores its own version and the
    /// stream type it belongs to. Its shallow Clone is what RecordStreamDescriptorV2.Clone calls
    /// for each entry.
    /// </summary>
    [Serializable]
    public abstract class RecordFormatDescriptor : ICloneable
    {
        protected StreamType m_ParentStreamType;
        protected FormatDescriptorVersions m_Version;

        public StreamType getParentStreamType { get { return m_ParentStreamType; } }
        public FormatDescriptorVersions getVersion { get { return m_Version; } }

        public enum RecordFormatVersion
        {
            Version1
        }

        protected RecordFormatDescriptor(FormatDescriptorVersions _ver, StreamType _str)
        {
            this.m_Version = _ver; this.m_ParentStreamType = _str;
        }
        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }


    }

    #region RECORDSV2 Descriptors

    /// <summary>
    /// Record-based stream descriptor. AggregateProcessor scans Records to find its convolution and
    /// encoder sources.
    /// </summary>
    [Serializable]
    public class RecordStreamDescriptorV2 : StreamFormatDescriptorBY
    {
        public System.Collections.Hashtable Records;
        public RecordStreamDescriptorV2() : base(StreamType.RecordBasedV2)
        {
            Records = new System.Collections.Hashtable();
        }
        /// <summary>
        /// Deep-copies Records into a new Hashtable with the same keys and a Clone of each value,
        /// so edits to the clone's table or entries do not reach the original. Every value must be
        /// a RecordFormatDescriptor, or the cast throws.
        /// </summary>
        public override object Clone()
        {
            RecordStreamDescriptorV2 d = this.MemberwiseClone() as RecordStreamDescriptorV2;
            d.Records = new System.Collections.Hashtable();
            foreach (DictionaryEntry e in Records)
                d.Records.Add(e.Key, ((RecordFormatDescriptor)e.Value).Clone());
            return d;
        }
    }

    [Serializable]
    public class RecordStreamDescriptorV2USB : RecordStreamDescriptorV2
    {
        public RecordStreamDescriptorV2USB() : base()
        {
            Records = new System.Collections.Hashtable();
        }
        /// <summary>
        /// Copies Records the same way as the base Clone; MemberwiseClone keeps the runtime type
        /// RecordStreamDescriptorV2USB.
        /// </summary>
        public override object Clone()
        {
            RecordStreamDescriptorV2 d = this.MemberwiseClone() as RecordStreamDescriptorV2;
            d.Records = new System.Collections.Hashtable();
            foreach (DictionaryEntry e in Records)
                d.Records.Add(e.Key, ((RecordFormatDescriptor)e.Value).Clone());
            return d;
        }
    }

    /// <summary>
    /// Common part of the V2 record entries: the source ID matched against record headers, and the
    /// record kind. Each subclass forms the ID as a base offset plus a node number.
    /// </summary>
    [Serializable]
    public class RecordV2FormatDescriptor : RecordFormatDescriptor
    {
        public DeviceType getDeviceType { get { return m_DeviceType; } }
        public int getDeviceVersion { get { return m_DeviceVersion; } }
        public RecordV2Type getRecordType { get { return m_RecordType; } }
        public short getSourceID { get { return m_Id; } }
        public DeviceType m_DeviceType;
        public int m_DeviceVersion;
        protected RecordV2Type m_RecordType;
        protected short m_Id;

        protected RecordV2FormatDescriptor(short _id, RecordV2Type _type) : base(FormatDescriptorVersions.Version1, StreamType.RecordBasedV2)
        {
            m_Id = _id;
            m_RecordType = _type;
        }
    }

    [Serializable]
    public class DumpRecordDescriptor : RecordV2FormatDescriptor
    {
        public uint getTimeMarkerFactor { get { return m_TimeMarkerFactor; } }
        public int getADCChannels { get { return m_Channels; } }
        public int getDumpBufferSize { get { return m_DumpBufferSize; } }
        protected uint m_TimeMarkerFactor;
        protected int m_Channels;
        protected int m_DumpBufferSize;

        public DumpRecordDescriptor(short _Id) : base(_Id, RecordV2Type.Dump)
        {
        }
    }

    [Serializable]
    public class EncoderRecordV2Descriptor : RecordV2FormatDescriptor
    {
        public int m_EncoderNode; // conversion node
        public uint m_EncoderPulses;


        /// <summary>
        /// Source ID is 64 plus the node, e.g. node 3 gives 67. That falls in the 64..127 range
        /// that AggregateProcessor numbers as encoders.
        /// </summary>
        public EncoderRecordV2Descriptor(ushort _cnv) : base((short)(_cnv + AggregateProcessor.m_BaseEncID), RecordV2Type.EncoderData)
        {
            m_EncoderNode = _cnv;
        }
    }

    [Serializable]
    public class ConvolutionRecordV2Descriptor : RecordV2FormatDescriptor
    {
        // Constant for the data layer
        public uint getTimeMarkerFactor { get { return m_WW; } }


        public uint m_WP;
        public uint m_WW;
        protected int m_ADCBoardNumber;
        protected int m_ConvolutionNode;
        public uint m_ChannelA;
        public uint m_ChannelB;

        /// <summary>
        /// Source ID is 128 plus the node, e.g. node 2 gives 130. That falls in the 128..191 range
        /// that AggregateProcessor numbers as convolutions.
        /// </summary>
        public ConvolutionRecordV2Descriptor(ushort _cnv) : base((short)(_cnv + AggregateProcessor.m_BaseConvID), RecordV2Type.ConvolutedPhase)
        {
            m_ConvolutionNode = _cnv;
        }
    }

    [Serializable]
    public class CombinedRecordV2Descriptor : RecordV2FormatDescriptor // DO NOT CHANGE 160 - 164 in  InSituStreamProcessors.cs as well as the descriptors here
    {

        public uint getTimeMarkerFactor { get { return m_WW; } }



        public const int EncoderTimeScale = 8; //not used
        /// <summary>
        /// Tables indexed by RecordType: record length, and the largest number of frequencies.
        /// </summary>
        private static int[] RLen = { 8, 10, 20, 0, 10 };
        private static int[] NFr = { 2, 2, 4, 0, 3 };

        public uint m_WW;
        public uint m_FreqMask = 0xFFFFFFFF;
        public uint m_PanEncoderPulses;
        public uint m_MirrorEncoderPulses;

        /// <summary>
        /// Source ID is 160 plus _cnv; RecordType recovers _cnv from it.
        /// </summary>
        public CombinedRecordV2Descriptor(ushort _cnv) : base((short)(_cnv + 160), RecordV2Type.CombinedRecord)
        {
        }


        /// <summary>
        /// RecordType indexes RLen and NFr, so only IDs 160..164 have entries. For example, ID 162
        /// gives type 2, length 20 and up to 4 frequencies.
        /// </summary>
        public int RecordType { get { return m_Id - 160; } }
        public int RecordLength { get { return RLen[RecordType]; } }
        public int MaxNFreq { get { return NFr[RecordType]; } }
        /// <summary>
        /// Counts the set bits among the lowest MaxNFreq bits of m_FreqMask, scanning from the
        /// highest of them down. With MaxNFreq 3 and mask 0b101 the loop tests 4, 2 and 1 and
        /// returns 2. With the default all-ones mask the result equals MaxNFreq.
        /// </summary>
        public int NFreq
        {
            get
            {
                int i = 0;
                for (long j = 1 << (MaxNFreq - 1); j != 0; j >>= 1)
                {
                    if ((m_FreqMask & j) != 0) ++i;
                }
                return i;
            }
        }
        public int NEncoder { get { return 2; } }
        /// <summary>
        /// Index 0 selects the mirror encoder; any nonzero index selects the pan encoder.
        /// </summary>
        public uint NPulses(int n) { return (n != 0) ? m_PanEncoderPulses : m_MirrorEncoderPulses; }
    }

    #endregion


}
