/*
 * Runs an RFB viewer session on a background thread over a GateStream. Run raises Connected, does
 * the handshake, then reads server messages until an exception ends the loop; Disconnected is
 * raised last. Create allocates the struct in unmanaged memory. The session thread writes the
 * embedded frame buffer, so Free joins that thread before freeing the buffer. Events and password
 * requests go out through the adapter pointer. All protocol integers are read big-endian.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using GalreRo.RemoteCoreSDK.Viewer.Implementation.IO;

namespace GalreRo.RemoteCoreSDK.Viewer.Implementation
{
    /// <summary>The core's native side: runs the RFB session on its own thread.</summary>
    internal unsafe struct RemoteViewerCore
    {
        /// <summary>
        /// Module1.nb sets this; the Handshake reads it when it picks a security type.
        /// </summary>
        internal bool m_tightSecurityEnabled;
        /// <summary>
        /// The frame buffer is embedded by value and has no memory until the first SetSize.
        /// </summary>
        private FrameBuffer m_frameBuffer;
        /// <summary>
        /// The handle keeps the Thread reachable from unmanaged memory, so Free can join it.
        /// </summary>
        private GCHandle m_thread;
        /// <summary>
        /// Free releases none of these three pointers.
        /// </summary>
        private CppCoreEventsAdapter* m_events;
        private CppSyncVncAuthHandler* m_authHandler;
        private CppLogger* m_logger;

        public static RemoteViewerCore* Create(CppCoreEventsAdapter* events, CppSyncVncAuthHandler* authHandler, CppLogger* logger)
        {
            // Tight security starts enabled; every other field starts at its default.
            RemoteViewerCore* core = (RemoteViewerCore*)Marshal.AllocHGlobal(sizeof(RemoteViewerCore));
            *core = new RemoteViewerCore { m_tightSecurityEnabled = true, m_events = events, m_authHandler = authHandler, m_logger = logger };
            return core;
        }

        public static void Start(RemoteViewerCore* core, GateStream stream, bool sharedFlag)
        {
            // A background thread does not keep the process alive after the main thread returns.
            Thread thread = new Thread(() => core->Run(stream, sharedFlag)) { IsBackground = true };
            core->m_thread = GCHandle.Alloc(thread);
            thread.Start();
        }

        /// <summary>Waits for the session's thread, whose gate must be closed, and frees the core.</summary>
        public static void Free(RemoteViewerCore* core)
        {
            // The handle is allocated only if Start ran; Join blocks until Run has returned.
            if (core->m_thread.IsAllocated)
            {
                ((Thread)core->m_thread.Target).Join();
                core->m_thread.Free();
            }
            // The frame buffer is freed only after the thread is done, since Run writes into it.
            core->m_frameBuffer.Free();
            Marshal.FreeHGlobal((IntPtr)core);
        }

        private void Run(GateStream stream, bool sharedFlag)
        {
            string message;
            try
            {
                // Connected is raised before any byte is read.
                m_events->OnConnected();
                Handshake(stream, sharedFlag);
                while (true) ReadMessage(stream);
            }
            catch (Exception e)
            {
                // Every exception ends the session. End of stream and a closed gate raise only
                // Disconnected, with the exception's message.
                message = e.Message;
                if (e is AuthenticationException) m_events->OnAuthError(message);
                else if (e is InvalidDataException) m_events->OnError(message);
            }
            m_logger->Log("Session ended: " + message);
            m_events->OnDisconnected(message);
        }

        private void Handshake(GateStream stream, bool sharedFlag)
        {
            // The version message is 12 bytes, as in "RFB 003.008\n". Characters 4 to 6 are the
            // major number and 8 to 10 the minor.
            string server = Encoding.ASCII.GetString(stream.Read(12));
            int minor = int.Parse(server.Substring(8, 3));
            // For example, 3.8 or a higher major gives 8, 3.7 gives 7, and 3.5 gives 3.
            int version = int.Parse(server.Substring(4, 3)) > 3 || minor >= 8 ? 8 : minor == 7 ? 7 : 3;
            stream.Write(Encoding.ASCII.GetBytes("RFB 003.00" + version + "\n"));
            // 3.3: the server picks the type; 3.7 and 3.8: the client picks one from the server's list.
            byte[] types = version == 3 ? null : stream.Read(stream.Read(1)[0]);
            // Tight (16) wins when it is enabled and offered. Otherwise the first 1 (None) or 2
            // (VNC authentication) in the list is taken, and Array.Find yields 0 when there is
            // neither.
            int type = types == null ? ReadInt32(stream)
                : m_tightSecurityEnabled && Array.IndexOf(types, (byte)16) >= 0 ? 16
                : Array.Find(types, t => t == 1 || t == 2);
            // When the 3.3 type is 0 or the list is empty, the server follows with a reason
            // string, which becomes the error message.
            if (types == null ? type == 0 : types.Length == 0) throw new InvalidDataException(ReadString(stream));
            if (type == 0) throw new InvalidDataException("The server offers no security type that the viewer supports");
            // Only 3.7 and 3.8 send the chosen type back.
            if (types != null) stream.Write((byte)type);
            bool tight = type == 16;
            // After this, type is the inner choice of Tight: 1 or 2.
            if (tight) type = TightSecurity(stream);
            if (type == 2) stream.Write(m_authHandler->GetResponse(m_events, stream.Read(16)));
            // 3.3 and 3.7 send no SecurityResult after None, and no reason after a failure.
            if ((tight || version == 8 || type == 2) && ReadInt32(stream) != 0)
            {
                throw new AuthenticationException(tight || version == 8 ? ReadString(stream) : "The server refused the authentication");
            }
            // ClientInit: one byte, 1 if the desktop is to be shared.
            stream.Write(sharedFlag ? (byte)1 : (byte)0);
            int width = ReadU16(stream);
            int height = ReadU16(stream);
            // This skips the server's 16-byte pixel format; the name string is read and dropped.
            stream.Read(16);
            ReadString(stream);
            // Tight: numbers of server messages, client messages and encodings, padding, capabilities.
            if (tight) stream.Read(16 * (ReadU16(stream) + ReadU16(stream) + ReadU16(stream)) + 2);
            // The buffer is sized before the size event, so a handler that synchronizes later
            // finds memory of that size.
            m_frameBuffer.SetSize(width, height);
            m_events->OnFrameBufferSizeChanged(width, height);
            m_events->OnEstablished();
            // SetPixelFormat: 32 bpp, depth 24, true colour, maxima 255, shifts 16, 8, 0.
            stream.Write(0, 0, 0, 0, 32, 24, 0, 1, 0, 255, 0, 255, 0, 255, 16, 8, 0, 0, 0, 0);
            // SetEncodings: Raw (0) and DesktopSize (-223).
            stream.Write(2, 0, 0, 2, 0, 0, 0, 0, 0xFF, 0xFF, 0xFF, 0x21);
            // The first request is not incremental, so the server sends the whole screen.
            RequestUpdate(stream, 0);
        }

        /// <summary>Declines tunnelling, picks VNC authentication (2) or none (1).</summary>
        private int TightSecurity(GateStream stream)
        {
            // Each tunnel capability is 16 bytes.
            int tunnels = ReadInt32(stream);
            stream.Read(tunnels * 16);
            // A reply of 0 declines tunnelling; it is sent only when tunnels were offered.
            if (tunnels != 0) stream.Write(0, 0, 0, 0);
            int count = ReadInt32(stream);
            int code = 0;
            for (int i = 0; i < count; i++)
            {
                // Each capability is a 4-byte code and 12 more bytes; the first code that is 1 or
                // 2 is kept.
                int offered = ReadInt32(stream);
                stream.Read(12);
                if (code == 0 && (offered == 1 || offered == 2)) code = offered;
            }
            // With no authentication listed, nothing is sent and None (1) is used; the
            // SecurityResult is still read.
            if (count == 0) return 1;
            if (code == 0) throw new InvalidDataException("The server offers no security type that the viewer supports");
            // The chosen code goes back as a 4-byte big-endian integer.
            stream.Write(0, 0, 0, (byte)code);
            return code;
        }

        private void ReadMessage(GateStream stream)
        {
            int type = stream.Read(1)[0];
            switch (type)
            {
                case 0:
                    ReadUpdate(stream);
                    // Each update is answered by an incremental request, which keeps updates
                    // flowing.
                    RequestUpdate(stream, 1);
                    break;
                case 1:
                    // SetColourMapEntries: padding, first colour, count, 6 bytes a colour.
                    stream.Read(3);
                    stream.Read(ReadU16(stream) * 6);
                    break;
                case 2:
                    m_events->OnBell();
                    break;
                case 3:
                    stream.Read(3);
                    // The text is copied into unmanaged storage for the event and freed after the
                    // handlers return.
                    StringStorage text = new StringStorage();
                    text.Set(ReadString(stream));
                    m_events->OnCutText(&text);
                    text.Free();
                    break;
                default:
                    // This exception surfaces as the Error event, then Disconnected.
                    throw new InvalidDataException("Unknown message type " + type);
            }
        }

        private void ReadUpdate(GateStream stream)
        {
            // This one byte is padding.
            stream.Read(1);
            for (int count = ReadU16(stream); count > 0; count--)
            {
                // The fields come as x, y, width and height.
                Rectangle rectangle = new Rectangle(ReadU16(stream), ReadU16(stream), ReadU16(stream), ReadU16(stream));
                int encoding = ReadInt32(stream);
                if (encoding == -223)
                {
                    // DesktopSize carries no pixels; SetSize frees the old memory, so earlier
                    // contents are lost.
                    m_frameBuffer.SetSize(rectangle.Width, rectangle.Height);
                    m_events->OnFrameBufferSizeChanged(rectangle.Width, rectangle.Height);
                    continue;
                }
                if (encoding != 0) throw new InvalidDataException("Unsupported encoding " + encoding);
                // Raw sends width * 4 bytes per row, top row first.
                int rowLength = rectangle.Width * 4;
                for (int y = rectangle.Top; y < rectangle.Bottom; y++)
                {
                    // In a 2-pixel-wide buffer, a rectangle at (1, 0) writes row 0 at byte 4 and
                    // row 1 at byte (1 * 2 + 1) * 4 = 12.
                    Marshal.Copy(stream.Read(rowLength), 0, (IntPtr)(m_frameBuffer.m_buffer + (y * m_frameBuffer.m_width + rectangle.Left) * 4), rowLength);
                }
                // The frame buffer pointer is handed over only for the event call.
                fixed (FrameBuffer* frameBuffer = &m_frameBuffer) m_events->OnFrameBufferUpdated(frameBuffer, rectangle);
            }
        }

        private void RequestUpdate(GateStream stream, byte incremental)
        {
            int width = m_frameBuffer.m_width;
            int height = m_frameBuffer.m_height;
            // FramebufferUpdateRequest: type 3, the flag, x and y of 0, then width and height as
            // 16-bit big-endian. For 2 x 2 this is 03 flag 0000 0000 0002 0002.
            stream.Write(3, incremental, 0, 0, 0, 0, (byte)(width >> 8), (byte)width, (byte)(height >> 8), (byte)height);
        }

        private static int ReadU16(GateStream stream)
        {
            byte[] data = stream.Read(2);
            return data[0] << 8 | data[1];
        }

        private static int ReadInt32(GateStream stream)
        {
            byte[] data = stream.Read(4);
            // As a signed value, bytes FF FF FF 21 read as -223.
            return data[0] << 24 | data[1] << 16 | data[2] << 8 | data[3];
        }

        private static string ReadString(GateStream stream)
        {
            // A 4-byte length comes first, then that many Latin-1 bytes.
            return Encoding.GetEncoding("iso-8859-1").GetString(stream.Read(ReadInt32(stream)));
        }
    }
}
