/*
 * Checks a device description held in an XmlDocument for consistency and reports each finding
 * through m_verrors with a severity code, so one run can collect many problems. verify first
 * builds lookup tables: operation modes, frequency types, and the cross product of the two keyed
 * as "freqtype;opmode". Later checks read those tables to decide which pairs must be covered by
 * device, correction and configuration elements. Hardware checks compute frequencies from the
 * crystal value, dividers and multipliers and compare them with the declared values within a
 * relative tolerance. Several checks read state written by earlier ones, so the call order in
 * verify matters.
 */
using System;
using System.Collections;
using System.Xml;

namespace zendenix.verify
{
    /// <summary>
    /// Adds this document layout's rules to the shared verification base; the constructor only
    /// passes the document and event handler on, and all checking starts from verify.
    /// </summary>
    public class rprverify : rprverifyDeflection
    {
        /// <summary>
        /// The sixteen ambiguity type keys, the same set that the switch in chk_cfg handles case by
        /// case.
        /// </summary>
        private static string[] Abmtypes =
            {
                "1xL", "1xH", "1xH1", "1xLH", "1xLH1", "1xL2H", "1xLHH", "2xH", "2x1",
                "2xLH", "2xLH1", "LH+H", "LH+H_Oct", "LH+H1_Oct", "3xH", "3x1"
            };

        /// <summary>
        /// The only legal FreqTypeKey values; Freqkeys wraps them in an ArrayList so that Contains
        /// can test membership.
        /// </summary>
        private static string[] Fks = { "FL", "FL1", "FL2", "FH0", "FH1" };
        private static ArrayList Freqkeys = new ArrayList(Fks);
        /// <summary>
        /// Three-slot presence masks in the order of f_l01 (slot 0 FL, slot 1 FH0, slot 2 FH1).
        /// chk_freq_amb_keys only checks whether each slot is non-null, so f_lnn requires FL and
        /// forbids FH0 and FH1 for the opmode being checked.
        /// </summary>
        private static string[] f_lnn = { "FL", null, null };
        private static string[] f_n0n = { null, "FH0", null };
        private static string[] f_nn1 = { null, null, "FH1" };
        /// <summary>
        /// f_l01 is also the list of names that chk_freq_amb_keys uses for every slot, whichever
        /// mask it was given.
        /// </summary>
        private static string[] f_l0n = { "FL", "FH0", null };
        private static string[] f_ln1 = { "FL", null, "FH1" };
        private static string[] f_l01 = { "FL", "FH0", "FH1" };

        /// <summary>
        /// Set only by frequency: true for a hwc:BA83 device and false for hwc:S3DY. It gates the
        /// RefDividerA 6..14 check, the fixed MultiplierS−MultiplierH difference, and the choice
        /// between chk_LF and forbidding an LFDevice.
        /// </summary>
        private bool m_is_ba83;
        /// <summary>
        /// True when any top node's element name starts with "cbusmod:RF_". It enables chk_HF and
        /// the uncovered-pair report in chk_fparam.
        /// </summary>
        private bool m_has_rf;
        private int m_idiva;
        /// <summary>
        /// Overwritten for each CommonParameters node and for each pair in chk_HF, so it holds
        /// whichever FSyntDivider was read last.
        /// </summary>
        private int m_isyndiv;
        /// <summary>
        /// Bounds for FSyntDivider: read from hwc:BA83, or fixed at 7..8189 for hwc:S3DY.
        /// </summary>
        private int m_imindiv;
        private int m_imaxdiv;
        /// <summary>
        /// Conversion mode, left at "A0" unless hwc:BA83 carries a ConvolutionMode attribute. C4,
        /// C5 and C7 enable the extra conversion devices with IDs 2 and 3.
        /// </summary>
        private string m_convmode = "A0";

        /// <summary>
        /// Conversion device parameter nodes for device IDs 0 to 3, keyed "freqtype;opmode".
        /// chk_convolutions replaces all four tables before filling them, and chk_frequency passes
        /// them to the formula checks.
        /// </summary>
        private Hashtable m_convdevh0 = new Hashtable();
        private Hashtable m_convdevh1 = new Hashtable();
        private Hashtable m_convdevh2 = new Hashtable();
        private Hashtable m_convdevh3 = new Hashtable();


        /// <summary>
        /// Maps an opmode key to an ArrayList of frequencies calculated by the formula checks. It
        /// stays null until chk_frequency gets past CommonParameters, and chk_frequency_in_cfg
        /// skips its work while it is null.
        /// </summary>
        private Hashtable m_freqopmodevalst;
        /// <summary>
        /// ResolveAmbiguity nodes keyed by AmbTypeKey.
        /// </summary>
        private Hashtable m_ambt;
        /// <summary>
        /// Maps a CBUSParameter name to a table of opmode key → parameter node; nodes that share a
        /// name merge into one table.
        /// </summary>
        private Hashtable m_cbust;
        /// <summary>
        /// Maps a ConfKey to its Configuration node. configuration builds it and
        /// chk_frequency_in_cfg reads it.
        /// </summary>
        private Hashtable m_conft;
        /// <summary>
        /// Maps a "freqtype;opmode" pair to the CommonParameters node that supplies FSyntDivider
        /// and RefDividerA for that pair.
        /// </summary>
        private Hashtable m_commpart;
        /// <summary>
        /// Maps a pair to the device parameter node that chk_HF or chk_LF registered for it. A
        /// second registration of the same pair is reported instead of stored.
        /// </summary>
        private Hashtable m_dev_oft;
        /// <summary>
        /// Maps a FreqTypeKey to its Frequency node. It also supplies the "all frequency types"
        /// list when an element omits FreqTypeKey.
        /// </summary>
        private Hashtable m_freqtypet;

        /// <summary>A table of all frequency and opmode pairs</summary>
        public Hashtable m_freqtype_opmodet;

        /// <summary>
        /// Maps an OpModeKey to its OpMode node. It also supplies the "all opmodes" list when an
        /// element omits OpModeKey.
        /// </summary>
        private Hashtable m_opmodet;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xd">XML doc to verify</param>
        /// <param name="veh">External event handler</param>
        public rprverify(XmlDocument xd, vfyerror.VfyEventHandler veh)
            : base(xd, veh)
        {
        }

        /// <summary>
        /// Checks ambiguity resolvers
        /// </summary>
        private void ambtypes()
        {
            // testpath returns null when the group is absent, and then nothing is checked.
            var ogn = testpath(m_topnodest["OperationModes"] as XmlNode, "ResolveAmbiguityGroup");
            if (ogn != null)
            {
                // The group is still walked after the warning, so its entries are still registered
                // and checked for duplicates.
                m_verrors.RaiseVfyEvent(
                    ogn, eventcode.WARNING, "Obsolete element ResolveAmbiguityGroup; can be removed");
                ogn = ogn.FirstChild;
                while (ogn != null)
                {
                    if (ogn.NodeType == XmlNodeType.Comment)
                    {
                        ogn = ogn.NextSibling;
                        continue;
                    }

                    // Every child that is not a comment goes to hashadd with the expected element
                    // name "ResolveAmbiguity" and is stored in m_ambt under its AmbTypeKey.
                    hashadd(ogn, "ResolveAmbiguity", "AmbTypeKey", m_ambt);
                    ogn = ogn.NextSibling;
                }
            }
        }



        private void campcorr()
        {
            new Hashtable();
            // inittables stores correction groups under "corrgrp:" plus the element name, so an
            // absent group gives null and nothing is checked.
            var kgn = m_topnodest["corrgrp:corr:AmpCorrectionGroup"] as XmlNode;
            if (kgn == null)
            {
                return;
            }

            kgn = kgn.FirstChild;
            while (kgn != null)
            {
                // Only a text first child is checked as a list of numbers. An entry with no
                // children, or with an element as its first child, passes unchecked.
                XmlNode node = kgn.FirstChild;
                if (node != null && node.NodeType == XmlNodeType.Text)
                {
                    chk_doublelist(node);
                }

                kgn = kgn.NextSibling;
            }
        }

        private void cbus_params()
        {
            // Every hwc:CBUSParameter element under CBUS_Settings is grouped by its Name
            // attribute; other elements and comments are skipped.
            var gn = findpath(m_topnodest["hwc:HardwareSettings"] as XmlNode, "hwc:CBUS_Settings");
            gn = gn.FirstChild;
            while (gn != null)
            {
                if (gn.NodeType == XmlNodeType.Element)
                {
                    if (gn.Name == "hwc:CBUSParameter")
                    {
                        string name_text = attrvalue(gn, "Name");
                        if (name_text != "")
                        {
                            // The first occurrence of a name creates its opmode table. Later nodes
                            // with the same name add to that table, and hash_opmodes reports an
                            // opmode that is given twice.
                            if (!m_cbust.Contains(name_text))
                            {
                                m_cbust.Add(name_text, new Hashtable());
                            }

                            var cbushash = (Hashtable)m_cbust[name_text];
                            hash_opmodes(gn, cbushash);
                        }
                        else
                        {
                            m_verrors.RaiseVfyEvent(
                                gn,
                                eventcode.MINOR_ERROR,
                                "Empty 'Name' for hwc:CBUSParameter");
                        }
                    }
                }

                gn = gn.NextSibling;
            }

            // Maps each defined parameter name to its largest allowed value, not to its bit count.
            var bits_hash = GetBitsHashtable();

            foreach (DictionaryEntry de in m_cbust)
            {
                var cbushash = (Hashtable)de.Value;
                // Coverage is checked only when a parameter covers some opmodes but not all.
                // hash_opmodes stores only known opmodes, so an equal count means full coverage,
                // and a parameter with no stored opmodes is not reported.
                if (cbushash.Count > 0 && cbushash.Count != m_opmodet.Count)
                {
                    foreach (DictionaryEntry opmodeDE in m_opmodet)
                    {
                        if (!cbushash.Contains(opmodeDE.Key))
                        {
                            m_verrors.RaiseVfyEvent(
                                eventcode.MINOR_ERROR,
                                "CBUSParameter " + de.Key + " is not defined for operation mode " + opmodeDE.Key);
                        }
                    }
                }

                // A parameter with no definition in any processor is reported, and its values are
                // skipped because there is no limit to compare with.
                if (!bits_hash.Contains(de.Key))
                {
                    m_verrors.RaiseVfyEvent(
                        eventcode.ERROR,
                        "CBUSParameter " + de.Key + " is not defined in CBUSParameterDefinition");
                    continue;
                }

                int bits = (int)bits_hash[de.Key];
                foreach (DictionaryEntry opmodeDE in cbushash)
                {
                    var cbusnode = (XmlNode)opmodeDE.Value;
                    // The comparison is inclusive. With Bits = 3 the limit is 7, so Value 7 passes
                    // and Value 8 is reported.
                    int value = int.Parse(attrvalue(cbusnode, "Value"));
                    if (value > bits)
                    {
                        m_verrors.RaiseVfyEvent(
                            cbusnode,
                            eventcode.ERROR,
                            "CBUSParameter " + de.Key + " = " + value + " for operation mode " + opmodeDE.Key
                            + " is greater then " + bits);
                    }
                }
            }
        }

        /// <summary>
        /// Scans every processor top node (keys starting "proc:") for CBUSParameterDefinition
        /// children and maps each Name to the largest value that fits in Bits. The first definition
        /// of a name wins, and repeats in other processors are ignored.
        /// </summary>
        private Hashtable GetBitsHashtable()
        {
            var returnhash = new Hashtable();
            foreach (DictionaryEntry proc in m_topnodest)
            {
                if (proc.Key.ToString().StartsWith("proc:"))
                {
                    for (XmlNode cbpdef = ((XmlNode)proc.Value).FirstChild; cbpdef != null; cbpdef = cbpdef.NextSibling)
                    {
                        if (cbpdef.NodeType == XmlNodeType.Element && cbpdef.Name == "hwc:CBUSParameterDefinition")
                        {
                            string key = attrvalue(cbpdef, "Name");
                            string bits = attrvalue(cbpdef, "Bits");
                            if (!returnhash.ContainsKey(key))
                            {
                                int nBits = int.Parse(bits);
                                // Example: Bits = 4 gives 2^4 − 1 = 15. Math.Pow returns a double,
                                // which is cast back to int.
                                int max = (int)Math.Pow(2, nBits) - 1;
                                returnhash.Add(key, max);
                            }
                        }
                    }
                }
            }

            return returnhash;
        }

