/*
 * Turns a string into a short key: its UTF-8 bytes are hashed with SHA-512, and the first 8 bytes
 * become 16 uppercase hex digits. Null or empty input maps to "default". InsecureRandom feeds ten
 * 4-byte draws from RandomNumberGenerator, written as decimal numbers, through the same path.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Education.Helpers
{
    public static class KeyHelper
    {
        public static string GetUserKey(string raw)
        {
            if (string.IsNullOrEmpty(raw))
                return "default";

            var bytes = Encoding.UTF8.GetBytes(raw);
            using (var hasher = SHA512.Create())
            {
                return BitConverter.ToString(ArrayHelper.SubArray(hasher.ComputeHash(bytes), 0, 8)).Replace("-", string.Empty);
            }
        }

        public static string InsecureRandom()
        {
            var asString = "";
            using (var rand = RandomNumberGenerator.Create())
            {
                var buffer = new byte[4];
                for (var i = 0; i < 10; i++)
                {
                    rand.GetBytes(buffer);
                    // Every draw adds at least one digit, so GetUserKey never sees an empty string
                    // here.
                    asString += BitConverter.ToUInt32(buffer, 0).ToString();
                }
            }

            return GetUserKey(asString);
        }
    }
}
