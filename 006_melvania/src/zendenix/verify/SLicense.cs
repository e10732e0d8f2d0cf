/*
 * Loads a license file at construction and exposes whether it was accepted, whether it is
 * unlimited and how many days remain until expiry. Any failure is logged and leaves the defaults
 * in place.
 */
using System;
using System.Diagnostics;
using System.IO;
using melvania.lib.Gen;
using System.Xml;

namespace zendenix.verify
{
    public class SLicense
    {

        private DateTime m_exp = DateTime.Now;
        public bool IsUnlimited { get { return m_unlimited; } }
        bool m_licensed;
        public bool IsLicensed { get { return m_licensed; } }
        bool m_unlimited = false;

        /// <summary>
        /// Whole days from now to expiry, truncated toward zero: 10.5 days left gives 10, and the
        /// value turns negative after expiry. Until a license loads, the expiry is the construction
        /// time.
        /// </summary>
        public int DaysToEnd
        {
            get
            {
                DateTime n = DateTime.Now;
                TimeSpan ts = m_exp.Subtract(n);
                return ts.Days;
            }
        }

        public SLicense(String file)
        {

            Init(file);
        }

        private void Init(String file)
        {
            // A missing file returns silently, and IsLicensed stays false.
            if (!File.Exists(file)) return;
            try
            {
                Crunch crch = new Crunch();
                string sxml = Crunch.Load(file, "<?xml");
                if (String.IsNullOrEmpty(sxml))
                {
                    LogWin.Default.LogEx.WriteLine("Failed to load license file");
                    return;
                }
                XmlDocument xd = new XmlDocument();
                xd.LoadXml(sxml);
                XmlElement el = xd.DocumentElement;
                string cs = el.GetAttribute("CheckSum");
                CheckSum csum = new CheckSum();
                rprverifyBase.ComputeCheckSum(xd.DocumentElement, csum);
                // The CheckSum attribute must equal the decimal string of the checksum computed
                // over the document element.
                if (cs != csum.Value.ToString())
                {
                    LogWin.Default.LogEx.WriteLine("Failed to load license file: invalid CheckSum");
                    return;
                }
                int day = int.Parse(el.GetAttribute("Day"));
                int mon = int.Parse(el.GetAttribute("Month"));
                int yr = int.Parse(el.GetAttribute("Year"));
                int vminor = int.Parse(el.GetAttribute("VerMinor"));
                int vmajor = int.Parse(el.GetAttribute("VerMajor"));
                m_exp = new DateTime(yr, mon, day);
                // A year of 3000 or later marks the license as unlimited.
                m_unlimited = (yr >= 3000);
                m_licensed = true;
                Process pc = Process.GetCurrentProcess();
                ProcessModule cm = pc.MainModule;
                string fn = cm.FileName;
                FileVersionInfo fv = cm.FileVersionInfo;
                // The license's VerMajor and VerMinor must equal the running executable's file
                // version parts.
                if (vminor != fv.FileMinorPart)
                {
                    LogWin.Default.LogEx.WriteLine("Failed to load license file: wrong FileMinorPart");
                    return;
                }
                if (vmajor != fv.FileMajorPart)
                {
                    LogWin.Default.LogEx.WriteLine("Failed to load license file: wrong FileMajorPart");
                    return;
                }
            }
            catch (Exception e)
            {
                // Parse errors, such as a missing or non-numeric date attribute, end here.
                LogWin.Default.LogEx.WriteLine("Failed to load license file: " + e.Message);
            }
        }
    }
}
