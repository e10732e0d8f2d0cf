using System;
using System.Collections;
using melvania.lib.Gen;
using melvania.lib.Interfaces;

namespace melvania.sc.ScanLib
{
    /// <summary>
    /// Maps CBUS parameter identifiers to CBUS hardware parameters.
    /// </summary>
    public class CBUSMapper
    {
        // parameter id name -> CBUS Parameter
        private Hashtable CBUSMapping;

        public CBUSMapper(ModuleManager mm)
        {
            CBUSMapping = new Hashtable();
        }

        public void AddCBUSMapping(CBUSHParameter chp, CBUSParams _id)
        {
            // Generic is rejected because ids are stored by name and must be unique; a duplicate
            // id makes Add throw.
            if (_id == CBUSParams.Generic)
                throw new Exception(
                    "Attempt to register Generic parameters with CBUS mapping");
            CBUSMapping.Add(_id.ToString(), chp);
        }
    }

}
