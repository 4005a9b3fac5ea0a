using System.Drawing;

namespace GalreRo.RemoteCoreSDK.Viewer
{
    /// <summary>Carries the updated rectangle and the synchronizer that copies it.</summary>
    public class FrameBufferUpdatedAdvancedEventArgs : FrameBufferUpdatedEventArgs
    {
        public FrameBufferUpdatedAdvancedEventArgs(Rectangle rectangle, IFrameBufferSynchronizer synchronizer)
            : base(rectangle)
        {
            Synchronizer = synchronizer;
        }

        // Properties:

        public IFrameBufferSynchronizer Synchronizer { get; }
    }
}
