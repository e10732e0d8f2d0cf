/*
 * Tests for three parts of the library: licence checks against a HASP handler, reading and writing
 * objects with the XML repository, and the entries the custom property grid builds for an object.
 * Each test builds its own handler, repository or converter, most of them through the
 * ObratecLibraryExample helpers. In the licence tests the handler must exist before the manager is
 * built from it, and the manager before any licensed class is constructed. The grid tests compare
 * entries by display name and by their read-only state.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Examples;
using Obratec.LaserEdge.CustomPropertyGrid.Ports;
using Obratec.License;
using Obratec.Repository.XmlRepository;
using Xunit;
using LicenseManager = Obratec.License.LicenseManager;

namespace Embedded.Tests
{
    public class ObratecLicenseTests
    {
        [Fact]
        public void PollingFindsNoKeyAndNoLicence()
        {
            using (HaspHandler handler = ObratecLibraryExample.NewHaspHandler())
            {
                LicenseManager manager = ObratecLibraryExample.NewLicenseManager(handler);
                bool changed = false;
                // The handler is subscribed before scanning, so any Changed event the scan raises
                // sets the flag.
                handler.Changed += (sender, e) => changed = true;
                handler.ScanLicenseChanges();
                Assert.False(changed);
                Assert.Empty(handler.Changes);
                Assert.Empty(handler.Available);
                Assert.Empty(manager.Resources.Available);
            }
        }

        [Fact]
        public void ConstructingALicensedClassWithoutLicenceThrows()
        {
            using (HaspHandler handler = ObratecLibraryExample.NewHaspHandler())
            {
                // The manager must exist for the constructor below to find out there is no
                // licence, and the test expects an exception with exactly this message.
                ObratecLibraryExample.NewLicenseManager(handler);
                Exception e = Assert.ThrowsAny<Exception>(() => new LicensedScanner());
                Assert.Equal("No license available for LicensedScanner", e.Message);
            }
        }
    }

    public class ObratecRepositoryTests
    {
        [Fact]
        public void WrittenJobReadsBack()
        {
            // The non-ASCII name, the tag and the nested Origin value make the round trip cover
            // text encoding, a list and a nested object.
            ScanJob job = new ScanJob { Name = "Flügel", Passes = 3, Speed = 1.25, Mode = ScanMode.Fine };
            job.Tags.Add("left");
            job.Origin.X = 10.5;
            string file = Path.GetTempFileName();
            new XmlRepository().CommonWriteXml(file, "ScanJob", job);
            object read = new ScanJob();
            new XmlRepository().CommonReadXml(file, "ScanJob", ref read, null);
            // The file is deleted before the assertion, so a failed comparison does not leave it
            // behind.
            File.Delete(file);
            // The two jobs are compared by their ToString output, not field by field.
            Assert.Equal(job.ToString(), read.ToString());
        }

        /// <summary>
        /// Parses markup from ASCII bytes into a fresh ScanJob, so callers must pass only ASCII
        /// text.
        /// </summary>
        static object Read(string xml)
        {
            object read = new ScanJob();
            new XmlRepository().CommonReadXml(new MemoryStream(Encoding.ASCII.GetBytes(xml)), "ScanJob", ref read, null);
            return read;
        }

        [Fact]
        public void FieldsOfALaterVersionAreRequiredOnlyFromFilesOfThatVersion()
        {
            // The fragment has no Speed element and ends with the closing tag, so callers prepend
            // the opening tag and an optional XmlVersion element.
            string withoutSpeed = "<Name>Old</Name><Passes>1</Passes><Mode>0</Mode><Tags/><Origin><X>1</X><Y>2</Y></Origin></ScanJob>";
            ScanJob old = (ScanJob)Read("<ScanJob><XmlVersion>1</XmlVersion>" + withoutSpeed);
            Assert.Equal("Old", old.Name);
            // The object keeps its own Version of 2 instead of taking the file's 1, and the
            // missing Speed is accepted for a version 1 file.
            Assert.Equal(2, old.Version);
            // The same markup marked as version 2 must fail, because Speed is required from that
            // version on.
            Assert.ThrowsAny<XmlException>(() => Read("<ScanJob><XmlVersion>2</XmlVersion>" + withoutSpeed));
            // A job of version 0 reads a file without a version as version 1.
            object zero = new ScanJob { Version = 0 };
            // The markup carries no XmlVersion element at all.
            new XmlRepository().CommonReadXml(new MemoryStream(Encoding.ASCII.GetBytes("<ScanJob>" + withoutSpeed)), "ScanJob", ref zero, null);
            Assert.Equal("Old", ((ScanJob)zero).Name);
        }

        [Fact]
        public void AShortValueReadsBackAsAShort()
        {
            // Assert.Equal compares boxed values here, so the result must be a short and not an
            // int.
            Assert.Equal((short)-1234, new XmlRepository().StringToValue("-1234", typeof(short)));
        }

        [Fact]
        public void UshortAndFloatValuesReadBackAsTheirOwnType()
        {
            Assert.Equal((ushort)40000, new XmlRepository().StringToValue("40000", typeof(ushort)));
            Assert.Equal(1.5f, new XmlRepository().StringToValue("1.5", typeof(float)));
        }

        // A list item that writes itself and is a list, but no element table.
        public class TagList : ArrayList, System.Xml.Serialization.IXmlSerializable
        {
            public System.Xml.Schema.XmlSchema GetSchema() { return null; }
            /// <summary>
            /// Reads consecutive Tag elements and stops at the first element that is not a Tag.
            /// </summary>
            public void ReadXml(XmlReader r) { while (r.IsStartElement("Tag")) Add(r.ReadElementString()); }
            public void WriteXml(XmlWriter w) { foreach (string t in this) w.WriteElementString("Tag", t); }
        }

        [Fact]
        public void AListItemThatWritesItselfAsAListReadsBack()
        {
            var ms = new MemoryStream();
            // The written list holds one TagList with two tags.
            new XmlRepository().CommonWriteXml(ms, "Lists", new ArrayList { new TagList { "a", "b" } });
            object read = new ArrayList();
            // TagList is passed in the type list so the reader can create that item again.
            new XmlRepository().CommonReadXml(new MemoryStream(ms.ToArray()), "Lists", ref read, new ArrayList { typeof(TagList) });
            Assert.Equal(new[] { "a", "b" }, ((TagList)((ArrayList)read)[0]).Cast<string>());
        }
    }

    public class ObratecPropertyGridTests
    {
        static string[] Names(object value)
        {
            return ObratecLibraryExample.Entries(value).Cast<PropertyDescriptor>().Select(p => p.DisplayName).ToArray();
        }

        static PropertyDescriptor Entry(object value, string name)
        {
            // Single throws if no entry has this name or more than one does.
            return ObratecLibraryExample.Entries(value).Cast<PropertyDescriptor>().Single(p => p.DisplayName == name);
        }

        [Fact]
        public void EntriesFollowTheOrderAndLeaveHiddenOnesOut()
        {
            // Hidden properties are left out, and the order shown here is fixed.
            Assert.Equal(new[] { "Port", "Name", "Units" }, Names(new StationSettings()));
        }

        [Fact]
        public void EntriesShowAndLockThemselvesFromOtherValues()
        {
            ScanSettings scan = new ScanSettings();
            Assert.Equal(new[] { "Advanced", "Locked", "Speed", "Range", "Sensor" }, Names(scan));
            Assert.False(Entry(scan, "Range").IsReadOnly);
            // Turning Advanced on reveals Passes, Locked makes Speed and Range read-only, and
            // disabling the sensor removes Sensor, as the next lines check.
            scan.Advanced = true;
            scan.Locked = true;
            scan.Sensor.Enabled = false;
            Assert.Equal(new[] { "Advanced", "Locked", "Passes", "Speed", "Range" }, Names(scan));
            Assert.True(Entry(scan, "Speed").IsReadOnly);
            Assert.True(Entry(scan, "Range").IsReadOnly);
            Assert.False(Entry(scan, "Passes").IsReadOnly);
        }

        [Fact]
        public void ListShowsItsPropertiesThenOneEntryPerVisibleItem()
        {
            TargetList targets = ObratecLibraryExample.NewTargets();
            // Count is the list's own property, and Datum and T2 are items listed under their
            // display names.
            Assert.Equal(new[] { "Count", "Datum", "T2" }, Names(targets));
            Assert.Same(targets[0], Entry(targets, "Datum").GetValue(targets));
            Assert.False(Entry(targets, "Datum").IsReadOnly);
            Assert.True(Entry(targets, "T2").IsReadOnly);
        }

        [Fact]
        public void PortsComeFromTheRegistryAndAnAbsentKeyGivesNone()
        {
            ObratecLibraryExample.SeedSerialPorts("COM1", "COMX3");
            SerialPortsConverter ports = new SerialPortsConverter();
            // The order of the standard values is not fixed, so they are sorted before the
            // comparison. The seeded "COMX3" comes back as COM3.
            Assert.Equal(new[] { "COM1", "COM3" }, ports.GetStandardValues().Cast<string>().OrderBy(p => p));
            Assert.Equal("COM3", ports.ConvertFrom("com3"));
            // Seeding no ports leaves the converter with an empty list of standard values.
            ObratecLibraryExample.SeedSerialPorts();
            Assert.Empty(new SerialPortsConverter().GetStandardValues());
        }
    }
}
