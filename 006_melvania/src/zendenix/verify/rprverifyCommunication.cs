/*
 * Verifies a communication-only parameter document: verify fills m_topnodest from the PARAMETERS
 * element and its hwc:HardwareConfiguration child, then FinilizeVerify compares the recomputed
 * checksum with the root's CheckSum attribute. VerifyZENDENIX also builds this class without a
 * sink just to call ExtractCommonTopNodes, and rprverifyDeflection reuses that method.
 */
namespace zendenix.verify
{
    using System;
    using System.Collections;
    using System.Xml;

    public class rprverifyCommunication: rprverifyBase
    {
        public rprverifyCommunication(System.Xml.XmlDocument xd, vfyerror.VfyEventHandler veh)
            : base(xd, veh)
        {
        }

        public rprverifyCommunication(System.Xml.XmlDocument xd)
            : base(xd)
        {
        }

        protected override void inittables()
        {
            ExtractCommonTopNodes();
        }

        /// <summary>
        /// Records every non-comment child of PARAMETERS, then of hwc:HardwareConfiguration, in one
        /// table keyed by Name. Hashtable.Add throws on a repeated name, whether it repeats within
        /// a level or across both. A missing hwc:HardwareConfiguration makes the FirstChild access
        /// throw. Returns hwc:ScannerIdentification, or null.
        /// </summary>
        public XmlNode ExtractCommonTopNodes()
        {
            m_topnodest = new Hashtable();

            XmlNode xn = findpath(m_doc, "PARAMETERS");
            m_topnodest.Add("PARAMETERS", xn);

            xn = xn.FirstChild;
            while (xn != null)
            {
                if (xn.NodeType == XmlNodeType.Comment) {xn = xn.NextSibling;continue;}
                m_topnodest.Add(xn.Name, xn);
                xn = xn.NextSibling;
            }

            xn = ((XmlNode)m_topnodest["hwc:HardwareConfiguration"]).FirstChild;
            while (xn != null)
            {
                if (xn.NodeType == XmlNodeType.Comment) {xn = xn.NextSibling;continue;}
                m_topnodest.Add(xn.Name, xn);
                xn = xn.NextSibling;
            }

            xn = (XmlNode)m_topnodest["hwc:ScannerIdentification"];
            return xn;
        }

        public override void verify()
        {
            inittables();
            FinilizeVerify();
        }

        protected void FinilizeVerify()
        {         
            CheckSum cs = new CheckSum();
            ComputeCheckSum(m_doc.DocumentElement, cs);

            XmlAttribute cs_at = m_doc.DocumentElement.Attributes["CheckSum"];
            if (cs_at == null)
            {
                m_verrors.RaiseVfyEvent(m_doc.DocumentElement.FirstChild, eventcode.ERROR, "CheckSum Error");
                return;
            }
            string cs_vf = cs_at.Value;
            // Convert.ToInt32 throws on a non-numeric CheckSum, and that exception leaves verify.
            if (Convert.ToInt32(cs_vf) != cs.Value)
            {
                m_verrors.RaiseVfyEvent(m_doc.DocumentElement.FirstChild, eventcode.ERROR, "CheckSum Error");
            }
        }
    }
}
