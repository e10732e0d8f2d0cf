using System;
using System.Runtime.InteropServices;
using Ralronix.Surveyor.Common;

namespace Ralronix.Surveyor.ObjectModel
{
    /// <summary>
    /// Encapsulates a frame and its activities on Surveyor.
    /// </summary>
    [ComVisible( true )]
    [InterfaceType( ComInterfaceType.InterfaceIsDual )]
    [Guid( "4DE13161-0CEC-4e17-AF34-704E71A31193" )]
    public interface IFrame
    {
        /// <summary>
        /// Gets data about a frame
        /// </summary>
        /// <returns>Returns an IFrameData object</returns>
        IFrameData GetData();

        /// <summary>
        /// Controls the probe LED state.
        /// </summary>
        /// <param name="on">Off for low state, on for high state</param>
        void SetProbeLed( bool on );

        /// <summary>
        /// Sets the probe tip to be used when gathering point points
        /// </summary>
        /// <param name="name">The name of the probe tip</param>
        void SetProbeTip( string name );
        
        /// <summary>
        /// Gets a datum point
        /// </summary>
        /// <param name="name">The datum, labeled "A", "B" or "C"</param>
        /// <returns>The corresponding IDatumPoint object</returns>
        IDatumPoint GetDatumPoint( string name );

        /// <summary>
        /// Sets a datum point object
        /// </summary>
        /// <param name="datum">The IDatumPoint to set</param>
        void SetDatumPoint( IDatumPoint datum );
    }
}
