/*
 * Exception that records which motor's operation was cancelled, with a default message when none
 * is given.
 */
using System;

namespace melvania.sc.Deflection
{
    public class MotorCancelException : ApplicationException
    {
        public string MotorName;
        /// <summary>
        /// Chains to the two-argument constructor with a null message, so the default text applies.
        /// </summary>
        public MotorCancelException(string name) : this(name, null)
        {
        }

        public MotorCancelException(string name, string msg)
            : base(msg == null ? "Motor operation cancelled" : msg)
        {
            this.MotorName = name;
        }
    }
}
