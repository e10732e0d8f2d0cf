// Namespaces that files of 006's processing import and that hold no type of their own.
namespace melvania.core.math.geom { }
namespace melvania.core.math { }
namespace melvania.corrstructs { }
namespace melvania.lib.App { }
namespace melvania.lib.arraysupported { }
namespace melvania.lib.Collections { }
namespace melvania.lib.Gen.BCF { }
namespace melvania.lib.patterns { }
namespace melvania.lib.ProtocolBuffers { }
namespace melvania.lib.SDK.Params { }
namespace melvania.lib.Sys { }
namespace melvania.lib.Util { }
namespace melvania.lib.Xml { }
namespace melvania.DxExport.IGS { }
namespace melvania.DxExport.Recognizers { }
namespace melvania.processing.types { }
namespace melvania.processing.util { }
namespace melvania.processing.mflib.log { }
namespace melvania.processing.mflib.mesh { }
namespace melvania.processing.mflib.readcommon { }
namespace melvania.processing.mflib.rtools { }
namespace norlania.lib.data { }
namespace norlania.lib.Internal { }
namespace norlania.lib.math.map { }
namespace norlania.lib.math.mmath { }
namespace melvania.processing.mflib.mesh.labquad { }
namespace melvania.processing.mflib.mesh.lidar { }
namespace melvania.processing.mflib.mesh.ptb { }
namespace melvania.processing.mflib.mesh.slice { }
namespace bs.task { }
namespace melvania.GB.Ray
{
    /// <summary>Imported statically by RayCorr; holds no member.</summary>
    public static class RayCorr2 { }
}
namespace Autodeflector { }
