/*
 * Builds the main register map of a module. The constructor calls a virtual CreateRegisters, which
 * creates every fixed register and the per-encoder arrays; subclasses can override it to change
 * the map. UARTRCV and UARTXMT give byte-level access to the two UART channels through their data
 * and control registers. Encoder registers come in low and high pairs, which Register24 views
 * combine into 24-bit rotation and count values, plus one stream register per encoder.
 * Hall-emulation registers exist only after CreateHallEmulationRegisters is called.
 */
using System;

namespace melvania.sc.HWCore
{
    /// <summary>
    /// Summary description for MCBspRegistersBase.
    /// </summary>
    public abstract class MCBspRegistersBase : MCBspRegisterSet
    {
        public MCBspRegistersBase(
            IMCBspModule _par,
            string _name,
            int _encoders
            )
            :
            base(_par, _name)
        {
            // This virtual call runs an override before the derived constructor body has executed.
            CreateRegisters(_encoders);
        }

        /// <summary>
        /// Refreshes the data register from hardware. If VALID is 1 it returns the low 8 bits of
        /// RCV, otherwise -1; for example, RCV 0x1A41 with VALID set gives 0x41. n must be 0 or 1,
        /// matching the two UART arrays.
        /// </summary>
        public int UARTRCV(int n)
        {
            int ret = -1;
            UARTDAT[n].Refresh();
            if (UARTDAT[n].VALID.PValue == 1)
            {
                ret = (int)UARTDAT[n].RCV.PValue;
                ret &= 0xff;
            }
            return ret;
        }
        /// <summary>
        /// Sends only when the control register's FULL field reads 0 in HValue. The low 8 bits of d
        /// go to XMT through ForcedValue. When the channel is full, the byte is not sent, the
        /// method returns false and nothing is retried.
        /// </summary>
        public bool UARTXMT(int n, int d)
        {

            bool fOk = false;
            if (UARTCSR[n].FULL.HValue == 0)
            {
                UARTDAT[n].XMT.ForcedValue = (ushort)(d & 0xff);
                fOk = true;
            }
            return fOk;
        }
        #region
        protected virtual void CreateRegisters(
            int _encoders
            )
        {
            XTEST = new XTESTRegister(this, "XTEST", 0);

            ISOCSR = new RegisterISOCSR(this, 1);

            DATCSR = new RegisterDATCSR(this, 11);

            FIFOCTR = new RegisterFIFOCTR(this, 171);

            FIFODEPTH = new RegisterFIFODEPTH(this, 2);

            ADCDAT = new MCBspDataRegisterWO(this, "ADCDAT0", 4);
            // The write-only ADC data register's software value starts cleared.
            ADCDAT.Value = 0;

            ADCCMD = new RegisterADCCMD(this, "ADCCMD0", 5);

            BBUSA = new RegisterBBUSA(this, "BBUSA", 30);

            BBUSD = new RegisterBBUSD(this, "BBUSD", 29);

            AMAPdata = new RegisterAMAPdata(this, "AMAPDATA", 186);

            AMAPcsm = new RegisterAMAPcsm(this, "AMAPCSM", 187);

            AMAPinv = new RegisterAMAPinv[2];

            AMAPinv[0] = new RegisterAMAPinv(this, "AMAPINV0", 188);

            AMAPinv[1] = new RegisterAMAPinv(this, "AMAPINV1", 189);

            AFILTMSK = new RegisterAFILTMSK(this, "AFILTMSK", 190);

            // UART channel n uses control offset 13+2n and data offset 14+2n, so channel 0 is at
            // 13 and 14 and channel 1 is at 15 and 16.
            UARTCSR = new RegisterUARTCSR[2];

            UARTDAT = new RegisterUARTDAT[2];

            UARTCSR[0] = new RegisterUARTCSR(this, "UARTCSR0", 13);

            UARTDAT[0] = new RegisterUARTDAT(this, "UARTDAT0", 14);

            UARTCSR[1] = new RegisterUARTCSR(this, "UARTCSR1", 15);

            UARTDAT[1] = new RegisterUARTDAT(this, "UARTDAT1", 16);

            LVDSSTAT = new RegisterLVDSSTAT(this, "LVDSSTAT0", 17);

            CBUSCTR = new RegisterCBUSCTR(this, 6);

            CBUSXDAT1 = new RegisterCBUSXDAT1(this, 8);

            CBUSXDAT2 = new RegisterCBUSXDAT2(this, 9);


            CreateEncoderRegisters(_encoders);
            DBGTOOL = new RegisterDBGTOOL(this, 12);
            VERnum = new RegisterVERnum(this, "VERnum", 31);
        }
        
