namespace melvania.lib.RelPRVClasses {
    using System.Xml.Serialization;

    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="hwc")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="hwc", IsNullable=false)]
    public class FunctionalConfiguration {
        
        private HVCorrectionPCType hVCorrectionPCField;
        
        private FBFreqType fBFreqField;
        
        private FBTmlActivatorType fBTmlActivatorField;
        
        private FunctionalBlockType itemField;
        
        public HVCorrectionPCType HVCorrectionPC {
            get {
                return this.hVCorrectionPCField;
            }
            set {
                this.hVCorrectionPCField = value;
            }
        }
        
        public FBFreqType FBFreq {
            get {
                return this.fBFreqField;
            }
            set {
                this.fBFreqField = value;
            }
        }
        
        public FBTmlActivatorType FBTmlActivator {
            get {
                return this.fBTmlActivatorField;
            }
            set {
                this.fBTmlActivatorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("FBSphericalDeflection")]
        public FunctionalBlockType Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
    }
}
