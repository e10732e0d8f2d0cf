using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Microsoft.Win32;
using Obratec.LaserEdge.CustomPropertyGrid.DynamicGridItem;
using Obratec.LaserEdge.CustomPropertyGrid.ExpandableList;
using Obratec.LaserEdge.CustomPropertyGrid.GridItemAttributes;
using Obratec.LaserEdge.CustomPropertyGrid.Ports;
using Obratec.LaserEdge.CustomPropertyGrid.PropertyOrder;
using Obratec.License;
using Obratec.Repository.XmlRepository;
using LicenseManager = Obratec.License.LicenseManager;

namespace Examples
{
    /// <summary>
    /// 009's library jobs: <c>licence</c>, <c>repository &lt;file&gt;</c> and <c>propertygrid</c>.
    /// </summary>
    public static class ObratecLibraryExample
    {
        /// <summary>
        /// Jobs 1 and 2: the hardware-key handler polls the dongle driver (no key is attached), the licence
        /// manager takes its changes, and constructing a licensed class asks the manager for a licence.
        /// </summary>
        public static int Licence()
        {
            LicenseManager manager;
            using (HaspHandler handler = NewHaspHandler())
            {
                manager = NewLicenseManager(handler);
                Console.WriteLine("job 1 licence polling:");
                handler.Changed += (sender, e) => Console.WriteLine("  Changed raised");
                handler.ScanLicenseChanges();
                Console.WriteLine("  keys' licences available: " + handler.Available.Count);
                Console.WriteLine("  queued changes: " + handler.Changes.Count);
                Console.WriteLine("  licence resources: [" + string.Join(", ", manager.Resources.Available) + "]");
                Console.WriteLine("job 2 licence enforcement:");
                try
                {
                    new LicensedScanner();
                    Console.WriteLine("  LicensedScanner constructed");
                }
                catch (Exception e)
                {
                    Console.WriteLine("  new LicensedScanner() raised: " + e.Message);
                }
            }
            return 0;
        }

        /// <summary>
        /// The handler for the dongle, opened with the keys' passwords.
        /// </summary>
        public static HaspHandler NewHaspHandler()
        {
            return new HaspHandler("12.34");
        }

        /// <summary>
        /// The manager of licence resources; licence id 1 on a key is the licensed scanner.
        /// </summary>
        public static LicenseManager NewLicenseManager(ILicenseHandler handler)
        {
            Hashtable names = new Hashtable();
            names[(short)1] = typeof(LicensedScanner).Name;
            return new LicenseManager(names, handler);
        }

        /// <summary>
        /// Job 3: writes a scan job to the file and reads it back into a fresh object.
        /// </summary>
        public static int Repository(string file)
        {
            ScanJob job = new ScanJob();
            job.Name = "Wing panel";
            job.Passes = 3;
            job.Speed = 1.25;
            job.Mode = ScanMode.Fine;
            job.Tags.Add("left");
            job.Tags.Add("rear");
            job.Origin.X = 10.5;
            job.Origin.Y = -2;
            XmlRepository repository = new XmlRepository();
            repository.CommonWriteXml(file, "ScanJob", job);
            Console.WriteLine("job 3 XML repository: wrote " + file);
            Console.WriteLine(File.ReadAllText(file));
            object read = new ScanJob();
            repository.CommonReadXml(file, "ScanJob", ref read, null);
            Console.WriteLine("  read back: " + read);
            return 0;
        }

