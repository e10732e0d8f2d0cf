/*
 * Hands out the deflection module's functional blocks by role and keeps an AXR value fixed at
 * construction.
 */
using melvania.sc.ScanLib;

namespace melvania.sc.Deflection
{
    public class DeflectionModuleManager : ModuleManager, IDeflectionModuleManager
    {

        private double m_axr;

        /// <summary>
        /// The cast throws if the block is not an IMotorAxis, whereas DeflectionSystem returns
        /// null.
        /// </summary>
        public IMotorAxis GetMirrorAxis() { return (IMotorAxis)Fblocks[FBRole.MirrorAxis]; }

        public IMotorAxis GetPanAxis() { return (IMotorAxis)Fblocks[FBRole.PanAxis]; }

        public IDeflectionScan DeflectionSystem() { return Fblocks[FBRole.DeflectionSystem] as IDeflectionScan; }


        public DeflectionModuleManager(double _axr)
        {
            m_axr = _axr;
        }
        public double AXR
        {
            get { return this.m_axr; }
        }

        public override FunctionalBlock CreateFBLaserSafety(CBUSStation qs)
        {
            return new FBLaserSafety(qs);
        }
    }
}
