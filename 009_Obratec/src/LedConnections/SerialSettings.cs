/*
 * Holds the settings for opening one serial port, starting at COM1, 9600 baud, no parity, 8 data
 * bits, one stop bit and 1000 ms for both timeouts. The five port properties raise a change event
 * named after themselves on every set, even when the value is unchanged; ReadingTimeOut and the
 * public transactTimeout field raise none. LoadFromXML builds a whole instance from an XML stream.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Xml.Serialization;
using Obratec.DataBinding;

namespace LedConnections
{
	/// <summary>
	/// Serial port settings; the port settings raise change events for binding, and the whole set
	/// can be read from XML.
	/// </summary>
	public class SerialSettings : BindingSource
	{
		/// <summary>
		/// Milliseconds a read waits for its answer.
		/// </summary>
		public int transactTimeout;

		public SerialSettings()
		{
			myCommPort = "COM1";
			myCommBaudRate = 9600;
			myCommParity = Parity.None;
			myCommDataBits = 8;
			myCommStopBits = StopBits.One;
			myReadingTimeOut = 1000;
			transactTimeout = 1000;
		}

		public string CommPort
		{
			get { return myCommPort; }
			set { myCommPort = value; RaiseChangedEvent("CommPort", EventArgs.Empty); }
		}

		public int CommBaudRate
		{
			get { return myCommBaudRate; }
			set { myCommBaudRate = value; RaiseChangedEvent("CommBaudRate", EventArgs.Empty); }
		}

		public Parity CommParity
		{
			get { return myCommParity; }
			set { myCommParity = value; RaiseChangedEvent("CommParity", EventArgs.Empty); }
		}

		public int CommDataBits
		{
			get { return myCommDataBits; }
			set { myCommDataBits = value; RaiseChangedEvent("CommDataBits", EventArgs.Empty); }
		}

		public StopBits CommStopBits
		{
			get { return myCommStopBits; }
			set { myCommStopBits = value; RaiseChangedEvent("CommStopBits", EventArgs.Empty); }
		}

		public int ReadingTimeOut
		{
			get { return myReadingTimeOut; }
			set { myReadingTimeOut = value; }
		}

		/// <summary>
		/// XmlSerializer creates the object through the parameterless constructor and then sets
		/// what the XML holds, so elements left out keep the defaults and each port setting read
		/// fires its change event.
		/// </summary>
		public static SerialSettings LoadFromXML(Stream s)
		{
			return (SerialSettings)LoadFromXML(s, typeof(SerialSettings));
		}

		protected static object LoadFromXML(Stream s, Type settingsType)
		{
			return new XmlSerializer(settingsType).Deserialize(s);
		}

		string myCommPort;
		int myCommBaudRate;
		Parity myCommParity;
		int myCommDataBits;
		StopBits myCommStopBits;
		int myReadingTimeOut;
	}
}
