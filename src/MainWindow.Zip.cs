using Localization;
using PSTConverterWizard.Strings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace PSTConverterWizard
{
    public partial class MainWindow : Form
    {
        private void CreateZipArchive(string sourceFolder, string zipFilePath)
        {
            // An exception outside the per-entry handlers ends the method: the archive file is
            // closed and the error shown.
            FileStream writeFile = null;
            try
            {
                // One local-header offset is added per entry, in directory-listing order, or -1
                // for an entry that could not be written; the second loop reads them back by the
                // entry's index, so both loops must visit the same entries in the same order.
                List<long> list = new List<long>();
                string[] fileSystemEntries = System.IO.Directory.GetFileSystemEntries(sourceFolder, StringDecoder.Decode(23198), SearchOption.AllDirectories);
                // Creates the archive, replacing any existing file at zipFilePath.
                writeFile = System.IO.File.Create(zipFilePath);
                // Local header: "PK\3\4" signature, version 45 (required for ZIP64), flag bit 11
                // for UTF-8 names, and method 0 (stored, uncompressed).
                byte[] array = new byte[]
                {
                    80,
                    75,
                    3,
                    4,
                    45,
                    0,
                    0,
                    8,
                    0,
                    0
                };
                for (int i = 0; i < fileSystemEntries.Length; i++)
                {
                    string file = fileSystemEntries[i];
                    int count = list.Count;
                    try
                    {
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(file);
                        string fileEntry = string.Empty;
                        // Strips the folder path and one separator, so sourceFolder must be passed
                        // without a trailing separator. For example, "C:\out" and "C:\out\a\b.ics"
                        // give "a\b.ics" before the replacement.
                        fileEntry = file.Remove(0, sourceFolder.Length + 1);
                        // Decoded strings rewrite the relative path into its entry-name form. The
                        // central loop applies the same pair so both names match byte for byte.
                        fileEntry = fileEntry.Replace(StringDecoder.Decode(3353), StringDecoder.Decode(19500));
                        bool flag = (fileInfo.Attributes & FileAttributes.Directory) == FileAttributes.Directory;
                        if (flag)
                        {
                            // Directory entries get the decoded marker appended and carry no data.
                            fileEntry += StringDecoder.Decode(19500);
                        }
                        // Records where this local header starts so the central directory can
                        // point to it. A 100-byte file with a 5-byte name takes 30 + 5 + 20 + 100
                        // = 155 bytes, so the next header starts 155 bytes later.
                        list.Add(writeFile.Position);
                        writeFile.Write(array, 0, 10);
                        try
                        {
                            // Fixed DOS time and date for every entry. The central record repeats
                            // the same four bytes.
                            byte[] bytes = new byte[]
                            {
                                35,
                                62,
                                167,
                                76
                            };
                            writeFile.Write(bytes, 0, 4);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                        int num = 0;
                        try
                        {
                            if (!flag)
                            {
                                byte[] array3 = System.IO.File.ReadAllBytes(file);
                                uint num2 = Crc32.Compute(array3);
                                byte[] bytes2 = new byte[]
                                {
                                    (byte)(num2 & 255u),
                                    (byte)((num2 >> 8) & 255u),
                                    (byte)((num2 >> 16) & 255u),
                                    (byte)((num2 >> 24) & 255u)
                                };
                                writeFile.Write(bytes2, 0, 4);
                                num = array3.Length;
                            }
                            else
                            {
                                // Directories get a CRC of zero, and num stays 0, so both recorded
                                // sizes are zero.
                                byte[] bytes3 = new byte[4];
                                writeFile.Write(bytes3, 0, 4);
                            }
                        }
                        catch
                        {
                            // Without its CRC the entry cannot be written; the catch below drops it.
                            throw;
                        }
                        // 0xFFFFFFFF for both compressed and uncompressed size tells readers the
                        // real sizes are in the ZIP64 extra field.
                        byte[] bytes4 = new byte[]
                        {
                            255,
                            255,
                            255,
                            255,
                            255,
                            255,
                            255,
                            255
                        };
                        writeFile.Write(bytes4, 0, 8);
                        byte[] bytes6 = Encoding.UTF8.GetBytes(fileEntry);
                        // Name length in two bytes, low byte first. For example, a 7-byte UTF-8
                        // name gives 7, 0.
                        short num3 = (short)bytes6.Length;
                        writeFile.WriteByte((byte)num3);
                        writeFile.WriteByte((byte)(num3 >> 8));
                        byte[] bytes5 = new byte[]
                        {
                            20,
                            0
                        };
                        writeFile.Write(bytes5, 0, 2);
                        writeFile.Write(bytes6, 0, bytes6.Length);
                        // ZIP64 extra field: header ID 0x0001 and a 16-byte body holding the
                        // uncompressed and the compressed size, which are equal for stored data.
                        byte[] bytes7 = new byte[]
                        {
                            1,
                            0,
                            16,
                            0
                        };
                        writeFile.Write(bytes7, 0, 4);
                        byte[] bytes8 = new byte[]
                        {
                            (byte)(num & 255),
                            (byte)((num >> 8) & 255),
                            (byte)((num >> 16) & 255),
                            (byte)((num >> 24) & 255)
                        };
                        // Size as eight bytes with the upper four always zero, because the length
                        // comes from an int byte-array length.
                        writeFile.Write(bytes8, 0, 4);
                        byte[] bytes9 = new byte[4];
                        writeFile.Write(bytes9, 0, 4);
                        writeFile.Write(bytes8, 0, 4);
                        writeFile.Write(bytes9, 0, 4);
                        if (!flag)
                        {
                            // The file is read again to store its bytes. They must match the CRC
                            // and size written above, because there is no data descriptor.
                            byte[] array4 = System.IO.File.ReadAllBytes(file);
                            writeFile.Write(array4, 0, array4.Length);
                        }
                    }
                    catch
                    {
                        // An entry that fails part way is cut off the archive again, and its
                        // offset is -1, so the central directory leaves it out.
                        if (list.Count > count)
                        {
                            writeFile.SetLength(list[count]);
                            writeFile.Position = list[count];
                            list[count] = -1;
                        }
                        else
                            list.Add(-1);
                        continue;
                    }
                }
                // Start of the central directory, needed for its size and its offset in the ZIP64
                // end record.
                long position2 = writeFile.Position;
                // Central header: signature, version made by 45, version needed 10, UTF-8 flag and
                // stored method, matching the local header.
                byte[] array5 = new byte[]
                {
                    80,
                    75,
                    1,
                    2,
                    45,
                    0,
                    10,
                    0,
                    0,
                    8,
                    0,
                    0
                };
                int num4 = 0;
                for (int i = 0; i < fileSystemEntries.Length; i++)
                {
                    string file = fileSystemEntries[i];
                    if (list[i] < 0)
                        continue;
                    long position4 = writeFile.Position;
                    try
                    {
                        System.IO.FileInfo fileInfo2 = new System.IO.FileInfo(file);
                        string fileEntry = string.Empty;
                        fileEntry = file.Remove(0, sourceFolder.Length + 1);
                        fileEntry = fileEntry.Replace(StringDecoder.Decode(3353), StringDecoder.Decode(19500));
                        bool flag4 = (fileInfo2.Attributes & FileAttributes.Directory) == FileAttributes.Directory;
                        if (flag4)
                        {
                            fileEntry += StringDecoder.Decode(19500);
                        }
                        writeFile.Write(array5, 0, 12);
                        try
                        {
                            byte[] bytes10 = new byte[]
                            {
                                35,
                                62,
                                167,
                                76
                            };
                            writeFile.Write(bytes10, 0, 4);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                        int num5 = 0;
                        try
                        {
                            if (!flag4)
                            {
                                byte[] array6 = System.IO.File.ReadAllBytes(file);
                                uint num6 = Crc32.Compute(array6);
                                byte[] bytes11 = new byte[]
                                {
                                    (byte)(num6 & 255u),
                                    (byte)((num6 >> 8) & 255u),
                                    (byte)((num6 >> 16) & 255u),
                                    (byte)((num6 >> 24) & 255u)
                                };
                                writeFile.Write(bytes11, 0, 4);
                                num5 = array6.Length;
                            }
                            else
                            {
                                byte[] bytes12 = new byte[4];
                                writeFile.Write(bytes12, 0, 4);
                            }
                        }
                        catch
                        {
                            // Without its CRC the record cannot be written; the catch below drops it.
                            throw;
                        }
                        byte[] bytes13 = new byte[]
                        {
                            255,
                            255,
                            255,
                            255,
                            255,
                            255,
                            255,
                            255
                        };
                        writeFile.Write(bytes13, 0, 8);
                        byte[] bytes17 = Encoding.UTF8.GetBytes(fileEntry);
                        short num7 = (short)bytes17.Length;
                        writeFile.WriteByte((byte)num7);
                        writeFile.WriteByte((byte)(num7 >> 8));
                        byte[] bytes14 = new byte[]
                        {
                            28,
                            0
                        };
                        // Extra field length 28: a 4-byte header plus 24 bytes for both sizes and
                        // the local header offset.
                        writeFile.Write(bytes14, 0, 2);
                        // Comment length, starting disk, internal attributes and the lower half of
                        // the external attributes, all zero.
                        byte[] bytes15 = new byte[8];
                        writeFile.Write(bytes15, 0, 8);
                        // Fixed upper half of the external attributes, then a relative offset of
                        // 0xFFFFFFFF, which sends readers to the 64-bit offset in the extra field.
                        byte[] bytes16 = new byte[]
                        {
                            237,
                            65,
                            255,
                            255,
                            255,
                            255
                        };
                        writeFile.Write(bytes16, 0, 6);
                        writeFile.Write(bytes17, 0, bytes17.Length);
                        byte[] bytes18 = new byte[]
                        {
                            1,
                            0,
                            24,
                            0
                        };
                        writeFile.Write(bytes18, 0, 4);
                        byte[] bytes19 = new byte[]
                        {
                            (byte)(num5 & 255),
                            (byte)((num5 >> 8) & 255),
                            (byte)((num5 >> 16) & 255),
                            (byte)((num5 >> 24) & 255)
                        };
                        writeFile.Write(bytes19, 0, 4);
                        byte[] bytes20 = new byte[4];
                        writeFile.Write(bytes20, 0, 4);
                        writeFile.Write(bytes19, 0, 4);
                        writeFile.Write(bytes20, 0, 4);
                        // Eight-byte little-endian offset of this entry's local header, taken from
                        // the offset list at this entry's index.
                        byte[] bytes21 = new byte[]
                        {
                            (byte)(list[i] & 255L),
                            (byte)((list[i] >> 8) & 255L),
                            (byte)((list[i] >> 16) & 255L),
                            (byte)((list[i] >> 24) & 255L),
                            (byte)((list[i] >> 32) & 255L),
                            (byte)((list[i] >> 40) & 255L),
                            (byte)((list[i] >> 48) & 255L),
                            (byte)((list[i] >> 56) & 255L)
                        };
                        writeFile.Write(bytes21, 0, 8);
                        // Counts the central records written in full; the end records give this
                        // count.
                        num4++;
                    }
                    catch
                    {
                        // A record that fails part way is cut off again; its local entry stays
                        // unlisted.
                        writeFile.SetLength(position4);
                        writeFile.Position = position4;
                        continue;
                    }
                }
                // End of the central directory, and the offset stored in the ZIP64 locator.
                long position3 = writeFile.Position;
                // ZIP64 end record. The size field 44 excludes the signature and the size field
                // itself.
                byte[] array7 = new byte[]
                {
                    80,
                    75,
                    6,
                    6,
                    44,
                    0,
                    0,
                    0,
                    0,
                    0,
                    0,
                    0,
                    45,
                    0,
                    10,
                    0
                };
                try
                {
                    writeFile.Write(array7, 0, array7.Length);
                }
                catch
                {
                }
                // Eight zero bytes, reused below as zero fill of 8, 4 or 3 bytes.
                byte[] bytes22 = new byte[8];
                writeFile.Write(bytes22, 0, 8);
                // Entry count is the number of central records. It is written as eight bytes for
                // this disk and again for the total.
                byte[] bytes23 = new byte[]
                {
                    (byte)(num4 & 255),
                    (byte)((num4 >> 8) & 255),
                    (byte)((num4 >> 16) & 255),
                    (byte)((num4 >> 24) & 255)
                };
                writeFile.Write(bytes23, 0, 4);
                writeFile.Write(bytes22, 0, 4);
                writeFile.Write(bytes23, 0, 4);
                writeFile.Write(bytes22, 0, 4);
                // Central directory size is the span between its start and the ZIP64 end record.
                // For two entries with 5-byte names: 2 × (46 + 5 + 28) = 158 bytes.
                long centralDirectorySize = position3 - position2;
                byte[] bytes24 = new byte[]
                {
                    (byte)(centralDirectorySize & 255L),
                    (byte)((centralDirectorySize >> 8) & 255L),
                    (byte)((centralDirectorySize >> 16) & 255L),
                    (byte)((centralDirectorySize >> 24) & 255L),
                    (byte)((centralDirectorySize >> 32) & 255L),
                    (byte)((centralDirectorySize >> 40) & 255L),
                    (byte)((centralDirectorySize >> 48) & 255L),
                    (byte)((centralDirectorySize >> 56) & 255L)
                };
                writeFile.Write(bytes24, 0, 8);
                byte[] bytes25 = new byte[]
                {
                    (byte)(position2 & 255L),
                    (byte)((position2 >> 8) & 255L),
                    (byte)((position2 >> 16) & 255L),
                    (byte)((position2 >> 24) & 255L),
                    (byte)((position2 >> 32) & 255L),
                    (byte)((position2 >> 40) & 255L),
                    (byte)((position2 >> 48) & 255L),
                    (byte)((position2 >> 56) & 255L)
                };
                writeFile.Write(bytes25, 0, 8);
                // ZIP64 locator: the disk holding the ZIP64 end record, its offset, and a total
                // disk count of 1.
                byte[] array8 = new byte[]
                {
                    80,
                    75,
                    6,
                    7
                };
                try
                {
                    writeFile.Write(array8, 0, array8.Length);
                }
                catch
                {
                }
                writeFile.Write(bytes22, 0, 4);
                bytes25 = new byte[]
                {
                    (byte)(position3 & 255L),
                    (byte)((position3 >> 8) & 255L),
                    (byte)((position3 >> 16) & 255L),
                    (byte)((position3 >> 24) & 255L),
                    (byte)((position3 >> 32) & 255L),
                    (byte)((position3 >> 40) & 255L),
                    (byte)((position3 >> 48) & 255L),
                    (byte)((position3 >> 56) & 255L)
                };
                writeFile.Write(bytes25, 0, 8);
                writeFile.WriteByte(1);
                writeFile.Write(bytes22, 0, 3);
                // Classic end record. Its 0xFFFF counts and 0xFFFFFFFF size and offset point
                // readers to the ZIP64 records. The final two zero bytes are the comment length.
                byte[] array9 = new byte[]
                {
                    80,
                    75,
                    5,
                    6
                };
                try
                {
                    writeFile.Write(array9, 0, array9.Length);
                }
                catch
                {
                }
                byte[] bytes26 = new byte[]
                {
                    255,
                    255,
                    255,
                    255,
                    255,
                    255,
                    255,
                    255,
                    255,
                    255,
                    255,
                    255,
                    255,
                    255,
                    255,
                    255,
                    0,
                    0
                };
                try
                {
                    writeFile.Write(bytes26, 0, bytes26.Length);
                }
                catch
                {
                }
                writeFile.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                if (writeFile != null)
                    writeFile.Close();
            }
        }
    }
}
