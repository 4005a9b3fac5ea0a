/*
 * Carries the server's cut text, which the session decodes as Latin-1.
 */
using System;

namespace GalreRo.RemoteCoreSDK.Viewer
{
    public class CutTextEventArgs : EventArgs
    {
        public CutTextEventArgs(string text)
        {
            Text = text;
        }

        // Properties:

        public string Text { get; }
    }
}
