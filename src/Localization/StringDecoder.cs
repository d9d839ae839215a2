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
		/// Each entry starts with a byte-length prefix. If the high bit is clear, the prefix is 1
		/// byte. If the top bits are 10, it is 2 bytes holding 14 bits, and if they are 11, it is 4
		/// bytes holding 30 bits. For example, the bytes 0x80 0x0A give 10 bytes, which is 5 UTF-16
		/// characters.
		/// </summary>
		internal static string Decode(int index)
		{ 
			int num = 0;
			if ((EncodedData[(int)index] & 128) == 0)
			{ 
				num = (int)EncodedData[(int)(index++)];
			}
			else
			{ 
				if ((EncodedData[(int)index] & 64) == 0)
				{ 
					num = ((int)(EncodedData[(int)index] & 127) << 8);
					num |= (int)EncodedData[(int)(index + 1)];
					index += 2;
				}
				else
				{ 
					num = ((int)(EncodedData[(int)index] & 63) << 24);
					num |= (int)EncodedData[(int)(index + 1)] << 16;
					num |= (int)EncodedData[(int)(index + 2)] << 8;
					num |= (int)EncodedData[(int)(index + 3)] << 0;
					index += 4;
				}
			}
			// A zero length returns empty without reading any text bytes.
			if (num < 1)
			{ 
				return string.Empty;
			}
			string @string = Encoding.Unicode.GetString(EncodedData, (int)index, num);
			return string.Intern(@string);
		}
	}
}
