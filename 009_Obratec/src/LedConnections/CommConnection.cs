using System;
using System.IO.Ports;
using System.Threading;

namespace LedConnections
{
	/// <summary>
	/// A serial port link. Received bytes go one by one to OnRxChar from a reader thread of its
	/// own, since Mono never raises SerialPort.DataReceived.
	/// </summary>
	public abstract class CommConnection
	{
		private SerialPort myPort;
		private Thread myReader;

		public abstract string Name { get; }

		public abstract SerialSettings CommSettings();

		protected abstract void OnRxChar(byte ch);

		/// <summary>
		/// Opens the port with the current settings; true once it is open.
		/// </summary>
		public bool Open()
		{
			lock (this)
			{
				if (myPort != null && myPort.IsOpen)
					return true;
				SerialSettings settings = CommSettings();
				myPort = new SerialPort(settings.CommPort, settings.CommBaudRate, settings.CommParity, settings.CommDataBits, settings.CommStopBits);
				myPort.ReadTimeout = 100;
				myPort.Open();
				myReader = new Thread(new ThreadStart(ReadBytes));
				myReader.Name = "Serial reader " + settings.CommPort;
				myReader.IsBackground = true;
				myReader.Start();
				return true;
			}
		}

		public void Close()
		{
			SerialPort port;
			lock (this)
			{
				port = myPort;
				myPort = null;
			}
			if (port != null)
			{
				if (myReader != null)
					myReader.Join();
				port.Close();
			}
		}

		protected void SendImmediate(byte b)
		{
			myPort.Write(new byte[] { b }, 0, 1);
		}

		private void ReadBytes()
		{
			SerialPort port = myPort;
			byte[] buffer = new byte[256];
			while (port == myPort)
			{
				int count;
				try
				{
					count = port.Read(buffer, 0, buffer.Length);
				}
				catch (TimeoutException)
				{
					continue;
				}
				catch (Exception)
				{
					break;
				}
				for (int i = 0; i < count; i++)
					OnRxChar(buffer[i]);
			}
		}
	}
}
