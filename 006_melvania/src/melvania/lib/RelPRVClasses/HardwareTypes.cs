namespace melvania.lib.RelPRVClasses {
    using System.Xml.Serialization;
    
    // Written in the form xsd gives, from the members the parameter-file readers use.
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BY73Type))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BY73BType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BY73CType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BY73HType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BY74AType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(S3DYType))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class CommunicationModuleType {
        
        private ModuleNameType mODULE_IDField;
        
        private bool mODULE_IDFieldSpecified;
        
        private int mODULE_SNField;
        
        private string boardVerField;
        
        private int maintCodeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ModuleNameType MODULE_ID {
            get {
                return this.mODULE_IDField;
            }
            set {
                this.mODULE_IDField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MODULE_IDSpecified {
            get {
                return this.mODULE_IDFieldSpecified;
            }
            set {
                this.mODULE_IDFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MODULE_SN {
            get {
                return this.mODULE_SNField;
            }
            set {
                this.mODULE_SNField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string BoardVer {
            get {
                return this.boardVerField;
            }
            set {
                this.boardVerField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MaintCode {
            get {
                return this.maintCodeField;
            }
            set {
                this.maintCodeField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class BY73Type : CommunicationModuleType {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class BY73BType : CommunicationModuleType {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class BY73CType : CommunicationModuleType {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class BY73HType : CommunicationModuleType {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class BY74AType : CommunicationModuleType {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class XILINX_ConfigurationType {
        
        private string xilConvField;
        
        private string xilDumpField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string XilConv {
            get {
                return this.xilConvField;
            }
            set {
                this.xilConvField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string XilDump {
            get {
                return this.xilDumpField;
            }
            set {
                this.xilDumpField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class BA83Type {
        
        private int mODULE_SNField;
        
        private string boardVerField;
        
        private string xilConvField;
        
        private string xilDumpField;
        
        private double fcrystalField;
        
        private string convolutionModeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MODULE_SN {
            get {
                return this.mODULE_SNField;
            }
            set {
                this.mODULE_SNField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string BoardVer {
            get {
                return this.boardVerField;
            }
            set {
                this.boardVerField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string XilConv {
            get {
                return this.xilConvField;
            }
            set {
                this.xilConvField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string XilDump {
            get {
                return this.xilDumpField;
            }
            set {
                this.xilDumpField = value;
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
        public string ConvolutionMode {
            get {
                return this.convolutionModeField;
            }
            set {
                this.convolutionModeField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class CBUS_ParameterType {
        
        private string nameField;
        
        private string opModeKeyField;
        
        private string valueField;
        
        private double aField;
        
        private double bField;
        
        private double t0Field;
        
        private double v0Field;
        
        private bool tCorrEnabledField;
        
        private bool tCorrEnabledFieldSpecified;
        
        private bool autoField;
        
        private bool hasAutoModeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OpModeKey {
            get {
                return this.opModeKeyField;
            }
            set {
                this.opModeKeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double A {
            get {
                return this.aField;
            }
            set {
                this.aField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double B {
            get {
                return this.bField;
            }
            set {
                this.bField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double T0 {
            get {
                return this.t0Field;
            }
            set {
                this.t0Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double V0 {
            get {
                return this.v0Field;
            }
            set {
                this.v0Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool TCorrEnabled {
            get {
                return this.tCorrEnabledField;
            }
            set {
                this.tCorrEnabledField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TCorrEnabledSpecified {
            get {
                return this.tCorrEnabledFieldSpecified;
            }
            set {
                this.tCorrEnabledFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Auto {
            get {
                return this.autoField;
            }
            set {
                this.autoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool HasAutoMode {
            get {
                return this.hasAutoModeField;
            }
            set {
                this.hasAutoModeField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class CommonParametersType {
        
        private string opModeKeyField;
        
        private int fSyntDividerField;
        
        private int refDividerAField;
        
        private int windowLengthField;
        
        private int windowLength2Field;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OpModeKey {
            get {
                return this.opModeKeyField;
            }
            set {
                this.opModeKeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int FSyntDivider {
            get {
                return this.fSyntDividerField;
            }
            set {
                this.fSyntDividerField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int RefDividerA {
            get {
                return this.refDividerAField;
            }
            set {
                this.refDividerAField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int WindowLength {
            get {
                return this.windowLengthField;
            }
            set {
                this.windowLengthField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int WindowLength2 {
            get {
                return this.windowLength2Field;
            }
            set {
                this.windowLength2Field = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class ConvDeviceType {
        
        private ConvDevice_ParametersType[] convDevice_ParametersField;
        
        private int iDField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ConvDevice_Parameters")]
        public ConvDevice_ParametersType[] ConvDevice_Parameters {
            get {
                return this.convDevice_ParametersField;
            }
            set {
                this.convDevice_ParametersField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ID {
            get {
                return this.iDField;
            }
            set {
                this.iDField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class ConvDevice_ParametersType {
        
        private string opModeKeyField;
        
        private string freqTypeKeyField;
        
        private bool activeField;
        
        private int nPeriodsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OpModeKey {
            get {
                return this.opModeKeyField;
            }
            set {
                this.opModeKeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FreqTypeKey {
            get {
                return this.freqTypeKeyField;
            }
            set {
                this.freqTypeKeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Active {
            get {
                return this.activeField;
            }
            set {
                this.activeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int NPeriods {
            get {
                return this.nPeriodsField;
            }
            set {
                this.nPeriodsField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class HFDeviceType {
        
        private HFDevice_ParametersType[] hFDevice_ParametersField;
        
        private string roleSField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("HFDevice_Parameters")]
        public HFDevice_ParametersType[] HFDevice_Parameters {
            get {
                return this.hFDevice_ParametersField;
            }
            set {
                this.hFDevice_ParametersField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RoleS {
            get {
                return this.roleSField;
            }
            set {
                this.roleSField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class HFDevice_ParametersType {
        
        private string opModeKeyField;
        
        private string freqTypeKeyField;
        
        private bool activeField;
        
        private int multiplierHField;
        
        private int multiplierSField;
        
        private string oscField;
        
        private int divKField;
        
        private bool divKFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OpModeKey {
            get {
                return this.opModeKeyField;
            }
            set {
                this.opModeKeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FreqTypeKey {
            get {
                return this.freqTypeKeyField;
            }
            set {
                this.freqTypeKeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Active {
            get {
                return this.activeField;
            }
            set {
                this.activeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MultiplierH {
            get {
                return this.multiplierHField;
            }
            set {
                this.multiplierHField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MultiplierS {
            get {
                return this.multiplierSField;
            }
            set {
                this.multiplierSField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Osc {
            get {
                return this.oscField;
            }
            set {
                this.oscField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int DivK {
            get {
                return this.divKField;
            }
            set {
                this.divKField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DivKSpecified {
            get {
                return this.divKFieldSpecified;
            }
            set {
                this.divKFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class LFDeviceType {
        
        private LFDevice_ParametersType[] lFDevice_ParametersField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LFDevice_Parameters")]
        public LFDevice_ParametersType[] LFDevice_Parameters {
            get {
                return this.lFDevice_ParametersField;
            }
            set {
                this.lFDevice_ParametersField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class LFDevice_ParametersType {
        
        private string opModeKeyField;
        
        private int refDividerBField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OpModeKey {
            get {
                return this.opModeKeyField;
            }
            set {
                this.opModeKeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int RefDividerB {
            get {
                return this.refDividerBField;
            }
            set {
                this.refDividerBField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class ConvDeviceBR18Type {
        
        private ConvDeviceBR18_ParametersType[] convDevice_ParametersField;
        
        private int iDField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ConvDevice_Parameters")]
        public ConvDeviceBR18_ParametersType[] ConvDevice_Parameters {
            get {
                return this.convDevice_ParametersField;
            }
            set {
                this.convDevice_ParametersField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ID {
            get {
                return this.iDField;
            }
            set {
                this.iDField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class ConvDeviceBR18_ParametersType {
        
        private string opModeKeyField;
        
        private int nPeriodsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OpModeKey {
            get {
                return this.opModeKeyField;
            }
            set {
                this.opModeKeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int NPeriods {
            get {
                return this.nPeriodsField;
            }
            set {
                this.nPeriodsField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class FunctionalBlockType {
        
        private string roleField;
        
        private bool enabledField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Role {
            get {
                return this.roleField;
            }
            set {
                this.roleField = value;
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
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class ProcessorsType {
        
        private CPU1Type cPU0Field;
        
        private CPU1Type cPU1Field;
        
        private S3DFType s3DCField;
        
        private S3DFType s3DC1Field;
        
        private SYNTHESIZERType s3DL0Field;
        
        private SYNTHESIZERType s3DL1Field;
        
        private S3DFType s3DNField;
        
        private S3DFType s3DQField;
        
        private S3DEType s3DEField;
        
        private S3DOType s3DOField;
        
        private S3DOType s3DO0Field;
        
        private S3DOType s3DO1Field;
        
        private LSFTYType lSFTYField;
        
        private PWRType pWRField;
        
        private ADCCBUSType bA87CBUSField;
        
        private TSTType tSTField;
        
        private INCLINOMETERType iNCLINOMETERField;
        
        private SYNTHESIZERType sYNTHESIZERField;
        
        /// <remarks/>
        public CPU1Type CPU0 {
            get {
                return this.cPU0Field;
            }
            set {
                this.cPU0Field = value;
            }
        }
        
        /// <remarks/>
        public CPU1Type CPU1 {
            get {
                return this.cPU1Field;
            }
            set {
                this.cPU1Field = value;
            }
        }
        
        /// <remarks/>
        public S3DFType S3DC {
            get {
                return this.s3DCField;
            }
            set {
                this.s3DCField = value;
            }
        }
        
        /// <remarks/>
        public S3DFType S3DC1 {
            get {
                return this.s3DC1Field;
            }
            set {
                this.s3DC1Field = value;
            }
        }
        
        /// <remarks/>
        public SYNTHESIZERType S3DL0 {
            get {
                return this.s3DL0Field;
            }
            set {
                this.s3DL0Field = value;
            }
        }
        
        /// <remarks/>
        public SYNTHESIZERType S3DL1 {
            get {
                return this.s3DL1Field;
            }
            set {
                this.s3DL1Field = value;
            }
        }
        
        /// <remarks/>
        public S3DFType S3DN {
            get {
                return this.s3DNField;
            }
            set {
                this.s3DNField = value;
            }
        }
        
        /// <remarks/>
        public S3DFType S3DQ {
            get {
                return this.s3DQField;
            }
            set {
                this.s3DQField = value;
            }
        }
        
        /// <remarks/>
        public S3DEType S3DE {
            get {
                return this.s3DEField;
            }
            set {
                this.s3DEField = value;
            }
        }
        
        /// <remarks/>
        public S3DOType S3DO {
            get {
                return this.s3DOField;
            }
            set {
                this.s3DOField = value;
            }
        }
        
        /// <remarks/>
        public S3DOType S3DO0 {
            get {
                return this.s3DO0Field;
            }
            set {
                this.s3DO0Field = value;
            }
        }
        
        /// <remarks/>
        public S3DOType S3DO1 {
            get {
                return this.s3DO1Field;
            }
            set {
                this.s3DO1Field = value;
            }
        }
        
        /// <remarks/>
        public LSFTYType LSFTY {
            get {
                return this.lSFTYField;
            }
            set {
                this.lSFTYField = value;
            }
        }
        
        /// <remarks/>
        public PWRType PWR {
            get {
                return this.pWRField;
            }
            set {
                this.pWRField = value;
            }
        }
        
        /// <remarks/>
        public ADCCBUSType BA87CBUS {
            get {
                return this.bA87CBUSField;
            }
            set {
                this.bA87CBUSField = value;
            }
        }
        
        /// <remarks/>
        public TSTType TST {
            get {
                return this.tSTField;
            }
            set {
                this.tSTField = value;
            }
        }
        
        /// <remarks/>
        public INCLINOMETERType INCLINOMETER {
            get {
                return this.iNCLINOMETERField;
            }
            set {
                this.iNCLINOMETERField = value;
            }
        }
        
        /// <remarks/>
        public SYNTHESIZERType SYNTHESIZER {
            get {
                return this.sYNTHESIZERField;
            }
            set {
                this.sYNTHESIZERField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public abstract class CBUSStationType {
        
        private TSENSORType[] tSENSORField;
        
        private CBUSParameterDefinitionType[] cBUSParameterField;
        
        private AD0GN_ParametersType[] aD0GNField;
        
        private ADC10_ParametersType[] aDC10Field;
        
        private FunctionalBlockType fBShutterField;
        
        private FBFanType fBFanField;
        
        private FBAudioIndicatorType fBAudioIndicatorField;
        
        private FBCBUSDataStreamType fBCBUSDataStreamField;
        
        private CBUS_ID_Type cBUS_IDField;
        
        private bool cBUS_IDFieldSpecified;
        
        private MODULE_ADDR_Type mODULE_ADDRField;
        
        private bool mODULE_ADDRFieldSpecified;
        
        private int dIAGField;
        
        private bool enabledField;
        
        private int fIRMWARE_VERField;
        
        private bool fIRMWARE_VERFieldSpecified;
        
        private int fIRMWARE_CSMField;
        
        private bool fIRMWARE_CSMFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TSENSOR")]
        public TSENSORType[] TSENSOR {
            get {
                return this.tSENSORField;
            }
            set {
                this.tSENSORField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CBUSParameter")]
        public CBUSParameterDefinitionType[] CBUSParameter {
            get {
                return this.cBUSParameterField;
            }
            set {
                this.cBUSParameterField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AD0GN")]
        public AD0GN_ParametersType[] AD0GN {
            get {
                return this.aD0GNField;
            }
            set {
                this.aD0GNField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ADC10")]
        public ADC10_ParametersType[] ADC10 {
            get {
                return this.aDC10Field;
            }
            set {
                this.aDC10Field = value;
            }
        }
        
        /// <remarks/>
        public FunctionalBlockType FBShutter {
            get {
                return this.fBShutterField;
            }
            set {
                this.fBShutterField = value;
            }
        }
        
        /// <remarks/>
        public FBFanType FBFan {
            get {
                return this.fBFanField;
            }
            set {
                this.fBFanField = value;
            }
        }
        
        /// <remarks/>
        public FBAudioIndicatorType FBAudioIndicator {
            get {
                return this.fBAudioIndicatorField;
            }
            set {
                this.fBAudioIndicatorField = value;
            }
        }
        
        /// <remarks/>
        public FBCBUSDataStreamType FBCBUSDataStream {
            get {
                return this.fBCBUSDataStreamField;
            }
            set {
                this.fBCBUSDataStreamField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public CBUS_ID_Type CBUS_ID {
            get {
                return this.cBUS_IDField;
            }
            set {
                this.cBUS_IDField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CBUS_IDSpecified {
            get {
                return this.cBUS_IDFieldSpecified;
            }
            set {
                this.cBUS_IDFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public MODULE_ADDR_Type MODULE_ADDR {
            get {
                return this.mODULE_ADDRField;
            }
            set {
                this.mODULE_ADDRField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MODULE_ADDRSpecified {
            get {
                return this.mODULE_ADDRFieldSpecified;
            }
            set {
                this.mODULE_ADDRFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int DIAG {
            get {
                return this.dIAGField;
            }
            set {
                this.dIAGField = value;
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
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int FIRMWARE_VER {
            get {
                return this.fIRMWARE_VERField;
            }
            set {
                this.fIRMWARE_VERField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FIRMWARE_VERSpecified {
            get {
                return this.fIRMWARE_VERFieldSpecified;
            }
            set {
                this.fIRMWARE_VERFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int FIRMWARE_CSM {
            get {
                return this.fIRMWARE_CSMField;
            }
            set {
                this.fIRMWARE_CSMField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FIRMWARE_CSMSpecified {
            get {
                return this.fIRMWARE_CSMFieldSpecified;
            }
            set {
                this.fIRMWARE_CSMFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class CPU1Type : CBUSStationType {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class S3DLxType : CBUSStationType {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class S3DFType : CBUSStationType {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class S3DEType : CBUSStationType {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class S3DOType : CBUSStationType {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class LSFTYType : CBUSStationType {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class PWRType : CBUSStationType {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class ADCCBUSType : CBUSStationType {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class TSTType : CBUSStationType {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class INCLINOMETERType : CBUSStationType {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class SYNTHESIZERType : CBUSStationType {
        
        private OscillatorType[] oscillatorsField;
        
        private FilterRangeType[] modulationFilterField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Oscillator")]
        public OscillatorType[] Oscillators {
            get {
                return this.oscillatorsField;
            }
            set {
                this.oscillatorsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ModulationFilter")]
        public FilterRangeType[] ModulationFilter {
            get {
                return this.modulationFilterField;
            }
            set {
                this.modulationFilterField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class TSENSORType {
        
        private int iNDEXField;
        
        private string dS_EEPROMField;
        
        private string roleField = "";
        
        private bool enabledField = true;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute("")]
        public string Role {
            get {
                return this.roleField;
            }
            set {
                this.roleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool Enabled {
            get {
                return this.enabledField;
            }
            set {
                this.enabledField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int INDEX {
            get {
                return this.iNDEXField;
            }
            set {
                this.iNDEXField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DS_EEPROM {
            get {
                return this.dS_EEPROMField;
            }
            set {
                this.dS_EEPROMField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class CBUSParameterDefinitionType {
        
        private string nameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class ADC10_ParametersType {
        
        private int channelField;
        
        private double aField;
        
        private double bField;
        
        private string unitsField;
        
        private string descrField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Channel {
            get {
                return this.channelField;
            }
            set {
                this.channelField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double A {
            get {
                return this.aField;
            }
            set {
                this.aField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double B {
            get {
                return this.bField;
            }
            set {
                this.bField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Units {
            get {
                return this.unitsField;
            }
            set {
                this.unitsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Descr {
            get {
                return this.descrField;
            }
            set {
                this.descrField = value;
            }
        }
    }
}
