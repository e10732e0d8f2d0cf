/*
 * Builds the choice list for a property-grid drop-down of serial port names, read once from the
 * Windows registry when the converter is constructed. The constructor fills portList from the
 * values under HKLM\HARDWARE\DEVICEMAP\SERIALCOMM. The standard-value overrides hand that list to
 * the grid as the only allowed entries, and ConvertFrom maps typed text back onto a listed name.
 * Ports that appear after construction are not offered until a new converter instance is made.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using Microsoft.Win32;


namespace Obratec.LaserEdge.CustomPropertyGrid.Ports
{
    /// <summary>
    /// Summary description for SerialPortsConverter.
    /// </summary>
    public class SerialPortsConverter : StringConverter
    {
        private ArrayList portList;

        public SerialPortsConverter()
        {
            portList = new System.Collections.ArrayList();

            RegistryKey rk = Registry.LocalMachine.OpenSubKey(
              "HARDWARE").OpenSubKey("DEVICEMAP").OpenSubKey(
              "SERIALCOMM");

            // Only a missing SERIALCOMM key is caught here; the list then stays empty and the
            // drop-down shows no ports.
            if (rk == null)
                return;

            string[] mystr = rk.GetValueNames();
            string start = "COM";
            string scomm;

            foreach (string sname in mystr)
            {
                string temp;

                start = "COM";

                // Values are upper-cased, so "com4" is stored as "COM4"; there is no duplicate
                // check, so two values that normalise to the same name both appear.
                scomm = rk.GetValue(sname).ToString().ToUpper();

                //this part makes sure only the COM and a number is addend to the list
                //some computers use COM\Port001 to identify christ knows what...
                if (scomm.ToUpper().IndexOf(start) == 0)
                {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder(start);
                    String scut = scomm.ToUpper().Substring(start.Length);

                    // Keeps only the digits after the COM prefix, in order: "COM1X2" becomes
                    // "COM12", and a value with no digits becomes bare "COM".
                    for (int i = 0; i < scut.Length; i++)
                    {
                        char smdig = scut[i];

                        if (Char.IsDigit(smdig))
                            sb.Append(smdig);
                    }
                    temp = sb.ToString();
                }
                else
                    temp = scomm;

                portList.Add(temp);
            }
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Exclusive standard values make the grid offer a fixed drop-down instead of free text.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new TypeConverter.StandardValuesCollection(portList);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                try
                {
                    string myValue = (string)value;
                    // Matching ignores case and returns the list's own spelling, so typing "com3"
                    // yields "COM3"; text that matches no port falls through to StringConverter's
                    // conversion.
                    foreach (string sotest in portList)
                        if (sotest.ToLower() == myValue.ToLower())
                            return sotest;
                }
                catch
                {

                }
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
