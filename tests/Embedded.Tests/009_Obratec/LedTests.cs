/*
 * Checks the LED sign classes against a `Sign` object that listens on a loopback TCP port and
 * records what reaches it. `LedManager` creates and leases named displays. Setting
 * `ConnectedToHardware` opens the link, and `GetLine` hands out numbered copies of a line whose
 * strings are sent to the sign. The helpers keep a fixed order: the sign listens before
 * connecting, and a test disconnects the display and removes it before stopping the sign. Each
 * test uses its own port, so a sign or listener left open by one test cannot answer another. The
 * last tests drive `LedNetworkConnection` directly against raw `TcpListener` sockets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Examples;
using Led;
using LedConnections;
using LedControls;
using Xunit;
using Sign = LedSign.Sign;

namespace Embedded.Tests
{
    public class LedTests
    {
        // A manager with the sign "front" at address 1 on the stand-in at 127.0.0.1:port.
        static LedDisplay Lease(int port, out LedManager manager)
        {
            manager = new LedManager();
            // The empty string argument is passed through unchanged.
            manager.Create("front", 1, "", new LedNetworkConnection("127.0.0.1", port));
            // A lease returns the registered display and counts one user of it.
            return manager.Lease("front");
        }

        // The sign "front" connected to a stand-in sign at address 1 on the port.
        static LedDisplay Connected(int port, out LedManager manager, out Sign sign)
        {
            sign = new Sign(1);
            // The sign listens before the lease, so the connect in the next step can succeed.
            sign.Start(port);
            LedDisplay led = Lease(port, out manager);
            Assert.True(Connect(led));
            return led;
        }

        static void Disconnect(LedDisplay led, LedManager manager, Sign sign)
        {
            led.ConnectedToHardware = false;
            manager.Remove("front");
            sign.Stop();
        }

        static bool Connect(LedDisplay led)
        {
            bool result = false;
            var done = new ManualResetEvent(false);
            // The handler is attached before the connect starts, so an outcome reported at once is
            // not missed; the event's `Value` carries success or failure.
            led.Connected += (s, e) => { result = (bool)e.Value; done.Set(); };
            led.ConnectedToHardware = true;
            // A five second limit makes a silent connect fail the test instead of hanging it.
            Assert.True(done.WaitOne(5000));
            return result;
        }

        static void Shows(Sign sign, string expected)
        {
            // `WaitFor` polls until the sign shows the text or gives up; the following `Assert`
            // then reports the actual text if it never matched.
            ObratecExample.WaitFor(() => ObratecExample.Shown(sign) == expected);
            Assert.Equal(expected, ObratecExample.Shown(sign));
        }

        [Fact]
        public void RegistryCreatesLeasesSharesAndRemovesSigns()
        {
            LedManager manager;
            LedDisplay led = Lease(5401, out manager);
            manager.Create("spare");
            // Names are listed in the order they were created; `Create` with only a name still
            // registers a display.
            Assert.Equal(new[] { "front", "spare" }, manager.Resources.Local);
            Assert.Equal(1, led.Address);
            Assert.Equal(LedDisplay.ConnectMode.Network, led.ConnectionMode);
            Assert.Equal(1, led.UserCount);
            // A second lease returns the same object and raises the user count to 2.
            Assert.Same(led, manager.Lease("front"));
            Assert.Equal(2, led.UserCount);
            manager.Remove("spare");
            Assert.Equal(new[] { "front" }, manager.Resources.Local);
            // A removed name can no longer be leased and gives null.
            Assert.Null(manager.Lease("spare"));
            manager.Remove("front");
        }

        [Fact]
        public void ConnectingConfiguresTheSignMemory()
        {
            LedManager manager;
            Sign sign;
            LedDisplay led = Connected(5402, out manager, out sign);
            Assert.True(led.ConnectedToHardware);
            // Connecting writes the sign's memory layout before any text is sent.
            Assert.Equal('A', sign.Memory['!'].Key);
            Disconnect(led, manager, sign);
        }

        [Fact]
        public void TextOfSeveralCopiesReachesTheSign()
        {
            LedManager manager;
            Sign sign;
            LedDisplay led = Connected(5403, out manager, out sign);
            LedLine first = led.GetLine(1);
            LedString hello = new LedString("hello");
            first.Add(hello);
            Shows(sign, "hello");
            led.GetLine(1).Add(new LedString(" world"));
            Shows(sign, "hello world");
            // Changing a string's text or visibility resends the line; a hidden string stays in
            // the line but drops out of what the sign shows.
            hello.Text = "HELLO";
            Shows(sign, "HELLO world");
            hello.Visible = false;
            Shows(sign, " world");
            hello.Visible = true;
            Shows(sign, "HELLO world");
            LedLine third = led.GetLine(1);
            third.Add(new LedString("!"));
            Shows(sign, "HELLO world!");
            // Releasing a copy takes its strings off the sign, while the strings of the other
            // copies remain.
            first.Release();
            Shows(sign, " world!");
            third.Release();
            Shows(sign, " world");
            Disconnect(led, manager, sign);
        }

        [Fact]
        public void ScanFindsTheSignAndAddressChangesReachIt()
        {
            LedManager manager;
            Sign sign;
            LedDisplay led = Connected(5404, out manager, out sign);
            // `Scan` answers synchronously, while `ScanAsync` reports through the `Scanned` event.
            Assert.True(led.Scan());
            bool found = false;
            var scanned = new ManualResetEvent(false);
            led.Scanned += (s, e) => { found = e.Found; scanned.Set(); };
            led.ScanAsync();
            Assert.True(scanned.WaitOne(5000));
            Assert.True(found);
            // Setting `Address` sends the new address to the sign; `Refresh` and `Scan` then read
            // 7 back from it.
            led.Address = 7;
            ObratecExample.WaitFor(() => sign.Address == 7);
            Assert.Equal(7, sign.Address);
            led.Refresh();
            Assert.True(led.Scan());
            Assert.Equal(7, led.Address);
            Disconnect(led, manager, sign);
        }

        [Fact]
        public void AScanFindsASignThatComesUpAfterAFailedConnect()
        {
            LedManager manager;
            LedDisplay led = Lease(5414, out manager);
            // With nothing listening yet, the connect reports failure.
            Assert.False(Connect(led));
            Sign sign = new Sign(1);
            sign.Start(5414);
            // A later scan still reaches the sign once it listens.
            Assert.True(led.Scan());
            Disconnect(led, manager, sign);
        }

        [Fact]
        public void AClearedLineTakesNewText()
        {
            LedManager manager;
            Sign sign;
            LedDisplay led = Connected(5410, out manager, out sign);
            LedLine line = led.GetLine(1);
            line.Add(new LedString("hello"));
            line.Add(new LedString(" world"));
            Shows(sign, "hello world");
            // `Clear` empties the line, and later strings show alone.
            line.Clear();
            Assert.Equal(0, line.Count);
            line.Add(new LedString("bye"));
            Shows(sign, "bye");
            Disconnect(led, manager, sign);
        }

        [Fact]
        public void ATimeFieldAddedAndRemovedLeavesTheStringsOfTheLine()
        {
            LedManager manager;
            Sign sign;
            LedDisplay led = Connected(5415, out manager, out sign);
            LedLine line = led.GetLine(1);
            LedTime time = new LedTime();
            line.Add(time);
            line.Add(new LedString("hello"));
            // Removing the time field must leave the strings around it in place and in order.
            line.Remove(time);
            line.Add(new LedString(" world"));
            Shows(sign, "hello world");
            Disconnect(led, manager, sign);
        }

        [Fact]
        public void AnAddressAboveNineIsReadBack()
        {
            LedManager manager;
            Sign sign;
            LedDisplay led = Connected(5411, out manager, out sign);
            // The sign answers its address in hex: 16 is "10".
            led.Address = 16;
            ObratecExample.WaitFor(() => sign.Address == 16);
            led.Refresh();
            Assert.True(led.Scan());
            Assert.Equal(16, led.Address);
            Disconnect(led, manager, sign);
        }

        [Fact]
        public void ALineTakesMoreStringsThanThereAreFileLabels()
        {
            LedManager manager;
            LedDisplay led = Lease(5412, out manager);
            LedLine line = led.GetLine(1);
            // A line holds 100 strings even with no sign connected.
            for (int i = 0; i < 100; i++)
                line.Add(new LedString("x"));
            Assert.Equal(100, line.Count);
            manager.Remove("front");
        }

        [Fact]
        public void TextIsSentAgainWhenTheSignComesBack()
        {
            LedManager manager;
            Sign sign;
            LedDisplay led = Connected(5405, out manager, out sign);
            LedString text = new LedString("before");
            led.GetLine(1).Add(text);
            Shows(sign, "before");
            sign.Stop();
            // The text changes while the sign is gone.
            text.Text = "after!";
            Thread.Sleep(1000);
            Sign back = new Sign(1);
            back.Start(5405);
            // A new sign on the same port must show the latest text within 15 seconds, not
            // "before".
            ObratecExample.WaitFor(() => ObratecExample.Shown(back) == "after!", 15000);
            Assert.Equal("after!", ObratecExample.Shown(back));
            Disconnect(led, manager, back);
        }

        // Raises "Disconn" as a failed Send or Read does.
        class LosingConnection : LedNetworkConnection
        {
            public LosingConnection(int port) : base("127.0.0.1", port) { }
            /// <summary>
            /// `RaiseConnectionEvent` is protected, so this subclass makes it callable from the
            /// test.
            /// </summary>
            public void Lose() { RaiseConnectionEvent(new LedConnEventArgs("Disconn")); }
        }

        [Fact]
        public void AClosedConnectionStartsNoRecovery()
        {
            Sign sign = new Sign(1);
            sign.Start(5413);
            var connection = new LosingConnection(5413);
            var reconnected = new ManualResetEvent(false);
            connection.ConnectionChanged += (s, e) => { if (e.EventType == "Reconn") reconnected.Set(); };
            Assert.True(connection.Open());
            // The link is closed before the loss is raised; no "Reconn" may follow within two
            // seconds.
            connection.Close();
            connection.Lose();
            Assert.False(reconnected.WaitOne(2000));
            sign.Stop();
        }

        // A sign on the port that takes one command and then does what the action says.
        static TcpListener Answering(int port, Action<TcpListener, NetworkStream> action)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            // The thread accepts a single client and reads up to 16 bytes as its command before
            // running the action. It is a background thread, so a listener that never gets a
            // client does not keep the process alive.
            new Thread(() => { using (var c = listener.AcceptTcpClient()) { c.GetStream().Read(new byte[16], 0, 16); action(listener, c.GetStream()); } }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void AReplyLaterThanTheReceiveTimeoutIsRead()
        {
            // The reply bytes 65 and 4 come after 300 ms; the last sleep keeps the socket open
            // while they are read.
            TcpListener listener = Answering(5417, (l, s) => { Thread.Sleep(300); s.Write(new byte[] { 65, 4 }, 0, 2); Thread.Sleep(300); });
            var connection = new LedNetworkConnection("127.0.0.1", 5417);
            // `Read` sends the command list and returns the reply bytes as boxed bytes in an
            // `ArrayList`.
            Assert.Equal(new object[] { (byte)65, (byte)4 }, connection.Read(new ArrayList { (byte)1 }).ToArray());
            connection.Close();
            listener.Stop();
        }

        [Fact]
        public void ASignThatHangsUpIsLostAndFoundOnlyWhenItListensAgain()
        {
            // Stopping the listener leaves the command unanswered and the port refusing new
            // connections.
            Answering(5416, (l, s) => l.Stop());
            var connection = new LedNetworkConnection("127.0.0.1", 5416);
            ManualResetEvent lost = new ManualResetEvent(false), back = new ManualResetEvent(false);
            connection.ConnectionChanged += (s, e) => { if (e.EventType == "Disconn") lost.Set(); else back.Set(); };
            // The failed read returns no bytes and raises "Disconn" before it returns, as the zero
            // wait on the next line requires.
            Assert.Empty(connection.Read(new ArrayList { (byte)1 }));
            Assert.True(lost.WaitOne(0));
            // The port refuses: recovery goes on and reports nothing.
            Assert.False(back.WaitOne(1000));
            Assert.True(connection.Recovering);
            TcpListener listener = new TcpListener(IPAddress.Loopback, 5416);
            listener.Start();
            // Once the port listens again, recovery reports success within five seconds.
            Assert.True(back.WaitOne(5000));
            connection.Close();
            listener.Stop();
        }

        [Fact]
        public void SerialSignTakesItsSettingsFromXml()
        {
            string xml = "<SerialSettings><CommPort>/tmp/no-such-led-port</CommPort><CommBaudRate>19200</CommBaudRate>"
                + "<CommParity>Even</CommParity><CommDataBits>7</CommDataBits><CommStopBits>Two</CommStopBits></SerialSettings>";
            SerialSettings settings = SerialSettings.LoadFromXML(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
            // The serial connection is built from the settings, and the display's `CommSettings`
            // then show the XML's baud rate and stop bits.
            LedSerialConnection connection = ObratecExample.SerialConnection(settings);
            LedManager manager = new LedManager();
            manager.Create("side", 2, "", connection);
            LedDisplay led = manager.Lease("side");
            Assert.Equal(LedDisplay.ConnectMode.Serial, led.ConnectionMode);
            Assert.Equal(19200, led.CommSettings.CommBaudRate);
            Assert.Equal(System.IO.Ports.StopBits.Two, led.CommSettings.CommStopBits);
            // No port of that name: the line stays unconnected and says so.
            Assert.False(Connect(led));
            Assert.False(connection.Open());
            // A failed open leaves a non-empty `Error`.
            Assert.NotEqual("", connection.Error);
            manager.Remove("side");
        }

        [Fact]
        public void ReleasedCopiesAreHandedOutAgainInTurn()
        {
            LedManager manager;
            LedDisplay led = Lease(5407, out manager);
            var copies = new List<LedLine>();
            for (int i = 0; i < 4; i++)
                copies.Add(led.GetLine(1));
            Assert.Equal(new[] { 1, 2, 3, 4 }, copies.ConvertAll(l => l.Index));
            Assert.Throws<ArgumentException>(() => led.GetLine(1));
            copies[1].Release();
            // A released index is handed out again.
            Assert.Equal(2, led.GetLine(1).Index);
            copies[3].Release();
            copies[0].Release();
            // Releasing 4 and then 1 gives 4 and then 1: copies come back in release order, not
            // lowest index first.
            Assert.Equal(4, led.GetLine(1).Index);
            Assert.Equal(1, led.GetLine(1).Index);
            manager.Remove("front");
        }

        [Fact]
        public void LinesChangedFromTheQueueWhileAnotherIsReleasedDoNotDeadlock()
        {
            Sign sign = new Sign(1);
            sign.Start(5406);
            LedManager manager;
            LedDisplay led = Lease(5406, out manager);
            LedLine released = led.GetLine(1), kept = led.GetLine(1);
            // The Connected handler runs on the queue's thread. While it runs, another thread
            // releases a line and waits for the queue; then the handler changes a line itself.
            Thread releaser = new Thread(released.Release) { IsBackground = true };
            led.Connected += (s, e) => { releaser.Start(); Thread.Sleep(300); kept.Add(new LedString("ready")); };
            Assert.True(Connect(led));
            // The release must finish within five seconds, and "ready" must still reach the sign.
            Assert.True(releaser.Join(5000));
            Shows(sign, "ready");
            Disconnect(led, manager, sign);
        }

        [Fact]
        public void NestedSettingChangesReachTheSignAsPaths()
        {
            LedManager manager;
            LedDisplay led = Lease(5408, out manager);
            var paths = new List<string>();
            // The handler receives the dotted path of the changed setting.
            led.PropertyChanged += (s, path, e) => paths.Add(path);
            led.NetSettings.PortNumber = 5409;
            // Setting a value directly or through the path indexer raises the same kind of path,
            // in call order.
            led["NetSettings.IPAddress"] = "127.0.0.2";
            Assert.Equal(new[] { "NetSettings.PortNumber", "NetSettings.IPAddress" }, paths);
            Assert.Equal("127.0.0.2", led.NetSettings.IPAddress);
            // `GetProperty` reads a nested setting by its path.
            Assert.Equal(5409, led.GetProperty("NetSettings.PortNumber").Value);
            manager.Remove("front");
        }
    }
}
