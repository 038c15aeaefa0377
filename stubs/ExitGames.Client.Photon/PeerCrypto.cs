// Stand-in for the Photon peer's encryption: a Diffie-Hellman key exchange and AES for the payloads sent encrypted.
using System;
using System.Globalization;
using System.Numerics;
using System.Security.Cryptography;

namespace ExitGames.Client.Photon
{
    /// <summary>
    /// One side of the key exchange: send PublicKey, give the other side's key to DeriveKey, then Encrypt/Decrypt.
    /// </summary>
    public class PeerCrypto
    {
        // The 2048-bit MODP group of RFC 3526 (group 14), generator 2.
        private static readonly BigInteger Prime = BigInteger.Parse(
            "00FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DD" +
            "EF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7ED" +
            "EE386BFB5A899FA5AE9F24117C4B1FE649286651ECE45B3DC2007CB8A163BF0598DA48361C55D39A69163FA8FD24CF5F" +
            "83655D23DCA3AD961C62F356208552BB9ED529077096966D670C354E4ABC9804F1746C08CA18217C32905E462E36CE3B" +
            "E39E772C180E86039B2783A2EC07A28FB5C55DF06F4C52C9DE2BCBF6955817183995497CEA956AE515D2261898FA0510" +
            "15728E5A8AACAA68FFFFFFFFFFFFFFFF", NumberStyles.HexNumber);

        private readonly BigInteger _secret;
        private byte[] _key;

        public byte[] PublicKey { get; }

        public PeerCrypto()
        {
            var bytes = new byte[33];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(bytes);
            bytes[32] = 0;
            _secret = new BigInteger(bytes);
            PublicKey = BigInteger.ModPow(2, _secret, Prime).ToByteArray();
        }

        public void DeriveKey(byte[] otherPublicKey)
        {
            var other = new BigInteger(otherPublicKey);
            if (other <= 1 || other >= Prime - 1)
                throw new CryptographicException("Bad public key");
            using (var sha = SHA256.Create())
                _key = sha.ComputeHash(BigInteger.ModPow(other, _secret, Prime).ToByteArray());
        }

        /// <summary>
        /// AES-256-CBC with a fresh IV, which goes in front of the cipher text.
        /// </summary>
        public byte[] Encrypt(byte[] data)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = _key;
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                {
                    var cipher = encryptor.TransformFinalBlock(data, 0, data.Length);
                    var result = new byte[aes.IV.Length + cipher.Length];
                    aes.IV.CopyTo(result, 0);
                    cipher.CopyTo(result, aes.IV.Length);
                    return result;
                }
            }
        }

        public byte[] Decrypt(byte[] data)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = _key;
                var iv = new byte[aes.BlockSize / 8];
                Buffer.BlockCopy(data, 0, iv, 0, iv.Length);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                    return decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
            }
        }
    }
}
