using System;
using System.Collections;
using System.Collections.Generic;
using melvania.lib.HWEnv;

namespace melvania.sc.HWCore
{
    #region MCBsp register classes

    #region MCBsp exceptions

    ///<summary>
    ///
    /// MCBSp I/O exception
    /// (to be thrown if unable to read/write to the device)
    ///
    ///</summary>
    public class McBspException : Exception
    {
        ///<summary>
        ///Default constructor
        ///</summary>
        public McBspException(string _msg)
            : base(_msg)
        {
        }
    };

    #endregion


    /// <summary>
    /// Registers are keyed by name. Adding a duplicate name throws (Hashtable semantics), so each
    /// register name must be unique within a set.
    /// </summary>
    public abstract class MCBspRegisterSet : Hashtable
    {
        /// <summary>
        /// Never assigned in this class; a derived class must set it before any SPI call.
        /// </summary>
        protected IMCBSPHelper m_RegistersTransport; // usb transport object
        protected IMCBspModule parent; // parent MCBSP module object

        public string Name;

        public MCBspRegisterSet(IMCBspModule _parent, string _name)
        {
            Name = _name;
            parent = _parent;
        }

        public void Add(MCBspRegister cp)
        {
            base.Add(cp.Name, cp);
        }

        /// <summary>
        /// Synchronizes registers using name identifier
        /// </summary>
        /// <param name="_id">register name</param>
        public TimeStamp Sync(string _id)
        {
            // An unknown name gives null from Item and fails here with a NullReferenceException.
            return (this.Item(_id).Sync());
        }

        /// <summary>
        /// Return the register object with the <paramref name="name"/> identifier
        /// </summary>
        /// <param name="name"></param>
        /// <returns> MCBsp register object with the <paramref name="name"/> identifier</returns>
        new public MCBspRegister Item(string name)
        {
            return (MCBspRegister)(base[name]);
        }

        ///<summary>
        /// List the values of all register fields
        /// (uses LISTING method)
        ///</summary>
        public virtual void ListAll()
        {
            ListAll(0);
        }

        /// <summary>
        /// List values using shifted indentation
        /// </summary>
        /// <param name="offset"> lisintg indentation</param>
        public virtual void ListAll(int offset)
        {
        }


        // return TimeStamp of previous SPI operation, if nonzero, will wait this much for SPI to settle down 

        public virtual TimeStamp PrepareForScan()
        {
            // Syncs every register in the set and returns its result, which here is always zero.
            return Sync();
        }

        /// <summary>
        /// synchronize registers with wich the device
        /// </summary>
        /// <returns> zero TimeStamp </returns>
        public virtual TimeStamp Sync()
        {
            // Hashtable order is undefined, so registers must not depend on being written in any
            // particular order. The delays each Sync returns are dropped.
            foreach (DictionaryEntry de in this)
            {
                // iterate over registers and  sync
                ((MCBspRegister)(de.Value)).Sync();
            }
            return TimeStamp.Zero;
        }


        /// <summary>
        /// Reset CSR register fields used in transmit operation
        /// </summary>
        public void ResetAll()
        {
            // Only marks registers out of step, which forces a rewrite on the next Sync; nothing
            // is sent to the device.
            foreach (DictionaryEntry de in this)
                ((MCBspRegister)(de.Value)).Reset();
        }

        /// <summary>
        /// Refresh values of all CSR registers
        /// </summary>
        public void RefreshAll()
        {
            foreach (DictionaryEntry de in this)
                ((MCBspRegister)(de.Value)).Refresh();
        }

        /// <summary>
        /// /// Getter for the type of operation: real hardware pr emulation
        /// </summary>
        public bool EmulationMode
        {
            get { return parent.EmulationMode; }
        }

        /// <summary>
        /// Return the U403-Reg and register name
        /// </summary>
        public string FullName
        {
            get { return parent.Name + "/" + Name; }
        }

        /// <summary>
        /// Read SPI port using offset <paramref name="_offset"/>
        /// <returns>Read value</returns>
        /// </summary>
        /// <param name="_offset">SPI Address</param>
        public ushort ReadSPI(uint _offset)
        {
            return this.m_RegistersTransport.SpiRead(_offset);
        }

