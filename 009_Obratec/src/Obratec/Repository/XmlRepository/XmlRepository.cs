/*
 * Reads and writes object graphs as XML by hand. It uses two contracts: IPersistentElements
 * exposes a Hashtable of PersistentElement bindings keyed by XML name, and IList marks repeated
 * items. CommonWriteXml walks bindings, lists and plain values, and wraps complex nodes in an
 * element named after the binding or the item's short type name. CommonReadXml mirrors that
 * wrapping, matches elements to bindings by name in any order, and parses leaf text through
 * StringToValue. Numbers go through one shared invariant culture both ways, and an object's
 * version decides, via AllMandatoryFieldsFound, which bindings a file must contain.
 */
using System;
using System.Xml;
using System.Collections;
using System.IO;
using System.Xml.Serialization;
using System.Text;
using Obratec.Logging;
using System.Globalization;

namespace Obratec.Repository.XmlRepository
{	
	public class XmlRepository
    {
        /// <summary>
        /// Shared by all instances and set once by the static constructor. Both writing and parsing
        /// of numbers use it, so a file's decimal separator does not depend on the machine's
        /// current culture.
        /// </summary>
        public static CultureInfo numberFormat;

        public XmlRepository()
		{
			
		}

        static XmlRepository()
        {
            // An empty culture name gives the invariant culture, and false turns off user
            // overrides; a double 1.5 is written and read as "1.5".
            numberFormat = new System.Globalization.CultureInfo("", false);
        }

		public CultureInfo NumberFormat
		{
			get {return numberFormat;}
		}


		#region public XML_API
        //------------------------- XML API  ------------------------
        public const string ElementName = "element";
        public const string TypeAttributeName = "type";
        public const string VersionName = "Version"; //PersistentElementName
        public const string XmlVersionName = "XmlVersion"; //XMLElement name

		/// <summary>
		/// Complex nodes get a wrapper element named after their binding, both when written and
		/// when read; anything else is a leaf whose element text is the value.
		/// </summary>
		protected bool IsComplexNode(object o)
		{
			if(o is IList || o is IPersistentElements)
				return true;
			
			return false;
		}

		/// <summary>
		/// True for a list with items, or for an element set where at least one binding was marked
		/// Found during the read just done. An empty table, an empty list or any other value gives
		/// false.
		/// </summary>
		protected bool IsNotEmptyComplexNode(object o)
		{
			IList list = o as IList;
			IPersistentElements persElem = o as IPersistentElements;
			if(o is IList && list.Count > 0)
				return true;

			Hashtable ht;
			if(o is IPersistentElements)
			{
				ht = persElem.PersistentElements;
				if(ht.Count > 0)
				{

					foreach(PersistentElement pe in ht.Values)
					{
						if(pe.Found)
						{
							return true;
						}
					}
					return false;
				}
			}           

			return false;				
		}

		/// <summary>
		/// Consumes the start tag named inName, and XmlReader throws if the current element has
		/// another name; the returned type is always null.
		/// </summary>
		protected Type ReadStartElementAndType(XmlReader r, string inName)
		{
			Type elemType = null;
            r.ReadStartElement(inName);

			return elemType;
		}

		public object CommonReadXml(string filename, string nameInXML, ref object objToFill, ArrayList elementObjectTypes)
        {
			XmlTextReader r = null;
			r = new XmlTextReader(filename);
			r.XmlResolver = null;
            object o = CommonReadXml((XmlReader)r, nameInXML, ref objToFill, elementObjectTypes);
            r.Close();
            return o;
		}

        public object CommonReadXml(Stream s, string nameInXML, ref object objToFill, ArrayList elementObjectTypes)
        {
            XmlTextReader r = null;
            r = new XmlTextReader(s);
            r.XmlResolver = null;
            object o = CommonReadXml((XmlReader)r, nameInXML, ref objToFill, elementObjectTypes);
            r.Close();
            return o;
        }

