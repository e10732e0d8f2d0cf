/*
 * Checks an XML scanner parameter document and reports each problem as an event on a vfyerror
 * sink. VerifyZENDENIX reads the document class from ParameterFileIdentification and hands the
 * document to one concrete checker. That checker's verify fills its tables in inittables and then
 * runs its checks. The protected helpers read typed attribute values, count and parse number
 * lists, walk element paths, and build key tables with hashadd that htcheck and chk_keylist later
 * look keys up in. attrvalue records the last node it touched in m_err_node, and htcheck records
 * the failing key in m_err_loc, so later events point at those.
 */
namespace zendenix.verify
{
    using norlania.lib.math;
    using System;
    using System.Collections;
    using System.IO;
    using System.Xml;
    using melvania.lib.Gen;

    public abstract class rprverifyBase
    {
        /// <summary>
        /// Returns true when the given attribute value is acceptable; chk_keylist raises an error
        /// on false and reads m_err_loc to build the message.
        /// </summary>
        protected delegate bool keycheck(string s);

        /// <summary>
        /// Set by htcheck to the key it looked up last, or to the first missing one; chk_keylist
        /// uses it in its message, and "" means an empty key piece.
        /// </summary>
        private string m_err_loc;
        protected System.Xml.XmlDocument m_doc = null;
        /// <summary>
        /// Node the next event should point at. attrvalue sets it to the node and then to the
        /// attribute found, which is null when the attribute is missing.
        /// </summary>
        protected System.Xml.XmlNode m_err_node = null;
        /// <summary>
        /// Sink that every check raises its events on; the constructor's handler is attached to it.
        /// </summary>
        protected vfyerror m_verrors = null;
        protected double m_fcrystal;
        /// <summary>
        /// Filled by ExtractCommonTopNodes, keyed by node Name, with the node as value.
        /// </summary>
        protected Hashtable m_topnodest = null;

        /// <summary>
        /// Called first by each verify to fill the lookup tables that the checks use.
        /// </summary>
        protected abstract void inittables();
        public abstract void verify();

        public rprverifyBase(System.Xml.XmlDocument xd, vfyerror.VfyEventHandler veh)
        {
            m_doc = xd;
            m_verrors = new vfyerror();
            m_verrors.VfyEvent += veh;
        }

        /// <summary>
        /// This overload creates no error sink, so any path that raises an event needs the other
        /// constructor. VerifyZENDENIX uses it only to read the top nodes.
        /// </summary>
        public rprverifyBase(System.Xml.XmlDocument xd)
        {
            m_doc = xd;
        }

        /// <summary>
        /// Picks the checker from the ZENDENIXClass attribute of ParameterFileIdentification. A missing
        /// attribute means CompleteScanner. RangeUnit and CompleteScanner both run the full
        /// rprverify check.
        /// </summary>
        public static void VerifyZENDENIX(System.Xml.XmlDocument xd, vfyerror.VfyEventHandler vfyhandler)
        {
            ZENDENIXClassTypes ct = ZENDENIXClassTypes.CompleteScanner;
            // Reads the top nodes with a checker that has no error sink. findpath throws here if
            // the document has no PARAMETERS element, before any event can be raised.
            rprverifyCommunication rvc = new rprverifyCommunication(xd);
            rvc.ExtractCommonTopNodes();
            XmlNode id = (XmlNode)rvc.m_topnodest["ParameterFileIdentification"];
            if (id == null)
	        {
                // A fresh sink is needed because rvc has none; the handler is attached before
                // raising, and the FATAL event ends verification here.
                vfyerror verr = new vfyerror();
                verr.VfyEvent += vfyhandler;
                verr.RaiseVfyEvent(null, eventcode.FATAL, "ParameterFileIdeentification Tag is not present");
                return;
	        }

            XmlNode ct_node = id.Attributes["ZENDENIXClass"];
            if (ct_node == null)
            {
                ct = ZENDENIXClassTypes.CompleteScanner;
            }
            else
            {
                // The value must match an ZENDENIXClassTypes name exactly; any other text makes
                // Enum.Parse throw to the caller.
                ct = (ZENDENIXClassTypes)Enum.Parse(typeof(ZENDENIXClassTypes), ct_node.Value);
            }

            // A parsed value with no matching case, such as a numeric string outside the named
            // members, runs no checker and raises no event.
            switch( ct )
            {
                case ZENDENIXClassTypes.CommunicationOnly:
                    new rprverifyCommunication(xd, vfyhandler).verify();
                    break;

                case ZENDENIXClassTypes.DeflectionOnly:
                    new rprverifyDeflection(xd, vfyhandler).verify();
                    break;

                case ZENDENIXClassTypes.RangeUnit:
                    new rprverify(xd, vfyhandler).verify();
                    break;

                case ZENDENIXClassTypes.CompleteScanner:
                    new rprverify(xd, vfyhandler).verify();
                    break;
            }
        }


