using System;
using System.Runtime.InteropServices;

namespace Ralronix.Surveyor.ObjectModel
{
    /// <summary>
    /// The event data of a probe button press
    /// </summary>
    [ComVisible( true )]
    [InterfaceType( ComInterfaceType.InterfaceIsDual )]
    public interface IProbeButtonEventArgs
    {
        string FrameName { get; }
        int Button { get; }
    }
}
