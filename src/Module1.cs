namespace GalreRo.RemoteCoreSDK.Viewer.Implementation
{
    /// <summary>Functions of the core's native side that the managed classes call.</summary>
    internal static unsafe class Module1
    {
        /// <summary>Returns the zero-terminated characters of the string.</summary>
        internal static char* lv(StringStorage* source)
        {
            return source->m_buffer;
        }

        /// <summary>Stores whether the core may pick the Tight security type.</summary>
        internal static void nb(RemoteViewerCore* core, bool enabled)
        {
            core->m_tightSecurityEnabled = enabled;
        }
    }
}
