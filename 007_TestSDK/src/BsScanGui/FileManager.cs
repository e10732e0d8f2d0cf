/*
 * Builds paths for compressed scan files (".c3d") named from the current date plus a three-digit
 * counter, and finds the next number not yet used in a folder. WorkPath holds the current target.
 * Init and SetDirectory point it at the date-based "001" name, and GetFilename and SetFilename
 * change it, the latter through a save dialog. NewFilename splits the current file name into a
 * prefix and a trailing number, then asks BrowseForFreeNumber for a number above every matching
 * file already in that folder.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace BsScanGui
{

    class FileManager
    {

        //INNER DATA

        public string Ext = ".c3d";

        /// <summary>
        /// Backing field for WorkPath; it stays null until Init, SetDirectory, GetFilename or
        /// SetFilename assigns it.
        /// </summary>
        private string m_wp = null;

        /// <summary>
        /// One dialog is shared by GetFilename and SetFilename; its filter is set once in the
        /// constructor.
        /// </summary>
        public SaveFileDialog saveFileDialog1 = new SaveFileDialog();
        public string pn_ScanFileName = "ScanFileName";

        //************  MEMBER FUNCTIONS

        public FileManager()
        {
            InitDialogParams();
        }

        public bool Inited
        {
            // Only checks that a path is set, not that its folder or file exists.
            get
            {
                string _wp = WorkPath;
                if (_wp == "" || _wp == null) return false;

                return true;
            }
        }

        public void Init()
        {
            WorkPath = DefaultFilePath;
        }

        protected string DefaultFilePath
        {
            get
            {
                // Falls back to the executable's folder, with the "001" name for the current date.
                return Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), cstrScan001 + Ext);
            }
        }

        /// <summary>
        /// Set root working directory
        /// </summary>
        /// <param name="dir">directory path</param>
        public void SetDirectory(string dir)
        {
            // Always the "001" name; NewFilename later moves past numbers already taken in this
            // folder.
            WorkPath = Path.Combine(dir, cstrScan001 + Ext);
        }

        //FILE SYSTEM
        protected void InitDialogParams()
        {
            saveFileDialog1.Filter = "Save compressed scan file (*.c3d)|*.c3d";
        }

        public bool HasDirectory()
        {
            return Directory.Exists(Path.GetDirectoryName(WorkPath));
        }

        public bool HasFileName()
        {
            string _wp = WorkPath;

            // True only when the target can be written as a new file: the folder exists and no
            // file has that path yet.
            return (Directory.Exists(Path.GetDirectoryName(_wp)) && !File.Exists(_wp));
        }

        public string NewFilename()
        {
            string _wp = WorkPath;

            // With no usable folder, the result is the default path beside the executable,
            // whatever WorkPath holds.
            if (_wp == "" || _wp == null || !Directory.Exists(Path.GetDirectoryName(_wp)))
                return DefaultFilePath;

            string dir = Path.GetDirectoryName(_wp);
            string fname = Path.GetFileNameWithoutExtension(_wp);
            string p;
            // Example: for ".../Scan_<day>_<month>_<year>_001.c3d" written today, the prefix is
            // "Scan_<day>_<month>_<year>_" and the number is 1.
            int num = ParseSuffix(fname, out p); //parse suffix number and prefix

            int freeNum = BrowseForFreeNumber(dir, p, num);

            // "000" pads to three digits; a number above 999 keeps all its digits.
            return Path.Combine(dir, p + freeNum.ToString("000") + Ext);
        }

        public bool GetFilename()
        {
            string _wp = WorkPath;

            string dir = null;

            if (_wp != null)
                if (_wp.Length > 0)
                    dir = Path.GetDirectoryName(_wp);

            // Without an existing folder the user picks the path; cancelling returns false and
            // leaves WorkPath unchanged.
            if (dir == null || !Directory.Exists(dir))
            {
                saveFileDialog1.FileName = cstrScan001;
                saveFileDialog1.InitialDirectory = Path.GetDirectoryName(saveFileDialog1.FileName);
                var dr = saveFileDialog1.ShowDialog(Form.ActiveForm);
                if (DialogResult.OK == dr)
                {
                    WorkPath = saveFileDialog1.FileName;
                    return true;
                }
                else
                    return false;
            }

            // An existing file is never overwritten here: WorkPath moves to the next free number.
            // A path with no file yet is kept as it is.
            if (File.Exists(_wp))
            {
                WorkPath = NewFilename();
                return true;
            }

            return true;
        }

        public bool SetFilename()
        {
            saveFileDialog1.FileName = NewFilename();
            saveFileDialog1.InitialDirectory = Path.GetDirectoryName(saveFileDialog1.FileName);
            var dr = saveFileDialog1.ShowDialog(Form.ActiveForm);
            if (DialogResult.OK == dr)
            {
                // The chosen file is deleted before it is accepted; if deletion throws, false is
                // returned and WorkPath keeps its old value.
                if (File.Exists(saveFileDialog1.FileName))
                {
                    try
                    {
                        File.Delete(saveFileDialog1.FileName);
                    }
                    catch
                    {
                        return false;
                    }
                }

                WorkPath = saveFileDialog1.FileName;
                return true;
            }
            return false;
        }

        //*********** PROPERTIES

        public string WorkPath
        {
            get { return m_wp; }
            set { m_wp = value; }
        }

        public string WorkDirectory
        {
            get
            {
                if (WorkPath == null || WorkPath == "") return null;
                return Path.GetDirectoryName(WorkPath);
            }
        }

        //*******  AUXILARY FUNCTIONS
        int ParseSuffix(string fname, out string prefix)
        {
            char[] chs = fname.ToCharArray();
            int l = chs.Length;
            // Walks back over the trailing digits, so l ends as the length of the part before
            // them.
            while (l > 0)
            {
                if (!Char.IsDigit(chs[l - 1])) break;
                l--;
            }
            // A name that does not start with today's prefix gets today's prefix, so new files
            // follow the current date while still keeping the old trailing number.
            if (!fname.StartsWith(Prefix)) prefix = Prefix;
            else
                prefix = l > 0 ? fname.Substring(0, l) : "";

            // The suffix is parsed only when it has at least two digits; otherwise the number is
            // 0.
            if (l < chs.Length - 1)
            {
                string s = fname.Substring(l);
                return int.Parse(s);
            }

            return 0;
        }

        int BrowseForFreeNumber(string dir, string prefix, int initNum)
        {
            // The wildcard can match longer names, such as a different date whose day begins with
            // the same digits, so each match is parsed again and compared by prefix.
            string[] archives = Directory.GetFiles(dir, prefix + "*" + Ext);
            int num = -1;
            foreach (string a in archives)
            {
                string fname = Path.GetFileNameWithoutExtension(a);
                string p;
                int newNum = ParseSuffix(fname, out p);
                if (p != prefix) continue;
                num = Math.Max(num, newNum);
            }

            // Example: files 001 and 002 exist and initNum is 1, so the result is max(3, 1) = 3;
            // with no matches, num stays -1 and the result is max(0, 1) = 1.
            return Math.Max(num + 1, initNum);
        }

        //DEFAULT NAME
        public string Prefix
        {
            get
            {
                // Read from the clock at each access, so names follow the current date. Day and
                // month are not zero-padded.
                DateTime date = DateTime.Now;
                return "Scan_" + date.Day + "_" + date.Month + "_" + date.Year + "_";
            }
        }

        public string cstrScan001
        {
            get { return Prefix + "001"; }
        }
    }
}
