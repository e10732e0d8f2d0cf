namespace melvania.lib.RelPRVClasses {
    using System.Xml.Serialization;
    
    // Written in the form xsd gives, from the members the parameter-file readers use.
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ConfigurationsType {
        
        private ConfigurationGroupType[] configurationGroupField;
        
        private string defaultField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ConfigurationGroup")]
        public ConfigurationGroupType[] ConfigurationGroup {
            get {
                return this.configurationGroupField;
            }
            set {
                this.configurationGroupField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Default {
            get {
                return this.defaultField;
            }
            set {
                this.defaultField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ConfigurationGroupType {
        
        private ConfigurationType[] configurationField;
        
        private string nameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Configuration")]
        public ConfigurationType[] Configuration {
            get {
                return this.configurationField;
            }
            set {
                this.configurationField = value;
            }
        }
        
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
    public class ConfigurationType {
        
        private string confKeyField;
        
        private string nameField;
        
        private string opModeKeyField;
        
        private string ambTypeKeyField;
        
        private bool forProcessingOnlyField;
        
        private bool forProcessingOnlyFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ConfKey {
            get {
                return this.confKeyField;
            }
            set {
                this.confKeyField = value;
            }
        }
        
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
        public string AmbTypeKey {
            get {
                return this.ambTypeKeyField;
            }
            set {
                this.ambTypeKeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ForProcessingOnly {
            get {
                return this.forProcessingOnlyField;
            }
            set {
                this.forProcessingOnlyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ForProcessingOnlySpecified {
            get {
                return this.forProcessingOnlyFieldSpecified;
            }
            set {
                this.forProcessingOnlyFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class OperationModesType {
        
        private FrequencyGroupType frequencyGroupField;
        
        private OpModeType[] opModesField;
        
        private ResolveAmbiguityGroupType resolveAmbiguityGroupField;
        
        /// <remarks/>
        public FrequencyGroupType FrequencyGroup {
            get {
                return this.frequencyGroupField;
            }
            set {
                this.frequencyGroupField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("OpMode", IsNullable=false)]
        public OpModeType[] OpModes {
            get {
                return this.opModesField;
            }
            set {
                this.opModesField = value;
            }
        }
        
        /// <remarks/>
        public ResolveAmbiguityGroupType ResolveAmbiguityGroup {
            get {
                return this.resolveAmbiguityGroupField;
            }
            set {
                this.resolveAmbiguityGroupField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class FrequencyGroupType {
        
        private FrequencyType[] frequencyField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Frequency")]
        public FrequencyType[] Frequency {
            get {
                return this.frequencyField;
            }
            set {
                this.frequencyField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class FrequencyType {
        
        private string opModeKeyField;
        
        private string freqTypeKeyField;
        
        private double valueField;
        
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
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class OpModeType {
        
        private string opModeKeyField;
        
        private string nameField;
        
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
    public class ResolveAmbiguityGroupType {
        
        private ResolveAmbiguityConfType[] resolveAmbiguityConfField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ResolveAmbiguityConf")]
        public ResolveAmbiguityConfType[] ResolveAmbiguityConf {
            get {
                return this.resolveAmbiguityConfField;
            }
            set {
                this.resolveAmbiguityConfField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ResolveAmbiguityConfType {
        
        private string confKeyField;
        
        private double minFreqField;
        
        private bool minFreqFieldSpecified;
        
        private string weightField;
        
        private double maxDistanceField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ConfKey {
            get {
                return this.confKeyField;
            }
            set {
                this.confKeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double MinFreq {
            get {
                return this.minFreqField;
            }
            set {
                this.minFreqField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MinFreqSpecified {
            get {
                return this.minFreqFieldSpecified;
            }
            set {
                this.minFreqFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Weight {
            get {
                return this.weightField;
            }
            set {
                this.weightField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double MaxDistance {
            get {
                return this.maxDistanceField;
            }
            set {
                this.maxDistanceField = value;
            }
        }
    }
}
