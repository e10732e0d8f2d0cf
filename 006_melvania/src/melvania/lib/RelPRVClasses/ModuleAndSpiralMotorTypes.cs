namespace melvania.lib.RelPRVClasses {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class S3DYType : CommunicationModuleType {
        
        private XILINX_ConfigurationType xILINX_ConfigurationField;
        
        private double fcrystalField;
        
        /// <remarks/>
        public XILINX_ConfigurationType XILINX_Configuration {
            get {
                return this.xILINX_ConfigurationField;
            }
            set {
                this.xILINX_ConfigurationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double Fcrystal {
            get {
                return this.fcrystalField;
            }
            set {
                this.fcrystalField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public partial class S3DAType {
        
        private double cPERIODField;
        
        private bool cPERIODFieldSpecified;
        
        private string s3DABitFilePathField;
        
        private string s3DABoardVerField;
        
        private double s3DAFreq0Field;
        
        private bool s3DAFreq0FieldSpecified;
        
        private double s3DAFreq1Field;
        
        private bool s3DAFreq1FieldSpecified;
        
        private double s3DAFreq2Field;
        
        private bool s3DAFreq2FieldSpecified;
        
        private double fcrystalField;
        
        private int maxConvolutionLengthField;
        
        private bool maxConvolutionLengthFieldSpecified;
        
        private double maxConvolutionRatePerClockField;
        
        private bool maxConvolutionRatePerClockFieldSpecified;
        
        private int maxRefDividerField;
        
        private bool maxRefDividerFieldSpecified;
        
        private int minRefDividerField;
        
        private bool minRefDividerFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double CPERIOD {
            get {
                return this.cPERIODField;
            }
            set {
                this.cPERIODField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CPERIODSpecified {
            get {
                return this.cPERIODFieldSpecified;
            }
            set {
                this.cPERIODFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string S3DABitFilePath {
            get {
                return this.s3DABitFilePathField;
            }
            set {
                this.s3DABitFilePathField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string S3DABoardVer {
            get {
                return this.s3DABoardVerField;
            }
            set {
                this.s3DABoardVerField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double S3DAFreq0 {
            get {
                return this.s3DAFreq0Field;
            }
            set {
                this.s3DAFreq0Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool S3DAFreq0Specified {
            get {
                return this.s3DAFreq0FieldSpecified;
            }
            set {
                this.s3DAFreq0FieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double S3DAFreq1 {
            get {
                return this.s3DAFreq1Field;
            }
            set {
                this.s3DAFreq1Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool S3DAFreq1Specified {
            get {
                return this.s3DAFreq1FieldSpecified;
            }
            set {
                this.s3DAFreq1FieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double S3DAFreq2 {
            get {
                return this.s3DAFreq2Field;
            }
            set {
                this.s3DAFreq2Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool S3DAFreq2Specified {
            get {
                return this.s3DAFreq2FieldSpecified;
            }
            set {
                this.s3DAFreq2FieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double Fcrystal {
            get {
                return this.fcrystalField;
            }
            set {
                this.fcrystalField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MaxConvolutionLength {
            get {
                return this.maxConvolutionLengthField;
            }
            set {
                this.maxConvolutionLengthField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxConvolutionLengthSpecified {
            get {
                return this.maxConvolutionLengthFieldSpecified;
            }
            set {
                this.maxConvolutionLengthFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double MaxConvolutionRatePerClock {
            get {
                return this.maxConvolutionRatePerClockField;
            }
            set {
                this.maxConvolutionRatePerClockField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxConvolutionRatePerClockSpecified {
            get {
                return this.maxConvolutionRatePerClockFieldSpecified;
            }
            set {
                this.maxConvolutionRatePerClockFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MaxRefDivider {
            get {
                return this.maxRefDividerField;
            }
            set {
                this.maxRefDividerField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxRefDividerSpecified {
            get {
                return this.maxRefDividerFieldSpecified;
            }
            set {
                this.maxRefDividerFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MinRefDivider {
            get {
                return this.minRefDividerField;
            }
            set {
                this.minRefDividerField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MinRefDividerSpecified {
            get {
                return this.minRefDividerFieldSpecified;
            }
            set {
                this.minRefDividerFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public partial class SupportType {
        
        private int supportStartField;
        
        private bool supportStartFieldSpecified;
        
        private int supportEndField;
        
        private bool supportEndFieldSpecified;
        
        private bool encHaveSupportField;
        
        private bool encHaveSupportFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int SupportStart {
            get {
                return this.supportStartField;
            }
            set {
                this.supportStartField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SupportStartSpecified {
            get {
                return this.supportStartFieldSpecified;
            }
            set {
                this.supportStartFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int SupportEnd {
            get {
                return this.supportEndField;
            }
            set {
                this.supportEndField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SupportEndSpecified {
            get {
                return this.supportEndFieldSpecified;
            }
            set {
                this.supportEndFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool EncHaveSupport {
            get {
                return this.encHaveSupportField;
            }
            set {
                this.encHaveSupportField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EncHaveSupportSpecified {
            get {
                return this.encHaveSupportFieldSpecified;
            }
            set {
                this.encHaveSupportFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public partial class SpiralMotorParametersType {
        
        private int aCCELCFField;
        
        private bool aCCELCFFieldSpecified;
        
        private int aCCELVOLTAGEField;
        
        private bool aCCELVOLTAGEFieldSpecified;
        
        private int cOUNTLIMITField;
        
        private bool cOUNTLIMITFieldSpecified;
        
        private int mAXVOLTAGEField;
        
        private bool mAXVOLTAGEFieldSpecified;
        
        private int mINVOLTAGEField;
        
        private bool mINVOLTAGEFieldSpecified;
        
        private int pHASECORRSHIFTField;
        
        private bool pHASECORRSHIFTFieldSpecified;
        
        private int sAFEVOLTAGEField;
        
        private bool sAFEVOLTAGEFieldSpecified;
        
        private int sPEEDDECLINESHIFTField;
        
        private bool sPEEDDECLINESHIFTFieldSpecified;
        
        private int vOLTCORRSHIFTField;
        
        private bool vOLTCORRSHIFTFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ACCELCF {
            get {
                return this.aCCELCFField;
            }
            set {
                this.aCCELCFField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ACCELCFSpecified {
            get {
                return this.aCCELCFFieldSpecified;
            }
            set {
                this.aCCELCFFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ACCELVOLTAGE {
            get {
                return this.aCCELVOLTAGEField;
            }
            set {
                this.aCCELVOLTAGEField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ACCELVOLTAGESpecified {
            get {
                return this.aCCELVOLTAGEFieldSpecified;
            }
            set {
                this.aCCELVOLTAGEFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int COUNTLIMIT {
            get {
                return this.cOUNTLIMITField;
            }
            set {
                this.cOUNTLIMITField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool COUNTLIMITSpecified {
            get {
                return this.cOUNTLIMITFieldSpecified;
            }
            set {
                this.cOUNTLIMITFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MAXVOLTAGE {
            get {
                return this.mAXVOLTAGEField;
            }
            set {
                this.mAXVOLTAGEField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MAXVOLTAGESpecified {
            get {
                return this.mAXVOLTAGEFieldSpecified;
            }
            set {
                this.mAXVOLTAGEFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MINVOLTAGE {
            get {
                return this.mINVOLTAGEField;
            }
            set {
                this.mINVOLTAGEField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MINVOLTAGESpecified {
            get {
                return this.mINVOLTAGEFieldSpecified;
            }
            set {
                this.mINVOLTAGEFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PHASECORRSHIFT {
            get {
                return this.pHASECORRSHIFTField;
            }
            set {
                this.pHASECORRSHIFTField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PHASECORRSHIFTSpecified {
            get {
                return this.pHASECORRSHIFTFieldSpecified;
            }
            set {
                this.pHASECORRSHIFTFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int SAFEVOLTAGE {
            get {
                return this.sAFEVOLTAGEField;
            }
            set {
                this.sAFEVOLTAGEField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SAFEVOLTAGESpecified {
            get {
                return this.sAFEVOLTAGEFieldSpecified;
            }
            set {
                this.sAFEVOLTAGEFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int SPEEDDECLINESHIFT {
            get {
                return this.sPEEDDECLINESHIFTField;
            }
            set {
                this.sPEEDDECLINESHIFTField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SPEEDDECLINESHIFTSpecified {
            get {
                return this.sPEEDDECLINESHIFTFieldSpecified;
            }
            set {
                this.sPEEDDECLINESHIFTFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int VOLTCORRSHIFT {
            get {
                return this.vOLTCORRSHIFTField;
            }
            set {
                this.vOLTCORRSHIFTField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VOLTCORRSHIFTSpecified {
            get {
                return this.vOLTCORRSHIFTFieldSpecified;
            }
            set {
                this.vOLTCORRSHIFTFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public partial class SpiralMotor_Type {
        
        private SpiralMotorParametersType spiralMotor_ParametersField;
        
        private bool enabledField;
        
        private bool enabledFieldSpecified;
        
        private int hWModifyNField;
        
        private bool hWModifyNFieldSpecified;
        
        private string mODULE_DESCRField;
        
        private SpiralMotorRole roleField;
        
        private bool roleFieldSpecified;
        
        /// <remarks/>
        public SpiralMotorParametersType SpiralMotor_Parameters {
            get {
                return this.spiralMotor_ParametersField;
            }
            set {
                this.spiralMotor_ParametersField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Enabled {
            get {
                return this.enabledField;
            }
            set {
                this.enabledField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EnabledSpecified {
            get {
                return this.enabledFieldSpecified;
            }
            set {
                this.enabledFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int HWModifyN {
            get {
                return this.hWModifyNField;
            }
            set {
                this.hWModifyNField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HWModifyNSpecified {
            get {
                return this.hWModifyNFieldSpecified;
            }
            set {
                this.hWModifyNFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MODULE_DESCR {
            get {
                return this.mODULE_DESCRField;
            }
            set {
                this.mODULE_DESCRField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public SpiralMotorRole Role {
            get {
                return this.roleField;
            }
            set {
                this.roleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RoleSpecified {
            get {
                return this.roleFieldSpecified;
            }
            set {
                this.roleFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public partial class SpiralMotorsType {
        
        private SpiralMotor_Type spiralMotor_XField;
        
        private SpiralMotor_Type spiralMotor_YField;
        
        private int cENTERField;
        
        private bool cENTERFieldSpecified;
        
        private int cYCL_CFField;
        
        private bool cYCL_CFFieldSpecified;
        
        private int dELAYField;
        
        private bool dELAYFieldSpecified;
        
        private int mAX_ERRORField;
        
        private bool mAX_ERRORFieldSpecified;
        
        private int sPEEDField;
        
        private bool sPEEDFieldSpecified;
        
        /// <remarks/>
        public SpiralMotor_Type SpiralMotor_X {
            get {
                return this.spiralMotor_XField;
            }
            set {
                this.spiralMotor_XField = value;
            }
        }
        
        /// <remarks/>
        public SpiralMotor_Type SpiralMotor_Y {
            get {
                return this.spiralMotor_YField;
            }
            set {
                this.spiralMotor_YField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int CENTER {
            get {
                return this.cENTERField;
            }
            set {
                this.cENTERField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CENTERSpecified {
            get {
                return this.cENTERFieldSpecified;
            }
            set {
                this.cENTERFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int CYCL_CF {
            get {
                return this.cYCL_CFField;
            }
            set {
                this.cYCL_CFField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CYCL_CFSpecified {
            get {
                return this.cYCL_CFFieldSpecified;
            }
            set {
                this.cYCL_CFFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int DELAY {
            get {
                return this.dELAYField;
            }
            set {
                this.dELAYField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DELAYSpecified {
            get {
                return this.dELAYFieldSpecified;
            }
            set {
                this.dELAYFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MAX_ERROR {
            get {
                return this.mAX_ERRORField;
            }
            set {
                this.mAX_ERRORField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MAX_ERRORSpecified {
            get {
                return this.mAX_ERRORFieldSpecified;
            }
            set {
                this.mAX_ERRORFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int SPEED {
            get {
                return this.sPEEDField;
            }
            set {
                this.sPEEDField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SPEEDSpecified {
            get {
                return this.sPEEDFieldSpecified;
            }
            set {
                this.sPEEDFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public partial class TmlSetupType {
        
        private int tML_KDPField;
        
        private bool tML_KDPFieldSpecified;
        
        private int tML_KIPField;
        
        private bool tML_KIPFieldSpecified;
        
        private int tML_KPPField;
        
        private bool tML_KPPFieldSpecified;
        
        private int tML_SFTKDPField;
        
        private bool tML_SFTKDPFieldSpecified;
        
        private int tML_SFTKIPField;
        
        private bool tML_SFTKIPFieldSpecified;
        
        private int tML_SFTKPPField;
        
        private bool tML_SFTKPPFieldSpecified;
        
        private int tML_KDFPField;
        
        private bool tML_KDFPFieldSpecified;
        
        private int tML_SATPField;
        
        private bool tML_SATPFieldSpecified;
        
        private int tML_SATSField;
        
        private bool tML_SATSFieldSpecified;
        
        private int tML_IMAXPField;
        
        private bool tML_IMAXPFieldSpecified;
        
        private int tML_IMAXSField;
        
        private bool tML_IMAXSFieldSpecified;
        
        private int tML_POSOKLIMField;
        
        private bool tML_POSOKLIMFieldSpecified;
        
        private int tML_TONPOSOKField;
        
        private bool tML_TONPOSOKFieldSpecified;
        
        private int tML_IDRSTEPField;
        
        private bool tML_IDRSTEPFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TML_KDP {
            get {
                return this.tML_KDPField;
            }
            set {
                this.tML_KDPField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TML_KDPSpecified {
            get {
                return this.tML_KDPFieldSpecified;
            }
            set {
                this.tML_KDPFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TML_KIP {
            get {
                return this.tML_KIPField;
            }
            set {
                this.tML_KIPField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TML_KIPSpecified {
            get {
                return this.tML_KIPFieldSpecified;
            }
            set {
                this.tML_KIPFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TML_KPP {
            get {
                return this.tML_KPPField;
            }
            set {
                this.tML_KPPField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TML_KPPSpecified {
            get {
                return this.tML_KPPFieldSpecified;
            }
            set {
                this.tML_KPPFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TML_SFTKDP {
            get {
                return this.tML_SFTKDPField;
            }
            set {
                this.tML_SFTKDPField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TML_SFTKDPSpecified {
            get {
                return this.tML_SFTKDPFieldSpecified;
            }
            set {
                this.tML_SFTKDPFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TML_SFTKIP {
            get {
                return this.tML_SFTKIPField;
            }
            set {
                this.tML_SFTKIPField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TML_SFTKIPSpecified {
            get {
                return this.tML_SFTKIPFieldSpecified;
            }
            set {
                this.tML_SFTKIPFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TML_SFTKPP {
            get {
                return this.tML_SFTKPPField;
            }
            set {
                this.tML_SFTKPPField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TML_SFTKPPSpecified {
            get {
                return this.tML_SFTKPPFieldSpecified;
            }
            set {
                this.tML_SFTKPPFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TML_KDFP {
            get {
                return this.tML_KDFPField;
            }
            set {
                this.tML_KDFPField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TML_KDFPSpecified {
            get {
                return this.tML_KDFPFieldSpecified;
            }
            set {
                this.tML_KDFPFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TML_SATP {
            get {
                return this.tML_SATPField;
            }
            set {
                this.tML_SATPField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TML_SATPSpecified {
            get {
                return this.tML_SATPFieldSpecified;
            }
            set {
                this.tML_SATPFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TML_SATS {
            get {
                return this.tML_SATSField;
            }
            set {
                this.tML_SATSField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TML_SATSSpecified {
            get {
                return this.tML_SATSFieldSpecified;
            }
            set {
                this.tML_SATSFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TML_IMAXP {
            get {
                return this.tML_IMAXPField;
            }
            set {
                this.tML_IMAXPField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TML_IMAXPSpecified {
            get {
                return this.tML_IMAXPFieldSpecified;
            }
            set {
                this.tML_IMAXPFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TML_IMAXS {
            get {
                return this.tML_IMAXSField;
            }
            set {
                this.tML_IMAXSField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TML_IMAXSSpecified {
            get {
                return this.tML_IMAXSFieldSpecified;
            }
            set {
                this.tML_IMAXSFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TML_POSOKLIM {
            get {
                return this.tML_POSOKLIMField;
            }
            set {
                this.tML_POSOKLIMField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TML_POSOKLIMSpecified {
            get {
                return this.tML_POSOKLIMFieldSpecified;
            }
            set {
                this.tML_POSOKLIMFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TML_TONPOSOK {
            get {
                return this.tML_TONPOSOKField;
            }
            set {
                this.tML_TONPOSOKField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TML_TONPOSOKSpecified {
            get {
                return this.tML_TONPOSOKFieldSpecified;
            }
            set {
                this.tML_TONPOSOKFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TML_IDRSTEP {
            get {
                return this.tML_IDRSTEPField;
            }
            set {
                this.tML_IDRSTEPField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TML_IDRSTEPSpecified {
            get {
                return this.tML_IDRSTEPFieldSpecified;
            }
            set {
                this.tML_IDRSTEPFieldSpecified = value;
            }
        }
    }
}
