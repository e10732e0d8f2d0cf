// Stand-in for the total-station SDK's connection types (Brimeto.Ssi.Connection).
using System;

namespace Brimeto.Ssi.Connection
{
    public enum ConnectionState
    {
        Disconnected,
        Connecting,
        Connected
    }

    /// <summary>
    /// How to reach the instrument: a connection type and its parameters, as the connection dialog gives them.
    /// </summary>
    public class ConnectionSettings
    {
        public ConnectionSettings(string connectionType, string connectionParameters)
        {
            ConnectionParameters = connectionParameters;
        }

        public string ConnectionParameters { get; }
    }

    public class ConnectionStateChangedEventArgs : EventArgs
    {
        public ConnectionStateChangedEventArgs(ISensor sensor, ConnectionState connectionState)
        {
            ConnectionState = connectionState;
        }

        public ConnectionState ConnectionState { get; }
    }
}