        /// <summary>
        /// Accepts only 2, 4 or 5 encoders. Any other count, including 3, throws before any array
        /// is allocated.
        /// </summary>
        protected void CreateEncoderRegisters(int _encoders)
        {
            switch (_encoders)
            {
                case 2:
                case 4:
                case 5:
                    break;
                default:
                    throw new System.ApplicationException("Wrong Number of Encoders - should be either 2  or 4 or 5");
            }
            ACNTL = new RegisterACNTL[_encoders];
            ACNTH = new RegisterACNTH[_encoders];
            AROTH = new RegisterAROTH[_encoders];
            AROTL = new RegisterAROTL[_encoders];
            AROT = new Register24[_encoders];
            ACNT = new Register24[_encoders];
            ASTRM = new RegisterASTRM[_encoders];
            // Encoder i's AROTL, AROTH, ACNTL and ACNTH registers take four consecutive offsets
            // starting at encoder_offsets[i]; for example, encoder 2 uses 172 to 175. Only the
            // first _encoders entries are used.
            int[] encoder_offsets = new int[]
                        {
                            19, // h13
                            23, // h17
                            172,// hAC - Xilinx
                            177,// hB1 - Lattice 
                            165 // hA5
                        };
            for (int i = 0; i < _encoders; ++i)
            {
                AROTL[i] = new RegisterAROTL(this,
                    String.Format("AROTL{0}", i),
                    encoder_offsets[i]);
                AROTH[i] = new RegisterAROTH(this,
                    String.Format("AROTH{0}", i),
                    encoder_offsets[i] + 1);
                ACNTL[i] = new RegisterACNTL(this,
                    String.Format("ACNTL{0}", i),
                    encoder_offsets[i] + 2);
                ACNTH[i] = new RegisterACNTH(this,
                    String.Format("ACNTH{0}", i),
                    encoder_offsets[i] + 3);
                // Each Register24 pairs a high register with its low register, so AROT covers
                // rotation and ACNT covers count. The same name is used for every encoder.
                AROT[i] = new Register24("AROT", AROTH[i], AROTL[i]);
                ACNT[i] = new Register24("ACNT", ACNTH[i], ACNTL[i]);
            }
            int[] strmOffsets = new int[]
                        {
                            27, // Encoder 0 == AxisX
                            28, // Encoder 1 == AxisY
                            176, // (hB0) 2 - RZ
                            181, // (hB5) 3 - LSWP
                            169  // (hA9) 4 - LXY
                        };
            // Stream register IDs start at 0x40, and encoder i gets 0x40 + i, so encoder 3 gets
            // 0x43.
            for (int i = 0; i < _encoders; ++i)
            {
                ASTRM[i] = new RegisterASTRM(this,
                    String.Format("ASTRM{0}", i),
                    strmOffsets[i],
                    (uint)0x40 + (uint)i);
            }
        } 
        /// <summary>
        /// Creates two channels, with shift at 182+2i and step at 183+2i; channel 0 uses 182 and
        /// 183, and channel 1 uses 184 and 185. A second call replaces both arrays with new
        /// register objects.
        /// </summary>
        public void CreateHallEmulationRegisters()
        {
            HESHIFT = new RegisterHESHIFT[2];
            HESTEP = new RegisterHESTEP[2];
            for (int i = 0; i < 2; ++i)
            {
                HESHIFT[i] = new RegisterHESHIFT(this,
                    String.Format("HESHIFT{0}", i),
                    182 + (i<<1));
                HESTEP[i] = new RegisterHESTEP(this,
                    String.Format("HESTEP{0}", i),
                    183 + (i<<1));
            }
        }
        #endregion
        public XTESTRegister XTEST;
        public RegisterISOCSR ISOCSR;
        public RegisterDATCSR DATCSR;
        public RegisterFIFOCTR FIFOCTR;
        public RegisterFIFODEPTH FIFODEPTH;
        public MCBspDataRegisterWO ADCDAT;
        public RegisterBBUSA BBUSA;
        public RegisterBBUSD BBUSD;

        public RegisterAMAPdata AMAPdata;
        public RegisterAMAPcsm AMAPcsm;
        public RegisterAMAPinv[] AMAPinv;
        public RegisterAFILTMSK AFILTMSK;

        public RegisterDBGTOOL DBGTOOL;

        public RegisterADCCMD ADCCMD;
        public RegisterUARTCSR[] UARTCSR;
        public RegisterUARTDAT[] UARTDAT;
        public RegisterACNTH[] ACNTH;
        public RegisterACNTL[] ACNTL;
        public RegisterAROTH[] AROTH;
        public RegisterAROTL[] AROTL;
        public Register24[] AROT;
        public Register24[] ACNT;
        public RegisterASTRM[] ASTRM;
        public RegisterLVDSSTAT LVDSSTAT;
        public RegisterVERnum VERnum;

        public RegisterCBUSCTR CBUSCTR;
        public RegisterCBUSXDAT1 CBUSXDAT1 ; 
        public RegisterCBUSXDAT2 CBUSXDAT2 ; 

        /// <summary>
        /// These stay null until CreateHallEmulationRegisters runs.
        /// </summary>
        public RegisterHESHIFT[] HESHIFT;
        public RegisterHESTEP[] HESTEP;
    }
}
