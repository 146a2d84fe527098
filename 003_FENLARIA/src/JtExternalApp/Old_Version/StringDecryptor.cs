/*
 * Lazily loads an embedded resource the first time a string is requested, decrypts it with a
 * word-wise XOR keystream into a shared static table, and then serves length-prefixed UTF-16
 * strings from that table by byte offset. GetString and DecryptBytes each build a decryptor with
 * freshly allocated key and IV buffers. Decrypt walks the data four bytes at a time, adding a key
 * word and a Mix result into a running state and XORing that state into each data word. The table
 * is static and filled once, so later calls reuse it. DecodeBase64 is a separate path that needs
 * no table.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace JtExternalApp.Old_Version;

/// <summary>
/// 字符串解密
/// </summary>
internal class StringDecryptor
{
	/// <summary>
	/// 解密后的字符串表.
	/// </summary>
	private static byte[] stringTable;

	/// <summary>
	/// 密钥.
	/// </summary>
	private byte[] key;

	/// <summary>
	/// 初始向量.
	/// </summary>
	private byte[] iv;

	/// <summary>
	/// 静态构造函数.
	/// </summary>
	static StringDecryptor()
	{
		// An empty table is how GetString knows the resource has not been loaded yet.
		stringTable = new byte[0];
	}

	/// <summary>
	/// 构造函数.
	/// </summary>
	private StringDecryptor()
	{
	}

	private void Initialize()
	{
	}

	/// <summary>
	/// Gets 解密后的字符串.
	/// </summary>
	/// <param name="offset">字符串表中的位置.</param>
	/// <returns>解密后的字符串.</returns>
	[MethodImpl(MethodImplOptions.NoInlining)]
	[StringDecryptor.MarkerAttribute(typeof(StringDecryptor.MarkerAttribute.MarkerArgument<object>[]))]
	internal static string GetString(int offset)
	{
		if (stringTable.Length == 0)
		{
			using (BinaryReader binaryReader = new BinaryReader(typeof(StringDecryptor).Assembly.GetManifestResourceStream("cb3fc905-f26c-488c-82f2-96e079b66946")))
			{
				// Rewinding and reading the full stream length hands Decrypt the whole resource as
				// one array.
				binaryReader.BaseStream.Position = 0L;
				byte[] encrypted = binaryReader.ReadBytes((int)binaryReader.BaseStream.Length);
				StringDecryptor decryptor = new StringDecryptor(new byte[32], new byte[16]);
				stringTable = decryptor.Decrypt(encrypted);
			}
		}
		// Each entry is a four-byte length in the machine's byte order, followed by that many
		// bytes. For example, offset 10 with length 6 reads bytes 14 to 19 and yields three UTF-16
		// characters.
		int length = BitConverter.ToInt32(stringTable, offset);
		try
		{
			byte[] buffer = new byte[length];
			Array.Copy(stringTable, offset + 4, buffer, 0, length);
			return Encoding.Unicode.GetString(buffer, 0, buffer.Length);
		}
		catch
		{
			// Only the copy and decode are guarded here; a length running past the table end
			// returns an empty string, but the length read above can still throw.
			return "";
		}
	}

	/// <summary>
	/// 构造函数.
	/// </summary>
	/// <param name="a">密钥.</param>
	/// <param name="b">初始向量.</param>
	private StringDecryptor(byte[] a, byte[] b)
	{
		this.key = a;
		this.iv = b;
	}

	/// <summary>
	/// Gets 解密数据.
	/// </summary>
	/// <param name="data">加密数据.</param>
	/// <returns>解密后的数据.</returns>
	private byte[] Decrypt(byte[] data)
	{
		if (data.Length == 0)
		{
			return new byte[0];
		}
		// Trace: 10 bytes give 2 full blocks with remainder 2, so a third block handles the last
		// two bytes.
		int remainder = data.Length % 4;
		int blockCount = data.Length / 4;
		byte[] result = new byte[data.Length];
		int keyWordCount = key.Length / 4;
		uint state = 0u;
		uint keyWord = 0u;
		uint dataWord = 0u;
		if (remainder > 0)
		{
			blockCount++;
		}
		uint index = 0u;
		for (int block = 0; block < blockCount; block++)
		{
			// Key words cycle. With a 32-byte key there are 8 words, so block 9 reuses word 1. A
			// key shorter than four bytes makes keyWordCount zero, and the modulo throws.
			int keyIndex = block % keyWordCount;
			int position = block * 4;
			index = (uint)(keyIndex * 4);
			// Bytes are assembled little-endian, with the lowest index as the least significant
			// byte.
			keyWord = ((uint)(key[(int)index + 3] << 24) | (uint)(key[(int)index + 2] << 16) | (uint)(key[(int)index + 1] << 8) | key[(int)index]);
			if (block == blockCount - 1 && remainder > 0)
			{
				dataWord = 0u;
				uint mask = 255u;
				int shift = 0;
				for (int j = 0; j < remainder; j++)
				{
					if (j > 0)
					{
						dataWord <<= 8;
					}
					// Tail bytes are gathered from the array's end. With remainder 2, dataWord
					// becomes data[len-1] shifted up 8 bits, ORed with data[len-2].
					dataWord |= data[data.Length - (1 + j)];
				}
				// State carries across blocks, so each output word depends on every earlier key
				// word and Mix result.
				state += keyWord;
				state += Mix(state);
				uint lastWord = state ^ dataWord;
				for (int k = 0; k < remainder; k++)
				{
					if (k > 0)
					{
						mask <<= 8;
						shift += 8;
					}
					result[position + k] = (byte)((lastWord & mask) >> shift);
				}
				// Skipping the full-word path keeps it from reading four bytes past the end of the
				// array.
				continue;
			}
			index = (uint)position;
			dataWord = ((uint)(data[(int)index + 3] << 24) | (uint)(data[(int)index + 2] << 16) | (uint)(data[(int)index + 1] << 8) | data[(int)index]);
			state += keyWord;
			state += Mix(state);
			uint word = state ^ dataWord;
			result[position] = (byte)(word & 0xFF);
			result[position + 1] = (byte)((word & 0xFF00) >> 8);
			result[position + 2] = (byte)((word & 0xFF0000) >> 16);
			result[position + 3] = (byte)((word & 0xFF000000u) >> 24);
		}
		return result;
	}

	/// <summary>
	/// Gets 密钥流的下一个值.
	/// </summary>
	/// <param name="value">当前状态.</param>
	/// <returns>混合后的值.</returns>
	private uint Mix(uint value)
	{
		uint result = value;
		uint first = 1582787682u;
		uint second = 1577548636u;
		uint third = 332884210u;
		// None of these derived values depend on the input, so every call recomputes the same
		// numbers. The uint product wraps before it is widened to ulong.
		ulong firstModulus = second * 1313243236u;
		firstModulus |= 1ul;
		first = (uint)(first * first % firstModulus);
		uint offset = (uint)(18446744073207225482ul - first);
		ulong secondModulus = first * 183835789u;
		secondModulus |= 1ul;
		second = (uint)(second * second % secondModulus);
		uint rotated = (third >> 6 | third << 26) ^ first;
		uint lowNibbles = rotated & 252645135u;
		third = (rotated & 4042322160u) >> 4 | lowNibbles << 4;
		result ^= result << 3;
		result += offset;
		result ^= result << 11;
		result += second;
		result ^= result >> 27;
		result += third;
		// The result mixes the fixed derived values with the shifted and added input.
		return ((offset << 11) - first ^ second) - result;
	}

	/// <summary>
	/// Gets Base64 解码后的字符串.
	/// </summary>
	/// <param name="a">Base64 字符串.</param>
	/// <returns>解码后的字符串.</returns>
	[StringDecryptor.MarkerAttribute(typeof(StringDecryptor.MarkerAttribute.MarkerArgument<object>[]))]
	internal static string DecodeBase64(string a)
	{
		// Input that is not valid Base64 throws, and the decoded bytes are read as UTF-16
		// little-endian.
		byte[] array = Convert.FromBase64String(a);
		return Encoding.Unicode.GetString(array, 0, array.Length);
	}

	/// <summary>
	/// Gets 解密数据.
	/// </summary>
	/// <param name="a">加密数据.</param>
	/// <returns>解密后的数据.</returns>
	[StringDecryptor.MarkerAttribute(typeof(StringDecryptor.MarkerAttribute.MarkerArgument<object>[]))]
	private static byte[] DecryptBytes(byte[] a)
	{
		// Uses the same key and IV sizes as GetString, but returns raw bytes and never touches the
		// shared table.
		return new StringDecryptor(new byte[32], new byte[16]).Decrypt(a);
	}

	/// <summary>
	/// Gets 密钥.
	/// </summary>
	/// <returns>The <see cref="T:System.Byte[]" />.</returns>
	private byte[] GetKey()
	{
		return null;
	}

	/// <summary>
	/// Gets 初始向量.
	/// </summary>
	/// <returns>The <see cref="T:System.Byte[]" />.</returns>
	private byte[] GetIv()
	{
		return null;
	}

	/// <summary>
	/// Gets 恒为 true.
	/// </summary>
	/// <returns>The <see cref="T:System.Boolean" />.</returns>
	internal static bool AlwaysTrue()
	{
		return true;
	}

	/// <summary>
	/// Gets 恒为 false.
	/// </summary>
	/// <returns>The <see cref="T:System.Boolean" />.</returns>
	internal static bool AlwaysFalse()
	{
		return false;
	}

	/// <summary>
	/// 特性类.
	/// </summary>
	internal class MarkerAttribute : Attribute
	{
		/// <summary>
		/// 构造函数.
		/// </summary>
		/// <param name="a">特性.</param>
		[StringDecryptor.MarkerAttribute(typeof(StringDecryptor.MarkerAttribute.MarkerArgument<object>[]))]
		public MarkerAttribute(object a)
		{
		}

		/// <summary>
		/// 特性参数类.
		/// </summary>
		internal class MarkerArgument<T>
		{
			/// <summary>
			/// 构造函数.
			/// </summary>
			public MarkerArgument()
			{
			}
		}
	}
}
