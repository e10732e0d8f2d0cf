/*
 * Reads a 64-bit serial number as four 16-bit pieces from one register. The read is triggered by
 * the write-only GO bit, which shares bit 0 with the read-only SER field.
 */
using System;
using melvania.lib.HWEnv;
using System.Threading;

namespace melvania.sc.HWCore
{
    public class DNAREG : ADCRegister
    {
        public CSRFieldRO SER;
        public CSRBitWO GO;

        public DNAREG(ADCRegisters mm, string _name, int _offset) : base(mm, _name, (uint)_offset)
        {
            SER = new CSRFieldRO(this, "SER", 0, 16);
            GO = new CSRBitWO(this, "GO", 0);
            GO.SValue = 0;
        }

        public UInt64 ReadSN()
        {
            UInt64 result = 0;
            GO.ForcedValue = 1;
            Thread.Sleep(2);
            UInt64 v1 = SER.HValue;
            UInt64 v2 = SER.HValue;
            UInt64 v3 = SER.HValue;
            UInt64 v4 = SER.HValue;
            // The first read is lowest: 0x1111, 0x2222, 0x3333 and 0x4444 give 0x4444333322221111.
            result = v1 | (v2 << 16) | (v3 << 32) | (v4 << 48);
            return result;
        }
    }
}
