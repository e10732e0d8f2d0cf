/*
 * Holds a project's processing parameters in one serializable object and saves it to a file or
 * loads it back, using either BinaryFormatter or XmlSerializer. MFProjectParams owns eight group
 * objects, and its constructor creates all of them. The point-cloud group and the mesh group each
 * appear twice as separate instances. Binary loading sends every type name through a nested binder
 * that only admits this assembly's types, primitives, enums, a few base types, arrays of these and
 * List<> of these. MFMakeScanParams keeps Copy, CopyTo and IsEqual over the same member list, so a
 * new member must be added to all three.
 */
using System;
using System.Collections.Generic;
using System.IO;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using melvania.lib.Xml;
using melvania.lib.Gen;

namespace melvania.processing.mflib.common
{
	/// classes to encapsulate parameters for GUI called MF in future ..
	[Serializable]
	public class MFProjectParams
	{
		/// <summary>
		/// Each group is exposed through a property with the same name minus the m_ prefix.
		/// XmlSerializer writes those public properties, while BinaryFormatter stores these
		/// protected fields directly.
		/// </summary>
		protected MFProjManagingParams m_prjParm;
		protected MFMakeScanParams m_msParm;
		protected MFFiltersParams m_filtParm;
		protected MFPointCloudParams m_pcParm;
		/// <summary>
		/// A second point-cloud group, kept as its own object of the same class rather than a copy
		/// of m_pcParm; m_mmExParm stands the same way to m_mmParm.
		/// </summary>
		protected MFPointCloudParams m_pcExParm;
		protected MFMakePictureParams m_mpParm;
		protected MFMakeMeshParams m_mmParm;
		protected MFMakeMeshParams m_mmExParm;

		/// restricts binary deserialization to parameter data types
		private sealed class ParamsBinder : SerializationBinder
		{
			/// <summary>
			/// Turns the assembly-qualified name into a type, or throws SerializationException.
			/// Deserialize then fails, and DeSerializeBinary catches the exception and returns
			/// null.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				// Passing false makes GetType return null instead of throwing for an unknown name,
				// so an unknown type reaches the same exception as a refused one.
				Type t = Type.GetType(typeName + ", " + assemblyName, false);
				if (t != null && IsAllowed(t)) return t;
				throw new SerializationException("Type is not allowed: " + typeName);
			}

