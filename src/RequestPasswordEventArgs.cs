using System;

namespace GalreRo.RemoteCoreSDK.Viewer
{
    /// <summary>Lets a handler set the password that answers the server's challenge.</summary>
    public class RequestPasswordEventArgs : EventArgs
    {
        // Properties:

        public string Password { get; set; }
    }
}
