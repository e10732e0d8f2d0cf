/*
 * Carries verification messages to subscribers. Every RaiseVfyEvent overload ends in the
 * XmlNode/int form, which wraps the level and text in VfyEventArgs and calls the handlers with the
 * node, or null, as sender.
 */
using System;
using System.Xml;

namespace zendenix.verify
{

    public class VfyEventArgs : EventArgs
    {
        public int level;
        public string severity;
        public string message;

        /// <summary>
        /// Severity names for levels 0..5. Any other level becomes its number followed by "?", e.g.
        /// 7 gives "7?".
        /// </summary>
        private string[] errs = { "Information", "Warning", "Minor error", "Error", "Severe", "Fatal" };

        public VfyEventArgs(int lvl, string msg)
            : base()
        {
            level = lvl;
            if (lvl < 0 || lvl >= errs.Length)
            {
                severity = lvl.ToString() + "?";
            }
            else
            {
                severity = errs[lvl];
            }
            message = msg;
        }
    }


    public class vfyerror
    {
        public delegate void VfyEventHandler(Object sender, VfyEventArgs va);
        /// <summary>
        /// Combined handler list behind the VfyEvent add and remove accessors.
        /// </summary>
        private VfyEventHandler js;

        public event VfyEventHandler VfyEvent
        {
            add
            {
                js += value;
            }
            remove
            {
                js -= value;
            }
        }

        public void RaiseVfyEvent(eventcode level, string msg)
        {
            RaiseVfyEvent(null, (int)level, msg);
        }

        public void RaiseVfyEvent(int level, string msg)
        {
            RaiseVfyEvent(null, level, msg);
        }

        public void RaiseVfyEvent(XmlNode xn, eventcode level, string msg)
        {
            RaiseVfyEvent(xn, (int)level, msg);
        }

        public void RaiseVfyEvent(XmlNode xn, int level, string msg)
        {
            VfyEventArgs e = new VfyEventArgs(level, msg);
            js(xn, e);
        }
    }
}
