namespace melvania.lib.RelPRVClasses {
    using System.Xml.Serialization;

    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="corr")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="corr", IsNullable=false)]
    public class Corrections {
        
        private string[] ampCorrectionGroupField;
        
        private DistAmplGroupType cDistAmplGroupField;
        
        private CDistAngleType[] cDistAngleGroupField;
        
        private DistDistGroupType cDistDistGroupField;
        
        private CGainType[] cGainGroupField;
        
        private CLTempBoardType[] cLTempBoardGroupField;
        
        private CLTempLaserType[] cLTempLaserGroupField;
        
        private CLTempReceiverType[] cLTempReceiverGroupField;
        
        private CMarkerDataType[] cMarkerDataGroupField;
        
        private COptXTalkType[] cOptXTalkGroupField;
        
        private CPhaseInfoType[] cPhaseInfoGroupField;

        private CExtraFreqInfoType[] cExtraFreqInfoGroupField;
        
        private SphericalDeflectionSystemType[] sphericalDeflectionSystemGroupField;
        
        private SpiralDeflectionSystemType[] spiralDeflectionSystemGroupField;
        
        private PrismaticDeflectionSystemType[] prismaticDeflectionSystemGroupField;
        
        private DelayInfoType delayInfoField;
        
        private TiltSensorType tiltSensorField;

        [System.Xml.Serialization.XmlArrayItemAttribute("AmpCorrection", IsNullable=false)]
        public string[] AmpCorrectionGroup {
            get {
                return this.ampCorrectionGroupField;
            }
            set {
                this.ampCorrectionGroupField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("C.DistAmplGroup")]
        public DistAmplGroupType CDistAmplGroup {
            get {
                return this.cDistAmplGroupField;
            }
            set {
                this.cDistAmplGroupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArray("C.DistAngleGroup")]
        [System.Xml.Serialization.XmlArrayItem("C.DistAngle", IsNullable=false)]
        public CDistAngleType[] CDistAngleGroup {
            get {
                return this.cDistAngleGroupField;
            }
            set {
                this.cDistAngleGroupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("C.DistDistGroup")]
        public DistDistGroupType CDistDistGroup {
            get {
                return this.cDistDistGroupField;
            }
            set {
                this.cDistDistGroupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArray("C.GainGroup")]
        [System.Xml.Serialization.XmlArrayItem("C.Gain", IsNullable=false)]
        public CGainType[] CGainGroup {
            get {
                return this.cGainGroupField;
            }
            set {
                this.cGainGroupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArray("C.LTempBoardGroup")]
        [System.Xml.Serialization.XmlArrayItem("C.LTempBoard", IsNullable=false)]
        public CLTempBoardType[] CLTempBoardGroup {
            get {
                return this.cLTempBoardGroupField;
            }
            set {
                this.cLTempBoardGroupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArray("C.LTempLaserGroup")]
        [System.Xml.Serialization.XmlArrayItem("C.LTempLaser", IsNullable=false)]
        public CLTempLaserType[] CLTempLaserGroup {
            get {
                return this.cLTempLaserGroupField;
            }
            set {
                this.cLTempLaserGroupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArray("C.LTempReceiverGroup")]
        [System.Xml.Serialization.XmlArrayItem("C.LTempReceiver", IsNullable=false)]
        public CLTempReceiverType[] CLTempReceiverGroup {
            get {
                return this.cLTempReceiverGroupField;
            }
            set {
                this.cLTempReceiverGroupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArray("C.MarkerDataGroup")]
        [System.Xml.Serialization.XmlArrayItem("C.MarkerData", IsNullable=false)]
        public CMarkerDataType[] CMarkerDataGroup {
            get {
                return this.cMarkerDataGroupField;
            }
            set {
                this.cMarkerDataGroupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArray("C.OptXTalkGroup")]
        [System.Xml.Serialization.XmlArrayItem("C.OptXT", IsNullable=false)]
        public COptXTalkType[] COptXTalkGroup {
            get {
                return this.cOptXTalkGroupField;
            }
            set {
                this.cOptXTalkGroupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArray("C.PhaseInfoGroup")]
        [System.Xml.Serialization.XmlArrayItem("C.PhaseInfo", IsNullable=false)]
        public CPhaseInfoType[] CPhaseInfoGroup {
            get {
                return this.cPhaseInfoGroupField;
            }
            set {
                this.cPhaseInfoGroupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArray("C.ExtraFreqInfoGroup")]
        [System.Xml.Serialization.XmlArrayItem("C.FreqInfo", IsNullable=false)]
        public CExtraFreqInfoType[] CExtraFreqInfoGroup {
            get {
                return this.cExtraFreqInfoGroupField;
            }
            set {
                this.cExtraFreqInfoGroupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("SphericalDeflectionSystem", IsNullable=false)]
        public SphericalDeflectionSystemType[] SphericalDeflectionSystemGroup {
            get {
                return this.sphericalDeflectionSystemGroupField;
            }
            set {
                this.sphericalDeflectionSystemGroupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("SpiralDeflectionSystem", IsNullable=false)]
        public SpiralDeflectionSystemType[] SpiralDeflectionSystemGroup {
            get {
                return this.spiralDeflectionSystemGroupField;
            }
            set {
                this.spiralDeflectionSystemGroupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("PrismaticDeflectionSystem", IsNullable=false)]
        public PrismaticDeflectionSystemType[] PrismaticDeflectionSystemGroup {
            get {
                return this.prismaticDeflectionSystemGroupField;
            }
            set {
                this.prismaticDeflectionSystemGroupField = value;
            }
        }
        
        public DelayInfoType DelayInfo {
            get {
                return this.delayInfoField;
            }
            set {
                this.delayInfoField = value;
            }
        }
        
        public TiltSensorType TiltSensor {
            get {
                return this.tiltSensorField;
            }
            set {
                this.tiltSensorField = value;
            }
        }
    }
}
