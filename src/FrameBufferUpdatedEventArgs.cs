/*
 * Carries one updated rectangle; one event is raised for each rectangle of an update message.
 */
using System;
using System.Drawing;

namespace GalreRo.RemoteCoreSDK.Viewer
{
    public class FrameBufferUpdatedEventArgs : EventArgs
    {
        public FrameBufferUpdatedEventArgs(Rectangle rectangle)
        {
            Rectangle = rectangle;
        }

        // Properties:

        public Rectangle Rectangle { get; }
    }
}
