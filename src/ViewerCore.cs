/*
 * Wraps a native remote viewer core. The constructor builds a managed events adapter, a native
 * events adapter bound to this object, and raw memory for an auth handler and a logger, then
 * creates the core from those three pointers. Start wraps the given stream, or a NetworkStream
 * over a socket, in a GateStream and hands it to the core. Disposing closes the gate, frees the
 * core and then frees the helpers it was given.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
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

        public ViewerCore()
        {
            m_coreEventsAdapter = new CoreEventsAdapter();
            m_cppCoreEventsAdapter = CppCoreEventsAdapter.Create(this);
            // Raw unmanaged memory sized for the struct; released in DisposeNativeResources.
            m_authHandler = (CppSyncVncAuthHandler*)Marshal.AllocHGlobal(sizeof(CppSyncVncAuthHandler));
            m_logger = (CppLogger*)Marshal.AllocHGlobal(sizeof(CppLogger));
            // Must run last, because the core receives the three native pointers built above.
            m_core = RemoteViewerCore.Create(m_cppCoreEventsAdapter, m_authHandler, m_logger);
        }

        /// <summary>Starts the session on the core's thread; returns at once.</summary>
        public void Start(Stream stream, bool sharedFlag)
        {
            m_gateStream = new GateStream(stream);
            RemoteViewerCore.Start(m_core, m_gateStream, sharedFlag);
        }

        /// <summary>Closes the gate, waits for the core's thread and frees the native side.</summary>
        private void DisposeNativeResources()
        {
            // A null core means disposal already ran, so repeated Dispose calls return here and
            // nothing is freed twice.
            if (m_core == null) return;
            m_gateStream?.Close();
            RemoteViewerCore.Free(m_core);
            // The helpers are freed only after the core, because the core was created holding
            // pointers to them.
            Marshal.FreeHGlobal((IntPtr)m_authHandler);
            Marshal.FreeHGlobal((IntPtr)m_logger);
            CppCoreEventsAdapter.Free(m_cppCoreEventsAdapter);
            m_core = null;
        }

        private void DisposeManagedResources()
        {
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
            // Created without socket ownership, so closing this stream leaves the socket itself
            // open.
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
                return m_coreEventsAdapter;
            }
        }
    }
}