        private void cdistampl()
        {
            // The local table only catches a pair named twice in this group; unlike cgain, no
            // coverage check follows.
            var ht = new Hashtable();
            var gn = m_topnodest["corrgrp:corr:C.DistAmplGroup"] as XmlNode;
            if (gn == null)
            {
                return;
            }

            gn = gn.FirstChild;
            while (gn != null)
            {
                // hash_freq_opmodes reports a pair that an earlier entry of this group already
                // claimed.
                hash_freq_opmodes(gn, ht);
                XmlNode node = gn.FirstChild;
                if (node != null && node.NodeType == XmlNodeType.Text)
                {
                    chk_doublelist(node);
                }

                gn = gn.NextSibling;
            }
        }

        private void cdistdist()
        {
            var ht = new Hashtable();
            var gn = m_topnodest["corrgrp:corr:C.DistDistGroup"] as XmlNode;
            if (gn == null)
            {
                return;
            }

            gn = gn.FirstChild;
            while (gn != null)
            {
                hash_freq_opmodes(gn, ht);
                bool b;
                // DCorrStart is read with no sign restriction and reported only when it parsed and
                // is negative. DCorrStep is requested as positive and is also reported when it
                // parsed and is zero or negative.
                int val = intattrvalue(gn, "DCorrStart", out b);
                if (!b && val < 0)
                {
                    m_verrors.RaiseVfyEvent(gn, eventcode.MINOR_ERROR, "Invalid DCorrStart value");
                }

                val = intattrvalue(gn, "DCorrStep", out b, numtype.POSITIVE);
                if (!b && val <= 0)
                {
                    m_verrors.RaiseVfyEvent(gn, eventcode.MINOR_ERROR, "Invalid DCorrStep value");
                }

                XmlNode node = gn.FirstChild;
                if (node != null && node.NodeType == XmlNodeType.Text)
                {
                    chk_doublelist(node);
                }

                gn = gn.NextSibling;
            }
        }

        /// <summary>
        /// Validates one configuration node: its pass count, its opmode list, and the frequency
        /// layout its AmbTypeKey requires. The ratio and closeness helpers report against
        /// m_err_node, which is set to this node below.
        /// </summary>
        private void chk_cfg(XmlNode xn)
        {
            new Hashtable(m_opmodet);
            bool b;
            // Passes must parse and be at most 3; for example, Passes = 4 is reported.
            int n = intattrvalue(xn, "Passes", out b, numtype.POSITIVE);
            if (b || n > 3)
            {
                m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "Invalid value: Passes=" + n);
            }

            // When Passes is positive, the number of opmode keys must match it. Passes = 2 with a
            // single OpModeKey is reported.
            string[] keys = splitkey(attrvalue(xn, "OpModeKey"));
            if (n > 0 && keys.Length != n)
            {
                m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "'Passes' value does not match OpModeKey");
            }

            string s = attrvalue(xn, "AmbTypeKey");
            // The AmbTypeKey implies a pass count: a leading digit gives it directly ("3xH" gives
            // 3), and a key starting with a letter, such as "LH+H", counts as 2.
            char c = s[0];
            int num;
            if (char.IsDigit(c))
            {
                num = c - '0';
            }
            else
            {
                num = 2;
            }

