using System;

namespace Ralronix.Surveyor.Common
{
    /// <summary>
    /// The result of pinning a bundle coordinate
    /// </summary>
    public interface IBundlePinResult
    {
    }
}
