using System;
using System.IO;
using System.Linq;
using System.Threading;
using Led;
using LedConnections;
using LedControls;
using Sign = LedSign.Sign;

namespace Examples
{
    /// <summary>
    /// <c>Examples obratec &lt;job&gt; [arguments]</c>: 009_Obratec's jobs, each named by a word.
    /// </summary>
    public static class ObratecExample
    {
        public static int Run(string[] args)
        {
            // Drops the job word; rest is empty when args has one element or none.
            string[] rest = args.Skip(1).ToArray();
            // The job word is matched without regard to case; with no arguments "" is switched on
            // and falls to the usage message.
            switch (args.Length > 0 ? args[0].ToLowerInvariant() : "")
            {
                case "led":
                    return Led(rest);
                case "presenter":
                    return ObratecPresenterExample.Run(rest);
                case "licence":
                    return ObratecLibraryExample.Licence();
                // The repository job needs exactly one file argument; any other count falls
                // through to the usage message and exit code 2.
                case "repository" when args.Length == 2:
                    return ObratecLibraryExample.Repository(args[1]);
                case "propertygrid":
                    return ObratecLibraryExample.PropertyGrid();
                case "graphics3d":
                    return ObratecGraphics3DExample.Run(rest);
                default:
                    Console.Error.WriteLine("usage: Examples obratec led <port> <text>... | presenter <station-file> | licence | repository <file> | propertygrid | graphics3d <scene-file>");
                    return 2;
            }
        }

