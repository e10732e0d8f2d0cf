using System;
using melvania.lib.HWEnv;
using melvania.lib;

namespace melvania.sc.HWCore
{
	/// <summary>
	/// Main control/status register for BA83 board
	/// </summary>
	public class BA83_A0_MAINCSR : MAINCSRBase
    {
        /// <summary>
        /// Fixed address used for the first write after each reload. Later syncs write to SPIOffset
        /// instead.
        /// </summary>
        const uint cMainCSRini = 0x00E0;

		/// <summary>
		/// Set once the register has been initialized after a reload
		/// </summary>
		private bool IsInitialized = false;

        #region fields declaration
        public CSRField SPI_ADDR_BASE;
        #endregion
        public BA83_A0_MAINCSR(ADCRegisters mm, UInt32 _offset)
            : base(mm, _offset)
        {
            SPI_ADDR_BASE = new CSRField(this, "SPI_ADDR_BASE", 13, 3, AccessMode.RW);
            // This field value is what the first sync writes at cMainCSRini.
            SPI_ADDR_BASE.SValue = 1;
        }

		/// <summary>
		/// Excess method accepting int as an offset
		/// </summary>
		/// <param name="mm"></param>
		/// <param name="_offset"></param>
		/// <remarks>
		/// Needed for backward compatibility with BA71
		/// </remarks>
		public BA83_A0_MAINCSR(ADCRegisters mm, int _offset)
			: this(mm, (UInt32)_offset)
        {
        }
		/// <summary>
		/// Read/write fields of this register
		/// </summary>
		/// <remarks>
		/// Have to consider "IsInitialized" as an exceptional case.
		/// There is no Init method and no order of classes is explicitely stated so we cannot accord on whether this register was initialized or not at the time of construction.
		/// Besides, the object could be reloaded several times. So, making sure that RD/WR is done from the right spot can be troublesome. Do it this way, testing during write but load SPI data on reload.
		/// </remarks>
		public override void _Sync ()
		{
			UInt16 _spi = (UInt16)this.SValue (); // code value...value is in System.Int32 but only bottom 16 bits are used. Drop the rest.
			bool b = false;

			if (HWDebugging.Trace.CheckSPIOP) 
				HWEnv.WriteLine ("Sync in: {0}", this.FullName);

			if (!this.ParentSet.Active)
				HWDebugging.DiagnosticMessage (String.Format ("Attempt to Synchronise {0} while parent register set is not active", FullName));

			// Exceptions are logged and swallowed. If one happens before IsInitialized is set, the
			// next sync repeats the reload path.
			try {
				// reload MAINCSR on any reload
				if (!IsInitialized)
				{
					UInt16 _Original = parent.ReadSPI (cMainCSRini);
					UInt16 _cLock = (UInt16) ((_Original & SPI_ADDR_BASE.RegisterMask) >> SPI_ADDR_BASE.offset);
					// Only a field value of 7 is expected right after a reload. Any other value is
					// logged, and the write still proceeds.
					if (_cLock != 7) 
					{
						HWDebugging.DiagnosticMessage (
							String.Format (
								"Unexpected SPI Value After Reload {0} ",
								_cLock));
					}
					
					parent.SpiWriteNoCheck (cMainCSRini, _spi);
					IsInitialized = true;
					// do the second spi check if enabled
					if (HWDebugging.Trace.CheckSPIOP) 
						this._HResult = parent.ReadSPI (SPIOffset);
				}
				else
				{
					if (HWDebugging.Trace.CheckSPIOP) {
						b = parent.SpiWriteReadBack (SPIOffset, _spi, ref _HResult);
						if (!b) 
						{
							HWDebugging.DiagnosticMessage (String.Format ("SpiWrite Returned failure in {0}", FullName));
							HWDebugging.DiagnosticMessage (new System.Diagnostics.StackTrace ().ToString ());
						}
					} 
					else 
						parent.SpiWriteNoCheck (SPIOffset, _spi);
				}

				// readback 64bit current register
				if (HWDebugging.Trace.CheckSPIOP)
					this.VerifyWrite ();
			} catch (Exception e) {
				HWEnv.WriteErrorLine("Exception in _Sync {0}", e.ToString());
			}

		}

		/// <summary>
		/// Unlock this register
		/// </summary>
		public override void Reload ()
		{
			// Nothing is written here. The next _Sync performs the reload write.
			IsInitialized = false;	// allow for reload
			if (HWDebugging.Trace.trace)
				HWEnv.WriteLine (" Reload in " + this.FullName);
		}
    }

    /// <summary>
    /// Common registers for ADC cards
    /// </summary>
    public class BA83_A0_CommonRegisters : ADCCommon
    {
        /// <summary>
        /// Reference Divider register
        /// </summary>
        public RefDivider RefDividerC;
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="_parent"></param>
        /// <param name="_name"></param>
        public BA83_A0_CommonRegisters(LVDSModule _parent, string _name) : base(_parent, _name)
        {
            // RefDividerC sits at register offset 0x0008.
            RefDividerC = new RefDivider(this, "RefDividerC", 0x0008);
        }
		protected override void CreateMainCSR()
		{
			MAINCSR = new BA83_A0_MAINCSR(this, 0x0000);
		}

    }




	public class MAINMUXRegister : ADCConvolutionRegister
	{
		public MUXCHANNEL[] MUXCHANNELS;

		public MAINMUXRegister(ADCRegisters mm, string _name, int _offset)
			: base(mm, _name, _offset)
		{
			// Eight 2-bit fields fill 16 bits. Channel n uses bits 2n and 2n+1, so "BB" (n = 3)
			// occupies bits 6-7.
			MUXCHANNELS = new MUXCHANNEL[8];
			for (int channel=0; channel<8; channel++)
			{
				MUXCHANNELS[channel] = new MUXCHANNEL(this, channel);
			}
		}

		public class MUXCHANNEL : CSRField
		{
			public MUXCHANNEL(MCBspRegister r, int _ind)
				: base(r, "MUXCHANNEL_"+ChannelName[_ind], _ind*2, 2)
			{
				this.SValue = 0;
			}
			/// <summary>
			/// The order must match the channel index, and there must be at least 8 entries.
			/// </summary>
			public static string[] ChannelName = {"AS", "AB", "BS", "BB", "CS", "CB", "DS", "DB"};
		}
	}

	public class BA83_A0_ConvolutionRegisters : ADCConvolutionRegisters
	{
		public MAINMUXRegister MAINMUX;

		public BA83_A0_ConvolutionRegisters(LVDSModule _parent, string _id, int _nconv)
			: base(_parent, _id, _nconv)
		{ 
			// MAINMUX sits at register offset 0x000a.
			MAINMUX = new MAINMUXRegister(this, "MAINMUX", 0x000a);
		}
	}
}
