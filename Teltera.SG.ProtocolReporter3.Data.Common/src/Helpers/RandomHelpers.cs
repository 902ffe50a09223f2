/*
 * Produces random unsigned 16-bit values by filling two bytes from one shared cryptographic random
 * number generator.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Helpers
{
    public static class RandomHelpers
    {
        private static RandomNumberGenerator rand = RandomNumberGenerator.Create();

        /// <summary>
        /// Generate a random value.
        /// </summary>
        public static ushort NextSecureRandomUInt16()
        {
            // Crypto rand
            byte[] next = new byte[2];
            rand.GetBytes(next);
            // The two bytes are joined in the machine's byte order, so the result can be any value
            // from 0 to 65535.
            return BitConverter.ToUInt16(next, 0);
        }
    }
}
