/*
 * Models one bit field inside a CSRFieldSet register and keeps a software copy, SValue, of the
 * value last written. Writes store into SValue and notify the owning register through
 * SetFieldSValue. Reads of read-only fields extract the bits from the register's hardware value,
 * while read-write fields return the stored copy and, in ForcedReadMode, compare it with hardware.
 * ForcedValue combines a write or a read with a register sync. Access-mode violations mostly
 * produce diagnostic messages, but HValue and ForcedValue throw. Subclasses fix the access mode
 * and width, and add on/off helpers for single bits.
 */
using System;
using System.Linq;

using melvania.lib.HWEnv;

namespace melvania.sc.HWCore
{
    public class CSRField
    {
        internal CSRFieldSet register;
        internal int offset;
        protected int fieldlength;
        protected uint ValueMask;
        protected uint _RegisterMask;
        internal uint _SValue;
        protected bool _HasSValue;
        public string Name;
        protected AccessMode m_access;
        public bool m_TraceSet = false;

        // Bit field length
        public int Length
        {
            get { return fieldlength; }
        }

        public bool HasSValue
        {
            get
            {
                return _HasSValue;
            }
        }

        public string FullName
        {
            get { return register.FullName + "/" + Name; }
        }
        internal AccessMode Access
        {
            get { return m_access; }
        }

        // Mask with 1s in the bits of our field
        internal uint RegisterMask
        {
            get { return _RegisterMask; }
        }

        // Internal constructor with mode set explicitly
        internal CSRField(CSRFieldSet _r, string _name, int _offset, int _len, AccessMode _mode)
        {
            offset = _offset;
            register = _r;
            fieldlength = _len;
            // The value mask has fieldlength ones at the bottom, and the register mask shifts it
            // into place: offset 4 with length 3 gives 0x7 and 0x70.
            ValueMask = (ushort)(0xffffffff >> (32 - fieldlength));
            _RegisterMask = (ushort)(ValueMask << offset);
            Name = _name;
            m_access = _mode;
            // Every field registers itself with its register when it is constructed.
            register.Add(this);
        }


        // Standard constructor - RW access mode
        public CSRField(CSRFieldSet _r, string _name, int _offset, int _len)
            : this(_r, _name, _offset, _len, AccessMode.RW)
        {
        }

        // checks if value does not fit in inside the bit field
        protected virtual void VerifyValue(uint _val)
        {
            // Only reports the out-of-range bits; the SValue setter still stores the value as
            // given.
            if ((_val & ~ValueMask) != 0)
            {
                HWDebugging.DiagnosticMessage(string.Format("CSRField: Value does not match mask {1} - {0:X}\r", _val, FullName));
            }
        }

        private void CheckWriteAccess(string from)
        {
            // IGNORE and NONE fields fail this check, and so do RO fields when SValue is read.
            if (m_access != AccessMode.RW && m_access != AccessMode.WO)
            {
                HWDebugging.DiagnosticMessage(string.Format("Write Access not Allowed in {0} for {1}",
                                            FullName, from));
            }
        }

        private void CheckReadAccess(string from)
        {
            if (m_access != AccessMode.RW && m_access != AccessMode.RO)
            {
                HWDebugging.DiagnosticMessage(string.Format("Read Access not Allowed in {0} for {1}",
                                            FullName, from));
            }
        }

        public string StringValue
        {
            get
            {
                // RO fields show the hardware bits, RW and IGNORE fields show the stored value,
                // and WO and NONE fields show the placeholder.
                switch (m_access)
                {
                    case AccessMode.RO:
                        return _HValue.ToString();
                    case AccessMode.RW:
                    case AccessMode.IGNORE:
                        return _SValue.ToString();
                    default:
                        return "#NONE";
                }
            }
        }

        protected uint _HValue
        {
            // Extracts the field from the register's hardware value: register value 0x5A with
            // offset 4 and length 3 gives (0x5A & 0x70) >> 4 = 5.
            get { CheckReadAccess("HValue.get"); return (register.HValue & _RegisterMask) >> offset; }
        }

        protected uint _PValue
        {
            get { CheckReadAccess("PValue.get"); return (register.PValue & _RegisterMask) >> offset; }
        }

        public ushort HResult
        {
            // Uses the same extraction on the register's HResult, limited to 16 bits.
            get { CheckReadAccess("HResult.get"); return (ushort)(0xffff & ((register.HResult & _RegisterMask) >> offset)); }
        }

        public uint HValue
        {
            get
            {
                // WO and NONE throw, and RO returns the hardware bits. RW and IGNORE return the
                // stored SValue rather than a fresh hardware read, after a warning if the register
                // is not synchronized.
                if (Access == AccessMode.WO || Access == AccessMode.NONE)
                {
                    throw new System.ApplicationException(string.Format("Attempt to read from non Readable Field {0} AccessMode: {1}", FullName, Access));
                }

                if (m_access == AccessMode.RO) return _HValue;

                CheckReadAccess("HValue.get");

                if (!register.IsSynchronized)
                {
                    HWDebugging.DiagnosticMessage(string.Format("HValue not synchronized in RW {0}", FullName));
                }
                else if (HWDebugging.Trace.ForcedReadMode)
                {
                    ForcedCheckSValue();
                }
                return SValue;
            }
        }

