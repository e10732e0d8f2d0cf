/*
 * Base for settings objects stored as XML. Save serializes the object's runtime type, so a derived
 * class's public members are written to the file name the object holds; XmlConfigLoader reads the
 * object back and calls OnLoaded.
 */
using System.IO;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace norlania.lib.system
{
    /// <summary>
    /// Provides an abstract interface of the basic xml config.
    /// </summary>
    [DataContract]
    public class XmlConfig : IXmlConfig
    {
        [XmlIgnore]
        private string fileName;

        public XmlConfig(string fn)
        {
            fileName = fn;
        }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor; this one supplies a default file
        /// name.
        /// </summary>
        public XmlConfig():this("none.txt"){ }

        public void SetFileName(string fn) 
        {
            fileName = fn;
        }

        public string GetFileName()
        {
            return fileName; 
        }

        public bool Save()
        {
            // FileMode.Create overwrites an existing file, and any exception, including a
            // serialization failure, yields false.
            try
            {
                System.Type paramsType = GetType();
                XmlSerializer paramsSerializer = new XmlSerializer(paramsType);
                using (FileStream fs = new FileStream(fileName, FileMode.Create))
                {
                    paramsSerializer.Serialize(fs, this);
                }
            }
            catch (System.Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Hook that XmlConfigLoader calls after a successful load; it does nothing here.
        /// </summary>
        public virtual void OnLoaded() 
        {
            
        }
    }
}
