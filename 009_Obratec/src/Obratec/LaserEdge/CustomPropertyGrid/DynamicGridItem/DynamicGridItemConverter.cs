/*
 * Builds the list of properties a property grid shows for an object, hiding or locking each one
 * based on attributes tested against the object's current state.
 * DynamicGridItemConverter.GetProperties first applies class-level ReadOnlyTestAttribute and
 * VisibleTestAttribute, which can lock every property or hide them all. It then walks the base
 * converter's descriptors and applies VisibleTestAttribute, ShowIfAttribute,
 * ReadOnlyFunctionTestAttribute and ReadOnlyTestAttribute to each. Each property that is kept is
 * wrapped in a ReadOnlyPropertyDescriptor, which passes value access through to the original but
 * reports its own read-only flag and a translated display name. The wrapper also wraps child
 * properties when the grid expands them.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using Obratec.Logging;
using Obratec.LaserEdge.CustomPropertyGrid.PropertyOrder;
using Obratec.LaserEdge.CustomPropertyGrid.GridItemAttributes;
using Obratec.Translation;

namespace Obratec.LaserEdge.CustomPropertyGrid.DynamicGridItem
{
    public class DynamicGridItemConverter : PropertyOrderConverter
    {
        /// <summary>
        /// Shared by all instances. The static constructor creates it, named after this type's full
        /// name, and GetProperties writes every exception it catches here.
        /// </summary>
        [NonSerialized]
        private static Log vtkLog;

        /// <summary>
        /// Taken from Translator.Instance for each converter instance and used to translate each
        /// kept property's display name before the grid sees it.
        /// </summary>
        Translator translator;

        public DynamicGridItemConverter()
        {
            translator = Translator.Instance;
        }

        static DynamicGridItemConverter()
        {
            vtkLog = new Log(MethodBase.GetCurrentMethod().DeclaringType.ToString());
        }

        /// <summary>
        /// Supplies the text of the collapsed row: the display name of the property being shown,
        /// for any value and any requested destination type. It reads context.PropertyDescriptor,
        /// so it depends on the grid passing a context.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            return context.PropertyDescriptor.DisplayName;
        }
        /// <summary>
        /// Returns a new collection. The candidates come from the base converter, and only those
        /// that pass the tests below are added, each as a wrapper. If the class-level visibility
        /// test yields false, the result is empty.
        /// </summary>
        public override System.ComponentModel.PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            //Get the collection of properties
            PropertyDescriptorCollection baseProps = base.GetProperties(context, value, attributes);
            PropertyDescriptorCollection newProps = new PropertyDescriptorCollection(null);

            // Defaults used when the object's class has no test attribute or the named property
            // does not exist: nothing is forced read-only and everything is shown.
            bool globalReadOnlyValue = false;
            bool globalVisibleValue = true;

            ReadOnlyTestAttribute rota = null;
            VisibleTestAttribute vta = null;

            Type objType = value.GetType();
            // Inherited attributes are included; if several are found, only the first one returned
            // is used.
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
                if (sRota != string.Empty && sRota!=null)
                {
                    PropertyInfo pRota = value.GetType().GetProperty(sRota);
                    if (pRota != null)
                    {
                        // The named property must hold a bool. This read has no try block, so a
                        // failure here propagates out of GetProperties.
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
                            // Unlike the read-only test above, a failing read here is logged and
                            // visibility stays true.
                            globalVisibleValue = (bool)pVta.GetValue(value, null);
                        }
                        catch (Exception e)
                        {
                            vtkLog.Error("Exception Caught: ", e);
                        }
                    }
                }
            }

            // When the whole object is hidden, the loop is skipped and the grid receives an empty
            // list.
            if (globalVisibleValue)
            {
                //Go through each of the properties
                foreach (PropertyDescriptor pd in baseProps)
                {
                    //Get the readonly attribute value
                    bool target = pd.IsReadOnly;

                    //Parse the attributes and do what is appropriate for each.
                    try
                    {
                        ShowIfAttribute sia = null;
                        ReadOnlyFunctionTestAttribute roa = null;
                        ReadOnlyTestAttribute rot = null;
                        VisibleTestAttribute vt = null;


                        // If a property has several attributes of the same kind, the last one in
                        // pd.Attributes is the one kept.
                        foreach (Attribute attribute in pd.Attributes)
                        {
                            if (attribute is VisibleTestAttribute)
                            {
                                vt = (VisibleTestAttribute)attribute;
                            }
                            else if (attribute is ReadOnlyFunctionTestAttribute)
                            {
                                roa = (ReadOnlyFunctionTestAttribute)attribute;
                            }
                            else if (attribute is ShowIfAttribute)
                            {
                                sia = (ShowIfAttribute)attribute;
                            }
                            else if (attribute is ReadOnlyTestAttribute)
                            {
                                rot = (ReadOnlyTestAttribute)attribute;
                            }
                        }
                        // A property is shown only if both tests pass: VisibleTestAttribute can
                        // set this either way, while ShowIfAttribute can only clear it.
                        bool visible = true;

                        if (vt != null)
                        {
                            String pToTest = vt.PropertyToTest;
                            if (pToTest != null && pToTest != string.Empty)
                            {
                                // This test reads a named bool from the property's own value, not
                                // from the owning object. A null value, or a value whose type
                                // lacks that property, leaves the property visible.
                                object o = pd.GetValue(value);
                                if (o != null)
                                {
                                    Type t = o.GetType();

                                    if (t != null)
                                    {
                                        PropertyInfo pInfo = t.GetProperty(pToTest);

                                        if (pInfo != null)
                                        {
                                            try
                                            {
                                                visible = (bool)pInfo.GetValue(o, null);
                                            }
                                            catch (Exception e)
                                            {
                                                vtkLog.Error("Exception Caught: ", e);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        if (sia != null)
                        {
                            //Find the property indicated by the data, and check if it is a boolean.
                            PropertyInfo pInfo = value.GetType().GetProperty(sia.PropertyToTest);
                            // Only a Boolean property counts; if the property is missing or not a
                            // bool, visibility stays as the previous test left it.
                            if (pInfo != null && pInfo.PropertyType.FullName == "System.Boolean")
                            {
                                //it is, get the value.  If the value is false, hide the property
                                bool bOk = (bool)pInfo.GetValue(value, null);
                                if (!bOk)
                                {
                                    visible = false;
                                }
                            }
                        }

                        if (visible)
                        {
                            //If there is a read only function test, we need to determine its value now
                            if (roa != null)
                            {
                                string functionName = roa.FunctionName;
                                object[] parameters = roa.FunctionParameters;

                                //Find the method that corresponds to the function name
                                MethodInfo[] methods = value.GetType().GetMethods();
                                MethodInfo methodInfo = null;
                                // Takes the first public method with that name whose parameter
                                // count equals the attribute's argument count. A parameterless
                                // method matches an attribute given no arguments, and two
                                // arguments need a two-parameter method.
                                foreach (MethodInfo methodInfoInner in methods)
                                {
                                    if (methodInfoInner.Name == functionName)
                                    {
                                        //Check the number of parameters for it to be the correct one.  
                                        // (Overloaded functions not supported.  No need really...)
                                        ParameterInfo[] piArray = methodInfoInner.GetParameters();
                                        // A method with no parameters matches when the attribute
                                        // was given no parameters (null or an empty array).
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
                                    // Only a method returning bool is invoked, and if none is
                                    // found the test is skipped. The flag started from
                                    // pd.IsReadOnly and can only be raised: a false result gives
                                    // target |= !false, which is true.
                                    bool returnValue = (bool)methodInfo.Invoke(value, parameters);
                                    target |= !returnValue;
                                }
                            }

                            if (rot != null)
                            {
                                PropertyInfo pRot = value.GetType().GetProperty(rot.PropertyToTest);
                                if (pRot != null && pRot.PropertyType.FullName == "System.Boolean")
                                {
                                    bool value1 = (bool)pRot.GetValue(value, null);
                                    // A true value locks the property; false keeps whatever the
                                    // earlier tests decided.
                                    target |= value1;
                                }
                            }


                            //use a converter to wrap the existing property
                            ReadOnlyPropertyDescriptor newProp = new ReadOnlyPropertyDescriptor(pd);
                            // The class-level read-only value overrides every per-property result;
                            // when it is false, the combined per-property flag is used.
                            newProp.ReadOnly = globalReadOnlyValue ? true : target;

                            //TransLate
                            newProp.DispNameOverride = translator.Translate(newProp.DisplayName);

                            newProps.Add(newProp);
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception while testing one property is logged and only that property
                        // is left out. Because Add is the last step, no half-tested property
                        // reaches the grid.
                        vtkLog.Error("Exception Caught: ", e);
                    }
                }
            }
            return newProps;
        }
    }


    /// <summary>
    /// Wraps another descriptor and passes every value operation through to it, while reporting its
    /// own read-only flag and a replaceable display name. The flag starts as true, so a wrapper
    /// whose ReadOnly is never set stays read-only.
    /// </summary>
    public class ReadOnlyPropertyDescriptor : PropertyDescriptor
    {
        private PropertyDescriptor basePd;
        private bool readOnly = true;

        private string dispName;

        public ReadOnlyPropertyDescriptor(PropertyDescriptor pd)
            : base(pd)
        {
            basePd = pd;
            // Captured once at construction from the display name the base descriptor reports;
            // DispNameOverride replaces it afterwards.
            dispName = base.DisplayName;
        }
        public bool ReadOnly
        {
            get { return readOnly; }
            set { readOnly = value; }
        }
        public override bool IsReadOnly
        {
            // The grid uses this to decide whether the property can be edited. SetValue below
            // still forwards to the wrapped descriptor regardless of the flag.
            get { return readOnly; }
        }
        public override bool IsBrowsable
        {
            get { return base.IsBrowsable; }
        }
        public override string DisplayName
        {
            get { return dispName; }
        }
        public string DispNameOverride
        {
            get { return dispName; }
            set { dispName = value; }
        }
        public override void ResetValue(object component)
        {
            basePd.ResetValue(component);
        }
        public override bool CanResetValue(object component)
        {
            return basePd.CanResetValue(component);
        }
        public override object GetValue(object component)
        {
            return basePd.GetValue(component);
        }
        public override Type ComponentType
        {
            get { return basePd.ComponentType; }
        }
        public override Type PropertyType
        {
            get { return basePd.PropertyType; }
        }
        public override void SetValue(object component, object value)
        {
            basePd.SetValue(component, value);
        }
        public override bool ShouldSerializeValue(object component)
        {
            return basePd.ShouldSerializeValue(component);
        }
        /// <summary>
        /// Wraps each child the base class returns without setting ReadOnly or translating it. As a
        /// result, every child property shows as read-only under its untranslated name.
        /// </summary>
        public override PropertyDescriptorCollection GetChildProperties(object instance, Attribute[] filter)
        {
            //Get the collection of properties
            PropertyDescriptorCollection baseProps = base.GetChildProperties(instance, filter);
            //Create a property collection of this level
            PropertyDescriptorCollection newProps = new PropertyDescriptorCollection(null);
            //Go through each of the properties
            foreach (PropertyDescriptor pd in baseProps)
            {
                //Now wrap it 
                ReadOnlyPropertyDescriptor newProp = new ReadOnlyPropertyDescriptor(pd);
                newProps.Add(newProp);
            }
            //return it.   To ensure we get full chaining ...
            return newProps;
        }
    }
}