        /// <summary>
        /// Jobs 4 to 7: sample objects shown in a PropertyGrid, and their entries as the converters give them.
        /// </summary>
        public static int PropertyGrid()
        {
            SeedSerialPorts("COM1", "COM12");
            StationSettings station = new StationSettings();
            ScanSettings scan = new ScanSettings();
            TargetList targets = NewTargets();
            Console.WriteLine("job 4 property order and hiding (PropertyOrderLanguageConverter):");
            Print(station);
            Console.WriteLine("  in a PropertyGrid: " + string.Join(", ", ShowInGrid(station)));
            Console.WriteLine("job 5 dynamic read-only and visible (DynamicGridItemConverter):");
            Print(scan);
            scan.Advanced = true;
            scan.Locked = true;
            scan.Sensor.Enabled = false;
            Console.WriteLine("  after Advanced = true, Locked = true, Sensor.Enabled = false:");
            Print(scan);
            Console.WriteLine("  in a PropertyGrid: " + string.Join(", ", ShowInGrid(scan)));
            Console.WriteLine("job 6 expandable list (ExpandableListConverter):");
            Print(targets);
            Console.WriteLine("  in a PropertyGrid: " + string.Join(", ", ShowInGrid(targets)));
            Console.WriteLine("job 7 COM-port drop-down (SerialPortsConverter):");
            TypeConverter ports = TypeDescriptor.GetProperties(station)["Port"].Converter;
            Console.WriteLine("  ports: [" + string.Join(", ", ports.GetStandardValues().Cast<string>()) + "]");
            Console.WriteLine("  \"com12\" converts to " + ports.ConvertFrom("com12"));
            return 0;
        }

        /// <summary>
        /// Entries of an object, as a PropertyGrid asks its type converter for them.
        /// </summary>
        public static PropertyDescriptorCollection Entries(object value)
        {
            return TypeDescriptor.GetConverter(value).GetProperties(null, value, null);
        }

        static void Print(object value)
        {
            foreach (PropertyDescriptor entry in Entries(value))
            {
                Console.WriteLine("  {0} = {1}{2}", entry.DisplayName, entry.GetValue(value), entry.IsReadOnly ? " (read-only)" : "");
            }
        }

        /// <summary>
        /// Shows the object in a PropertyGrid on a form and returns the labels of the grid's top entries.
        /// </summary>
        static string[] ShowInGrid(object value)
        {
            using (Form form = new Form())
            {
                System.Windows.Forms.PropertyGrid grid = new System.Windows.Forms.PropertyGrid();
                grid.Dock = DockStyle.Fill;
                grid.PropertySort = PropertySort.NoSort;
                form.Controls.Add(grid);
                form.Show();
                grid.SelectedObject = value;
                Application.DoEvents();
                GridItem root = grid.SelectedGridItem;
                while (root != null && root.Parent != null)
                {
                    root = root.Parent;
                }
                return root == null ? new string[0] : root.GridItems.Cast<GridItem>().Select(item => item.Label).ToArray();
            }
        }

