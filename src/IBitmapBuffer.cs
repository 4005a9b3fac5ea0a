using System;
using System.Drawing;

namespace GalreRo.RemoteCoreSDK.Viewer
{
    /// <summary>Pixel memory that a caller fills from the frame buffer.</summary>
    public interface IBitmapBuffer : IDisposable
    {
        void CopyFrom(IntPtr source, Rectangle rectangle);
    }
}
