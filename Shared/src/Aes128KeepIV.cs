using System.Security.Cryptography;

namespace Shared
{
	/// <summary>
	/// AES-128-CBC mode encryption/decryption with IV persistency that allows chaining: each command which is
	/// invoked at least twice on Desfire card needs IV to be the last cipher block of the previous command.
	/// </summary>
	public class Aes128KeepIV
	{
		/// <summary>
		/// One provider instance holds the key and the running IV for the whole session, so every
		/// call on this object advances the same chain.
		/// </summary>
		AesCryptoServiceProvider aes = new System.Security.Cryptography.AesCryptoServiceProvider();

		public Aes128KeepIV(byte[] key)
		{
			aes.Key = key;
			aes.IV = new byte[16];
			aes.Padding = System.Security.Cryptography.PaddingMode.None;
		}

		public byte[] DecryptFinal(byte[] cipher)
		{
			ICryptoTransform xfrm = aes.CreateDecryptor();

			// Padding is off, so the cipher length must be a multiple of 16 or the transform
			// throws.
			var result = xfrm.TransformFinalBlock(cipher, 0, cipher.Length);
			xfrm.Dispose();
			var newIV = new byte[16];
			// The next IV is the last ciphertext block received, taken from the input before the
			// plaintext is returned.
			System.Buffer.BlockCopy(cipher, cipher.Length - 16, newIV, 0, 16);
			aes.IV = newIV;

			return result;
		}

		public byte[] EncryptFinal(byte[] clear, int offset, int count)
		{
			ICryptoTransform xfrm = aes.CreateEncryptor();

			var result = xfrm.TransformFinalBlock(clear, offset, count);
			xfrm.Dispose();
			var newIV = new byte[16];
			// For encryption the next IV is the last block produced, so a following decrypt or
			// encrypt continues the chain.
			System.Buffer.BlockCopy(result, result.Length - 16, newIV, 0, 16);
			aes.IV = newIV;

			return result;
		}

		public byte[] EncryptFinal(byte[] clear)
		{
			return EncryptFinal(clear, 0, clear.Length);
		}


	}
}
