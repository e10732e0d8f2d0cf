using System;

namespace melvania.sc.ScanLib
{
	/// <summary>
	/// Invokation of not aveiable block via FindWKB, etc.
	/// </summary>
	public class DisabledBlockException : System.ApplicationException
	{
		public string BlkName;

		public DisabledBlockException(string blkName) : this(blkName, null)
		{
		}

		/// <summary>
		/// A null msg gives a generic message.
		/// </summary>
		public DisabledBlockException(string blkName, string msg) : 
			base(msg == null ? "Disabled block invokation" : msg)
		{
			this.BlkName = blkName;
		}
	}

	/// <summary>
	/// Invokation of not aveiable block via FindWKB, etc.
	/// </summary>
	public class NoHardwareCallException : System.ApplicationException
	{
		public string BlkName;

		public NoHardwareCallException(string blkName) : this(blkName, null)
		{
		}

		/// <summary>
		/// A null msg gives a message naming the block.
		/// </summary>
		public NoHardwareCallException(string blkName, string msg) : 
			base(msg == null ? "Unavailable block invokation: " + blkName : msg)
		{
			this.BlkName = blkName;
		}
	}

}
