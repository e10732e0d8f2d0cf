using Leica.Scanning.ScannerAPI.Data;
using System.IO;
using System.Windows.Controls;

namespace ScannerAPIDemo
{
    /// <summary>
    /// A project in the scanner or local data tree, with one ScanResultItem per scan
    /// </summary>
    public class ProjectItem : TreeViewItem
    {
        public ProjectItem(IScannerData scannerData, IProject project)
        {
            Header = project.Name;
            foreach (IScanResult scanResult in project.GetScanResults())
            {
                Items.Add(new ScanResultItem(scannerData, scanResult));
            }
        }
    }

    /// <summary>
    /// One part of a scan in the tree, exported through the data store that holds it
    /// </summary>
    public abstract class ResultItem : TreeViewItem
    {
        protected IScannerData _scannerData;
        protected IScanResult _scanResult;

        protected ResultItem(IScannerData scannerData, IScanResult scanResult, string header)
        {
            _scannerData = scannerData;
            _scanResult = scanResult;
            Header = header;
        }
    }

    /// <summary>
    /// A scan (its point cloud), with its targets and its images below it
    /// </summary>
    public class ScanResultItem : ResultItem
    {
        // Full name of the last exported .pts file (read by MainWindow for SA)
        public string exportPath;

        public ScanResultItem(IScannerData scannerData, IScanResult scanResult)
            : base(scannerData, scanResult, scanResult.Name)
        {
            Items.Add(new TargetResultItem(scannerData, scanResult));
            Items.Add(new ImageResultItem(scannerData, scanResult));
        }

        public void ExportDataPtsFormat(string path, AdvancedConfiguration advancedConfiguration, string responseKey)
        {
            string fileName = Path.Combine(path, _scanResult.Name + ".pts");
            _scannerData.ExportDataPtsFormat(_scanResult, fileName, advancedConfiguration, responseKey);
            exportPath = fileName;
        }
    }

    /// <summary>
    /// The targets found in a scan
    /// </summary>
    public class TargetResultItem : ResultItem
    {
        public TargetResultItem(IScannerData scannerData, IScanResult scanResult)
            : base(scannerData, scanResult, "Targets")
        {
        }

        public void ExportDataPtsFormat(string path, string responseKey)
        {
            _scannerData.ExportTargetsPtsFormat(_scanResult, Path.Combine(path, _scanResult.Name + "_targets.pts"), responseKey);
        }
    }

    /// <summary>
    /// The images taken with a scan
    /// </summary>
    public class ImageResultItem : ResultItem
    {
        public ImageResultItem(IScannerData scannerData, IScanResult scanResult)
            : base(scannerData, scanResult, "Images")
        {
        }

        // One folder per scan, so images of different scans keep apart
        public void ExportImages(string path)
        {
            _scannerData.ExportImages(_scanResult, Path.Combine(path, _scanResult.Name));
        }
    }
}
