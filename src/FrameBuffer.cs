using System;
using System.Runtime.InteropServices;

namespace GalreRo.RemoteCoreSDK.Viewer.Implementation
{
    /// <summary>The core's frame buffer: 4 bytes a pixel as in Format32bppRgb, row by row.</summary>
    internal unsafe struct FrameBuffer
    {
        internal int m_width;
        internal int m_height;
        internal byte* m_buffer;

        public void SetSize(int width, int height)
        {
            Free();
            m_width = width;
            m_height = height;
            m_buffer = (byte*)Marshal.AllocHGlobal(width * height * 4);
        }

        public void Free()
        {
            Marshal.FreeHGlobal((IntPtr)m_buffer);
            m_buffer = null;
        }
    }
}
