namespace melvania.lib.RelPRVClasses {
    using System.Xml.Serialization;
    
    // Written in the form xsd gives, from the members the parameter-file readers use.
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="corr")]
    public class DistAmplGroupType {
        
        private CDistAmplType[] cDistAmplField;
        
        private CDistAmplVarType[] cDistAmplVarField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("C.DistAmpl")]
        public CDistAmplType[] CDistAmpl {
            get {
                return this.cDistAmplField;
            }
            set {
                this.cDistAmplField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("C.DistAmplVar")]
        public CDistAmplVarType[] CDistAmplVar {
            get {
                return this.cDistAmplVarField;
            }
            set {
                this.cDistAmplVarField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="corr")]
    public class CDistAmplType {
        
        private string opModeKeyField;
        
        private string freqTypeKeyField;
        
        private int aCorrStepField;
        
        private string[] textField;
        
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
        public int ACorrStep {
            get {
                return this.aCorrStepField;
            }
            set {
                this.aCorrStepField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlTextAttribute()]
        public string[] Text {
            get {
                return this.textField;
            }
            set {
                this.textField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="corr")]
    public class CDistAmplVarType {
        
        private string opModeKeyField;
        
        private string freqTypeKeyField;
        
        private string[] textField;
        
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
        [System.Xml.Serialization.XmlTextAttribute()]
        public string[] Text {
            get {
                return this.textField;
            }
            set {
                this.textField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="corr")]
    public class DistDistGroupType {
        
        private CDistDistType[] cDistDistField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("C.DistDist")]
        public CDistDistType[] CDistDist {
            get {
                return this.cDistDistField;
            }
            set {
                this.cDistDistField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="corr")]
    public class CDistDistType {
        
        private string opModeKeyField;
        
        private string freqTypeKeyField;
        
        private int dCorrStartField;
        
        private int dCorrStepField;
        
        private string[] textField;
        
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
        public int DCorrStart {
            get {
                return this.dCorrStartField;
            }
            set {
                this.dCorrStartField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int DCorrStep {
            get {
                return this.dCorrStepField;
            }
            set {
                this.dCorrStepField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlTextAttribute()]
        public string[] Text {
            get {
                return this.textField;
            }
            set {
                this.textField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="corr")]
    public class CDistAngleType {
        
        private string freqTypeKeyField;
        
        private int anCorrStartField;
        
        private int anCorrStepField;
        
        private int anCorrWidthField;
        
        private string[] textField;
        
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
        public int AnCorrStart {
            get {
                return this.anCorrStartField;
            }
            set {
                this.anCorrStartField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int AnCorrStep {
            get {
                return this.anCorrStepField;
            }
            set {
                this.anCorrStepField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int AnCorrWidth {
            get {
                return this.anCorrWidthField;
            }
            set {
                this.anCorrWidthField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlTextAttribute()]
        public string[] Text {
            get {
                return this.textField;
            }
            set {
                this.textField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="corr")]
    public class CGainType {
        
        private string opModeKeyField;
        
        private string freqTypeKeyField;
        
        private double valueField;
        
        private int correctionField;
        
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
        public double Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Correction {
            get {
                return this.correctionField;
            }
            set {
                this.correctionField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="corr")]
    public class CLTempBoardType {
        
        private string opModeKeyField;
        
        private string freqTypeKeyField;
        
        private double[] lTempBoardField;
        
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
        public double[] LTempBoard {
            get {
                return this.lTempBoardField;
            }
            set {
                this.lTempBoardField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="corr")]
    public class CLTempLaserType {
        
        private string opModeKeyField;
        
        private string freqTypeKeyField;
        
        private double[] lTempLaserField;
        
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
        public double[] LTempLaser {
            get {
                return this.lTempLaserField;
            }
            set {
                this.lTempLaserField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="corr")]
    public class CLTempReceiverType {
        
        private string opModeKeyField;
        
        private string freqTypeKeyField;
        
        private double[] lTempReceiverField;
        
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
        public double[] LTempReceiver {
            get {
                return this.lTempReceiverField;
            }
            set {
                this.lTempReceiverField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="corr")]
    public class CMarkerDataType {
        
        private string opModeKeyField;
        
        private string freqTypeKeyField;
        
        private double[] markerDataField;
        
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
        public double[] MarkerData {
            get {
                return this.markerDataField;
            }
            set {
                this.markerDataField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="corr")]
    public class COptXTalkType {
        
        private string opModeKeyField;
        
        private string freqTypeKeyField;
        
        private double optXTXField;
        
        private double optXTYField;
        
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
        public double OptXTX {
            get {
                return this.optXTXField;
            }
            set {
                this.optXTXField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double OptXTY {
            get {
                return this.optXTYField;
            }
            set {
                this.optXTYField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="corr")]
    public class CPhaseInfoType {
        
        private string opModeKeyField;
        
        private string freqTypeKeyField;
        
        private int phZField;
        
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
        public int PhZ {
            get {
                return this.phZField;
            }
            set {
                this.phZField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="corr")]
    public class CExtraFreqInfoType {
        
        private string opModeKeyField;
        
        private string freqTypeKeyField;
        
        private int xorFlagField;
        
        private double maxXTalkField;
        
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
        public int XorFlag {
            get {
                return this.xorFlagField;
            }
            set {
                this.xorFlagField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double MaxXTalk {
            get {
                return this.maxXTalkField;
            }
            set {
                this.maxXTalkField = value;
            }
        }
    }
}
