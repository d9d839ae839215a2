/*
 * Loads a byte table once from an embedded resource and serves strings out of it by byte offset.
 * The static constructor reads the table. Decode then reads a length prefix at the given offset,
 * followed by that many bytes of UTF-16 text, and returns the text interned. Offsets are fixed
 * numbers written into the calling code.
 */
using System;
using System.Reflection;
using System.IO;
using System.Text;
namespace Localization
{
	// Decodes strings from an embedded resource
	internal class StringDecoder
	{
		internal static readonly byte[] EncodedData;
		/// <summary>
		/// The resource name is kept Base64-encoded as UTF-8. Both the stream and 97u go to
		/// EncodedStringTable.Read, whose result becomes the table every Decode call reads from.
		/// </summary>
		static StringDecoder()
		{ 
			if (EncodedData == null)
			{ 
				string text = "V0xNQ2FsZW5kYXJNaWdyYXRvciQ=";
				byte[] array = Convert.FromBase64String(text);
				text = Encoding.UTF8.GetString(array, 0, array.Length);
				Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(text);
				EncodedData = EncodedStringTable.Read(97u, manifestResourceStream);
			}
		}
		/// <summary>
		/// The first byte picks the prefix width. If the high bit is clear, one byte holds a length
		/// of 0–127. If the top bits are 10, two bytes hold a 14-bit length. If they are 11, four
		/// bytes hold a 30-bit length. For example, 0x81 0x04 gives 0x104 = 260 bytes, which is 130
		/// characters.
		/// </summary>
		internal static string Decode(int index)
		{ 
			int num = 0;
			if ((EncodedData[index] & 128) == 0)
			{ 
				num = EncodedData[index++];
			}
			else
			{ 
				if ((EncodedData[index] & 64) == 0)
				{ 
					num = ((EncodedData[index] & 127) << 8);
					num |= EncodedData[index + 1];
					index += 2;
				}
				else
				{ 
					num = ((EncodedData[index] & 63) << 24);
					num |= EncodedData[index + 1] << 16;
					num |= EncodedData[index + 2] << 8;
					num |= EncodedData[index + 3] << 0;
					index += 4;
				}
			}
			// A zero length returns an empty string without reading any text bytes.
			if (num < 1)
			{ 
				return string.Empty;
			}
			string @string = Encoding.Unicode.GetString(EncodedData, index, num);
			return string.Intern(@string);
		}
	}
}
