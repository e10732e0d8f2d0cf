// Stand-in for the scanner API's device control: a scanner whose store is a folder per serial number in the temp folder.
using System;
using System.IO;
using System.Linq;
using Leica.Scanning.ScannerAPI.Data;

namespace Leica.Scanning.ScannerAPI.Control
{
    /// <summary>
    /// In this stub the scanner is simulated with folders: Connect makes a folder for the serial
    /// number under the temp path and sets Ready. InitProject then needs that folder and makes a
    /// project folder inside it. StartScan needs a project and the Ready state; it writes a new
    /// scan folder numbered by the project's subfolder count plus one (two existing give "Scan-3")
    /// and sets Busy. Stop, from Busy or Paused, makes the scan the last result and sets Ready.
    /// </summary>
    public interface IScannerControl
    {
        IScannerData ScannerData { get; }
        bool Connect(string serialNumber);
        ScannerState GetScannerState();
        long GetProjectSize(string projectName);
        long GetDiskSizeFree();
        IScanResult GetLastScanResult();
        void InitProject(string projectName);
        ScanQuality CheckQualitySetting(ScanResolution resolution, ScanQuality quality);
        void StartScan(double hCenter, double vCenter, double hDelta, double vDelta, ScanResolution resolution, ScanQuality quality);
        void Stop();
        void Pause();
        void Resume();
    }

    /// <summary>
    /// A scan runs (Busy, or Paused) from StartScan until Stop; it then becomes the last scan result.
    /// </summary>
    public class ScannerControl : IScannerControl
    {
        readonly ScannerData _data = new ScannerData();
        ScannerState _state = ScannerState.Unknown;
        string _store;
        string _project;
        IScanResult _scan;
        IScanResult _lastScan;

        public IScannerData ScannerData { get { return _data; } }

        public bool Connect(string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                return false;
            }
            _store = Path.Combine(Path.GetTempPath(), "ScannerAPI", serialNumber);
            Directory.CreateDirectory(_store);
            _state = ScannerState.Ready;
            return _data.Connect(_store);
        }

        public ScannerState GetScannerState()
        {
            return _state;
        }

        public long GetProjectSize(string projectName)
        {
            if (_store == null || string.IsNullOrEmpty(projectName) || !Directory.Exists(Path.Combine(_store, projectName)))
            {
                return 0;
            }
            return new DirectoryInfo(Path.Combine(_store, projectName)).GetFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
        }

        public long GetDiskSizeFree()
        {
            return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(_store ?? Path.GetTempPath()))).AvailableFreeSpace;
        }

        public IScanResult GetLastScanResult()
        {
            return _lastScan;
        }

        public void InitProject(string projectName)
        {
            if (_store == null || string.IsNullOrEmpty(projectName))
            {
                throw new InvalidOperationException("Connect the scanner and name the project first.");
            }
            Directory.CreateDirectory(Path.Combine(_store, projectName));
            _project = projectName;
        }

        // This scanner takes every quality at every resolution.
        public ScanQuality CheckQualitySetting(ScanResolution resolution, ScanQuality quality)
        {
            return quality;
        }

        public void StartScan(double hCenter, double vCenter, double hDelta, double vDelta, ScanResolution resolution, ScanQuality quality)
        {
            if (_project == null || _state != ScannerState.Ready)
            {
                throw new InvalidOperationException("The scanner is not ready or no project is initialized.");
            }
            string folder = Path.Combine(_store, _project);
            _scan = ScanResult.Create(Path.Combine(folder, "Scan-" + (Directory.GetDirectories(folder).Length + 1)), hCenter, vCenter, hDelta, vDelta, resolution, quality);
            _state = ScannerState.Busy;
        }

        public void Stop()
        {
            if (_scan != null)
            {
                _lastScan = _scan;
                _scan = null;
                _state = ScannerState.Ready;
            }
        }

        public void Pause()
        {
            if (_state == ScannerState.Busy)
            {
                _state = ScannerState.Paused;
            }
        }

        public void Resume()
        {
            if (_state == ScannerState.Paused)
            {
                _state = ScannerState.Busy;
            }
        }
    }
}
