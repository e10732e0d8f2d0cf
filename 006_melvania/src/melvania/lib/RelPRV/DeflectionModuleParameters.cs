/*
 * Wraps the motor parameter records of the deflection system behind parameter interfaces.
 * TmlParameters serves the members common to every motor. TmlPanParameters and TmlMirrorParameters
 * add members of their derived record types by casting the shared m_pars field. Optional values
 * carry a Specified flag in the record, and when that flag is false the getters return a fixed
 * default instead. TmlPanParameters also turns TmlSetupType records into name/value tables that
 * hold only the values that are present.
 */
using melvania.lib.Gen;
using melvania.lib.Interfaces;
using melvania.lib.RelPRVClasses;
using System;
using System.Collections;
using System.Reflection;

namespace melvania.lib.RelPRV
{
	internal class TmlParameters : ITmlParameters
	{
		protected TmlMotorParametersType m_pars;

		internal TmlParameters(TmlMotorParametersType _ob)
		{
			m_pars = _ob;
		}

		public virtual double MaxSpeed { get { return m_pars.MaxSpeedSpecified ? m_pars.MaxSpeed : 0.01; } }

		public virtual bool HallEmulationPresent { get { return m_pars.HallEmulationPresent; } }

		public virtual int HallEmulationOffset { get { return m_pars.HallEmulationOffset; } }

		public virtual int HallEmulationCode { get { return m_pars.HallEmulationCode; } }

		public virtual bool HallEmulationCodePresent { get { return m_pars.HallEmulationCodeSpecified; } }

		public virtual double MinSpeed { get { return m_pars.MinSpeedSpecified ? m_pars.MinSpeed : 0.001; } }

		public virtual int EncoderCount { get { return m_pars.EncoderCount; } }

		/// <summary>
		/// Converts between enums by name: the record's value must have a same-named member in
		/// TmlTransportType or Enum.Parse throws; the int returned is that member's underlying
		/// value.
		/// </summary>
		public virtual int TmlTransport { get {return (int)Enum.Parse(typeof(TmlTransportType),m_pars.TmlTransport.ToString());} }

		public virtual int TmlPort { get { return m_pars.TmlPort; } }

		/// <summary>
		/// Constant values, not read from the record.
		/// </summary>
		public virtual bool UseMotionStatus { get { return false; } }

		public virtual int DebugMode { get { return 0; } }

		public virtual int TmlAxis { get { return m_pars.TmlAxis; } }

		public virtual double Acceleration { get { return m_pars.Acceleration; } }

		public virtual int ResetTime { get { return m_pars.ResetTimeSpecified ? m_pars.ResetTime : 4000; } }

		public virtual double EncoderDivider { get { return m_pars.EncoderDividerSpecified ? m_pars.EncoderDivider : 1.0; } }

		public virtual bool SecondaryEncoderEnabled { get { return m_pars.SecondaryEncoderEnabled; } }

		public virtual int XilDivider { get { return m_pars.XilDivider; } }

        public virtual double ParkingPosition { get { return m_pars.ParkingPositionSpecified ? m_pars.ParkingPosition : 0; } }
        /// <summary>
        /// Lets callers tell an explicit parking position of 0 from the 0 default above.
        /// </summary>
        public virtual bool ParkingPositionSpecified { get { return m_pars.ParkingPositionSpecified; } }
    }


	internal class TmlPanParameters : TmlParameters, ITmlPanParameters
	{
		internal TmlPanParameters(TmlMotor_1_ParametersType _ob) : base(_ob) { }

		/// <summary>
		/// The cast holds because the constructor accepts only TmlMotor_1_ParametersType.
		/// </summary>
		internal TmlMotor_1_ParametersType pars { get { return (TmlMotor_1_ParametersType)this.m_pars; } }


		/// <summary>
		/// Pan defaults when a value is unspecified: RotationAccuracy 10, ReturnSpeed 0.5,
		/// TargetingSpeed 0.01, GearBox 1, TimeCorr 0.6 and CompletePass false.
		/// </summary>
		public virtual int RotationAccuracy { get { return pars.RotationAccuracySpecified ? pars.RotationAccuracy : 10; } }

        public virtual double ReturnSpeed { get { return pars.ReturnSpeedSpecified ? pars.ReturnSpeed : 0.5; } }

        public virtual double VelocityFactor { get { return pars.VelocityFactor; } }

        public virtual double TargetingSpeed { get { return pars.TargetingSpeedSpecified ? pars.TargetingSpeed : 0.01; } }

		public virtual int GearBox { get { return pars.GearBoxSpecified ? pars.GearBox : 1; } }

		public virtual int InputAxisEncoderCount { get { return pars.InputAxisEncoderCount; } }
		public virtual bool InputAxisEncoderCountSpecified { get { return pars.InputAxisEncoderCountSpecified; } }


		public virtual Hashtable TmlSetup { get { return _TmlSetup(pars.TmlSetup); } }
		public virtual Hashtable TmlSetupPos { get { return _TmlSetup(pars.TmlSetupPos); } }
		public virtual Hashtable TmlSetupWork { get { return _TmlSetup(pars.TmlSetupWork); } }

		/// <summary>
		/// Builds a table of the record's public properties by name, then drops each value whose
		/// "...Specified" partner is false; the Specified properties themselves never appear.
		/// Example: Speed=5 with SpeedSpecified=false, plus Gain=2 with no partner, gives a table
		/// holding only Gain=2. A null record gives null.
		/// </summary>
		public virtual Hashtable _TmlSetup(TmlSetupType ts)
		{
			if (ts == null) return null;
			Hashtable h = new Hashtable();
			Hashtable he = new Hashtable();
			string spec = "Specified"; int specd = spec.Length;
			PropertyInfo[] pis = ts.GetType().GetProperties();
			foreach (PropertyInfo pi in pis)
			{
				string name = pi.Name;
				object value = pi.GetValue(ts, null);
				// Strips the 9-character suffix, so "SpeedSpecified" stores its flag under
				// "Speed", the key it controls.
				if (name.EndsWith(spec)) he.Add(name.Substring(0, name.Length - specd), value);
				else h.Add(name, value);
			}
			foreach (DictionaryEntry de in he)
				if (!((bool)de.Value)) h.Remove(de.Key);
			return h;
		}


		public virtual double TimeCorr { get { return pars.TimeCorrSpecified ? pars.TimeCorr : 0.6; } }

        public virtual bool CompletePass { get { return pars.CompletePassSpecified ? pars.CompletePass : false; } }
    }


	internal class TmlMirrorParameters : TmlParameters, ITmlMirrorParameters
	{
		internal TmlMotor_ParametersType pars { get { return (TmlMotor_ParametersType)m_pars; } }

		internal TmlMirrorParameters(TmlMotor_ParametersType _ob) : base(_ob) { }

		/// <summary>
		/// Without the ChkMirrorZero flag, index mark capture is off; without the MirrorDown flag,
		/// the mirror counts as down.
		/// </summary>
		public virtual bool UseIndexMarkCapture { get { return pars.ChkMirrorZeroSpecified ? pars.ChkMirrorZero : false; } }

        public virtual bool bMirrorDown { get { return pars.MirrorDownSpecified? pars.MirrorDown:true; } }


    }


}
