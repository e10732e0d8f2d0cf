// Stands in for the hardware-key (dongle) driver of 009_Obratec: no key is attached to this machine, so no port is found and every key call answers "key not found".

/// <summary>
/// The dongle driver, reached in the global namespace. It finds no key: the licence check always refuses.
/// </summary>
public static class ManagedHasp
{
	/// <summary>
	/// Status of every key call: there is no key at the port.
	/// </summary>
	public const int KeyNotFound = -3;

	private static int password1;
	private static int password2;

	/// <summary>
	/// Sets the two passwords the driver uses to open a key.
	/// </summary>
	public static void set_Pass(int pass1, int pass2)
	{
		password1 = pass1;
		password2 = pass2;
	}

	/// <summary>
	/// Ports with a key attached: none.
	/// </summary>
	public static int[] AvailablePorts
	{
		get { return new int[0]; }
	}

	/// <summary>
	/// Reads the key's id; the id stays 0 when no key answers.
	/// </summary>
	public static int GetId(int port, int seed, out uint id)
	{
		id = 0;
		return KeyNotFound;
	}

	/// <summary>
	/// Size of the key's memory in bytes; 0 when no key answers.
	/// </summary>
	public static int GetMemorySize(int port, int seed)
	{
		return 0;
	}

	/// <summary>
	/// Reads data.Length bytes from the key's memory, starting at the given 16-bit word.
	/// </summary>
	public static int ReadMemory(int port, int seed, int address, byte[] data)
	{
		return KeyNotFound;
	}

	/// <summary>
	/// Writes data to the key's memory, starting at the given 16-bit word.
	/// </summary>
	public static int WriteMemory(int port, int seed, int address, byte[] data)
	{
		return KeyNotFound;
	}
}