            if (n != num)
            {
                m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "'Passes' value does not match AmbTypeKey");
            }

            // Set here so that chk_freq_amb_keys, chk_freq_set, chk_freq_close and
            // chk_int_freq_ratio attach their reports to this configuration.
            m_err_node = xn;
            string key1 = keys[0];
            bool b1;
            bool b2;
            bool b3;
            switch (s)
            {
                // Each case first checks which frequency types exist for each opmode using a mask.
                // It then reads the frequencies through freqvalue, which raises its flag and
                // reports a missing pair, and tests ratios only when every read succeeded.
                case "1xL":
                    chk_freq_amb_keys(s, keys[0], f_lnn);
                    break;

                case "1xH":
                    chk_freq_amb_keys(s, keys[0], f_n0n);
                    break;

                case "1xH1":
                    chk_freq_amb_keys(s, keys[0], f_nn1);
                    break;

                case "1xLH":
                    chk_freq_amb_keys(s, keys[0], f_l0n);
                    // FH0 must be an integer multiple of FL. For example, FL 10 with FH0 150 gives
                    // 15 and passes, while FH0 155 gives 15.5 and is reported. The ratio is tested
                    // only when cmp_freq(f0, f11) returns false.
                    double f0 = freqvalue("FL;" + key1, out b);
                    double f11 = freqvalue("FH0;" + key1, out b1);
                    if (!(b || b1 || cmp_freq(f0, f11)))
                    {
                        chk_int_freq_ratio(f11, f0, "FH0/FL", s);
                    }

                    break;

                case "1xLH1":
                    chk_freq_amb_keys(s, key1, f_ln1);
                    f0 = freqvalue("FL;" + key1, out b);
                    f11 = freqvalue("FH1;" + key1, out b1);
                    if (!(b || b1 || cmp_freq(f0, f11)))
                    {
                        chk_int_freq_ratio(f11, f0, "FH1/FL", s);
                    }

                    break;

                // FH0 and FH1 must be within 0.67..1.5 of each other. f2 then becomes FH1 − FH0,
                // and both FH0/(FH1−FH0) and (FH1−FH0)/FL must be integers. Example: FL 1, FH0
                // 100, FH1 110 gives a closeness ratio of 0.909, a gap of 10, 100/10 = 10 and 10/1
                // = 10, so all checks pass.
                case "1xL2H":
                    chk_freq_amb_keys(s, keys[0], f_l01);
                    f0 = freqvalue("FL;" + key1, out b);
                    f11 = freqvalue("FH0;" + key1, out b1);
                    double f2 = freqvalue("FH1;" + key1, out b2);
                    if (!(b || b1 || b2))
                    {
                        var ff = new[] { f0, f11, f2 };
                        // chk_freq_set returns true once it has reported equal frequencies, and
                        // the ratio tests are then skipped.
                        if (!chk_freq_set(ff))
                        {
                            chk_freq_close(f11, f2, s);
                            f2 -= f11;
                            chk_int_freq_ratio(f11, f2, "FH0/(FH1-FH0)", s);
                            chk_int_freq_ratio(f2, f0, "(FH1-FH0)/FL", s);
                        }
                    }

                    break;

                // The three frequencies form a chain: FH0 must be an integer multiple of FL, and
                // FH1 an integer multiple of FH0.
                case "1xLHH":
                    chk_freq_amb_keys(s, key1, f_l01);
                    f0 = freqvalue("FL;" + key1, out b);
                    f11 = freqvalue("FH0;" + key1, out b1);
                    f2 = freqvalue("FH1;" + key1, out b2);
                    if (!(b || b1 || b2))
                    {
                        var ff = new[] { f0, f11, f2 };
                        if (!chk_freq_set(ff))
                        {
                            chk_int_freq_ratio(f2, f11, "FH1/FH0", s);
                            chk_int_freq_ratio(f11, f0, "FH0/FL", s);
                        }
                    }

                    break;

                // Two opmodes, each with FH0 only. The first FH0 must be an integer multiple of
                // the gap to the second: 100 and 110 give 100/10 = 10, which passes.
                case "2x1":
                case "2xH":
                    chk_freq_amb_keys(s, key1, f_n0n);
                    chk_freq_amb_keys(s, keys[1], f_n0n);
                    f0 = freqvalue("FH0;" + key1, out b);
                    f11 = freqvalue("FH0;" + keys[1], out b1);
                    if (!(b || b1 || cmp_freq(f0, f11)))
                    {
                        chk_int_freq_ratio(f0, f11 - f0, "0.FH0/(1.FH0-0.FH0)", s);
                    }

                    break;

                // For two opmodes with FL and FH0: the FH0 gap between the opmodes must divide the
                // first FH0, the first FL must divide that gap, and the two FLs must have an
                // integer ratio.
                case "2xLH":
                    chk_freq_amb_keys(s, key1, f_l0n);
                    chk_freq_amb_keys(s, keys[1], f_l0n);
                    f0 = freqvalue("FL;" + key1, out b);
                    f11 = freqvalue("FH0;" + key1, out b1);
                    f2 = freqvalue("FL;" + keys[1], out b2);
                    double f3 = freqvalue("FH0;" + keys[1], out b3);
                    if (!(b || b1 || b2 || b3))
                    {
                        var ff = new[] { f0, f11, f2, f3 };
                        if (!chk_freq_set(ff))
                        {
                            // The gap is negative when the second FH0 is higher. The ratio test
                            // uses the absolute relative distance from the nearest integer, so
                            // only the magnitude matters.
                            chk_int_freq_ratio(f11, f11 - f3, "0.FH0/(0.FH0-1.FH0)", s);
                            chk_int_freq_ratio(f11 - f3, f0, "(0.FH0-1.FH0)/0.FL", s);
                            chk_int_freq_ratio(f0, f2, "0.FL/1.FL", s);
                        }
                    }

                    break;

                // Same rules as 2xLH, but with FH1 in place of FH0.
                case "2xLH1":
                    chk_freq_amb_keys(s, key1, f_ln1);
                    chk_freq_amb_keys(s, keys[1], f_ln1);
                    f0 = freqvalue("FL;" + key1, out b);
                    f11 = freqvalue("FH1;" + key1, out b1);
                    f2 = freqvalue("FL;" + keys[1], out b2);
                    f3 = freqvalue("FH1;" + keys[1], out b3);
                    if (!(b || b1 || b2 || b3))
                    {
                        var ff = new[] { f0, f11, f2, f3 };
                        if (!chk_freq_set(ff))
                        {
                            chk_int_freq_ratio(f11, f11 - f3, "0.FH1/(0.FH1-1.FH1)", s);
                            chk_int_freq_ratio(f11 - f3, f0, "(0.FH1-1.FH1)/0.FL", s);
                            chk_int_freq_ratio(f0, f2, "0.FL/1.FL", s);
                        }
                    }

                    break;

                // The first opmode has FL and FH0, the second only FH0. The two FH0 values must be
                // close, their gap must divide the first FH0, and FL must divide the gap.
                case "LH+H":
                    chk_freq_amb_keys(s, keys[0], f_l0n);
                    chk_freq_amb_keys(s, keys[1], f_n0n);
                    f0 = freqvalue("FL;" + key1, out b);
                    f11 = freqvalue("FH0;" + key1, out b1);
                    f2 = freqvalue("FH0;" + keys[1], out b2);
                    if (!(b || b1 || b2))
                    {
                        var ff = new[] { f0, f11, f2 };
                        if (!chk_freq_set(ff))
                        {
                            chk_freq_close(f11, f2, s);
                            chk_int_freq_ratio(f11, f11 - f2, "0.FH0/(0.FH0-1.FH0)", s);
                            chk_int_freq_ratio(f11 - f2, f0, "(0.FH0-1.FH0)/0.FL", s);
                        }
                    }

                    break;

                // Octave layout: the second FH0 must be an integer multiple of the first FH0,
                // which must be one of FL. Example: FL 10, FH0 20, second FH0 40.
                case "LH+H_Oct":
                    chk_freq_amb_keys(s, key1, f_l0n);
                    chk_freq_amb_keys(s, keys[1], f_n0n);
                    f0 = freqvalue("FL;" + key1, out b);
                    f11 = freqvalue("FH0;" + key1, out b1);
                    f2 = freqvalue("FH0;" + keys[1], out b2);
                    if (!(b || b1 || b2))
                    {
                        var ff = new[] { f0, f11, f2 };
                        if (!chk_freq_set(ff))
                        {
                            chk_int_freq_ratio(f2, f11, "1.FH0/0.FH0", s);
                            chk_int_freq_ratio(f11, f0, "0.FH0/0.FL", s);
                        }
                    }

                    break;

                // As LH+H_Oct, except that the second opmode supplies FH1 instead of FH0.
                case "LH+H1_Oct":
                    chk_freq_amb_keys(s, key1, f_l0n);
                    chk_freq_amb_keys(s, keys[1], f_nn1);
                    f0 = freqvalue("FL;" + key1, out b);
                    f11 = freqvalue("FH0;" + key1, out b1);
                    f2 = freqvalue("FH1;" + keys[1], out b2);
                    if (!(b || b1 || b2))
                    {
                        var ff = new[] { f0, f11, f2 };
                        if (!chk_freq_set(ff))
                        {
                            chk_int_freq_ratio(f2, f11, "1.FH1/0.FH0", s);
                            chk_int_freq_ratio(f11, f0, "0.FH0/0.FL", s);
                        }
                    }

                    break;

                // Three opmodes, each with FH0. f11 and f2 become offsets from the first FH0.
                // Example: 100, 110, 120 gives offsets 10 and 20; 100/10 = 10 passes, but 10/20 =
                // 0.5 is reported. The order 100, 120, 110 gives 20/10 = 2 and passes.
                case "3xH":
                case "3x1":
                    chk_freq_amb_keys(s, key1, f_n0n);
                    chk_freq_amb_keys(s, keys[1], f_n0n);
                    chk_freq_amb_keys(s, keys[2], f_n0n);
                    f0 = freqvalue("FH0;" + key1, out b);
                    f11 = freqvalue("FH0;" + keys[1], out b1);
                    f2 = freqvalue("FH0;" + keys[2], out b2);
                    if (!(b || b1 || b2))
                    {
                        var ff = new[] { f0, f11, f2 };
                        if (!chk_freq_set(ff))
                        {
                            f11 -= f0;
                            f2 -= f0;
                            chk_int_freq_ratio(f0, f11, "0.FH0/(1.FH0-0.FH0)", s);
                            chk_int_freq_ratio(f11, f2, "(1.FH0-0.FH0)/(2.FH0-0.FH0)", s);
                        }
                    }

                    break;

                default:
                    m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "Unknown AmbTypeKey: " + s);
                    break;
            }
        }

        /// <summary>
        /// Compares the pairs a correction group defined in ht with every pair in
        /// m_freqtype_opmodet and reports each uncovered pair as a minor error. An empty ht returns
        /// at once, so an absent or empty group gets no report. A key in ht that is not a defined
        /// pair throws instead of reporting.
        /// </summary>
        private void chk_corr4all(XmlNode xn, string s, Hashtable ht)
        {
            var arr = new ArrayList(ht.Keys);
            if (arr.Count == 0)
            {
                return;
            }

            var arrl = new ArrayList(m_freqtype_opmodet.Keys);
            do
            {
                string key = (string)arr[0];
                if (!arrl.Contains(key))
                {
                    throw new Exception("Bad hashtable for node " + xn.Name);
                }

                arr.RemoveAt(0);
                arrl.Remove(key);
            }
            while (arr.Count > 0 && arrl.Count > 0);
            if (arrl.Count > 0)
            {
                foreach (object o in arrl)
                {
                    var key = (string)o;
                    m_verrors.RaiseVfyEvent(xn, eventcode.MINOR_ERROR, "No " + s + " correction for '" + key + "'");
                }
            }
        }

        /// <summary>
        /// Removes from a copy of the pair table every pair a device parameter node registered.
        /// m_dev_oft keys come from ht_freq_opmodes, which admits only defined pairs.
        /// </summary>
        private void chk_fparam()
        {
            var ht = new Hashtable(m_freqtype_opmodet);

            // remove all mentioned in the xml and fail if mentioned not defined
            foreach (DictionaryEntry de in m_dev_oft)
            {
                if (ht.Contains(de.Key))
                {
                    ht.Remove(de.Key);
                }
                else
                {
                    throw new Exception("Key not found in freq+opmode table: " + de.Key);
                }
            }

            // Leftover pairs are reported only when an RF module exists. key[1] picks the letter
            // after "F": "FL;x" gives "No LFDevice_Parameters" and "FH0;x" gives "No
            // HFDevice_Parameters".
            if (m_has_rf)
            {
                // report every key that is left
                foreach (DictionaryEntry de in ht)
                {
                    var key = (string)de.Key;
                    m_verrors.RaiseVfyEvent((XmlNode)de.Value, eventcode.ERROR, "No " + key[1] + "FDevice_Parameters for: " + key);
                }
            }
        }

        /// <summary>
        /// Starts from a copy of the opmode table and removes each opmode that appears after the
        /// ';' of some pair. Any opmode left over has no frequency defined.
        /// </summary>
        private void chk_freq4opmode()
        {
            var ht = new Hashtable(m_opmodet);
            foreach (DictionaryEntry de in m_freqtype_opmodet)
            {
                string s = (string)de.Key;
                int i = s.IndexOf(';');
                if (i < 0)
                {
                    m_verrors.RaiseVfyEvent(eventcode.SEVERE, "Bad freq+opmode table entry: " + s);
                }
                else
                {
                    // Keeps only the opmode part: "FH0;x" becomes "x".
                    s = s.Substring(i + 1);
                    if (ht.Contains(s))
                    {
                        ht.Remove(s);
                    }
                }
            }

            foreach (DictionaryEntry de in ht)
            {
                m_verrors.RaiseVfyEvent(
                    (XmlNode)de.Value, eventcode.ERROR, "No frequencies defined for opmode: " + de.Key);
            }
        }

        /// <summary>
        /// For each of the three slots, builds "name;om" with the name taken from f_l01. The pair
        /// must exist when the mask slot is non-empty and must be absent otherwise. Example: "1xH"
        /// with f_n0n reports an existing "FL;om" as invalid and a missing "FH0;om" as required.
        /// </summary>
        private void chk_freq_amb_keys(string amb, string om, string[] f)
        {
            if (f.Length != 3)
            {
                // A mask of the wrong length only produces a warning; the loop still runs over it.
                m_verrors.RaiseVfyEvent(eventcode.WARNING, "FreqTypeKey array length must be 3");
            }

            for (int i = 0; i < f.Length; i++)
            {
                string key = f[i];
                bool has_key = key != null && key != string.Empty;
                key = f_l01[i];
                string key_op = key + ";" + om;
                bool has = m_freqtype_opmodet.Contains(key_op);
                if (has_key)
                {
                    if (!has)
                    {
                        m_verrors.RaiseVfyEvent(m_err_node, eventcode.ERROR, key + " must be defined for AmbTypeKey " + amb);
                    }
                }
                else
                {
                    if (has)
                    {
                        m_verrors.RaiseVfyEvent(m_err_node, eventcode.ERROR, key + " invalid for AmbTypeKey " + amb);
                    }
                }
            }
        }

        private void cgain()
        {
            var ht = new Hashtable();
            var gn = m_topnodest["corrgrp:corr:C.GainGroup"] as XmlNode;
            if (gn == null)
            {
                return;
            }

            gn = gn.FirstChild;
            while (gn != null)
            {
                if (gn.NodeType == XmlNodeType.Comment)
                {
                    gn = gn.NextSibling;
                    continue;
                }

                hash_freq_opmodes(gn, ht);
                bool b;
                // The parsed values are discarded. Only what these helpers report about Correction
                // and Value remains.
                intattrvalue(gn, "Correction", out b);
                doubleattrvalue(gn, "Value", out b);

                gn = gn.NextSibling;
            }

            // After the loop, every defined pair must have a gain correction.
            chk_corr4all(gn, "C.Gain", ht);
        }

        /// <summary>
        /// Checks the HF signal and heterodyne oscillators and every HFDevice_Parameters node. For
        /// each pair, the declared frequency is compared with the one calculated from crystal,
        /// reference divider, multiplier, FSyntDivider and DivK, and each pair is registered in
        /// m_dev_oft.
        /// </summary>
        private void chk_HF()
        {
            var gn = m_topnodest["proc:hwc:FSYNTHESIZER"] as XmlNode;
            if (gn == null)
            {
                m_verrors.RaiseVfyEvent(eventcode.ERROR, "Element hwc:FSYNTHESIZER is not defined");
            }

            // The signal oscillator supplies divider, multiplier and reference limits. Each
            // min/max pair is compared only when both values parsed; b |= b1 merges the two parse
            // flags.
            gn = findpath(gn, "hwc:Oscillators/hwc:Oscillator");
            bool b;
            int dxh = intattrvalue(gn, "DividerMax", out b, numtype.POSITIVE);
            bool b1;
            int dnh = intattrvalue(gn, "DividerMin", out b1, numtype.POSITIVE);
            b |= b1;
            if (!b && dnh > dxh)
            {
                m_verrors.RaiseVfyEvent(gn, eventcode.ERROR, "HF signal: DividerMin > DividerMax");
            }

            int mxh = intattrvalue(gn, "MultiplierMax", out b, numtype.POSITIVE);
            int mnh = intattrvalue(gn, "MultiplierMin", out b1, numtype.NONNEGATIVE);
            b |= b1;
            if (!b && mnh > mxh)
            {
                m_verrors.RaiseVfyEvent(gn, eventcode.ERROR, "HF signal: MultiplierMin > MultiplierMax");
            }

            double mdhh = doubleattrvalue(gn, "ReferenceHigh", out b, numtype.POSITIVE);
            double mdlh = doubleattrvalue(gn, "ReferenceLow", out b1, numtype.NONNEGATIVE);
            if (!b && !b1 && mdlh > mdhh)
            {
                m_verrors.RaiseVfyEvent(gn, eventcode.ERROR, "HF signal: ReferenceHigh < ReferenceLow");
            }

            // filter_range maps each valid DivK to its OutputDivider node, giving per-divider
            // frequency limits for the signal path; fhtha below does the same for the heterodyne
            // path.
            var fhtsh = filter_range(gn);

            gn = findpath(m_topnodest["proc:hwc:RSYNTHESIZER"] as XmlNode, "hwc:Oscillators/hwc:Oscillator");
            int dxha = intattrvalue(gn, "DividerMax", out b, numtype.POSITIVE);
            int dnha = intattrvalue(gn, "DividerMin", out b1, numtype.POSITIVE);
            b |= b1;
            if (!b && dnha > dxha)
            {
                m_verrors.RaiseVfyEvent(gn, eventcode.ERROR, "HF heterodyne: DividerMin > DividerMax");
            }

            int mxha = intattrvalue(gn, "MultiplierMax", out b, numtype.POSITIVE);
            int mnha = intattrvalue(gn, "MultiplierMin", out b1, numtype.NONNEGATIVE);
            b |= b1;
            if (!b && mnha > mxha)
            {
                m_verrors.RaiseVfyEvent(gn, eventcode.ERROR, "HF heterodyne: MultiplierMin > MultiplierMax");
            }

            double mdha = doubleattrvalue(gn, "ReferenceHigh", out b, numtype.POSITIVE);
            double mdla = doubleattrvalue(gn, "ReferenceLow", out b1, numtype.NONNEGATIVE);
            if (!b && !b1 && mdla > mdha)
            {
                m_verrors.RaiseVfyEvent(gn, eventcode.ERROR, "HF heterodyne: ReferenceHigh < ReferenceLow");
            }

            var fhtha = filter_range(gn);

            gn = findpath(m_topnodest["hwc:HardwareSettings"] as XmlNode, "hwc:HFDevice");
            // Walks the first HFDevice and all its following siblings, acting only on elements
            // named hwc:HFDevice.
            for (XmlNode devnode = gn; devnode != null; devnode = devnode.NextSibling)
            {
                if (devnode.Name == "hwc:HFDevice")
                {
                    XmlNode hfdev = devnode;
                    string rs = attrvalue(hfdev, "RoleS");
                    if (rs != null)
                    {
                        rs.StartsWith("Signal");
                    }

                    rs = attrvalue(hfdev, "RoleH");
                    if (rs != null)
                    {
                        rs.StartsWith("Heterodyne");
                    }

                    hfdev = hfdev.FirstChild;
                    while (hfdev != null)
                    {
                        if (hfdev.NodeType != XmlNodeType.Element || hfdev.Name != "hwc:HFDevice_Parameters")
                        {
                            hfdev = hfdev.NextSibling;
                            continue;
                        }

                        // Pairs named by this parameter node, limited to defined pairs. FL pairs
                        // are rejected here, because low-frequency pairs belong to
                        // LFDevice_Parameters.
                        var ht = ht_freq_opmodes(hfdev);
                        foreach (DictionaryEntry de in ht)
                        {
                            if (((string)de.Key).StartsWith("FL"))
                            {
                                m_verrors.RaiseVfyEvent(
                                    hfdev, eventcode.ERROR, "FreqTypeKey FL are not allowed in hwc:HFDevice_Parameters");
                            }
                        }

                        // The warning is raised only when Active parsed and is false.
                        b1 = boolattrvalue(hfdev, "Active", out b);
                        if (!b && !b1)
                        {
                            m_verrors.RaiseVfyEvent(hfdev, eventcode.WARNING, "HF synthesizer is not active");
                        }

                        int ms = intattrvalue(hfdev, "MultiplierS", out b, numtype.NONNEGATIVE);
                        if (!b)
                        {
                            chk_range(ms, mnh, mxh, hfdev, "HF signal: MultiplierS");
                        }

                        int mh = intattrvalue(hfdev, "MultiplierH", out b, numtype.NONNEGATIVE);
                        if (!b)
                        {
                            chk_range(mh, mnha, mxha, hfdev, "HF heterodyne: MultiplierH");
                        }

                        int k;
                        // DivK is optional and defaults to 1. When present it must be 1, 2, 4 or
                        // 8.
                        if (hfdev.Attributes["DivK"] != null)
                        {
                            k = intattrvalue(hfdev, "DivK", out b, numtype.POSITIVE);
                            if (!b && bad_divk(k))
                            {
                                m_verrors.RaiseVfyEvent(hfdev, eventcode.ERROR, "HF signal: invalid DivK value: " + k);
                            }
                        }
                        else
                        {
                            k = 1;
                        }

                        // Devices other than BA83 need MultiplierS exactly 20 above MultiplierH,
                        // for example 120 and 100.
                        if (!m_is_ba83 && ms - mh != 20)
                        {
                            m_verrors.RaiseVfyEvent(hfdev, eventcode.ERROR, "Difference MultS-MultH must be 20");
                        }

                        // Looks up the filter limits for this DivK. A missing entry or an
                        // unparsable limit becomes an open bound (0 to double.MaxValue), so the
                        // range checks below cannot fire on it.
                        gn = (XmlNode)fhtsh[k];
                        double fhh;
                        double fhl;
                        if (gn == null)
                        {
                            m_verrors.RaiseVfyEvent(
                                hfdev, eventcode.ERROR, "HF signal: no filter range specified for DivK=" + k);
                            fhh = double.MaxValue;
                            fhl = 0D;
                        }
                        else
                        {
                            fhh = doubleattrvalue(gn, "HighFrequencyLimit", out b, numtype.POSITIVE);
                            fhl = doubleattrvalue(gn, "LowFrequencyLimit", out b1, numtype.NONNEGATIVE);
                            if (!b && !b1 && fhl > fhh)
                            {
                                m_verrors.RaiseVfyEvent(hfdev, eventcode.ERROR, "HF signal: HighFrequencyLimit < LowFrequencyLimit");
                            }

                            if (b)
                            {
                                fhh = double.MaxValue;
                            }

                            if (b1)
                            {
                                fhl = 0D;
                            }
                        }

                        gn = (XmlNode)fhtha[k];
                        double fhha;
                        double fhla;
                        if (gn == null)
                        {
                            m_verrors.RaiseVfyEvent(
                                hfdev, eventcode.ERROR, "HF signal: no filter range specified for DivK=" + k);
                            fhha = double.MaxValue;
                            fhla = 0D;
                        }
                        else
                        {
                            fhha = doubleattrvalue(gn, "HighFrequencyLimit", out b, numtype.POSITIVE);
                            fhla = doubleattrvalue(gn, "LowFrequencyLimit", out b1, numtype.NONNEGATIVE);
                            if (!b && !b1 && fhla > fhha)
                            {
                                m_verrors.RaiseVfyEvent(
                                    hfdev, eventcode.ERROR, "HF heterodine: HighFrequencyLimit < LowFrequencyLimit");
                            }

                            if (b)
                            {
                                fhha = double.MaxValue;
                            }

                            if (b1)
                            {
                                fhla = 0D;
                            }
                        }

                        // The signal multiplier must be strictly above the heterodyne multiplier,
                        // independent of device family.
                        if (ms <= mh)
                        {
                            m_verrors.RaiseVfyEvent(
                                hfdev, eventcode.ERROR, "HF: signal frequency must be above heterodine");
                        }

                        // For each pair: reference = crystal / RefDividerA of that pair's
                        // CommonParameters, and signal = reference × MultiplierS / FSyntDivider /
                        // DivK, compared with the declared value. Example: crystal 40 with
                        // RefDividerA 10 gives 4; MultiplierS 120, FSyntDivider 4 and DivK 2 give
                        // 4·120/4/2 = 60. The heterodyne is computed the same way with
                        // MultiplierH.
                        foreach (DictionaryEntry de in ht)
                        {
                            gn = (XmlNode)m_commpart[de.Key];
                            m_isyndiv = intattrvalue(gn, "FSyntDivider", out b1, numtype.POSITIVE);
                            double fref = m_fcrystal / intattrvalue(gn, "RefDividerA", out b1, numtype.POSITIVE);
                            double fh = doubleattrvalue(
                                (XmlNode)m_freqtype_opmodet[de.Key], "Value", out b, numtype.POSITIVE);
                            // A pair whose declared Value cannot be read is skipped entirely,
                            // including its registration in m_dev_oft.
                            if (b)
                            {
                                continue;
                            }

                            chk_range(fref, mdlh, mdhh, hfdev, "HF signal: reference");
                            double f = fref * ms / m_isyndiv / k;
                            if (cmp_freq(fh, f))
                            {
                                m_verrors.RaiseVfyEvent(
                                    hfdev, eventcode.ERROR, "HF: calculated=" + f + "; defined=" + fh);
                            }

                            chk_range(f, fhl, fhh, hfdev, "HF signal: frequency");
                            f = fref * mh / m_isyndiv / k;
                            chk_range(fref, mdla, mdha, hfdev, "HF heterodine: reference");
                            chk_range(f, fhla, fhha, hfdev, "HF heterodine: frequency");

                            // This registration is what chk_fparam later checks against. A pair
                            // claimed by two parameter nodes is reported.
                            if (m_dev_oft.Contains(de.Key))
                            {
                                m_verrors.RaiseVfyEvent(
                                    hfdev, eventcode.ERROR, "Multiple definition of HFDevice_Parameters for keys: " + (string)de.Key);
                            }
                            else
                            {
                                m_dev_oft.Add(de.Key, de.Value);
                            }
                        }

                        hfdev = hfdev.NextSibling;
                    }
                }
            }
        }

        /// <summary>
        /// Checks each LFDevice_Parameters node: FH pairs are rejected, and the declared frequency
        /// is compared with crystal / RefDividerB. Each pair is registered in m_dev_oft. Example:
        /// crystal 40 with RefDividerB 8 gives 5.
        /// </summary>
        private void chk_LF()
        {
            var gn = findpath(m_topnodest["hwc:HardwareSettings"] as XmlNode, "hwc:LFDevice");
            gn = gn.FirstChild;
            while (gn != null)
            {
                if (gn.NodeType != XmlNodeType.Element || gn.Name != "hwc:LFDevice_Parameters")
                {
                    gn = gn.NextSibling;
                    continue;
                }

                var ht = ht_freq_opmodes(gn);
                foreach (DictionaryEntry de in ht)
                {
                    if (((string)de.Key).StartsWith("FH"))
                    {
                        m_verrors.RaiseVfyEvent(
                            gn, eventcode.ERROR, "FreqTypeKey FH0/FH1 are not allowed in hwc:LFDevice_Parameters");
                    }
                }

                bool b;
                int dbl = intattrvalue(gn, "RefDividerB", out b, numtype.POSITIVE);
                // An unparsable RefDividerB skips the whole node, including registration, so
                // chk_fparam can later report its pairs as uncovered.
                if (b)
                {
                    gn = gn.NextSibling;
                    continue;
                }

                foreach (DictionaryEntry de in ht)
                {
                    double fh = doubleattrvalue((XmlNode)m_freqtype_opmodet[de.Key], "Value", out b, numtype.POSITIVE);
                    if (!b)
                    {
                        double f = m_fcrystal / dbl;
                        if (cmp_freq(fh, f))
                        {
                            m_verrors.RaiseVfyEvent(gn, eventcode.ERROR, "LF: calculated=" + f + "; defined=" + fh);
                        }
                    }

                    if (m_dev_oft.Contains(de.Key))
                    {
                        m_verrors.RaiseVfyEvent(
                            gn, eventcode.ERROR, "Multiple definition of LFDevice_Parameters, key: " + (string)de.Key);
                    }
                    else
                    {
                        m_dev_oft.Add(de.Key, de.Value);
                    }
                }

                gn = gn.NextSibling;
            }
        }

        /// <summary>
        /// s names both the group and the attribute checked. "LTempBoard" reads group
        /// "corrgrp:corr:C.LTempBoardGroup" and checks each entry's LTempBoard attribute as a
        /// number list, with the arguments 5 and 7.
        /// </summary>
        private void cltemp(string s)
        {
            var ht = new Hashtable();
            var gn = m_topnodest["corrgrp:corr:C." + s + "Group"] as XmlNode;
            if (gn == null)
            {
                return;
            }

            gn = gn.FirstChild;
            while (gn != null)
            {
                if (gn.NodeType == XmlNodeType.Comment)
                {
                    gn = gn.NextSibling;
                    continue;
                }

                hash_freq_opmodes(gn, ht);
                if (gn != null)
                {
                    chk_doublelist(gn.Attributes[s], 5, 7);
                }

                gn = gn.NextSibling;
            }
        }

        /// <summary>
        /// Checks every MarkerData list and reports defined pairs that are missing when the group
        /// covers only some of them.
        /// </summary>
        private void cmarkerdata()
        {
            var ht = new Hashtable();
            XmlNode gnb;
            XmlNode gn = gnb = m_topnodest["corrgrp:corr:C.MarkerDataGroup"] as XmlNode;
            if (gn == null)
            {
                return;
            }

            gn = gn.FirstChild;
            while (gn != null)
            {
                if (gn.NodeType == XmlNodeType.Comment)
                {
                    gn = gn.NextSibling;
                    continue;
                }

                hash_freq_opmodes(gn, ht);
                XmlNode node = gn.Attributes["MarkerData"];
                // chk_doublelist returns the count of numbers. 9 values pass; 10 are reported
                // because marker data comes in triples.
                if (chk_doublelist(node) % 3 != 0)
                {
                    m_verrors.RaiseVfyEvent(
                        node, eventcode.MINOR_ERROR, "Length of MarkerData is not multiple of 3");
                }

                gn = gn.NextSibling;
            }

            // hash_freq_opmodes stores only defined pairs, so equal counts mean full coverage.
            // Gaps are reported only when the group is partly filled.
            if (ht.Count > 0 && ht.Count != m_freqtype_opmodet.Count)
            {
                foreach (DictionaryEntry de in m_freqtype_opmodet)
                {
                    if (!ht.Contains(de.Key))
                    {
                        m_verrors.RaiseVfyEvent(
                            gnb,
                            eventcode.MINOR_ERROR,
                            "Operation mode " + de.Key + " has no marker data");
                    }
                }
            }
        }

        /// <summary>
        /// Collects the ConfigurationGroup elements under Configurations, then checks every
        /// Configuration inside them. ConfKeys must be non-empty and unique and go into m_conft;
        /// names must be unique across all groups; the Default attribute must name a ConfKey.
        /// </summary>
        private void configuration()
        {
            var arr = new ArrayList();
            XmlNode gnb;
            XmlNode gn = gnb = m_topnodest["Configurations"] as XmlNode;

            var s_default = attrvalue(gnb, "Default");
            gn = gn.FirstChild;
            while (gn != null)
            {
                // Only direct ConfigurationGroup children are collected; anything else directly
                // under Configurations is not read here.
                if (gn.NodeType == XmlNodeType.Element && gn.Name == "ConfigurationGroup")
                {
                    arr.Add(gn);
                }

                gn = gn.NextSibling;
            }

            m_conft = new Hashtable();
            var cfg_nht = new Hashtable();
            foreach (object obj in arr)
            {
                gn = ((XmlNode)obj).FirstChild;
                while (gn != null)
                {
                    if (gn.NodeType != XmlNodeType.Element || !(gn.Name == "Configuration"))
                    {
                        gn = gn.NextSibling;
                        continue;
                    }

                    var name = attrvalue(gn, "ConfKey");
                    // An empty ConfKey is reported but still stored, so a second empty ConfKey
                    // also draws a duplicate report.
                    if (name == string.Empty)
                    {
                        m_verrors.RaiseVfyEvent(gn, eventcode.ERROR, "Empty ConfKey");
                    }

                    if (m_conft.Contains(name))
                    {
                        m_verrors.RaiseVfyEvent(gn, eventcode.ERROR, "Duplicate ConfKey: " + name);
                    }
                    else
                    {
                        m_conft.Add(name, gn);
                    }

                    name = attrvalue(gn, "Name");
                    if (name == string.Empty)
                    {
                        m_verrors.RaiseVfyEvent(gn, eventcode.MINOR_ERROR, "Empty configuration name");
                    }

                    // Names share one table across all groups, so two groups cannot reuse a
                    // configuration name.
                    if (cfg_nht.Contains(name))
                    {
                        m_verrors.RaiseVfyEvent(gn, eventcode.ERROR, "Duplicate configuration name: " + name);
                    }
                    else
                    {
                        cfg_nht.Add(name, gn);
                    }

                    gn = gn.NextSibling;
                }
            }

            // Checked after every group is read, so the default may name a configuration in any
            // group.
            if (!m_conft.Contains(s_default))
            {
                m_verrors.RaiseVfyEvent(gnb, eventcode.ERROR, "Default configuration not found: " + s_default);
            }
        }

        /// <summary>
        /// Registers each non-comment child of Configurations by its Name through hashadd, then
        /// warns about an empty name. The table is local and is used only for these checks.
        /// </summary>
        private void configurationgroup()
        {
            var ht = new Hashtable();
            XmlNode gn = (m_topnodest["Configurations"] as XmlNode).FirstChild;
            while (gn != null)
            {
                if (gn.NodeType == XmlNodeType.Comment)
                {
                    gn = gn.NextSibling;
                    continue;
                }

                hashadd(gn, "ConfigurationGroup", "Name", ht);
                gn = gn.NextSibling;
            }

            foreach (DictionaryEntry de in ht)
            {
                if ((string)de.Key == string.Empty)
                {
                    m_verrors.RaiseVfyEvent((XmlNode)de.Value, eventcode.WARNING, "Empty ConfigurationGroup Name");
                }
            }
        }

        /// <summary>
        /// Each OptXTX and OptXTY value that parses must be smaller than 32768 in magnitude:
        /// 32767.9 passes and −32768 is reported.
        /// </summary>
        private void coptxt()
        {
            var ht = new Hashtable();
            var gn = m_topnodest["corrgrp:corr:C.OptXTalkGroup"] as XmlNode;
            if (gn == null)
            {
                return;
            }

            gn = gn.FirstChild;
            while (gn != null)
            {
                if (gn.NodeType == XmlNodeType.Comment)
                {
                    gn = gn.NextSibling;
                    continue;
                }

                hash_freq_opmodes(gn, ht);
                bool b;
                double val = doubleattrvalue(gn, "OptXTX", out b);
                if (!b && Math.Abs(val) >= 32768)
                {
                    m_verrors.RaiseVfyEvent(gn, eventcode.ERROR, "Invalid OptXTX value");
                }

                val = doubleattrvalue(gn, "OptXTY", out b);
                if (!b && Math.Abs(val) >= 32768)
                {
                    m_verrors.RaiseVfyEvent(gn, eventcode.ERROR, "Invalid OptXTY value");
                }

                gn = gn.NextSibling;
            }
        }

        /// <summary>
        /// Each group check reads only its own correction group, returns when that group is absent,
        /// and keeps no state, so this order only fixes the order of reports.
        /// </summary>
        private void corrections()
        {
            campcorr();
            cdistampl();
            cdistdist();
            cgain();
            cltemp("LTempBoard");
            cltemp("LTempLaser");
            cltemp("LTempReceiver");
            cmarkerdata();
            coptxt();
            cphaseinfo();
        }

        /// <summary>
        /// Reads PhZ on each entry only for what doubleattrvalue reports, then requires a phase
        /// correction for every defined pair.
        /// </summary>
        private void cphaseinfo()
        {
            var ht = new Hashtable();
            var gn = m_topnodest["corrgrp:corr:C.PhaseInfoGroup"] as XmlNode;
            if (gn == null)
            {
                return;
            }

            gn = gn.FirstChild;
            while (gn != null)
            {
                if (gn.NodeType == XmlNodeType.Comment)
                {
                    gn = gn.NextSibling;
                    continue;
                }

                hash_freq_opmodes(gn, ht);
                bool b;
                doubleattrvalue(gn, "PhZ", out b);

                gn = gn.NextSibling;
            }

            chk_corr4all(gn, "C.PhaseInfo", ht);
        }

        /// <summary>
        /// Maps each valid DivK to its OutputDivider child of the given oscillator node. A null
        /// node gives an empty table, so every DivK lookup in chk_HF misses. A DivK that appears
        /// twice makes Hashtable.Add throw.
        /// </summary>
        private Hashtable filter_range(XmlNode xn)
        {
            var ret = new Hashtable();
            if (xn != null)
            {
                xn = xn.FirstChild;
                while (xn != null)
                {
                    if (xn.NodeType == XmlNodeType.Element && xn.Name == "hwc:OutputDivider")
                    {
                        bool b;
                        int k = intattrvalue(xn, "DivK", out b, numtype.POSITIVE);
                        if (!b)
                        {
                            if (bad_divk(k))
                            {
                                m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "Invalid DivK value: " + k);
                            }
                            else
                            {
                                ret.Add(k, xn);
                            }
                        }
                    }

                    xn = xn.NextSibling;
                }
            }

            return ret;
        }

        /// <summary>
        /// Predicate for chk_keylist: tests a frequency type key against m_freqtypet through
        /// htcheck.
        /// </summary>
        private bool freqcheck(string s)
        {
            return htcheck(s, m_freqtypet);
        }

        /// <summary>
        /// Reads the Order list and the Frequency children of FrequencyGroup. Every key must be one
        /// of Freqkeys, and a legal key missing from Order only draws a warning.
        /// </summary>
        private void freqtypes()
        {
            var ogn = findpath(m_topnodest["OperationModes"] as XmlNode, "FrequencyGroup");
            if (ogn != null)
            {
                var ht = new Hashtable();
                hashadd(ogn, "FrequencyGroup", "Order", ht);
                foreach (DictionaryEntry de in ht)
                {
                    if (!Freqkeys.Contains(de.Key))
                    {
                        m_verrors.RaiseVfyEvent(
                            (XmlNode)de.Value, eventcode.ERROR, "Illegal FreqTypeKey: " + de.Key);
                    }
                }

                ogn = ogn.FirstChild;
                while (ogn != null)
                {
                    if (ogn.NodeType != XmlNodeType.Comment)
                    {
                        // Frequency children are registered in m_freqtypet by FreqTypeKey; hashadd
                        // gets false as its extra argument here.
                        hashadd(ogn, "Frequency", "FreqTypeKey", m_freqtypet, false);
                    }

                    ogn = ogn.NextSibling;
                }

                foreach (DictionaryEntry de in m_freqtypet)
                {
                    if (!Freqkeys.Contains(de.Key))
                    {
                        m_verrors.RaiseVfyEvent((XmlNode)de.Value, eventcode.ERROR, "Illegal FreqTypeKey: " + de.Key);
                    }
                    else if (!ht.Contains(de.Key))
                    {
                        m_verrors.RaiseVfyEvent(
                            (XmlNode)de.Value, eventcode.WARNING, "FreqTypeKey not in 'Order list': " + de.Key);
                    }
                }
            }
        }

        /// <summary>
        /// For each ID 1 conversion-device pair, computes the frequency from crystal, MultiplierS,
        /// RefDividerA, FSyntDivider and DivK. It compares the result with the declared value,
        /// records it per opmode in m_freqopmodevalst, and checks the period ratio against the
        /// multiplier difference.
        /// </summary>
        private void chk_freqforulaHF(Hashtable _convdevh)
        {
            double fcrystal = m_fcrystal;
            var ht = new Hashtable();
            var gn = findpath(m_topnodest["hwc:HardwareSettings"] as XmlNode, "hwc:HFDevice/hwc:HFDevice_Parameters", false);
            if (gn == null)
            {
                m_verrors.RaiseVfyEvent(
                    m_topnodest["hwc:HardwareSettings"] as XmlNode,
                    eventcode.ERROR,
                    "HardwareSettings should contain hwc:HFDevice/hwc:HFDevice_Parameters");
                return;
            }

            while (gn != null)
            {
                if (gn.NodeType == XmlNodeType.Element && gn.Name == "hwc:HFDevice_Parameters")
                {
                    // HF parameter nodes are indexed by opmode key; the pair's opmode part is
                    // looked up in this index below.
                    hashadd(gn, "hwc:HFDevice_Parameters", "OpModeKey", ht);
                }

                gn = gn.NextSibling;
            }

            foreach (DictionaryEntry de in _convdevh)
            {
                string tkeyl = (string)de.Key;
                // A missing CommonParameters entry for any pair ends the whole check, so the
                // remaining pairs are not examined.
                if (!m_commpart.Contains(tkeyl))
                {
                    m_verrors.RaiseVfyEvent(
                        m_topnodest["hwc:HardwareSettings"] as XmlNode,
                        eventcode.ERROR,
                        "HardwareSettings should contain hwc:CommonParameters for:" + tkeyl);
                    return;
                }

                var cp = (XmlNode)m_commpart[tkeyl];
                var cpke = (XmlNode)de.Value;
                bool b;

                int wlh = intattrvalue(cp, "WindowLength", out b, numtype.POSITIVE);
                int np = intattrvalue(cpke, "NPeriods", out b, numtype.POSITIVE);
                int r0 = intattrvalue(cp, "RefDividerA", out b, numtype.POSITIVE);
                int fdh = intattrvalue(cp, "FSyntDivider", out b, numtype.POSITIVE);

                double fh = doubleattrvalue((XmlNode)m_freqtype_opmodet[tkeyl], "Value", out b);

                // Takes the opmode after ';': "FH0;x" gives "x".
                string keyt = tkeyl.Substring(tkeyl.IndexOf(';') + 1);
                if (!ht.Contains(keyt))
                {
                    m_verrors.RaiseVfyEvent(
                        m_topnodest["hwc:HardwareSettings"] as XmlNode,
                        eventcode.ERROR,
                        "HardwareSettings should contain hwc:HFDevice_Parameters for:" + keyt);
                    continue;
                }

                gn = (XmlNode)ht[keyt];
                int ms = intattrvalue(gn, "MultiplierS", out b, numtype.POSITIVE);
                int mh = intattrvalue(gn, "MultiplierH", out b, numtype.POSITIVE);
                int k = intattrvalue(gn, "DivK", out b, numtype.POSITIVE);

                // Example: crystal 40, MultiplierS 120, RefDividerA 10, FSyntDivider 4, DivK 2
                // gives 40·120/80 = 60. The value is stored before the tolerance test, so a
                // mismatched pair still counts as having a frequency in chk_frequency_in_cfg.
                double f = fcrystal * ms / (r0 * fdh * k);
                if (m_freqopmodevalst[keyt] == null)
                {
                    m_freqopmodevalst[keyt] = new ArrayList();
                }

                var fopl = (ArrayList)m_freqopmodevalst[keyt];
                fopl.Add(f);

                double ff = Math.Abs(f - fh);
                // The tolerance is 1e-5 relative to the declared value: a declared 60 allows a
                // deviation of 0.0006.
                if (ff > (fh * 0.00001))
                {
                    m_verrors.RaiseVfyEvent(
                        de.Value as XmlNode, eventcode.ERROR, "Too big Abs(Freq.Value – FCr * SMult / (RDA * FDiv * K)): " + ff + " for " + tkeyl);
                }

                // Both sides use integer division. NPeriods 20 / WindowLength 4 = 5 matches
                // (120−100)/(10·4·1)… = 20/4 = 5 when the divider product is 4; because of
                // truncation, 22/4 also gives 5.
                if (np / wlh != (ms - mh) / (r0 * fdh * k))
                {
                    m_verrors.RaiseVfyEvent(
                        m_topnodest["hwc:HardwareSettings"] as XmlNode,
                        eventcode.ERROR,
                        "NP / WL != (SMult - HMult) / (RDA * FDiv * K) for:" + keyt);
                }
            }
        }

        /// <summary>
        /// For each conversion-device pair given, computes crystal × NPeriods / WindowLength,
        /// compares it with the declared value, and records it per opmode. It then checks
        /// WindowLength/NPeriods against the LF RefDividerB or, failing that, against the BitGen
        /// sequence length.
        /// </summary>
        private void chk_freqforulaLF(Hashtable _convdevh)
        {
            double fcrystal = m_fcrystal;
            var ht = new Hashtable();
            // C4, C5 and C7 allow the BitGen fallback and the extra divisors 3 and 5 below.
            bool c4 = m_convmode == "C4" || m_convmode == "C5" || m_convmode == "C7";
            bool m = false;
            var gn = findpath(m_topnodest["hwc:HardwareSettings"] as XmlNode, "hwc:LFDevice/hwc:LFDevice_Parameters", false);
            // BitGenDeviceBR18 parameters are used only when there are no LFDevice parameters and
            // the mode is C4/C5/C7; m records which source filled ht.
            if (gn == null && c4)
            {
                gn = findpath(m_topnodest["hwc:HardwareSettings"] as XmlNode, "hwc:BitGenDeviceBR18/hwc:BitGenDeviceBR18_Parameters");
                while (gn != null)
                {
                    if (gn.NodeType == XmlNodeType.Element && gn.Name == "hwc:BitGenDeviceBR18_Parameters")
                    {
                        hashadd(gn, "hwc:BitGenDeviceBR18_Parameters", "OpModeKey", ht);
                    }

                    gn = gn.NextSibling;
                }

                m = true;
            }
            else
            {
                while (gn != null)
                {
                    if (gn.NodeType == XmlNodeType.Element && gn.Name == "hwc:LFDevice_Parameters")
                    {
                        hashadd(gn, "hwc:LFDevice_Parameters", "OpModeKey", ht);
                    }

                    gn = gn.NextSibling;
                }
            }

            foreach (DictionaryEntry de in _convdevh)
            {
                string tkeyl = (string)de.Key;
                string keyt = tkeyl.Substring(tkeyl.IndexOf(';') + 1);
                if (!m_commpart.Contains(tkeyl))
                {
                    m_verrors.RaiseVfyEvent(
                        m_topnodest["hwc:HardwareSettings"] as XmlNode,
                        eventcode.ERROR,
                        "HardwareSettings should contain hwc:CommonParameters for:" + tkeyl);
                    return;
                }

                var cp = (XmlNode)m_commpart[tkeyl];
                var cpke = (XmlNode)de.Value;
                bool b;
                int WL = intattrvalue(cp, "WindowLength", out b, numtype.POSITIVE);
                int np = intattrvalue(cpke, "NPeriods", out b, numtype.POSITIVE);

                // Example: crystal 40, NPeriods 3, WindowLength 24 gives 5.
                double f = fcrystal * np / WL;

                // Stored before the tolerance test, as in chk_freqforulaHF.
                if (m_freqopmodevalst[keyt] == null)
                {
                    m_freqopmodevalst[keyt] = new ArrayList();
                }

                var fopl = (ArrayList)m_freqopmodevalst[keyt];
                fopl.Add(f);

                double fh = doubleattrvalue((XmlNode)m_freqtype_opmodet[tkeyl], "Value", out b);

                double ff = Math.Abs(f - fh);
                if (ff > fh * 0.00001)
                {
                    m_verrors.RaiseVfyEvent(
                        cpke, eventcode.ERROR, "Too big Abs(Freq.Value –FCr*NP/WL): " + ff + " for " + tkeyl);
                }

                if (!ht.Contains(keyt))
                {
                    m_verrors.RaiseVfyEvent(
                        m_topnodest["hwc:HardwareSettings"] as XmlNode,
                        eventcode.ERROR,
                        "HardwareSettings should contain hwc:BitGenDeviceBR18 for:" + keyt);
                    continue;
                }

                gn = (XmlNode)ht[keyt];
                // a = WindowLength/NPeriods in integer division. The check passes when some
                // NPeriods entry np_t gives L/np_t == a; with exactly one entry, L/np_t/3 or
                // L/np_t/5 also pass. Example: WL 100 and NP 4 give 25; L 75 with the single entry
                // 1 fails the direct test, but 75/3 = 25 passes.
                if (m)
                {
                    int L = intattrvalue(gn, "LSequence", out b, numtype.POSITIVE);

                    string npstr = attrvalue(gn, "NPeriods");
                    // The BitGen NPeriods attribute is split on spaces into separate counts.
                    string[] np_i = splitkey(npstr, ' ');
                    int a = WL / np;
                    bool np_ok = false;

                    for (int i = 0; i < np_i.Length; i++)
                    {
                        int np_t = int.Parse(np_i[i]);

                        if (a == L / np_t / 1)
                        {
                            np_ok = true;
                            break;
                        }
                        else if (np_i.Length == 1)
                        {
                            if (a == L / np_t / 3 || a == L / np_t / 5)
                            {
                                np_ok = true;
                                break;
                            }
                        }
                    }

                    if (!np_ok)
                    {
                        m_verrors.RaiseVfyEvent(
                            m_topnodest["hwc:HardwareSettings"] as XmlNode,
                            eventcode.ERROR,
                            "WL/NP!=L/T[c]/Cf for:" + keyt);
                    }
                }
                else
                {
                    // a2 must equal RefDividerB, or, in C4/C5/C7, RefDividerB/3 or /5 in integer
                    // division. RDB 50 with a2 10 passes only in those modes.
                    int RDB = intattrvalue(gn, "RefDividerB", out b, numtype.POSITIVE);

                    int a2 = WL / np;
                    bool np_ok = false;
                    if (a2 == RDB / 1)
                    {
                        np_ok = true;
                    }
                    else if (c4)
                    {
                        if (a2 == RDB / 3 || a2 == RDB / 5)
                        {
                            np_ok = true;
                        }
                    }

                    if (!np_ok)
                    {
                        m_verrors.RaiseVfyEvent(
                            m_topnodest["hwc:HardwareSettings"] as XmlNode,
                            eventcode.ERROR,
                            "WL/NP!=RDB/Cf for:" + keyt);
                    }
                }
            }
        }

        /// <summary>
        /// Every opmode named by a configuration must have at least one calculated frequency. The
        /// first opmode without one is reported as FATAL and ends the check for all remaining
        /// configurations.
        /// </summary>
        private void chk_frequency_in_cfg()
        {
            if (m_freqopmodevalst == null)
            {
                return;
            }

            foreach (DictionaryEntry de in m_conft)
            {
                var cn = (XmlNode)de.Value;
                string[] keys = splitkey(attrvalue(cn, "OpModeKey"));

                var fl = new ArrayList();

                for (int i = 0; i < keys.Length; i++)
                {
                    // An opmode has no entry when no formula check reached it, for example because
                    // no conversion device covered it.
                    var opfl = m_freqopmodevalst[keys[i]] as ArrayList;
                    if (opfl == null)
                    {
                        m_verrors.RaiseVfyEvent(cn, eventcode.FATAL, "Convolution parametrs not def. for:" + keys[i]);
                        return;
                    }

                    fl.AddRange(opfl);
                }
            }
        }

        /// <summary>
        /// Runs only for hwc:BA83. Reads the conversion mode, then sorts every
        /// ConvDevice_Parameters node into one of four tables by its device's ID.
        /// </summary>
        private void chk_convolutions()
        {
            if (!m_topnodest.Contains("hwc:BA83"))
            {
                return;
            }

            var rn = m_topnodest["hwc:BA83"] as XmlNode;
            string convmod = attrvalue(rn, "ConvolutionMode");
            if (convmod != null)
            {
                m_convmode = convmod;
            }

            // The tables are replaced on each call, so entries from an earlier run do not carry
            // over.
            m_convdevh0 = new Hashtable();
            m_convdevh1 = new Hashtable();
            m_convdevh2 = new Hashtable();
            m_convdevh3 = new Hashtable();
            rn = findpath(m_topnodest["hwc:HardwareSettings"] as XmlNode, "hwc:ConvDevice");
            if (rn == null)
            {
                m_verrors.RaiseVfyEvent(
                    rn, eventcode.FATAL, "HardwareSettings should contain hwc:ConvDevice");
                return;
            }

            while (rn != null)
            {
                if (rn.NodeType == XmlNodeType.Element && rn.Name == "hwc:ConvDevice")
                {
                    bool b;
                    // The ID is read once per device and applies to all of its parameter children.
                    int id = intattrvalue(rn, "ID", out b, numtype.NONNEGATIVE);

                    for (XmlNode node = findpath(rn, "hwc:ConvDevice_Parameters");
                         node != null;
                         node = node.NextSibling)
                    {
                        if (node.NodeType == XmlNodeType.Element && node.Name == "hwc:ConvDevice_Parameters")
                        {
                            // Tables for IDs 0, 2 and 3 go to chk_freqforulaLF, and the table for
                            // ID 1 goes to chk_freqforulaHF.
                            if (id == 0)
                            {
                                hash_freq_opmodes(node, m_convdevh0);
                            }
                            else if (id == 1)
                            {
                                hash_freq_opmodes(node, m_convdevh1);
                            }
                            else if (id == 2)
                            {
                                // An active ID 2 device is allowed only in C4, C5 or C7, and an
                                // active ID 3 device only in C7. Inactive nodes are stored without
                                // a report. Active is parsed directly from the attribute.
                                if (m_convmode != "C4" && m_convmode != "C5" 
                                    && m_convmode != "C7" 
                                    && bool.Parse(node.Attributes["Active"].Value))
                                {
                                    m_verrors.RaiseVfyEvent(
                                        node, eventcode.FATAL, "Wrong ID: " + id + " for mode:" + m_convmode);
                                }

                                hash_freq_opmodes(node, m_convdevh2);
                            }
                            else if (id == 3)
                            {
                                if (m_convmode != "C7" && bool.Parse(node.Attributes["Active"].Value))
                                {
                                    m_verrors.RaiseVfyEvent(
                                        node, eventcode.FATAL, "Wrong ID: " + id + " for mode:" + m_convmode);
                                }

                                hash_freq_opmodes(node, m_convdevh3);
                            }
                            else
                            {
                                m_verrors.RaiseVfyEvent(node, eventcode.FATAL, "Wrong ID: " + id);
                            }
                        }
                    }
                }

                rn = rn.NextSibling;
            }
        }

        /// <summary>
        /// For hwc:BA83 only: reads crystal and divider bounds, checks and indexes every
        /// CommonParameters node, then runs the LF and HF formula checks for the conversion tables
        /// that chk_convolutions filled.
        /// </summary>
        private void chk_frequency()
        {
            if (!m_topnodest.Contains("hwc:BA83"))
            {
                return;
            }

            var rn = m_topnodest["hwc:BA83"] as XmlNode;

            // conv is null when the attribute is absent. In that case only the ID 0 and ID 1
            // tables are checked below, while m_convmode keeps its earlier value.
            string conv = attrvalue(rn, "ConvolutionMode");
            if (conv != null)
            {
                m_convmode = conv;
            }

            bool b;
            m_fcrystal = doubleattrvalue(rn, "Fcrystal", out b, numtype.POSITIVE);
            double fcrystal = m_fcrystal;
            m_imindiv = intattrvalue(rn, "MinRefDivider", out b, numtype.POSITIVE);
            bool b1;
            m_imaxdiv = intattrvalue(rn, "MaxRefDivider", out b1, numtype.POSITIVE);
            rn = findpath(m_topnodest["hwc:HardwareSettings"] as XmlNode, "hwc:CommonParameters");
            if (rn == null)
            {
                m_verrors.RaiseVfyEvent(
                    rn, eventcode.ERROR, "HardwareSettings should contain hwc:CommonParameters");
                return;
            }

            while (rn != null)
            {
                if (rn.NodeType == XmlNodeType.Element && rn.Name == "hwc:CommonParameters")
                {
                    m_isyndiv = intattrvalue(rn, "FSyntDivider", out b1, numtype.POSITIVE);
                    // b starts as the MinRefDivider parse flag, and each FSyntDivider flag is
                    // merged in after the check. Once b is set, later nodes skip the range check.
                    if (!b)
                    {
                        if (m_isyndiv < m_imindiv || m_isyndiv > m_imaxdiv)
                        {
                            m_verrors.RaiseVfyEvent(
                                rn.Attributes["FSyntDivider"], eventcode.ERROR, "FSyntDivider not in valid range");
                        }
                    }

                    b |= b1;
                    m_idiva = intattrvalue(rn, "RefDividerA", out b1, numtype.POSITIVE);
                    if (!b1)
                    {
                        // RefDividerA must lie in 6..14 and is reported only when m_is_ba83 is
                        // set: 5 or 15 would be reported.
                        if (m_idiva < 6 || m_idiva > 14)
                        {
                            if (m_is_ba83)
                            {
                                m_verrors.RaiseVfyEvent(
                                    rn.Attributes["RefDividerA"], eventcode.ERROR, "Invalid RefDividerA value: " + m_idiva);
                            }
                        }
                    }

                    // These pairs go into m_commpart, where the formula checks and chk_HF look up
                    // their dividers.
                    hash_freq_opmodes(rn, m_commpart);
                }

                rn = rn.NextSibling;
            }

            // Created only here, so chk_frequency_in_cfg does nothing unless this point is
            // reached.
            m_freqopmodevalst = new Hashtable();

            {
                // The ID 0 table is always checked, ID 2 in C4/C5/C7, ID 3 in C7, and ID 1 through
                // the HF formula. Every one of these checks appends to m_freqopmodevalst.
                chk_freqforulaLF(m_convdevh0);
                
                if (conv == "C4" || conv == "C5" || conv == "C7")
                {
                    chk_freqforulaLF(m_convdevh2);
                }
                
                if (conv == "C7")
                {
                    chk_freqforulaLF(m_convdevh3);
                }

                chk_freqforulaHF(m_convdevh1);
            }
        }

        /// <summary>
        /// Detects an RF module and the device family (BA83 or S3DY), checks and indexes
        /// CommonParameters, runs the HF and LF device checks that fill m_dev_oft, and finally
        /// checks pair coverage in chk_fparam.
        /// </summary>
        private void frequency()
        {
            m_has_rf = false;
            XmlNode xn;
            foreach (DictionaryEntry de in m_topnodest)
            {
                xn = de.Value as XmlNode;
                if (xn != null && xn.Name.StartsWith("cbusmod:RF_"))
                {
                    m_has_rf = true;
                    break;
                }
            }

            bool b = false;
            bool b1;
            if (m_topnodest.Contains("hwc:BA83"))
            {
                xn = m_topnodest["hwc:BA83"] as XmlNode;
                m_fcrystal = doubleattrvalue(xn, "Fcrystal", out b1, numtype.POSITIVE);
                m_imindiv = intattrvalue(xn, "MinRefDivider", out b, numtype.POSITIVE);
                m_imaxdiv = intattrvalue(xn, "MaxRefDivider", out b1, numtype.POSITIVE);
                b |= b1;
                m_is_ba83 = true;
            }
            else if (m_topnodest.Contains("hwc:S3DY"))
            {
                xn = m_topnodest["hwc:S3DY"] as XmlNode;
                m_fcrystal = doubleattrvalue(xn, "Fcrystal", out b1, numtype.POSITIVE);
                m_imindiv = 7;
                m_imaxdiv = 8189;
                m_is_ba83 = false;
            }

            xn = findpath(m_topnodest["hwc:HardwareSettings"] as XmlNode, "hwc:CommonParameters");
            while (xn != null)
            {
                if (xn.NodeType == XmlNodeType.Element && xn.Name == "hwc:CommonParameters")
                {
                    m_isyndiv = intattrvalue(xn, "FSyntDivider", out b1, numtype.POSITIVE);
                    if (!b)
                    {
                        if (m_isyndiv < m_imindiv || m_isyndiv > m_imaxdiv)
                        {
                            m_verrors.RaiseVfyEvent(
                                xn.Attributes["FSyntDivider"], eventcode.ERROR, "FSyntDivider not in valid range");
                        }
                    }

                    b |= b1;
                    m_idiva = intattrvalue(xn, "RefDividerA", out b1, numtype.POSITIVE);
                    if (!b1)
                    {
                        if (m_idiva < 6 || m_idiva > 14)
                        {
                            if (m_is_ba83)
                            {
                                m_verrors.RaiseVfyEvent(
                                    xn.Attributes["RefDividerA"], eventcode.ERROR, "Invalid RefDividerA value: " + m_idiva);
                            }
                        }
                    }

                    hash_freq_opmodes(xn, m_commpart);
                }

                xn = xn.NextSibling;
            }

            if (m_has_rf)
            {
                chk_HF();
            }

            // BA83 devices get the LF device check; any other device must not have an LFDevice
            // element.
            if (m_is_ba83)
            {
                chk_LF();
            }
            else
            {
                xn = testpath(m_topnodest["hwc:HardwareSettings"] as XmlNode, "hwc:LFDevice");
                if (xn != null)
                {
                    m_verrors.RaiseVfyEvent(
                        xn, eventcode.ERROR, "The device should not contain hwc:LFDevice");
                }
            }

            // Runs last because it reads the m_dev_oft entries written by chk_HF and chk_LF.
            chk_fparam();
        }

        /// <summary>
        /// Looks up a pair such as "FH0;x" and reads its Value. A missing pair is reported, sets
        /// error and returns NaN.
        /// </summary>
        private double freqvalue(string s, out bool error)
        {
            var xn = (XmlNode)m_freqtype_opmodet[s];
            if (xn != null)
            {
                return doubleattrvalue(xn, "Value", out error);
            }

            m_verrors.RaiseVfyEvent(eventcode.ERROR, "No frequency value defined for: " + s);
            error = true;
            return double.NaN;
        }

        /// <summary>
        /// Expands each Frequency element into pairs of its frequency types and opmodes and
        /// registers them in m_freqtype_opmodet. It depends on m_opmodet from opmodes, which is
        /// used when OpModeKey is omitted.
        /// </summary>
        private void freq_opmodes()
        {
            var ogn = findpath(m_topnodest["OperationModes"] as XmlNode, "FrequencyGroup");
            ogn = ogn.FirstChild;
            while (ogn != null)
            {
                if (ogn.NodeType == XmlNodeType.Element && ogn.Name == "Frequency")
                {
                    string[] fs = splitkey(attrvalue(ogn, "FreqTypeKey"));
                    string[] os = splitkey(attrvalue(ogn, "OpModeKey"));
                    int fn = fs.Length;
                    int on = os.Length;
                    // A missing FreqTypeKey is reported, and with fn at 0 the element contributes
                    // no pairs.
                    if (fn <= 0)
                    {
                        m_verrors.RaiseVfyEvent(ogn, eventcode.ERROR, "No required FreqTypeKey attribute");
                    }

                    if (on <= 0)
                    {
                        on = m_opmodet.Count;
                        os = new string[on];
                        int n = 0;
                        foreach (DictionaryEntry de in m_opmodet)
                        {
                            os[n++] = (string)de.Key;
                        }
                    }

                    for (int i = 0; i < fn; i++)
                    {
                        for (int j = 0; j < on; j++)
                        {
                            // Example: frequency types FL and FH0 with the single opmode x give
                            // "FL;x" and "FH0;x", both mapped to this Frequency node.
                            string key = fs[i] + ";" + os[j];
                            if (m_freqtype_opmodet.Contains(key))
                            {
                                m_verrors.RaiseVfyEvent(ogn, eventcode.ERROR, "Duplicate freqkey+opmode found: " + key);
                            }
                            else
                            {
                                m_freqtype_opmodet.Add(key, ogn);
                            }
                        }
                    }
                }

                ogn = ogn.NextSibling;
            }
        }

        /// <summary>
        /// Expands an element's FreqTypeKey and OpModeKey into pairs, using all frequency types or
        /// all opmodes when an attribute is omitted. It reports pairs already in ht and stores only
        /// defined pairs; undefined pairs are dropped without a report. Non-element nodes are
        /// ignored.
        /// </summary>
        private void hash_freq_opmodes(XmlNode xn, Hashtable ht)
        {
            if (xn.NodeType == XmlNodeType.Element)
            {
                string[] fs = splitkey(attrvalue(xn, "FreqTypeKey"));
                string[] os = splitkey(attrvalue(xn, "OpModeKey"));
                int fn = fs == null ? 0 : fs.Length;
                int on = os == null ? 0 : os.Length;
                int n;
                if (fn <= 0)
                {
                    fn = m_freqtypet.Count;
                    fs = new string[fn];
                    n = 0;
                    foreach (DictionaryEntry de in m_freqtypet)
                    {
                        fs[n++] = (string)de.Key;
                    }
                }

                if (on <= 0)
                {
                    on = m_opmodet.Count;
                    os = new string[on];
                    n = 0;
                    foreach (DictionaryEntry de in m_opmodet)
                    {
                        os[n++] = (string)de.Key;
                    }
                }

                n = 0;
                for (; n < fn; n++)
                {
                    for (int j = 0; j < on; j++)
                    {
                        string key = fs[n] + ";" + os[j];
                        if (ht.Contains(key))
                        {
                            m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "Duplicate freqkey+opmode found: " + key);
                            continue;
                        }

                        if (m_freqtype_opmodet.Contains(key))
                        {
                            ht.Add(key, xn);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opmode-only version of hash_freq_opmodes: an omitted OpModeKey means all opmodes,
        /// duplicates in ht are reported, and unknown opmodes are dropped.
        /// </summary>
        private void hash_opmodes(XmlNode xn, Hashtable ht)
        {
            if (xn.NodeType == XmlNodeType.Element)
            {
                string[] os = splitkey(attrvalue(xn, "OpModeKey"));
                int on = os == null ? 0 : os.Length;
                if (on <= 0)
                {
                    on = m_opmodet.Count;
                    os = new string[on];
                    int n = 0;
                    foreach (DictionaryEntry de in m_opmodet)
                    {
                        os[n++] = (string)de.Key;
                    }
                }

                int i = 0;
                for (; i < on; i++)
                {
                    string key = os[i];
                    if (ht.Contains(key))
                    {
                        m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "Duplicate opmode found: " + key);
                    }
                    else if (m_opmodet.Contains(key))
                    {
                        ht.Add(key, xn);
                    }
                }
            }
        }

        /// <summary>
        /// Like hash_freq_opmodes, but returns a fresh table. It reports a missing FreqTypeKey
        /// before falling back to all frequency types, and reports and skips any frequency key
        /// outside Freqkeys.
        /// </summary>
        private Hashtable ht_freq_opmodes(XmlNode xn)
        {
            var newht = new Hashtable();
            if (xn.NodeType == XmlNodeType.Element)
            {
                string[] fs = splitkey(attrvalue(xn, "FreqTypeKey"));
                string[] os = splitkey(attrvalue(xn, "OpModeKey"));
                int fn = fs == null ? 0 : fs.Length;
                int on = os == null ? 0 : os.Length;
                if (fn <= 0)
                {
                    m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "No required FreqTypeKey attribute");
                }

                int n;
                if (fn <= 0)
                {
                    fn = m_freqtypet.Count;
                    fs = new string[fn];
                    n = 0;
                    foreach (DictionaryEntry de in m_freqtypet)
                    {
                        fs[n++] = (string)de.Key;
                    }
                }

                if (on <= 0)
                {
                    on = m_opmodet.Count;
                    os = new string[on];
                    n = 0;
                    foreach (DictionaryEntry de in m_opmodet)
                    {
                        os[n++] = (string)de.Key;
                    }
                }

                n = 0;
                for (; n < fn; n++)
                {
                    if (Freqkeys.Contains(fs[n]))
                    {
                        for (int j = 0; j < on; j++)
                        {
                            string key = fs[n] + ";" + os[j];

                            if (newht.Contains(key))
                            {
                                m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "Duplicate freqkey+opmode found: " + key);
                                continue;
                            }

                            if (m_freqtype_opmodet.Contains(key))
                            {
                                newht.Add(key, xn);
                            }
                        }
                    }
                    else
                    {
                        m_verrors.RaiseVfyEvent(xn, eventcode.ERROR, "Illegal FreqTypeKey: " + fs[n]);
                    }
                }
            }

            return newht;
        }

        /// <summary>
        /// A failed lookup of HVCorrectionPC becomes a warning, and the check stops there.
        /// </summary>
        private void hvcorrecion()
        {
            var ht = new Hashtable();
            XmlNode xn;
            try
            {
                xn = findpath(
                    m_topnodest["hwc:FunctionalConfiguration"] as XmlNode, "hwc:HVCorrectionPC");
            }
            catch
            {
                m_verrors.RaiseVfyEvent(eventcode.WARNING, "HVCorrectionPC is not defined");
                return;
            }

            xn = xn.FirstChild;
            while (xn != null)
            {
                if (xn.NodeType == XmlNodeType.Element && xn.Name == "hwc:Parameters")
                {
                    hash_opmodes(xn, ht);
                }

                xn = xn.NextSibling;
            }

            // As with the other coverage checks, missing opmodes are reported only when the
            // Parameters entries cover some opmodes but not all.
            if (ht.Count > 0 && ht.Count != m_opmodet.Count)
            {
                foreach (DictionaryEntry de in m_opmodet)
                {
                    if (!ht.Contains(de.Key))
                    {
                        m_verrors.RaiseVfyEvent(
                            eventcode.MINOR_ERROR, "HV correction is not defined for operation mode " + de.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Support function to init variables and to get top nodes.
        /// </summary>
        protected override void inittables()
        {
            // Resets the tables that the early steps of verify fill. m_conft, m_freqopmodevalst
            // and the conversion tables are set by their own checks instead.
            m_ambt = new Hashtable();
            m_cbust = new Hashtable();
            m_dev_oft = new Hashtable();
            m_freqtypet = new Hashtable();
            m_topnodest = new Hashtable();
            m_freqtype_opmodet = new Hashtable();
            m_opmodet = new Hashtable();
            m_commpart = new Hashtable();

            // The base fills m_topnodest with the common top nodes and returns the node that
            // CheckDeflectionSystemType inspects.
            XmlNode gn = ExtractCommonTopNodes();

            m_deflection = CheckDeflectionSystemType(gn);
            if (m_deflection == DEFLECTIONSYSTEM.UNDEF)
            {
                m_verrors.RaiseVfyEvent(
                    gn,
                    eventcode.MINOR_ERROR,
                    "Deflection system type not defined");
            }

            gn = findpath(m_topnodest["hwc:HardwareConfiguration"] as XmlNode, "hwc:CBUS_Configuration");
            gn = gn.FirstChild;
            while (gn != null)
            {
                if (gn.NodeType == XmlNodeType.Element && gn.Name == "hwc:CBUSModule")
                {
                    if (gn.Attributes["MODULE_ID"] != null)
                    {
                        // Modules without MODULE_ID are not registered, but their processors still
                        // are, under "proc:" plus the element name, such as
                        // "proc:hwc:FSYNTHESIZER". The same processor element under two modules
                        // makes Hashtable.Add throw.
                        m_topnodest.Add("cbusmod:" + gn.Attributes["MODULE_ID"].Value, gn);
                    }

                    XmlNode gi = findpath(gn, "hwc:Processors");
                    gi = gi.FirstChild;
                    while (gi != null)
                    {
                        if (gi.NodeType == XmlNodeType.Element)
                        {
                            m_topnodest.Add("proc:" + gi.Name, gi);
                        }

                        gi = gi.NextSibling;
                    }
                }

                gn = gn.NextSibling;
            }

            gn = m_topnodest["corr:Corrections"] as XmlNode;
            // Without a Corrections node no "corrgrp:" keys exist, and every correction check
            // finds its group absent.
            if (gn == null)
            {
                return;
            }

            gn = gn.FirstChild;
            while (gn != null)
            {
                // Only children whose names end in "Group" are registered: "corr:C.GainGroup"
                // becomes "corrgrp:corr:C.GainGroup".
                if (gn.NodeType == XmlNodeType.Element && gn.Name.EndsWith("Group"))
                {
                    m_topnodest.Add("corrgrp:" + gn.Name, gn);
                }

                gn = gn.NextSibling;
            }
        }

        /// <summary>
        /// Predicate for chk_keylist: tests an opmode key against m_opmodet through htcheck.
        /// </summary>
        private bool opmcheck(string s)
        {
            return htcheck(s, m_opmodet);
        }

        /// <summary>
        /// Registers every non-comment child of OpModes in m_opmodet by OpModeKey through hashadd,
        /// which is given "OpMode" as the expected name.
        /// </summary>
        private void opmodes()
        {
            XmlNode ogn;
            var gn = ogn = findpath(m_topnodest["OperationModes"] as XmlNode, "OpModes");
            gn = gn.FirstChild;
            while (gn != null)
            {
                if (gn.NodeType != XmlNodeType.Comment)
                {
                    hashadd(gn, "OpMode", "OpModeKey", m_opmodet);
                }

                gn = gn.NextSibling;
            }
        }
        
        /// <summary>
        /// Checks the deflection system corrections
        /// </summary>
        protected void cdeflection()
        {
            XmlNode corrGroup;
            // Picks the correction group that matches the deflection type found in inittables. An
            // unknown type is only noted at INFO level.
            switch (m_deflection)
            {
                case DEFLECTIONSYSTEM.PRISMATIC:
                    corrGroup = m_topnodest["corrgrp:corr:PrismaticDeflectionSystemGroup"] as XmlNode;
                    break;
                case DEFLECTIONSYSTEM.SPHERICAL:
                    corrGroup = m_topnodest["corrgrp:corr:SphericalDeflectionSystemGroup"] as XmlNode;
                    break;
                case DEFLECTIONSYSTEM.SPIRAL:
                    corrGroup = m_topnodest["corrgrp:corr:SpiralDeflectionSystemGroup"] as XmlNode;
                    break;
                default:
                    m_verrors.RaiseVfyEvent(eventcode.INFO, "Corrections for unknown deflection system not checked");
                    return;
            }
                
            if (corrGroup == null)
            {
                m_verrors.RaiseVfyEvent(
                    m_topnodest["corr:Corrections"] as XmlNode, 
                    eventcode.WARNING,
                    "No corrections for deflection system: '" + m_deflection + "'");
                return;
            }

            if (!corrGroup.HasChildNodes)
            {
                m_verrors.RaiseVfyEvent(corrGroup, eventcode.WARNING, "No corrections in the node: " + corrGroup.Name);
                return;
            }

            if (m_deflection == DEFLECTIONSYSTEM.PRISMATIC)
            {
                // NPoints must parse as positive, and the table must hold exactly NPoints
                // integers, because the same value is given as both bounds.
                XmlNode nn = testpath(corrGroup, "MirrorEncoderCorrTable");
                if (nn != null)
                {
                    bool b;
                    int l = intattrvalue(nn, "NPoints", out b, numtype.POSITIVE);
                    if (b)
                    {
                        m_verrors.RaiseVfyEvent(nn, eventcode.MINOR_ERROR, "Bad length for MirrorEncoderCorrTable: " + l);
                    }
                    else
                    {
                        chk_intlist(nn, l, l);
                    }
                }

                nn = testpath(corrGroup, "PanEncoderCorrTable");
                if (nn != null)
                {
                    bool b;
                    int l = intattrvalue(nn, "NPoints", out b, numtype.POSITIVE);
                    if (b)
                    {
                        m_verrors.RaiseVfyEvent(nn, eventcode.MINOR_ERROR, "Bad length for PanEncoderCorrTable: " + l);
                        return;
                    }

                    chk_intlist(nn, l, l);
                }
            }
        }

        /// <summary>
        /// The main verification function.
        /// </summary>
        public override void verify()
        {
            // The order carries dependencies. The opmode, frequency type and pair tables must
            // exist before anything that expands or checks keys. configuration and chk_frequency
            // must precede chk_frequency_in_cfg, and chk_convolutions must precede chk_frequency,
            // which reads its tables.
            inittables();

            opmodes();
            freqtypes();
            freq_opmodes();
            chk_freq4opmode();

            // Every OpModeKey and FreqTypeKey anywhere in the document is checked against the
            // defined opmodes and frequency types.
            chk_keylist("OpModeKey", m_doc, opmcheck);
            chk_keylist("FreqTypeKey", m_doc, freqcheck);
            configurationgroup();
            configuration();
            chk_convolutions();
            chk_frequency();
            chk_frequency_in_cfg();
            hvcorrecion();
            cbus_params();
            corrections();
            cdeflection();

            // Runs after every check has reported.
            FinilizeVerify();
        }

        /// <summary>
        /// Only 1, 2, 4 and 8 are valid DivK values; any other value counts as bad.
        /// </summary>
        private bool bad_divk(int k)
        {
            return !(k == 1 || k == 2 || k == 4 || k == 8);
        }

        /// <summary>
        /// Reports when f0/f1 lies outside 0.67..1.5. f0 is overwritten with the ratio, so the
        /// message shows the ratio and f1. Example: 100 against 80 gives 1.25 and passes; 100
        /// against 50 gives 2 and is reported. Returns true when it reported.
        /// </summary>
        private bool chk_freq_close(double f0, double f1, string amb)
        {
            try
            {
                f0 /= f1;
                if (f0 < 0.67 || f0 > 1.5)
                {
                    m_verrors.RaiseVfyEvent(
                        m_err_node,
                        eventcode.ERROR,
                        "Frequencies are not close for " + amb + ": " + f0 + " and " + f1);
                    return true;
                }
            }
            catch (Exception e)
            {
                m_verrors.RaiseVfyEvent(
                    m_err_node,
                    eventcode.SEVERE,
                    "Frequency closeness " + f0 + " and " + f1 + " for " + amb + ": " + e.Message);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Compares every pair of values (3 pairs for three values, 6 for four). A pair for which
        /// cmp_freq returns false is reported as equal, and the check stops. Returns true when it
        /// reported, so callers skip their ratio tests.
        /// </summary>
        private bool chk_freq_set(double[] f)
        {
            try
            {
                int n = f.Length;
                for (int i = 0; i < n; i++)
                {
                    for (int j = i + 1; j < n; j++)
                    {
                        if (cmp_freq(f[i], f[j]))
                        {
                            continue;
                        }

                        m_verrors.RaiseVfyEvent(
                            m_err_node, eventcode.ERROR, "Equal frequencies found in configuration");
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                m_verrors.RaiseVfyEvent(m_err_node, eventcode.SEVERE, "Frequency set: " + e.Message);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true without reporting when f0/f1 is not within a relative 1e-4 of an integer.
        /// Example: 10/3 gives 3.333, off by 0.1 relative, so true; 12/4 gives exactly 3, so false.
        /// </summary>
        private bool chk_int_freq_ratio(double f0, double f1)
        {
            try
            {
                double d = f0 / f1;
                return Math.Abs((d - Math.Round(d)) / d) >= 1e-4;
            }
            catch (Exception e)
            {
                m_verrors.RaiseVfyEvent(m_err_node, eventcode.SEVERE, "Frequency ratio: " + e.Message);
            }

            return true;
        }

        /// <summary>
        /// Reporting form of the ratio test. Example: 99.995 rounds to 100 with a relative distance
        /// of 5e-5, which is below 1e-4 and passes; 15.5 is off by about 0.03 and is reported.
        /// Returns true when it reported or caught an exception.
        /// </summary>
        private bool chk_int_freq_ratio(double f0, double f1, string name, string amb)
        {
            try
            {
                double d = f0 / f1;
                if (Math.Abs((d - Math.Round(d)) / d) >= 1e-4)
                {
                    m_verrors.RaiseVfyEvent(
                        m_err_node,
                        eventcode.ERROR,
                        "Ratio '" + name + "' must be integer for AmbTypeKey " + amb);
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                m_verrors.RaiseVfyEvent(
                    m_err_node,
                    eventcode.SEVERE,
                    "Frequency ratio: '" + name + "', AmbTypeKey=" + amb + ". " + e.Message);
            }

            return true;
        }
    }
}
