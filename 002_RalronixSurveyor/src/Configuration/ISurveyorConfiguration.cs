using System;

namespace Ralronix.Surveyor.Configuration
{
    /// <summary>
    /// The configuration of Surveyor
    /// </summary>
    public interface ISurveyorConfiguration
    {
    }
}
