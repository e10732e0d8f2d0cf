using System;

namespace Ralronix.Surveyor.Common
{
    /// <summary>
    /// A snapshot of the bundle grid
    /// </summary>
    public interface IBundleGridSnapshot
    {
    }
}
