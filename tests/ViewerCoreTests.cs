/*
 * Tests ViewerCore against a server played by the test over loopback TCP. Start attaches handlers
 * that record each event as a string, connects the client socket, and starts the core on it.
 * Script alternates: the even steps are bytes the server sends, and the odd steps are bytes the
 * client must send back. Events takes the recorded strings in order, each within five seconds.
 * Dispose tears everything down and fails if any event was left untaken.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using GalreRo.RemoteCoreSDK.Viewer.Implementation;
using Xunit;

namespace GalreRo.RemoteCoreSDK.Viewer.Tests
{
    /// <summary>Runs ViewerCore against an RFB server scripted on 127.0.0.1, in hex.</summary>
    public sealed class ViewerCoreTests : IDisposable
    {
        /// <summary>
        /// This is sent and expected back unchanged as the version exchange.
        /// </summary>
        private const string Rfb38 = "524642203030332e3030380a";
        /// <summary>
        /// It is laid out as ServerInit: width, height, 16 bytes of pixel format, and a
        /// length-prefixed name; the tests assert a 2 x 2 size from it.
        /// </summary>
        private const string ServerInit = "00020002" + "2018000100ff00ff00ff100800000000" + "0000000178";
        private const string Challenge = "000102030405060708090a0b0c0d0e0f";

        private readonly ViewerCore m_core = new ViewerCore();
        /// <summary>
        /// This 2 x 2 buffer receives each Synchronize call from the handlers.
        /// </summary>
        private readonly BitmapBuffer m_buffer = new BitmapBuffer(2, 2);
        /// <summary>
        /// Handlers add from the session thread while the test thread takes, so the collection is
        /// thread-safe.
        /// </summary>
        private readonly BlockingCollection<string> m_events = new BlockingCollection<string>();
        /// <summary>
        /// Port 0 lets the system pick a free port.
        /// </summary>
        private readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Socket m_client = new Socket(SocketType.Stream, ProtocolType.Tcp);
        private NetworkStream m_server;

        [Fact]
        public void RawRectangleBellCutTextAndServerClose()
        {
            // Tight is enabled and the shared flag is false, so ClientInit is 00.
            Start(true, false, null, Rfb38);
            // None, SecurityResult, ClientInit, ServerInit, SetPixelFormat, SetEncodings, full request.
            Script("0101", "01", "00000000", "00", ServerInit, "00000000" + "2018000100ff00ff00ff100800000000"
                + "0200000200000000ffffff21" + "03000000000000020002");
            // A Raw rectangle 1 x 2 at (1, 0), Bell, ServerCutText "hi"; an incremental request.
            Script("00000001" + "0001000000010002" + "00000000" + "0102030004050600" + "02" + "03000000000000026869",
                "03010000000000020002");
            // Closing the server's end makes the client's next read end the session with "The
            // server closed the connection".
            m_server.Close();
            Events("Connected", "Size 2x2", "Established", "Update {X=1,Y=0,Width=1,Height=2}",
                "Bell", "CutText hi", "Disconnected The server closed the connection");
            // The pixels at (1, 0) and (1, 1) sit at byte offsets 4 and 12 of the 2-pixel-wide
            // buffer.
            Assert.Equal(0x00030201, Marshal.ReadInt32(m_buffer.Buffer, 4));
            Assert.Equal(0x00060504, Marshal.ReadInt32(m_buffer.Buffer, 12));
            // The rectangle reaches x = 3 in a 2-wide buffer, and the test expects the copy to be
            // refused.
            Assert.Throws<InvalidOperationException>(() => m_buffer.CopyFrom(m_buffer.Buffer, new Rectangle(1, 1, 2, 1)));
            m_buffer.SetProperties(2, 2, 24);
            // 2 x 2 pixels at 24 come to 12 bytes, three a pixel.
            Assert.Equal(12, m_buffer.Lenght);
            m_buffer.Dispose();
            // After Dispose, SetProperties is expected to throw.
            Assert.Throws<ObjectDisposedException>(() => m_buffer.SetProperties(2, 2, 32));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TightOrVncAuthenticationThenUnknownMessage(bool tightEnabled)
        {
            Start(tightEnabled, true, "secret", Rfb38);
            // The client answers with Tight (16) when it is enabled, and otherwise with VNC
            // authentication (2).
            Script("020210", tightEnabled ? "10" : "02");
            // One tunnel (TGHT NOTUNNEL), then one authentication (STDV VNCAUTH_).
            if (tightEnabled) Script("00000001" + "00000000544748544e4f54554e4e454c", "00000000",
                "00000001" + "0000000253544456564e43415554485f", "00000002");
            // The DES response for "secret".
            Script(Challenge, "ee22539f33a5983ec12f9c2edbc995dd", "00000000", "01", ServerInit);
            // Tight's capability lists: one server message.
            if (tightEnabled) Script("0001000000000000" + "00000001564e43000000000000000000");
            // The session has no case for type 99, so it raises Error and then Disconnected.
            Script("63");
            Events("Connected", "RequestPassword", "Size 2x2", "Established", "Error Unknown message type 99", "Disconnected");
        }

        // RFB 3.3: VNC authentication refused without a reason. 3.7: an empty password, a weak key.
        [Theory]
        [InlineData("524642203030332e3030330a", "wrong", "00000002", "AuthError The server refused the authentication")]
        [InlineData("524642203030332e3030370a", "", "0102", "AuthError The password cannot be used")]
        public void RefusedOrEmptyPasswordGivesAuthError(string version, string password, string security, string error)
        {
            Start(true, true, password, version);
            // Under 3.3 the server states type 2 as four bytes; under 3.7 it offers a list of one.
            // The failing SecurityResult follows the challenge.
            Script(security + Challenge + "00000001");
            Events("Connected", "RequestPassword", error, "Disconnected");
        }

        [Fact]
        public void DisposeEndsRunningSession()
        {
            // An empty version means the server sends nothing, so the session stays blocked on its
            // first read.
            Start(true, true, null, "");
            Events("Connected");
            // Task.Run with a five-second wait turns a hanging Dispose into a failed assertion.
            Assert.True(Task.Run(() => m_core.Dispose()).Wait(5000));
            Events("Disconnected");
        }

        /// <summary>Starts the core; the server sends the version and expects it back.</summary>
        private void Start(bool tightEnabled, bool sharedFlag, string password, string version)
        {
            CoreEventsProvider events = m_core.EventsProvider;
            events.Connected += (sender, e) => Add(sender, "Connected");
            events.RequestPassword += (sender, e) => { e.Password = password; Add(sender, "RequestPassword"); };
            events.AuthError += (sender, e) => Add(sender, "AuthError " + e.Message);
            events.Error += (sender, e) => Add(sender, "Error " + e.Message);
            events.FrameBufferSizeChanged += (sender, e) => Add(sender, "Size " + e.Width + "x" + e.Height);
            events.Established += (sender, e) => Add(sender, "Established");
            // The rectangle is copied into m_buffer before the event is recorded.
            events.FrameBufferUpdatedAdvanced += (sender, e) => { e.Synchronizer.Synchronize(m_buffer); Add(sender, "Update " + e.Rectangle); };
            events.Bell += (sender, e) => Add(sender, "Bell");
            events.CutText += (sender, e) => Add(sender, "CutText " + e.Text);
            events.Disconnected += (sender, e) => Add(sender, "Disconnected " + e.Message);
            m_listener.Start();
            m_client.Connect(m_listener.LocalEndpoint);
            m_server = m_listener.AcceptTcpClient().GetStream();
            // A client that sends too few bytes fails the test after five seconds instead of
            // hanging it.
            m_server.ReadTimeout = 5000;
            // This is set before Start, so the handshake sees it.
            m_core.SetTightSecurityEnabled(tightEnabled);
            m_core.Start(m_client, sharedFlag);
            // The server sends the version, then expects the same bytes back.
            Script(version, version);
        }

        private void Add(object sender, string name)
        {
            // An event from any sender other than m_core is recorded as "wrong sender", which
            // fails the next Events check.
            m_events.Add(sender == m_core ? name : "wrong sender");
        }

        /// <summary>Takes the next events, each starting with the text given.</summary>
        private void Events(params string[] expected)
        {
            foreach (string name in expected)
            {
                string actual;
                Assert.True(m_events.TryTake(out actual, 5000), name);
                // StartsWith lets "Disconnected" match "Disconnected The server closed the
                // connection".
                Assert.StartsWith(name, actual);
            }
        }

        /// <summary>Sends the first step, expects the client to send the second, and so on.</summary>
        private void Script(params string[] steps)
        {
            for (int i = 0; i < steps.Length; i++)
            {
                byte[] data = Hex(steps[i]);
                // Even steps are written to the client; odd steps are read back with the same byte
                // count and compared as lowercase hex.
                if (i % 2 == 0) m_server.Write(data, 0, data.Length);
                else Assert.Equal(steps[i], string.Concat(new BinaryReader(m_server).ReadBytes(data.Length).Select(b => b.ToString("x2"))));
            }
        }

        private static byte[] Hex(string hex)
        {
            // Every two hex characters become one byte, so "0a0b" gives 10 and 11.
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
        }

        public void Dispose()
        {
            m_client.Close();
            m_listener.Stop();
            m_core.Dispose();
            // This fails any test that left events untaken.
            Assert.Empty(m_events);
        }
    }
}
