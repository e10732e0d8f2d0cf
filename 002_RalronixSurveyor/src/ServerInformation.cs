/*
 * Holds a server's host name, socket endpoint and public interface URI together.
 */
using System;
using System.Net;

namespace Ralronix.Surveyor
{
    public struct ServerInformation
    {
        public string HostName;
        public IPEndPoint ServerEndPoint;
        public Uri PublicInterfaceUri;
    }
}
