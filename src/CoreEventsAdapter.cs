/*
 * Exposes the viewer core's events to managed subscribers and lets other code fire them. Each
 * event of the CoreEventsProvider base is backed by one private delegate field: the event's add
 * and remove accessors change that field, and the matching public raise_ method calls whatever
 * handlers it holds at that moment. Subscribing and raising share nothing but these fields, so an
 * event with no subscribers is silently skipped when raised.
 */
using System;
using System.Drawing;

namespace GalreRo.RemoteCoreSDK.Viewer.Implementation
{
    /// <summary>
    /// Every event follows the same three-part pattern (field, accessors, raise_ method), so a new
    /// event needs all three, or it can be subscribed to but never fires.
    /// </summary>
    internal sealed class CoreEventsAdapter : CoreEventsProvider
    {
        private Bitmap m_update;

        public CoreEventsAdapter()
        {
            m_update = null;
        }

        /// <summary>
        /// Adding the same handler twice makes it run twice per raise; removing a handler that was
        /// never added leaves the field unchanged.
        /// </summary>
        public override event EventHandler Bell
        {
            add { _bell += value; }
            remove { _bell -= value; }
        }

        /// <summary>
        /// Sender and args go to the handlers unchanged, so the caller chooses the sender; with no
        /// subscribers the field is null and the call does nothing.
        /// </summary>
        public void raise_Bell(Object sender, EventArgs args)
        {
            if (_bell != null) _bell(sender, args);
        }

        public override event EventHandler<CutTextEventArgs> CutText
        {
            add { _cutText += value; }
            remove { _cutText -= value; }
        }

        public void raise_CutText(Object sender, CutTextEventArgs args)
        {
            if (_cutText != null) _cutText(sender, args);
        }

        public override event EventHandler Established
        {
            add { _established += value; }
            remove { _established -= value; }
        }

        public void raise_Established(Object sender, EventArgs args)
        {
            if (_established != null) _established(sender, args);
        }

        public override event EventHandler Connected
        {
            add { _connected += value; }
            remove { _connected -= value; }
        }

        public void raise_Connected(Object sender, EventArgs args)
        {
            if (_connected != null) _connected(sender, args);
        }

        public override event EventHandler<DisconnectedEventArgs> Disconnected
        {
            add { _disconnected += value; }
            remove { _disconnected -= value; }
        }

        public void raise_Disconnected(Object sender, DisconnectedEventArgs args)
        {
            if (_disconnected != null) _disconnected(sender, args);
        }

        public override event EventHandler<AuthErrorEventArgs> AuthError
        {
            add { _authError += value; }
            remove { _authError -= value; }
        }

        public void raise_AuthError(Object sender, AuthErrorEventArgs args)
        {
            if (_authError != null) _authError(sender, args);
        }

        public override event EventHandler<ErrorEventArgs> Error
        {
            add { _error += value; }
            remove { _error -= value; }
        }

        public void raise_Error(Object sender, ErrorEventArgs args)
        {
            if (_error != null) _error(sender, args);
        }

        public override event EventHandler<FrameBufferUpdatedEventArgs> FrameBufferUpdated
        {
            add { _frameBufferUpdated += value; }
            remove { _frameBufferUpdated -= value; }
        }

        /// <summary>
        /// Handlers run synchronously on the caller's thread, one after another, and an exception
        /// from one of them stops the rest and reaches the caller.
        /// </summary>
        public void raise_FrameBufferUpdated(Object sender, FrameBufferUpdatedEventArgs args)
        {
            if (_frameBufferUpdated != null) _frameBufferUpdated(sender, args);
        }

        public override event EventHandler<FrameBufferUpdatedAdvancedEventArgs> FrameBufferUpdatedAdvanced
        {
            add { _frameBufferUpdatedAdvanced += value; }
            remove { _frameBufferUpdatedAdvanced -= value; }
        }

        public void raise_FrameBufferUpdatedAdvanced(Object sender, FrameBufferUpdatedAdvancedEventArgs args)
        {
            if (_frameBufferUpdatedAdvanced != null) _frameBufferUpdatedAdvanced(sender, args);
        }

        public override event EventHandler<FrameBufferSizeChangedEventArgs> FrameBufferSizeChanged
        {
            add { _frameBufferSizeChanged += value; }
            remove { _frameBufferSizeChanged -= value; }
        }

        public void raise_FrameBufferSizeChanged(Object sender, FrameBufferSizeChangedEventArgs args)
        {
            if (_frameBufferSizeChanged != null) _frameBufferSizeChanged(sender, args);
        }

        public override event EventHandler<RequestPasswordEventArgs> RequestPassword
        {
            add { _requestPassword += value; }
            remove { _requestPassword -= value; }
        }

        public void raise_RequestPassword(Object sender, RequestPasswordEventArgs args)
        {
            if (_requestPassword != null) _requestPassword(sender, args);
        }

        /// <summary>
        /// Format32bppRgb takes 4 bytes per pixel, so a 100 by 50 bitmap holds 100 × 50 × 4 =
        /// 20,000 bytes of pixel data.
        /// </summary>
        private Bitmap createNewBitmap(int width, int height)
        {
            return new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
        }

        /// <summary>
        /// A null field means the event has no subscribers; each raise_ method checks for this
        /// before calling it.
        /// </summary>
        private EventHandler _bell;
        private EventHandler<CutTextEventArgs> _cutText;
        private EventHandler _established;
        private EventHandler _connected;
        private EventHandler<DisconnectedEventArgs> _disconnected;
        private EventHandler<AuthErrorEventArgs> _authError;
        private EventHandler<ErrorEventArgs> _error;
        private EventHandler<FrameBufferUpdatedEventArgs> _frameBufferUpdated;
        private EventHandler<FrameBufferUpdatedAdvancedEventArgs> _frameBufferUpdatedAdvanced;
        private EventHandler<FrameBufferSizeChangedEventArgs> _frameBufferSizeChanged;
        private EventHandler<RequestPasswordEventArgs> _requestPassword;
    }
}
