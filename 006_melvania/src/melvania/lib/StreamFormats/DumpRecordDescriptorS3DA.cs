/*
 * Fixes S3DA dump records at two ADC channels, time marker factor 1 and a 16384-word buffer.
 */
using System;
using System.Xml.Serialization;

namespace melvania.lib.StreamFormats
{
	[Serializable]
	public class DumpRecordDescriptorS3DA:DumpRecordDescriptor
	{
		public DumpRecordDescriptorS3DA(short _Id):base(_Id)
		{
			m_Channels = 2;
			m_TimeMarkerFactor=1;
			m_DeviceType = DeviceType.S3DA;
			m_DumpBufferSize=16384;
		}
  }
}
