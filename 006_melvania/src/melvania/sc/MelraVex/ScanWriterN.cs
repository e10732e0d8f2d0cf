/*
 * Records scan metadata as comments in a RecFile: thermal readings, scan areas, scan parameters
 * and the text of a log file. A file must first be opened, through the string constructor or Open,
 * because every writing method uses the stored RecFile. Close releases it and allows another Open.
 * Error logs a message and always throws an ApplicationException, so a failed Open never leaves
 * the writer half-initialised.
 */
namespace melvania.sc.MelraVex
{ 
    using System;
    using melvania.sc.ScanStreaming;
    using melvania.lib.Gen;
    using norlania.lib.math;
    using melvania.lib;
    using melvania.lib.RelPRV;
    using System.IO;

    public class ScanWriterN
    {
        public ScanHeaderInfo Params;
        public string ScanParametersFile;
        /// <summary>
        /// Null until Open succeeds. Close sets it back to null only when the RecFile reports
        /// itself closed.
        /// </summary>
        protected RecFile rfile;
        public string[] AuxParameters;

        public ScanWriterN(string fn)
        {
            Open(fn);
        }
        /// <summary>
        /// Leaves no file open, so Open must be called before any writing method.
        /// </summary>
        public ScanWriterN()
        {

        }

        public RecFile recfile
        {
            get { return rfile; }
        }

        /// <summary>
        /// Writes one comment per element, keyed by moment plus index. For example, moment "Start"
        /// and t = {20.5, 21} give "Start0=20.5" and "Start1=21". An empty array writes nothing.
        /// </summary>
        public void NoteThermo(string moment, double[] t)
        {
            int c = t.Length;
            for (int i = 0; i < c; i++)
            {
                string s = string.Format("{0}{1}={2}", moment, i, t[i]);
                rfile.AddComment(s);
                Env.WriteLine(s);
            }
        }

        /// <summary>
        /// Each area must hold at least four values. Its first four are formatted as F3, and all
        /// areas are joined with semicolons into a single ScanAreas comment, so two areas give
        /// eight values with no marker between areas.
        /// </summary>
        public void SaveAreas(double[][] ar)
        {
            string s = "ScanAreas=";
            string semi = "";
            foreach (double[] area in ar)
            {
                string sa = "";
                for (int ri = 0; ri < 4; ri++)
                {
                    if (sa != "")
                    {
                       sa += ";";
                    }
                    sa += InvDouble.toString(area[ri], "F3");
                }
                s += semi + sa;
                semi = ";";
                Env.WriteLine(string.Format("SaveAreas Area {0}",sa));
            }
            rfile.AddComment(s);
        }

        public void SaveParameters() 
        {
           
            // UTC time, formatted by DateTime.ToString with the current culture.
            DateTime dt = DateTime.UtcNow;
            rfile.AddComment("ScanTime=" + dt.ToString());
            rfile.AddComment("PrvName=" + ScanParametersFile);
            rfile.AddComment("Configuration=" + OperationModeManager.Instance.GetConfigurationX());
           
            // In emulation mode there is no communication module to ask, so the scanner id is read
            // from the parameters file instead.
            if (Scan.Modules.EmulationMode == false)
            {
                rfile.AddComment("ScannerId=" + Scan.Modules.GetCommunicationModule().ScannerId);
            }
            else
            {
                RelPrvContent rc = new RelPrvContent(ScanParametersFile);
                rfile.AddComment("ScannerId=" + rc.ScannerIdentification().ScannerId);
            }

            if (Params != null)
            {
                foreach (System.Collections.DictionaryEntry e in Params.Info)
                {
                    rfile.AddComment(e.Key.ToString() + "=" + e.Value.ToString());
                }
            }

            if (AuxParameters != null)
            {
                foreach (string ss in AuxParameters)
                {
                    rfile.AddComment(ss);
                }
            }
            // When a parameters file is set, its raw bytes are stored. Otherwise the current PRV
            // content is stored as XML, or nothing is stored if that XML is null.
            if (ScanParametersFile != null)
            {
                FileStream str = System.IO.File.OpenRead(ScanParametersFile);
                byte[] h = new byte[str.Length];
                str.Read(h, 0, (int)str.Length);
                str.Close();
                rfile.AddComment("PrvFile=", h);
            }
            else
            {
                string s11 = OperationModeManager.Instance.PrvContentS.Content2XML() ;
                if (s11 != null)
                {
                    rfile.AddComment("PrvFile=" + s11);
                }
            }
        }

        public void Error(string msg, Exception e)
        {
            if (e != null)
            {
                Env.WriteLine("{0}: {1}", msg, e.Message);
            }
            else
            {
                Env.WriteLine(msg);
            }
            Env.ErrMessage(msg);
            throw new ApplicationException(msg, e);
        }

        public void Open(string fn)
        {
            // Opening twice without Close throws. A RecFile creation failure goes through Error,
            // which rethrows it wrapped.
            if (rfile != null)
            {
                throw new ApplicationException("ScanWriter already opened");
            }
            try
            {
                rfile = new RecFile(fn);
            }
            catch (Exception e)
            {
                Error(string.Format("Can't create scan data file {0}", fn), e);
            }
        }

        public void Close()
        {
            if (rfile != null)
            {
                rfile.Close();
                // If the close did not complete, rfile is kept, so Close can be called again.
                if (rfile.Closed())
                {
                    rfile = null;
                }
            }
        }

        public void SaveLogFileText(string sLogFn)
        {
            FileStream fs = null;
            try
            {
                // FileShare.Write lets another process keep writing the log while it is read.
                fs = File.Open(sLogFn, FileMode.Open, FileAccess.Read, FileShare.Write);
                int len = (int)fs.Length;
                byte[] logBytes = new byte[len];
                fs.Read(logBytes, 0, len);
                fs.Close();
                rfile.AddComment("LogFileText=", logBytes);
            }
            catch (Exception ex)
            {
                LogWin.TraceError(ex);
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }

    }
}