        /// <summary>
        /// Fills objToFill from the reader. It returns the list for IList targets and null for
        /// element sets, which are filled in place through their bindings. Whitespace nodes are
        /// dropped first, so the cursor lands on elements and end tags rather than indentation.
        /// </summary>
        public object CommonReadXml(XmlReader r, string nameInXML, ref object objToFill, ArrayList elementObjectTypes)
		{
			object desiredObject = null;
			bool flagDeserializedElement = false;
			int objectRevision = 1;
            if (r is XmlTextReader)
            {
                (r as XmlTextReader).WhitespaceHandling = WhitespaceHandling.None;
            }

			// Only a fresh reader opens the root element here; nested calls arrive already
			// positioned, and the flag limits the closing ReadEndElement at the end to the root.
			if(r.ReadState == ReadState.Initial)
			{
				ReadStartElementAndType(r, nameInXML);
				flagDeserializedElement = true;
			}

			//if it was IPersistentElements
			if(objToFill is IPersistentElements)
			{
				IPersistentElements ips = objToFill as IPersistentElements;
				Hashtable ht = ips.PersistentElements;

				if(objToFill is IPersistentVersion)
				{
					objectRevision = (objToFill as IPersistentVersion).Version;

					// Adds a binding for the stored version on first use, with revision 100000, so
					// it counts as mandatory only for class revisions that high. An empty binding
					// table gets no version entry.
					if(ht.Count > 0 && !ht.Contains(XmlVersionName))
					{
						ht.Add(XmlVersionName, new PersistentElement(objToFill, VersionName, XmlVersionName, 100000));
					}
				}
				else
				{
					objectRevision = 1;
				}

				//clear ht found flags
				foreach(PersistentElement pe in ht.Values)
				{
					// Found flags live on the bindings and survive between reads, so they are
					// reset before each fill.
					pe.Found = false;	
				}
				
				object subObj = null;
				int i = 0;
				int processedRevision = 1;
				// Each pass consumes one known element and i counts bindings filled; the loop may
				// stop early once no remaining binding is mandatory.
				for(; i < ht.Count; i++)
				{
					bool jumpOut = false;
					// Elements whose name is not a binding key are skipped one by one. Once every
					// binding required for the object's revision is found, reading stops instead
					// and the unknown element is left in place.
					while(!ht.Contains(r.Name))
					{
						// Version 0 counts as 1, as the writer saves it.
						if(objToFill is IPersistentVersion)
						{
							processedRevision = Math.Max(1, (objToFill as IPersistentVersion).Version);
						}

						// Example: with A (revision 1, found) and B (revision 2, not found),
						// version 1 stops here; with version 2 the unknown element is discarded
						// and the search goes on.
						if(AllMandatoryFieldsFound(ht, processedRevision, i))
						{
							jumpOut = true;
							break;
						}
						
						//discard xml data
						r.ReadElementString();
					}
					if(jumpOut)
						break;
					
					PersistentElement bindingElement = ht[r.Name] as PersistentElement;
					// A second element with an already filled name ends the loop rather than
					// overwriting the first value.
					if(bindingElement.Found)
						break;

					// Lists and element sets sit inside a tag named after the binding, as
					// WritePersistantElement writes them, so that tag is opened before the content
					// is read.
					if(IsComplexNode(bindingElement.Value))
					{
						object o = bindingElement.Value;
                        ReadStartElementAndType(r, bindingElement.NameInXml);
					}

					if(bindingElement.Value is IXmlSerializable)
                    {
                        (bindingElement.Value as IXmlSerializable).ReadXml (r);
                    }
                    else
                    {
                        // The result replaces the binding's value, which matters when an array
                        // comes back as a new string array.
                        subObj = CommonReadXml(r, bindingElement, null);
						bindingElement.Value = subObj;
                    }

					// A wrapper with no content is written as a self-closing tag that
					// ReadStartElement consumes whole, so an end tag is read only when content was
					// found. A missing end tag becomes an XmlRepositoryException naming the
					// binding.
					if(IsNotEmptyComplexNode(bindingElement.Value))
					{
						try
						{
							r.ReadEndElement();
						}
						catch
						{
							throw new XmlRepositoryException("Cannot instantiate the XML object: " + bindingElement.NameInXml + ".");
						}
					}

					bindingElement.Found = true;
				}
				if(objToFill is IPersistentVersion)
				{
					// The revision for the final check is the Version as it stands after reading,
					// with a minimum of 1.
					processedRevision = Math.Max(1, (objToFill as IPersistentVersion).Version);
					(objToFill as IPersistentVersion).Version = objectRevision; //we are just filling data, we must not upgrade on read, the object on save					
				}
				
				// Fails only if some binding at or below the revision was never found, or the
				// version is below 1.
				if(!AllMandatoryFieldsFound(ht, processedRevision, i))
				{
					throw new XmlRepositoryException("Number of tags in Xml and object specification don't match for " 
						+ nameInXML + " " + objToFill.GetType().ToString());
                }
			}
			if(objToFill is IList)
			{
				IList list = objToFill as IList;
				// Lists need candidate item types, because item tags are matched by trying each
				// type.
				if(elementObjectTypes == null || elementObjectTypes.Count == 0)
				{
					throw new XmlRepositoryException("invalid elementObject parameter specified for array " +
						nameInXML + " " + objToFill.GetType().ToString());
				}

				object newElement = null;
				object elementToAdd;
				try
				{
					while(true)
					{
						newElement = null;
						// Candidates are tried in order at the current position, and the first
						// whose ReadXml completes gives the item. A type that is not
						// IXmlSerializable fails the cast and is skipped.
						foreach(Type t in elementObjectTypes)
						{
							try
							{
								elementToAdd = Activator.CreateInstance(t);
								bool isCompound = false;
								// Wrapping follows the writer: lists, and element sets that
								// ContainsComplex accepts, sit inside a tag named after the type's
								// short name.
								if(elementToAdd is IList || (elementToAdd is IPersistentElements && ContainsComplex(elementToAdd as IPersistentElements)))
								{
									ReadStartElementAndType(r, t.Name);
									isCompound = true;
								}
								((IXmlSerializable)elementToAdd).ReadXml(r);
								if(isCompound)
                                    r.ReadEndElement();
								newElement = elementToAdd;
							}
							catch(Exception x)
							{
								newElement = null;
								// Repository errors are rethrown with the list's name appended;
								// any other failure just moves on to the next candidate.
								if(x is XmlRepositoryException)
								{
									throw new XmlRepositoryException(x.Message + " for " +
										nameInXML + " " + objToFill.GetType().ToString(), x);
								}
								continue;
							}

							if(newElement != null)
								break;
						}

						// When no candidate reads the current element, the list is taken as
						// complete.
						if(newElement != null)
							//add object to list
							list.Add(newElement);
						else
							break;
					}
				}
				catch(Exception x)
				{
					// Other exceptions end the list quietly, keeping the items added so far.
					if(x is XmlRepositoryException)
					{
						throw new XmlRepositoryException(x.Message + " for " +
							nameInXML + " " + objToFill.GetType().ToString(), x);
					}
				}
				desiredObject = list;
			}

