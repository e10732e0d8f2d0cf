using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace melvania.processing.mflib
{
    [Serializable]
    [GeneratedCode("xsd", "2.0.50727.1432")]
    public enum RU_Algorithm
    {
        Direct = 0,
        [XmlEnum("Heuristic 1D")]
        Heuristic1D = 1,
    }

    [Serializable]
    [GeneratedCode("xsd", "2.0.50727.1432")]
    public enum RU_CorrectPasses
    {
        None = 0,
        Fast = 1,
        Smart = 2,
    }
}
