using System;
using System.Collections;
using System.Reflection;
using System.ComponentModel;
using Obratec.LaserEdge.CustomPropertyGrid.DynamicGridItem;
using Obratec.Logging;
using Obratec.Translation;

namespace Obratec.LaserEdge.CustomPropertyGrid.PropertyOrder
{
    #region PropertyHideAttribute

    /// <summary>
    /// Lists property names for PropertyOrderConverter to leave out of the grid. Names are compared
    /// exactly and case-sensitively.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct |
    AttributeTargets.Property | AttributeTargets.Interface)]
    public class PropertyHideAttribute : Attribute
    {
        #region Private fields

        private string[] hiddenProperties;

        #endregion

        #region Constructor

        public PropertyHideAttribute(params string[] properties)
        {
            hiddenProperties = properties;
        }

        #endregion

        #region Public properties

        public string[] HiddenProperties { get { return hiddenProperties; } }

        #endregion
    }

    #endregion

    #region PropertyOrderAttribute

    /// <summary>
    /// Defines the order of the PropertyGrid entries.
    /// Can be applied to classes or properties.
    /// If applied to a class, the PropertyOrderConvert must be used.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct |
    AttributeTargets.Property | AttributeTargets.Interface)]
    public class PropertyOrderAttribute : Attribute
    {
        #region Private fields

        private string[] propertyOrder;

        #endregion

        #region Constructor

        /// <summary>
        /// Names are given in display order. Properties not named here sort after every named one.
        /// </summary>
        public PropertyOrderAttribute(params string[] propertyOrder)
        {
            this.propertyOrder = propertyOrder;
        }

        #endregion

        #region Properties

        /// <summary>Gets the order of properties.</summary>
        public string[] PropertyOrder { get { return propertyOrder; } }

        #endregion
    }

    #endregion

    #region PropertyOrderComparer

    /// <summary>
    /// Implements basic IComparer functionality nessisary
    /// for sorting PropertyGrid entries.
    /// </summary>
    public class PropertyOrderComparer : IComparer
    {
        #region Private fields

        private string[] propertyOrder;
        /// <summary>
        /// Maps a property name to its position in PropertyOrder.
        /// </summary>
        private Hashtable lookup;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public PropertyOrderComparer()
        {
            lookup = new Hashtable();
        }

        #region IComparer implementation

        /// <summary>
        /// Compares the entries based on the order
        /// given to the PropertyOrder attribute.
        /// </summary>
        public int Compare(object a, object b)
        {
            PropertyDescriptor pda = a as PropertyDescriptor;
            PropertyDescriptor pdb = b as PropertyDescriptor;

            if (pda != null && pdb != null)
                return Compare(pda, pdb);

            // Anything that is not a PropertyDescriptor compares as equal.
            return 0;
        }

        public int Compare(PropertyDescriptor a, PropertyDescriptor b)
        {
            object oa = lookup[a.Name];
            object ob = lookup[b.Name];
            // Unlisted names get int.MaxValue, so a listed name always sorts before them.
            // Subtracting positions cannot overflow: for example, 1 - 3 = -2 and 0 - int.MaxValue
            // = -int.MaxValue. Two unlisted names give 0, so the sort decides their relative
            // order.
            int na = oa == null ? int.MaxValue : (int)oa;
            int nb = ob == null ? int.MaxValue : (int)ob;
            int result = na - nb;

            return result;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the custom sort order for the PropertyGrid entries.
        /// </summary>
        public string[] PropertyOrder
        {
            get { return propertyOrder; }
            set
            {
                propertyOrder = value;
                // Positions are added to lookup without clearing it. Names from an earlier order
                // stay in it unless they are overwritten.
                for (int i = 0; i < propertyOrder.Length; i++)
                    lookup[propertyOrder[i]] = i;
            }
        }

        #endregion
    }

    #endregion

    #region PropertyOrderConverter

    /// <summary>
    /// This TypeConverter is applied to a class or structure, and TypeConverter's need
    /// to be enclosed in an ExpandableObjectConverter if all that is used is the TypeConverter,
    /// otherwise they won't be used for the Expanding part. This is important, as expand
    /// has it's own assumptions about types.
    /// </summary>
    public class PropertyOrderConverter : ExpandableObjectConverter
    {
        #region Private fields

        private PropertyOrderComparer comparer;
        [NonSerialized]
        private static Log vtkLog = new Log(MethodInfo.GetCurrentMethod().DeclaringType.ToString());
        #endregion

        #region Constructor

        public PropertyOrderConverter()
        {
            comparer = new PropertyOrderComparer();
        }

        #endregion

        #region GetProperties()

        /// <summary>
        /// An order found on the class wins over one found on the property being expanded. Sorting
        /// happens first, and hiding is applied to the sorted result.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            PropertyDescriptorCollection pdc = base.GetProperties(context, value, attributes);
            Type type = value.GetType();

            // First try to get attribute for class
            PropertyOrderAttribute attribute = (PropertyOrderAttribute)Attribute.GetCustomAttribute(type, typeof(PropertyOrderAttribute));

            // If not found - check context PropertyDescriptor
            if (attribute == null)
            {
                // A failure while inspecting the context's attributes is logged and the properties
                // are left unordered.
                try
                {
                    if (context != null && context.PropertyDescriptor != null && context.PropertyDescriptor.Attributes != null)
                    {
                        foreach (Attribute curAttr in context.PropertyDescriptor.Attributes)
                        {
                            if (curAttr is PropertyOrderAttribute)
                            {
                                attribute = curAttr as PropertyOrderAttribute;
                                break;
                            }
                        }
                    }
                }
                catch (System.Exception exc)
                {
                    vtkLog.Error("Exception Caught: ", exc);
                }
            }

            // Now find out whether a class declares properties to hide
            PropertyHideAttribute attribute2 = (PropertyHideAttribute)Attribute.GetCustomAttribute(type, typeof(PropertyHideAttribute));
            // Hidden names follow the same rule: the class attribute comes first, then the context
            // property's attribute.
            if (attribute2 == null)
            {
                // If not found - check context PropertyDescriptor
                try
                {
                    if (context != null && context.PropertyDescriptor != null && context.PropertyDescriptor.Attributes != null)
                    {
                        foreach (Attribute curAttr in context.PropertyDescriptor.Attributes)
                        {
                            if (curAttr is PropertyHideAttribute)
                            {
                                attribute2 = curAttr as PropertyHideAttribute;
                                break;
                            }
                        }
                    }
                }
                catch (System.Exception exc)
                {
                    vtkLog.Error("Exception Caught: ", exc);
                }
            }

            // Check if ordering attribute
            if (attribute != null)
            {
                // This converter instance's comparer is reused, so its lookup keeps entries from
                // earlier calls.
                comparer.PropertyOrder = attribute.PropertyOrder;
                ArrayList props = new ArrayList(pdc);
                props.Sort(comparer);
                PropertyDescriptor[] newProps = (PropertyDescriptor[])props.ToArray(typeof(PropertyDescriptor));
                pdc = new PropertyDescriptorCollection(newProps);
            }

            // Check if hiding attribute
            if (attribute2 != null)
            {
                // Builds a new collection so the sorted one is not modified. Only names absent
                // from HiddenProperties are copied.
                PropertyDescriptorCollection pdc2 = new PropertyDescriptorCollection(null);
                bool pass;

                try
                {
                    if (pdc != null)
                    {
                        foreach (PropertyDescriptor child in pdc)
                        {
                            pass = false;

                            if (attribute2 != null && attribute2.HiddenProperties != null && attribute2.HiddenProperties.Length > 0)
                            {
                                foreach (String str in attribute2.HiddenProperties)
                                {
                                    if (child.Name == str)
                                    {
                                        pass = true;
                                        break;
                                    }
                                }
                            }

                            if (pass == false)
                                pdc2.Add(child);
                        }
                    }
                }
                catch (System.Exception exc)
                {
                    vtkLog.Error("Exception Caught: ", exc);
                }

                // If an exception occurs, this returns whatever was copied before the failure.
                return pdc2;
            }

            return pdc;
        }

        #endregion
    }

    #endregion

    #region PropertyOrderLanguageConverter

    /// <summary>
    /// This TypeConverter is applied to a class or structure, and TypeConverter's need
    /// to be enclosed in an ExpandableObjectConverter if all that is used is the TypeConverter,
    /// otherwise they won't be used for the Expanding part. This is important, as expand
    /// has it's own assumptions about types.
    /// </summary>
    public class PropertyOrderLanguageConverter : PropertyOrderConverter
    {
        #region Private fields

        private Translator translator;

        #endregion

        #region Constructor

        /// <summary>
        /// Every instance shares the one Translator.Instance.
        /// </summary>
        public PropertyOrderLanguageConverter() : base() { translator = Translator.Instance; }

        #endregion

        #region CanConvertTo()

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
                return true;

            return base.CanConvertTo(context, destinationType);
        }

        #endregion

        #region GetProperties()

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            // Ordering and hiding from the base class are applied before translating.
            PropertyDescriptorCollection pdc = base.GetProperties(context, value, attributes);
            PropertyDescriptorCollection transPDC = new PropertyDescriptorCollection(null);

            if (pdc != null)
            {
                foreach (PropertyDescriptor prop in pdc)
                {
                    // Each entry is wrapped so that only its display name changes. The read-only
                    // state is carried over from the original.
                    ReadOnlyPropertyDescriptor n_prop = new ReadOnlyPropertyDescriptor(prop);
                    n_prop.ReadOnly = prop.IsReadOnly;
                    n_prop.DispNameOverride = translator.Translate(prop.DisplayName);
                    transPDC.Add(n_prop);
                }
            }

            return transPDC;
        }

        #endregion
    }

    #endregion
}
