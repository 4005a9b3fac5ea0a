using System;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using GalreRo.RemoteCoreSDK.Viewer.Implementation.IO;

namespace GalreRo.RemoteCoreSDK.Viewer.Implementation
{
    public sealed unsafe partial class ViewerCore : IViewerCore
    {
        private CppSyncVncAuthHandler* m_authHandler;
        private RemoteViewerCore* m_core;
        private CoreEventsAdapter m_coreEventsAdapter;
        private GateStream m_gateStream;
        private CppCoreEventsAdapter* m_cppCoreEventsAdapter;
        private CppLogger* m_logger;

        private void DisposeManagedResources()
        {
            // Managed and native disposal both end in DisposeNativeResources.
            this.DisposeNativeResources();
        }

        [HandleProcessCorruptedStateExceptions]
        protected void Dispose( bool disposing)
        {
            if (disposing)
            {
                this.DisposeManagedResources();
            }
            else
            {
                this.DisposeNativeResources();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        // Methods:

        public void Start(Socket socket, bool sharedFlag)
        {
            // NetworkStream(Socket) does not own the socket, so disposing the stream leaves the
            // socket open. The socket must already be connected or the constructor throws.
            NetworkStream netStream = new NetworkStream(socket);
            this.Start(netStream, sharedFlag);
        }

        public void SetTightSecurityEnabled(bool enabled)
        {            
            Module1.nb(m_core, enabled);            
        }

        // Properties:

        public CoreEventsProvider EventsProvider
        {
            get
            {
                // Always returns the same adapter instance. Subscribe to its events to receive
                // session notifications.
                return m_coreEventsAdapter;
            }
        }
    }
}
