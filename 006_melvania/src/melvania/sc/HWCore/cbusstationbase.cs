using System;
using melvania.lib.Interfaces;
using melvania.lib.HWEnv;

namespace melvania.sc.HWCore
{
	/// <summary>
	/// CANBUS station is a node in our distributed system.
	/// This class encapsulates functions required to communicate to
	/// station. More specific stations (Frame grabber card, Engine sensor interface and so on)
	/// are derived from this class.
	/// </summary>
	public class CBUSStationBase
	{
		/// <summary>
		/// Retry limit for EEPROM writes and for SetParam when no count is given.
		/// </summary>
		public const int maxretries = 8;
		
		public int StationAddress;	//	0..127
		public int CBUS_ID;	//	50..59
		public int Diag;
		public bool IsHardwarePresent;
		public string name;
		public CBUSHelper m_helper;
        public ICommunicationModule Digital;
        public string StationName;
        public bool ignore;

        protected bool m_isPresent;

        public virtual string Name { get { return StationName; } }

        public virtual string FullName { get { return Name; } }

        public bool IsPresent { get { return m_isPresent; } }

		/// <param name="mm">Interface to register set</param>
		/// <param name="_adr">Station address</param>
		
		public CBUSStationBase(ICommunicationModule mm, int _adr, string _name)
		{
			Diag = 0;
			Digital = mm;
			m_helper = new CBUSHelper(mm);
			StationAddress = _adr;
            name = _name;
		}

		public CBUSStationBase(ICommunicationModule mm, int _adr)
            : this (mm, _adr, "NONAME")
        {
        }

		/// <summary>
		/// Activate station. 
		/// Each station needs to be activated before it starts answering to CBUS commands.
		/// 
		/// System activates stations according to this function with the aim to 
		/// resolve address initialization.
		/// </summary>
		public void Activate(int arg1 = 0, int arg2 = 0)
		{
			// CBUS_ID is cast to the CBUS_ID enum only to print its name.
			HWEnv.WriteLine("==== Activating {0}/{1} ====", FullName,((CBUS_ID)CBUS_ID).ToString());
			HWEnv.Log.Flush();
			// An empty name makes SendCmd fall back to Name.
			SendCmd("", CBUS_CMD.ACT1, arg1, arg2);
		}

		public void Deactivate(int arg1 = 0, int arg2 = 0)
		{
			SendCmd("", CBUS_CMD.ACT0, arg1, arg2);
		}

		public virtual bool CheckHardwarePresence()
		{
            // A positive result is cached, so later calls never re-probe. A failed probe is not
            // cached and will be retried.
            if (m_isPresent)
                return true;

			//	Try to probe module
			int id = 0;
			bool ret = Probe(ref id);
			if(!ret)
			{
				HWEnv.WriteLine("CBUS Station@{0} {1} not found ", StationAddress, Name);
				return false;
			}
			else
			{
				HWEnv.WriteLine("CBUS Station@{0} {1} found", StationAddress, Name);
			}
			
			// An ID mismatch is only logged; the station still counts as present.
			if(id != CBUS_ID)
			{
				HWEnv.WriteLine("Unexpected CBUS Station id {0}, expected {1}", id, CBUS_ID);
			}
			m_isPresent = true;
			return true;
		}

		public int SendCmd(string name, CBUS_CMD op, int arg0, int arg1 = 0)
		{
			if(name == "" || name == null)
				name = Name;
			CBUSCmd cmd = new CBUSCmd(name,(ushort)op, arg0, arg1);
			cmd.adr = (ushort)StationAddress;
			
            return m_helper.SendCmd(cmd);
		}
        /// <summary>
        /// Unlike the overload above, an empty name is passed through unchanged here.
        /// </summary>
        public int SendCmd(string name, CBUS_CMD op, int arg0, int arg1, int retr)
		{
			
			CBUSCmd cmd = new CBUSCmd(name, (ushort)op, arg0, arg1);
			cmd.adr = (ushort)StationAddress;
			cmd.maxretries = retr;
            return m_helper.SendCmd(cmd);
		}
		

		public void SetParam(string name, int n, int val)
		{
            SetParam(name, n, val, maxretries);
        }

        public void SetParam(string name, int n, int val, int retries)
		{
			// n selects a write command from CBUSHelper.wprms, so it must index that table.
			if(n < 0 || n >= CBUSHelper.wprms.Length)
				throw new ArgumentOutOfRangeException("n", n, "CBUS parameter number out of range");
			
			// Only the low 16 bits of val are sent: the low byte as arg0, the next byte as arg1.
			int retval = this.SendCmd(name, CBUSHelper.wprms[n], val & 0xFF, (val >> 8) & 0xFF);
			if(retval < 0)
                HWEnv.WriteErrorLine(string.Format("CBUS {0} cmd {1} failed",name, CBUSHelper.wprms[n]));
		}


