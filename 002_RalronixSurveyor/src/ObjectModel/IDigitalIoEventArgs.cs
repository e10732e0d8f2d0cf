using System;
using System.Runtime.InteropServices;

namespace Ralronix.Surveyor.ObjectModel
{
    /// <summary>
    /// The event data of a digital I/O change
    /// </summary>
    [ComVisible( true )]
    [InterfaceType( ComInterfaceType.InterfaceIsDual )]
    public interface IDigitalIoEventArgs
    {
        string FrameName { get; }
        int Line { get; }
        bool On { get; }
    }
}