        public virtual uint SValue
        {
            get
            {
                CheckWriteAccess("SValue.get");
                // Reading before any write reports a diagnostic but still returns _SValue.
                if (!_HasSValue)
                {
                    HWDebugging.DiagnosticMessage(string.Format("No SValue in {0}", FullName));
                }
                else if (HWDebugging.Trace.ForcedReadMode)
                {
                    ForcedCheckSValue();
                }
                return _SValue;
            }

            set
            {
                if (m_TraceSet)
                {
                    HWEnv.WriteLine("TraceSet {0} in {1} Old {2} New {3}", Name, FullName, _SValue, value);
                }
                CheckWriteAccess("SValue.set");
                VerifyValue((uint)value);
                _SValue = (uint)value;
                register.SetFieldSValue(this);
                _HasSValue = true;
            }
        }
        // Physical value - read directly from hardware
        public uint PValue
        {
            get
            {
                // Unlike HValue, this never throws: WO and NONE fields get an access diagnostic
                // and then return SValue. RO fields read register.PValue rather than HValue.
                if (m_access == AccessMode.RO) return _PValue; //Read only register, no extra checks

                CheckReadAccess("HValue.get");

                if (m_access == AccessMode.RW)
                {
                    if (!register.IsSynchronized)
                    {
                        HWDebugging.DiagnosticMessage(string.Format("HValue not synchronized in RW {0}", FullName));
                    }
                    else if (HWDebugging.Trace.ForcedReadMode)
                    {
                        ForcedCheckSValue();
                    }
                }
                return SValue;
            }
        }
        private void ForcedCheckSValue()
        {
            uint v = _HValue;
            // A mismatch is reported only when the register claims to be synchronized.
            if (v != _SValue && register.IsSynchronized)
            {

                HWDebugging.DiagnosticMessage(string.Format("Synchronized SValue does not match in {0}; SValue = {1}, HValue = {2}", FullName, _SValue, v));
            }
        }

        // forces read of the M_HValue , then writes t both M_Hival etc - the Major access point forcing the register sync
        // dangerous - for the _HasSValue test !!!!
        public ushort ForcedValue
        {
            get
            {
                // Syncs the whole register first and then reads through HValue, so RW fields still
                // return their stored copy and WO fields throw.
                register.Sync();
                return (ushort)HValue;
            }
            set
            {
                // RO and NONE throw. WO, RW and IGNORE go through the SValue setter and its checks
                // before the register is reset and synced.
                if (Access == AccessMode.RO || Access == AccessMode.NONE)
                {
                    throw new System.ApplicationException(string.Format("Attempt to write to non Writable Field {0} AccessMode: {1}", FullName, Access));
                }

                uint oldSValue = _SValue;
                if (HWDebugging.Trace.trace) HWEnv.WriteLine(string.Format(" ForcedValue in {0}, old value {1} set={3}, new value {2}", FullName, oldSValue, value, _HasSValue));
                SValue = (uint)value;
                register.Reset(); // canot remember why that was here...
                register.Sync();
            }
        }
    }//class CSRField

    public class CSRFieldRW : CSRField
    {
        public CSRFieldRW(CSRFieldSet _reg, string _name, int _offset, int _len) : base(_reg, _name, _offset, _len, AccessMode.RW) { }
    }
    public class CSRFieldRO : CSRField
    {
        public CSRFieldRO(CSRFieldSet _reg, string _name, int _offset, int _len) : base(_reg, _name, _offset, _len, AccessMode.RO) { }
    }
    public class CSRFieldWO : CSRField
    {
        public CSRFieldWO(CSRFieldSet _reg, string _name, int _offset, int _len) : base(_reg, _name, _offset, _len, AccessMode.WO) { }
    }
    public class CSRBitRO : CSRField
    {
        public CSRBitRO(CSRFieldSet _reg, string _name, int _offset) : base(_reg, _name, _offset, 1, AccessMode.RO) { }
        /// <summary>
        /// Reads hardware through HValue.
        /// </summary>
        public bool State { get { return (HValue == 1); } }
    }
    public class CSRBitWO : CSRField
    {
        public CSRBitWO(CSRFieldSet _reg, string _name, int _offset) : base(_reg, _name, _offset, 1, AccessMode.WO) { }
        /// <summary>
        /// Syncs the register, then returns the stored value.
        /// </summary>
        public bool ForcedState { get { register.Sync(); return (SValue == 1); } }
        public void SetOn() { SValue = 1; }
        public void SetOff() { SValue = 0; }
    }
    public class CSRBit : CSRField
    {
        public CSRBit(CSRFieldSet _reg, string _name, int _offset) : base(_reg, _name, _offset, 1, AccessMode.RW) { }
        /// <summary>
        /// State compares the stored copy; ForcedState syncs the register first.
        /// </summary>
        public bool State { get { return (SValue == 1); } }
        public bool ForcedState { get { register.Sync(); return (SValue == 1); } }
        public void SetOn() { SValue = 1; }
        public void SetOff() { SValue = 0; }
    }
    public class CSRBitReset : CSRField
    {
        public CSRBitReset(CSRFieldSet _reg, string _name, int _offset) : base(_reg, _name, _offset, 1, AccessMode.RW) { }
        public bool State { get { return (SValue == 1); } }
        public bool ForcedState { get { register.Sync(); return (SValue == 1); } }
        /// <summary>
        /// Only the setter is overridden. Writing 1 throws, and any other value stores 0 through
        /// the base setter; reads use the base getter.
        /// </summary>
        public override uint SValue
        {
            set
            {
                if (value == 1) throw new System.ApplicationException(" Attempt to write to Reset/RO Bit");
                base.SValue = 0;

            }
        }
        /// <summary>
        /// Clears the copy directly, which skips the access checks, SetFieldSValue and HasSValue,
        /// and then syncs the register.
        /// </summary>
        public void Reset() { _SValue = 0; register.Sync(); }

    }//class CSRBitReset
}//namespace melvania.sc.HWCore
