using System;
using System.Runtime.InteropServices;

namespace Ralronix.Surveyor.ObjectModel
{
    /// <summary>
    /// A datum point of a frame
    /// </summary>
    [ComVisible( true )]
    [InterfaceType( ComInterfaceType.InterfaceIsDual )]
    public interface IDatumPoint
    {
        string Name { get; }
        double X { get; }
        double Y { get; }
        double Z { get; }
    }
}
