/*
 * Loads a configuration object of type T from an XML file, with DTD processing prohibited and no
 * external resolver. It returns either the loaded object, a fresh T or default(T).
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace norlania.lib.system
{

    /// <summary>
    /// Contains unteremplated loader functions.
    /// </summary>
    public class BasicConfigLoader
    {
        public BasicConfigLoader() { }
    }

    /// <summary>
    /// Loads xmlconfig into memory
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class XmlConfigLoader<T> : BasicConfigLoader where T : IXmlConfig, new()
    {

        /// <summary>
        /// On any failure, a missing file or malformed XML included, this returns new T() when
        /// createNew is set, without calling OnLoaded, and otherwise default(T). A returned object
        /// carries fileName, so a later Save writes back to the same path.
        /// </summary>
        public static T Load(string fileName, bool createNew)
        {
            T p;
            try
            {
                XmlSerializer paramsSerializer = new XmlSerializer(typeof(T));
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                using (XmlReader xr = XmlReader.Create(fs, settings))
                {
                    p = (T)paramsSerializer.Deserialize(xr);
                }

                // OnLoaded runs only after deserialization succeeds, and an exception it throws
                // also takes the failure path.
                p.OnLoaded();
            }
            catch (System.Exception)
            {
                if (createNew) 
                    p = new T();
                else
                    return default(T);            
            }
            
            p.SetFileName(fileName);
            return p;
        }
    }

}
