// Stand-in for PCLCrypto, which no registry here serves: the members the app calls, with the
// work handed on to System.Security.Cryptography.
using System.Security.Cryptography;

namespace PCLCrypto
{
    /// <summary>
    /// Only one value here; PCLCrypto's enum names many ciphers and modes.
    /// </summary>
    public enum SymmetricAlgorithm
    {
        AesCbcPkcs7
    }

    public interface ICryptographicKey
    {
    }

    public static class WinRTCrypto
    {
        public static CryptographicBuffer CryptographicBuffer { get; } = new CryptographicBuffer();

        public static SymmetricKeyAlgorithmProvider SymmetricKeyAlgorithmProvider { get; } = new SymmetricKeyAlgorithmProvider();

        public static CryptographicEngine CryptographicEngine { get; } = new CryptographicEngine();
    }

    public static class NetFxCrypto
    {
        public static DeriveBytes DeriveBytes { get; } = new DeriveBytes();
    }

    public class CryptographicBuffer
    {
        public byte[] GenerateRandom(int length)
        {
            var bytes = new byte[length];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            return bytes;
        }
    }

    public class DeriveBytes
    {
        /// <summary>
        /// PBKDF2 (HMAC-SHA1).
        /// </summary>
        public byte[] GetBytes(string password, byte[] salt, int iterations, int countBytes)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, iterations))
                return pbkdf2.GetBytes(countBytes);
        }
    }

    public class SymmetricKeyAlgorithmProvider
    {
        /// <summary>
        /// The algorithm is ignored and the same provider is returned, so every key works as
        /// AES-CBC with PKCS7 padding; PCLCrypto gives a provider for the algorithm named.
        /// </summary>
        public SymmetricKeyAlgorithmProvider OpenAlgorithm(SymmetricAlgorithm algorithm)
        {
            return this;
        }

        public ICryptographicKey CreateSymmetricKey(byte[] keyMaterial)
        {
            return new AesKey { Key = (byte[])keyMaterial.Clone() };
        }
    }

    class AesKey : ICryptographicKey
    {
        public byte[] Key;
    }

    public class CryptographicEngine
    {
        public byte[] Encrypt(ICryptographicKey key, byte[] data, byte[] iv)
        {
            using (var aes = CreateAes(key, iv))
            using (var encryptor = aes.CreateEncryptor())
                return encryptor.TransformFinalBlock(data, 0, data.Length);
        }

        public byte[] Decrypt(ICryptographicKey key, byte[] data, byte[] iv)
        {
            using (var aes = CreateAes(key, iv))
            using (var decryptor = aes.CreateDecryptor())
                return decryptor.TransformFinalBlock(data, 0, data.Length);
        }

        /// <summary>
        /// AES in CBC mode with PKCS7 padding; a null IV is an all-zero IV.
        /// </summary>
        static Aes CreateAes(ICryptographicKey key, byte[] iv)
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = ((AesKey)key).Key;
            aes.IV = iv ?? new byte[aes.BlockSize / 8];
            return aes;
        }
    }
}
