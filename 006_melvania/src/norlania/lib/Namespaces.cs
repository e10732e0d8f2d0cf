// Namespaces that files of this layer import and that hold no type of their own.
namespace melvania.core.math.geom { }
namespace melvania.core.math { }
namespace melvania.lib.Util { }
namespace zendenix.control { }
namespace zendenix.geometry { }
