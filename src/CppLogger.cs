using System.Diagnostics;

namespace GalreRo.RemoteCoreSDK.Viewer.Implementation
{
    /// <summary>The core's logger: one line a message to System.Diagnostics.Trace.</summary>
    internal struct CppLogger
    {
        public void Log(string message)
        {
            Trace.WriteLine(message, "ViewerCore");
        }
    }
}
