// Stand-in for the program's hidden string table. By the project's rule it decodes nothing:
// it returns a blank table in which every entry is the empty string, except the seven keys of
// the form's resources, each holding its own index in digits (see MainWindow.resx).
using System.IO;
using System.Text;

namespace Localization
{
    internal static class EncodedStringTable
    {
        private static readonly int[] ResourceKeys = { 8906, 9449, 9542, 9896, 11164, 14751, 14899 };

        internal static byte[] Read(uint key, Stream resource)
        {
            byte[] table = new byte[40000];
            foreach (int index in ResourceKeys)
            {
                byte[] text = Encoding.Unicode.GetBytes(index.ToString());
                table[index] = (byte)text.Length;
                text.CopyTo(table, index + 1);
            }
            return table;
        }
    }
}
