// Stand-in for the total-station SDK's core types (Brimeto.Ssi): sensor, driver, licence error, angle pair.
using System;
using Brimeto.Ssi.Connection;

namespace Brimeto.Ssi
{
    /// <summary>
    /// An instrument as a driver hands it out; its features are reached through GetInterface.
    /// </summary>
    public interface ISensor
    {
        ConnectionState ConnectionState { get; }
        event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;
        IAsyncResult BeginConnect(ConnectionSettings settings, AsyncCallback callback, object state);
        void EndConnect(IAsyncResult asyncResult);
        void Disconnect();
        /// <summary>
        /// Returns null when the sensor does not offer the interface.
        /// </summary>
        T GetInterface<T>() where T : class;
    }

    public interface IDriver
    {
        ISensor CreateSensor();
    }

    public interface IDriverInformation
    {
        string DisplayName { get; }
    }

    public class LicenseException : Exception
    {
    }

    /// <summary>
    /// Horizontal and vertical (zenith) angle in radians. The default value is empty.
    /// </summary>
    public struct SphericalAngles
    {
        private readonly bool _set;

        public SphericalAngles(double horizontalAngle, double verticalAngle)
        {
            HorizontalAngle = horizontalAngle;
            VerticalAngle = verticalAngle;
            _set = true;
        }

        public double HorizontalAngle { get; }
        public double VerticalAngle { get; }
        public bool IsEmpty { get { return !_set; } }
    }
}
