// Stand-in for the scanner API's data store: projects and scans kept as folders under a base path, export locked behind the maker's key.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Media.Imaging;

namespace Leica.Scanning.ScannerAPI.Data
{
    public interface IScanResult
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface IProject
    {
        string Name { get; }
        List<IScanResult> GetScanResults();
    }

    public interface IScannerData
    {
        bool Connect(string basePath);
        List<IProject> GetProjects();
        string GetChallengeForAuthentication();
        BitmapImage GetPreview(IScanResult scanResult, int width, int height);
        void ExportDataPtsFormat(IScanResult scanResult, string fileName, AdvancedConfiguration configuration, string responseKey);
        void ExportTargetsPtsFormat(IScanResult scanResult, string fileName, string responseKey);
        void ExportImages(IScanResult scanResult, string path);
    }

    /// <summary>A scan is a folder holding scan.txt (its id, then the scan settings) and any images (*.jpg) taken with it.</summary>
    internal class ScanResult : IScanResult
    {
        internal const string InfoFile = "scan.txt";

        internal ScanResult(string folder)
        {
            Folder = folder;
            Name = Path.GetFileName(folder);
            Id = Guid.Parse(File.ReadLines(Path.Combine(folder, InfoFile)).First());
        }

        public Guid Id { get; private set; }
        public string Name { get; private set; }
        internal string Folder { get; private set; }

        internal static ScanResult Create(string folder, params object[] settings)
        {
            Directory.CreateDirectory(folder);
            var lines = new List<string> { Guid.NewGuid().ToString() };
            lines.AddRange(settings.Select(s => Convert.ToString(s, CultureInfo.InvariantCulture)));
            File.WriteAllLines(Path.Combine(folder, InfoFile), lines);
            return new ScanResult(folder);
        }

        internal string[] Images()
        {
            return Directory.GetFiles(Folder, "*.jpg").OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }
    }

    internal class Project : IProject
    {
        readonly string _folder;

        internal Project(string folder)
        {
            _folder = folder;
        }

        public string Name { get { return Path.GetFileName(_folder); } }

        public List<IScanResult> GetScanResults()
        {
            return Directory.GetDirectories(_folder).OrderBy(d => d, StringComparer.Ordinal)
                .Where(d => File.Exists(Path.Combine(d, ScanResult.InfoFile)))
                .Select(d => (IScanResult)new ScanResult(d)).ToList();
        }
    }

    public class ScannerData : IScannerData
    {
        string _basePath;

        public bool Connect(string basePath)
        {
            _basePath = !string.IsNullOrEmpty(basePath) && Directory.Exists(basePath) ? basePath : null;
            return _basePath != null;
        }

        public List<IProject> GetProjects()
        {
            if (_basePath == null)
            {
                return new List<IProject>();
            }
            return Directory.GetDirectories(_basePath).OrderBy(d => d, StringComparer.Ordinal).Select(d => (IProject)new Project(d)).ToList();
        }

        /// <summary>A fresh random challenge; the maker's key turns it into the response key that export asks for.</summary>
        public string GetChallengeForAuthentication()
        {
            byte[] challenge = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(challenge);
            }
            return BitConverter.ToString(challenge).Replace("-", "");
        }

        /// <summary>The scan's first image scaled to the width asked (0: full size), or null when the scan has no image.</summary>
        public BitmapImage GetPreview(IScanResult scanResult, int width, int height)
        {
            string image = ((ScanResult)scanResult).Images().FirstOrDefault();
            if (image == null)
            {
                return null;
            }
            var preview = new BitmapImage();
            preview.BeginInit();
            preview.CacheOption = BitmapCacheOption.OnLoad;
            preview.UriSource = new Uri(Path.GetFullPath(image));
            preview.DecodePixelWidth = Math.Max(width, 0);
            preview.EndInit();
            return preview;
        }

        // Point and target export are licensed: only a response key from the maker opens them, and this stand-in knows none.
        public void ExportDataPtsFormat(IScanResult scanResult, string fileName, AdvancedConfiguration configuration, string responseKey)
        {
            throw Refused();
        }

        public void ExportTargetsPtsFormat(IScanResult scanResult, string fileName, string responseKey)
        {
            throw Refused();
        }

        static UnauthorizedAccessException Refused()
        {
            return new UnauthorizedAccessException("Export refused: the response key is not authorised.");
        }

        /// <summary>Copies the scan's images into the folder given.</summary>
        public void ExportImages(IScanResult scanResult, string path)
        {
            Directory.CreateDirectory(path);
            foreach (string image in ((ScanResult)scanResult).Images())
            {
                File.Copy(image, Path.Combine(path, Path.GetFileName(image)), true);
            }
        }
    }
}
