/*
 * Carries the frame buffer's new size in pixels, taken from ServerInit or from a DesktopSize
 * rectangle.
 */
using System;

namespace GalreRo.RemoteCoreSDK.Viewer
{
    public class FrameBufferSizeChangedEventArgs : EventArgs
    {
        public FrameBufferSizeChangedEventArgs(int width, int height)
        {
            Width = width;
            Height = height;
        }

        // Properties:

        public int Width { get; }

        public int Height { get; }
    }
}
