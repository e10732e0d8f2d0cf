namespace melvania.lib.RelPRVClasses {
    using System.Xml.Serialization;

    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class ZENDENIX_CORRECTIONS {
        
        private HistoryItemType[] operationsField;
        
        private Corrections correctionsField;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Item", IsNullable=false)]
        public HistoryItemType[] Operations {
            get {
                return this.operationsField;
            }
            set {
                this.operationsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="corr")]
        public Corrections Corrections {
            get {
                return this.correctionsField;
            }
            set {
                this.correctionsField = value;
            }
        }
    }
}
