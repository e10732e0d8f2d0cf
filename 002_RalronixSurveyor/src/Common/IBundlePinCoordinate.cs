using System;

namespace Ralronix.Surveyor.Common
{
    /// <summary>
    /// A coordinate to pin a bundle to
    /// </summary>
    public interface IBundlePinCoordinate
    {
    }
}
