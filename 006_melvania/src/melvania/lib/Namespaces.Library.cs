// Namespaces that files of the library layer (Streaming, StreamFormats, RelPRV, RelPRVClasses, RSParm, Layers) import and that hold no type of their own.
namespace melvania.lib.FileProcessing { }
namespace melvania.lib.Loaders { }
namespace melvania.lib.Services { }
namespace Surphaser { }
