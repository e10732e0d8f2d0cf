/*
 * Downloads ADC microcode to a BA87 LVDS module and retries the whole transfer up to eight times.
 * On boards other than BY74_B the image goes out through the ADCDAT register packet path with a
 * clock divider of 4. On BY74_B it is streamed in chunks over the USB write pipe with a divider of
 * 1, and each chunk's four-byte answer is checked before the next chunk is sent. After a completed
 * transfer LoadEnable is cleared and the module's version fields are read for the log.
 */
using System;
using melvania.lib.HWEnv;

namespace melvania.sc.HWCore
{
    public abstract class BY7YModuleBase : BY7XModuleBase
    {
        public BY7YModuleBase(BY73Version _ver, int _MaintCode) : base(_ver, _MaintCode) { }

        public override bool DownloadADCMicrocode(byte[] XilCode, LVDSModule ba87)
        {
            if (!(ba87 is BA87_CX_Module)) throw new System.ApplicationException(string.Format("Wrong LVDSModuleType in ModuleBY73C.DownloadADCMicrocode {0}", ba87.GetType()));
            bool retVal = false;
            // The loop stops after the first success. A false result, including one produced from
            // a swallowed exception, leads to another attempt.
            for (int i = 0; i < 8 && !retVal; i++)
            {
                retVal = DownloadADCMicrocodeBA87(XilCode, ba87);
                if (retVal) break;
                HWEnv.WriteErrorLine("DownloadADCMicrocode1 failed attempt{0}", i);
            }
            return retVal;
        }

        private bool DownloadADCMicrocodeBA87(byte[] XilCode, LVDSModule ba87)
        {
            // A null image counts as a failed attempt, so the caller still loops up to eight
            // times.
            if (XilCode == null) return false;

            LVDSModule ba87Mod = ba87;
            if (!(ba87Mod is BA87_CX_Module)) throw new System.ApplicationException(string.Format("Bad LVDS Module in BY73C. Expected BA87_C5/C7_Module, received {0}", ba87Mod.GetType()));

            bool retVal = true;

            try
            {
                if (m_BoardVer != BY73Version.BY74_B)
                {
                    uint CN = 4;
                    Registers.ADCCMD.CCLK_Divider.SValue = CN;
                    Registers.ADCCMD.LoadEnable.ForcedValue = 1;
                    // The last two bytes of the image carry the version shown here, last byte
                    // first, and they are left out of the packet length below.
                    HWEnv.WriteLine(string.Format(" ADC BA87 XILINX microcode {0:D3}.{1:D3} download begins\r", XilCode[XilCode.Length - 1], XilCode[XilCode.Length - 2]));
                    retVal = retVal && Registers.ADCDAT.SendPacketSwap(XilCode, (uint)(XilCode.Length - 2)); // last two bytes are not for microcode
                }
                else
                {
                    byte[] ansbuf = new byte[2000];

                    uint CN = 1;
                    Registers.ADCCMD.CCLK_Divider.SValue = CN;
                    Registers.ADCCMD.LoadEnable.ForcedValue = 1;

                    HWEnv.WriteLine(string.Format(" ADC BA87 XILINX microcode {0:D3}.{1:D3} download begins via ep6\r", XilCode[XilCode.Length - 1], XilCode[XilCode.Length - 2]));

                    const int max_usblen = 2000;
                    int USBLEN = max_usblen; //2000;
                    int i = 0, j = 0;


                    // Holds one chunk plus six extra bytes that PrepareEP6Buffer fills around the
                    // payload; the answer check below compares bytes 2 and 3 of this buffer.
                    byte[] ConBuf = new byte[USBLEN + 6];

                    while (i < XilCode.Length)
                    {
                        // Returns the payload length placed in ConBuf, and that length also
                        // advances i; j counts the chunks sent.
                        USBLEN = UsbCom.PrepareEP6Buffer(XilCode, USBLEN, i, ConBuf, j);
                        const int pipe = (int)PIPE.WR;

                        uint WriteCount = 0;
                        USBDevice.Instance.USB.WritePipe(pipe, ConBuf, (uint)(USBLEN + 6), out WriteCount);

                        uint iTransferred = 0;

                        // check the legacy response
                        USBDevice.Instance.USB.ReadPipe((int)PIPE.RD, ansbuf, out iTransferred);
                        // A chunk is accepted only if the whole buffer was written and exactly
                        // four bytes came back. Byte 3 must be zero, bytes 0 and 1 must echo
                        // ConBuf[2] and ConBuf[3], and the low six bits of byte 2 must equal the
                        // chunk counter. The counter therefore wraps at 64, so chunk 65 is
                        // expected as 1.
                        if (iTransferred != 4 ||
                           (ulong)WriteCount != (ulong)(USBLEN + 6) ||
                               ansbuf[3] != 0 ||
                           ansbuf[0] != ConBuf[2] ||
                           ansbuf[1] != ConBuf[3] ||
                           (ansbuf[2] & 0x3f) != (j & 0x3f))
                        {
                            HWEnv.WriteLine("BA87 stream error at {0:X} written {1} of {2} resplen = {3}", i, WriteCount, USBLEN + 6, iTransferred);
                            if (iTransferred == 4)
                            {
                                HWEnv.WriteLine(": {0:X} {1:X} {2:X} {3:X}", ansbuf[0], ansbuf[1], ansbuf[2], ansbuf[3]);
                            }

                            return false;
                        }


                        i += USBLEN; j++;
                    }

                }
                //
                // done with download
                //
                Registers.ADCCMD.LoadEnable.ForcedValue = 0;
                BA87_CX_Module mod = (BA87_CX_Module)ba87;
                uint VERh = mod._RegistersCommon.VERnum.VERh.HValue;
                uint VERl = mod._RegistersCommon.VERnum.VERl.HValue;
                if (retVal)
                    HWEnv.WriteLine(" ADC BA87 XILINX microcode downloaded successfully, VERh:{0} VERl:{1}", VERh, VERl);
                else
                    HWEnv.WriteLine(" ADC XILINX microcode download FAILED");
            }
            catch (Exception ex)
            {
                // McBspException is rethrown, so it ends the retry loop in DownloadADCMicrocode;
                // any other exception is logged and becomes a failed attempt.
                if (ex is McBspException) throw;
                HWEnv.TraceError(ex);
                retVal = false;
            }

            return retVal;
        }


        // IDS en dur:
        private enum PIPE { DATA = 130, WR = 6, RD = 136 };
    }
}
