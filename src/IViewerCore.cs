using System;
using System.IO;
using System.Net.Sockets;

namespace GalreRo.RemoteCoreSDK.Viewer
{
    /// <summary>Runs an RFB session on its own thread and reports it through EventsProvider.</summary>
    public interface IViewerCore : IDisposable
    {
        void Start(Socket socket, bool sharedFlag);

        void Start(Stream stream, bool sharedFlag);

        /// <summary>Allows or forbids the Tight security type (allowed by default).</summary>
        void SetTightSecurityEnabled(bool enabled);

        CoreEventsProvider EventsProvider { get; }
    }
}
