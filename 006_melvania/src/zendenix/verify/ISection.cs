/*
 * Declares the kinds of deflection system and scanner class.
 */
namespace zendenix.verify
{
    /// <summary>
    /// UNDEF is -1, so SPHERICAL starts at 0.
    /// </summary>
    public enum DEFLECTIONSYSTEM { UNDEF = -1, SPHERICAL, SPIRAL, PRISMATIC };
    public enum ZENDENIXClassTypes { CommunicationOnly, RangeUnit, DeflectionOnly, CompleteScanner };

}
