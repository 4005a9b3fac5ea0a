/*
 * Connects to the host and port given, runs one viewer session on the socket, and saves the screen
 * as a PNG. The handlers are attached before Start, so no event is missed. The size event sizes
 * the BitmapBuffer. Each advanced update copies its rectangle into that buffer and adds the
 * rectangle's area to a running total. The main thread sleeps on the event until that total
 * reaches the screen's area, or until the session disconnects. It then makes the fourth byte of
 * each pixel opaque, writes the file, and disposes the core after Enter.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using GalreRo.RemoteCoreSDK.Viewer;
using GalreRo.RemoteCoreSDK.Viewer.Implementation;

/// <summary>Arguments: host, port, PNG path, password (optional).</summary>
static class Program
{
    static void Main(string[] args)
    {
        Socket socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
        // args[0] is the host and args[1] the port; a missing or non-numeric port throws before
        // any session starts.
        socket.Connect(args[0], int.Parse(args[1]));
        BitmapBuffer buffer = new BitmapBuffer();
        ManualResetEvent updated = new ManualResetEvent(false);
        int covered = 0;
        ViewerCore core = new ViewerCore();
        CoreEventsProvider events = core.EventsProvider;
        events.Connected += (sender, e) => Console.WriteLine("Connected");
        // Without a fourth argument the password is empty.
        events.RequestPassword += (sender, e) => { Console.WriteLine("RequestPassword"); e.Password = args.Length > 3 ? args[3] : ""; };
        events.AuthError += (sender, e) => Console.WriteLine("AuthError: " + e.Message);
        events.Error += (sender, e) => Console.WriteLine("Error: " + e.Message);
        events.Established += (sender, e) => Console.WriteLine("Established");
        events.FrameBufferSizeChanged += (sender, e) =>
        {
            Console.WriteLine("FrameBufferSizeChanged: " + e.Width + "x" + e.Height);
            // The size event comes before any update from the handshake, so the buffer is sized
            // before the first Synchronize.
            buffer.SetProperties(e.Width, e.Height, PixelFormat.Format32bppRgb);
        };
        events.FrameBufferUpdated += (sender, e) => Console.WriteLine("FrameBufferUpdated: " + e.Rectangle);
        events.FrameBufferUpdatedAdvanced += (sender, e) =>
        {
            // The handler runs on the session's thread, so the copy is done before the session
            // reads its next rectangle.
            e.Synchronizer.Synchronize(buffer);
            // Saved once the rectangles cover the whole screen.
            covered += e.Rectangle.Width * e.Rectangle.Height;
            // For example, a 1024 x 768 screen is saved once the rectangle areas add up to 786432.
            if (covered >= buffer.Width * buffer.Height) updated.Set();
        };
        events.Bell += (sender, e) => Console.WriteLine("Bell");
        events.CutText += (sender, e) => Console.WriteLine("CutText: " + e.Text);
        // Setting the event here too wakes the main thread when the session ends before the screen
        // is covered.
        events.Disconnected += (sender, e) => { Console.WriteLine("Disconnected: " + e.Message); updated.Set(); };
        // true is sent as the shared flag of ClientInit.
        core.Start(socket, true);
        updated.WaitOne();
        if (buffer.IsChanged)
        {
            // Mono's libgdiplus saves the unused fourth byte as alpha, so it is made opaque first.
            for (int i = 3; i < buffer.Lenght; i += 4) Marshal.WriteByte(buffer.Buffer, i, 255);
            // The stride is width * 4, matching the 4 bytes a pixel of the buffer.
            new Bitmap(buffer.Width, buffer.Height, buffer.Width * 4, PixelFormat.Format32bppRgb, buffer.Buffer).Save(args[2], ImageFormat.Png);
            Console.WriteLine("Saved " + args[2] + "; Enter stops");
            Console.ReadLine();
        }
        core.Dispose();
    }
}