        /// <summary>
        /// The LED jobs against the stand-in sign at address 1 on 127.0.0.1:port; the serial job
        /// uses the settings in examples/obratec-led-serial.xml and a socat pseudo-terminal pair.
        /// </summary>
        static int Led(string[] args)
        {
            int port;
            // A port and at least one text are required, so texts[0] always exists in job 3; a
            // non-numeric port also gives the usage message.
            if (args.Length < 2 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: Examples obratec led <port> <text>...");
                return 2;
            }
            string[] texts = args.Skip(1).ToArray();
            Sign sign = new Sign(1);
            sign.Start(port);
            LedManager manager = new LedManager();
            // Both are assigned inside jobs and read by later jobs; if job 1 throws, led stays
            // null and the jobs that use it fail inside Job.
            LedDisplay led = null;
            LedString last = null;

            Job("1 sign registry", () =>
            {
                manager.Create("front", 1, "", new LedNetworkConnection("127.0.0.1", port));
                // "spare" is created with only a name and is removed again below to show Remove.
                manager.Create("spare");
                Console.WriteLine("  local signs: " + string.Join(", ", manager.Resources.Local));
                led = manager.Lease("front");
                Console.WriteLine("  Lease(\"front\"): {0}, address {1}, users {2}", led.Name, led.Address, led.UserCount);
                // Compares the second lease with the first by reference and prints the user count
                // after both leases.
                Console.WriteLine("  Lease(\"front\") again gives the same sign: {0}, users {1}", manager.Lease("front") == led, led.UserCount);
                manager.Remove("spare");
                Console.WriteLine("  after Remove(\"spare\"): " + string.Join(", ", manager.Resources.Local));
            });
            Job("2 configure and connect over TCP", () =>
            {
                // The Connected handler sets this event; WaitOne ignores its result, so after 5 s
                // the job goes on even if no connection was made.
                ManualResetEvent connected = new ManualResetEvent(false);
                led.Connected += (s, e) => { Console.WriteLine("  Connected: " + e.Value); connected.Set(); };
                // Line length and display mode are set before ConnectedToHardware is switched on.
                led.LineLength = 40;
                led.DisplayMode = LedDisplayMode.Rotate;
                Console.WriteLine("  {0} on {1}:{2}, address {3}, {4} line(s) of {5}, {6}", led.ConnectionMode,
                    led.NetSettings.IPAddress, led.NetSettings.PortNumber, led.Address, led.LinesNumber, led.LineLength, led.DisplayMode);
                led.ConnectedToHardware = true;
                connected.WaitOne(5000);
                Console.WriteLine("  ConnectedToHardware = {0}; memory configured for files [{1}]", led.ConnectedToHardware, string.Join("", sign.Memory.Keys));
            });
            Job("3 compose and send text", () =>
            {
                LedLine first = led.GetLine(1);
                LedString text = new LedString(texts[0]);
                text.Color = LedColor.Green;
                first.Add(text);
                Shows(sign, texts[0]);
                foreach (string more in texts.Skip(1))
                {
                    LedLine copy = led.GetLine(1);
                    last = new LedString(more);
                    copy.Add(last);
                    Console.WriteLine("  copy {0} of line 1 adds \"{1}\"", copy.Index, more);
                    // Expected text is the first text, every extra text before this one, then this
                    // one; for texts a b c, the pass for "c" expects "abc".
                    Shows(sign, texts[0] + string.Concat(texts.Skip(1).TakeWhile(t => t != more)) + more);
                }
                // Changing an already added string updates the sign in place; Size follows the new
                // text's length.
                text.Text = texts[0].ToUpperInvariant();
                text.Size = text.Text.Length;
                Shows(sign, string.Concat(new[] { text.Text }.Concat(texts.Skip(1))));
                text.Visible = false;
                // Hiding the first string leaves only the extra texts on the sign.
                Shows(sign, string.Concat(texts.Skip(1)));
                // Memory size expected once this copy is released, without its strings and its one
                // blank; for example 6 files with 1 string in the line leaves 4.
                int files = sign.Memory.Count - first.Count - 1;
                first.Clear();
                first.Release();
                Released(sign, led, files);
                Shows(sign, string.Concat(texts.Skip(1)));
                // Prints the released copy's index and the indices given by two further GetLine(1)
                // calls.
                Console.WriteLine("  released copy {0}; GetLine(1) gives copy {1}, then the released one again: copy {2}", first.Index, led.GetLine(1).Index, led.GetLine(1).Index);
            });
            Job("4 scan and address", () =>
            {
                led.Scanned += (s, e) => Console.WriteLine("  Scanned: found " + e.Found);
                Console.WriteLine("  Scan() = " + led.Scan());
                // The result of the asynchronous scan arrives through the Scanned handler above.
                led.ScanAsync();
                led.Address = 7;
                WaitFor(() => sign.Address == 7);
                Console.WriteLine("  Address = 7: the sign now answers to {0}", sign.Address);
                led.Refresh();
                // The condition never becomes true, so this is a fixed 500 ms pause before the
                // address is read back.
                WaitFor(() => false, 500);
                Console.WriteLine("  Refresh: address read back {0}; Scan() = {1}", led.Address, led.Scan());
            });
            Job("5 connection loss and recovery", () =>
            {
                // The connection's own log tells of the loss ("Disconn") and the recovery ("Reconn").
                var log = new System.Diagnostics.TextWriterTraceListener(Console.Out);
                // Lets the connection's Trace messages reach the console; the listener is removed
                // again at the end of the job.
                System.Diagnostics.Trace.Listeners.Add(log);
                // With the sign stopped, Scan shows what the display finds on the dead connection.
                sign.Stop();
                Console.WriteLine("  the sign goes away; Scan() = " + led.Scan());
                // last was set in job 3 only when more than one text was given; with a single text
                // it is still null here and Job reports the exception.
                last.Text = "again";
                Sign back = new Sign(7);
                back.Start(port);
                Console.WriteLine("  a blank sign comes back on port {0}", port);
                // Allows up to 10 s for the connection to recover and send the changed text to the
                // blank sign.
                WaitFor(() => Shown(back).EndsWith("again"), 10000);
                Console.WriteLine("  the text is sent again: \"{0}\"", Shown(back));
                System.Diagnostics.Trace.Listeners.Remove(log);
                // Swaps in the new sign so that the final Stop shuts down the one that is still
                // running.
                sign = back;
            });
            Job("6 serial link", () => Serial(manager));
            led.ConnectedToHardware = false;
            WaitFor(() => !led.ConnectedToHardware);
            sign.Stop();
            return 0;
        }

