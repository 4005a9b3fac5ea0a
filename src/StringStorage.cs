/*
 * Holds text as zero-terminated UTF-16 in unmanaged memory. Set allocates it, Free releases it and
 * clears the pointer, and Module1.lv reads the pointer back.
 */
using System;
using System.Runtime.InteropServices;

namespace GalreRo.RemoteCoreSDK.Viewer.Implementation
{
    /// <summary>A zero-terminated string of the core's.</summary>
    internal unsafe struct StringStorage
    {
        internal char* m_buffer;

        public void Set(string text)
        {
            m_buffer = (char*)Marshal.StringToHGlobalUni(text);
        }

        public void Free()
        {
            Marshal.FreeHGlobal((IntPtr)m_buffer);
            m_buffer = null;
        }
    }
}
