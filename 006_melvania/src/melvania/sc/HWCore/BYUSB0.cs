/*
 * Static helpers that reach the scanner through the USB device singleton. ReloadMicrocode returns
 * false at once if the device is not ready. Otherwise it retries a reset until the device reports
 * ready, and sets MicrocodeLoaded on success. ScannerIdN and ScannerRepairNum each build a new
 * EmbUSB on every access and read one value from it.
 */
using System.Threading;
using melvania.lib.HWEnv;

namespace melvania.sc.HWCore
{
	/// <summary>
	/// this is a submodule of BY7x. 
	/// Provides code for microcode reload and operating
	/// It's emulation-specific routines
    /// </summary>
    public class BYUSB0
    {
        public static bool ReloadMicrocode()
        {
            if (!USBDevice.Instance.Ready)
                return false;

            bool imcloadok = true;

            // Each round sleeps first and then resets, so the first reset comes after one second
            // and the worst case is about 20 seconds before giving up.
            for (int tt = 0; tt < 20; tt++)
            {
                Thread.Sleep(1000);
                USBDevice.Instance.Reset();
                if (USBDevice.Instance.Ready)
                {
                    HWEnv.WriteLine(" BY73 is accessible via USB");
                    break;
                }
            }

            if(!USBDevice.Instance.Ready)
            {
                HWEnv.WriteLine(" BY73 is not accessible via USB");
                imcloadok = false;
                return imcloadok;
            }

            // MicrocodeLoaded is set to true only here.
            MicrocodeLoaded = true;
            return true;
        }

        public static bool MicrocodeLoaded = false;

        //scanner serial number
        public static int ScannerIdN 
        {
            get 
            {
                EmbUSB emb = new EmbUSB(USBDevice.Instance);
                uint serialN = emb[EMB.SSERNUM];
                return (int)serialN;
            }
        }

        public static int ScannerRepairNum
        {
            get
            {
                try
                {
                    EmbUSB emb = new EmbUSB(USBDevice.Instance);
                    // SkipLog is switched on for the read and set back to false in the finally
                    // block, whatever its earlier value was. Any exception makes the property
                    // return 0, so 0 also means the value could not be read.
                    HWEnv.SkipLog = true;
                    uint repairN = emb[EMB.RSEQ];
                    return ((int)repairN);
                }
                catch
                {
                    return 0;
                }
                finally
                {
                    HWEnv.SkipLog = false;
                }
            }
        }
    }
}//namespace
