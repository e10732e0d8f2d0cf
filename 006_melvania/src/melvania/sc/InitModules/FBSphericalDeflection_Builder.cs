using melvania.lib.RelPRV;
using melvania.sc.Deflection;
using melvania.sc.ScanLib;

namespace melvania.sc.InitModules {

    //==============================================================================================
    /// <summary>
    /// Class creates FBSphericalDeflection instance with aggregated Motor axis blocks.
    /// </summary>
    //==============================================================================================
    public class FBSphericalDeflection_Builder : FunctionalBlockBuilder {
        AggregateFunctionalBlock fb;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mm">Module Manager instance</param>
        /// <param name="descr">Block description to be created</param>
        //----------------------------------------------------------------------------------------------------------
        public FBSphericalDeflection_Builder ( ModuleManager mm, IFBlock descr )
            : base ( mm, descr ) {
        }

        /// <summary>
        /// Builds FBSphericalDeflection instance with aggregated MotorAxis blocks
        /// </summary>
        //----------------------------------------------------------------------------------------------------------
        public override void InstantiateFB () {
            // The description must implement IFSphericalBlock; otherwise descr is null and reading
            // MirrorMarks throws.
            IFSphericalBlock descr = FBDescr as IFSphericalBlock;
            // Both axis blocks must already be registered with the manager under their roles
            // before this block is instantiated.
            IMotorAxis pan = manager.Fblocks [ FBRole.PanAxis ] as IMotorAxis;
            IMotorAxis mirror = manager.Fblocks [ FBRole.MirrorAxis ] as IMotorAxis;
            if ( descr.MirrorMarks != null ) {
                // Only the first two marks are passed, so a non-null MirrorMarks must hold at
                // least two entries.
                fb = new FBSphericalDeflection ( pan, mirror, descr.MirrorMarks [ 0 ], descr.MirrorMarks [ 1 ] );
            } else {
                fb = new FBSphericalDeflection ( pan, mirror );
            }
            // Init runs for whichever constructor was used.
            fb.Init ();
        }
    }
}