        /// <summary>
        /// Write value to SPI port using offset <paramref name="_offset"/> and checking if written value is as expected
        /// </summary>
        /// <param name="_offset">SPI offset</param>
        /// <param name="_v">Value to write </param>
        /// <param name="_readback">Write operation result</param>
        /// <returns>Returns <c>true</c> if written value is as expected indicating successfull write; otherwise, <c>false</c>.</returns>
        public bool SpiWriteReadBack(uint _offset, ushort _v, ref ushort _readback)
        {
            return this.m_RegistersTransport.SpiWriteReadBack(_offset, _v, ref _readback);
        }

        /// <summary>
        /// Write value to SPI port using offset <paramref name="_offset"/>
        /// </summary>
        /// <param name="_offset">SPI offset</param>
        /// <param name="_v">Value to write </param>
        /// <returns>Returns <c>true</c> if successfull write; otherwise, <c>false</c>.</returns>
        public bool SpiWrite(uint _offset, uint _v)
        {
            // The value is cut to 16 bits; the higher bits are lost.
            return this.m_RegistersTransport.SpiWrite(_offset, (ushort)_v);
        }

        /// <summary>
        /// Write value to SPI port using offset <paramref name="addr"/>
        /// </summary>
        /// <param name="addr">SPI offset</param>
        /// <param name="data">Value to write</param>
        public void SpiWriteNoCheck(uint addr, ushort data)
        {
            this.m_RegistersTransport.SpiWriteNoCheck(addr, data);
        }

        /// <summary>
        /// Write multiple values to SPI port using offset <paramref name="addr"/>
        /// </summary>
        /// <param name="addr">SPI offset</param>
        /// <param name="p">Value array</param>
        /// <param name="l">Length</param>
        /// <returns>Returns <c>true</c> if successfull write; otherwise, <c>false</c>.</returns>
        public bool SpiGroupWrite(uint addr, byte[] p, uint l)
        {
            return this.m_RegistersTransport.SpiGroupWrite(addr, p, l);
        }

        /// <summary>
        /// Write multiple values to SPI port using offset <paramref name="addr"/> and swap packets
        /// </summary>
        /// <param name="addr">SPI offset</param>
        /// <param name="p">Value array</param>
        /// <param name="l">Length</param>
        /// <returns>Returns <c>true</c> if successfull write; otherwise, <c>false</c>.</returns>
        public bool SpiGroupWriteSwap(uint addr, byte[] p, uint l)
        {
            return this.m_RegistersTransport.SpiGroupWriteSwap(addr, p, l);
        }
    };

    /// <summary>
    /// Base class for register object data containers for communication with FPGA
    /// </summary>
    public abstract class CSRFieldSet : Hashtable
    {
        #region Private and protected members

        /// <summary>
        /// Built up in VerifyMask as fields are added: the bits readable, the bits writable, and
        /// which bits have had a software value set.
        /// </summary>
        protected internal uint WriteMask, ReadMask;
        protected internal uint SValueMask;
        protected internal uint _SValue;
        protected internal uint _PValue;

        // mask of the register bits containing write-read fields
        protected internal uint ReadBackMask;

        private uint m_fullmask;

        protected internal bool HasWriteFields;
        protected internal bool HasReadFields;

        public abstract bool IsSynchronized { get; }
        public abstract bool IsRefreshed { get; }
        public abstract void Reset();

        public abstract uint HValue { get; }
        public abstract ushort HResult { get; }

        public abstract string FullName { get; }

        protected abstract ushort ExpectedWriteResult();
        protected abstract void VerifyWrite();
        protected abstract ushort EmulatedWriteResult();

        public abstract TimeStamp Sync();
        public abstract TimeStamp Refresh();
        #endregion
        #region Properties: Field set and bit length

        /// <summary>
        /// returns bit- length of the control/write registers
        /// </summary>
        protected internal int BitLength = 16;

        /// <summary>
        /// BitLength is still at its initializer of 16 here, so the full mask is always 0xffff
        /// unless a derived class changes things before the base constructor runs.
        /// </summary>
        public CSRFieldSet()
        {
            if (BitLength == 0x10)
                m_fullmask = 0xffff;
            else
                m_fullmask = 0xffffffff;
        }
        #endregion
        /// <summary>
        /// Add CSRField to field set
        /// </summary>
        /// <param name="cp">CSRField to add</param>
        internal void Add(CSRField cp)
        {
            base.Add(cp.Name, cp);
            VerifyMask(cp);
        }

        public virtual uint PValue
        {
            get
            {
                return _PValue;
            }
        }

