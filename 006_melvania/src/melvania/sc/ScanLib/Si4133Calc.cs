using System.Linq;

/**
* Harware low-level interfaces for S3D CBUS stations
*
* @version     %I%, %G%
* @since 1.0
*/

namespace melvania.sc.ScanLib
{
    /// <summary>
    /// Расчёт установок синтезатора Si4133
    /// </summary>
    public class Si4133Calc
    {
        const int SiReg0 = 0;
        const int SiKp = 1;
        const int SiPD = 2;
        const int SiRF1N = 3;
        const int SiRF2N = 4;
        const int SiIFN = 5;
        const int SiRF1R = 6;
        const int SiRF2R = 7;
        const int SiIFR = 8;
        const int SiReg0_AUX = 12;
        const int SiReg0_IFDIV = 10;
        const int SiReg0_AUTOKP = 4;
        const int SiReg0_AUTOPDB = 8;
        const int SiAUX_LOW = 1;
        const int SiAUX_FREF = 2;
        const int SiAUX_LDETB = 3;
        const int SiAUX_FRRF = 4;
        const int SiAUX_FRIF = 5;
        const int SiAUX_FNRF = 6;
        const int SiAUX_FNIF = 7;
        const int SiPD_PDRB = 1;
        const int SiPD_PDIB = 2;
        const int SiPD_PDAB = 4;
        const int Si4133_C_cnt = 7;
        const int Si4133_C_bits = 22;
        public const int SiRead_RF = 0xde;
        public const int SiRead_IF = 0x1de;


        public int[] m_C;      // output register settings array
        public int m_R0;       // RF synthesizer target divider
        public int m_N0;       // RF synthesizer target multipluer
        public int m_D0;       // RF synthesizer output divider
        public int m_R1;       // IF synthesizer target divider
        public int m_N1;       // IF synthesizer target multipluer

        public Si4133Calc()
        {
            m_C = new int[Si4133_C_cnt];
        }

		/// <summary>
		/// Builds the seven Si4133 register words from m_N0/m_R0/m_D0 (RF) and m_N1/m_R1 (IF). A
		/// zero N disables that synthesizer and skips its range checks. Out-of-range inputs only
		/// make the result false; m_C is still filled from the masked values.
		/// </summary>
		public bool Compute()
		/* calculates the settings for both synthesizers of a Si4133 based on the parameteres
			given in the structure: frequency (N & R) and divider (D) for the RF synthesizer 
			and frequency (N1 & R1) for the IF synthesizer
		*/
		{
			bool retval=true;

			int c1=0x0000;
			int reg0 = 0x0004;
			
			int reg0sel;
			int rfr, rfn;
			int ifr, ifn, rfd;		// processed contents of the Si4133 settings byte

			int kpp=0,kp2=0,aux=0;

			// test the settings

			if (m_N0 != 0) 
			{
				// R must lie in 7..8189 (4093 * 2 + 3), and it is then masked to 13 bits.
				if (m_R0 < 7 || m_R0 > 4093 * 2 + 3) retval = false;
				if (m_N0 > 0xffff || m_N0 < 1) retval = false;
				if (m_D0 < 0 || m_D0 > 3) retval = false;
			}			

			// compose the fields from from the parameters preserving the length
			// equiv code as in S3DLIB
			rfr = m_R0 & 0x1fff;
			// Masking keeps each value within its field width, so an oversized N or R can never
			// spill into the address nibble.
			rfn = m_N0 & 0xffff;
			rfd = m_D0 & 0x0003;

			// estimate a value for KPRF
			if (m_N0 != 0) 
				kpp = Estimate_KPi(rfn);

			// The IF N allows 17 bits (up to 0x1ffff), while the RF N allows only 16.
			if (m_N1 != 0) 
			{
				if (m_R1 < 7 || m_R1 > 4093 * 2 + 3) retval = false;
				if (m_N1 > 0x1ffff || m_N1 < 1) retval = false;
			}

			// compose the fields from from the parameters preserving the length
			ifn = m_N1 & 0x1ffff;
			ifr = m_R1 & 0x1fff;

			// estimate a value for KPIF
			if (m_N1 != 0) 
				kp2 = Estimate_KP2(ifn);

			// Register 0 always carries 0x3000; the RF output divider is then ORed in at bit 10.
			reg0sel = 0x3000;


			// IF div
			reg0sel |= rfd << SiReg0_IFDIV;

			// aux stays 0, so this word holds only the KPIF estimate at bits 2..3 and the KPRF
			// estimate at bits 4..5.
			c1 = aux | kp2 << 2 | kpp << 4;

			// reg0 starts at 0x0004, which is then ORed with the enable bits and written through
			// the SiPD address.
			if (m_N0 != 0) reg0 |= 2;  		// Enable RF synthesizer
			if (m_N1 != 0) reg0 |= 1;  		// Enable IF synthesizer

			// build the settings array
			m_C[SiReg0] = Wsi4133(reg0sel, SiReg0);
			m_C[SiKp] = Wsi4133(c1, SiKp);
			m_C[SiPD] = Wsi4133(reg0, SiPD);
			// These four words use the address constants shown rather than the SiRF* constants
			// named for these fields; the addresses are what the device receives.
			m_C[3] = Wsi4133(rfr, SiIFR);
				
			m_C[4] = Wsi4133(rfn, SiIFN);
			m_C[5]  = Wsi4133(ifr, SiRF2R);
			m_C[6]  = Wsi4133(ifn, SiRF2N);
			
			return retval;
		}
		
        /// <summary>
        /// Packs a register word as data above a 4-bit address. Example: d=0x3000, a=0 gives
        /// 0x30000.
        /// </summary>
        private int Wsi4133(int d, int a)
        {
            return (d << 4) | (a & 0x0f);
        }

        /// <summary>
        /// Estimate_KPRF
        /// </summary>
        private int Estimate_KPi(int N)
        {
            int retval;

            if (N < 2048)
                retval = 0;
            else if (N < 4096)
                retval = 1;
            else if (N < 8192)
                retval = 2;
            else 
                retval = 3;

            return retval;
        }

        /// <summary>
        /// Estimate_KPIF
        /// </summary>
        private int Estimate_KP2(int N)
        {
            int retval;

            if (N < 4096)
                retval = 0;
            else if (N < 8192)
                retval = 1;
            else if (N < 16384)
                retval = 2;
            else
                retval = 3;

            return retval;
        }

    }
}