			if(flagDeserializedElement)
				r.ReadEndElement();

			return desiredObject;
        }

		/// <summary>
		/// Reads one binding's value. A list is filled from consecutive String elements when no
		/// item types are given, stopping at the first element that cannot be read that way. A leaf
		/// is parsed from its text into the type of the binding's current value.
		/// </summary>
		public object CommonReadXml(XmlReader r, PersistentElement bindingElement, ArrayList elementObjectTypes) 
		{
			object outObject = null;
			ArrayList arrayList = null;
			object desObj = bindingElement.Value;
			if(desObj is IList)
			{
				IList list = desObj as IList;
				object subObj = null;

				while(true)
				{
					subObj = null;
					try
					{
						if(elementObjectTypes != null)
						{
							foreach(Type t in elementObjectTypes)
							{
								//unknown object
								if(subObj is IXmlSerializable)
								{
									try
									{
										subObj = Activator.CreateInstance(t);
										(subObj as IXmlSerializable).ReadXml(r);
									}
									catch
									{
										continue;
									}
								}
									
								if(subObj != null)
									break;
							}
						}
						else if(subObj == null)
						{
							subObj = r.ReadElementString("String"); 
						}

						if(subObj != null)
						{
							try
							{
								list.Add(subObj);
							}
							catch(NotSupportedException)
							{
								// Fixed-size lists such as arrays throw NotSupportedException on
								// Add, so their items are gathered separately.
								if(arrayList == null)
									arrayList = new ArrayList();
								
								arrayList.Add(subObj);
							}
						}
						else
							break;
					}
					catch
					{
						break;
					}
				}

				//array or other types that cannot be modified into...
				if(arrayList != null)
				{
					// For example, three String elements for a string[] binding give a fresh
					// string[3], which the caller stores back into the binding.
					outObject = new string[arrayList.Count];
					for(int i = 0; i < arrayList.Count; i++)
					{
						(outObject as string[])[i] = arrayList[i] as string;
					}
				}
				else //if succesful - it was modified in place using interface functions
				{
					outObject = desObj;
				}
			}
			else
			{
                string name = r.Name;
				string st = r.ReadElementString();
				// The current value decides the target type, so the binding must hold a non-null
				// value of the right type before reading.
				outObject = StringToValue(st, desObj.GetType());
			}

