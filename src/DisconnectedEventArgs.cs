/*
 * Carries the message of the exception that ended the session.
 */
using System;

namespace GalreRo.RemoteCoreSDK.Viewer
{
    public class DisconnectedEventArgs : EventArgs
    {
        public DisconnectedEventArgs(string message)
        {
            Message = message;
        }

        // Properties:

        public string Message { get; }
    }
}
