/*
 * Sets up and reads a hardware encoder channel through the communication module's register map.
 * CommonEncoderParameters carries the settings into the XilBYEncoderAxis constructor, which copies
 * them into read-only fields. InitializeHardware then writes counts per turn, index enable,
 * divider and data streaming for the primary readhead. When enabled, it does the same for a
 * secondary readhead at register index channel plus 2. The other members read counters straight
 * from registers and reach the stop-position words through an EmbDeflection wrapper.
 */
using System;
using System.Text;
using melvania.sc.HWCore;
using melvania.lib;
using melvania.lib.HWEnv;

namespace melvania.sc.Deflection
{
    public class CommonEncoderParameters
    {
        public IMCBspModule CommunicationModule;
        public ushort XilDivider;
        public double EncoderDivider;
        public double TmlCircle;
        public bool EnableIndex = true;
        public bool DataPacketsP = true;
        public bool SecondaryEncoderEnabled;
        public double GearBox = 1.0;
        public uint EncCircle;
        public int Channel;
        public string Name;
    }
    public class XilBYEncoderAxis : IEncoder
    {
        protected IMCBspModule m_digital;
        protected readonly uint m_EncoderCount;
        readonly int m_channel;
        protected readonly bool EnableIndex;
        protected readonly bool m_hasSecondEncoderReadhead;
        protected readonly ushort XilDivider;

        private readonly EmbDeflection _emb;

        public int EncCircle { get { return (int)CountsPerRevolution; } }
        public int MChannel { get { return m_channel; } }


        public uint GearBox = 1;

        protected readonly double EncoderDivider = 1.0;
        protected readonly double _tmlCircle;

        protected readonly bool DataPacketsEnable = true;

        private readonly string m_Name = "";

        public XilBYEncoderAxis(CommonEncoderParameters encPar)
        {
            if (encPar.CommunicationModule == null)
            {
                throw new ApplicationException("Unsupported Communication Module For Encoders");
            }

            // Channel 4 cannot be combined with a secondary readhead; both checks throw before any
            // field is set.
            if (encPar.Channel == 4 && encPar.SecondaryEncoderEnabled)
            {
                throw new ApplicationException("Second encoder readhead enabled for Input Axis Encoder");
            }



            _emb = new EmbDeflection(encPar.CommunicationModule);
            m_digital = encPar.CommunicationModule;
            m_channel = encPar.Channel;
            m_EncoderCount = encPar.EncCircle;
            XilDivider = encPar.XilDivider;
            m_Name = encPar.Name;
            EnableIndex = encPar.EnableIndex;
            DataPacketsEnable = encPar.DataPacketsP;
            m_hasSecondEncoderReadhead = encPar.SecondaryEncoderEnabled;
            EncoderDivider = encPar.EncoderDivider;
            // The GearBox field keeps only the whole part (1.5 becomes 1), while TmlCircle uses
            // the full value. GearBox 2, EncCircle 10000 and EncoderDivider 4 give 5000. An
            // EncoderDivider of zero gives infinity rather than an exception.
            GearBox = (uint)encPar.GearBox;
            _tmlCircle = encPar.GearBox * encPar.EncCircle / encPar.EncoderDivider;
        }



        public string Name { get { return m_Name; } }

        public bool HasSecondEncoderReadhead { get { return m_hasSecondEncoderReadhead; } }

        public virtual void InitializeHardware()
        {
            SetEncoderCount(0);
            if (DataPacketsEnable)
            {
                EnableEncoderStreamData(0);
            }
            if (HasSecondEncoderReadhead)
            {
                SetEncoderCount(1);
                if (DataPacketsEnable)
                {
                    EnableEncoderStreamData(1);
                }
            }
        }

        /// <summary>
        /// Writes EncCircle minus 1 as a 24-bit value, with the low 16 bits in AROTL and the next 8
        /// in AROTH: 100000 becomes 99999, split into 0x869F and 0x1. An EncCircle of 0 wraps to
        /// all ones in both fields. CLR is pulsed 1 then 0, and the divider goes to the primary
        /// register and then to this readhead's register.
        /// </summary>
        protected void SetEncoderCount(int chI)
        {
            m_digital.Registers.AROTL[m_channel + chI * 2].ROT.ForcedValue = (ushort)(((m_EncoderCount - 1) & 0xffff));
            m_digital.Registers.AROTH[m_channel + chI * 2].ROT.ForcedValue = (ushort)(((m_EncoderCount - 1) >> 16) & 0xff);
            m_digital.Registers.AROTH[m_channel + chI * 2].IDXH.ForcedValue = (ushort)(EnableIndex ? 1 : 0);
            m_digital.Registers.AROTH[m_channel + chI * 2].CLR.ForcedValue = 1;
            m_digital.Registers.AROTH[m_channel + chI * 2].CLR.ForcedValue = 0;

            SetXilDivider();
            m_digital.Registers.AROTH[m_channel + chI * 2].Coeff.ForcedValue = XilDivider;
        }

