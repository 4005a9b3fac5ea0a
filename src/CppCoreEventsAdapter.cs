/*
 * Bridges the session's unmanaged side to managed events. Create places the struct in unmanaged
 * memory and holds the ViewerCore through a GCHandle. Each On method builds event arguments and
 * calls the matching raise_ method of the CoreEventsAdapter that the ViewerCore exposes as
 * EventsProvider. OnRequestPassword returns the password a handler set. Free must be called once,
 * after the last event, since it releases both the handle and the memory.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace GalreRo.RemoteCoreSDK.Viewer.Implementation
{
    /// <summary>Hands the core's events on to CoreEventsAdapter, with the ViewerCore as sender.</summary>
    internal unsafe struct CppCoreEventsAdapter
    {
        private GCHandle m_viewer;

        public static CppCoreEventsAdapter* Create(ViewerCore viewer)
        {
            // The struct lives outside the garbage-collected heap, so the pointer stays valid for
            // as long as the session keeps it.
            CppCoreEventsAdapter* result = (CppCoreEventsAdapter*)Marshal.AllocHGlobal(sizeof(CppCoreEventsAdapter));
            // The normal handle keeps the ViewerCore reachable while only unmanaged memory refers
            // to it.
            result->m_viewer = GCHandle.Alloc(viewer);
            return result;
        }

        public static void Free(CppCoreEventsAdapter* adapter)
        {
            // The handle is released before the memory that holds it.
            adapter->m_viewer.Free();
            Marshal.FreeHGlobal((IntPtr)adapter);
        }

        public void OnConnected()
        {
            Adapter.raise_Connected(m_viewer.Target, EventArgs.Empty);
        }

        public void OnEstablished()
        {
            Adapter.raise_Established(m_viewer.Target, EventArgs.Empty);
        }

        public void OnBell()
        {
            Adapter.raise_Bell(m_viewer.Target, EventArgs.Empty);
        }

        public void OnCutText(StringStorage* text)
        {
            // The text is copied into a managed string here, since the caller frees the storage
            // once this returns.
            Adapter.raise_CutText(m_viewer.Target, new CutTextEventArgs(StringHelper.ToManagedString(text)));
        }

        public void OnFrameBufferSizeChanged(int width, int height)
        {
            Adapter.raise_FrameBufferSizeChanged(m_viewer.Target, new FrameBufferSizeChangedEventArgs(width, height));
        }

        public void OnFrameBufferUpdated(FrameBuffer* frameBuffer, Rectangle rectangle)
        {
            // For each rectangle the plain event is raised before the advanced one.
            Adapter.raise_FrameBufferUpdated(m_viewer.Target, new FrameBufferUpdatedEventArgs(rectangle));
            // The synchronizer is given the address of this method's rectangle parameter, which is
            // valid only while this method and its handlers run.
            FrameBufferSynchronizer synchronizer = new FrameBufferSynchronizer(frameBuffer, &rectangle);
            Adapter.raise_FrameBufferUpdatedAdvanced(m_viewer.Target, new FrameBufferUpdatedAdvancedEventArgs(rectangle, synchronizer));
        }

        public string OnRequestPassword()
        {
            RequestPasswordEventArgs args = new RequestPasswordEventArgs();
            Adapter.raise_RequestPassword(m_viewer.Target, args);
            // The result is null when no handler sets Password; the authentication handler then
            // uses an empty string.
            return args.Password;
        }

        public void OnAuthError(string message)
        {
            Adapter.raise_AuthError(m_viewer.Target, new AuthErrorEventArgs(message));
        }

        public void OnError(string message)
        {
            Adapter.raise_Error(m_viewer.Target, new ErrorEventArgs(message));
        }

        public void OnDisconnected(string message)
        {
            Adapter.raise_Disconnected(m_viewer.Target, new DisconnectedEventArgs(message));
        }

        // Properties:

        private CoreEventsAdapter Adapter
        {
            get
            {
                // This property reaches the adapter anew on each call through the handle's target.
                return (CoreEventsAdapter)((ViewerCore)m_viewer.Target).EventsProvider;
            }
        }
    }
}
