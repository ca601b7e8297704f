/*
 * Password-based AES encryption of strings: a key is derived from a password and salt, then used
 * for AES in CBC mode with PKCS7 padding. EncryptAes and DecryptAes must get the same password and
 * salt, since both derive the key the same way.
 */
using System.Text;

using PCLCrypto;

namespace BrameBex.Database
{
	public class Crypto
	{
		public static byte[] CreateSalt(int lengthInBytes)
		{
			return WinRTCrypto.CryptographicBuffer.GenerateRandom(lengthInBytes);
		}

		/// <summary>
		/// The defaults give a 32-byte key, which makes the AES in the callers AES-256.
		/// </summary>
		public static byte[] CreateDerivedKey(string password, byte[] salt,
			int keyLengthInBytes = 32, int iterations = 1000)
		{
			return NetFxCrypto.DeriveBytes.GetBytes(
				password, salt, iterations, keyLengthInBytes);
		}

		public static byte[] EncryptAes(string data, string password, byte[] salt)
		{
			var derivedKey = CreateDerivedKey(password, salt);
			ICryptographicKey symKey = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbcPkcs7).CreateSymmetricKey(derivedKey);
			return WinRTCrypto.CryptographicEngine.Encrypt(symKey, Encoding.UTF8.GetBytes(data), null);
		}

		public static string DecryptAes(byte[] data, string password, byte[] salt)
		{
			var derivedKey = CreateDerivedKey(password, salt);
			ICryptographicKey symKey = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbcPkcs7).CreateSymmetricKey(derivedKey);
			var decrypted = WinRTCrypto.CryptographicEngine.Decrypt(symKey, data, null);
			return Encoding.UTF8.GetString(decrypted, 0, decrypted.Length);
		}
	}
}
