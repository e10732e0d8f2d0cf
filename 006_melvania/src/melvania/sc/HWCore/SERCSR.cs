/*
 * Serial control register: XMT and RCV share bits 0 to 7, REGADR uses 7 bits starting at bit 8,
 * and RST and BSY share bit 15.
 */
namespace melvania.sc.HWCore {
	public class SERCSR: ADCRegister {
		public CSRFieldWO XMT;
		public CSRFieldRO RCV;
		public CSRField REGADR;
		public CSRBitWO RST;
		public CSRBitRO BSY;
		public SERCSR(ADCRegisters mm, string _name, int _offset)
			: base(mm, _name, (uint)_offset) {
			XMT = new CSRFieldWO(this, "XMT", 0, 8);
			XMT.SValue = 0;
			RCV = new CSRFieldRO(this, "RCV", 0, 8);
			REGADR = new CSRField(this, "REGADR", 8, 7);
			REGADR.SValue = 0;
			RST = new CSRBitWO(this, "RST", 15);
			RST.SValue = 0;
			BSY = new CSRBitRO(this, "BSY", 15);
		}
	}
}
