// Namespaces that files of 007 import and that hold no type of their own.
namespace surphasersdk { }