        /// <summary>
        /// A sign on the serial line of examples/obratec-led-serial.xml: socat joins that port to
        /// a second pseudo-terminal (the port's name with "-sign") where the stand-in listens.
        /// </summary>
        static void Serial(LedManager manager)
        {
            SerialSettings settings;
            // The XML file is looked up in the program's base directory, not in the working
            // directory.
            using (Stream file = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "obratec-led-serial.xml")))
                settings = SerialSettings.LoadFromXML(file);
            Console.WriteLine("  settings: {0} {1} baud {2} {3} {4}", settings.CommPort, settings.CommBaudRate, settings.CommDataBits, settings.CommParity, settings.CommStopBits);
            // Both link paths are deleted first so socat can create them anew; File.Delete does
            // nothing for a missing file.
            string[] links = { settings.CommPort, settings.CommPort + "-sign" };
            foreach (string link in links)
                File.Delete(link);
            // socat joins two raw pseudo-terminals without echo and links them at the port name
            // and at the port name with "-sign".
            System.Diagnostics.Process socat = System.Diagnostics.Process.Start("socat",
                string.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={0}-sign", settings.CommPort));
            try
            {
                WaitFor(() => File.Exists(settings.CommPort + "-sign"));
                Sign sign = new Sign(1);
                sign.Serve(new FileStream(settings.CommPort + "-sign", FileMode.Open, FileAccess.ReadWrite));
                LedSerialConnection connection = SerialConnection(settings);
                manager.Create("side", 1, "", connection);
                LedDisplay led = manager.Lease("side");
                ManualResetEvent connected = new ManualResetEvent(false);
                led.Connected += (s, e) => { Console.WriteLine("  Connected: " + e.Value); connected.Set(); };
                led.ConnectedToHardware = true;
                connected.WaitOne(5000);
                // Prints whether the connection's port opens, or the connection's Error text when
                // Open returns false.
                Console.WriteLine("  {0} on {1}: the port opens: {2}", led.ConnectionMode, led.CommSettings.CommPort, connection.Open() ? "yes" : connection.Error);
                // Removes "side" from the manager once the check is done.
                manager.Remove("side");
            }
            finally
            {
                // Runs even when a step throws, so socat is killed and both links are deleted.
                socat.Kill();
                foreach (string link in links)
                    File.Delete(link);
            }
        }

        /// <summary>
        /// A serial connection with the port settings of <paramref name="settings"/>.
        /// </summary>
        public static LedSerialConnection SerialConnection(SerialSettings settings)
        {
            // Copies the five port settings one by one onto the connection's own
            // SerialPortSettings.
            LedSerialConnection connection = new LedSerialConnection();
            connection.SerialPortSettings.CommPort = settings.CommPort;
            connection.SerialPortSettings.CommBaudRate = settings.CommBaudRate;
            connection.SerialPortSettings.CommDataBits = settings.CommDataBits;
            connection.SerialPortSettings.CommParity = settings.CommParity;
            connection.SerialPortSettings.CommStopBits = settings.CommStopBits;
            return connection;
        }

        /// <summary>
        /// Waits, as a host does, until a release is carried out: the sign's memory is down to
        /// <paramref name="files"/> (the released copy's blank and strings are gone) and no packet
        /// has come for longer than the line's display time, which the command thread waits after
        /// the release's text. The commands given before then are discarded with the queue.
        /// </summary>
        static void Released(Sign sign, LedDisplay led, int files)
        {
            // First waits up to 5 s until the memory holds the expected number of files.
            WaitFor(() => sign.Memory.Count == files);
            // packets starts at -1, so the first pass always records the count; each later pass
            // sleeps DisplayTime + 300 ms and compares. The loop ends once no packet arrived
            // during one sleep, for example after 2.3 s of quiet when DisplayTime is 2000.
            for (int packets = -1; packets != sign.Packets; Thread.Sleep(led.DisplayTime + 300))
                packets = sign.Packets;
        }

        /// <summary>
        /// Prints whatever is shown, even when the 5 s wait ended without a match.
        /// </summary>
        static void Shows(Sign sign, string expected)
        {
            WaitFor(() => Shown(sign) == expected);
            Console.WriteLine("  the sign shows \"{0}\"", Shown(sign));
        }

        public static string Shown(Sign sign)
        {
            // Joins the shown text of each text key in ascending key order and trims trailing
            // whitespace, so comparisons ignore trailing blanks.
            return string.Concat(sign.Texts.Keys.OrderBy(k => k).Select(k => sign.Shown(k))).TrimEnd();
        }

        /// <summary>
        /// Only the sleeps count toward the timeout, so the default 5000 ms allows up to 100 polls
        /// plus the time taken by done.
        /// </summary>
        public static void WaitFor(Func<bool> done, int timeoutMs = 5000)
        {
            for (int waited = 0; !done() && waited < timeoutMs; waited += 50)
                Thread.Sleep(50);
        }

        /// <summary>
        /// Catching every exception lets one failed job print its error while the following jobs
        /// still run.
        /// </summary>
        static void Job(string name, Action job)
        {
            Console.WriteLine("job " + name + ":");
            try
            {
                job();
            }
            catch (Exception e)
            {
                Console.WriteLine("  failed: " + e);
            }
        }
    }
}
