/*
 * Holds a native frame buffer pointer and a rectangle, and on Synchronize copies that region of
 * the frame buffer's memory into a bitmap buffer.
 */
using System;
using System.Drawing;

namespace GalreRo.RemoteCoreSDK.Viewer.Implementation
{
    unsafe class FrameBufferSynchronizer : IFrameBufferSynchronizer
    {
        /// <summary>
        ///  Constructor
        /// </summary>
        public FrameBufferSynchronizer(FrameBuffer* remoteFrameBuffer, Rectangle* rectangle)
        {
            m_fb = remoteFrameBuffer;
            // Copied by value now; the frame buffer is read only later.
            m_rectangle = *rectangle;
        }

        public void Synchronize(IBitmapBuffer bitmapBuffer)
        {
            bitmapBuffer.CopyFrom((IntPtr)m_fb->m_buffer, m_rectangle);
        }

        private FrameBuffer* m_fb;
        private Rectangle m_rectangle;
    }
}