			return outObject;
		}

		/// <summary>
		/// Any type not listed, such as long or decimal, yields null, and malformed text throws
		/// from the parser.
		/// </summary>
		public object StringToValue(string st, Type desiredType)
		{
			object newValue = null;
			if(desiredType.Equals(typeof(string)))
			{
				newValue = st;
			}
			else if(desiredType.Equals(typeof(int)))
			{
				newValue = int.Parse(st, NumberFormat);
			}
			else if(desiredType.Equals(typeof(ushort)))
			{
				newValue = ushort.Parse(st, NumberFormat);
			}
			else if(desiredType.Equals(typeof(short)))
			{
				newValue = short.Parse(st, NumberFormat);
			}
            else if(desiredType.Equals(typeof(double)))
			{
				newValue = double.Parse(st, NumberFormat);
			}
			else if(desiredType.Equals(typeof(float)))
			{
				newValue = float.Parse(st, NumberFormat);
			}
			else if(desiredType.Equals(typeof(bool)))
			{
				// bool.Parse accepts the "True" and "False" that ToString writes, ignoring case.
				newValue = bool.Parse(st);
			}
			//enumerations, whatever
			else if(desiredType.BaseType.Equals(typeof(System.Enum)))
			{
				// Enums are stored as their underlying number: for an int-based enum, "2" is
				// parsed as int 2 and then converted to the member with value 2.
				newValue = StringToValue(st, System.Enum.GetUnderlyingType(desiredType));
				newValue = System.Enum.ToObject(desiredType, newValue);
			}
			return newValue;
		}

		/// <summary>
		/// UTF-8 without a byte order mark, as in the file overload; closing the XmlTextWriter also
		/// closes the stream.
		/// </summary>
		public void CommonWriteXml(Stream s, string inName, object o)
        {
            XmlWriter w = null;
            // UTF-8 without a byte order mark, so text outside ASCII is kept; ASCII files read the same.
            w = new XmlTextWriter(s, new UTF8Encoding(false));
            CommonWriteXml(w, inName, o);
            w.Close();
        }

		public void CommonWriteXml(string filename, string inName, object o)
        {
            XmlWriter w = null;
            w = new XmlTextWriter(filename, new UTF8Encoding(false));
            CommonWriteXml(w, inName, o);
            w.Close();
        }

