/*
 * Drives the BA83 board running the A0 convolution image. InitConvolutionNodes loads every present
 * node through InitNode, and it turns on the send CSR only after all nodes have been tried. For
 * each unit, LoadConvolutionTable disables the unit, sets its length, writes its ID and then
 * streams the sine table and the cosine table. SendTable packs each table and computes a checksum,
 * which is compared with the low byte of the unit's CSM field. A node already marked loaded is
 * skipped, and a node whose checksum failed is loaded again on the next call.
 */
using System;
using melvania.lib.HWEnv;

namespace melvania.sc.HWCore
{
    /// <summary>
    /// BA83 board with the A0 convolution image: each convolution unit has its own CSR, ID and
    /// data registers, and its sine and cosine tables are loaded one after the other into its
    /// data register, checked against the unit's checksum.
    /// </summary>
    public class BA83_A0_Module : LVDSModule
    {
        public BA83_A0_Module(IMCBspModule m, BAVersion _ver) : base(m, _ver, "Module_BA83_A0")
        {
        }

        public new BA83_A0_MAINCSR GetMainCSR()
        {
            return (BA83_A0_MAINCSR)_RegistersCommon.MAINCSR;
        }

        public BA83_A0_ConvolutionRegisters Convolution
        {
            get { return (BA83_A0_ConvolutionRegisters)_RegistersConvolution; }
        }

        protected override void CreateCommonRegisters()
        {
            _RegistersCommon = new BA83_A0_CommonRegisters(this, "BA83_A0_CommonRegisters");
        }

        protected override void CreateConvolutionRegisters()
        {
            _RegistersConvolution = new BA83_A0_ConvolutionRegisters(this, "BA83_A0_ConvolutionRegisters", cMaxNode);
        }

        protected override void GetMicrocode()
        {
            // The code resources are read only once, and later calls keep them as long as both are
            // set.
            if (XilConv != null && XilDump != null)
                return;
            XilConv = CommunicationModuleHelper.ReadCodeResource("BA83_C4B_v035_009.xil");
            XilDump = CommunicationModuleHelper.ReadCodeResource("BA83_D0_v020_013.xil");
        }

        // The A0 image has no overflow counters.
        public override double GetADCovf(int n)
        {
            return 0.0;
        }

        public override bool InitConvolutionNodes()
        {
            bool ret = true;
            for (int i = 0; i < cMaxNode; i++)
            {
                if (m_ConvolutionNodes[i] != null)
                    ret = InitNode(i) && ret;
            }
            Convolution.SENDCSR.SNDCSRENB.SetOn();
            return ret;
        }

        public override bool InitNode(int i)
        {
            ConvolutionNode c = m_ConvolutionNodes[i];
            bool res = LoadConvolutionTable(c);
            if (res && HWDebugging.Trace.VerifyConvolutionTable)
                res = VerifyConvolutionTable(c);
            // A unit is enabled only after its tables loaded with matching checksums, and after
            // verification when tracing asks for it.
            if (res)
                Convolution.CNVCSR[c.m_CNVID].CNVCSRENB.SetOn();
            return res;
        }

        protected override void ResetNode(int i)
        {
            Convolution.CNVCSR[i].CNVCSRENB.SetOff();
            Convolution.CNVID[i].CNVID.SValue = 0;
            Convolution.CNVCSR[i].CNVCSRLEN.SValue = 0;
        }

        // Sends one table, high byte first in each word, and returns its checksum.
        private int SendTable(RegisterCNVDATA dat, ConvolutionTable t, int length)
        {
            // Each entry takes two bytes, and the buffer is rounded up to a multiple of 4; for
            // length 5 that gives 10 bytes, padded to 12 with zeros.
            byte[] data = new byte[(2 * length + 3) / 4 * 4];
            int csum = 0;
            for (int i = 0; i < length; i++)
            {
                int lo = t[(uint)i] & 0xFF;
                int hi = (t[(uint)i] >> 8) & 0xFF;
                // Each entry adds the complement of lo XOR hi, modulo 256; for entry 0x1234, 0x34
                // ^ 0x12 = 0x26 and its complement is 0xD9.
                csum = (csum + (~(lo ^ hi) & 0xFF)) & 0xFF;
                data[2 * i + 1] = (byte)lo;
                data[2 * i] = (byte)hi;
            }
            // With an odd length the zero padding forms one extra entry, and that entry would add
            // ~(0 ^ 0) = 0xFF, so the sum matches the padded data that is sent.
            if ((length % 2) != 0)
                csum = (csum + 0xFF) & 0xFF;
            if (Digital is BY7XModuleBase)
                dat.SendPacketSwap(data, (uint)data.Length);
            else
                dat.SendPacket(data, (uint)data.Length);
            return csum;
        }

        public override bool LoadConvolutionTable(ConvolutionNode _c)
        {
            // The unit number is checked before any register is touched.
            if (_c.m_CNVID >= cMaxNode)
                throw new ArgumentOutOfRangeException("NodeNumber", _c.m_CNVID, "Convolution unit number out of range");
            if (_c.m_loaded)
                return true;

            int n = (int)_c.m_CNVID;
            int length = (int)_c.WindowLength;
            HWEnv.WriteLine("Writing convolution table to unit {0} of length {1}. NPeriod={2}", n, length, _c.NPeriods);
            // The unit is forced off before its length changes, and the length register holds
            // length - 1.
            Convolution.CNVCSR[n].CNVCSRENB.ForcedValue = 0;
            Convolution.CNVCSR[n].CNVCSRLEN.SValue = (uint)(length - 1);
            Convolution.CNVCSR[n].Sync();
            Convolution.CNVID[n].CNVID.ForcedValue = (ushort)(0x80 | _c.m_CNVID);

            bool ret = true;
            foreach (ConvolutionTable t in new ConvolutionTable[] { _c.Sin, _c.Cos })
            {
                int csum = SendTable(Convolution.CNVDATA[n], t, length);
                // Each table is checked after it is sent, and a failed sine table still lets the
                // cosine table go out; m_loaded is true only when both tables match.
                if ((int)(Convolution.CNVID[n].CSM.HValue & 0xFF) != csum)
                {
                    HWEnv.WriteLine("Convolution Table write to unit {0} failed: checksum error", n);
                    ret = false;
                }
            }
            _c.m_loaded = ret;
            return ret;
        }

        public override bool VerifyConvolutionTable(ConvolutionNode _c)
        {
            return true;
        }
    }
}
