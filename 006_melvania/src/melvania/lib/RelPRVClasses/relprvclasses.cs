using System;

namespace melvania.lib.RelPRVClasses
{
/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
public class PARAMETERS {
    private HistoryType historyField;

    private ConfigurationsType configurationsField;

    private OperationModesType operationModesField;

    private Corrections correctionsField;

    private FunctionalConfiguration functionalConfigurationField;

    private HardwareConfiguration hardwareConfigurationField;

    private HardwareSettings hardwareSettingsField;

    private ScannerIdentification scannerIdentificationField;

    private ParameterFileIdentificationType parameterFileIdentificationField;

    private string versionField;

    private int checkSumField;

    private bool checkSumFieldSpecified;

    /// <remarks/>
    public HistoryType History {
        get {
            return this.historyField;
        }
        set {
            this.historyField = value;
        }
    }

    /// <remarks/>
    public ConfigurationsType Configurations {
        get {
            return this.configurationsField;
        }
        set {
            this.configurationsField = value;
        }
    }

    /// <remarks/>
    public OperationModesType OperationModes {
        get {
            return this.operationModesField;
        }
        set {
            this.operationModesField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Namespace="corr")]
    public Corrections Corrections {
        get {
            return this.correctionsField;
        }
        set {
            this.correctionsField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Namespace="hwc")]
    public FunctionalConfiguration FunctionalConfiguration {
        get {
            return this.functionalConfigurationField;
        }
        set {
            this.functionalConfigurationField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Namespace="hwc")]
    public HardwareConfiguration HardwareConfiguration {
        get {
            return this.hardwareConfigurationField;
        }
        set {
            this.hardwareConfigurationField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Namespace="hwc")]
    public HardwareSettings HardwareSettings {
        get {
            return this.hardwareSettingsField;
        }
        set {
            this.hardwareSettingsField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Namespace="hwc")]
    public ScannerIdentification ScannerIdentification {
        get {
            return this.scannerIdentificationField;
        }
        set {
            this.scannerIdentificationField = value;
        }
    }

