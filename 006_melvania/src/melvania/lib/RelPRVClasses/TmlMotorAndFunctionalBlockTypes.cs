namespace melvania.lib.RelPRVClasses {
    using System.Xml.Serialization;
    using System;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TmlMotor_1_ParametersType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TmlMotor_ParametersType))]
    public class TmlMotorParametersType {
        
        private double accelerationField;
        
        private bool accelerationFieldSpecified;
        
        private int encoderCountField;
        
        private bool encoderCountFieldSpecified;
        
        private double encoderDividerField;
        
        private bool encoderDividerFieldSpecified;
        
        private bool secondaryEncoderEnabledField;
        
        private int xilDividerField;
        
        private double maxSpeedField;
        
        private bool maxSpeedFieldSpecified;
        
        private double minSpeedField;
        
        private bool minSpeedFieldSpecified;
        
        private int resetTimeField;
        
        private bool resetTimeFieldSpecified;
        
        private int tmlAxisField;
        
        private bool tmlAxisFieldSpecified;
        
        private int tmlPortField;
        
        private bool tmlPortFieldSpecified;
        
        private double parkingPositionField;
        
        private bool parkingPositionFieldSpecified;
        
        private bool useMotionStatusField;
        
        private bool useMotionStatusFieldSpecified;
        
        private TmlTransportType tmlTransportField;
        
        private bool tmlTransportFieldSpecified;
        
        private bool hallEmulationPresentField;
        
        private int hallEmulationOffsetField;
        
        private bool hallEmulationOffsetFieldSpecified;
        
        private int hallEmulationCodeField;
        
        private bool hallEmulationCodeFieldSpecified;
        
        private double targetingSpeedField;
        
        private bool targetingSpeedFieldSpecified;
        
        public TmlMotorParametersType() {
            this.secondaryEncoderEnabledField = false;
            this.xilDividerField = 0;
            this.hallEmulationPresentField = false;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double Acceleration {
            get {
                return this.accelerationField;
            }
            set {
                this.accelerationField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AccelerationSpecified {
            get {
                return this.accelerationFieldSpecified;
            }
            set {
                this.accelerationFieldSpecified = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int EncoderCount {
            get {
                return this.encoderCountField;
            }
            set {
                this.encoderCountField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EncoderCountSpecified {
            get {
                return this.encoderCountFieldSpecified;
            }
            set {
                this.encoderCountFieldSpecified = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double EncoderDivider {
            get {
                return this.encoderDividerField;
            }
            set {
                this.encoderDividerField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EncoderDividerSpecified {
            get {
                return this.encoderDividerFieldSpecified;
            }
            set {
                this.encoderDividerFieldSpecified = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool SecondaryEncoderEnabled {
            get {
                return this.secondaryEncoderEnabledField;
            }
            set {
                this.secondaryEncoderEnabledField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int XilDivider {
            get {
                return this.xilDividerField;
            }
            set {
                this.xilDividerField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double MaxSpeed {
            get {
                return this.maxSpeedField;
            }
            set {
                this.maxSpeedField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxSpeedSpecified {
            get {
                return this.maxSpeedFieldSpecified;
            }
            set {
                this.maxSpeedFieldSpecified = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double MinSpeed {
            get {
                return this.minSpeedField;
            }
            set {
                this.minSpeedField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MinSpeedSpecified {
            get {
                return this.minSpeedFieldSpecified;
            }
            set {
                this.minSpeedFieldSpecified = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ResetTime {
            get {
                return this.resetTimeField;
            }
            set {
                this.resetTimeField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ResetTimeSpecified {
            get {
                return this.resetTimeFieldSpecified;
            }
            set {
                this.resetTimeFieldSpecified = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TmlAxis {
            get {
                return this.tmlAxisField;
            }
            set {
                this.tmlAxisField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TmlAxisSpecified {
            get {
                return this.tmlAxisFieldSpecified;
            }
            set {
                this.tmlAxisFieldSpecified = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TmlPort {
            get {
                return this.tmlPortField;
            }
            set {
                this.tmlPortField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TmlPortSpecified {
            get {
                return this.tmlPortFieldSpecified;
            }
            set {
                this.tmlPortFieldSpecified = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double ParkingPosition {
            get {
                return this.parkingPositionField;
            }
            set {
                this.parkingPositionField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ParkingPositionSpecified {
            get {
                return this.parkingPositionFieldSpecified;
            }
            set {
                this.parkingPositionFieldSpecified = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool UseMotionStatus {
            get {
                return this.useMotionStatusField;
            }
            set {
                this.useMotionStatusField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UseMotionStatusSpecified {
            get {
                return this.useMotionStatusFieldSpecified;
            }
            set {
                this.useMotionStatusFieldSpecified = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public TmlTransportType TmlTransport {
            get {
                return this.tmlTransportField;
            }
            set {
                this.tmlTransportField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TmlTransportSpecified {
            get {
                return this.tmlTransportFieldSpecified;
            }
            set {
                this.tmlTransportFieldSpecified = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool HallEmulationPresent {
            get {
                return this.hallEmulationPresentField;
            }
            set {
                this.hallEmulationPresentField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int HallEmulationOffset {
            get {
                return this.hallEmulationOffsetField;
            }
            set {
                this.hallEmulationOffsetField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HallEmulationOffsetSpecified {
            get {
                return this.hallEmulationOffsetFieldSpecified;
            }
            set {
                this.hallEmulationOffsetFieldSpecified = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int HallEmulationCode {
            get {
                return this.hallEmulationCodeField;
            }
            set {
                this.hallEmulationCodeField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HallEmulationCodeSpecified {
            get {
                return this.hallEmulationCodeFieldSpecified;
            }
            set {
                this.hallEmulationCodeFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double TargetingSpeed {
            get {
                return this.targetingSpeedField;
            }
            set {
                this.targetingSpeedField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TargetingSpeedSpecified {
            get {
                return this.targetingSpeedFieldSpecified;
            }
            set {
                this.targetingSpeedFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class TmlMotor_1_ParametersType : TmlMotorParametersType {
        
        private TmlSetupType tmlSetupField;
        
        private TmlSetupType tmlSetupPosField;
        
        private TmlSetupType tmlSetupWorkField;
        
        private int gearBoxField;
        
        private bool gearBoxFieldSpecified;
        
        private int forbiddenSectorField;
        
        private bool forbiddenSectorFieldSpecified;
        
        private double returnSpeedField;
        
        private bool returnSpeedFieldSpecified;
        
        private int rotationAccuracyField;
        
        private bool rotationAccuracyFieldSpecified;
        
        private double timeCorrField;
        
        private bool timeCorrFieldSpecified;
        
        private bool completePassField;
        
        private bool completePassFieldSpecified;
        
        private double velocityFactorField;
        
        private int inputAxisEncoderCountField;
        
        private bool inputAxisEncoderCountFieldSpecified;
        
        public TmlMotor_1_ParametersType() {
            this.velocityFactorField = 1D;
        }
        
        /// <remarks/>
        public TmlSetupType TmlSetup {
            get {
                return this.tmlSetupField;
            }
            set {
                this.tmlSetupField = value;
            }
        }
        
        
        /// <remarks/>
        public TmlSetupType TmlSetupPos {
            get {
                return this.tmlSetupPosField;
            }
            set {
                this.tmlSetupPosField = value;
            }
        }
        
        
        /// <remarks/>
        public TmlSetupType TmlSetupWork {
            get {
                return this.tmlSetupWorkField;
            }
            set {
                this.tmlSetupWorkField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int GearBox {
            get {
                return this.gearBoxField;
            }
            set {
                this.gearBoxField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GearBoxSpecified {
            get {
                return this.gearBoxFieldSpecified;
            }
            set {
                this.gearBoxFieldSpecified = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ForbiddenSector {
            get {
                return this.forbiddenSectorField;
            }
            set {
                this.forbiddenSectorField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ForbiddenSectorSpecified {
            get {
                return this.forbiddenSectorFieldSpecified;
            }
            set {
                this.forbiddenSectorFieldSpecified = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double ReturnSpeed {
            get {
                return this.returnSpeedField;
            }
            set {
                this.returnSpeedField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReturnSpeedSpecified {
            get {
                return this.returnSpeedFieldSpecified;
            }
            set {
                this.returnSpeedFieldSpecified = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int RotationAccuracy {
            get {
                return this.rotationAccuracyField;
            }
            set {
                this.rotationAccuracyField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RotationAccuracySpecified {
            get {
                return this.rotationAccuracyFieldSpecified;
            }
            set {
                this.rotationAccuracyFieldSpecified = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double TimeCorr {
            get {
                return this.timeCorrField;
            }
            set {
                this.timeCorrField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TimeCorrSpecified {
            get {
                return this.timeCorrFieldSpecified;
            }
            set {
                this.timeCorrFieldSpecified = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool CompletePass {
            get {
                return this.completePassField;
            }
            set {
                this.completePassField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CompletePassSpecified {
            get {
                return this.completePassFieldSpecified;
            }
            set {
                this.completePassFieldSpecified = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(1D)]
        public double VelocityFactor {
            get {
                return this.velocityFactorField;
            }
            set {
                this.velocityFactorField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int InputAxisEncoderCount {
            get {
                return this.inputAxisEncoderCountField;
            }
            set {
                this.inputAxisEncoderCountField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool InputAxisEncoderCountSpecified {
            get {
                return this.inputAxisEncoderCountFieldSpecified;
            }
            set {
                this.inputAxisEncoderCountFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class TmlMotor_ParametersType : TmlMotorParametersType {
        
        private bool chkMirrorZeroField;
        
        private bool chkMirrorZeroFieldSpecified;
        
        private bool mirrorDownField;
        
        private bool mirrorDownFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ChkMirrorZero {
            get {
                return this.chkMirrorZeroField;
            }
            set {
                this.chkMirrorZeroField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ChkMirrorZeroSpecified {
            get {
                return this.chkMirrorZeroFieldSpecified;
            }
            set {
                this.chkMirrorZeroFieldSpecified = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool MirrorDown {
            get {
                return this.mirrorDownField;
            }
            set {
                this.mirrorDownField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MirrorDownSpecified {
            get {
                return this.mirrorDownFieldSpecified;
            }
            set {
                this.mirrorDownFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TmlMotor_1Type))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TmlMotor_0Type))]
    public abstract class TmlMotor_x_Type {
        
        private bool enabledField;
        
        private bool enabledFieldSpecified;
        
        private int hWModifyNField;
        
        private bool hWModifyNFieldSpecified;
        
        private string mODULE_DESCRField;
        
        private AxisRole roleField;
        
        private bool roleFieldSpecified;
        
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
        public AxisRole Role {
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
    public class TmlMotor_1Type : TmlMotor_x_Type {
        
        private TmlMotor_1_ParametersType tmlMotor_1_ParametersField;
        
        /// <remarks/>
        public TmlMotor_1_ParametersType TmlMotor_1_Parameters {
            get {
                return this.tmlMotor_1_ParametersField;
            }
            set {
                this.tmlMotor_1_ParametersField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class TmlMotor_0Type : TmlMotor_x_Type {
        
        private TmlMotor_ParametersType tmlMotor_0_ParametersField;
        
        /// <remarks/>
        public TmlMotor_ParametersType TmlMotor_0_Parameters {
            get {
                return this.tmlMotor_0_ParametersField;
            }
            set {
                this.tmlMotor_0_ParametersField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class TmlMotorsType {
        
        private TmlMotor_0Type tmlMotor_0Field;
        
        private TmlMotor_1Type tmlMotor_1Field;
        
        /// <remarks/>
        public TmlMotor_0Type TmlMotor_0 {
            get {
                return this.tmlMotor_0Field;
            }
            set {
                this.tmlMotor_0Field = value;
            }
        }
        
        
        /// <remarks/>
        public TmlMotor_1Type TmlMotor_1 {
            get {
                return this.tmlMotor_1Field;
            }
            set {
                this.tmlMotor_1Field = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class DeflectionSystemType {
        
        private object itemField;
        
        private SupportType supportField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TmlMotors", typeof(TmlMotorsType))]
        [System.Xml.Serialization.XmlElementAttribute("SpiralMotors", typeof(SpiralMotorsType))]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        /// <remarks/>
        public SupportType Support {
            get {
                return this.supportField;
            }
            set {
                this.supportField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class FilterRangeType {
        
        private string nameField;
        
        private double lowFrequencyField;
        
        private bool lowFrequencyFieldSpecified;
        
        private double highFrequencyField;
        
        private bool highFrequencyFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double LowFrequency {
            get {
                return this.lowFrequencyField;
            }
            set {
                this.lowFrequencyField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LowFrequencySpecified {
            get {
                return this.lowFrequencyFieldSpecified;
            }
            set {
                this.lowFrequencyFieldSpecified = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double HighFrequency {
            get {
                return this.highFrequencyField;
            }
            set {
                this.highFrequencyField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HighFrequencySpecified {
            get {
                return this.highFrequencyFieldSpecified;
            }
            set {
                this.highFrequencyFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class OutputDividerType {
        
        private int divKField;
        
        private double lowFrequencyLimitField;
        
        private double highFrequencyLimitField;
        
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
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double LowFrequencyLimit {
            get {
                return this.lowFrequencyLimitField;
            }
            set {
                this.lowFrequencyLimitField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double HighFrequencyLimit {
            get {
                return this.highFrequencyLimitField;
            }
            set {
                this.highFrequencyLimitField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class OscillatorType {
        
        private OutputDividerType[] outputDividerField;
        
        private OscIDType oscIDField;
        
        private bool oscIDFieldSpecified;
        
        private OscBrandType oscTypeField;
        
        private bool oscTypeFieldSpecified;
        
        private OscRoleType oscRoleField;
        
        private bool oscRoleFieldSpecified;
        
        private OscActivityType oscActivityField;
        
        private bool oscActivityFieldSpecified;
        
        private int dividerMinField;
        
        private bool dividerMinFieldSpecified;
        
        private int dividerMaxField;
        
        private bool dividerMaxFieldSpecified;
        
        private int multiplierMinField;
        
        private bool multiplierMinFieldSpecified;
        
        private int multiplierMaxField;
        
        private bool multiplierMaxFieldSpecified;
        
        private double referenceLowField;
        
        private bool referenceLowFieldSpecified;
        
        private double referenceHighField;
        
        private bool referenceHighFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("OutputDivider")]
        public OutputDividerType[] OutputDivider {
            get {
                return this.outputDividerField;
            }
            set {
                this.outputDividerField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public OscIDType OscID {
            get {
                return this.oscIDField;
            }
            set {
                this.oscIDField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OscIDSpecified {
            get {
                return this.oscIDFieldSpecified;
            }
            set {
                this.oscIDFieldSpecified = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public OscBrandType OscType {
            get {
                return this.oscTypeField;
            }
            set {
                this.oscTypeField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OscTypeSpecified {
            get {
                return this.oscTypeFieldSpecified;
            }
            set {
                this.oscTypeFieldSpecified = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public OscRoleType OscRole {
            get {
                return this.oscRoleField;
            }
            set {
                this.oscRoleField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OscRoleSpecified {
            get {
                return this.oscRoleFieldSpecified;
            }
            set {
                this.oscRoleFieldSpecified = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public OscActivityType OscActivity {
            get {
                return this.oscActivityField;
            }
            set {
                this.oscActivityField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OscActivitySpecified {
            get {
                return this.oscActivityFieldSpecified;
            }
            set {
                this.oscActivityFieldSpecified = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int DividerMin {
            get {
                return this.dividerMinField;
            }
            set {
                this.dividerMinField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DividerMinSpecified {
            get {
                return this.dividerMinFieldSpecified;
            }
            set {
                this.dividerMinFieldSpecified = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int DividerMax {
            get {
                return this.dividerMaxField;
            }
            set {
                this.dividerMaxField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DividerMaxSpecified {
            get {
                return this.dividerMaxFieldSpecified;
            }
            set {
                this.dividerMaxFieldSpecified = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MultiplierMin {
            get {
                return this.multiplierMinField;
            }
            set {
                this.multiplierMinField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MultiplierMinSpecified {
            get {
                return this.multiplierMinFieldSpecified;
            }
            set {
                this.multiplierMinFieldSpecified = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MultiplierMax {
            get {
                return this.multiplierMaxField;
            }
            set {
                this.multiplierMaxField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MultiplierMaxSpecified {
            get {
                return this.multiplierMaxFieldSpecified;
            }
            set {
                this.multiplierMaxFieldSpecified = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double ReferenceLow {
            get {
                return this.referenceLowField;
            }
            set {
                this.referenceLowField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReferenceLowSpecified {
            get {
                return this.referenceLowFieldSpecified;
            }
            set {
                this.referenceLowFieldSpecified = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double ReferenceHigh {
            get {
                return this.referenceHighField;
            }
            set {
                this.referenceHighField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReferenceHighSpecified {
            get {
                return this.referenceHighFieldSpecified;
            }
            set {
                this.referenceHighFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class AD0GN_ParametersType {
        
        private double aField;
        
        private double bField;
        
        private int valueField;
        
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
        public int Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class FBAudioIndicatorType {
        
        private bool enabledField;
        
        private bool enabledFieldSpecified;
        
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
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class FBCBUSDataStreamType {
        
        private bool enabledField;
        
        private bool enabledFieldSpecified;
        
        private StreamRole roleField;
        
        private bool roleFieldSpecified;
        
        private PacketId packetIdField;
        
        private bool packetIdFieldSpecified;
        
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
        public StreamRole Role {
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
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public PacketId PacketId {
            get {
                return this.packetIdField;
            }
            set {
                this.packetIdField = value;
            }
        }
        
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PacketIdSpecified {
            get {
                return this.packetIdFieldSpecified;
            }
            set {
                this.packetIdFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="hwc")]
    public class FBFanType {
        
        private bool enabledField;
        
        private bool enabledFieldSpecified;
        
        private FanRole roleField;
        
        private bool roleFieldSpecified;
        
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
        public FanRole Role {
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
}
