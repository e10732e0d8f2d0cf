/*
 * Declares a public class whose only member is an empty parameterless constructor, so creating an
 * instance sets up no state and has no effects.
 */
using System.Windows.Forms;
using melvania.CorrLib;
using melvania.lib.Collections;
using melvania.lib.Gen;
using melvania.lib.Interfaces;
using melvania.processing.mflib.common;
using melvania.processing.mflib.readc3d;
using melvania.processing.mflib.work;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.processing.mflib.helper
{
    using melvania.processing.mflib.project;
	public class MFProjectIO
	{
        public MFProjectIO()
        {
        }
    }
}
