/*
 * Gain blocks each hold a gain-code parameter and map codes to device bits through the subclass
 * IFGainBits. The parameter whose key ends in "A" is looked up among the block's registered
 * parameters on first use and then cached. SetGainCode and GetGainCode go through the block's
 * parameter accessors. The nested CbusPrmAMP rejects negative codes and calls back into its block
 * to encode the value before the station write.
 */
using System;


using melvania.lib;
using melvania.lib.Interfaces;
using melvania.lib.HWEnv;

using melvania.lib.Gen;


namespace melvania.sc.ScanLib
{
	public abstract class FBIFGain : CBUSFunctionalBlock, IIFGain
	{
		protected string m_suffix = "";

		public FBIFGain(CBUSStation st) :
			base(st)
		{
			FBlockSInitialized = true;
		}
		public abstract int IFGainBits(int v);

		public override string Id
		{ get { return Station.StationName + "_IFGain" + m_suffix; } }

		public override string name()
		{ return "IFGainControl" + Station.StationName; }


		string m_a; // Former "CBUS_P_S3DLGAIN_A";
		/// <summary>
		/// Takes the first registered key ending in "A", in enumeration order. If none matches, m_a
		/// stays null and the search repeats on every call.
		/// </summary>
		private void GetAName()
		{
			foreach (string s in HParameters.Keys)
				if (s.EndsWith("A"))
				{
					m_a = s;
					break;
				}	
		}
		public void SetGainCode(int code)
		{
			if (m_a == null)
				GetAName();
			CheckEnabled();
			SetHParameter(m_a, code);
		}
		
		public int GetGainCode()
		{
			if (m_a == null)
				GetAName();
			return GetHParameter(m_a);
		}


		/// <summary>
		/// CBUS Analog Amplifier
		/// </summary>
		public class CbusPrmAMP : CBUSHParameter
		{
			FBIFGain parentfb;
			/// <summary>
			/// The two-argument form uses station offset 7.
			/// </summary>
			public CbusPrmAMP(CBUSParams _id, FBIFGain _fb)
				: this(_id, _fb, 7)
			{ }
			public CbusPrmAMP(CBUSParams _id, FBIFGain _fb, int _offset)
				: base(_id, _fb)
			{
				parentfb = _fb;
				ParameterOffset = _offset;
			}

			protected override int _ConvertValue()
			{
				if (_SValue < 0)
					throw new Exception(FullName + ": Negative parameter values are not allowed: " + _SValue);

				return parentfb.IFGainBits(_SValue);
			}
		}
	}

	public class FBGain_2s: FBIFGain
	{
		public FBGain_2s(CBUSStation st) :
			base(st)
		{ }
		/// <summary>
		/// Keeps the low 4 bits: 0x1A gives 0x0A.
		/// </summary>
		public override int IFGainBits(int v)
		{ return (v & 0x0f); }
	}	
	
	public class FBGain_2b: FBIFGain
	{
		public FBGain_2b(CBUSStation st) :
			base(st)
		{ }

		public FBGain_2b(CBUSStation st, string _suff) : base(st) { m_suffix = _suff; }
		
		/// <summary>
		/// Keeps the low 2 bits: 7 gives 3.
		/// </summary>
		public override int IFGainBits(int v)
		{ return (v & 0x03); }
	}
	
	public class FBGain_6b : FBIFGain
	{
		public FBGain_6b(CBUSStation st) :
			base(st)
		{ }
		
		public FBGain_6b(CBUSStation st, string _suff) : base(st) { m_suffix = _suff; }

		/// <summary>
		/// Keeps the low 6 bits: 0x7F gives 0x3F.
		/// </summary>
		public override int IFGainBits(int v)
		{ return (v & 0x3F); }
	}
	
	public class FBGain_7b : FBIFGain
	{
		public FBGain_7b(CBUSStation st) : 
			base(st)
		{ }
		public FBGain_7b(CBUSStation st, string _suff) : base(st) { m_suffix = _suff; }
		/// <summary>
		/// Keeps the low 7 bits: 0xFF gives 0x7F.
		/// </summary>
		public override int IFGainBits(int v)
		{ return (v & 0x7F); }
	}

	public class FBGain_1 : FBIFGain
	{
		const int S3DL_EXT_ENB1 = (1 << 6);

		public FBGain_1(CBUSStation st) :
			base(st)
		{ }

		/// <summary>
		/// Shifts the 4-bit code left by one and sets bit 6. Code 5 gives 0x0A|0x40 = 0x4A; code
		/// 0x13 masks to 3 and gives 0x46.
		/// </summary>
		public override int IFGainBits(int k)
		{
			int d = 0;
			
			k &= 0x0f;
			d = k << 1 | S3DL_EXT_ENB1;

			return d;
		}
	}

	public class FBGainOld : FBIFGain
	{
		
		public FBGainOld(CBUSStation st) :
			base(st)
		{ }

		/// <summary>
		/// Moves code bits 1–3 up one place, keeps bit 0 and always sets bit 1. For code 5:
		/// 5&lt;&lt;1 = 0x0A, &amp;0x1C gives 0x08, then |1|2 gives 0x0B.
		/// </summary>
		public override int IFGainBits(int k)
		{
			int d = 0;
			
			k &= 0x0f;
			d = k << 1 & 0x1c | k & 0x01 | 0x02;

			return d;
		}
	}

}
