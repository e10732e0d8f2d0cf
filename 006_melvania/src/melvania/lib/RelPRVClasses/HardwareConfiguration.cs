namespace melvania.lib.RelPRVClasses {
    using System.Xml.Serialization;

    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="hwc")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="hwc", IsNullable=false)]
    public class HardwareConfiguration {
        
        private CBUSModuleType[] cBUS_ConfigurationField;
        
        private DeflectionSystemType deflectionSystemField;
        
        private S3DAType s3DAField;
        
        private CommunicationModuleType itemField;
        
        private BA83Type bA83Field;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("CBUSModule", IsNullable=false)]
        public CBUSModuleType[] CBUS_Configuration {
            get {
                return this.cBUS_ConfigurationField;
            }
            set {
                this.cBUS_ConfigurationField = value;
            }
        }
        
        public DeflectionSystemType DeflectionSystem {
            get {
                return this.deflectionSystemField;
            }
            set {
                this.deflectionSystemField = value;
            }
        }
        
        public S3DAType S3DA {
            get {
                return this.s3DAField;
            }
            set {
                this.s3DAField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("BY73", typeof(BY73Type))]
        [System.Xml.Serialization.XmlElementAttribute("BY73B", typeof(BY73BType))]
        [System.Xml.Serialization.XmlElementAttribute("BY73C", typeof(BY73CType))]
        [System.Xml.Serialization.XmlElementAttribute("BY73H", typeof(BY73HType))]
        [System.Xml.Serialization.XmlElementAttribute("BY74A", typeof(BY74AType))]
        [System.Xml.Serialization.XmlElementAttribute("S3DY", typeof(S3DYType))]
        public CommunicationModuleType Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        public BA83Type BA83 {
            get {
                return this.bA83Field;
            }
            set {
                this.bA83Field = value;
            }
        }
    }
}
