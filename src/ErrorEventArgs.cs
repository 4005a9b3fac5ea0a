/*
 * Carries the message of the InvalidDataException that ended the session.
 */
using System;

namespace GalreRo.RemoteCoreSDK.Viewer
{
    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(string message)
        {
            Message = message;
        }

        // Properties:

        public string Message { get; }
    }
}