        internal void ReportMissingSValues()
        {
            bool AllPresent = true;
            IDictionaryEnumerator e = this.GetEnumerator();
            while (e.MoveNext())
            {
                CSRField f = (CSRField)e.Value;
                AccessMode rw = f.Access;
                if (rw != AccessMode.RO && rw != AccessMode.NONE)
                {
                    bool h = f.HasSValue;
                    if (AllPresent)
                        AllPresent = h;
                    if (!h)
                        HWEnv.WriteLine("***CheckSValuesPresence " + this.FullName + "/" + e.Key);
                }
            }
            HWDebugging.DiagnosticMessage("***CheckSValuesPresence " + this.FullName);
        }

        /// <summary>
        /// If some writable bit has never been given a value, this logs which fields are missing
        /// but still returns the value, where those bits are zero.
        /// </summary>
        protected uint SValue()
        {
            if (this.WriteMask != this.SValueMask)
                ReportMissingSValues();
            return (_SValue);
        }

        protected uint RWSValue()
        {
            return (_SValue & this.ReadBackMask);
        }

        /// <summary>
        /// Print verification error messages.
        /// </summary>
        protected virtual void VerifyWriteDiagnostics(ushort _expected, ushort _received)
        {
            HWDebugging.DiagnosticMessage(
                   String.Format("*****Write Result Mismatch in {0}; Expected 0x{1:X}, Received 0x{2:X}",
                                      this.FullName, _expected, _received));
            this.ListAll();
            HWDebugging.DiagnosticMessage(new System.Diagnostics.StackTrace().ToString());
        }

        /// <summary>
        /// Merges one field's value into the register image. Example: mask 0x00f0, offset 4, value
        /// 0x3 gives 0x0030 in those bits. Bits above the field are cut off by the mask. Only a
        /// real change marks the register out of step, so setting the same value again does not
        /// cause a rewrite.
        /// </summary>
        internal void SetFieldSValue(CSRField _f)
        {
            uint t = this._SValue;
            this._SValue &= ~_f.RegisterMask;
            uint v = (_f._SValue << _f.offset) & _f.RegisterMask;
            this._SValue |= v;
            this.SValueMask |= _f.RegisterMask;
            if (t != this._SValue)
                this.Reset();
        }

        public virtual void ListAll()
        {
            IDictionaryEnumerator de = this.GetEnumerator();
            while (de.MoveNext())
            {
                CSRField f = (CSRField)(de.Value);
                if (f.Access == AccessMode.RO || f.Access == AccessMode.RW)
                {
                    String fstr = f.StringValue;
                    HWEnv.Log.WriteLine("Field {0} = 0x{1:X}", f.Name, fstr);
                }
            }
        }

        public void ReportRegister()
        {
            this.Refresh();
            HWEnv.Log.WriteLine("State of Register {0}", this.FullName);
            this.ListAll();
        }

        /// <summary>
        /// Verification test - register masks should not overlap
        /// </summary>
        /// <param name="_field"></param>
        protected void VerifyMask(CSRField _field)
        {
            if (_field.RegisterMask == 0)
                HWDebugging.DiagnosticMessage("Null mask for CSRField  in register " + FullName + " Field: " + _field.Name);

            // Only logs a message; a field that does not fit is still added.
            if ((_field.Length + _field.offset > this.BitLength) || ((~m_fullmask & (uint)_field.RegisterMask) != 0))
                HWDebugging.DiagnosticMessage(
                    String.Format("***VerifyMask: {0}/{1} Mask does not fit in {2} bits for CSRField", FullName, _field.Name, this.BitLength));
            if (_field.Access == AccessMode.RO || _field.Access == AccessMode.RW)
            {
                this.HasReadFields = true;
                // Overlapping fields are logged but still added; the masks are ORed together
                // anyway.
                if ((_field.RegisterMask & this.ReadMask) != 0)
                    HWDebugging.DiagnosticMessage(
                        String.Format("***VerifyMask: {0}/{1} Conflicting Read Mask bits for CSRField", FullName, _field.Name));
                this.ReadMask |= _field.RegisterMask;
            }
            if (_field.Access == AccessMode.RW || _field.Access == AccessMode.WO)
            {
                this.HasWriteFields = true;
                if ((_field.RegisterMask & this.WriteMask) != 0)
                    HWDebugging.DiagnosticMessage(
                           String.Format("***VerifyMask: {0}/{1} Conflicting Write Mask bits for CSRField", FullName, _field.Name));
                this.WriteMask |= _field.RegisterMask;
            }
            if (_field.Access == AccessMode.RW)
            {
                this.ReadBackMask |= _field.RegisterMask;
            }
        }
    }

