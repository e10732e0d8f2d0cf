namespace Obratec.Core
{
	/// <summary>
	/// A hardware key on a port, read and written through the dongle driver. Read and Write return
	/// the driver's status, 0 on success; addresses count 16-bit words.
	/// </summary>
	public class HaspKey
	{
		private int port;
		private int seed;

		public HaspKey(int port, int seed)
		{
			this.port = port;
			this.seed = seed;
		}

		public int Port
		{
			get { return port; }
			set { port = value; }
		}

		public int Seed
		{
			get { return seed; }
			set { seed = value; }
		}

		public uint Id
		{
			get
			{
				uint id;
				ManagedHasp.GetId(port, seed, out id);
				return id;
			}
		}

		public int MemorySize
		{
			get { return ManagedHasp.GetMemorySize(port, seed); }
		}

		public int Read(int address, byte[] data)
		{
			return ManagedHasp.ReadMemory(port, seed, address, data);
		}

		public int Write(int address, byte[] data)
		{
			return ManagedHasp.WriteMemory(port, seed, address, data);
		}
	}
}
