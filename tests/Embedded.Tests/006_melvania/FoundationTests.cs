/*
 * Runs foundation pieces of the scanner library one test at a time: verifying parameter files and
 * their checksum, loading licences, writing the plain and encrypted logs, probing the hardware and
 * memory, 4x4 transforms, spherical conversions and bitmask morphology. Sealed and Verify share
 * the Zendenix template. Sealed fills it with checksum 0, computes the real sum over the parsed
 * element and formats the template again with it, so Verify sees a matching file unless a test
 * edits it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Examples;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using norlania.lib.log;
using norlania.lib.math;
using norlania.lib.math.geom;
using norlania.lib.system;
using Xunit;
using zendenix.verify;

namespace Embedded.Tests
{
    // Usb reads MELVANIA_BOARD, which the board tests set: they never run side by side.
    [Collection("melvania board")]
    public class MelvaniaFoundationTests
    {
        /// <summary>
        /// Slot {0} takes the CheckSum attribute and slot {1} the deflection system name. The first
        /// test changes PanSpeed="30" after sealing.
        /// </summary>
        const string Zendenix =
            "<PARAMETERS xmlns:hwc=\"urn:x\" CheckSum=\"{0}\">" +
            "<ParameterFileIdentification ZENDENIXClass=\"DeflectionOnly\" />" +
            "<hwc:HardwareConfiguration><hwc:ScannerIdentification DeflectionSystem=\"{1}\" />" +
            "<hwc:Deflection PanSpeed=\"30\" /></hwc:HardwareConfiguration></PARAMETERS>";

        static List<string> Verify(string xml)
        {
            var xd = new XmlDocument();
            xd.LoadXml(xml);
            var found = new List<string>();
            // Each report becomes "severity: message" in the order the verifier raises it, so an
            // untouched sealed file yields an empty list.
            rprverifyBase.VerifyZENDENIX(xd, (s, e) => found.Add(e.severity + ": " + e.message));
            return found;
        }

        static string Sealed(string system)
        {
            var xd = new XmlDocument();
            xd.LoadXml(string.Format(Zendenix, 0, system));
            var cs = new CheckSum();
            rprverifyBase.ComputeCheckSum(xd.DocumentElement, cs);
            return string.Format(Zendenix, cs.Value, system);
        }

        [Fact]
        public void Verify_PassesASealedFile_AndReportsAChangedValue()
        {
            string xml = Sealed("Spherical");
            Assert.Empty(Verify(xml));
            // Editing PanSpeed from 30 to 31 after sealing leaves the stored sum stale, so the
            // checksum error is the one expected report.
            Assert.Equal(new[] { "Error: CheckSum Error" }, Verify(xml.Replace("PanSpeed=\"30\"", "PanSpeed=\"31\"")));
            // "Conical" is sealed correctly, so its one report concerns the deflection system
            // type.
            Assert.Equal(new[] { "Minor error: Deflection system type not defined" }, Verify(Sealed("Conical")));
            // This file has no identification element and no CheckSum, and it is expected to stop
            // at the fatal report. The message is matched exactly as the verifier spells it.
            Assert.Equal(new[] { "Fatal: ParameterFileIdeentification Tag is not present" },
                Verify("<PARAMETERS><hwc:HardwareConfiguration xmlns:hwc=\"urn:x\" /></PARAMETERS>"));
        }

        [Fact]
        public void Verify_GoesThroughAScannerFileWithConfigurationsButNoBA83()
        {
            string xml = File.ReadAllText(Path.Combine(ScannerControlTests.FindExamples(), "params.zendenix"));
            Assert.Contains("Warning: No corrections for deflection system: 'SPHERICAL'", Verify(xml));
        }

        [Fact]
        public void Licence_RefusesWrongCheckSumPackedContentAndMissingFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), "melvania-lic");
            Directory.CreateDirectory(dir);
            string wrong = Path.Combine(dir, "wrong.xml"), packed = Path.Combine(dir, "packed.lic");
            // The verifier is expected to log "invalid CheckSum" for this licence, whose stored
            // CheckSum is 1.
            File.WriteAllText(wrong, "<?xml version=\"1.0\"?><License Day=\"1\" Month=\"1\" Year=\"3000\" VerMajor=\"0\" VerMinor=\"0\" CheckSum=\"1\" />");
            // Raw bytes for which the test expects "is not supported" in the log.
            File.WriteAllBytes(packed, new byte[] { 0x4D, 0x4C, 0x56, 1, 0x9C, 0x78, 0, 7 });
            var log = new StringWriter();
            TextWriter logEx = LogWin.Default.LogEx;
            // LogWin.Default is shared, so its LogEx writer is swapped for a StringWriter, and the
            // finally block puts the previous writer back even when an assertion fails.
            LogWin.Default.LogEx = log;
            try
            {
                // The third path is never created, so the loop covers a bad checksum, an
                // unsupported file and a missing file, and each must leave the licence neither
                // licensed nor unlimited.
                foreach (string f in new[] { wrong, packed, Path.Combine(dir, "missing.xml") })
                {
                    var lic = new SLicense(f);
                    Assert.False(lic.IsLicensed);
                    Assert.False(lic.IsUnlimited);
                }
            }
            finally
            {
                LogWin.Default.LogEx = logEx;
            }
            Assert.Contains("invalid CheckSum", log.ToString());
            Assert.Contains("is not supported", log.ToString());
        }

        [Fact]
        public void Log_WritesThroughTheLoggersAndReopensTheEncryptedLog()
        {
            string input = Path.GetTempFileName();
            // The "#" line leaves no trace: the plain log holds two lines, and the first ends with
            // the logger name and the message without its level.
            File.WriteAllLines(input, new[] { "# comment", "WARN disk low", "INFO done" });
            Assert.Equal(0, MelvaniaExample.Log(input));
            string dir = Path.Combine(Path.GetTempPath(), "melvania-log");
            string[] plain = File.ReadAllLines(Path.Combine(dir, "melvania.log"));
            Assert.Equal(2, plain.Length);
            Assert.EndsWith("MelvaniaExample: disk low", plain[0]);
            byte[] enc = File.ReadAllBytes(Path.Combine(dir, "melvania.enc"));
            string nl = Environment.NewLine;
            // The encrypted log has an 8-byte header and one byte per character. With "\n" line
            // ends: 14 + 10 + 30 = 54 characters, so 62 bytes. The third line is the one the
            // example writes after reopening.
            Assert.Equal(8 + ("WARN disk low" + nl + "INFO done" + nl + "INFO appended after reopening" + nl).Length, enc.Length);

            // Reopening reads the seed and continues the key stream: writing "AB" in two sessions
            // gives the bytes of writing it in one.
            string one = Path.GetTempFileName(), two = Path.GetTempFileName();
            // One session writes 'A' and 'B' (65, 66) after the 8-byte seed header, which gives 10
            // bytes.
            using (var s = new EncryptedStream(one, true)) s.Write(new byte[] { 65, 66 }, 0, 2);
            // Keeping the first 9 bytes leaves the header and the encrypted 'A', as if the first
            // session had stopped after it.
            File.WriteAllBytes(two, File.ReadAllBytes(one).Take(9).ToArray());
            // With false the existing file is reopened and written on, so 'B' must come out as the
            // one-session file has it.
            using (var s = new EncryptedStream(two, false)) s.Write(new byte[] { 66 }, 0, 1);
            Assert.Equal(File.ReadAllBytes(one), File.ReadAllBytes(two));
            // Byte 8 is the first payload byte, and it must differ from the plain 'A'.
            Assert.NotEqual(65, File.ReadAllBytes(one)[8]);

            // A file left empty (created, never flushed) gets a fresh seed header on reopening.
            string empty = Path.GetTempFileName();
            using (var s = new EncryptedStream(empty, false)) s.Write(new byte[] { 66 }, 0, 1);
            // The 8-byte header written on reopening plus the one byte.
            Assert.Equal(9, new FileInfo(empty).Length);
        }

        [Fact]
        public void Usb_NoScannerHere_AndMemoryFiguresAreReal()
        {
            // The test expects no scanner here and the driver report to say "Not found".
            Assert.False(new Usb().IsScannerPresent());
            var tw = new StringWriter();
            Assert.False(DriverInfo.WriteDriverInfo(tw));
            Assert.Contains("Not found", tw.ToString());
            Memory.GetStatus();
            Assert.True(Memory.status.ullTotalPhys > 0 && Memory.status.ullAvailPhys <= Memory.status.ullTotalPhys);
            Assert.True(Memory.GetWs());
            Assert.True(Memory.Require(65536));
            // Require(65536) gives 65536 / 4 = 16384 uint words, indices 0..16383. The last one
            // reads 0, and index 16384 is out of range.
            Assert.Equal(0u, Memory.GetWord(16383));
            Assert.Throws<ArgumentOutOfRangeException>(() => Memory.GetWord(16384));
            Memory.Close();
            Assert.False(Memory.Opened);
        }

        [Fact]
        public void Matr_InverseUndoesTheTransform()
        {
            // The matrix works on row vectors, with the last row as translation. For (1, 2, 3): x
            // = 2·(−2) + 10 = 6, y = 1·1 + 20 = 21, z = 3·3 + 30 = 39.
            var m = new Matr(new double[,] { { 0, 1, 0, 0 }, { -2, 0, 0, 0 }, { 0, 0, 3, 0 }, { 10, 20, 30, 1 } });
            var p = new VD3(1, 2, 3);
            VD3 q = m.Apply(ref p);
            Assert.Equal(new VD3(6, 21, 39), q);
            VD3 back = m.ApplyInv(ref q);
            Assert.True(back.Dist(ref p) < 1e-12);
            // Close compares entrywise within 1e-12 because the inverse is computed in floating
            // point.
            Assert.True(Close(m * m.Inverse(), Matr.Identity));
            Assert.True((Matr.Translation(1, 2, 3) * Matr.Translation(-1, -2, -3)).IsIdentity());
            // The all-zero matrix has no inverse, and Inverse is expected to throw.
            Assert.Throws<ArithmeticException>(() => new Matr(new double[4, 4]).Inverse());
        }

        static bool Close(Matr a, Matr b)
        {
            double[,] x = a.ToDouble(), y = b.ToDouble();
            for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) if (Math.Abs(x[i, j] - y[i, j]) > 1e-12) return false;
            return true;
        }

        [Fact]
        public void Spherical_ConversionRoundTrips()
        {
            double r, az, el;
            // For (2, 0, 2): r = √8 and el = π/4. The expected az of π/2 with y = 0 shows the
            // azimuth is measured from the y axis toward x.
            MyMath.ToSphere(2, 0, 2, out r, out az, out el);
            Assert.Equal(Math.Sqrt(8), r, 12);
            Assert.Equal(Math.PI / 2, az, 12);
            Assert.Equal(Math.PI / 4, el, 12);
            var p = new VD3(-3, -4, -5);
            VD3 s = p.ToSpherical();
            Assert.True(s.X < -Math.PI / 2 && s.Y < 0);
            Assert.True(s.FromSpherical().Dist(ref p) < 1e-12);
            // 4294967295.0 is 2^32 − 1, and IRound is expected to give −1, the int with the same
            // 32 bits.
            Assert.Equal(-1, MyMath.IRound(4294967295.0));
            // 270 is brought into the range around 0 of period 360, which gives −90.
            Assert.Equal(-90, MyMath.RFraction(270, 360), 12);
        }

        [Fact]
        public void BitMask_ClosingFillsHoles_OpeningRemovesSpecks()
        {
            var bm = new BitMask(9, 9);
            // A 5x5 block at x, y 2..6 with its centre (4,4) cleared, plus a lone bit at (0,8).
            for (int x = 2; x < 7; x++) for (int y = 2; y < 7; y++) bm.SetBit(x, y);
            bm.ClearBit(4, 4);
            bm.SetBit(0, 8);
            int changes;
            // Closing fills the one-cell hole, so changes is 1, and the lone bit survives.
            BitMask closed = bm.Closing(BitMask.K38, out changes);
            Assert.True(closed[4, 4] && closed[0, 8]);
            Assert.Equal(1, changes);
            BitMask opened = bm.Opening(BitMask.K38, out changes);
            Assert.False(opened[0, 8] || opened[4, 4]);
            // Checks every cell: closing differs from the original only at (4,4), and opening
            // never sets a bit the original lacks.
            for (int x = 0; x < 9; x++)
                for (int y = 0; y < 9; y++)
                    Assert.True(closed[x, y] == (bm[x, y] || (x == 4 && y == 4)) && (bm[x, y] || !opened[x, y]));
            int n;
            // There are two regions, the block and the lone bit. The block's bounds are {2,7,2,7},
            // with exclusive upper ends.
            MemI map = bm.SplitMap(out n);
            Assert.Equal(2, n);
            Assert.Equal(new[] { 2, 7, 2, 7 }, BitMask.BoundBox(map, map[2, 2]));
            // The search reaches (2,2) before (0,8), so it goes row by row in y.
            Assert.Equal(new IDX(2, 2), bm.FindBit(true));
            // The outline of the block: its 16 edge cells, once each, counter-clockwise.
            IDX start = bm.FindBit(true), prev = start, cur = start;
            var outline = new List<IDX> { start };
            // Contour8Next takes the current and previous cells. The walk starts with both at
            // start and stops when it comes back to start.
            for (IDX next; (next = bm.Contour8Next(cur, prev)) != start; prev = cur, cur = next)
                outline.Add(next);
            Assert.Equal(new IDX(2, 2), start);
            // (3,2) as the second cell shows the walk leaves along x.
            Assert.Equal(new IDX(3, 2), outline[1]);
            Assert.Equal(16, outline.Distinct().Count());
            Assert.All(outline, c => Assert.True(c.X == 2 || c.X == 6 || c.Y == 2 || c.Y == 6));
        }
    }
}