    /// <summary>
    /// Class implements general  fashion MCBSP registrers for communication with FPGA 
    ///</summary>
    public abstract class MCBspRegister : CSRFieldSet
    {
        #region Private and protected members

        protected bool _EmulationMode;
        // hardware instance name
        public string id;

        /// <summary>
        /// The owning set; the constructor adds this register to it by name, so duplicate names
        /// throw.
        /// </summary>
        protected MCBspRegisterSet parent;
        protected ushort SPIOffset;

        private bool _IsSynchronized;
        private bool _IsRefreshed;

        protected internal ushort _HResult;
        #endregion

        #region Constructors

        /// <summary>
        /// Parametrized constructor for RegisterSet objects
        /// <para>Adds created object to object field <paramref name="mm"/> collection</para>
        /// </summary>
        /// <param name="mm">MCBSP register set, to which current<see cref="MCBspRegister"/> class should be added</param>
        /// <param name="_id">SPI register name</param>
        /// <param name="_offset">SPI register address</param>
        protected MCBspRegister(MCBspRegisterSet mm, string _id, uint _offset)
        {
            SPIOffset = (ushort)_offset;
            parent = mm;
            id = _id;
            parent.Add(this);
        }

        /// <summary>
        /// Parametrized constructor for RegisterSet objects
        /// <para>Adds created object to object field <paramref name="mm"/> collection</para>
        /// </summary>
        /// <param name="mm">MCBSP register set, to which current<see cref="MCBspRegister"/> class should be added</param>
        /// <param name="_id">SPI register name</param>
        /// <param name="_offset">SPI register address</param>
        protected MCBspRegister(MCBspRegisterSet mm, String _id, int _offset)
            : this(mm, _id, (uint)_offset)
        { }

        #endregion

        #region Properties: Name, Address, States of synchronization, status

        /// <summary>
        /// Recovers the name of current object
        /// </summary>
        public string Name
        {
            get
            {
                return (id.ToString());
            }
        }

        /// <summary>
        /// Recovers full register name: U403-Reg#x regCname/currentObjectName
        /// </summary>
        public override string FullName
        {
            get
            {
                return (parent.FullName + "/" + Name);
            }
        }

        /// <summary>
        /// Returns register SPI address
        /// </summary>
        public int Address
        {
            get { return (int)this.SPIOffset; }
        }

        /// <summary>
        /// Indicates synchronization with FPGA
        /// </summary>
        public override bool IsSynchronized
        {
            get { return (_IsSynchronized); }
        }

        /// <summary>
        /// Indicates refreshing with FPGA
        /// </summary>
        public override bool IsRefreshed
        {
            get { return _IsRefreshed; }
        }
        #endregion

        /// <summary>
        /// Specifies that corresponding register in FPGA should be recovered without reading from FPGA
        /// </summary>
        public override void Reset()
        {
            _IsRefreshed = false;
            _IsSynchronized = false;

            if (HWDebugging.Trace.ResetTrace)
                HWEnv.WriteLine("Reset in {0}, old state {1}",
                    this.FullName,
                    this.IsSynchronized);
        }

        /// <summary>
        /// Returns time delay ofter any write/read operation
        /// </summary>
        /// <returns><see cref="TimeStamp"/></returns>
        public virtual TimeStamp GetDelay()
        {
            return TimeStamp.Zero;
        }

        /// <summary>
        /// If register was not synchronized - synchronizes it with FPGA and returns delay interval
        /// </summary>
        /// <returns><see cref="TimeStamp"/></returns>
        public override TimeStamp Sync()
        {
            // Writes only when the image has changed or Reset was called; otherwise it costs
            // nothing and returns zero delay.
            if (this.IsSynchronized)
                return TimeStamp.Zero;
            _Sync();
            _IsSynchronized = true;
            return GetDelay();
        }

        /// <summary>
        /// Refreshes register and returns delay interval
        /// </summary>
        /// <returns><see cref="TimeStamp"/></returns>
        public override TimeStamp Refresh()
        {
            _Refresh();
            // This sets the refreshed flag only; the synchronized flag is left as it is, so a
            // pending write still happens on the next Sync.
            _IsRefreshed = true;
            return GetDelay();
        }

        /// <summary>
        /// Recovers the write operation result (value returned after write op.)
        /// </summary>
        public override ushort HResult { get { return _HResult; } }

