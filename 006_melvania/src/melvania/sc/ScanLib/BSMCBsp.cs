/*
 * Defines the pieces this station layer binds to CBUS hardware: a parameter whose converted value
 * is built from the low six bits of its raw value, an RF attenuator block that writes a code to
 * its station's "A" parameter, and power blocks. FBPower is the base power block: it has a fixed
 * Id, its activation calls do nothing, and it always reports active. FBPowerEx overrides these. It
 * switches its station on with half-second pauses around the activate call, switches it off in one
 * call, and reports active from the station status word.
 */
using System.Windows.Forms;
using melvania.lib;
using melvania.lib.HWEnv;

using melvania.sc.HWCore;
using melvania.sc.ScanStreaming;
using melvania.lib.Gen;

namespace melvania.sc.ScanLib
{
	public class CbusPrmRFA : CBUSHParameter
	{
		public int num;
		public int bits;
		public CbusPrmRFA(melvania.lib.Interfaces.CBUSParams _id,
			CBUSFunctionalBlock _fb, int number, int _bits)
			: base(_id, _fb)
		{
			ParameterOffset = number;
			bits = _bits;
		}

		public CbusPrmRFA(melvania.lib.Interfaces.CBUSParams _id,
			CBUSFunctionalBlock _fb, int number)
			: this(_id, _fb, number, 4)
		{
		}

		protected override int _ConvertValue() {
			// Only bits 0–5 of the raw value are used: for example, a raw 0x7F is masked to 0x3F
			// (63) before going to Hwutil.ReverseBits with a width of 6.
			return Hwutil.ReverseBits(_SValue & 0x3f, 6);
		}
	}

	public class FBRFAttenuator : CBUSFunctionalBlock, IRFAttenuator	{
		/// <summary>
		/// Port number passed at construction and kept for the life of the block.
		/// </summary>
		int		m_prmn;

		public FBRFAttenuator(CBUSStation st, int prmn) : base(st){
			FBlockSInitialized = true;
			m_prmn = prmn;
		}

		public override string Id
		{
			get {return Station.StationName + "_RFAttenuator";}
		}
		public override string name(){
			return "RFAttenuatorControl" + Station.StationName;
		}

		public void	SetAttenuationCode(int code){
			SetHParameter("A", code);
		}
		public int	GetAttenuationCode(){
			return 0;
		}
	}

	public class FBPower : CBUSFunctionalBlock
	{
		public FBPower(CBUSStation st) : base(st){
			FBlockSInitialized = true;
			// Sets this block's position in the initialization order.
			InitOrder = 30;
		}
		public override string name(){
			return "FBPower";
		}
		public override string Id
		{
			get{ return "BW58B"; }
		}
		public virtual void ActivateTml(){}
		public virtual void DeActivateTml(){}
		public virtual bool IsActive(){ return true; }
	}

	public class FBPowerEx : FBPower
	{
		public	FBPowerEx(CBUSStation st) : base(st)
			{
			}

		public override string name(){
			return "FBPowerEx";
		}

		public override string Id
		{
			get{ return string.Format("FBPowerEx.{0}", Station.name); }
		}
		public override void ActivateTml(){
			System.Threading.Thread.Sleep(500);
			Station.Activate(0, 0);
			System.Threading.Thread.Sleep(500);
			Env.WriteLine("FBPowerEX.ActivateTml()");
		}
		public override void DeActivateTml(){
			Station.Deactivate(0, 0);
		}
		public override bool IsActive(){
			int sta = Station.GetSTAT();
			// Active means a positive status with bit 0 set. A status of 3 gives true, 2 gives
			// false, and any negative status gives false even when odd.
			return (sta > 0  && (sta&0x1) != 0) ;
		}

	}
}
