/*
 * Bit layout of a DCM control register, where write-only and read-only bits share positions: PULSE
 * and DONE use bit 0, RST and LOCK use bit 6.
 */
namespace melvania.sc.HWCore {
	public class DCMCSR:ADCRegister {
		public CSRBitWO PULSE;
		public CSRBitRO DONE;
		public CSRBit DIR, INV;
		public CSRBitWO RST;
		public CSRBitRO LOCK;
		public CSRBitRO OVF;
		public CSRFieldRO PHCNT;
		public DCMCSR(ADCRegisters mm, string _name, int _offset)
			: base(mm, _name, (uint)_offset) {
			// Write-only bits start with a software value of 0.
			PULSE = new CSRBitWO(this, "PULSE", 0);
			PULSE.SValue = 0;

			DONE = new CSRBitRO(this, "DONE", 0);

			DIR = new CSRBit(this, "DIR", 1);
			DIR.SValue = 0;

			INV = new CSRBit(this, "INV", 2);
			INV.SValue = 0;

			OVF = new CSRBitRO(this, "OVF", 5);

			RST = new CSRBitWO(this, "RST", 6);
			RST.SValue = 0;
			LOCK = new CSRBitRO(this, "LOCK", 6);

			PHCNT = new CSRFieldRO(this, "PHCNT", 7, 9);
		}
	}
}
