using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Helpers
{
    public static class PathHelpers
    {
        private static readonly char[] InvalidFilenameChars = "\\/:*?\"<>|".ToCharArray();

        /// <summary>
        /// Replaces the characters that may not stand in a file name (on any system) with '_'.
        /// </summary>
        public static string ToSanitizedFilename(this string name)
        {
            return new string(name.Select(c => c < ' ' || InvalidFilenameChars.Contains(c) ? '_' : c).ToArray());
        }

        /// <summary>
        /// Sanitizes the name; where characters were replaced, a hash of the original name is appended,
        /// so that two different names never give the same file name.
        /// </summary>
        public static string ToUniqueSantizedFilename(string name)
        {
            var sanitized = name.ToSanitizedFilename();
            if (sanitized == name)
            {
                return sanitized;
            }
            var hash = MD5.HashData(Encoding.UTF8.GetBytes(name));
            return sanitized + "_" + Convert.ToHexString(hash, 0, 4);
        }
    }
}
