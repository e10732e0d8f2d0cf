/*
 * Picks the line frame for a sign by its Protocol string. Only an exact, case-sensitive "ALPHA" is
 * supported; any other value throws ArgumentException.
 */
using System;

namespace LedInternal
{
	/// <summary>
	/// Summary description for LedSinksFactory.
	/// </summary>
	public class LedSinksFactory
	{
		#region Public Methods
		public LedSinksFactory()
		{
		}
		
		public static LineFrame CreateLineFrame(LedControls.LedDisplay sign)
		{
			if(sign.Protocol == "ALPHA")
				return new AlphaLineFrame(sign);
			else
				throw new ArgumentException(String.Format("Protocol {0} not supported",sign.Protocol));
		}
		#endregion
	}
}
