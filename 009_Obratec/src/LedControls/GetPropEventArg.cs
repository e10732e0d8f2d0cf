/*
 * Event arguments that carry no data; the constructor is empty.
 */
using System;

namespace LedControls
{
    ///Event arguments
    [Serializable]
    public class GetPropEventArg : EventArgs
    {
        public GetPropEventArg()
		{
		}
   }
}