        public void EnableEncoderStreamData(int chI)
        {
            // The stream ID is 64 plus the register index, so each readhead streams under its own
            // ID.
            m_digital.Registers.ASTRM[m_channel + chI * 2].ID.ForcedValue = (ushort)(64 + (ushort)(m_channel + chI * 2));
            m_digital.Registers.DATCSR.ANGX_Enable[m_channel + chI * 2].ForcedValue = 1;
        }
        protected void SetXilDivider()
        {
            m_digital.Registers.AROTH[m_channel].Coeff.ForcedValue = XilDivider;
        }

        /// <summary>
        /// Changes only the primary readhead's register.
        /// </summary>
        public void SetIDXH(bool x)
        {
            m_digital.Registers.AROTH[m_channel].IDXH.ForcedValue = (ushort)(x ? 1 : 0);
        }

        /// <summary>
        /// Returns the TRN field of the primary channel's ACNTH register.
        /// </summary>
        public int NRevol()
        {
            uint low16 = m_digital.Registers.ACNTL[m_channel].CNT.HValue;
            uint va = m_digital.Registers.ACNTH[m_channel].TRN.HValue;
            return (int)va;
        }

        /// <summary>
        /// Returns the ECNT field, which CheckIndexError treats as the index error count.
        /// </summary>
        public int Ecnt()
        {
            uint low16 = m_digital.Registers.ACNTL[m_channel].CNT.HValue;
            uint va = m_digital.Registers.ACNTH[m_channel].ECNT.HValue;
            return (int)va;
        }

        /// <summary>
        /// Used for checking cpr circle
        /// </summary>
        public uint MROT()
        {
            uint h16 = m_digital.Registers.AROTL[m_channel].MROT.HValue;
            uint l16 = m_digital.Registers.AROTH[m_channel].MROT.HValue;
            ushort hlow16 = (ushort)(h16);
            ushort l8 = (ushort)(l16);

            // Joins the AROTL word with the AROTH word shifted by 16.
            return hlow16 | ((uint)l8 << 16);
        }

        public uint ZeroCnt()
        {
            return m_digital.Registers.AROT[m_channel].HValue24;
        }

        public ushort ACNTL()
        {
            return m_digital.Registers.ACNTL[m_channel]._Low16;
        }
        public uint ACNT24()
        {
            return m_digital.Registers.ACNT[m_channel].HValue24;
        }

        /// <summary>
        /// Pulses CLR 1 then 0 on the primary readhead only; Reset and ZeroCounter2 both use it.
        /// </summary>
        public void ZeroCounter()
        {
            m_digital.Registers.AROTH[m_channel].CLR.ForcedValue = 1;
            m_digital.Registers.AROTH[m_channel].CLR.ForcedValue = 0;
        }

        public void ZeroCounter2()
        {
            ZeroCounter();

            ZeroCounter();
        }


        public uint CurrentPosition
        {
            get
            {
                return m_digital.Registers.ACNT[m_channel].HValue24;
            }
        }

        public void Reset()
        {
            ZeroCounter();
        }

        public uint CountsPerRevolution
        {
            get { return m_EncoderCount; }
        }


        /// <summary>
        /// Reads the counter at register index channel plus 2, where InitializeHardware sets up the
        /// secondary readhead.
        /// </summary>
        public uint CurrentPosition2
        {
            get
            {
                return m_digital.Registers.ACNT[m_channel + 2].HValue24;
            }
        }

        // programmable stop position word
        public uint StopPosition0
        {
            get { return _emb[EMBDeflection.FS0W0]; }
            set { _emb[EMBDeflection.FS0W0] = value; }
        }

        /// <summary>
        /// Second stop-position word, stored in FS0W1 through the same wrapper.
        /// </summary>
        public uint StopPosition1
        {
            get { return _emb[EMBDeflection.FS0W1]; }
            set { _emb[EMBDeflection.FS0W1] = value; }
        }

        public double TmlCircle
        {
            get
            {
                return _tmlCircle;
            }
        }
        /// <summary>
        /// Logs the ECNT count and warns only above 1, so a count of 1 is logged without a warning.
        /// </summary>
        public void CheckIndexError(string _ax)
        {
            int ecnterr = Ecnt();
            HWEnv.WriteLine(_ax + ":Index errors count ECNT ={0}", ecnterr);
            if (ecnterr > 1)
            {
                HWEnv.WriteErrorLine("Warning. " + _ax + " Index errors detected");
            }
        }
    }
}
