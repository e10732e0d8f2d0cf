/*
 * Holds a frame's name and its probe tips; both are set only in the constructor.
 */
using System;

namespace Ralronix.Surveyor.Configuration
{
    /// <summary>
    /// The configuration of a frame
    /// </summary>
    [Serializable]
    public class FrameConfiguration
    {
        public FrameConfiguration( string name )
        {
            Name = name;
            // Starts empty, so ProbeTips is never null.
            ProbeTips = new ProbeTipCollection();
        }

        public string Name { get; private set; }
        public ProbeTipCollection ProbeTips { get; private set; }
    }
}
