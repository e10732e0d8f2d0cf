using System;
using System.Xml;
using System.Xml.Serialization;

namespace melvania.processing.mflib {
	using System.Diagnostics;
	using System.Xml.Serialization;
    using System;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.Xml;

[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
public class MFProjectType {
    
    private FiltersParameters paramsField;
    
    private ScanHeadType headField;
    
    private MFSceneType sceneField;
    
    private SavedRSPadCSType resultField;
    
    private int maxTempFileNumberField;
    
    private string scanNameField;
    
    private string zendeNixNameField;
    
    private string confNameField;
    
    private int eVResolutionField;
    
    private int eVSupportField;
    
    private int eVTopField;
    
    public FiltersParameters Params {
        get {
            return this.paramsField;
        }
        set {
            this.paramsField = value;
        }
    }
    
    public ScanHeadType Head {
        get {
            return this.headField;
        }
        set {
            this.headField = value;
        }
    }
    
    public MFSceneType Scene {
        get {
            return this.sceneField;
        }
        set {
            this.sceneField = value;
        }
    }
    
    public SavedRSPadCSType Result {
        get {
            return this.resultField;
        }
        set {
            this.resultField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int MaxTempFileNumber {
        get {
            return this.maxTempFileNumberField;
        }
        set {
            this.maxTempFileNumberField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string ScanName {
        get {
            return this.scanNameField;
        }
        set {
            this.scanNameField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string ZENDENIXName {
        get {
            return this.zendeNixNameField;
        }
        set {
            this.zendeNixNameField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string ConfName {
        get {
            return this.confNameField;
        }
        set {
            this.confNameField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int EVResolution {
        get {
            return this.eVResolutionField;
        }
        set {
            this.eVResolutionField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int EVSupport {
        get {
            return this.eVSupportField;
        }
        set {
            this.eVSupportField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int EVTop {
        get {
            return this.eVTopField;
        }
        set {
            this.eVTopField = value;
        }
    }
}

[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class FiltersParameters {
    
    private ProjManageType projectManageField;
    
    private FiltersType filtersField;
    
    private MakeScanType makeScanField;
    
    private MakePictureType makePictureField;
    
    private PointCloudType pointCloudField;
    
    private PointCloudType pointCloudExField;
    
    private MakeMeshType makeMeshField;
    
    private MakeMeshType makeMeshExField;
    
    private FiltersParametersVersion versionField;
    
    private string processingClassField;

	public FiltersParameters()
	{
		this.processingClassField = "unknown";
	}

    public ProjManageType ProjectManage {
        get {
            return this.projectManageField;
        }
        set {
            this.projectManageField = value;
        }
    }
    
    public FiltersType Filters {
        get {
            return this.filtersField;
        }
        set {
            this.filtersField = value;
        }
    }
    
    public MakeScanType MakeScan {
        get {
            return this.makeScanField;
        }
        set {
            this.makeScanField = value;
        }
    }
    
    public MakePictureType MakePicture {
        get {
            return this.makePictureField;
        }
        set {
            this.makePictureField = value;
        }
    }
    
    public PointCloudType PointCloud {
        get {
            return this.pointCloudField;
        }
        set {
            this.pointCloudField = value;
        }
    }
    
    public PointCloudType PointCloudEx {
        get {
            return this.pointCloudExField;
        }
        set {
            this.pointCloudExField = value;
        }
    }
    
    public MakeMeshType MakeMesh {
        get {
            return this.makeMeshField;
        }
        set {
            this.makeMeshField = value;
        }
    }
    
    public MakeMeshType MakeMeshEx {
        get {
            return this.makeMeshExField;
        }
        set {
            this.makeMeshExField = value;
        }
    }
    
    public FiltersParametersVersion Version {
        get {
            return this.versionField;
        }
        set {
            this.versionField = value;
        }
    }
    
    [System.ComponentModel.DefaultValueAttribute("unknown")]
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string ProcessingClass {
        get {
            return this.processingClassField;
        }
        set {
            this.processingClassField = value;
        }
    }
}

[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class ProjManageType {
    
    private bool saveResolvedPointsField;

	public ProjManageType()
	{
	    this.saveResolvedPointsField = true;
	}

    [System.ComponentModel.DefaultValueAttribute(true)]
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool SaveResolvedPoints {
        get {
            return this.saveResolvedPointsField;
        }
        set {
            this.saveResolvedPointsField = value;
        }
    }
}

[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class MFCloudType {
    
    private PointCloudType parmField;
    
    private string fileNameField;
    
    private bool qCompleteField;

	public MFCloudType()
	{
		this.qCompleteField = false;
	}

    public PointCloudType Parm {
        get {
            return this.parmField;
        }
        set {
            this.parmField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string FileName {
        get {
            return this.fileNameField;
        }
        set {
            this.fileNameField = value;
        }
    }
    
    [System.ComponentModel.DefaultValueAttribute(false)]
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool qComplete {
        get {
            return this.qCompleteField;
        }
        set {
            this.qCompleteField = value;
        }
    }
}
}