        /// <summary>
        /// Feeds the checksum with the element name, then each attribute name and value except
        /// CheckSum, then recurses into child elements and adds text nodes, all in document order.
        /// Leaving out CheckSum lets the stored sum sit on the root it covers. Comments, whitespace
        /// and CDATA nodes never reach Inc.
        /// </summary>
        public static void ComputeCheckSum(XmlElement top, CheckSum cs)
        {
            XmlNode n = top;
            cs.Inc(top.Name);
            foreach(XmlAttribute a in top.Attributes)
            {
                if(a.Name != "CheckSum")
                {
                    cs.Inc(a.Name);
                    cs.Inc(a.Value);
                }
            }

            n = n.FirstChild;
            while (n != null)
            {
                if(n.NodeType == XmlNodeType.Element)
                {
                    ComputeCheckSum((XmlElement)n, cs);
                }
                else if(n.NodeType == XmlNodeType.Text)
                {
                    cs.Inc(n.Name);	// name of Text node is '#text'
                    cs.Inc(((XmlText)n).Value);
                }
                n = n.NextSibling;
            }
        }

        /// <summary>
        /// Returns the attribute value, or null when xn is null (after raising an ERROR), has no
        /// attribute collection, or lacks the attribute. Callers that parse the result get a null
        /// string in those cases and report the parse failure themselves.
        /// </summary>
        protected string attrvalue(XmlNode xn, string name)
        {
            m_err_node = xn;

            if (xn == null)
            {
                m_verrors.RaiseVfyEvent(eventcode.ERROR,"XmlNode is null. Cannot get attribute: " + name);
            }
            else if ( xn.Attributes != null )
            {
                XmlAttribute xa = xn.Attributes[name];
                m_err_node = xa;
                if(xa!=null)
                    return xa.Value;
            }

            return null;
        }

        /// <summary>
        /// On a missing attribute bool.Parse(null) throws, so error is set, a SEVERE event names
        /// the attribute and false is returned. Callers must check error, not the result. A null xn
        /// raises both the ERROR from attrvalue and this SEVERE.
        /// </summary>
        protected bool boolattrvalue(XmlNode xn, string name, out bool error)
        {
            error = false;
            try
            {
                return bool.Parse(attrvalue(xn, name));
            }
            catch(Exception ex)
            {
                error = true;
                m_verrors.RaiseVfyEvent(xn, eventcode.SEVERE, name + ": " + ex.Message);
            }
            return false;
        }

        protected int chk_doublelist(XmlNode xn)
        {
            return chk_doublelist(xn, 0, 0);
        }

        /// <summary>
        /// Counts the non-empty tokens of xn.Value split on spaces and commas, and checks that each
        /// one parses as a double. xn must have a text Value, such as an attribute or text node; an
        /// element's Value is null.
        /// </summary>
        protected int chk_doublelist(XmlNode xn, int min, int max)
        {
            int tmp;
            // Swapping lets callers give the bounds in either order.
            if (min > max)
            {
                tmp = min;
                min = max;
                max = tmp;
            }

            int retint = 0;
            if (xn != null)
            {
                string[] strlist = xn.Value.Split(' ', ',');

                // "1.0, 2.5" splits into "1.0", "" and "2.5"; the empty piece is subtracted,
                // giving 2.
                retint = strlist.Length;
                foreach (string s in strlist)
                {
                    if (s == "" || s == null)
                        --retint;
                }

                // A lower bound of 0, as in the one-argument overload, turns the length check off.
                // With min=max=3 and 2 tokens the message reads expected=3.
                if (min > 0)
                {
                    if (retint < min || retint > max)
                    {
                        if (min == max)
                            m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "Array length=" + retint + ", expected=" + min);
                        else
                            m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "Array length=" + retint + ", expected from " + min + " to " + max);
                    }
                }