        /// <summary>
        /// Decides whether a list item's element set needs its own wrapper. It does when a field
        /// other than Version holds a list, an element set or any class other than string, or when
        /// there is more than one field, not counting XmlVersion. For example, {A} and {A,
        /// XmlVersion} stay unwrapped, while {A, B} and {A, B, XmlVersion} are wrapped.
        /// </summary>
        protected bool ContainsComplex(IPersistentElements o)
        {
            Hashtable ht = o.PersistentElements;
            foreach(PersistentElement pe in ht.Values)
            {
                if(pe.Value != null)
					if(pe.Name != VersionName)
					{
						if(pe.Value is IPersistentElements || 
							(pe.Value.GetType().IsClass && !pe.Value.GetType().Equals(typeof(string))) ||
							pe.Value is IList)
						{
							return true;
						}
					}
            }
			//XML Version counts as an element, too
            if(ht.Values.Count > 1 && !ht.Contains(XmlVersionName))
            {
                return true;
            }
            if(ht.Values.Count > 2 && ht.Contains(XmlVersionName))
            {
                return true;
            }
            return false;

        }

        /// <summary>
        /// A binding is mandatory when its Revision is at or below classRevision. Finding every
        /// binding is an immediate yes; otherwise any mandatory binding not yet Found gives false.
        /// </summary>
        public bool AllMandatoryFieldsFound(Hashtable ht, int classRevision, int foundCount)
        {
            if(classRevision < 1)
            {
                throw new XmlRepositoryException("classRevision must be > 1");
            }
            if(ht.Count == foundCount)
            {
                return true;
            }

            foreach(PersistentElement pe in ht.Values)
            {
                if(pe.Revision <= classRevision && !pe.Found)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Writes o under inName. Element sets write each binding, lists write each item, and other
        /// values become one text element. Formatting is set through an XmlTextWriter cast, so
        /// callers pass that writer type.
        /// </summary>
        public void CommonWriteXml(System.Xml.XmlWriter w, string inName, object o)
		{
			XmlTextWriter tw = w as XmlTextWriter;
			bool flagStartedDocument = false;

			if(o != null)
			{
                string name = o.GetType().Name;
			}
            tw.Formatting = Formatting.Indented;
			tw.Indentation = 4;

            // Only a fresh writer gets the declaration and root tag; nested calls write into the
            // open element, and the flag closes only what was opened here.
            if(w.WriteState == WriteState.Start)
            {          
                w.WriteStartDocument(false);
                w.WriteStartElement(inName);
                
                flagStartedDocument = true;
            }

            if(inName == null || inName == "")
            {
                inName = XmlRepository.ElementName;
            }

            IPersistentElements ips = o as IPersistentElements;
            if(ips != null)
            {
                Hashtable ht = ips.PersistentElements;
				// The version binding is added before writing, and a Version of 0 is saved as 1,
				// matching the reader's minimum revision.
				if(o is IPersistentVersion && ht.Count > 0 && !ht.Contains(XmlVersionName))
				{
					ht.Add(XmlVersionName, new PersistentElement(o, VersionName, XmlVersionName, 100000));
					if((o as IPersistentVersion).Version == 0)
						(o as IPersistentVersion).Version = 1;
				}

                // ElementOrder sets the order and also limits it: keys it does not list, including
                // an added XmlVersion, are not written, and listed keys with no binding are
                // skipped. Without it the Hashtable's order is used, which the reader accepts
                // because it matches by name.
                if(ips.ElementOrder != null && ips.ElementOrder.Length > 0)
                {
                    foreach(string keyName in ips.ElementOrder)
                    {
                        PersistentElement pe = ht[keyName] as PersistentElement;
                        if(pe != null)
                            WritePersistantElement(w, pe);
                    }
                }
                else
                {
                    foreach(PersistentElement pe in ht.Values)
                    {
                        WritePersistantElement(w, pe);
                    }
                }
            }
			if(o is IList)
			{
                IList list = o as IList;
				foreach(object elem in list)
				{
                    Type elemType = elem.GetType();
                    if(elem is IXmlSerializable)
                    {
                        IXmlSerializable isp = elem as IXmlSerializable;
						bool flagStarted = false;
						// Wrapped as the reader expects a list item: a list, or elements with a
						// complex child.
						if(elem is IPersistentElements || elem is IList)
						{
							IPersistentElements pe = elem as IPersistentElements;
							if(elem is IList || ContainsComplex(pe))
							{
                                // Uses the item's short type name, the same name the reader opens
                                // for the matching candidate type.
                                w.WriteStartElement(elem.GetType().Name);
								flagStarted = true;
							}
						}
						isp.WriteXml (w);
						if(flagStarted)
						{
                            w.WriteEndElement();
						}
                    }
                    else
                    {
						bool flag = false;
						IPersistentElements pe = elem as IPersistentElements;
						if(elem is IList || (pe != null && ContainsComplex(pe)))
						{
                            w.WriteStartElement(elem.GetType().Name);
							flag = true;
						}
						// Items that are not IXmlSerializable recurse with their type name as
						// element name, under the same wrapping rule.
						CommonWriteXml(w, elem.GetType().Name, elem);  
						if(flag)
						{
                            w.WriteEndElement();
						}
                    }
				}
			}
			else if(!(o is IPersistentElements))
			{
                // An int-based enum member with value 3 is written as "3", which StringToValue
                // converts back.
                if(o is Enum)
                {
                    Enum en = o as Enum;
                    Type t = Enum.GetUnderlyingType(en.GetType());
                    object newObject = Activator.CreateInstance(t);
                    newObject = Convert.ChangeType(o, t);
                    w.WriteElementString(inName, newObject.ToString());
                }
                else if(o == null)
                {
                    // A null value becomes an empty element.
                    w.WriteElementString(inName, "");
                }
                else
                {
                    // int, short, double and float use the invariant culture; other values, such
                    // as bool or ushort, use their own ToString.
                    string s16 = "";
                    if(o is int)
                    {
                        s16 = ((int)o).ToString(NumberFormat);
                    }
                    else if(o is short)
                    {
                        s16 = ((short)o).ToString(NumberFormat);
                    }
                    else if(o is double)
                    {
                        s16 = ((double)o).ToString(NumberFormat);
                    }
                    else if(o is float)
                    {
                        s16 = ((float)o).ToString(NumberFormat);
                    }
                    else
                    {
                        s16 = o.ToString();
                    }
                    w.WriteElementString(inName, s16);
                }
			}

			if(flagStartedDocument)
			{
                w.WriteEndElement();
			}
        }

		/// <summary>
		/// Lists and element sets get a wrapper named after the binding's XML name, which the
		/// reader opens through ReadStartElementAndType before their content.
		/// </summary>
		private void WritePersistantElement(System.Xml.XmlWriter w, PersistentElement pe)
		{
			bool writtenComplex = false;
			if(this.IsComplexNode(pe.Value))
			{
                w.WriteStartElement(pe.NameInXml);
				writtenComplex = true;
			}
            if(pe.Value is IXmlSerializable)
			{
                IXmlSerializable ipi = pe.Value as IXmlSerializable;
                ipi.WriteXml (w);
			}
			else
			{
				CommonWriteXml(w, pe.NameInXml, pe.Value);
			}
			if(writtenComplex)
			{
                w.WriteEndElement();
			}
	}

		#endregion public XML_API
	}
	
	/// <summary>
	/// The list reader rethrows it with the list name appended, so the message gains one suffix per
	/// nesting level.
	/// </summary>
	public class XmlRepositoryException : Exception
	{			
		public XmlRepositoryException(string input) : base(input)
		{
		}

		public XmlRepositoryException(string input, Exception x) : base(input, x)
		{
		}
	}
}
