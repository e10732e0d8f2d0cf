namespace melvania.lib.RSParm
{

	/// <summary>
	/// Содержимое ParmXXXX.
	/// </summary>
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlRootAttribute("ParmGroup", Namespace="", IsNullable=false)]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
	public class XParmGroupT {
		public XParmGroupT() {
		}
        private XParmT[] parmField;

        private string nameField;

        [System.Xml.Serialization.XmlElementAttribute("Parm")]
        public XParmT[] Parm {
            get {
                return this.parmField;
            }
            set {
                this.parmField = value;
            }
        }

        [System.Xml.Serialization.XmlAttribute()]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }


    /// <summary>
    /// Описывает атрибуты каждого параметра
    /// </summary>
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
	public class XParmT {
		public XParmT() {
		}
        private XTypeT itemField;

        private string descriptionField;

        private string commentField;

        private string renderField;

        private string unitsField;

        private string nameField;

        [System.Xml.Serialization.XmlElementAttribute("TypeTextEnum", typeof(XTypeTextEnumT))]
        [System.Xml.Serialization.XmlElementAttribute("TypeInt", typeof(XTypeIntT))]
        [System.Xml.Serialization.XmlElementAttribute("TypeText", typeof(XTypeTextT))]
        [System.Xml.Serialization.XmlElementAttribute("TypeFilename", typeof(XTypeFilenameT))]
        [System.Xml.Serialization.XmlElementAttribute("TypeVector", typeof(XTypeVectorT))]
        [System.Xml.Serialization.XmlElementAttribute("TypeDouble", typeof(XTypeDoubleT))]
        [System.Xml.Serialization.XmlElementAttribute("TypeIntEnum", typeof(XTypeIntEnumT))]
        [System.Xml.Serialization.XmlElementAttribute("TypeEmb", typeof(XTypeEmbT))]
        [System.Xml.Serialization.XmlElementAttribute("TypeBool", typeof(XTypeBoolT))]
        public XTypeT Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }

        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }

        public string Comment {
            get {
                return this.commentField;
            }
            set {
                this.commentField = value;
            }
        }

        public string Render {
            get {
                return this.renderField;
            }
            set {
                this.renderField = value;
            }
        }

        public string Units {
            get {
                return this.unitsField;
            }
            set {
                this.unitsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttribute()]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }


	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
	public class XTypeBoolT : XTypeT {
		public XTypeBoolT() {
		}
        private bool defaultField;

        private bool defaultFieldSpecified;

        [System.Xml.Serialization.XmlAttribute()]
        public bool @default {
            get {
                return this.defaultField;
            }
            set {
                this.defaultField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool defaultSpecified {
            get {
                return this.defaultFieldSpecified;
            }
            set {
                this.defaultFieldSpecified = value;
            }
        }
    }


	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
	public class XTypeIntEnumT : XTypeT {
		public XTypeIntEnumT() {
		}
        private XTypeIntEnumTEnumValue[] enumValueField;

        private string defaultField;

        [System.Xml.Serialization.XmlElementAttribute("EnumValue")]
        public XTypeIntEnumTEnumValue[] EnumValue {
            get {
                return this.enumValueField;
            }
            set {
                this.enumValueField = value;
            }
        }

        [System.Xml.Serialization.XmlAttribute()]
        public string @default {
            get {
                return this.defaultField;
            }
            set {
                this.defaultField = value;
            }
        }
    }
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
	public class XTypeIntEnumTEnumValue {

        public XTypeIntEnumTEnumValue() {
		}
        private int numberField;

        private string valueField;

        [System.Xml.Serialization.XmlAttribute()]
        public int number {
            get {
                return this.numberField;
            }
            set {
                this.numberField = value;
            }
        }

        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }

	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
	public class XTypeTextEnumT : XTypeT {
		public XTypeTextEnumT() {
		}
        private string[] enumValueField;

        private string defaultField;

        [System.Xml.Serialization.XmlElementAttribute("EnumValue")]
        public string[] EnumValue {
            get {
                return this.enumValueField;
            }
            set {
                this.enumValueField = value;
            }
        }

        [System.Xml.Serialization.XmlAttribute()]
        public string @default {
            get {
                return this.defaultField;
            }
            set {
                this.defaultField = value;
            }
        }
    }

	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
	public class XTypeVectorT : XTypeT {
		public XTypeVectorT() {
			this.separatorField = ",";
        }
        private XTypeT itemField;

        private int minsizeField;

        private bool minsizeFieldSpecified;

        private int maxsizeField;

        private bool maxsizeFieldSpecified;

        private string separatorField;

        [System.Xml.Serialization.XmlElementAttribute("TypeFilename", typeof(XTypeFilenameT))]
        [System.Xml.Serialization.XmlElementAttribute("TypeText", typeof(XTypeTextT))]
        [System.Xml.Serialization.XmlElementAttribute("TypeDouble", typeof(XTypeDoubleT))]
        [System.Xml.Serialization.XmlElementAttribute("TypeInt", typeof(XTypeIntT))]
        [System.Xml.Serialization.XmlElementAttribute("TypeBool", typeof(XTypeBoolT))]
        [System.Xml.Serialization.XmlElementAttribute("TypeVector", typeof(XTypeVectorT))]
        public XTypeT Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }

        [System.Xml.Serialization.XmlAttribute()]
        public int minsize {
            get {
                return this.minsizeField;
            }
            set {
                this.minsizeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool minsizeSpecified {
            get {
                return this.minsizeFieldSpecified;
            }
            set {
                this.minsizeFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttribute()]
        public int maxsize {
            get {
                return this.maxsizeField;
            }
            set {
                this.maxsizeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool maxsizeSpecified {
            get {
                return this.maxsizeFieldSpecified;
            }
            set {
                this.maxsizeFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttribute()]
        [System.ComponentModel.DefaultValueAttribute(",")]
        public string separator {
            get {
                return this.separatorField;
            }
            set {
                this.separatorField = value;
            }
        }
    }


	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
	public class XTypeDoubleT : XTypeT {
		public XTypeDoubleT() {
		}
        private double defaultField;

        private bool defaultFieldSpecified;

        private double minvalField;

        private bool minvalFieldSpecified;

        private double maxvalField;

        private bool maxvalFieldSpecified;

        [System.Xml.Serialization.XmlAttribute()]
        public double @default {
            get {
                return this.defaultField;
            }
            set {
                this.defaultField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool defaultSpecified {
            get {
                return this.defaultFieldSpecified;
            }
            set {
                this.defaultFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttribute()]
        public double minval {
            get {
                return this.minvalField;
            }
            set {
                this.minvalField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool minvalSpecified {
            get {
                return this.minvalFieldSpecified;
            }
            set {
                this.minvalFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttribute()]
        public double maxval {
            get {
                return this.maxvalField;
            }
            set {
                this.maxvalField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool maxvalSpecified {
            get {
                return this.maxvalFieldSpecified;
            }
            set {
                this.maxvalFieldSpecified = value;
            }
        }
    }

	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(XTypeFilenameT))]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
	public class XTypeTextT : XTypeT {
		public XTypeTextT() {
		}
        private string defaultField;

        private int minlenField;

        private bool minlenFieldSpecified;

        private int maxlenField;

        private bool maxlenFieldSpecified;

        [System.Xml.Serialization.XmlAttribute()]
        public string @default {
            get {
                return this.defaultField;
            }
            set {
                this.defaultField = value;
            }
        }

        [System.Xml.Serialization.XmlAttribute()]
        public int minlen {
            get {
                return this.minlenField;
            }
            set {
                this.minlenField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool minlenSpecified {
            get {
                return this.minlenFieldSpecified;
            }
            set {
                this.minlenFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttribute()]
        public int maxlen {
            get {
                return this.maxlenField;
            }
            set {
                this.maxlenField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool maxlenSpecified {
            get {
                return this.maxlenFieldSpecified;
            }
            set {
                this.maxlenFieldSpecified = value;
            }
        }
    }


	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
	public class XTypeFilenameT : XTypeTextT {
		public XTypeFilenameT() {
        }
    }

	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(XTypeEmbT))]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
	public class XTypeIntT : XTypeT {
		public XTypeIntT() {
		}
      
        private int defaultField;

        private bool defaultFieldSpecified;

        private int minvalField;

        private bool minvalFieldSpecified;

        private int maxvalField;

        private bool maxvalFieldSpecified;

        [System.Xml.Serialization.XmlAttribute()]
        public int @default {
            get {
                return this.defaultField;
            }
            set {
                this.defaultField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool defaultSpecified {
            get {
                return this.defaultFieldSpecified;
            }
            set {
                this.defaultFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttribute()]
        public int minval {
            get {
                return this.minvalField;
            }
            set {
                this.minvalField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool minvalSpecified {
            get {
                return this.minvalFieldSpecified;
            }
            set {
                this.minvalFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttribute()]
        public int maxval {
            get {
                return this.maxvalField;
            }
            set {
                this.maxvalField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool maxvalSpecified {
            get {
                return this.maxvalFieldSpecified;
            }
            set {
                this.maxvalFieldSpecified = value;
            }
        }
    }
    
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
	public class XTypeEmbT : XTypeIntT {
		public XTypeEmbT() {
		}
      
        private long codeField;

        [System.Xml.Serialization.XmlAttribute()]
        public long code {
            get {
                return this.codeField;
            }
            set {
                this.codeField = value;
            }
        }
    }
}
