/*
 * Hashes text with SHA-256 and encrypts or decrypts text with AES-256 in CBC mode, passing every
 * binary result around as a lowercase hex string. Both directions turn their key text into a
 * 32-byte AES key by hashing it, so encryption and decryption must be given the same key string.
 * The one-argument overloads supply a built-in key and forward to the two-argument forms.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace PCCafeHostUI.Util {
	class AppUtil
	{
		/// <summary>
		/// The result is always 64 hex characters, since SHA-256 yields 32 bytes and each byte
		/// becomes two characters.
		/// </summary>
		public static string ComputeSha256Hash(string rawData) {
			using (var sha256Hash = SHA256.Create())
			{
				byte[] bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(rawData));
				return ByteArrayToString(bytes);
			}
		}

		public static string ComputeAES256Encrypt(string rawData) {
			string secretKey = "YOUR_AES256_KEY";

			return ComputeAES256Encrypt(secretKey, rawData);
		}

		public static string ComputeAES256Encrypt(string key, string rawData) {
			using (Aes encryptor = Aes.Create()) {
				encryptor.Mode = CipherMode.CBC;
				encryptor.Padding = PaddingMode.PKCS7;
				encryptor.KeySize = 256;

				using (SHA256 sha256 = SHA256.Create()) {
					// Hashing the key text always gives exactly 32 bytes whatever its length, so
					// even a 3-character key becomes a full AES-256 key.
					encryptor.Key = sha256.ComputeHash(Encoding.UTF8.GetBytes(key));
				}
				

				if (encryptor.Key.Length < (encryptor.KeySize / 8)) {
					return "";
				}

				// A fresh random IV for every message; it goes out ahead of the ciphertext.
				encryptor.GenerateIV();

				ICryptoTransform enc = encryptor.CreateEncryptor(encryptor.Key, encryptor.IV);

				// The output is the 16-byte IV followed by the ciphertext; an empty string pads to
				// one 16-byte block, giving 32 bytes or 64 hex characters.
				using (MemoryStream ms = new MemoryStream()) {
					ms.Write(encryptor.IV, 0, encryptor.IV.Length);
					using (CryptoStream cs = new CryptoStream(ms, enc, CryptoStreamMode.Write)) {
						using (StreamWriter sw = new StreamWriter(cs)) {
							sw.Write(rawData);
						}

						// This runs only after the writer's using block has closed the crypto
						// stream, which flushes the final padded block into ms; reading it earlier
						// would miss that block.
						return ByteArrayToString(ms.ToArray());
					}
				}
			}
		}

		public static string ComputeAES256Decrypt(string hexString) {
			string secretKey = "YOUR_AES256_KEY";

			return ComputeAES256Decrypt(secretKey, hexString);
		}

		public static string ComputeAES256Decrypt(string key, string hexString) {
			// The input must hold at least 16 bytes (32 hex characters) for the IV copy below, and
			// the rest must be whole 16-byte blocks for PKCS7 unpadding.
			byte[] bytes = StringToByteArray(hexString);

			using (Aes encryptor = Aes.Create()) {
				encryptor.Mode = CipherMode.CBC;
				encryptor.Padding = PaddingMode.PKCS7;
				encryptor.KeySize = 256;

				using (SHA256 sha256 = SHA256.Create()) {
					encryptor.Key = sha256.ComputeHash(Encoding.UTF8.GetBytes(key));
				}

				if (encryptor.Key.Length < (encryptor.KeySize / 8)) {
					return "";
				}

				// The message's own IV comes first, as ComputeAES256Encrypt writes it.
				byte[] iv = new byte[16];
				System.Array.Copy(bytes, 0, iv, 0, 16);
				encryptor.IV = iv;

				ICryptoTransform dec = encryptor.CreateDecryptor(encryptor.Key, encryptor.IV);

				// This view of the buffer skips the IV, so only ciphertext reaches the decryptor.
				using (MemoryStream ms = new MemoryStream(bytes, 16, bytes.Length - 16)) {
					using (CryptoStream cs = new CryptoStream(ms, dec, CryptoStreamMode.Read)) {
						using (StreamReader sr = new StreamReader(cs)) {
							return sr.ReadToEnd();
						}
					}
				}
			}
		}

		public static byte[] StringToByteArray(string hex) {
			// Takes every even index and parses the two characters there as one base-16 byte, so
			// "0aFF" becomes {0x0A, 0xFF}; an odd-length string makes the last Substring throw.
			return Enumerable.Range(0, hex.Length)
							 .Where(x => x % 2 == 0)
							 .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
							 .ToArray();
		}

		public static string ByteArrayToString(byte[] buffer) {
			StringBuilder sb = new StringBuilder();

			for (int i = 0; i < buffer.Length; i++) {
				// The "x2" format gives two lowercase digits per byte, so {0x0A, 0xFF} becomes
				// "0aff".
				sb.Append(buffer[i].ToString("x2"));
			}

			return sb.ToString();
		}
	}
}
