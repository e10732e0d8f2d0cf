using System;
using System.Xml;
using System.Reflection;

using Obratec.DataBinding;

namespace Obratec.Repository.XmlRepository
{
    /// <summary>
    /// Mapping of persistent properties and fields to an XmlNode.
    /// </summary>
    public class PersistentElement : MarshalByRefObject, IBindingMember
    {
        #region Fields

        /// <summary>
        /// Reflection <see cref="PropertyInfo"/> for a <see cref="PersistentElement"/> bound to a property.
        /// </summary>
        private PropertyInfo _propertyInfo;

        /// <summary>
        /// Reflection <see cref="FieldInfo"/> for a <see cref="PersistentElement"/> bound to a field.
        /// </summary>
        private FieldInfo _fieldInfo;

        /// <summary>
        /// Element name in XML file.
        /// </summary>
        private string _nameInXml;

        /// <summary>
        /// This <see cref="PersistentElement"/>'s object.
        /// </summary>
        private object _parent;

        /// <summary>
        /// Index parameters for <see cref="PropertyInfo"/> accessors.
        /// Applies to <see cref="PersistentElement"/>s bound
        /// to a property.
        /// </summary>
        private object[] _parameters;

        /// <summary>
        /// Event set for this <see cref="PersistentElement"/>.
        /// </summary>
        private Obratec.DataBinding.BindingEventSet _bindingEvents;

        /// <summary>
        /// Instance <see cref="bool"/> field controlling a "Found" state.
        /// </summary>
        protected bool found;

        /// <summary>
        /// Revision, only elements with a specific revision can be deserialized.
        /// </summary>
        protected int revision;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new <see cref="PersistentElement"/>.
        /// </summary>
        /// <param name="parent">Parent object.</param>
        /// <param name="name">Persistent element name.</param>
        /// <param name="nameInXml">XML element name.</param>
        /// <param name="inRevision">Revision (1 onwards).</param>
        /// <param name="indexParameters">
        /// Parameters to use when accessing indexed properties.  Typically used when a persistent element is
        /// a collection but is not elements are not enumerable (for example persistent arrays).
        /// </param>
        public PersistentElement(object parent, string name, string nameInXml, int inRevision, params object[] indexParameters)
        {
            // The revision is set to 1 before CreateThis, so the check below always sees 1; the
            // supplied inRevision is stored without being validated.
            this.revision = 1;
            CreateThis(parent, name, nameInXml, indexParameters);
            if (revision < 1)
            {
                throw new XmlRepositoryException("revision must be >= 1");
            }
            this.revision = inRevision;
        }

