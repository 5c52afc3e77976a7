/*
 * Builds random strings of uppercase letters and digits.
 */
using System.Linq;
using System.Security.Cryptography;

namespace Dralaza.Pos.Framework.Utils
{
    public static class StringUtils
    {
        public static string Generate(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            // Each of the length positions is drawn on its own from the 36 characters by a
            // cryptographic generator, and length 0 gives an empty string.
            return new string(Enumerable.Repeat(chars, length)
                .Select(s => s[RandomNumberGenerator.GetInt32(s.Length)]).ToArray());
        }
    }
}
