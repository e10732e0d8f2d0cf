/*
 * Holds the address, port and read timeout of a network LED connection. It starts with an empty
 * address, port 0 and a 1000 ms timeout, and setting the address or port raises a change event
 * named after that property.
 */
using System;
using Obratec.DataBinding;

namespace LedConnections
{
    public class NetworkSettings:BindingSource
    {
        public NetworkSettings()
        {
            myIPAddress = "";
            myReadingTimeOut = 1000;
        }
        #region Real Networksettings
        public string IPAddress
        {
            get { return myIPAddress; }
            set { myIPAddress = value; RaiseChangedEvent("IPAddress", EventArgs.Empty); }
        }
        public int PortNumber
        {
            get { return myPortNumber; }
            set { myPortNumber = value; RaiseChangedEvent("PortNumber", EventArgs.Empty); }
        }
        /// <summary>
        /// Measured in milliseconds. Setting it raises no change event.
        /// </summary>
        public int ReadingTimeOut
        {
            get { return myReadingTimeOut; }
            set { myReadingTimeOut = value; }
        }
        #endregion
        string myIPAddress;
        int myPortNumber;
        int myReadingTimeOut;
    }

}
