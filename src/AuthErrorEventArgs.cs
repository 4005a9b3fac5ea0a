/*
 * An ErrorEventArgs raised as AuthError when authentication fails.
 */
namespace GalreRo.RemoteCoreSDK.Viewer
{
    public class AuthErrorEventArgs : ErrorEventArgs
    {
        public AuthErrorEventArgs(string message)
            : base(message)
        {
        }
    }
}
