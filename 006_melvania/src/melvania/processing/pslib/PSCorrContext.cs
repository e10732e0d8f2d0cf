namespace melvania.processing.pslib
{
    /// <summary>
    /// Provides local scalars and parameters that are not derived from
    /// values in the corrector information.
    /// </summary>
    /// <remarks>
    /// It is assumed that these scalars are obtained in a processing
    /// context and will not be distributed to other computers.
    /// </remarks>
    public class PSCorrContext
    {
        /// <summary>
        /// The refractive index of air.
        /// </summary>
        /// <remarks>
        /// C0 Divided by this number gives the wave speed in air.
        /// </remarks>
        public double AirDefl = 1.000292;

        /// <summary>
        /// Temperature readings used to determine the thermal drift of
        /// laser phase measurement
        /// </summary>
        public double[] T;

        /// <summary>
        /// The unit phase at zero deflector angle.
        /// </summary>
        public int UPZ;

        /// <summary>
        /// The unit phase that corresponds to zero depth.
        /// </summary>
        public int ZPI;

        /// <summary>
        /// Default constructor.  
        /// </summary>
        public PSCorrContext( )
        {
            // -300 is below the -100 threshold that PSFCorr uses, so all temperatures start out as
            // unread.
            T = new double[4]{-300,-300,-300,-300};
        }
    }
}
