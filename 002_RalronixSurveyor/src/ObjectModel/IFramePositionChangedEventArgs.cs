using System;
using System.Runtime.InteropServices;

namespace Ralronix.Surveyor.ObjectModel
{
    /// <summary>
    /// The event data of a frame's position change
    /// </summary>
    [ComVisible( true )]
    [InterfaceType( ComInterfaceType.InterfaceIsDual )]
    public interface IFramePositionChangedEventArgs
    {
        string FrameName { get; }
        double X { get; }
        double Y { get; }
        double Z { get; }
    }
}
