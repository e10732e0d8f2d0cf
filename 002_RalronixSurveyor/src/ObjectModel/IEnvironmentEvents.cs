using System;
using System.Runtime.InteropServices;

namespace Ralronix.Surveyor.ObjectModel
{
    /// <summary>
    /// The outgoing event interface for the environment. Sinks bind by DispId 100, so the number
    /// must stay fixed.
    /// </summary>
    [ComVisible( true )]
    [Guid( "A1DB6085-06C7-412f-B9CC-FD22A15E015B" )]
    [InterfaceType( ComInterfaceType.InterfaceIsIDispatch )]
	public interface IEnvironmentEvents
    {
        /// <summary>
        /// Informs the client or server when a digital I/O event has raised
        /// </summary>
        /// <param name="data">The event data</param>
        [DispId( 100 )]
        void DigitalIoRaisedEvent( IDigitalIoEventArgs data );
    }
}