			private static bool IsAllowed(Type t)
			{
				// An array is judged by its element type, recursively, so int[][] is admitted
				// through int.
				if (t.IsArray) return IsAllowed(t.GetElementType());
				if (t.IsGenericType)
				{
					// List<> is the only generic type accepted, and each type argument must pass
					// as well; for example, List<string> passes and Dictionary<string,int> fails.
					if (t.GetGenericTypeDefinition() != typeof(List<>)) return false;
					foreach (Type arg in t.GetGenericArguments())
						if (!IsAllowed(arg)) return false;
					return true;
				}
				// A non-generic type passes if it is declared in this assembly or is a primitive,
				// an enum, string, decimal or DateTime.
				return t.Assembly == typeof(MFProjectParams).Assembly
					|| t.IsPrimitive || t.IsEnum
					|| t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime);
			}
		}

		/// <summary>
		/// Writes the whole object graph, including all eight groups, to fn, replacing any existing
		/// file. Any exception is logged through LogWin and turned into false.
		/// </summary>
		public bool SerializeBinary(string fn)
		{
			try
			{
				Stream stream = File.Open(fn, FileMode.Create);
				BinaryFormatter bformatter = new BinaryFormatter();
				bformatter.Serialize(stream, this);
				stream.Close();
			}
			catch (Exception e) { LogWin.TraceError( e); return false; }
			return true;
		}

		/// <summary>
		/// Returns null when the file cannot be opened, a type is refused by the binder, or the
		/// root object is not an MFProjectParams (the as cast).
		/// </summary>
		public static MFProjectParams DeSerializeBinary(string fn)
		{
			MFProjectParams res = null;
			try
			{
				Stream stream = File.Open(fn, FileMode.Open);
				BinaryFormatter bformatter = new BinaryFormatter();
				// The binder has to be in place before Deserialize, because the formatter consults
				// it for each type name in the stream.
				bformatter.Binder = new ParamsBinder();
				res = bformatter.Deserialize(stream) as MFProjectParams;
				stream.Close();
			}
			catch (Exception e) { LogWin.TraceError( e); return res; }
			return res;
		}

		/// <summary>
		/// Serializes with the runtime type, so a derived instance is written with its own layout,
		/// while DeSerializeXml reads with typeof(MFProjectParams).
		/// </summary>
		public bool SerializeXml(string fn)
		{
			try
			{
				Stream stream = File.Open(fn, FileMode.Create);
				System.Xml.Serialization.XmlSerializer xser =
					new System.Xml.Serialization.XmlSerializer(this.GetType());
				xser.Serialize(stream, this);
				stream.Close();
			}
			catch (Exception e) { LogWin.TraceError( e); return false; }
			return true;
		}

		/// <summary>
		/// Returns null on any error, which is logged. XmlSerializer builds the object through the
		/// parameterless constructor, so a group missing from the file keeps the defaults set
		/// there.
		/// </summary>
		public static MFProjectParams DeSerializeXml(string fn)
		{
			MFProjectParams res = null;
			try
			{
				Stream stream = File.Open(fn, FileMode.Open);
				System.Xml.Serialization.XmlSerializer xser =
					new System.Xml.Serialization.XmlSerializer(typeof(MFProjectParams));
				res = xser.Deserialize(stream) as MFProjectParams;
				stream.Close();
			}
			catch (Exception e) { LogWin.TraceError( e); return res; }
			return res;
		}



		///
		/// ==========================
		public MFProjManagingParams prjParm
		{
			get { return m_prjParm; }
			set { m_prjParm = value; }
		}
		public MFMakeScanParams msParm
		{
			get { return m_msParm; }
			set { m_msParm = value; }
		}
		public MFFiltersParams filtParm
		{
			get { return m_filtParm; }
			set { m_filtParm = value; }
		}
		public MFPointCloudParams pcParm
		{
			get { return m_pcParm; }
			set { m_pcParm = value; }
		}
		public MFPointCloudParams pcExParm
		{
			get { return m_pcExParm; }
			set { m_pcExParm = value; }
		}
		public MFMakePictureParams mpParm
		{
			get { return m_mpParm; }
			set { m_mpParm = value; }
		}
		public MFMakeMeshParams mmParm
		{
			get { return m_mmParm; }
			set { m_mmParm = value; }
		}
		public MFMakeMeshParams mmExParm
		{
			get { return m_mmExParm; }
			set { m_mmExParm = value; }
		}

		/// <summary>
		/// Creates every group, so callers and the XML reader can dereference them without null
		/// checks; each group starts from its own field initializers.
		/// </summary>
		public MFProjectParams()
		{
			prjParm = new MFProjManagingParams();
			msParm = new MFMakeScanParams();
			filtParm = new MFFiltersParams();
			pcParm = new MFPointCloudParams();
			pcExParm = new MFPointCloudParams();
			mpParm = new MFMakePictureParams();
			mmParm = new MFMakeMeshParams();
			mmExParm = new MFMakeMeshParams();
		}
	}

	[Serializable]
	public class MFProjManagingParams
	{
		/// <summary>
		/// Defaults to true. Copy, CopyTo and IsEqual each handle only this one member.
		/// </summary>
		protected bool m_SaveResolvedPoints = true;

		public bool SaveResolvedPoints
		{
			get { return m_SaveResolvedPoints; }
			set { m_SaveResolvedPoints = value; }
		}

		public MFProjManagingParams Copy()
		{
			MFProjManagingParams res = new MFProjManagingParams();
			this.CopyTo(res);
			return res;
		}

		public void CopyTo(MFProjManagingParams res)
		{
			res.SaveResolvedPoints = SaveResolvedPoints;
		}

		/// <summary>
		/// Dereferences res, so res must not be null.
		/// </summary>
		public bool IsEqual(MFProjManagingParams res)
		{
			return res.SaveResolvedPoints == SaveResolvedPoints;
		}
	}

	[Serializable]
	public class MFMakeScanParams
	{
		/// <summary>
		/// These initializers are the defaults of a fresh group, for example Heuristic1D,
		/// DisparityLimit 0.5 and NWays 4. m_CorrectPasses starts at the enum value 0.
		/// </summary>
		protected MF_RU_Algorithm m_Algorithm = MF_RU_Algorithm.Heuristic1D;
		protected MF_RU_CorrectPasses m_CorrectPasses = 0;

		protected double m_CentralDistance = 0;
		protected double m_DisparityLimit = .5;
		protected int m_NWays = 4;				/// dynamic programming end edges length
		protected double m_CStepCoeff = 4;			/// cost parameters
		protected double m_JStepCoeff = 2;
		protected double m_CMaxCost = 1;
		protected int m_SmoothLF = 1;				/// flag to enforce final postprocess
		protected bool m_bUseMarkers = true;
		protected bool m_bUseXTalk = true;
		protected bool m_bUseOptXTalk = true;
		protected bool m_bUseAmpCorr = true;
		protected bool m_bUseDistCorr = true;
		protected bool m_bUseTempCorr = true;
		protected bool m_bUseGainCorr = true;

		// optimization algorithm
		public MF_RU_Algorithm Algorithm
		{
			get { return m_Algorithm; }
			set { m_Algorithm = value; }
		}
		// post correction algorithm
		public MF_RU_CorrectPasses CorrectPasses
		{
			get { return m_CorrectPasses; }
			set { m_CorrectPasses = value; }
		}
		/// disparity limit for heuristic1
		public double DisparityLimit
		{
			get { return m_DisparityLimit; }
			set { m_DisparityLimit = value; }
		}
		public double CentralDistance
		{
			get { return m_CentralDistance; }
			set { m_CentralDistance = value; }
		}
		// check jump-between points criterion in linear interpolation
		public int SmoothLF
		{
			get { return m_SmoothLF; }
			set { m_SmoothLF = value; }
		}
		//	Parameters for Dynamic Programming RU.
		public int NWays		/// dynamic programming end edges length
		{
			get { return m_NWays; }
			set { m_NWays = value; }
		}
		public double CStepCoeff	/// cost parameters
		{
			get { return m_CStepCoeff; }
			set { m_CStepCoeff = value; }
		}
		public double JStepCoeff
		{
			get { return m_JStepCoeff; }
			set { m_JStepCoeff = value; }
		}
		public double CMaxCost
		{
			get { return m_CMaxCost; }
			set { m_CMaxCost = value; }
		}
		//	use Markers
		public bool bUseMarkers
		{
			get { return m_bUseMarkers; }
			set { m_bUseMarkers = value; }
		}
		//	Corrections
		//	if true, correct crosstalk by transponder's model
		public bool bUseXTalk
		{
			get { return m_bUseXTalk; }
			set { m_bUseXTalk = value; }
		}
		//	if true, correct crosstalk by optical model
		public bool bUseOptXTalk
		{
			get { return m_bUseOptXTalk; }
			set { m_bUseOptXTalk = value; }
		}
		//	if true, correct amplitude
		public bool bUseAmpCorr
		{
			get { return m_bUseAmpCorr; }
			set { m_bUseAmpCorr = value; }
		}
		//	if true, use dist corrections
		public bool bUseDistCorr
		{
			get { return m_bUseDistCorr; }
			set { m_bUseDistCorr = value; }
		}
		//	if true, use temp corrections
		public bool bUseTempCorr
		{
			get { return m_bUseTempCorr; }
			set { m_bUseTempCorr = value; }
		}
		//	if true, use gain corrections
		public bool bUseGainCorr
		{
			get { return m_bUseGainCorr; }
			set { m_bUseGainCorr = value; }
		}
		//
		public MFMakeScanParams Copy()
		{
			// Starts from a fresh instance and then overwrites every member that CopyTo handles,
			// so the result matches this object on those members.
			MFMakeScanParams res = new MFMakeScanParams();
			this.CopyTo(res);
			return res;
		}

		/// <summary>
		/// Assigns each member through its property into an existing, non-null res, so res keeps
		/// its identity. No assignment depends on another, so their order does not matter.
		/// </summary>
		public void CopyTo(MFMakeScanParams res)
		{
			res.Algorithm = this.Algorithm;
			res.bUseAmpCorr = this.bUseAmpCorr;
			res.bUseDistCorr = this.bUseDistCorr;
			res.bUseGainCorr = this.bUseGainCorr;
			res.bUseMarkers = this.bUseMarkers;
			res.bUseOptXTalk = this.bUseOptXTalk;
			res.bUseTempCorr = this.bUseTempCorr;
			res.bUseXTalk = this.bUseXTalk;
			res.CorrectPasses = this.CorrectPasses;
			res.DisparityLimit = this.DisparityLimit;
			res.CentralDistance = this.CentralDistance;
			res.SmoothLF = this.SmoothLF;
			//
			res.CStepCoeff = this.CStepCoeff;
			res.JStepCoeff = this.JStepCoeff;
			res.CMaxCost = this.CMaxCost;
			res.NWays = this.NWays;
		}

		/// <summary>
		/// All members copied by CopyTo, including CStepCoeff, JStepCoeff, CMaxCost and NWays,
		/// are compared.
		/// </summary>
		public bool IsEqual(MFMakeScanParams res)
		{
			// Doubles are compared with ==, so values that differ only in their last bit, such as
			// 0.1+0.2 and 0.3, count as different.
			return 
				res.Algorithm == this.Algorithm &&
				res.bUseAmpCorr == this.bUseAmpCorr &&
				res.bUseDistCorr == this.bUseDistCorr &&
				res.bUseGainCorr == this.bUseGainCorr &&
				res.bUseMarkers == this.bUseMarkers &&
				res.bUseOptXTalk == this.bUseOptXTalk &&
				res.bUseTempCorr == this.bUseTempCorr &&
				res.bUseXTalk == this.bUseXTalk  &&
				res.CorrectPasses == this.CorrectPasses &&
				res.CentralDistance == this.CentralDistance && 
				res.SmoothLF == this.SmoothLF && 
				res.DisparityLimit == this.DisparityLimit &&
				res.CStepCoeff == this.CStepCoeff &&
				res.JStepCoeff == this.JStepCoeff &&
				res.CMaxCost == this.CMaxCost &&
				res.NWays == this.NWays ;
		}

	}


}
