/*
 * Encrypts and decrypts with the XTEA block cipher, working on 8-byte blocks. The string overloads
 * convert through UTF-16 and Base64 and call the byte overloads. The byte overloads add a length
 * prefix, pad to whole blocks, derive four key words with CreateKey and pass each block through
 * the private round functions in place. Decrypt needs the same key and unchanged blocks to get
 * back the original bytes.
 */
using System;
using System.IO;
using System.Text;

namespace NortaLix.Security
{
	/// <summary>
	/// XTEA cipher
	/// </summary>
	public static class XTEA
	{
		/// <summary>
		/// Both directions must use the same round count, or Decrypt won't undo Encrypt.
		/// </summary>
		private const uint Rounds = 32;


		public static string Encrypt(string data, string key)
		{
			// Encoding.Unicode is UTF-16 little-endian, so each char becomes two bytes. The key is
			// encoded the same way.
			byte[] main = Encoding.Unicode.GetBytes (data);
			byte[] key_main = Encoding.Unicode.GetBytes (key);

			byte[] sec = Encrypt (main, key_main);

			return Convert.ToBase64String (sec);
		}

		public static string Decrypt(string data, string key)
		{
			// Throws FormatException if the input is not valid Base64.
			byte[] main = Convert.FromBase64String (data);
			byte[] key_main = Encoding.Unicode.GetBytes (key);

			byte[] sec = Decrypt (main, key_main);

			return Encoding.Unicode.GetString (sec);
		}

		public static byte[] Encrypt(byte[] data, byte[] key)
		{
			uint[] lKey = CreateKey(key);
			uint[] lV = new uint[2];
			// The layout is a 4-byte length, then the data, then zero padding. For example, 5 data
			// bytes need 9 bytes, which rounds up to 16, so two blocks.
			byte[] encrypted = new byte[NextMultipleOf8(data.Length+4)];
			// BitConverter uses the machine's byte order, and Decrypt reads the length back the
			// same way.
			var length = BitConverter.GetBytes(data.Length);
			Array.Copy(length, encrypted, length.Length);
			Array.Copy(data, 0, encrypted, length.Length, data.Length);
			// The writer writes into the encrypted array itself. Its position moves 8 bytes per
			// block in step with i, so each block is overwritten only after it has been read.
			using (MemoryStream ms = new MemoryStream(encrypted))
			using (BinaryWriter bw = new BinaryWriter(ms))
			{
				for (int i = 0; i < encrypted.Length; i += 8)
				{
					lV[0] = BitConverter.ToUInt32(encrypted, i);
					lV[1] = BitConverter.ToUInt32(encrypted, i + 4);
					Encrypt(Rounds, lV, lKey);
					bw.Write(lV[0]);
					bw.Write(lV[1]);
				}
			}

			return encrypted;
		}

		public static byte[] Decrypt(byte[] data, byte[] key)
		{
			// Only whole 8-byte blocks can have come from Encrypt.
			if (data.Length % 8 != 0)
				throw new ArgumentException("Encrypted data length must be a multiple of 8 bytes.");

			uint[] lKey = CreateKey(key);
			uint[] lV = new uint[2];
			byte[] decrypted = new byte[data.Length];
			// Works on a copy, so the caller's array is left unchanged.
			Array.Copy(data,decrypted, data.Length);
			using (MemoryStream ms = new MemoryStream(decrypted))
			using (BinaryWriter bw = new BinaryWriter(ms))
			{
				for (int i = 0; i < decrypted.Length; i += 8)
				{
					lV[0] = BitConverter.ToUInt32(decrypted, i);
					lV[1] = BitConverter.ToUInt32(decrypted, i + 4);
					Decrypt(Rounds, lV, lKey);
					bw.Write(lV[0]);
					bw.Write(lV[1]);
				}
			}

			// The first 4 decrypted bytes hold the original length. A wrong key can produce a
			// value that fails the check, or one that passes and returns wrong bytes.
			uint length = BitConverter.ToUInt32(decrypted, 0);
			// The stored length can be smaller than the space left, because of the padding.
			if(length > decrypted.Length-4)
				throw new ArgumentException("Invalid encrypted data");

			byte[] decryptedArray = new byte[length];
			Array.Copy(decrypted, 4, decryptedArray, 0, length);

			return decryptedArray;
		}

		/// <summary>
		/// Rounds up to a multiple of 8: 8 stays 8, 9 becomes 16, and 0 stays 0.
		/// </summary>
		private static int NextMultipleOf8(int length)
		{
			return (length + 7)/8*8;
		}

		/// <summary>
		/// Turns a key of any length into four 32-bit words. Bytes past the 16th are folded in by
		/// position mod 16. For a shorter key, the empty positions are filled from its own bytes
		/// mixed with the index.
		/// </summary>
		private static uint[] CreateKey(byte[] key)
		{
			byte[] key_16 = new byte[16];
			//Compress key
			for (int i = 0; i < key.Length; ++i)
				key_16[i % 16] = (byte)(31 * key_16[i % 16] ^ key[i]);

			//Append Key
			for (int i = key.Length; i < key_16.Length; ++i)
				key_16[i] = (byte)(17 * i ^ key[i % key.Length]);

			//blatant wrong assumption of litle endian byte order conversion
			uint[] lKey = { BitConverter.ToUInt32(key_16, 0), BitConverter.ToUInt32(key_16, 4), BitConverter.ToUInt32(key_16, 8), BitConverter.ToUInt32(key_16, 12) };

			return lKey;
		}

		private static void Encrypt(uint rounds, uint[] v, uint[] key)
		{
			// sum grows by delta each round and picks which key word is mixed into each half.
			uint v0 = v[0], v1 = v[1], sum = 0, delta = 0x9E3779B9;
			for (uint i = 0; i < rounds; ++i)
			{
				// unchecked lets the arithmetic wrap modulo 2^32.
				v0 += unchecked((((v1 << 4) ^ (v1 >> 5)) + v1) ^ (sum + key[sum & 3]));
				sum += delta;
				v1 += unchecked((((v0 << 4) ^ (v0 >> 5)) + v0) ^ (sum + key[(sum >> 11) & 3]));
			}

			// The results go back into v, so the caller reads the changed block from the same
			// array.
			v[0] = v0; v[1] = v1;
		}

		private static void Decrypt(uint rounds, uint[] v, uint[] key)
		{
			// sum starts where Encrypt's loop ended, delta times rounds with wrapping. Each round
			// is then undone in reverse order: v1 first, then sum, then v0.
			uint v0 = v[0], v1 = v[1], delta = 0x9E3779B9, sum = delta * rounds;
			for (uint i = 0; i < rounds; ++i)
			{
				v1 -= unchecked((((v0 << 4) ^ (v0 >> 5)) + v0) ^ (sum + key[(sum >> 11) & 3]));
				sum -= delta;
				v0 -= unchecked((((v1 << 4) ^ (v1 >> 5)) + v1) ^ (sum + key[sum & 3]));
			}

			v[0] = v0; v[1] = v1;
		}
	}
}