        /// <summary>
        /// Points Mono's registry at a folder of its own and writes the serial ports into
        /// HKLM\HARDWARE\DEVICEMAP\SERIALCOMM, as Windows lists them.
        /// </summary>
        public static void SeedSerialPorts(params string[] ports)
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "obratec-registry"));
            Registry.LocalMachine.CreateSubKey(@"HARDWARE\DEVICEMAP").Close();
            Registry.LocalMachine.DeleteSubKeyTree(@"HARDWARE\DEVICEMAP\SERIALCOMM", false);
            if (ports.Length == 0)
            {
                return;
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM"))
            {
                for (int i = 0; i < ports.Length; i++)
                {
                    key.SetValue(@"\Device\Serial" + i, ports[i]);
                }
            }
        }

        public static TargetList NewTargets()
        {
            TargetList targets = new TargetList();
            targets.Add(new Target("T1", "Datum", false));
            targets.Add(new Target("T2", "", true));
            targets.Add(new Target("T3", "Hidden", false) { Shown = false });
            return targets;
        }
    }

    /// <summary>
    /// A class that runs only under a licence: constructing it leases one.
    /// </summary>
    [License]
    public class LicensedScanner : ContextBoundObject
    {
    }

    public enum ScanMode { Coarse, Fine }

    /// <summary>
    /// A scan job kept in XML: fields and properties bound by name, Speed added in version 2.
    /// </summary>
    public class ScanJob : IPersistentElements, IPersistentVersion
    {
        public string Name = "";
        public int Passes;
        public double Speed;
        public ScanMode Mode;
        public ArrayList Tags = new ArrayList();
        public ScanPoint Origin = new ScanPoint();
        private Hashtable elements = new Hashtable();

        public ScanJob()
        {
            elements.Add("Name", new PersistentElement(this, "Name", "Name"));
            elements.Add("Passes", new PersistentElement(this, "Passes", "Passes"));
            elements.Add("Speed", new PersistentElement(this, "Speed", "Speed", 2));
            elements.Add("Mode", new PersistentElement(this, "Mode", "Mode"));
            elements.Add("Tags", new PersistentElement(this, "Tags", "Tags"));
            elements.Add("Origin", new PersistentElement(this, "Origin", "Origin"));
            Version = 2;
        }

        public int Version { get; set; }

        public Hashtable PersistentElements
        {
            get { return elements; }
            set { elements = value; }
        }

        public string[] ElementOrder
        {
            get { return new string[] { XmlRepository.XmlVersionName, "Name", "Passes", "Speed", "Mode", "Tags", "Origin" }; }
        }

        public override string ToString()
        {
            return string.Format("{0}, {1} passes at {2} ({3}), tags [{4}], origin {5}",
                Name, Passes, Speed, Mode, string.Join(", ", Tags.Cast<string>()), Origin);
        }
    }

    /// <summary>
    /// A point kept as a nested element of its owner.
    /// </summary>
    public class ScanPoint : IPersistentElements, IXmlSerializable
    {
        public double X;
        public double Y;
        private Hashtable elements = new Hashtable();

        public ScanPoint()
        {
            elements.Add("X", new PersistentElement(this, "X", "X"));
            elements.Add("Y", new PersistentElement(this, "Y", "Y"));
        }

        public Hashtable PersistentElements
        {
            get { return elements; }
            set { elements = value; }
        }

        public string[] ElementOrder
        {
            get { return new string[] { "X", "Y" }; }
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            object self = this;
            new XmlRepository().CommonReadXml(reader, "ScanPoint", ref self, null);
        }

        public void WriteXml(XmlWriter writer)
        {
            new XmlRepository().CommonWriteXml(writer, "ScanPoint", this);
        }

        public override string ToString()
        {
            return "(" + X + ", " + Y + ")";
        }
    }

    /// <summary>
    /// Station settings: entries in a fixed order, the password hidden, the port picked from the machine's ports.
    /// </summary>
    [TypeConverter(typeof(PropertyOrderLanguageConverter))]
    [PropertyOrder("Port", "Name", "Units")]
    [PropertyHide("Password")]
    public class StationSettings
    {
        public string Units { get; set; } = "mm";
        public string Password { get; set; } = "secret";
        [TypeConverter(typeof(SerialPortsConverter))]
        public string Port { get; set; } = "COM1";
        public string Name { get; set; } = "Station 1";
    }

    /// <summary>
    /// Scan settings whose entries show and lock themselves from other values.
    /// </summary>
    [TypeConverter(typeof(DynamicGridItemConverter))]
    public class ScanSettings
    {
        public bool Advanced { get; set; }
        public bool Locked { get; set; }
        [ShowIf("Advanced")]
        public int Passes { get; set; } = 2;
        [ReadOnlyTest("Locked")]
        public double Speed { get; set; } = 1.5;
        [ReadOnlyFunctionTest("CanEditRange")]
        public double Range { get; set; } = 30;
        [VisibleTest("Enabled")]
        public Sensor Sensor { get; set; } = new Sensor();

        public bool CanEditRange()
        {
            return !Locked;
        }
    }

    public class Sensor
    {
        public bool Enabled { get; set; } = true;

        public override string ToString()
        {
            return Enabled ? "enabled" : "disabled";
        }
    }

    /// <summary>
    /// A list shown with its count and one entry per target.
    /// </summary>
    [TypeConverter(typeof(ExpandableListConverter))]
    [ShowListProperty("Count")]
    public class TargetList : ArrayList
    {
    }

    /// <summary>
    /// A target named by its label, locked when fixed, hidden when not shown.
    /// </summary>
    [DisplayNameProperty("Label")]
    [ReadOnlyTest("Fixed")]
    [VisibleTest("Shown")]
    public class Target
    {
        public Target(string id, string label, bool isFixed)
        {
            Id = id;
            Label = label;
            Fixed = isFixed;
        }

        public string Id { get; set; }
        public string Label { get; set; }
        public bool Fixed { get; set; }
        public bool Shown { get; set; } = true;

        public override string ToString()
        {
            return Id;
        }
    }
}
