/*
 * Declares the contract for driving a scanning device: open and close it, start or abort a scan,
 * read its state and errors, and subscribe to events.
 */
using System;
using melvania.sc.ScanLib;

namespace melvania.sc.MelraVex
    {
    public interface IScanStarter
      {
      #region Scanning
      bool DeviceInit();
      void DeviceClose();
      String ScannerId { get; }
      ScannerState DeviceState { get; }
      bool ScanStart();
      void AbortScan();
      string ErrListString { get; }
      string ScanFileName { get; set; }
      /// <summary>
      /// Section events carry ScanPhaseEventArgs, while state changes pass the new ScannerState
      /// value.
      /// </summary>
      event ScanListener ScanSectionCompleted;
      event ScannerStateListener ScannerStateChanged;
      int ProgressStepsNumber { get; }
      void ResetComplete();
      IOperationModeManager OperationModeManager { get; }
      string Config { get; set; }
      bool HasConfiguration { get; }
      #endregion
      }
    }
