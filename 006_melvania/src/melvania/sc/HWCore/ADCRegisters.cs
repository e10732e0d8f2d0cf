/*
 * Builds the ADC-side register sets of an LVDS module. ADCRegisters links a set to its parent
 * module, takes the module's register transport, and exposes an Active flag that the registers
 * check when they sync. ADCCommon adds a main CSR, a reference divider and a version register.
 * BA_CX_CommonRegisters adds bit-sequence registers and four overflow counters. The convolution
 * classes lay out data, control and ID registers for each channel, and the BA_CX variant always
 * builds a single channel with its own control-register type. Subclasses change which registers
 * are created by overriding virtual factory methods that the base constructors call.
 */
using melvania.lib.HWEnv;
using System;

namespace melvania.sc.HWCore
{
    /// <summary>
    /// Summary description for ADCRegisters.
    /// </summary>
    public class ADCRegisters : MCBspRegisterSet
    {
        #region public
        /// <summary>
        /// The underlying register set is built on the module's Digital member, while the module
        /// itself is kept in ParentADC for main-CSR access.
        /// </summary>
        public ADCRegisters(LVDSModule _parent, string _name)
            :
            base(_parent.Digital, _name)
        {
            ParentADC = _parent;
            // m_RegistersTransport is inherited from the base set and is filled here from the
            // parent module.
            m_RegistersTransport = ParentADC.InitRegistersTransport();
        }
        /// <summary>
        /// Syncs the main CSR that the module returns from GetMainCSR, not this set's MAINCSR
        /// field. ADCRegister._Sync calls this before every register write.
        /// </summary>
        public void SyncMAINCSR()
        {
            ParentADC.GetMainCSR().Sync();
        }
        #endregion

        #region implementation
        internal LVDSModule ParentADC;
        /// <summary>
        /// Defaults to false. ADCRegister only logs when it syncs while this is false, but
        /// convolution registers throw.
        /// </summary>
        public bool Active;
        #endregion
    }
    public abstract class ADCCommon : ADCRegisters
    {
        public ADCCommon(LVDSModule _parent, string _name)
            :
            base(_parent, _name)
        {
            // CreateMainCSR is virtual and runs inside this constructor, so an override runs
            // before the derived class's constructor body. An override must not depend on state
            // that the derived constructor sets.
            CreateMainCSR();
            RefDividerA = new RefDivider(this, "RefDividerA", 4);
            VERnum = new RegisterVERnumADC(this, "VERnum", 31);
        }
        public RefDivider RefDividerA;
        public MAINCSRBase MAINCSR;
        public RegisterVERnumADC VERnum;

        protected virtual void CreateMainCSR()
        {
            // The default main CSR is created at offset 0, and ADCRegister raises that to 32.
            MAINCSR = new MAINCSRBase(this, 0);
        }
    }
    public class BA_CX_CommonRegisters : ADCCommon
    {
        public BitSeqCSR BitCSR;
        public BitSeqData BitDAT;
        public BitSeqCSM BitCSM;
        public ADCOVF[] ADCovf;

        public BA_CX_CommonRegisters(LVDSModule _parent, string _name)
            :
            base(_parent, _name)
        {

            // The bit-sequence control, data and command registers use offsets 8, 9 and 11. After
            // the +32 in ADCRegister they sit at 40, 41 and 43.
            BitCSR = new BitSeqCSR(this, "BitCSR", 8);
            BitDAT = new BitSeqData(this, "BitDAT", 9);
            BitCSM = new BitSeqCSM(this, "BitCSM", 11);

            // Four overflow counters use consecutive offsets 20 to 23, which become 52 to 55. The
            // index n matches the name suffix.
            ADCovf = new ADCOVF[4];
            ADCovf[0] = new ADCOVF(this, "ADCovf0", 20);
            ADCovf[1] = new ADCOVF(this, "ADCovf1", 21);
            ADCovf[2] = new ADCOVF(this, "ADCovf2", 22);
            ADCovf[3] = new ADCOVF(this, "ADCovf3", 23);

        }
        protected override void CreateMainCSR()
        {
            // Replaces the default main CSR with the BA83_CX variant, whose _Sync writes over SPI
            // directly.
            MAINCSR = new BA83_CX_MAINCSR(this, 0);
        }
    }
    /// <summary>
    /// Child register for convolution profile loading
    /// </summary>
    public class ADCConvolutionRegister : ADCRegister
    {
        public ADCConvolutionRegister(ADCRegisters mm, string _id, int _offset)
            :
            base(mm, _id, (uint)_offset)
        {
        }
        /// <summary>
        /// Unlike ADCRegister, syncing while the set is inactive throws instead of logging. The
        /// check comes before base._Sync, so the main CSR is not touched either.
        /// </summary>
        public override void _Sync()
        {
            if (!ParentSet.Active)
            {
                throw new System.ApplicationException(
                    "Attempt to synchronize Convolution register while in dump mode");
            }
            base._Sync();
        }
    }
    public class RegisterCNVCSR_BA_CX : ADCConvolutionRegister
    {
        public CSRField CNVCSRLEN;
        public CSRField CNVCSRTABLE;
        public CSRBit CNVCSRENB;

