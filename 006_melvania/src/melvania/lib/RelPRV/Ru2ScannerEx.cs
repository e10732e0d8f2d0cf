/*
 * Merges a scanner parameter set into the _ruFile parameter set. Scanner2Ru loads both files and
 * copies the deflection system, BA83, identification, configuration and file identification
 * sections from the scanner side. It then swaps in the scanner's BX and BW CBUS modules, splits
 * marker data keyed by several operation modes, and appends a history entry. GetModule and
 * CorrectMarkersData are public helpers it uses, and MergeArr provides the array add and remove
 * steps.
 */
using melvania.lib.Gen;
using melvania.lib.Interfaces;
using melvania.lib.RelPRVClasses;
using Surphaser;
using System;
using System.IO;
using System.Net.Sockets;
using System.Xml.Serialization;

namespace melvania.lib.RelPRV
{
    public class ZENDENIXMergeEx : ZENDENIXMerge
    {
        public static CBUSModuleType GetModule(PARAMETERS _ruSca, string _moTtypeToFind)
        {
            // Returns the first module whose MODULE_ID name starts with the prefix, so "BX"
            // matches any name beginning with BX; null when none does.
            foreach (CBUSModuleType m in _ruSca.HardwareConfiguration.CBUS_Configuration)
            {
                if (m.MODULE_ID.ToString().StartsWith(_moTtypeToFind)) return m;
            }
            return null;
        }
        public static void CorrectMarkersData(PARAMETERS _ruZendenix) 
        {
            bool split = true;
            // After each split the array is replaced, so the scan starts over until a full pass
            // finds no key containing ';'. Split entries go to the end and hold one mode each, so
            // they are not split again.
            while (split)
            {
                split = false;
                for (int i = 0; i < _ruZendenix.Corrections.CMarkerDataGroup.Length; i++)
                {
                    CMarkerDataType md = _ruZendenix.Corrections.CMarkerDataGroup[i];
                    // IndexOf > 0 splits only keys with a ';' after the first character; a key
                    // starting with ';' is left whole.
                    if (md.OpModeKey.IndexOf(';') > 0)
                    {
                        CMarkerDataType[] newArr = MergeArr<CMarkerDataType>.Remove(_ruZendenix.Corrections.CMarkerDataGroup, i);
                        // Example: key "90;102" with FreqTypeKey F becomes two entries, "90" and
                        // "102", both with F and the same MarkerData; an empty segment, as in
                        // "90;", becomes an entry with key "".
                        string[] OpModeArr = md.OpModeKey.Split(new char[] { ';' });
                        foreach (string OpMode in OpModeArr)
                        {
                            CMarkerDataType m = new CMarkerDataType();
                            m.FreqTypeKey = md.FreqTypeKey;
                            m.MarkerData = md.MarkerData;
                            m.OpModeKey = OpMode;
                            newArr = MergeArr<CMarkerDataType>.Add(newArr, m);
                        }
                        _ruZendenix.Corrections.CMarkerDataGroup = newArr;
                        split = true;
                        break;
                    }
                }
            }
        }
        public static PARAMETERS Scanner2Ru(string _ruFile, string _scFile, string _sOper, string _sVer, string _sComment)
        {
            PARAMETERS ruPar = ZENDENIXMerge.LoadFromFile(_ruFile, false);
            PARAMETERS scPar = ZENDENIXMerge.LoadFromFile(_scFile, false);

            // копируем DeflectionSystem
            ruPar.HardwareConfiguration.DeflectionSystem = scPar.HardwareConfiguration.DeflectionSystem;

            // копируем BA83 и Item
            ruPar.HardwareConfiguration.BA83 = scPar.HardwareConfiguration.BA83;
            ruPar.HardwareConfiguration.Item = scPar.HardwareConfiguration.Item;

            // копируем Scanner Identification
            ruPar.ScannerIdentification = scPar.ScannerIdentification;

            // копируем Configurations
            ruPar.Configurations = scPar.Configurations;

            // копируем Parameter File Identification
            ruPar.ParameterFileIdentification = scPar.ParameterFileIdentification;
            
            // копируем BX & BW в ScannerModule
            string mt = "BX";
            // If the scanner has no BX module, m is null and the repair-unit BX module is kept.
            CBUSModuleType m = GetModule(scPar, mt);
            int i;
            // Only the first BX module in ruPar is replaced; if ruPar has none, the scanner's
            // module is not added.
            for (i = 0; m != null && i < ruPar.HardwareConfiguration.CBUS_Configuration.Length; i++)
            {
                if (ruPar.HardwareConfiguration.CBUS_Configuration[i].MODULE_ID.ToString().StartsWith(mt))
                {
                    ruPar.HardwareConfiguration.CBUS_Configuration[i] = m;
                    break;
                }
            }
            mt = "BW";
            m = GetModule(scPar, mt);
            int j;
            for (j = 0; m != null && j < ruPar.HardwareConfiguration.CBUS_Configuration.Length; j++)
            {
                if (ruPar.HardwareConfiguration.CBUS_Configuration[j].MODULE_ID.ToString().StartsWith(mt))
                {
                    ruPar.HardwareConfiguration.CBUS_Configuration[j] = m;
                    break;
                }
            }

            // корректируем CMarkerData, Key в которых записан как 90;102;117;153
            CorrectMarkersData(ruPar);

            // формируем History Item & корректируем History
            HistoryItemType hi = new HistoryItemType();
            hi.SoftwareVersion = _sVer;
            hi.OperationDateTime = DateTime.Now.ToString();
            hi.OperatorID = _sOper;
            // ScannerIdentification was copied from the scanner above, so the entry carries the
            // scanner's ScannerId and ScannerRepairSeq.
            hi.ZENDENIXDeviceID = ruPar.ScannerIdentification.ScannerId;
            hi.ZENDENIXSeqNumber = ruPar.ScannerIdentification.ScannerRepairSeq;
            hi.OperationParameters = _sComment;
            ruPar.History = UpdateHistory(ruPar.History, new HistoryItemType[] { hi }, hi.OperatorID, ruPar.ScannerIdentification.ScannerId);

            // ruPar is returned without being written to a file.
            return ruPar;
        }
    }

    internal class MergeArr <T>
    {
        internal static T[] Merge(T[] A, T[] B)
        {
            // A null side returns the other array itself, not a copy.
            if (A == null) return B;
            if (B == null) return A;

            T[] C = new T[A.Length + B.Length];
            for (int i = 0; i < A.Length; i++)
            {
                C[i] = A[i];
            }
            for (int i = 0; i < B.Length; i++)
            {
                C[i + A.Length] = B[i];
            }
            return C;
        }
        internal static T[] Add(T[] A, T B)
        {
            // A must not be null; each Add allocates a new array, so CorrectMarkersData copies the
            // array once per mode.
            T[] C = new T[A.Length + 1];
            for (int i = 0; i < A.Length; i++)
            {
                C[i] = A[i];
            }
            C[A.Length] = B;
            return C;
        }
        internal static T[] Remove(T[] A, int j)
        {
            // j must be a valid index of a non-empty A; the result keeps the other items in their
            // order.
            T[] C = new T[A.Length - 1];
            int t = 0; 
            for (int i = 0; i < A.Length; i++)
            {
                if (i != j) C[t++] = A[i];
            }
            return C;
        }
    }
}
