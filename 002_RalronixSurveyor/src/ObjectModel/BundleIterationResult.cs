using System;
using System.Runtime.InteropServices;

namespace Ralronix.Surveyor.ObjectModel
{
    /// <summary>
    /// The result of one bundle refine iteration
    /// </summary>
    [ComVisible( true )]
    public class BundleIterationResult
    {
    }
}