        public RegisterCNVCSR_BA_CX(ADCRegisters mm, string _name, int _offset)
            :
            base(mm, _name, _offset)
        {
            // CNVCSRLEN starts at bit 0 and is 11 bits wide, CNVCSRTABLE starts at bit 12 and is 3
            // bits wide, and CNVCSRENB is bit 15. All three start cleared, and bit 11 has no
            // field.
            CNVCSRLEN = new CSRField(this, "CNVCSRLEN", 0, 11);
            CNVCSRLEN.SValue = 0;

            CNVCSRTABLE = new CSRField(this, "CNVCSRTABLE", 12, 3);
            CNVCSRTABLE.SValue = 0;

            CNVCSRENB = new CSRBit(this, "CNVCSRENB", 15);
            CNVCSRENB.SetOff();

        }
        public override void _Sync()
        {
            if (!ParentSet.Active)
            {
                throw new System.ApplicationException(
                    "Attempt to synchronize Convolution register while in dump mode");
            }
            base._Sync();
        }
    }
    /// <summary>
    /// Summary description for ADCConvolutionRegisters.
    /// </summary>
    public class ADCConvolutionRegisters : ADCRegisters
    {
        /// <summary>
        /// The channel registers are created by InitRegisters, a virtual method called from this
        /// constructor.
        /// </summary>
        public ADCConvolutionRegisters(LVDSModule _parent, string _name, int _nconv)
                :
            base(_parent, _name)
        {
            InitRegisters(_nconv);
        }
        /// <summary>
        /// Channel i gets its data, control and ID registers at 16+4i, 17+4i and 18+4i, so channel
        /// 2 uses 24, 25 and 26. No register is created at 19+4i. SENDCSR at offset 2 is shared by
        /// all channels, and every channel starts inactive.
        /// </summary>
        protected virtual void InitRegisters(int _nconv)
        {
            // An _nconv of zero gives empty arrays, and a negative value throws when the arrays
            // are allocated.
            IsNodeActive = new bool[_nconv];

            SENDCSR = new RegisterSENDCSR(this, "SENDCSR", 2);

            CNVDATA = new RegisterCNVDATA[_nconv];

            CNVCSR = new RegisterCNVCSR[_nconv];

            CNVID = new RegisterCNVID[_nconv];

            for (int i = 0; i < _nconv; ++i)
            {
                IsNodeActive[i] = false;

                CNVDATA[i] = new RegisterCNVDATA(this,
                    "CNVDATA" + i,
                    16 + i * 4);

                CNVCSR[i] = new RegisterCNVCSR(this,
                    "CNVCSR" + i,
                    17 + i * 4);

                CNVID[i] = new RegisterCNVID(this,
                    "CNVID" + i,
                    18 + i * 4);

            }
        }

        public RegisterSENDCSR SENDCSR;
        public RegisterCNVDATA[] CNVDATA;
        protected RegisterCNVCSR[] gq;
        public RegisterCNVID[] CNVID;
        public bool[] IsNodeActive;

        /// <summary>
        /// A virtual accessor over gq. The base InitRegisters fills the control registers through
        /// this accessor.
        /// </summary>
        public virtual RegisterCNVCSR[] CNVCSR { get { return gq; } set { gq = value; } }
    }

    /// <summary>
    /// Always holds exactly one channel. The constructor passes 1 to the base whatever nconv is,
    /// and the InitRegisters override ignores its argument.
    /// </summary>
    public class BA_CX_ConvolutionRegisters : ADCConvolutionRegisters
    {
        public RegisterCNVCSR_BA_CX[] m_CNVCSR;
        /// <summary>
        /// Hides the base property with a typed array stored in m_CNVCSR. The InitRegisters
        /// override assigns through this property, so m_CNVCSR is filled and gq is not. Code that
        /// holds the object as ADCConvolutionRegisters reaches the base property and reads gq.
        /// </summary>
        public new RegisterCNVCSR_BA_CX[] CNVCSR { get { return m_CNVCSR; } set { m_CNVCSR = value; } }
        public BA_CX_ConvolutionRegisters(LVDSModule _parent, string _name, int nconv)
            :
            base(_parent, _name, 1)
        {
        }
        protected override void InitRegisters(int nconv)
        {
            IsNodeActive = new bool[1];

            SENDCSR = new RegisterSENDCSR(this, "SENDCSR", 2);

            CNVDATA = new RegisterCNVDATA[1];

            CNVCSR = new RegisterCNVCSR_BA_CX[1];

            CNVID = new RegisterCNVID[1];

            IsNodeActive[0] = false;

            // The single channel uses unsuffixed names and the channel-0 offsets 16, 17 and 18.
            CNVDATA[0] = new RegisterCNVDATA(this,
                "CNVDATA",
                16);

            CNVCSR[0] = new RegisterCNVCSR_BA_CX(this,
                "CNVCSR",
                17);

            CNVID[0] = new RegisterCNVID(this,
                "CNVID",
                18);
            CNVID[0].CNVID.SValue = 160;
        }
    }
}