        /// <summary>
        /// Initializes a new <see cref="PersistentElement"/>.
        /// </summary>
        /// <param name="parent">Parent object.</param>
        /// <param name="name">Persistent element name.</param>
        /// <param name="nameInXml">XML element name.</param>
        /// <param name="indexParameters">
        /// Parameters to use when accessing indexed properties.  Typically used when a persistent element is
        /// a collection but is not elements are not enumerable (for example persistent arrays).
        /// </param>
        public PersistentElement(object parent, string name, string nameInXml, params object[] indexParameters)
        {
            this.revision = 1;
            // Elements built without a revision default to revision 1.
            CreateThis(parent, name, nameInXml, indexParameters);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Object that control persistent element belongs to.
        /// </summary>
        public object Parent
        {
            get
            {
                return _parent;
            }
        }

        /// <summary>
        /// Returns element name.
        /// </summary>
        public string Name
        {
            get
            {
                if (_propertyInfo != null)
                {
                    return _propertyInfo.Name;
                }
                else
                {
                    return _fieldInfo.Name;
                }
            }
        }

        /// <summary>
        /// Returns element name, as specified in XML.
        /// </summary>
        public string NameInXml
        {
            get
            {
                return this._nameInXml;
            }
        }

        /// <summary>
        /// Returns element type.
        /// </summary>
        public Type Type
        {
            get
            {
                if (_propertyInfo != null)
                {
                    return _propertyInfo.PropertyType;
                }
                else
                {
                    return _fieldInfo.FieldType;
                }
            }
        }

        /// <summary>
        /// Gets the custom attributes of the backing property or field of this PersistentElement.
        /// </summary>
        public object[] CustomAttributes
        {
            get
            {
                if (_propertyInfo != null)
                {
                    return _propertyInfo.GetCustomAttributes(true);
                }
                else
                {
                    return _fieldInfo.GetCustomAttributes(true);
                }
            }
        }

        /// <summary>
        /// Tells if this PersistentElement's value has been Found.
        /// </summary>
        public bool Found
        {
            get
            {
                return found;
            }
            set
            {
                found = value;
            }
        }

        /// <summary>
        /// Gets this PersistentElement's revision.
        /// </summary>
        public int Revision
        {
            get
            {
                return revision;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Binds this element to the named property or field of <paramref name="parent"/>.
        /// </summary>
        protected void CreateThis(object parent, string name, string nameInXml, params object[] indexParameters)
        {
            this._parent = parent;
            _bindingEvents = new Obratec.DataBinding.BindingEventSet(parent);

            // Null becomes an empty array, so a plain property gets no index arguments.
            this.IndexParameters = indexParameters;

            // Only public instance properties declared directly on the parent's type are found
            // here; inherited ones fall through to path resolution.
            _propertyInfo = parent.GetType().GetProperty(
                name,
                BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public);
            if (_propertyInfo == null)
            {
                // The path resolution may replace _parent with the object that owns the final
                // property in the path, and may replace _parameters with its index.
                _propertyInfo = PersistentElement.GetProperty(ref this._parent, name, ref _parameters);
            }

            if (_propertyInfo == null)
            {
                // As a fallback, instance fields are looked up, both public and non-public.
                _fieldInfo = parent.GetType().GetField(
                    name,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (_fieldInfo == null)
                {
                    throw new XmlRepositoryException("Element " + name + " not found");
                }
            }
            else
            {
                // A property must be both readable and writable so that it can be saved and
                // restored.
                if (!(_propertyInfo.CanRead && _propertyInfo.CanWrite))
                {
                    throw new XmlRepositoryException("Property " + _propertyInfo.Name + " must have both a get and set method.  Consider using a class field instead of the Property");
                }
            }

            this._nameInXml = nameInXml;
        }

        /// <summary>
        /// Gets or sets the ref value.
        /// </summary>
        public object Value
        {
            get
            {
                if (_propertyInfo != null)
                {
                    return _propertyInfo.GetValue(this._parent, _parameters);
                }
                else
                {
                    return _fieldInfo.GetValue(this._parent);
                }
            }
            set
            {
                if (_propertyInfo != null)
                {
                    _propertyInfo.SetValue(this._parent, value, _parameters);
                }
                else
                {
                    _fieldInfo.SetValue(this._parent, value);
                }
            }
        }

        /// <summary>
        /// Returns whether the element can be read.
        /// </summary>
        public bool CanRead
        {
            get
            {
                // A field always counts as readable.
                return _propertyInfo == null || _propertyInfo.CanRead;
            }
        }

        /// <summary>
        /// Returns whether the element can be written to.
        /// </summary>
        public bool CanWrite
        {
            get
            {
                return _propertyInfo == null || _propertyInfo.CanWrite;
            }
        }

        /// <summary>
        /// Index parameters for a property. Returns an empty array if the underlying binding
        /// member is a field, or it is a property with no parameters.
        /// </summary>
        public object[] IndexParameters
        {
            get
            {
                return _parameters;
            }

            set
            {
                this._parameters = (value != null) ? value : new object[] { };
            }
        }

        /// <summary>
        /// Information for each parameter defined for a underlying property. 
        /// Returns null if the underlying binding member is itself a field.
        /// </summary>
        public ParameterInfo[] IndexParameterInfo
        {
            get
            {
                if (_propertyInfo != null)
                {
                    return _propertyInfo.GetIndexParameters();
                }
                return null;
            }
        }

        /// <summary>
        /// Returns default bindings events for this binding property.
        /// </summary>
        public BindingEventSet Events
        {
            get
            {
                return _bindingEvents;
            }
        }

        /// <summary>
        /// Returns the string representation of this binding member.
        /// </summary>
        /// <returns>The name of this binding member, followed by the index list.</returns>
        public override string ToString()
        {
            // Build a collection descriptor if needed
            string collectionCtor;
            // For example, index parameters (2, "a") give "Name[2,\"a\"]"; with no parameters only
            // the name is returned.
            if (this.IndexParameters.Length > 0)
            {
                collectionCtor = "[";
                foreach (object parameter in this.IndexParameters)
                {
                    // Strings are quoted so that string keys can be told apart from numeric
                    // indices.
                    if (parameter.GetType() == typeof(string))
                    {
                        collectionCtor += String.Format("\"{0}\",", parameter);
                    }
                    else
                    {
                        collectionCtor += parameter.ToString() + ",";
                    }
                }
                // The trailing comma left by the loop is removed before the closing bracket is
                // added.
                collectionCtor = collectionCtor.TrimEnd(",".ToCharArray()) + "]";
            }
            else
            {
                collectionCtor = "";
            }

            return this.Name + collectionCtor;
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Gets the type info for the [possibly] indexed property named by <paramref name="propertyName"/>.
        /// </summary>
        /// <param name="parent">Property owner or ancestor.</param>
        /// <param name="propertyName">
        /// Property name. Can be indexed: property[parameter1,parameter2,...,parameterN] where the parameters represent zero-based indices.
        /// </param>
        /// <param name="parameters">Output property indices.</param>
        /// <returns>Type info for <paramref name="propertyName"/>.</returns>
        internal static PropertyInfo GetProperty(ref object parent, string propertyName, ref object[] parameters)
        {
            PropertyInfo result = null;
            
            Type parentType = parent.GetType();
            // For example, "A.B[3]" resolves A on the parent, then looks up B with an int index of
            // 3.
            PathEntry[] path = PathEntry.SplitPath(propertyName);
            for (int i = 0; i < path.Length; i++)
            {
                PathEntry entry = path[i];
                object[] entryParameters = new object[] { };
                if (entry.Parameter.Length > 0)
                {
                    // Try and convert index to an int
                    try
                    {
                        // A numeric index becomes an int; anything else is kept as a string key.
                        entryParameters = new object[] { int.Parse(entry.Parameter) };
                    }
                    catch (FormatException)
                    {
                        entryParameters = new object[] { entry.Parameter };
                    }
                    // Index this entry or the ultimate property
                    if (i == path.Length - 1)
                    {
                        // Index into the ultimate property
                        parameters = entryParameters;
                    }
                }
                else
                {
                    if (i == path.Length - 1)
                    {
                        // For the final entry with no index in the path, the caller's parameters
                        // are used.
                        entryParameters = parameters;
                    }
                }
                // The property lookup matches on the index argument types, so an int index and a
                // string key find different indexers.
                result = parentType.GetProperty(entry.Name, Type.GetTypeArray(entryParameters));
                if (result != null && i < path.Length - 1)
                {
                    // Intermediate entries are evaluated on the live object, which moves parent
                    // down the path.
                    parent = result.GetValue(parent, entryParameters);
                    // If the intermediate value is null, its declared type is used so the lookup
                    // can continue.
                    parentType = (parent == null ? result.PropertyType : parent.GetType());
                }
            }

            // Null when the final entry is not found.
            return result;
        }
        
        #endregion

        /// <summary>
        /// Overriden addressing <see cref="MarshalByRefObject"/> lifetime issue.
        /// </summary>
        /// <returns>Returns null.</returns>
        public override object InitializeLifetimeService()
        {
            // Returning null gives an infinite remoting lease, so the proxy is not collected while
            // it is still in use.
            return null;
        }

    }
}
