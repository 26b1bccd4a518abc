/*
 * Computes MD5 and SHA-256 digests of text, byte arrays, files or streams and returns them as
 * lowercase hexadecimal strings. Text is encoded first, with UTF-8 unless an encoding is given,
 * and a file is opened read-only while it is hashed. Every path ends in NormalizeHash, so both
 * algorithms give the same format: 32 characters for MD5 and 64 for SHA-256.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TaldaTor.Toolbox
{
    public static class Hashing
    {
        public static string GetMD5(string text)
        {
            return GetMD5(text, Encoding.UTF8);
        }

        public static string GetMD5(string text, Encoding encoding)
        {
            Check.NotNull(text, nameof(text));
            Check.NotNull(encoding, nameof(encoding));
            // The digest depends on the encoding: the same text under UTF-16 gives different bytes
            // and so a different hash.
            return GetMD5(encoding.GetBytes(text));
        }

        public static string GetMD5(byte[] bytes)
        {
            Check.NotNull(bytes, nameof(bytes));
            return NormalizeHash(MD5.Create().ComputeHash(bytes));
        }

        public static string GetMD5(FileInfo file)
        {
            Check.NotNull(file, nameof(file));
            using (var stream = file.OpenRead())
            {
                return GetMD5(stream);
            }
        }

        public static string GetMD5(Stream stream)
        {
            Check.NotNull(stream, nameof(stream));
            // ComputeHash reads from the stream's current position to its end, so a stream that
            // was already partly read is hashed only from that point on.
            return NormalizeHash(MD5.Create().ComputeHash(stream));
        }

        public static string GetSHA256(string text)
        {
            return GetSHA256(text, Encoding.UTF8);
        }

        public static string GetSHA256(string text, Encoding encoding)
        {
            Check.NotNull(text, nameof(text));
            Check.NotNull(encoding, nameof(encoding));
            return GetSHA256(encoding.GetBytes(text));
        }

        public static string GetSHA256(byte[] bytes)
        {
            Check.NotNull(bytes, nameof(bytes));
            return NormalizeHash(SHA256.Create().ComputeHash(bytes));
        }

        public static string GetSHA256(FileInfo file)
        {
            Check.NotNull(file, nameof(file));
            using (var stream = file.OpenRead())
            {
                return GetSHA256(stream);
            }
        }

        public static string GetSHA256(Stream stream)
        {
            Check.NotNull(stream, nameof(stream));
            return NormalizeHash(SHA256.Create().ComputeHash(stream));
        }

        /// <summary>
        /// Each byte becomes two lowercase hex digits, padded with a leading zero: 10 becomes "0a"
        /// and 255 becomes "ff".
        /// </summary>
        private static string NormalizeHash(byte[] hash)
        {
            var builder = new StringBuilder(hash.Length * 2);
            foreach (var it in hash)
            {
                builder.Append(it.ToString("x2"));
            }
            return builder.ToString();
        }
    }
}