    /// <remarks/>
    public ParameterFileIdentificationType ParameterFileIdentification {
        get {
            return this.parameterFileIdentificationField;
        }
        set {
            this.parameterFileIdentificationField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Version {
        get {
            return this.versionField;
        }
        set {
            this.versionField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int CheckSum {
        get {
            return this.checkSumField;
        }
        set {
            this.checkSumField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool CheckSumSpecified {
        get {
            return this.checkSumFieldSpecified;
        }
        set {
            this.checkSumFieldSpecified = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class HistoryType {
    private HistoryItemType[] itemField;

    private string zendeNixDeviceIDField;

    private int zendeNixSeqNumberField;

    private bool zendeNixSeqNumberFieldSpecified;

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("Item")]
    public HistoryItemType[] Item {
        get {
            return this.itemField;
        }
        set {
            this.itemField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string ZENDENIXDeviceID {
        get {
            return this.zendeNixDeviceIDField;
        }
        set {
            this.zendeNixDeviceIDField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int ZENDENIXSeqNumber {
        get {
            return this.zendeNixSeqNumberField;
        }
        set {
            this.zendeNixSeqNumberField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ZENDENIXSeqNumberSpecified {
        get {
            return this.zendeNixSeqNumberFieldSpecified;
        }
        set {
            this.zendeNixSeqNumberFieldSpecified = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="corr")]
public class HistoryItemType {
    private string includingDateTimeField;

    private string includingOperatorIDField;

    private string operationDateTimeField;

    private string zendeNixDeviceIDField;

    private int zendeNixSeqNumberField;

    private string operationEpisodeIDField;

    private string operationParametersField;

    private string operatorIDField;

    private string softwareVersionField;

    private string workPlaceField;

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string IncludingDateTime {
        get {
            return this.includingDateTimeField;
        }
        set {
            this.includingDateTimeField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string IncludingOperatorID {
        get {
            return this.includingOperatorIDField;
        }
        set {
            this.includingOperatorIDField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string OperationDateTime {
        get {
            return this.operationDateTimeField;
        }
        set {
            this.operationDateTimeField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string ZENDENIXDeviceID {
        get {
            return this.zendeNixDeviceIDField;
        }
        set {
            this.zendeNixDeviceIDField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int ZENDENIXSeqNumber {
        get {
            return this.zendeNixSeqNumberField;
        }
        set {
            this.zendeNixSeqNumberField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string OperationEpisodeID {
        get {
            return this.operationEpisodeIDField;
        }
        set {
            this.operationEpisodeIDField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string OperationParameters {
        get {
            return this.operationParametersField;
        }
        set {
            this.operationParametersField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string OperatorID {
        get {
            return this.operatorIDField;
        }
        set {
            this.operatorIDField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string SoftwareVersion {
        get {
            return this.softwareVersionField;
        }
        set {
            this.softwareVersionField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string WorkPlace {
        get {
            return this.workPlaceField;
        }
        set {
            this.workPlaceField = value;
        }
    }
}



/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class ExpirationDateType {
    private int dayField;

    private bool dayFieldSpecified;

    private int monthField;

    private bool monthFieldSpecified;

    private int yearField;

    private bool yearFieldSpecified;

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int Day {
        get {
            return this.dayField;
        }
        set {
            this.dayField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool DaySpecified {
        get {
            return this.dayFieldSpecified;
        }
        set {
            this.dayFieldSpecified = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int Month {
        get {
            return this.monthField;
        }
        set {
            this.monthField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MonthSpecified {
        get {
            return this.monthFieldSpecified;
        }
        set {
            this.monthFieldSpecified = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int Year {
        get {
            return this.yearField;
        }
        set {
            this.yearField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool YearSpecified {
        get {
            return this.yearFieldSpecified;
        }
        set {
            this.yearFieldSpecified = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class ParameterFileIdentificationType {
    private ExpirationDateType expirationDateField;

    private string descriptionField;

    private ZENDENIXClassTypes zendeNixClassField;

    private bool maintModeField;

    private bool maintModeFieldSpecified;

    private string templateNameField;

    /// <remarks/>
    public ParameterFileIdentificationType() {
        this.zendeNixClassField = ZENDENIXClassTypes.CompleteScanner;
    }

    /// <remarks/>
    public ExpirationDateType ExpirationDate {
        get {
            return this.expirationDateField;
        }
        set {
            this.expirationDateField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Description {
        get {
            return this.descriptionField;
        }
        set {
            this.descriptionField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(ZENDENIXClassTypes.CompleteScanner)]
    public ZENDENIXClassTypes ZENDENIXClass {
        get {
            return this.zendeNixClassField;
        }
        set {
            this.zendeNixClassField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool MaintMode {
        get {
            return this.maintModeField;
        }
        set {
            this.maintModeField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MaintModeSpecified {
        get {
            return this.maintModeFieldSpecified;
        }
        set {
            this.maintModeFieldSpecified = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string TemplateName {
        get {
            return this.templateNameField;
        }
        set {
            this.templateNameField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
public class UsageType {
    private bool cBUS_LaserSafetyField;

    private bool cBUS_LaserSafetyFieldSpecified;

    private int max_CrosstalkField;

    private bool max_CrosstalkFieldSpecified;

    private bool use_S3DIField;

    private bool use_S3DIFieldSpecified;

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool CBUS_LaserSafety {
        get {
            return this.cBUS_LaserSafetyField;
        }
        set {
            this.cBUS_LaserSafetyField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool CBUS_LaserSafetySpecified {
        get {
            return this.cBUS_LaserSafetyFieldSpecified;
        }
        set {
            this.cBUS_LaserSafetyFieldSpecified = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int Max_Crosstalk {
        get {
            return this.max_CrosstalkField;
        }
        set {
            this.max_CrosstalkField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool Max_CrosstalkSpecified {
        get {
            return this.max_CrosstalkFieldSpecified;
        }
        set {
            this.max_CrosstalkFieldSpecified = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool Use_S3DI {
        get {
            return this.use_S3DIField;
        }
        set {
            this.use_S3DIField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool Use_S3DISpecified {
        get {
            return this.use_S3DIFieldSpecified;
        }
        set {
            this.use_S3DIFieldSpecified = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
public class BitGenDeviceBR18_ParametersType {
    private string genTypeField;

    private int lSequenceField;

    private int rateCoeffField;

    private string nPeriodsField;

    private string coeffsField;

    private string sequenceField;

    private string opModeKeyField;

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string GenType {
        get {
            return this.genTypeField;
        }
        set {
            this.genTypeField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int LSequence {
        get {
            return this.lSequenceField;
        }
        set {
            this.lSequenceField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int RateCoeff {
        get {
            return this.rateCoeffField;
        }
        set {
            this.rateCoeffField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string NPeriods {
        get {
            return this.nPeriodsField;
        }
        set {
            this.nPeriodsField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Coeffs {
        get {
            return this.coeffsField;
        }
        set {
            this.coeffsField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Sequence {
        get {
            return this.sequenceField;
        }
        set {
            this.sequenceField = value;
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
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
public class BitGenDeviceBR18Type {
    private BitGenDeviceBR18_ParametersType[] bitGenDeviceBR18_ParametersField;

    private int idField;

    private bool idFieldSpecified;

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("BitGenDeviceBR18_Parameters")]
    public BitGenDeviceBR18_ParametersType[] BitGenDeviceBR18_Parameters {
        get {
            return this.bitGenDeviceBR18_ParametersField;
        }
        set {
            this.bitGenDeviceBR18_ParametersField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int ID {
        get {
            return this.idField;
        }
        set {
            this.idField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool IDSpecified {
        get {
            return this.idFieldSpecified;
        }
        set {
            this.idFieldSpecified = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
public class HeterodyneDeviceBR18_ParametersType {
    private int divKField;

    private bool divKFieldSpecified;

    private int multiplierField;

    private string oscField;

    private string opModeKeyField;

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

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int Multiplier {
        get {
            return this.multiplierField;
        }
        set {
            this.multiplierField = value;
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
    public string OpModeKey {
        get {
            return this.opModeKeyField;
        }
        set {
            this.opModeKeyField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
public class HeterodyneDeviceBR18Type {
    private HeterodyneDeviceBR18_ParametersType[] heterodyneDevice_ParametersField;

    private int idField;

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("HeterodyneDevice_Parameters")]
    public HeterodyneDeviceBR18_ParametersType[] HeterodyneDevice_Parameters {
        get {
            return this.heterodyneDevice_ParametersField;
        }
        set {
            this.heterodyneDevice_ParametersField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int ID {
        get {
            return this.idField;
        }
        set {
            this.idField = value;
        }
    }
}
}
