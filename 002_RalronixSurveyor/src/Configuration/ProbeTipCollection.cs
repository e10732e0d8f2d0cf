using System;
using System.Collections.ObjectModel;

namespace Ralronix.Surveyor.Configuration
{
    /// <summary>
    /// The probe tips of a frame's configuration
    /// </summary>
    [Serializable]
    public class ProbeTipCollection : Collection<ProbeTip>
    {
        /// <summary>
        /// Gets a probe tip by name
        /// </summary>
        /// <returns>The probe tip, or null when there is none of that name</returns>
        public ProbeTip Get( string name )
        {
            foreach ( ProbeTip probeTip in this )
            {
                if ( probeTip.Name == name )
                    return probeTip;
            }
            return null;
        }
    }
}
