// Namespaces that files of 006 import and that hold no type of their own.
namespace melvania.core.math.geom { }
namespace melvania.core.math { }
namespace melvania.lib.Util { }
namespace melvania.lib.Gen.BCF { }
namespace zendenix.control { }
namespace zendenix.geometry { }
namespace norlania.ptsdk { }
namespace norlania.lib.data { }
namespace norlania.lib.extensions { }
namespace norlania.lib.icc { }
namespace norlania.lib.Internal { }
namespace norlania.lib.str { }
namespace norlania.lib.threading { }
namespace norlania.lib.math.calc { }
namespace norlania.lib.math.map { }
namespace norlania.lib.math.mmath { }
namespace norlania.lib.math.util { }
