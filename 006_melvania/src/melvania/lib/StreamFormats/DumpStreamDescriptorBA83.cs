/*
 * Stream descriptor holding one BA83 dump record descriptor, keyed by that descriptor's source ID.
 * Id returns the constructor's id as a uint.
 */
using System;
using System.Xml.Serialization;
using melvania.lib.StreamFormats;

namespace melvania.lib.StreamFormats
{
	[Serializable]
	public class DumpStreamDescriptorBA83:RecordStreamDescriptorV2 
	{
		protected short m_id;
	  public uint Id {get {return (uint) m_id;}}

		public DumpStreamDescriptorBA83(short _id)
		{
			m_id = _id;
			DumpRecordDescriptorBA83 desc = new DumpRecordDescriptorBA83(_id);
			Records.Add(desc.getSourceID , desc);
		}
	}
}