        public int GetEEPROM(int eeadr)
		{
            return this.ReadEEPROM_BYTE("", eeadr);
		}
		
        
		public int ReadEEPROM_BYTE(string name, int eeadr)
		{
            // Only the low byte of the reply is kept, so a negative error return reads as 0xFF.
            return 0xff & this.SendCmd(name, CBUS_CMD.REE, eeadr, 0);
		}

        public bool WriteEEPROM_BYTE(string name, int eeadr, int d)
		{
			bool retry = true;
			int retries = maxretries;
            int rr;
			do
            {
                // Bit 1 of the reply is treated as busy, and the write is repeated while it stays
                // set. Each pass counts as one retry.
                rr = this.SendCmd(name, CBUS_CMD.WEE, eeadr, d);
                retries--;
            } while (retry && (rr & 2) != 0 && retries != 0);

			// False once all retries are spent, even if the last attempt cleared the busy bit.
			return retry && retries > 0;
		}


        public int ReadEEPROM_WORD(string name, int eeadr)
		{
			int b0, b1;
            b0 = this.ReadEEPROM_BYTE(name, eeadr);
            b1 = this.ReadEEPROM_BYTE(name, eeadr + 1);
			// Little-endian: the byte at eeadr is the low byte.
			return (b0 | b1 << 8);
		}

        public bool WriteEEPROM_WORD(string name, int eeadr, int d)
		{
			bool retry = true;
            // Short-circuits, so the high byte is never written if the low byte fails.
            retry = retry && this.WriteEEPROM_BYTE(name, eeadr, d & 0xff);
            retry = retry && this.WriteEEPROM_BYTE(name, eeadr + 1, ((d >> 8) & 0xff));
			return retry;
		}

        public int GetID()
		{
			return this.SendCmd(Name, CBUS_CMD.ID, 0, 0);
		}

        public int GetVER()
		{
			return this.SendCmd("", CBUS_CMD.VER, 0, 0);
		}

        public int GetSTAT()
		{
			return this.SendCmd("", CBUS_CMD.QSTAT, 0, 0);
		}

		public int GetSN()
		{
			int sn = 0;
			int b0, b1, b2, b3;
			// The serial number is EEPROM bytes 56 to 59, little-endian.
			b0 = this.ReadEEPROM_BYTE("", 56);
			b1 = this.ReadEEPROM_BYTE("", 57);
			b2 = this.ReadEEPROM_BYTE("", 58);
			b3 = this.ReadEEPROM_BYTE("", 59);
			sn = b0 | (b1 << 8) | (b2 << 16) | (b3 << 24);
			return sn;
		}
		
		public bool Probe()
		{
			int id = 0;
			return Probe(ref id);
		}
		public bool Probe(ref int id)
		{
			// This local shadows the IsHardwarePresent field, which therefore is never updated
			// here.
			bool IsHardwarePresent = true;
			try
			{
                 // The ignore flag is held only for the duration of the ID query and is cleared in
                 // finally, even when the query throws.
                 ignore = true;
                 id = this.GetID();
				
				// An ID of 0 or -1 counts as no station.
				if(id == 0 || id == -1)
				{
                      IsHardwarePresent = false;
				}
				
			}
			catch(Exception e)
			{
				HWEnv.WriteLine(e.Message);
                IsHardwarePresent = false;
			}
            finally 
            {
                ignore = false;
            }
            
			return IsHardwarePresent;
		}

        public bool ProbeID(int id)
        {
            int foundid = 0;
            return this.Probe(ref foundid) && foundid == id;
        }
		
		
		#region CBUS GENERIC PARAMS
		
		/// <summary>
		/// Reads CBUS parameter n. 
		/// Parameter order is defined in cbus.h header file in firmware.
		/// Parameters are indexed from 0
		/// </summary>
		/// <param name="n">Parameter number 0..9</param>
        public int RPRM(int n)
		{
            return m_helper.RPRM(this.StationAddress, n);
        }

		/// <summary>
		/// Reads CBUS user data chanel n. 
		/// Parameter order is defined in cbus.h header file in firmware.
		/// Parameters are indexed from 0
		/// </summary>
		/// <param name="n">Parameter number 0..2</param>
        public int RDAT(int n)
		{
			return m_helper.RDAT(StationAddress, n);
		}
		#endregion



    	
	}
}
