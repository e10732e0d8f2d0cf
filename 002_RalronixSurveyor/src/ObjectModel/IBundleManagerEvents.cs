using System;
using System.Runtime.InteropServices;

namespace Ralronix.Surveyor.ObjectModel
{
    ///<summary>
    /// The bundle manager object generates events which can be sent
    /// to Connect clients providing status of Bundle operations.
    ///</summary>
    [ComVisible( true )]
    [Guid( "20F513CC-A0DB-4ef8-966D-009D7A372FD9" )]
    [InterfaceType( ComInterfaceType.InterfaceIsIDispatch )]
    public interface IBundleManagerEvents
    {
        /// <summary>
        /// The CalibrationCompleted event is raised when bundle calibration completes.
        /// Clients can query the results of the Bundle Adjustment using the IBundleManager
        /// and IFrame interface functions.
        /// </summary>
        [DispId( 1 )]
        void BundleCalibrated( object sender, EventArgs e );

        /// <summary>
        /// The BundleCalibrating event is raised when bundle calibration begins.
        /// </summary>
        [DispId( 2 )]
        void BundleCalibrating( object sender, EventArgs e );

        /// <summary>
        /// The BundleReferenceCollecting event is raised when bundle
        /// reference collection begins.
        /// </summary>
        [DispId( 3 )]
        void BundleReferenceCollecting( object sender, EventArgs e );

        /// <summary>
        /// The BundleReferenceCollected event is raised when bundle
        /// reference collection completes.
        /// </summary>
        [DispId( 4 )]
        void BundleReferenceCollected( object sender, EventArgs e );

        /// <summary>
        /// Clients bind to these handlers by DispId. The numbers must stay fixed, and new events
        /// need unused ids.
        /// </summary>
        [DispId( 5 )]
        void BundleCleared( object sender, EventArgs e );

        [DispId( 6 )]
        void BundleEnableChanged( object sender, EventArgs e );

        /// <summary>
        /// Unlike the other events, this one passes only an int instead of a sender and EventArgs.
        /// </summary>
        [DispId( 7 )]
        void BundleReferenceRemoved( int referenceRemoved );

        [DispId( 8 )]
        void BundleIterationChanged( BundleIterationResult result );
    }
}
