/*
 * Verifies a deflection-only document: inittables builds the common node table and reads the
 * deflection system type from hwc:ScannerIdentification, then verify runs the same checksum
 * comparison as FinilizeVerify.
 */
namespace zendenix.verify
{
    using System;
    using System.Xml;
    
    public class rprverifyDeflection : rprverifyCommunication
    {
        /// <summary>
        /// Stays UNDEF until inittables runs.
        /// </summary>
        protected DEFLECTIONSYSTEM m_deflection = DEFLECTIONSYSTEM.UNDEF;

        public rprverifyDeflection(System.Xml.XmlDocument xd, vfyerror.VfyEventHandler veh)
            : base(xd, veh)
        {
        }

        /// <summary>
        /// An absent node, an absent attribute or an unknown value all give UNDEF. That is only a
        /// MINOR_ERROR, so verification goes on to the checksum.
        /// </summary>
        protected override void inittables()
        {
            XmlNode xn = ExtractCommonTopNodes();
            m_deflection = CheckDeflectionSystemType(xn);
            if (m_deflection == DEFLECTIONSYSTEM.UNDEF)
            {
                m_verrors.RaiseVfyEvent(xn, eventcode.MINOR_ERROR, "Deflection system type not defined");
            }
        }

        /// <summary>
        /// Matches the DeflectionSystem attribute exactly and case-sensitively against Prismatic,
        /// Spherical and Spiral; "spiral" gives UNDEF.
        /// </summary>
        protected DEFLECTIONSYSTEM CheckDeflectionSystemType(XmlNode xn)
        {
            DEFLECTIONSYSTEM ret = DEFLECTIONSYSTEM.UNDEF;
            if (xn != null)
            {
                XmlAttributeCollection xac = xn.Attributes;
                if (xac.Count != 0)
                {
                    XmlNode def_node = xac["DeflectionSystem"];
                    if (def_node != null)
                    {
                        switch (def_node.Value)
                        {
                            case "Prismatic":
                                ret = DEFLECTIONSYSTEM.PRISMATIC;
                                break;

                            case "Spherical":
                                ret = DEFLECTIONSYSTEM.SPHERICAL;
                                break;

                            case "Spiral":
                                ret = DEFLECTIONSYSTEM.SPIRAL;
                                break;

                            default:
                                ret = DEFLECTIONSYSTEM.UNDEF;
                                break;
                        }
                    }
                }
            }
            return ret;
        }

        public override void verify()
        {
            inittables();

            CheckSum cs = new CheckSum();
            ComputeCheckSum(m_doc.DocumentElement, cs);

            // A missing CheckSum raises one ERROR and skips the comparison; a non-numeric one
            // makes Convert.ToInt32 throw out of verify.
            XmlAttribute cs_at = m_doc.DocumentElement.Attributes["CheckSum"];
            if (cs_at == null)
            {
                m_verrors.RaiseVfyEvent(m_doc.DocumentElement.FirstChild, eventcode.ERROR, "CheckSum Error");
                return;
            }
            string cs_vf = cs_at.Value;
            if (Convert.ToInt32(cs_vf) != cs.Value)
            {
                m_verrors.RaiseVfyEvent(m_doc.DocumentElement.FirstChild, eventcode.ERROR, "CheckSum Error");
            }
        }
    }
}
