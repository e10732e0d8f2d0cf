using System;
using System.Xml.Serialization;
using melvania.processing.types;
using melvania.processing.util;

namespace melvania.processing.mflib
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
	public class FiltersParametersVersion
	{
		private int majorField;
		private bool majorFieldSpecified;
		private int minorField;
		private bool minorFieldSpecified;

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public int Major
		{
			get
			{
				return this.majorField;
			}
			set
			{
				this.majorField = value;
			}
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool MajorSpecified
		{
			get
			{
				return this.majorFieldSpecified;
			}
			set
			{
				this.majorFieldSpecified = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public int Minor
		{
			get
			{
				return this.minorField;
			}
			set
			{
				this.minorField = value;
			}
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool MinorSpecified
		{
			get
			{
				return this.minorFieldSpecified;
			}
			set
			{
				this.minorFieldSpecified = value;
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class FiltersType
	{
		private int aMaxField;

		private int aMinField;

		private int dMaxField;

		private int dMinField;

		private double gapWidthField;

		private double minAreaField;

		private double incidenceAngleField;

		private bool wideCracksField;

		private bool bUseAMaxField;

		private bool bUseAMinField;

		private bool bUseDMaxField;

		private bool bUseDMinField;

		private bool bUseGapsField;

		private bool bUseCtrDataField;

		private bool bUseInsDataField;

		private bool bUseMinAreaField;

		private bool bUseIncAngleField;

		private bool bUseContrAmpField;

		private bool bUseWideCracksField;

		public FiltersType()
		{
			this.aMaxField = 20000;
			this.aMinField = 100;
			this.dMaxField = 1000000000;
			this.dMinField = 0;
			this.gapWidthField = 1D;
			this.minAreaField = 20D;
			this.incidenceAngleField = 5D;
			this.wideCracksField = false;
			this.bUseAMaxField = false;
			this.bUseAMinField = true;
			this.bUseDMaxField = false;
			this.bUseDMinField = false;
			this.bUseGapsField = false;
			this.bUseCtrDataField = false;
			this.bUseInsDataField = false;
			this.bUseMinAreaField = true;
			this.bUseIncAngleField = false;
			this.bUseContrAmpField = false;
			this.bUseWideCracksField = false;
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(20000)]
		public int AMax
		{
			get
			{
				return this.aMaxField;
			}
			set
			{
				this.aMaxField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(100)]
		public int AMin
		{
			get
			{
				return this.aMinField;
			}
			set
			{
				this.aMinField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(1000000000)]
		public int DMax
		{
			get
			{
				return this.dMaxField;
			}
			set
			{
				this.dMaxField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(0)]
		public int DMin
		{
			get
			{
				return this.dMinField;
			}
			set
			{
				this.dMinField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(1D)]
		public double GapWidth
		{
			get
			{
				return this.gapWidthField;
			}
			set
			{
				this.gapWidthField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(20D)]
		public double MinArea
		{
			get
			{
				return this.minAreaField;
			}
			set
			{
				this.minAreaField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(5D)]
		public double IncidenceAngle
		{
			get
			{
				return this.incidenceAngleField;
			}
			set
			{
				this.incidenceAngleField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(false)]
		public bool WideCracks
		{
			get
			{
				return this.wideCracksField;
			}
			set
			{
				this.wideCracksField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(false)]
		public bool bUseAMax
		{
			get
			{
				return this.bUseAMaxField;
			}
			set
			{
				this.bUseAMaxField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(true)]
		public bool bUseAMin
		{
			get
			{
				return this.bUseAMinField;
			}
			set
			{
				this.bUseAMinField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(false)]
		public bool bUseDMax
		{
			get
			{
				return this.bUseDMaxField;
			}
			set
			{
				this.bUseDMaxField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(false)]
		public bool bUseDMin
		{
			get
			{
				return this.bUseDMinField;
			}
			set
			{
				this.bUseDMinField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(false)]
		public bool bUseGaps
		{
			get
			{
				return this.bUseGapsField;
			}
			set
			{
				this.bUseGapsField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(false)]
		public bool bUseCtrData
		{
			get
			{
				return this.bUseCtrDataField;
			}
			set
			{
				this.bUseCtrDataField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(false)]
		public bool bUseInsData
		{
			get
			{
				return this.bUseInsDataField;
			}
			set
			{
				this.bUseInsDataField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(true)]
		public bool bUseMinArea
		{
			get
			{
				return this.bUseMinAreaField;
			}
			set
			{
				this.bUseMinAreaField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(false)]
		public bool bUseIncAngle
		{
			get
			{
				return this.bUseIncAngleField;
			}
			set
			{
				this.bUseIncAngleField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(false)]
		public bool bUseContrAmp
		{
			get
			{
				return this.bUseContrAmpField;
			}
			set
			{
				this.bUseContrAmpField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(false)]
		public bool bUseWideCracks
		{
			get
			{
				return this.bUseWideCracksField;
			}
			set
			{
				this.bUseWideCracksField = value;
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class ScanPicCSType
	{

		private int x0Field;

		private int y0Field;

		private int nxField;

		private int nyField;

		private int nX0Field;

		private int nX1Field;

		private double dxField;

		private double dyField;

		private int xH1Field;

		private int dirField;

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public int x0
		{
			get
			{
				return this.x0Field;
			}
			set
			{
				this.x0Field = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public int y0
		{
			get
			{
				return this.y0Field;
			}
			set
			{
				this.y0Field = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public int NX
		{
			get
			{
				return this.nxField;
			}
			set
			{
				this.nxField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public int NY
		{
			get
			{
				return this.nyField;
			}
			set
			{
				this.nyField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public int NX0
		{
			get
			{
				return this.nX0Field;
			}
			set
			{
				this.nX0Field = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public int NX1
		{
			get
			{
				return this.nX1Field;
			}
			set
			{
				this.nX1Field = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public double dx
		{
			get
			{
				return this.dxField;
			}
			set
			{
				this.dxField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public double dy
		{
			get
			{
				return this.dyField;
			}
			set
			{
				this.dyField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public int XH1
		{
			get
			{
				return this.xH1Field;
			}
			set
			{
				this.xH1Field = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public int dir
		{
			get
			{
				return this.dirField;
			}
			set
			{
				this.dirField = value;
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class SavedRSPadCSType
	{

		private ScanPicCSType savedCSField;

		private bool qSavedField;

		private bool qReadyField;

		private string fileNameField;

		public ScanPicCSType SavedCS
		{
			get
			{
				return this.savedCSField;
			}
			set
			{
				this.savedCSField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public bool qSaved
		{
			get
			{
				return this.qSavedField;
			}
			set
			{
				this.qSavedField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public bool qReady
		{
			get
			{
				return this.qReadyField;
			}
			set
			{
				this.qReadyField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string FileName
		{
			get
			{
				return this.fileNameField;
			}
			set
			{
				this.fileNameField = value;
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class MakePictureType
	{

		private int maxNPointsField;

		private double dxField;

		private bool adjustAmplField;

		public MakePictureType()
		{
			this.maxNPointsField = 50000000;
			this.dxField = 600000D;
			this.adjustAmplField = false;
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(50000000)]
		public int MaxNPoints
		{
			get
			{
				return this.maxNPointsField;
			}
			set
			{
				this.maxNPointsField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(600000D)]
		public double DX
		{
			get
			{
				return this.dxField;
			}
			set
			{
				this.dxField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(false)]
		public bool AdjustAmpl
		{
			get
			{
				return this.adjustAmplField;
			}
			set
			{
				this.adjustAmplField = value;
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class MFPictureType
	{

		private MakePictureType parmField;

		private SavedRSPadCSType resultField;

		public MakePictureType Parm
		{
			get
			{
				return this.parmField;
			}
			set
			{
				this.parmField = value;
			}
		}

		public SavedRSPadCSType Result
		{
			get
			{
				return this.resultField;
			}
			set
			{
				this.resultField = value;
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class PointCloudType
	{

		private int maxNPointsField;

		private bool adjustAmplField;

		private int maxAmplField;

		private int ptbResolutionField;

		private double percentField;

		private double aspectField;

		private int hRateField;

		private int horSparseField;

		private string fTypeField;

		private double unitsField;

		private bool zUpField;

		private int orientField;

		private bool vOnGridField;

		public PointCloudType()
		{
			this.maxNPointsField = 2147483647;
			this.adjustAmplField = false;
			this.maxAmplField = 20000;
			this.ptbResolutionField = 25;
			this.percentField = 0.1;
			this.aspectField = 1D;
			this.hRateField = 1;
			this.horSparseField = 1;
			this.fTypeField = "ptb";
			this.unitsField = 1D;
			this.zUpField = false;
			this.orientField = 66;
			this.vOnGridField = false;
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(2147483647)]
		public int MaxNPoints
		{
			get
			{
				return this.maxNPointsField;
			}
			set
			{
				this.maxNPointsField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(false)]
		public bool AdjustAmpl
		{
			get
			{
				return this.adjustAmplField;
			}
			set
			{
				this.adjustAmplField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(20000)]
		public int MaxAmpl
		{
			get
			{
				return this.maxAmplField;
			}
			set
			{
				this.maxAmplField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(25)]
		public int PtbResolution
		{
			get
			{
				return this.ptbResolutionField;
			}
			set
			{
				this.ptbResolutionField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(0.1D)]
		public double Percent
		{
			get
			{
				return this.percentField;
			}
			set
			{
				this.percentField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(1D)]
		public double Aspect
		{
			get
			{
				return this.aspectField;
			}
			set
			{
				this.aspectField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(1)]
		public int HRate
		{
			get
			{
				return this.hRateField;
			}
			set
			{
				this.hRateField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(1)]
		public int HorSparse
		{
			get
			{
				return this.horSparseField;
			}
			set
			{
				this.horSparseField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute("ptb")]
		public string FType
		{
			get
			{
				return this.fTypeField;
			}
			set
			{
				this.fTypeField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(1D)]
		public double Units
		{
			get
			{
				return this.unitsField;
			}
			set
			{
				this.unitsField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(false)]
		public bool ZUp
		{
			get
			{
				return this.zUpField;
			}
			set
			{
				this.zUpField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(66)]
		public int Orient
		{
			get
			{
				return this.orientField;
			}
			set
			{
				this.orientField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(false)]
		public bool VOnGrid
		{
			get
			{
				return this.vOnGridField;
			}
			set
			{
				this.vOnGridField = value;
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class MFSubsceneType
	{
		private FiltersType parmField;

		private ScanPicCSType userCSField;

		private ScanPicCSType expressCSField;

		private MFPictureType pictureField;

		private MFCloudType cloudField;

		private MFCloudType cloudExField;

		private string userMaskFNameField;

		private string expressMaskFNameField;

		private int nAreasField;

		private string anglesField;

		private string areasBackRefField;

		public FiltersType Parm
		{
			get
			{
				return this.parmField;
			}
			set
			{
				this.parmField = value;
			}
		}

		public ScanPicCSType UserCS
		{
			get
			{
				return this.userCSField;
			}
			set
			{
				this.userCSField = value;
			}
		}

		public ScanPicCSType ExpressCS
		{
			get
			{
				return this.expressCSField;
			}
			set
			{
				this.expressCSField = value;
			}
		}

		public MFPictureType Picture
		{
			get
			{
				return this.pictureField;
			}
			set
			{
				this.pictureField = value;
			}
		}

		public MFCloudType Cloud
		{
			get
			{
				return this.cloudField;
			}
			set
			{
				this.cloudField = value;
			}
		}

		public MFCloudType CloudEx
		{
			get
			{
				return this.cloudExField;
			}
			set
			{
				this.cloudExField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string UserMaskFName
		{
			get
			{
				return this.userMaskFNameField;
			}
			set
			{
				this.userMaskFNameField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string ExpressMaskFName
		{
			get
			{
				return this.expressMaskFNameField;
			}
			set
			{
				this.expressMaskFNameField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public int NAreas
		{
			get
			{
				return this.nAreasField;
			}
			set
			{
				this.nAreasField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string Angles
		{
			get
			{
				return this.anglesField;
			}
			set
			{
				this.anglesField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string AreasBackRef
		{
			get
			{
				return this.areasBackRefField;
			}
			set
			{
				this.areasBackRefField = value;
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class MakeScanType
	{
		private RU_Algorithm algorithmField;

		private RU_CorrectPasses correctPassesField;

		private double disparityLimitField;

		private int nWaysField;

		private int nOldWaysField;

		private double cStepCoeffField;

		private double jStepCoeffField;

		private double cMaxCostField;

		private int smoothLFField;

		private bool bUseMarkersField;

		private bool bUseXTalkField;

		private bool bUseOptXTalkField;

		private bool bUseAmpCorrField;

		private bool bUseDistCorrField;

		private bool bUseTempCorrField;

		private bool bUseGainCorrField;

		private double centralDistanceField;

		public MakeScanType()
		{
			this.algorithmField = RU_Algorithm.Heuristic1D;
			this.correctPassesField = RU_CorrectPasses.None;
			this.disparityLimitField = 0.5D;
			this.nWaysField = 4;
			this.nOldWaysField = 2;
			this.cStepCoeffField = 4D;
			this.jStepCoeffField = 0.2D;
			this.cMaxCostField = 1D;
			this.smoothLFField = 1;
			this.bUseMarkersField = true;
			this.bUseXTalkField = true;
			this.bUseOptXTalkField = true;
			this.bUseAmpCorrField = true;
			this.bUseDistCorrField = true;
			this.bUseTempCorrField = true;
			this.bUseGainCorrField = true;
			this.centralDistanceField = 1000000D;
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(RU_Algorithm.Heuristic1D)]
		public RU_Algorithm Algorithm
		{
			get
			{
				return this.algorithmField;
			}
			set
			{
				this.algorithmField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(RU_CorrectPasses.None)]
		public RU_CorrectPasses CorrectPasses
		{
			get
			{
				return this.correctPassesField;
			}
			set
			{
				this.correctPassesField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(0.5D)]
		public double DisparityLimit
		{
			get
			{
				return this.disparityLimitField;
			}
			set
			{
				this.disparityLimitField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(4)]
		public int NWays
		{
			get
			{
				return this.nWaysField;
			}
			set
			{
				this.nWaysField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(2)]
		public int NOldWays
		{
			get
			{
				return this.nOldWaysField;
			}
			set
			{
				this.nOldWaysField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(4D)]
		public double CStepCoeff
		{
			get
			{
				return this.cStepCoeffField;
			}
			set
			{
				this.cStepCoeffField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(0.2D)]
		public double JStepCoeff
		{
			get
			{
				return this.jStepCoeffField;
			}
			set
			{
				this.jStepCoeffField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(1D)]
		public double CMaxCost
		{
			get
			{
				return this.cMaxCostField;
			}
			set
			{
				this.cMaxCostField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(1)]
		public int SmoothLF
		{
			get
			{
				return this.smoothLFField;
			}
			set
			{
				this.smoothLFField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(true)]
		public bool bUseMarkers
		{
			get
			{
				return this.bUseMarkersField;
			}
			set
			{
				this.bUseMarkersField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(true)]
		public bool bUseXTalk
		{
			get
			{
				return this.bUseXTalkField;
			}
			set
			{
				this.bUseXTalkField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(true)]
		public bool bUseOptXTalk
		{
			get
			{
				return this.bUseOptXTalkField;
			}
			set
			{
				this.bUseOptXTalkField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(true)]
		public bool bUseAmpCorr
		{
			get
			{
				return this.bUseAmpCorrField;
			}
			set
			{
				this.bUseAmpCorrField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(true)]
		public bool bUseDistCorr
		{
			get
			{
				return this.bUseDistCorrField;
			}
			set
			{
				this.bUseDistCorrField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(true)]
		public bool bUseTempCorr
		{
			get
			{
				return this.bUseTempCorrField;
			}
			set
			{
				this.bUseTempCorrField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(true)]
		public bool bUseGainCorr
		{
			get
			{
				return this.bUseGainCorrField;
			}
			set
			{
				this.bUseGainCorrField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(1000000D)]
		public double CentralDistance
		{
			get
			{
				return this.centralDistanceField;
			}
			set
			{
				this.centralDistanceField = value;
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class MFSceneType
	{
		private MakeScanType parmField;

		private string[] resolvedPointsField;

		private MFSubsceneType subsceneField;

		private int nAreasField;

		private string anglesField;

		private double vResField;

		public MakeScanType Parm
		{
			get
			{
				return this.parmField;
			}
			set
			{
				this.parmField = value;
			}
		}

		[System.Xml.Serialization.XmlElementAttribute("ResolvedPoints")]
		public string[] ResolvedPoints
		{
			get
			{
				return this.resolvedPointsField;
			}
			set
			{
				this.resolvedPointsField = value;
			}
		}

		public MFSubsceneType Subscene
		{
			get
			{
				return this.subsceneField;
			}
			set
			{
				this.subsceneField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public int NAreas
		{
			get
			{
				return this.nAreasField;
			}
			set
			{
				this.nAreasField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string Angles
		{
			get
			{
				return this.anglesField;
			}
			set
			{
				this.anglesField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public double VRes
		{
			get
			{
				return this.vResField;
			}
			set
			{
				this.vResField = value;
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class MakeMeshType
	{
		private bool useSubsamplingField;

		private double meshResolutionField;

		private int maxNPointsField;

		private double joinHeightField;

		private bool useJoinAmpField;

		private double joinAmpCfField;

		private int nJoinLevelsField;

		private double edgeLimitField;

		private double incAngleLimitField;

		private double dDistLimitField;

		public MakeMeshType()
		{
			this.useSubsamplingField = true;
			this.meshResolutionField = 1000000D;
			this.maxNPointsField = 1000000;
			this.joinHeightField = 10D;
			this.useJoinAmpField = false;
			this.joinAmpCfField = 0.1D;
			this.nJoinLevelsField = 5;
			this.edgeLimitField = 100000D;
			this.incAngleLimitField = 55000000D;
			this.dDistLimitField = 80000D;
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(true)]
		public bool UseSubsampling
		{
			get
			{
				return this.useSubsamplingField;
			}
			set
			{
				this.useSubsamplingField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(1000000D)]
		public double MeshResolution
		{
			get
			{
				return this.meshResolutionField;
			}
			set
			{
				this.meshResolutionField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(1000000)]
		public int MaxNPoints
		{
			get
			{
				return this.maxNPointsField;
			}
			set
			{
				this.maxNPointsField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(10D)]
		public double JoinHeight
		{
			get
			{
				return this.joinHeightField;
			}
			set
			{
				this.joinHeightField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(false)]
		public bool UseJoinAmp
		{
			get
			{
				return this.useJoinAmpField;
			}
			set
			{
				this.useJoinAmpField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(0.1D)]
		public double JoinAmpCf
		{
			get
			{
				return this.joinAmpCfField;
			}
			set
			{
				this.joinAmpCfField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(5)]
		public int NJoinLevels
		{
			get
			{
				return this.nJoinLevelsField;
			}
			set
			{
				this.nJoinLevelsField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(100000D)]
		public double EdgeLimit
		{
			get
			{
				return this.edgeLimitField;
			}
			set
			{
				this.edgeLimitField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(55000000D)]
		public double IncAngleLimit
		{
			get
			{
				return this.incAngleLimitField;
			}
			set
			{
				this.incAngleLimitField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(80000D)]
		public double DDistLimit
		{
			get
			{
				return this.dDistLimitField;
			}
			set
			{
				this.dDistLimitField = value;
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class ScanHeadType
	{

		private string configNameField;

		private string scannerIdField;

		private string fOVField;

		private string hDensField;

		private string vDensField;

		private string freqRatioField;

		private string angleStartField;

		private string angleEndField;

		private string fullScanField;

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string ConfigName
		{
			get
			{
				return this.configNameField;
			}
			set
			{
				this.configNameField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string ScannerId
		{
			get
			{
				return this.scannerIdField;
			}
			set
			{
				this.scannerIdField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string FOV
		{
			get
			{
				return this.fOVField;
			}
			set
			{
				this.fOVField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string HDens
		{
			get
			{
				return this.hDensField;
			}
			set
			{
				this.hDensField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string VDens
		{
			get
			{
				return this.vDensField;
			}
			set
			{
				this.vDensField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string FreqRatio
		{
			get
			{
				return this.freqRatioField;
			}
			set
			{
				this.freqRatioField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string AngleStart
		{
			get
			{
				return this.angleStartField;
			}
			set
			{
				this.angleStartField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string AngleEnd
		{
			get
			{
				return this.angleEndField;
			}
			set
			{
				this.angleEndField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string FullScan
		{
			get
			{
				return this.fullScanField;
			}
			set
			{
				this.fullScanField = value;
			}
		}
	}
}
namespace melvania.processing.mflib.common
{
	public class DynamicByteArray
	{
		byte [] m_arr;
		int len;
		int initlen;
		
		public DynamicByteArray(int _init)
		{
			initlen	= _init;
		}
		
		public byte [] getArray(int l)
		{
			if( l <= len )
				return m_arr;

			len = Math.Max(l,initlen);
			m_arr = new byte[len];
			
			return m_arr;
		}

		public byte [] Realloc(int l)
		{
			if( l <= len ) 	return m_arr;

			byte [] a = new byte[l];

			for(int i = 0; i < len; ++i )  a[i] = m_arr[i];

			m_arr = a;
			len = l;
			
			return m_arr;
		}

		public int Length { get { return len; } }
	}; 

	public class DynamicIntArray
	{
		int [] m_arr;
		int len;
		int initlen;
		
		public DynamicIntArray(int _init)
		{
			initlen	= _init;
		}
		
		public int [] getArray(int l)
		{
			if( l <= len )
				return m_arr;

			len = Math.Max(l,initlen);
			m_arr = new int[len];
			
			return m_arr;
		}

		public int [] Realloc(int l)
		{
			if( l <= len ) 	return m_arr;

			int [] a = new int[l];

			for(int i = 0; i < len; ++i )  a[i] = m_arr[i];

			m_arr = a;
			len = l;
			
			return m_arr;
		}

		public int Length { get { return len; } }
	}; 
}
