/*
 * Intercepts remoting calls on an object as a message sink and ties the object's life to a license
 * lease. A constructor call leases a license for the object's short type name, a Dispose call
 * releases it, and any other call copies the license's expired flag into a named bool field on the
 * target object. The synchronous and asynchronous paths both derive assembly, type and method
 * names from the call message and run HandleObjectAction before forwarding the message to the next
 * sink. The lease and the target object are held in fields, so flag updates and Dispose rely on
 * the constructor call having passed through this same sink first.
 */
using System;
using System.Reflection;

using System.Runtime.Remoting.Messaging;

using Obratec;
using Obratec.Common;
using Obratec.Logging;
using Obratec.Resources;

namespace Obratec.License
{
	public class LicenseSink : IMessageSink
	{
        [NonSerialized] Log vtkLog;
		private IMessageSink nextMessageSink;
        /// <summary>
        /// Target of the intercepted calls, looked up on the first non-constructor, non-Dispose
        /// call and reused afterwards.
        /// </summary>
        private object ownerObject;
        /// <summary>
        /// Lease taken when the constructor call passes through; its Expired flag is copied to the
        /// target object, and it is disposed when Dispose is called.
        /// </summary>
        private LicenseResource license;
        /// <summary>
        /// Name of the bool field that receives the expired flag, matched without regard to case;
        /// an empty string turns the flag copy off.
        /// </summary>
        private string lostLicenseNotificationPropertyName;

        public LicenseSink(IMessageSink nextMessageSink, string lostLicenseNotificationPropertyName)
        {
            vtkLog = new Log(MethodBase.GetCurrentMethod().DeclaringType.ToString());

            this.nextMessageSink = nextMessageSink;
            this.lostLicenseNotificationPropertyName = lostLicenseNotificationPropertyName;
        }

        public IMessageSink NextSink
        {
            get { return nextMessageSink; }
        }

        public IMessage SyncProcessMessage(IMessage msg)
        {
            vtkLog.Info("Processing method execution synchronously");

            IMethodMessage mm = (IMethodMessage) msg;
            string assemblyName = this.GetAssemblyName(mm);
            string typeName = this.GetTypeName(mm);
            string methodName = this.GetMethodName(mm);
            // License handling runs before forwarding, so a missing license throws here and the
            // call never reaches the next sink or the object.
            this.HandleObjectAction(msg, assemblyName, typeName, methodName);
            
            IMessage returnMessage = nextMessageSink.SyncProcessMessage(msg);
            IMethodReturnMessage rmm = (IMethodReturnMessage) returnMessage;
            string exceptionName = GetExceptionName(rmm);
            string exceptionMessage = GetExceptionMessage(rmm);

            return returnMessage;
        }

        public IMessageCtrl AsyncProcessMessage(IMessage msg, IMessageSink replySink)
        {
            vtkLog.Info("Processing method execution asynchronously");

            IMethodMessage mm = (IMethodMessage) msg;
            string assemblyName = this.GetAssemblyName(mm);
            string typeName = this.GetTypeName(mm);
            string methodName = this.GetMethodName(mm);
            // Only the outgoing call is inspected on this path; the reply goes straight to
            // replySink, and the call returns without waiting for it.
            this.HandleObjectAction(msg, assemblyName, typeName, methodName);
            
            return nextMessageSink.AsyncProcessMessage(msg, replySink);
        }

        private void HandleObjectAction(IMessage msg, string assemblyName, string typeName, string methodName)
        {
            // The names compared here come from GetMethodName, which turns ".ctor" into
            // "Constructor".
            if (methodName == "Constructor")
            {
                ResourceManager resourceManager = ResourceManager.GetManager(typeof(LicenseResource));
                LicenseManager licenseManager = resourceManager as LicenseManager;
                // The lease key is the type name with everything up to its first dot removed, as
                // GetTypeName returns it.
                license = licenseManager.Lease(typeName) as LicenseResource;
                if (license == null)
                {
                    throw new Exception("No license available for " + typeName);
                }
            }
            else if (methodName == "Dispose")
            {
                license.Dispose();
            }
            else if (lostLicenseNotificationPropertyName.Length > 0)
            {
                if (ownerObject == null)
                {
                    ownerObject = ServerSinkHelper.GetTargetObject(this, msg);
                }
                if (ownerObject != null)
                {
                    // Only fields are searched, public and non-public instance ones; the first
                    // bool field whose name matches is set and the loop stops, so nothing happens
                    // if there is no match.
                    foreach (FieldInfo info in ownerObject.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                    {
                        if ((info.FieldType == typeof(bool)) &&
                            (info.Name.ToLower() == lostLicenseNotificationPropertyName.ToLower()))
                        {
                            info.SetValue(ownerObject, license.Expired);
                            vtkLog.Info("Expired flag set to " + license.Expired.ToString() + " on " + ownerObject.ToString());
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns the raw member name into a readable form, for example ".ctor" gives "Constructor",
        /// "get_Width" gives "Width", "add_Changed" gives "Changed+=" and "remove_Changed" gives
        /// "Changed-=". FieldGetter and FieldSetter calls give the field name taken from the second
        /// in-argument.
        /// </summary>
        private string GetMethodName(IMethodMessage methodMessage)
        {
            string methodName = methodMessage.MethodName;
            switch (methodName)
            {
                case "FieldGetter":
                case "FieldSetter":
                {
                    IMethodCallMessage mcm = (IMethodCallMessage) methodMessage;
                    return (string) mcm.InArgs[1];
                }
                
                case ".ctor":
                    return "Constructor";
            }

            // Checked before the prefix rules, so "get_Item" and "set_Item" come back unchanged
            // instead of as "Item".
            if (methodName.EndsWith("Item"))
            {
                return methodName;
            }
            
            if (methodName.StartsWith("get_") || methodName.StartsWith("set_"))
            {
                return methodName.Substring(4);
            }
            
            if (methodName.StartsWith("add_"))
            {
                return methodName.Substring(4) + '+' + '=';
            }
            
            if (methodName.StartsWith("remove_"))
            {
                return methodName.Substring(7) + '-' + '=';
            }
            return methodName;
        }

        /// <summary>
        /// Takes the part before the first comma and drops everything up to the first dot, e.g.
        /// "Obratec.License.Foo, Asm" gives "License.Foo".
        /// </summary>
        private string GetTypeName(IMethodMessage methodMessage)
        {
            string fullName = methodMessage.TypeName;
            string[] sArray = fullName.Split(new char[] { ',', ','});
            return sArray[0].Substring(sArray[0].IndexOf('.') + 1);
        }

        /// <summary>
        /// Returns the second comma-separated part, keeping its leading space:
        /// "Obratec.License.Foo, Asm" gives " Asm".
        /// </summary>
        private string GetAssemblyName(IMethodMessage methodMessage)
        {
            string fullName = methodMessage.TypeName;
            string[] sArray = fullName.Split(new char[] { ',', ','});
            return sArray[1];
        }

        /// <summary>
        /// Gives the exception's full type name, or an empty string when the call returned
        /// normally.
        /// </summary>
        private static string GetExceptionName(IMethodReturnMessage returnedMessage)
        {
            if (returnedMessage.Exception != null)
            {
                return returnedMessage.Exception.GetType().ToString();
            }
            return "";
        }

        private static string GetExceptionMessage(IMethodReturnMessage returnedMessage)
        {
            if (returnedMessage.Exception != null)
            {
                return returnedMessage.Exception.Message;
            }
            return "";
        }
	}
}
