namespace GalreRo.RemoteCoreSDK.Viewer
{
    public interface IFrameBufferSynchronizer
    {
        /// <summary>Copies the rectangle into a buffer of the frame buffer's size.</summary>
        void Synchronize(IBitmapBuffer bitmapBuffer);
    }
}
