using System;
using System.Collections;
using System.Runtime.InteropServices;
using Ralronix.Surveyor.Configuration;
using Ralronix.Surveyor.Common;

namespace Ralronix.Surveyor.ObjectModel
{
    /// <summary>
    /// Encapsulates the environment within which Surveyor is installed and working.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("20C27B7B-3328-4740-B160-4E08FC29736E")]
    public interface IEnvironment
    {
        /// <summary>
        /// Gets a collection of the frames in the environment
        /// </summary>
        ICollection Frames { get; }

        /// <summary>
        /// Gets a Frame by name
        /// </summary>
        /// <param name="frameName">The name of the frame</param>
        /// <returns>A reference to an IFrame object</returns>
        IFrame GetFrame(string frameName);

        /// <summary>
        /// Gets a snapshot of the environment
        /// </summary>
        /// <returns>Returns a snapshot of environment</returns>
        IEnvironmentSnapshot GetSnapshot();

        /// <summary>
        /// Gets the surveyor configuration
        /// </summary>
        /// <returns>Returns an ISurveyorConfiguration object</returns>
        ISurveyorConfiguration GetConfiguration();

        /// <summary>
        /// Sets the surveyor configuration
        /// </summary>
        /// <param name="config">The new configuration</param>
        void SetConfiguration(ISurveyorConfiguration config);

        /// <summary>
        /// Starts the environment associated with the configuration
        /// </summary>
        void Start();

        /// <summary>
        /// Stop the environment
        /// </summary>
        void Stop();

        /// <summary>
        /// Gets a reference to an IBundleManager object.
        /// </summary>
        /// <returns>Returns an IBundleManager object</returns>
        IBundleManager GetBundleManager();
    }
}