        /// <summary>
        /// Writes register?
        /// </summary>
        public virtual void _Sync() // to be redefined in child classes
        {
            // performs write only if there are write fields present.
            if (!this.HasWriteFields)
            {
                // inform debugger that we had to write a ReadOnly register
                if (HWDebugging.Trace.trace)
                    HWEnv.WriteLine("Sync for ReadOnly Register {0}", this.FullName);
                // Still counts as synchronized in Sync, so the message appears only once per
                // Reset.
                return;
            }
            ushort _swrite = (ushort)this.SValue();

            if (HWDebugging.Trace.trace)
                HWEnv.WriteLine("Sync in: {0} = {1:X4}", this.FullName, _swrite);

            bool spires = false;

            // With RW bits present the write uses readback; write-only registers go through the
            // unchecked write.
            if (ReadBackMask != 0)
            {
                if (this.EmulationMode)
                {
                    this._HResult = EmulatedWriteResult();
                    spires = true;
                    // Returns before the real-hardware path; in emulation nothing reaches SPI.
                    return;
                }
                else
                {
                    spires = this.parent.SpiWriteReadBack((uint)SPIOffset, _swrite, ref _HResult);
                    // check for timeout condition
                    if (!spires)
                    {
                        String tErrMessage = String.Format("SpiWrite Returned failure in {0}", FullName);
                        HWDebugging.DiagnosticMessage(tErrMessage);
                        // A failed SPI write throws. Sync does not set _IsSynchronized, so the
                        // next Sync tries again.
                        throw new McBspException(tErrMessage);
                    }

                    if (HWDebugging.Trace.CheckSPIOP)
                        this.VerifyWrite();
                }
            }
            else
            {
                spires = true;
                parent.SpiWriteNoCheck(SPIOffset, _swrite);
            }
        }

        /// <summary>
        /// Recovers RW bits and recovers written values from the register
        /// </summary>
        /// <returns>values from the register</returns>
        protected override ushort ExpectedWriteResult()
        {
            return (ushort)(RWSValue());
        }

        protected override ushort EmulatedWriteResult()
        {
            // Emulated readback: RW bits echo what was written, and the bits that are only
            // readable read back as one.
            return (ushort)(RWSValue() | (ReadMask & ~ReadBackMask));
        }

        /// <summary>
        /// Verification after write operation
        /// </summary>
        protected override void VerifyWrite()
        {
            // verification can be skipped if VerifyWrite is false or we read all the bits

            if (HWDebugging.Trace.CheckSPIOP)
            {
                ushort _expected = ExpectedWriteResult();

                ushort _cmp1 = (ushort)(_expected & ReadBackMask);
                ushort _cmp2 = (ushort)(this._HResult & ReadBackMask);
                bool _mismatch = false;

                if (_cmp1 != _cmp2)
                    _mismatch = true;

                // Expected bits outside ReadMask must be zero; any set bit there is treated as a
                // mismatch.
                _cmp1 = (ushort)(_expected & ~ReadMask);
                if (_cmp1 != 0)
                    _mismatch = true;

                if (_mismatch)
                    VerifyWriteDiagnostics(_expected, _cmp2);
            }

        }

        /// <summary>
        /// Reads using PValue
        /// </summary>
        public override uint HValue
        {            
            // Every access does a real SPI read; there is no caching and no check for emulation.
            get		// read from FPGA
            {
                ushort t = parent.ReadSPI(SPIOffset);
                _PValue = t;
                _IsRefreshed = true;
                return t;
            }
            
        }

        #region Register ASCII file IO

        /// <summary>
        /// Stores in the PValue the current value of the register
        /// </summary>
        public virtual void _Refresh() // to be redefined in child classes
        {
            _PValue = parent.ReadSPI(SPIOffset);
            _IsRefreshed = true;
        }

        /// <summary>
        /// Prints to the log file the register name, result of the write operation
        /// and syncronisation state.
        /// </summary>
        public override void ListAll()
        {
            HWEnv.Log.WriteLine("Register {0}/_HResult = 0x{1:X}, Sync={2}", this.Name, _HResult, this.IsSynchronized);
            base.ListAll();
        }

        #endregion

        public bool EmulationMode
        {
            get { return parent.EmulationMode; }
        }

        public virtual bool SendPacket(byte[] p, uint l)
        {
            // The register is synced first so its own settings reach the device before the packet
            // goes to the same address.
            this.Sync();
            bool _spires = true;
            _spires = parent.SpiGroupWrite((uint)this.Address, p, l);
            return (_spires);
        }

