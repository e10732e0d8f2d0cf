using System;

namespace Ralronix.Surveyor.Common
{
    /// <summary>
    /// A snapshot of the environment
    /// </summary>
    public interface IEnvironmentSnapshot
    {
    }
}
