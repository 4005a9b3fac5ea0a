using System.Security.Authentication;
using System.Security.Cryptography;

namespace GalreRo.RemoteCoreSDK.Viewer.Implementation
{
    /// <summary>Answers the VNC authentication challenge on the core's thread.</summary>
    internal unsafe struct CppSyncVncAuthHandler
    {
        /// <summary>Encrypts the challenge with DES, keyed by the password as RFB says.</summary>
        public byte[] GetResponse(CppCoreEventsAdapter* events, byte[] challenge)
        {
            string password = events->OnRequestPassword() ?? "";
            byte[] key = new byte[8];
            for (int i = 0; i < key.Length && i < password.Length; i++)
            {
                for (int bit = 0; bit < 8; bit++) key[i] |= (byte)(((password[i] >> bit) & 1) << (7 - bit));
            }
            try
            {
                using (DES des = DES.Create())
                {
                    des.Mode = CipherMode.ECB;
                    des.Padding = PaddingMode.None;
                    return des.CreateEncryptor(key, new byte[8]).TransformFinalBlock(challenge, 0, 16);
                }
            }
            catch (CryptographicException)
            {
                // DES refuses weak keys, such as the all-zero key of an empty password.
                throw new AuthenticationException("The password cannot be used for VNC authentication");
            }
        }
    }
}
