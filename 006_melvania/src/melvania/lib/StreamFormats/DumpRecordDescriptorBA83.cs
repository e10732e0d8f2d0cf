/*
 * Fixes BA83 dump records at four ADC channels, time marker factor 2 and a 16384-word buffer.
 */
using System;
using System.Xml.Serialization;

namespace melvania.lib.StreamFormats
{
	[Serializable]
	public class DumpRecordDescriptorBA83:DumpRecordDescriptor
	{
		public DumpRecordDescriptorBA83(short _Id):base(_Id)
		{
			m_Channels = 4;
			m_TimeMarkerFactor=2;
			m_DeviceType = DeviceType.BA83;
			m_DumpBufferSize=16384;
		}
	}
}
