/*
 * Each test either loads files found by walking up to examples/melvania or builds word streams in
 * memory with Record and Stream, then drives one library piece and checks what it gives back.
 * Files altered for a test are temp copies changed by plain string replacement and deleted
 * afterwards. The record tests build their headers with Record and read them through
 * MelvaniaExample.ConvStream(true) or, for dump records, DumpStreamDescriptorBA83. So the
 * aggregate processor, the extractors and the filter chain can be checked against counts worked
 * out from the stream.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Xml;
using Examples;
using melvania.lib.Gen;
using melvania.lib.Layers;
using melvania.lib.RelPRV;
using melvania.lib.RSParm;
using melvania.lib.StreamFormats;
using melvania.lib.Streaming;
using norlania.lib.math;
using Xunit;

namespace Embedded.Tests
{
    /// <summary>
    /// 006_melvania library layer: parameter files, parameter sets, record streams, the filter chain
    /// and the layer list, on the example's input files (examples/melvania).
    /// </summary>
    public class MelvaniaLibraryTests
    {
        /// <summary>
        /// Climbs one parent directory at a time until examples/melvania exists. If no ancestor
        /// holds it, GetDirectoryName reaches null and Path.Combine throws.
        /// </summary>
        static string Input(string name)
        {
            string d = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(d, "examples", "melvania")))
                d = Path.GetDirectoryName(d);
            return Path.Combine(d, "examples", "melvania", name);
        }

        /// <summary>
        /// A stream of records: header (bit 31, length, source, number), payload, time mark.
        /// </summary>
        static uint[] Stream(params uint[][] records)
        {
            return records.SelectMany(r => r).ToArray();
        }

        static uint[] Record(uint src, uint number, uint time, params uint[] payload)
        {
            uint len = (uint)payload.Length + 2;
            // The header has bit 31 set, the length (payload + 2, counting header and time mark)
            // from bit 24, the source in bits 16–23 and the number below. For example, Record(128,
            // 5, 16, 1, 2, 3, 4) gives 0x86800005, then 1, 2, 3, 4, then 16.
            return new[] { 0x80000000u | len << 24 | src << 16 | number }.Concat(payload).Concat(new[] { time }).ToArray();
        }

        [Fact]
        public void ParameterFileGivesConfigurationsFrequenciesAndGains()
        {
            RelPrvContentS prv = new RelPrvContentS(Input("params.zendenix"));
            Assert.Equal(new[] { "C1", "C2" }, prv.Configs);
            Assert.Equal("Two frequencies", prv.ConfigName);
            IPrvConfiguration c2 = prv.GetConfiguration("C2");
            Assert.Equal(2, c2.NPass());
            Assert.Equal(new[] { 10.5, 78.75, 12.25 }, c2.Freqs());
            // Gains are read by pass index and name.
            Assert.Equal(0.75, c2.GetGainValue(0, "F1"));
            Assert.Equal(1.0, c2.GetGainValue(1, "F0"));
            Assert.Equal(20, c2.GetCbusValue(1, "LGAIN"));
            // The unchanged file's stored control sum matches.
            Assert.True(prv.CheckControlSum());
            string changed = Path.GetTempFileName();
            // Every Value="12" becomes 13, so the stored control sum no longer matches.
            File.WriteAllText(changed, File.ReadAllText(Input("params.zendenix")).Replace("Value=\"12\"", "Value=\"13\""));
            Assert.False(new RelPrvContentS(changed).CheckControlSum());
            File.Delete(changed);
        }

        [Fact]
        public void CbusParameterIsReadByOperationMode()
        {
            string file = Path.GetTempFileName();
            // Renaming the parameter to CBUS_P_S3DL1_A makes it readable as L1_A. It is expected
            // to give 20 for mode M2 and to be present for M1.
            File.WriteAllText(file, File.ReadAllText(Input("params.zendenix")).Replace("CBUS_P_S3DLGAIN", "CBUS_P_S3DL1_A"));
            IPrvConfiguration c2 = new RelPrvContentS(file).GetConfiguration("C2");
            Assert.Equal(20, c2.CBUSParam(melvania.lib.Interfaces.CBUSParams.L1_A, "M2"));
            Assert.True(c2.CBUSPresent(melvania.lib.Interfaces.CBUSParams.L1_A, "M1"));
            File.Delete(file);
        }

        [Fact]
        public void SchemaViolationIsRejected()
        {
            // The broken file must throw, with "Wrong zendenix file" in the message.
            Exception e = Assert.ThrowsAny<Exception>(() => new RelPrvContent(Input("params-broken.zendenix"), true));
            Assert.Contains("Wrong zendenix file", e.Message);
        }

        [Fact]
        public void MergeTakesTheScannerPartAndSplitsMarkerData()
        {
            // params.zendenix comes first and the scanner file second. The result takes the
            // scanner's identification and module, lists marker data per operation mode M1 and M2,
            // and carries one history item with the given operator.
            var merged = ZENDENIXMergeEx.Scanner2Ru(Input("params.zendenix"), Input("params-scanner.zendenix"), "op", "1.0", "merge");
            Assert.Equal("SN-0002", merged.ScannerIdentification.ScannerId);
            Assert.Equal(42, merged.HardwareConfiguration.CBUS_Configuration[0].MODULE_SN);
            Assert.Equal(new[] { "M1", "M2" }, merged.Corrections.CMarkerDataGroup.Select(m => m.OpModeKey));
            Assert.Equal("op", merged.History.Item.Single().OperatorID);
        }

        [Fact]
        public void MergeKeepsTheRepairUnitModuleTheScannerLacks()
        {
            string scanner = Path.GetTempFileName();
            // Renaming the scanner's module id from BX61 to BW61 means the merge keeps the first
            // file's module, serial 17, as its one CBUS entry.
            File.WriteAllText(scanner, File.ReadAllText(Input("params-scanner.zendenix")).Replace("MODULE_ID=\"BX61\"", "MODULE_ID=\"BW61\""));
            var merged = ZENDENIXMergeEx.Scanner2Ru(Input("params.zendenix"), scanner, "op", "1.0", "merge");
            File.Delete(scanner);
            Assert.Equal(17, merged.HardwareConfiguration.CBUS_Configuration.Single().MODULE_SN);
        }

        [Fact]
        public void SectionedAndTreeParametersSurviveChangeSaveAndReload()
        {
            string file = Path.GetTempFileName();
            SectionedParams sp = new SectionedParams();
            sp.Load(Input("scan-settings.xml"));
            // Only Quality changes. Preview and Version must come back from the original file
            // after the save and reload.
            sp.SetParam("Scan", "Quality", 5);
            sp.Save(file);
            SectionedParams back = new SectionedParams();
            back.Load(file);
            Assert.Equal(5, back.GetIntParam("Scan", "Quality"));
            Assert.True(back.GetBoolParam("Scan", "Preview"));
            Assert.Equal("1.0", back.Version);

            RootVParams root = new RootVParams();
            root.Load(Input("scan-settings.xml"), true);
            RootVParams old = new RootVParams(root, "old");
            root.GetSection("Scan").Set("Quality", 5);
            ((VParams)root.GetSection("Scan")).AddHistory("t", "quality");
            XmlDocument xd = new XmlDocument();
            xd.AppendChild(root.ToXml(xd));
            xd.Save(file);
            RootVParams re = new RootVParams();
            re.Load(file, true);
            ArrayList diff = new ArrayList();
            // A mismatch makes MatchRParams return false and add a line per differing value, each
            // side prefixed with its label.
            Assert.False(old.MatchRParams(re, diff, "a", "b"));
            Assert.Equal(new[] { "a/Scan.Quality=3 b/Scan.Quality=5" }, diff.Cast<string>());
            Assert.Equal("quality", re.LastUpdateLine.Comment);
            // The sum recomputed after reload must equal that of the tree that was saved.
            Assert.Equal(root.CheckRSum(), re.CheckRSum());
            File.Delete(file);
        }

        [Fact]
        public void SingleIndexedSectionIsFoundAndRemovedByName()
        {
            string file = Path.GetTempFileName();
            // Adding INDEX="2" must not stop lookup and removal by the name "Scan" alone.
            File.WriteAllText(file, File.ReadAllText(Input("scan-settings.xml")).Replace("<SECTION NAME=\"Scan\">", "<SECTION NAME=\"Scan\" INDEX=\"2\">"));
            RootVParams root = new RootVParams();
            root.Load(file, true);
            File.Delete(file);
            Assert.Equal("2", root.GetSection("Scan").Index);
            root.SubSections.Remove("Scan");
            Assert.Equal(new[] { "Output" }, root.SubSections.AllSections);
        }

        [Fact]
        public void AggregateProcessorJoinsTheNodesOfOneTimeMark()
        {
            uint n = 0;
            // There are twelve time marks, 16 apart, each with records from sources 128, 129 and
            // 64. At i == 4 (time 64) the 129 record is left out. n only advances when a record is
            // made, so the numbers stay consecutive and the loss shows only as a missing node.
            var recs = Enumerable.Range(0, 12).SelectMany(i => new[] {
                Record(128, n++, (uint)(16 * i), 3, 4, 5, 6),
                i == 4 ? new uint[0] : Record(129, n++, (uint)(16 * i), 1, 1, 1, 1),
                Record(64, n++, (uint)(16 * i), 7, 7) }).ToArray();
            IWordArray w = new IWordArray(Stream(recs));
            AggregateRecordsProcessor agg = new AggregateRecordsProcessor();
            agg.StreamFormat = MelvaniaExample.ConvStream(true);
            var seen = new System.Collections.Generic.List<string>();
            // Each aggregate becomes one string: its time mark, whether it is complete, and the
            // time mark held in record slot 2 when there is one.
            agg.ProcessRec = r => seen.Add(r.TimeMark + (r.IsComplete ? " complete" : " incomplete") + (r.Records[2] != null ? " encoder " + r.Records[2].TimeMark : ""));
            // Nothing is flushed afterwards. With 12 time marks and seven held back, only the
            // first six (0 to 80) come out.
            agg.ProcessBuffer(w, w.Count);
            // Layers go out once seven time marks are queued; node 129 misses time mark 64.
            Assert.Equal(new[] { "0 complete encoder 0", "16 complete encoder 16", "32 complete encoder 32", "48 complete encoder 48",
                "64 incomplete encoder 64", "80 complete encoder 80" }, seen);
        }

        [Fact]
        public void DumpExtractorUnpacksSignedSamples()
        {
            // Each word holds 0x3fff in its low half and 5 in its high half. The expected −1 shows
            // the low field is read as signed.
            uint[] payload = Enumerable.Repeat(0x3fffu | 5u << 16, 64).ToArray();
            IWordArray w = new IWordArray(Stream(Record(192, 0, 100, payload), Record(192, 1, 132, payload)));
            StructuredStreamProcessor ssp = new StructuredStreamProcessor();
            uint points = 0;
            IWordMemRW[] got = null;
            // The callback totals the reported points and keeps the last buffers it was handed.
            DumpRecordsV2Extractor dump = new DumpRecordsV2Extractor((b, c) => { points += c; got = b; return b; });
            ssp.SetProcessor(dump, 192);
            ssp.StreamFormat = new DumpStreamDescriptorBA83(192);
            // Four output buffers of 8192 words each.
            dump.SetOutputBuffers(Enumerable.Range(0, 4).Select(i => (IWordMemRW)new IWordArray(8192u)).ToArray());
            ssp.ProcessBuffer(w, w.Count);
            // Flush sends on what is still held. The two 64-word records must total 64 points.
            dump.Flush();
            Assert.Equal(64u, points);
            Assert.Equal(-1, (int)got[0][0u]);
            Assert.Equal(5, (int)got[1][0u]);
        }

        [Fact]
        public void DamagedRecordsAreCounted()
        {
            RecordV2Extractor x = new RecordV2Extractor();
            x.StreamFormat = MelvaniaExample.ConvStream(true);
            // Two fillers, a header too short to hold a time mark, a good record, a record cut off
            // after one payload word by the next header, and that record (number 6 is lost).
            uint[] words = Stream(new uint[] { 0, 0 }, new uint[] { 0x82800000u }, Record(128, 5, 16, 1, 2, 3, 4),
                new uint[] { 0x86800006u, 1 }, Record(128, 7, 32, 1, 2, 3, 4));
            IWordArray w = new IWordArray(words);
            uint ind = 0;
            int complete = 0;
            while (ind < w.Count)
            {
                BYRecord r = new BYRecord();
                // ExtractRecord moves ind forward itself, and a fresh BYRecord is used for each
                // call.
                x.ExtractRecord(w, ref ind, r, w.Count);
                if (r.state == RecordState.RecordComplete)
                    complete++;
            }
            Assert.Equal(2, complete);
            Assert.Equal(2, x.Counters[(int)RecordV2Counters.RunthroughFromStart]);
            Assert.Equal(1, x.Counters[(int)RecordV2Counters.BadHeader]);
            Assert.Equal(1, x.Counters[(int)RecordV2Counters.UnitializedRecord]);
            Assert.Equal(1, x.Counters[(int)RecordV2Counters.GapInRecordNumbers]);
            // The examined-word counter must equal the buffer length.
            Assert.Equal(w.Count, (uint)x.Counters[(int)RecordV2Counters.WordsExamined]);
        }

        [Fact]
        public void FilterChainConnectsSourceToSinkAndMovesEveryWord()
        {
            string file = Path.GetTempFileName();
            uint n = 0;
            // 400 records of 6 words each make 2400 words, written in the machine's byte order.
            uint[] words = Stream(Enumerable.Range(0, 200).SelectMany(i => new[] { Record(128, n++, (uint)(16 * i), 1, 2, 3, 4), Record(129, n++, (uint)(16 * i), 1, 2, 3, 4) }).ToArray());
            File.WriteAllBytes(file, words.SelectMany(BitConverter.GetBytes).ToArray());
            FilterChain chain = new FilterChain();
            AggregateRecordsProcessor agg = new AggregateRecordsProcessor();
            agg.StreamFormat = MelvaniaExample.ConvStream(true);
            int layers = 0;
            agg.ProcessRec = r => layers++;
            var rec = new MelvaniaExample.RecordSink("REC", chain, agg);
            // Reading 100 words at a time, the 2400 words give 24 samples.
            var src = new MelvaniaExample.WordFileSource("SRC", chain, file, 100);
            chain.RunSync();
            Assert.Equal(24, src.Samples);
            Assert.Equal(words.Length, rec.Words);
            // Six time marks stay queued at the end, as in the aggregate test, so 194 layers come
            // out.
            Assert.Equal(200 - 6, layers);
            // After the run, the sink's input pin is connected to nothing.
            Assert.Null(((IPin)rec.InPins["IN"]).ConnectedTo);
            File.Delete(file);
        }

        [Fact]
        public void LayerListAndColourModelComeFromTheParameters()
        {
            // The descriptions are registered before the defaults load, and the test expects
            // LR_Visible to come back typed bool.
            PDescr.RegisterFromResource(typeof(LayerItemTst).Assembly, "PrefSEL.xml");
            XmlDocument xd = new XmlDocument();
            xd.Load(GRes.Inst(typeof(LayerItemTst)).ResourceStream("PrefDflt.xml"));
            VParams vp = new VParams();
            vp.FromXml(xd.DocumentElement, true);
            Assert.IsType<bool>(vp.GetSection("LAYER#4").Get("LR_Visible"));
            using (ucLayers ul = new ucLayers())
            {
                ul.SyncUp(vp);
                // The items are sorted by name so the checks do not depend on list order.
                var items = ((System.Windows.Forms.ListView)ul.Controls[0]).Items.Cast<LayerItem>().OrderBy(i => i.Name).ToArray();
                Assert.Equal(new[] { "Above 2 m", "Amplitude", "Combined", "Edited" }, items.Select(i => i.Name));
                Assert.Equal(2.0, ((LayerItemP)items[0]).LayerParameter);
                Assert.Equal(System.Drawing.Color.Lime.ToArgb(), ((LayerItemB)items[1]).ColorModel.MaxColor.ToArgb());
                Assert.Equal(4000, ((LayerItemB)items[1]).ColorModel.DistStep);
                Assert.Equal(new[] { "Edited", "Above 2 m" }, ((LayerItemX)items[2]).Layers.Cast<string>());
                Assert.False(items[2].LayerVisibility);
            }

            MemI mem = new MemI(3, 2);
            mem[0, 0] = 5; mem[2, 1] = 9;
            MEDTParams edt = new MEDTParams(new LayerA("h", mem));
            // In a 3x2 grid holding 5, 9 and zeros, the minimum is 0 and the maximum 9. DistStep
            // here equals the range, 9.
            Assert.Equal(new[] { 0.0, 9.0, 9.0 }, new[] { edt.MinValue, edt.MaxValue, edt.DistStep });
        }

        [Fact]
        public void ALayerRemovedFromTheCompositeCanBeChosenAgain()
        {
            using (ucEdtComposite c = new ucEdtComposite())
            {
                // The target list starts with "Edited  AND" and "Above 2 m", and the source list
                // with "Amplitude".
                c.SetContent(new[] { "Edited  AND", "Above 2 m" }, new ArrayList { "Amplitude" });
                var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
                // The lists and the click handler are private, so they are reached by reflection
                // without showing the control.
                var to = (System.Windows.Forms.ListBox)typeof(ucEdtComposite).GetField("m_listBOXTo", flags).GetValue(c);
                var from = (System.Windows.Forms.ListBox)typeof(ucEdtComposite).GetField("m_listBOXFrom", flags).GetValue(c);
                to.SelectedIndex = 1;
                // Removing index 1 moves "Above 2 m" back after "Amplitude". The remaining entry
                // is expected to read "Edited".
                typeof(ucEdtComposite).GetMethod("m_RemBtn_Click", flags).Invoke(c, new object[] { null, EventArgs.Empty });
                Assert.Equal(new[] { "Edited" }, to.Items.Cast<string>());
                Assert.Equal(new[] { "Amplitude", "Above 2 m" }, from.Items.Cast<string>());
            }
        }
    }
}
