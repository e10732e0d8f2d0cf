// Namespaces that files of this layer import and that hold no type of their own.
namespace melvania.GB.Ray { }
namespace melvania.lib.SDK.Params { }
namespace melvania.lib.Util { }
namespace norlania.lib.icc { }
namespace norlania.lib.str { }
namespace norlania.ptsdk { }
