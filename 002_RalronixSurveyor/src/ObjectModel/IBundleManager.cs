using System;
using System.Collections;
using System.Runtime.InteropServices;
using Ralronix.Surveyor.Common;

namespace Ralronix.Surveyor.ObjectModel
{
    /// <summary>
    /// Provides methods and events to manage bundle adjustment
    /// </summary>
    [ComVisible( true )]
    [InterfaceType( ComInterfaceType.InterfaceIsDual )]
    [Guid( "5223AAB7-9083-4aae-924D-10C17A29BE03" )]
    public interface IBundleManager
    {
        /// <summary>
        /// If true this enables bundle adjustment
        /// </summary>
        bool BundleEnabled { get; set; }

        /// <summary>
        /// Because this is a dual interface, new members go at the end. Reordering changes the
        /// vtable layout that compiled COM clients bind to.
        /// </summary>
        bool CollectingBundleReference { get; }

        bool CalibratingBundle { get; }

        /// <summary>
        /// Untyped ICollection results let scripting clients enumerate them through COM.
        /// </summary>
        ICollection BundleExcludedTransmitters { get; }

        double PinError { get; }

        /// <summary>
        /// Clears bundle references, sets the bundle calibrated flag to false and
        /// clears the bundle grid and transmitter link.
        /// </summary>
        void ClearBundleReferenceCollection();

        /// <summary>
        /// Collect points to be used as Bundle References.  The points must span all X, Y and Z
        /// axes - 3 non-collinear points.
        /// </summary>
        void StartBundleReferenceCollection();

        /// <summary>
        /// Stop collecting Bundle Reference Points.
        /// </summary>
        void StopBundleReferenceCollection();

        /// <summary>
        /// Turn Bundle Mode on and Begin Bundle calibration for reference points
        /// that have been collected using the StartBundleReferenceCollection 
        /// function.
        /// Bundle Mode will not turn-on unless all reference points span the x, 
        /// y and z axis.
        /// </summary>
        /// <remarks>
        /// The status can be monitored using the BundleCalibrated and
        /// BundleCalibrating attributes
        /// </remarks>
        void BeginBundleCalibration();

        /// <summary>
        /// A reference is identified by its frame name together with an index within that frame.
        /// </summary>
        void RemoveBundleReference( string frameName, Int32 index );

        /// <summary>
        /// Load and Save address bundle state by a profile name.
        /// </summary>
        void Load( string profileName );

        void Save( string profileName );

        void ClearTransmitterPinning();

        ICollection GetBundleReferences();

        ICollection GetBundleProfiles();

        IBundlePinResult SetPinCoordinate( IBundlePinCoordinate coordinate );

        bool StartBundleRefineIterations();

        void CancelBundleIterationMonitoring();

        IBundleGridSnapshot GetBundleGrid();
    }
}
