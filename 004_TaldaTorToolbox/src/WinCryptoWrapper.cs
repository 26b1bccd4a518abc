/*
 * Encrypts and decrypts data with Windows DPAPI through ProtectedData, bound to a scope and
 * optional extra entropy that are fixed at construction. Strings are encoded to bytes first, UTF-8
 * by default, and decrypted bytes are decoded back with the chosen encoding.
 */
using System.Security.Cryptography;
using System.Text;

namespace TaldaTor.Toolbox
{
    public sealed class WinCryptoWrapper
    {
        /// <summary>
        /// Data protected under CurrentUser can be read back only by the same user. Under
        /// LocalMachine, any process on the same machine can read it.
        /// </summary>
        private DataProtectionScope scope;
        /// <summary>
        /// Stays null with the one-argument constructor. Decryption needs the same entropy bytes
        /// and scope that were used to encrypt.
        /// </summary>
        private byte[] entropy;

        public WinCryptoWrapper(DataProtectionScope scope)
        {
            this.scope = scope;
        }

        public WinCryptoWrapper(DataProtectionScope scope, byte[] entropy)
            : this(scope)
        {
            Check.NotNull(entropy, nameof(entropy));
            this.entropy = entropy;
        }

        public byte[] Encrypt(byte[] bytes)
        {
            Check.NotNull(bytes, nameof(bytes));
            return ProtectedData.Protect(bytes, entropy, scope);
        }

        public byte[] Encrypt(string data)
        {
            return Encrypt(data, Encoding.UTF8);
        }

        public byte[] Encrypt(string data, Encoding encoding)
        {
            Check.NotNull(data, nameof(data));
            Check.NotNull(encoding, nameof(encoding));
            return Encrypt(encoding.GetBytes(data));
        }

        public byte[] DecryptRaw(byte[] encrypted)
        {
            Check.NotNull(encrypted, nameof(encrypted));
            return ProtectedData.Unprotect(encrypted, entropy, scope);
        }

        public string DecryptString(byte[] encrypted)
        {
            return DecryptString(encrypted, Encoding.UTF8);
        }

        public string DecryptString(byte[] encrypted, Encoding encoding)
        {
            Check.NotNull(encrypted, nameof(encrypted));
            Check.NotNull(encoding, nameof(encoding));
            // The encoding must match the one used by Encrypt, otherwise the text comes back
            // garbled.
            return encoding.GetString(DecryptRaw(encrypted));
        }
    }
}
