/*
 * Converts a native StringStorage pointer into a new managed string.
 */
namespace GalreRo.RemoteCoreSDK.Viewer.Implementation
{
    class StringHelper
    {
        internal static unsafe string ToManagedString(StringStorage* source)
        {
            return new string(Module1.lv(source));
        }
    }
}