                // Every bad token is reported separately and parsing goes on; the count is
                // returned even when errors were raised.
                foreach (string s in strlist)
                {
                    if (s != "" && s != null)
                    {
                        try
                        {
                            InvDouble.Parse(s);
                        }
                        catch (Exception e)
                        {
                            LogWin.TraceError( e );
                            m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "Invalid double value in list: " + s);
                        }
                    }
                }

            }
            return retint;
        }

        int chk_intlist(XmlNode xn)
        {
            return chk_intlist(xn, 0, 0);
        }

        /// <summary>
        /// Same counting and length check as chk_doublelist, but the tokens are only counted, not
        /// parsed.
        /// </summary>
        protected int chk_intlist(XmlNode xn, int min, int max)
        {
            int tmp;
            if (min > max)
            {
                tmp = min;
                min = max;
                max = tmp;
            }

            int retint = 0;
            if (xn != null)
            {
                string[] strlist = xn.Value.Split(' ', ',');

                retint = strlist.Length;
                foreach (string s in strlist)
                {
                    if (s == "" || s == null)
                        --retint;
                }

                if (min > 0)
                {
                    if (retint < min || retint > max)
                    {
                        if (min == max)
                            m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "Array length=" + retint + ", expected=" + min);
                        else
                            m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "Array length=" + retint + ", expected from " + min + " to " + max);
                    }
                }

            }
            return retint;
        }

        /// <summary>
        /// Empty "" keys are not allowed. Use key like "da_noise_22" instead.
        /// </summary>
        /// 
        protected void chk_keylist(string s, XmlNode xn, keycheck f )
        {
            // Visits xn and then, depth first, all its descendants; on each node that carries
            // attribute s the delegate judges the value. On a failure one ERROR is raised on the
            // attribute and that node's children are skipped, but the caller's loop still goes on
            // with later siblings.
            if (xn != null)
            {
                XmlAttributeCollection xac =xn.Attributes;

                if (xac != null)
                    if (xac[s] != null)
                    {
                        if (!f(xac[s].Value))
                        {
                            // m_err_loc comes from the delegate; htcheck on "a;" sets it to "",
                            // which gives the empty-substring message.
                            if (m_err_loc == "")
                                m_verrors.RaiseVfyEvent(xac[s], eventcode.ERROR, s + " has invalid empty substring");
                            else
                                m_verrors.RaiseVfyEvent(xac[s], eventcode.ERROR, s + " not defined: " + m_err_loc);
                            return;
                        }
                    }

                xn = xn.FirstChild;
                while (xn != null)
                {
                    chk_keylist(s, xn, f);
                    xn = xn.NextSibling;
                }
            }
        }

        /// <summary>
        /// Returns true when d breaks the rule ntype names, so true means error; NONZERO with 0.0
        /// gives true. Any other ntype, including ANY, never fails.
        /// </summary>
        private bool chk_numtype(double d, numtype ntype)
        {
            switch (ntype)
            {
                case numtype.NEGATIVE:
                    return d >= 0.0;

                case numtype.NONNEGATIVE:
                    return d < 0.0;

                case numtype.NONPOSIIVE:
                    return d > 0.0;

                case numtype.NONZERO:
                    return d == 0.0;

                case numtype.POSITIVE:
                    return d <= 0.0;
            }
            return false;
        }

        /// <summary>
        /// Bounds are inclusive and the return is true on error: 11 against [0,10] raises "s: 11
        /// not in range [0,10]" and returns true.
        /// </summary>
        protected bool chk_range(int i, int lo, int hi, System.Xml.XmlNode xn, string s)
        {
            bool err = i < lo || i > hi;
            if (err)
            {
                m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, s + ": " + i + " not in range [" + lo + "," + hi + "]");
            }
            return err;
        }

        protected bool chk_range(double i, double lo, double hi, System.Xml.XmlNode xn, string s)
        {
            bool err = i < lo || i > hi;
            if (err)
            {
                m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, s + ": " + i + " not in range [" + lo + "," + hi + "]");
            }
            return err;
        }

		protected bool cmp_freq(double a, double b) // less than 5.0E-6 variance	
		{
            // True means the two values differ. Dividing by the sum rather than the mean makes the
            // cutoff 10 ppm of the mean: 1000000 against 1000011 gives about 5.5E-6 and returns
            // true.
            return Math.Abs(a - b) /(a+b) >= 5.0E-6; // PPM (approx)
		}                                          
          
        protected double doubleattrvalue(XmlNode xn, string name, out bool error)
        {
            return doubleattrvalue(xn, name, out error, numtype.ANY);
        }

        /// <summary>
        /// Returns the parsed value even when it breaks ntype, with error set and an ERROR raised;
        /// only a parse failure returns NaN with a SEVERE event. Events point at m_err_node, which
        /// attrvalue leaves null when the attribute is missing.
        /// </summary>
        protected double doubleattrvalue(XmlNode xn, string name, out bool error, numtype ntype)
        {
            error = false;
            try
            {
                double ret = InvDouble.Parse(attrvalue( xn, name ));
                error = chk_numtype(ret, ntype);
                if (error)
                {
                    m_verrors.RaiseVfyEvent(m_err_node, eventcode.ERROR, name + " is not " + ntype);
                }
                return ret;
            }
            catch (Exception ex)
            {
                error = true;
                m_verrors.RaiseVfyEvent(m_err_node, eventcode.SEVERE, name + ": " + ex.Message);
            }
            return double.NaN;
        }

        public static XmlNode findpath(XmlNode xn, string s, bool bfail)
        {
            if (s == null) return xn;
            return findpath( xn, s.Split('/'), bfail );
        }

        public static XmlNode findpath(XmlNode xn, string s )
        {
            if (s == null) return xn;
            return findpath(xn, s.Split('/'), true);
        }

        /// <summary>
        /// Descends one element level per segment, taking the first child element whose Name,
        /// prefix included, equals that segment. An empty segment, as in "a//b", matches nothing.
        /// </summary>
        public static XmlNode findpath(XmlNode xn, string[] p, bool fail)
        {
            XmlNode n = xn;
            for (int i = 0; i < p.Length; ++i)
            {
                XmlNode m = null;
                xn = xn.FirstChild;
                while (xn != null)
                {
                    if (xn.NodeType == XmlNodeType.Element && xn.Name == p[i])
                    {
                        m = xn;
                        break;
                    }
                    xn = xn.NextSibling;
                }

                if (m == null)
                {
					// The message joins the ancestry of the start node, ending in #document for a
					// node in a document, with the segments up to the one that failed. Looking up
					// A/B from PARAMETERS and failing at B gives "#document/PARAMETERS/./A/B".
					string path1 = "";
					while (n != null)
					{
						path1 = n.Name + "/" + path1;
						n = n.ParentNode;
					}
					string path2 = "";
					while (i >= 0)
					{
						path2 = "/" + p[i--] + path2;
					}

                    if (fail)
                    {
                        throw new Exception("Path not found: " + path1 + "." + path2);
                    }
                    else
                    {
                        return null;
                    }
                }

                xn = m;

            }
            return xn;
        }

        protected void hashadd(XmlNode xn, string name, string attrname, Hashtable ht)
        {
            hashadd(xn, name, attrname, ht, true);
        }

        /// <summary>
        /// Registers xn in ht under each key of its attrname attribute, but only when xn is an
        /// element named name. Other nodes are ignored, so callers can pass every node of a walk.
        /// </summary>
        protected void hashadd(XmlNode xn, string name, string attrname, Hashtable ht, bool no_dup)
        {

            if (xn.NodeType == XmlNodeType.Element && xn.Name == name)
            {
                // attrvalue runs first so that m_err_node points at the attribute when splitkey
                // reports empty or duplicate keys. A missing attribute yields no keys and the
                // SEVERE event below.
                string[] keys = splitkey(attrvalue(xn, attrname));
                int max = keys.Length;
                if (max <= 0)
                {
                    m_verrors.RaiseVfyEvent(xn, eventcode.SEVERE, "Key attribute not found: " + attrname);
                }

                for (int i = 0; i < max; ++i)
                {
                    // The first node registered for a key stays; later ones are dropped, with an
                    // ERROR only when no_dup is true. splitkey leaves rejected entries in the
                    // array, so they reach this loop too.
                    if (ht.Contains(keys[i]))
                    {
                        if (no_dup)
                        {
                            m_verrors.RaiseVfyEvent((XmlNode)xn.Attributes[attrname], eventcode.ERROR, "Duplicate key: " + keys[i]);
                        }
                    }
                    else
                    {
                        ht.Add(keys[i], xn);
                    }
                }
            }
        }

        /// <summary>
        /// With a ';' every piece must be a key of h, and the first missing piece goes to
        /// m_err_loc: "a;b" with only a present sets "b". Pieces are not trimmed here, unlike in
        /// splitkey. Without a ';', m_err_loc is set to s whether or not s is found.
        /// </summary>
        protected bool htcheck(string s, Hashtable h)
        {
            if (s.Contains(";"))
            {
                string[] keys = s.Split(';');

                for (int i = 0; i < keys.Length; ++i)
                {
                    if (!h.Contains(keys[i]))
                    {
                        m_err_loc = keys[i];
                        return false;
                    }
                }

                return true;
            }

            m_err_loc = s;
            return h.Contains(s);
        }

        protected int intattrvalue(XmlNode xn, string name, out bool error)
        {
            return intattrvalue(xn, name, out error, numtype.ANY);
        }

        /// <summary>
        /// Works like doubleattrvalue, but a parse failure returns int.MinValue and its SEVERE
        /// event points at xn instead of m_err_node.
        /// </summary>
        protected int intattrvalue(XmlNode xn, string name, out bool error, numtype ntype)
        {
            error = false;
            try
            {
                int ret = int.Parse(attrvalue(xn, name));
                error = chk_numtype(ret, ntype);
                if (error)
                {
                    m_verrors.RaiseVfyEvent(m_err_node, eventcode.ERROR, name + ": invalid value " + ret);
                }
                return ret;
             }
            catch (Exception ex)
            {
                error = true;
                m_verrors.RaiseVfyEvent(xn, eventcode.SEVERE, name + ": " + ex.Message);
            }
            return int.MinValue;
        }

        public static ArrayList nodesfrompath(XmlNode xn, string s, bool fail)
        {
            if (s == null) return new ArrayList(){ xn };
            return nodesfrompath(xn, s.Split('/'), fail);
        }

        /// <summary>
        /// Unlike findpath, this keeps every matching child at each level, so A/B returns all B
        /// elements under all A children. An empty segment list returns just xn.
        /// </summary>
        public static ArrayList nodesfrompath(XmlNode xn, string[] p, bool fail)
        {
            ArrayList al = new ArrayList();
            al.Add( xn );
            
            for (int i = 0; i < p.Length; ++i)
            {
                ArrayList ret = new ArrayList();
                 
                for(int j=0; j<al.Count; ++j) 
                {
                    xn = (XmlNode)al[j];
                    xn = xn.FirstChild;

                    while (xn != null)
                    {
                        if (xn.NodeType == XmlNodeType.Element && xn.Name == p[i])
                        {
                            ret.Add( xn );
                        }
                        xn = xn.NextSibling;
                    }
                }

                if (ret.Count <= 0)
                {
                    // The reported start is the first node of the last level reached, while the
                    // segment part still lists every segment from the first up to the one that
                    // failed.
                    XmlNode n = (XmlNode)al[0];
                    string path1 = "";
                    while (n != null)
                    {
                        path1 = n.Name + "/" + path1;
                        n = n.ParentNode;
                    }
                    string path2 = "";
                    while (i >= 0)
                    {
                        path2 = "/" + p[i--] + path2;
                    }

                    if (fail)
                    {
                        throw new Exception("Path not found: " + path1 + "." + path2);
                    }
                    else
                    {
                        return null;
                    }
                }

                al = ret;
            }
            return al;
        }


        protected string[] splitkey( string s )
        {
            return splitkey(s, ';');
        }

        /// <summary>
        /// Returns the split pieces with accepted keys trimmed. Empty and repeated keys raise an
        /// ERROR on m_err_node but stay in the array as split: "a; ;a" gives "a", " " and "a", with
        /// two events. A null string gives an empty array.
        /// </summary>
        protected string[] splitkey( string s, char sep )
        {
            Hashtable ht = new Hashtable();
            if (s == null) return new string[] { };
            string[] keys = s.Split(sep);

            for ( int i=0; i < keys.Length; ++i)
            {
                string key = keys[i].Trim();

                if ( key == "" )
                {
                    m_verrors.RaiseVfyEvent( m_err_node, eventcode.ERROR, "Empty key: " + s );
                }
                else if ( ht.Contains( key ) )
                {
                    m_verrors.RaiseVfyEvent( m_err_node, eventcode.ERROR, "Duplicate key " + key + " in " + s );
                }
                else
                {
                    ht.Add( key, null );
                    keys[i] = key;
                }
            }
            return keys;
        }

        /// <summary>
        /// Lookup that returns null where findpath would throw.
        /// </summary>
        public static XmlNode testpath(XmlNode xn, string s)
        {
            if (s == null) return xn;
            return findpath(xn, s.Split('/'), false );
        }

    }
}
