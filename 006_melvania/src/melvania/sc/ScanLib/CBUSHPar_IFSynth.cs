/*
 * Holds oscillator state records and the base for frequency-synthesizer blocks. SetMulti stores a
 * multiplier and asks the subclass Data for register contents. SetCbus converts those with
 * CBUSconv and writes each word to the station at the matching ParamNumbers entry, restarting the
 * whole sequence on failure. Subclasses supply Data, CBUSconv, ParamNumbers and the state setter.
 */
using System;


using melvania.lib;
using melvania.lib.Interfaces;


namespace melvania.sc.ScanLib
{
	/// <summary>
	/// Состояние генератора синтезатора частоты
	/// </summary>
	public class FOscState
	{
		public int m_Divider;      // Oscillator Divider
		public int m_Multiplier;   // Oscillator Multiplier
		public bool m_Enabled;    // Enable Oscillator
		public int m_OutputDivider = 1;  // Output Divider

		public FOscState()
		{}

		/// <summary>
		/// Two disabled oscillators compare equal whatever their other fields hold; otherwise all
		/// four fields must match.
		/// </summary>
		public bool Equals(FOscState _cmp)
		{
			bool retval = true;

			if ((!m_Enabled) && (!_cmp.m_Enabled))
				retval = true;
			else
				retval = (m_Enabled == _cmp.m_Enabled) &&
					(m_Divider == _cmp.m_Divider) &&
					(m_OutputDivider == _cmp.m_OutputDivider) &&
					(m_Multiplier == _cmp.m_Multiplier);
			return retval;
		}
	}

	public class FSynthStateSi4133
	{
		public FOscState[] m_Osc;

		public FSynthStateSi4133(FOscState _osc0, FOscState _osc1)
		{
			m_Osc = new FOscState[2];
			// Both oscillators are required.
			if ((_osc0 == null) || (_osc1 == null))
				throw new ApplicationException("Null FOscState object in FSynthStateSi4133 constructor");
			
			m_Osc[0] = _osc0;
			m_Osc[1] = _osc1;
		}
	}

	public abstract class FBFSynth: CBUSFunctionalBlock, IFSynth
	{
		public IOscillator[] m_DOsc;
		protected int m_nK = 1;
		protected int m_nR;

		protected FSynthRole m_Role;

		protected int m_nN;

		public abstract void SetFSynthState(Object c);

		public FBFSynth(CBUSStation st, FSynthRole _rl): base(st)
		{
			m_Role = _rl;
			
		}

		public abstract FSynthType GetFSynthType();

		/// <summary>
		/// Both dividers reject zero or negative values; K starts at 1.
		/// </summary>
		public int DividerK
		{
			set 
			{
				if( value <= 0)
				throw new ApplicationException("Bad divider value: " + value);
				m_nK = value;
			}	
			get { return m_nK; }
		}

		public virtual int Divider
		{ 
			get { return m_nR; }

			set  
			{
				if (value <= 0)
					throw new ApplicationException("Bad divider value: " + value);
				m_nR = value;
			}
		}

		public override string GetInfo()
		{
			return string.Format("{0} / {1}", m_nN, m_nR);
		}

		/// <summary>
		/// A null from Data means the multiplier has no settings and throws, while station write
		/// failures are reported and return false. m_nN is stored before the check, so GetInfo
		/// shows the requested value either way.
		/// </summary>
		public virtual bool SetMulti(int multi)
		{
			m_nN = multi;
			int[] c = Data(m_nN);
			
			if (c == null)
				throw new Exception(string.Format("Illegal multiplyer requested for {0}: {1}",name(), m_nN));
			try
			{ SetCbus(name(), c); }
			
			catch (Exception e)
			{
				ModuleManager.ErrHandler.NotifyError(
					string.Format("SetFreq {0} error", Station.StationName),
					e,
					ErrorLevel.Error,
					ErrorLocation.Hardware,
					Station.StationAddress);

				return false;
			}
			return true;
		}

		public override string name()
		{ return Station.StationName + "_FSynth"; }

		/// <summary>
		/// Writes the converted words in order, and any failure restarts from the first word. With
		/// retry starting at 8, the ninth failure throws, wrapping the last error. p must have at
		/// least d.Length entries; the base ParamNumbers returns null, so callers of this path rely
		/// on a subclass override.
		/// </summary>
		public virtual void SetCbus(string name, int[] c)
		{
			int[] d = CBUSconv(c); // Now method
			int[] p = ParamNumbers;
			int a = d.Length;
			int retry = 8;
			while (true)
			{
				try
				{
					for (int i = 0; i < a; i++)
						Station.SetParam(name, p[i], d[i], 2);
				}
				catch (Exception e)
				{
					if (retry-- <= 0)
						throw new ApplicationException("Set frequency sequence failed", e);
					continue;
				}
				break;
			}
		}
		
		public abstract int[] Data(int N);
		public abstract int[] CBUSconv(int[] D);

		public virtual int[] ParamNumbers { get { return null; } }
	}
}
