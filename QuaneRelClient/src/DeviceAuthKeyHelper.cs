/*
 * Builds 24-byte device tokens that start with a user id and end in random bytes, and reads the id
 * back out of them.
 */
using System.IO;
using System.Security.Cryptography;

namespace QuaneRel.Client
{
    public class DeviceAuthKeyHelper
    {
        private static readonly RNGCryptoServiceProvider Rnd = new RNGCryptoServiceProvider();
        public static byte[] GenerateNew(int id)
        {
            byte[] token = new byte[24];
            Rnd.GetBytes(token);
            // fill first 4 bytes with user Id
            using (var bw = new BinaryWriter(new MemoryStream(token)))
            {
                // Overwrites only the first four random bytes with the id, in little-endian order;
                // the other 20 stay random.
                bw.Write(id);
            }
            return token;
        }

        public static int ExtractId(byte[] token)
        {
            using (var br = new BinaryReader(new MemoryStream(token)))
            {
                // Reads the first four bytes as a little-endian int; a token shorter than four
                // bytes throws.
                return br.ReadInt32();
            }
        }
    }
}
