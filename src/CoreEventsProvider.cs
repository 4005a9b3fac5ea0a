/*
 * Declares the session's events. The sender is the ViewerCore, and each handler runs on the
 * session's thread. While a handler runs, the session reads nothing more from the server.
 * Connected comes first and Disconnected last, with AuthError or Error just before it when the
 * exception is of those kinds.
 */
using System;

namespace GalreRo.RemoteCoreSDK.Viewer
{
    /// <summary>The events of a viewer session, raised on the session's thread.</summary>
    public abstract class CoreEventsProvider
    {
        public abstract event EventHandler Bell;

        public abstract event EventHandler<CutTextEventArgs> CutText;

        public abstract event EventHandler Established;

        public abstract event EventHandler Connected;

        public abstract event EventHandler<DisconnectedEventArgs> Disconnected;

        public abstract event EventHandler<AuthErrorEventArgs> AuthError;

        public abstract event EventHandler<ErrorEventArgs> Error;

        public abstract event EventHandler<FrameBufferUpdatedEventArgs> FrameBufferUpdated;

        public abstract event EventHandler<FrameBufferUpdatedAdvancedEventArgs> FrameBufferUpdatedAdvanced;

        public abstract event EventHandler<FrameBufferSizeChangedEventArgs> FrameBufferSizeChanged;

        public abstract event EventHandler<RequestPasswordEventArgs> RequestPassword;
    }
}
