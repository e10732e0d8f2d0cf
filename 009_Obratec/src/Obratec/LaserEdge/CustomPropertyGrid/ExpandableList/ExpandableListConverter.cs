/*
 * Lets a property grid expand a list object: the rows are a chosen subset of the list's own
 * properties, followed by one row per list element. ExpandableListConverter.GetProperties applies
 * the same class-level read-only and visibility tests as the dynamic converter. It then adds the
 * list properties named by ShowListPropertyAttribute after the show-if and read-only checks, and
 * builds an ExpandableListPropertyDescriptor for each element using attributes on the element's
 * own class. Display names are translated, except for certain component types, and ConvertTo
 * blanks the collapsed row's text.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using Obratec.Logging;
using Obratec.LaserEdge.CustomPropertyGrid.PropertyOrder;
using Obratec.LaserEdge.CustomPropertyGrid.DynamicGridItem;
using Obratec.LaserEdge.CustomPropertyGrid.GridItemAttributes;
using Obratec.Translation;


namespace Obratec.LaserEdge.CustomPropertyGrid.ExpandableList
{
    public class ExpandableListConverter : PropertyOrderConverter
    {

        /// <summary>
        /// Shared logger created by the static constructor. It records exceptions caught while
        /// reading the list's visibility test and while building element rows.
        /// </summary>
        [NonSerialized]
        private static Log vtkLog;

        /// <summary>
        /// Taken from Translator.Instance for each converter instance and used for the
        /// list-property names and most element row names.
        /// </summary>
        Translator translator;

        public ExpandableListConverter()
        {
            translator = Translator.Instance;
        }

        static ExpandableListConverter()
        {
            vtkLog = new Log(MethodBase.GetCurrentMethod().DeclaringType.ToString());
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context,
            object value,
                Attribute[] attributes)
        {
            // A null value also fails this check, so anything that is not a list throws instead of
            // producing an empty grid.
            if (!(value is System.Collections.IList))
                throw new InvalidOperationException(
                    "ExpandableCollectionConverter can only be used on IList types.");

            System.Collections.IList list = value as System.Collections.IList;

            // The result holds the chosen list properties first, then one entry per shown element
            // in list order.
            PropertyDescriptorCollection properties = new PropertyDescriptorCollection(null);

            // Defaults when the list class has no test attribute or the named property is missing:
            // editable and shown.
            bool globalReadOnlyValue = false;
            bool globalVisibleValue = true;

            ReadOnlyTestAttribute rota = null;
            VisibleTestAttribute vta = null;

            Type objType = value.GetType();
            object[] attrs = objType.GetCustomAttributes(typeof(ReadOnlyTestAttribute), true);
            if (attrs != null && attrs.Length > 0)
            {
                rota = attrs[0] as ReadOnlyTestAttribute;
            }

            attrs = objType.GetCustomAttributes(typeof(VisibleTestAttribute), true);
            if (attrs != null && attrs.Length > 0)
            {
                vta = attrs[0] as VisibleTestAttribute;
            }

            if (rota != null)
            {
                string sRota = rota.PropertyToTest;
                if (sRota != string.Empty && sRota != null)
                {
                    PropertyInfo pRota = value.GetType().GetProperty(sRota);
                    if (pRota != null)
                    {
                        // This cast and read have no try block; a non-bool or failing property
                        // propagates out of GetProperties.
                        globalReadOnlyValue = (bool)pRota.GetValue(value, null);
                    }
                }
            }
            if (vta != null)
            {
                string sVta = vta.PropertyToTest;
                if (sVta != string.Empty && sVta != null)
                {
                    PropertyInfo pVta = value.GetType().GetProperty(sVta);
                    if (pVta != null)
                    {
                        try
                        {
                            // A failing read is logged and the list stays visible.
                            globalVisibleValue = (bool)pVta.GetValue(value, null);
                        }
                        catch (Exception e)
                        {
                            vtkLog.Error("Exception Caught: ", e);
                        }
                    }
                }
            }

            // The list object's own properties as the base converter returns them. Only those
            // named in ShowListPropertyAttribute are kept.
            PropertyDescriptorCollection myProperties = base.GetProperties(context, value, attributes);

            // Grab all of the attributes assigned to the class inheriting value
            ShowListPropertyAttribute slp = (ShowListPropertyAttribute)Attribute.GetCustomAttribute(value.GetType(), typeof(ShowListPropertyAttribute));
            // If the list type has no ShowListPropertyAttribute, none of the list's own properties
            // appear, only its elements.
            if (slp != null)
            {
                //add the additional properties
                string[] properyNames = slp.Properties;
                if (globalVisibleValue)
                {
                    // The outer loop follows the base collection, so rows keep that order rather
                    // than the order of names in the attribute. The break after a match adds each
                    // descriptor at most once, even if a name repeats.
                    foreach (PropertyDescriptor pd in myProperties)
                    {
                        //properties according to slp
                        foreach (string propertyName in properyNames)
                            if (pd.Name == propertyName)
                            {
                                bool show = true;
                                // Unlike the dynamic converter, the class-level read-only value is
                                // included from the start. VisibleTestAttribute on these
                                // properties is not checked.
                                bool target = globalReadOnlyValue || pd.IsReadOnly;
                                //Parse the attributes and do what is appropriate for each.

                                Attribute sia = null;
                                ReadOnlyFunctionTestAttribute roa = null;
                                ReadOnlyTestAttribute rot = null;

                                // If several attributes of one kind are present, the last one
                                // found is the one used.
                                foreach (Attribute attribute in pd.Attributes)
                                {
                                    if (attribute is ShowIfAttribute)
                                    {
                                        sia = attribute;
                                    }
                                    else if (attribute is ReadOnlyFunctionTestAttribute)
                                    {
                                        roa = (ReadOnlyFunctionTestAttribute)attribute;
                                    }
                                    else if (attribute is ReadOnlyTestAttribute)
                                    {
                                        rot = (ReadOnlyTestAttribute)attribute;
                                    }
                                }

                                if (sia != null)
                                {
                                    //Find the property indicated by the data, and check if it is a boolean.
                                    PropertyInfo pInfo = value.GetType().GetProperty(((ShowIfAttribute)sia).PropertyToTest);
                                    // Only a Boolean property counts; false hides the row, and a
                                    // missing or non-bool property leaves it shown.
                                    if (pInfo != null && pInfo.PropertyType.FullName == "System.Boolean")
                                    {
                                        //it is, get the value.  If the value is false, hide the property
                                        bool bOk = (bool)pInfo.GetValue(value, null);
                                        if (!bOk)
                                        {
                                            show = false;
                                        }
                                    }
                                }
                                if (rot != null)
                                {
                                    PropertyInfo pRot = value.GetType().GetProperty(rot.PropertyToTest);
                                    if (pRot != null && pRot.PropertyType.FullName == "System.Boolean")
                                    {
                                        bool value1 = (bool)pRot.GetValue(value, null);
                                        // A true value locks the row; false keeps the earlier
                                        // result.
                                        target |= value1;
                                    }
                                }


                                if (roa != null)
                                {
                                    string functionName = roa.FunctionName;
                                    object[] parameters = roa.FunctionParameters;

                                    //Find the method that corresponds to the function name
                                    MethodInfo[] methods = value.GetType().GetMethods();
                                    MethodInfo methodInfo = null;
                                    // Takes the first public method with that name whose parameter
                                    // count matches the attribute's argument count. A
                                    // parameterless method matches when the attribute was given no
                                    // arguments.
                                    foreach (MethodInfo methodInfoInner in methods)
                                    {
                                        if (methodInfoInner.Name == functionName)
                                        {
                                            //Check the number of parameters for it to be the correct one.  
                                            // (Overloaded functions not supported.  No need really...) 
                                            ParameterInfo[] piArray = methodInfoInner.GetParameters();
                                            if ((piArray == null || piArray.Length == 0) && (parameters == null || parameters.Length == 0) ||
                                                (piArray != null && piArray.Length > 0 && parameters != null &&
                                                piArray.Length == parameters.Length))
                                            {
                                                methodInfo = methodInfoInner;
                                                break;
                                            }

                                        }
                                    }

                                    //hhhhmmmmm ... if we do not find the method, we do likely we have a problem.  but we just ignore it...
                                    if (methodInfo != null && methodInfo.ReturnType == typeof(bool))
                                    {
                                        // A false return locks the row: target |= !false gives
                                        // true. A method that is not found, or does not return
                                        // bool, is ignored.
                                        bool returnValue = (bool)methodInfo.Invoke(value, parameters);
                                        target |= !returnValue;
                                    }
                                }

                                // The read-only tests have already run, even the method call.
                                // Breaking here only leaves the name loop without adding the row.
                                if (!show)
                                {
                                    break;
                                }

                                ReadOnlyPropertyDescriptor rop = new ReadOnlyPropertyDescriptor(pd);
                                rop.ReadOnly = target;

                                // DispNameOverride still holds the name captured when the wrapper
                                // was built, so this translates that name.
                                rop.DispNameOverride = translator.Translate(rop.DispNameOverride);


                                properties.Add(rop);
                                break;
                            }
                    }
                }
            }

            if (globalVisibleValue)
            {
                // Elements are processed only when the list as a whole is visible, and null
                // entries get no row.
                for (int i = 0; i < list.Count; ++i)
                {
                    if (list[i] == null)
                    {
                        continue;
                    }

                    bool visible = true;
                    // Each element starts from the list-wide read-only value; its own test can
                    // make it read-only but never editable again.
                    bool readOnlyObj = globalReadOnlyValue;

                    string newName = string.Empty;
                    //Parse the attributes and do what is appropriate for each.
                    Type propType = list[i].GetType();

                    // These attributes are read from each element's runtime type, so elements of
                    // one list can follow different rules.
                    ReadOnlyTestAttribute roaInner = (ReadOnlyTestAttribute)Attribute.GetCustomAttribute(propType, typeof(ReadOnlyTestAttribute));

                    VisibleTestAttribute vtaInner = (VisibleTestAttribute)Attribute.GetCustomAttribute(propType, typeof(VisibleTestAttribute));

                    DisplayNamePropertyAttribute dna = (DisplayNamePropertyAttribute)Attribute.GetCustomAttribute(propType, typeof(DisplayNamePropertyAttribute));

                    // Skipped when the element is already read-only. The named property is
                    // searched among public and non-public instance properties; true locks the
                    // element, while false or a missing property leaves it editable.
                    if (roaInner != null && !readOnlyObj)
                    {
                        string sRota = roaInner.PropertyToTest;
                        PropertyInfo[] pRota = propType.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        foreach (PropertyInfo pInfo in pRota)
                        {
                            if (pInfo.Name == sRota)
                            {
                                bool bOk = (bool)pInfo.GetValue(list[i], null);
                                if (!bOk)
                                {
                                    break;
                                }
                                readOnlyObj = true;
                                break;
                            }
                        }
                    }

                    if (vtaInner != null)
                    {
                        string sVta = vtaInner.PropertyToTest;
                        PropertyInfo[] pVta = propType.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        foreach (PropertyInfo pInfo in pVta)
                        {
                            if (pInfo.Name == sVta)
                            {
                                // True keeps the element and false hides it; if no property has
                                // that name, the element stays visible.
                                bool bOk = (bool)pInfo.GetValue(list[i], null);
                                if (bOk)
                                {
                                    break;
                                }
                                visible = false;
                                break;
                            }
                        }
                    }

                    if (dna != null)
                    {
                        string sProp = dna.Property;
                        PropertyInfo[] pVta = propType.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        foreach (PropertyInfo pInfo in pVta)
                        {
                            if (pInfo.Name == sProp)
                            {
                                // Only a non-empty string replaces the row name. A null, empty or
                                // non-string value keeps the descriptor's default name.
                                string sVal = pInfo.GetValue(list[i], null) as string;
                                if (sVal == null || sVal == string.Empty)
                                {
                                    break;
                                }
                                newName = sVal;
                                break;
                            }
                        }
                    }


                    if (visible)
                    {
                        try
                        {
                            // An element whose ToString returns an empty string gets no row.
                            if (list[i] != null && list[i].ToString() != string.Empty)
                            {

                                ExpandableListPropertyDescriptor epd = new ExpandableListPropertyDescriptor(list[i], list.GetType());

                                if (newName != null && newName != string.Empty)
                                {
                                    epd.DispNameOverride = newName;
                                }

                                // Rows whose ComponentType full name is one of these ten types
                                // keep their names untranslated.
                                if (epd.ComponentType.FullName != "Obratec.LaserEdge.DataClasses.ToolList" &&
                                    epd.ComponentType.FullName != "Obratec.LaserEdge.DataClasses.ToolStationList" &&
                                    epd.ComponentType.FullName != "Obratec.LaserEdge.DataClasses.ToolStationNameList" &&
                                    epd.ComponentType.FullName != "Obratec.LaserEdge.DataTypes.ToolStation" &&
                                    epd.ComponentType.FullName != "Obratec.LaserEdge.DataClasses.MountList" &&
                                    epd.ComponentType.FullName != "Obratec.LaserEdge.DataClasses.WorkPackageList" &&
                                    epd.ComponentType.FullName != "Obratec.LaserEdge.DataClasses.RemoteConfigurationList" &&
                                    epd.ComponentType.FullName != "Obratec.LaserEdge.DataClasses.LEDSignList" &&
                                    epd.ComponentType.FullName != "Obratec.LaserEdge.DataClasses.PartsList" &&
                                    epd.ComponentType.FullName != "Obratec.LaserEdge.DataClasses.Security.UserList")
                                {
                                    // For ProcessObjectList, only the seven fixed labels below are
                                    // translated. For example, a row named Tasks is translated,
                                    // while any other name is left as it is.
                                    if (epd.ComponentType.FullName != "Obratec.LaserEdge.ActivityClasses.ProcessClasses.ProcessObjectList" ||
                                        (epd.ComponentType.FullName == "Obratec.LaserEdge.ActivityClasses.ProcessClasses.ProcessObjectList" &&
                                            (epd.DispNameOverride == "Tasks" ||
                                            epd.DispNameOverride == "Queries" ||
                                            epd.DispNameOverride == "Query" ||
                                            epd.DispNameOverride == "Info Block" ||
                                            epd.DispNameOverride == "Graphic Block" ||
                                            epd.DispNameOverride == "LED Block" ||
                                            epd.DispNameOverride == "Projection")))
                                    {
                                        epd.DispNameOverride = translator.Translate(epd.DispNameOverride);
                                    }
                                }

                                // Set after naming; readOnlyObj combines the list-wide value with
                                // the element's own test.
                                epd.Read_Only = readOnlyObj;
                                properties.Add(epd);
                            }
                        }
                        catch (System.Exception e)
                        {
                            // A failure while building one element's row is logged, and only that
                            // element is skipped.
                            vtkLog.Error("Exception Caught: ", e);
                        }
                    }
                }
            }

            return properties;
        }

        // Overridden to get rid of default Collection(Count) expandable string
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
                return null;

            // Destinations other than string use the base converter's conversion.
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>
    /// Placed on a list class to name which of its own properties ExpandableListConverter shows
    /// above the elements. With no names given, the array is empty and none are shown.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public class ShowListPropertyAttribute : System.Attribute
    {
        private string[] properties;
        public ShowListPropertyAttribute(params string[] properties)
        {
            this.properties = properties;
        }

        public string[] Properties
        {
            get { return this.properties; }
        }
    }
}
