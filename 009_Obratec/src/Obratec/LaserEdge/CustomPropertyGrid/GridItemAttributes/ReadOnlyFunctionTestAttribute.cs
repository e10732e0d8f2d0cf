using System;

namespace Obratec.LaserEdge.CustomPropertyGrid.GridItemAttributes
{
    /// <summary>
    /// Names a method on the owning object that returns bool; a false result makes the property
    /// read-only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ReadOnlyFunctionTestAttribute : Attribute
    {
        private string functionToCall;
        private object[] functionParameters;
        public ReadOnlyFunctionTestAttribute(string functionName, params object[] parameters)
        {
            this.functionToCall = functionName;
            // With no extra arguments this holds an empty array rather than null; the converters
            // match it to a parameterless method.
            this.functionParameters = parameters;
        }

        public string FunctionName
        {
            get { return this.functionToCall; }
        }
        public object[] FunctionParameters
        {
            get { return this.functionParameters; }
        }
    }
}
