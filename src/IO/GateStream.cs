using System;
using System.IO;
using System.Threading;

namespace GalreRo.RemoteCoreSDK.Viewer.Implementation.IO
{
    /// <summary>The core's way to the stream; closing the gate ends a waiting read, not the stream.</summary>
    internal sealed class GateStream
    {
        public GateStream(Stream stream)
        {
            m_stream = stream;
        }

        private Stream m_stream;
        private ManualResetEvent m_closed = new ManualResetEvent(false);

        /// <summary>Reads exactly count bytes; throws at the stream's end or the gate's closing.</summary>
        public byte[] Read(int count)
        {
            byte[] data = new byte[count];
            for (int offset = 0, read; offset < count; offset += read)
            {
                IAsyncResult result = m_stream.BeginRead(data, offset, count - offset, null, null);
                if (WaitHandle.WaitAny(new[] { result.AsyncWaitHandle, m_closed }) == 1) throw new IOException("The gate is closed");
                read = m_stream.EndRead(result);
                if (read == 0) throw new EndOfStreamException("The server closed the connection");
            }
            return data;
        }

        public void Write(params byte[] data)
        {
            m_stream.Write(data, 0, data.Length);
        }

        public void Close()
        {
            m_closed.Set();
        }
    }
}
