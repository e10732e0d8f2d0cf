using System;
using System.Collections;

namespace LedInternal
{
	/// <summary>
	/// Interface for all global propoerties of a LED sign protocol 
	/// </summary>
	public interface ILedProtocol
	{
		string Name{get;}
		int Address{get; set;}
	
		ArrayList Header{get;}



		/// <summary>
		/// Each protocol maps its own option enums and code names to the byte it sends to the sign.
		/// </summary>
		byte Code(System.Enum enumoption);
		byte Code(string codename);
		byte End();
		/// <summary>
		/// Labels handed out here go back through FreeLabel once no longer used, so they can be
		/// handed out again.
		/// </summary>
		byte GetFreeLabel();
		void FreeLabel(byte flabel);
}

}
