using System;
using System.Runtime.InteropServices;

namespace Ralronix.Surveyor.ObjectModel
{
    /// <summary>
    /// The COM source interface named by FrameProxy. COM connection points pair each method here
    /// with the FrameProxy public event of the same name, so PositionChangedEvent,
    /// ButtonPressedEvent and DigitalIoFiredEvent must keep matching names.
    /// </summary>
    [ComVisible( true )]
    [Guid( "14FCC06D-4BF0-49ef-B18B-DD3F7CC89A1A" )]
    [InterfaceType( ComInterfaceType.InterfaceIsIDispatch )]
	public interface IFrameEvents
    {
        /// <summary>
        /// Informs the client or server when a frame's position has changed
        /// </summary>
        /// <param name="data">The event data</param>
        [DispId( 1 )]
        void PositionChangedEvent( IFramePositionChangedEventArgs data );

        /// <summary>
        /// Informs the client or server when a frame's probe button was pressed
        /// </summary>
        /// <param name="args">The event data</param>
        [DispId( 2 )]
        void ButtonPressedEvent( IProbeButtonEventArgs args );

        /// <summary>
        /// Informs the client or server when a frame's probe DIO has changed
        /// </summary>
        /// <param name="args">The event data</param>
        [DispId( 3 )]
        void DigitalIoFiredEvent( IDigitalIoEventArgs args );
    }
}
