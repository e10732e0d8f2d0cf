/*
 * Exposes a frame's name and X, Y, Z coordinates to COM clients through a dual interface;
 * FrameData implements it.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralronix.Surveyor.ObjectModel
{
    /// <summary>
    /// Data about a frame
    /// </summary>
    [ComVisible( true )]
    [InterfaceType( ComInterfaceType.InterfaceIsDual )]
    public interface IFrameData
    {
        string Name { get; }
        double X { get; }
        double Y { get; }
        double Z { get; }
    }
}
