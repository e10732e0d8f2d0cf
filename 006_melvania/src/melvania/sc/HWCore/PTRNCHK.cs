/*
 * Pattern-check register: a 15-bit count starting at bit 0, with read-only BSY and write-only CLR
 * both at bit 15.
 */
namespace melvania.sc.HWCore {
	public class PTRNCHK: ADCRegister {
		public CSRFieldRO CNT;
		public CSRBitRO BSY;
		public CSRBitWO CLR;
		public PTRNCHK(ADCRegisters mm, string _name, int _offset)
			: base(mm, _name, (uint)_offset) {
			CNT = new CSRFieldRO(this, "CNT", 0, 15);
			BSY = new CSRBitRO(this, "BSY", 15);
			CLR = new CSRBitWO(this, "CLR", 15);
			CLR.SValue = 0;
		}
	}
}