        public virtual bool SendPacketSwap(byte[] p, uint l)
        {
            this.Sync();
            bool _spires = true;
            _spires = parent.SpiGroupWriteSwap((uint)this.Address, p, l);
            return (_spires);
        }
    };

    /// <summary>
    /// Class implements register with data field for communication with FPGA 
    ///</summary>
    public class MCBspDataRegister : MCBspRegister
    {
        public CSRField Data;

        public MCBspDataRegister(MCBspRegisterSet _r, String _name, int _offset)
            : base(_r, _name, _offset)
        {
            // One 16-bit write-only field over the whole register; with no RW bits, a write is
            // never checked by readback.
            Data = new CSRField(this, "DATA", 0, 16, AccessMode.WO);
        }

        public ushort Value
        {
            get
            {
                return ((ushort)Data.HValue);
            }
            set
            {
                // Only sets the image; Sync or ForcedValue must follow to reach the hardware.
                Data.SValue = value;
            }
        }

        public virtual ushort ForcedValue
        {
            set
            {
                Data.SValue = value;
                Sync();
            }
        }

    }

    /// <summary>
    /// Class implements register with data field for communication with FPGA 
    ///</summary>
    public class MCBspDataRegisterWO : MCBspRegister
    {
        public CSRFieldWO Data;

        public MCBspDataRegisterWO(MCBspRegisterSet _r, String _name, int _offset)
            : base(_r, _name, _offset)
        {
            Data = new CSRFieldWO(this, "DATA", 0, 16);
        }

        public ushort Value
        {
            get
            {
                return ((ushort)Data.HValue);
            }
            set
            {
                Data.SValue = value;
            }
        }

        public virtual ushort ForcedValue
        {
            set
            {
                Data.SValue = value;
                Sync();
            }
        }
    }

    /// <summary>
    /// Class implements register with data field and data in and data out field for communication with FPGA 
    ///</summary>
    public class MCBspSplitDataRegister : MCBspDataRegister
    {
        public CSRField DATAOUT;
        public CSRField DATAIN;

        public MCBspSplitDataRegister(MCBspRegisterSet _r, String _name, int _offset)
            : base(_r, _name, _offset)
        {
            // DATAOUT and DATAIN share bits 0-15. One is WO and the other RO, so the masks do not
            // conflict and the register has no readback bits.
            DATAOUT = new CSRField(this, "DATAOUT", 0, 16, AccessMode.WO);
            DATAIN = new CSRField(this, "DATAIN", 0, 16, AccessMode.RO);
        }

        public new ushort Value
        {
            get
            {
                return ((ushort)DATAIN.HValue);
            }
            set
            {
                DATAOUT.SValue = value;
                // Calls _Sync directly, so the value is written even when it has not changed.
                this._Sync();
            }
        }

        public override ushort ForcedValue
        {
            set
            {
                DATAOUT.SValue = value;
                Sync();
            }
        }
    }

    /// <summary>
    /// Class implements register with data field(read-only) for communication with FPGA 
    ///</summary>
    public class MCBspRO : MCBspRegister
    {
        ///<summary>
        ///Default constructor
        ///</summary>
        /// 
        public MCBspRO(MCBspRegisterSet _r, String _name, int _offset)
            : base(_r, _name, _offset)
        {
            // Building the field registers it in this register's table, so the local variable is
            // not needed to keep it.
            CSRField Data = new CSRField(this, "DATA", 0, 16, AccessMode.RO);
        }
    }
    #endregion

    #region G402-specific Convolutional Table class

    public abstract class ConvolutionTable
    {
        public uint WP, WW, m_maxSize;

        public double ConvMultiplier = 20000.0;
        public abstract ushort this[uint ind]
        {
            get;
        }

        public ConvolutionTable(uint _wp, uint _ww, int _mult, uint _maxSize)
        {
            WP = _wp;
            WW = _ww;
            // The int multiplier passed in replaces the 20000.0 default.
            ConvMultiplier = _mult;
            m_maxSize = _maxSize;
        }
        protected virtual void CheckIndex(uint ind)
        {
            // Valid indexes are 0 to m_maxSize-1; a size of 0 rejects every index.
            if (ind >= m_maxSize)
                throw new IndexOutOfRangeException(String.Format("Convolution table index {0}", ind));
        }
        public int Length
        {
            get
            {
                return (int)m_maxSize;
            }
        }
    }


    #endregion


}
