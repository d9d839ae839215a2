/*
 * Packs every file and directory under a source folder into one ZIP archive, copying file bytes
 * as-is without compression. A first pass writes a local header with CRC and sizes for each entry,
 * in the order the directory listing returns them, followed by the file's bytes, and records where
 * that header began. A second pass walks the same listing and writes a central record for each
 * entry whose local part was written, pointing back at the recorded offset. Three closing records
 * then give the number of central records, the central directory's size and where it starts.
 */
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
        /// <summary>
        /// Both arguments are full paths, and zipFilePath is created or replaced. Entry names are
        /// built by stripping sourceFolder plus one more character from each listed path, so
        /// sourceFolder is expected without a trailing separator. Nothing is returned, and errors
        /// are reported through a message box.
        /// </summary>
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
                List<long> localHeaderOffsets = new List<long>();
                // Lists files and directories at every depth below sourceFolder, filtered by a
                // decoded pattern. Both loops index into this one array, which keeps offsets and
                // entries aligned.
                string[] fileSystemEntries = System.IO.Directory.GetFileSystemEntries(sourceFolder, StringDecoder.Decode(23198), SearchOption.AllDirectories);
                // File.Create truncates an existing file at this path, so an earlier archive is
                // replaced rather than appended to.
                writeFile = System.IO.File.Create(zipFilePath);
                // These ten fixed bytes open every local header. The four bytes after them come
                // from the block below.
                byte[] localHeaderStart = new byte[]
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
                    // Each iteration adds exactly one element to localHeaderOffsets, either in the
                    // try or in its catch, so entryIndex equals i here. The second loop relies on
                    // this when it reads localHeaderOffsets[i].
                    int entryIndex = localHeaderOffsets.Count;
                    try
                    {
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(file);
                        string fileEntry = string.Empty;
                        // Drops the folder prefix and the character after it. For example,
                        // sourceFolder C:\data and entry C:\data\sub\a.txt give sub\a.txt.
                        fileEntry = file.Remove(0, sourceFolder.Length + 1);
                        // The second loop applies the same replacement, so the local and central
                        // names match byte for byte.
                        fileEntry = fileEntry.Replace(StringDecoder.Decode(3353), StringDecoder.Decode(19500));
                        // FileInfo reports attributes for a directory path too, which is how
                        // directories are told apart from files here.
                        bool isDirectory = (fileInfo.Attributes & FileAttributes.Directory) == FileAttributes.Directory;
                        if (isDirectory)
                        {
                            fileEntry += StringDecoder.Decode(19500);
                        }
                        // The offset is taken before any byte of the entry is written. It marks
                        // both where the central record must point and the point the catch
                        // truncates back to.
                        localHeaderOffsets.Add(writeFile.Position);
                        writeFile.Write(localHeaderStart, 0, 10);
                        try
                        {
                            // These four fixed bytes are written for every entry, in both the
                            // local header and the central record, whatever the file.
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
                        int dataSize = 0;
                        try
                        {
                            if (!isDirectory)
                            {
                                byte[] fileData = System.IO.File.ReadAllBytes(file);
                                // The CRC is computed over the whole file held in memory. For
                                // example, a CRC of 0x12345678 is written as the bytes 0x78, 0x56,
                                // 0x34, 0x12, lowest first.
                                uint crc = Crc32.Compute(fileData);
                                byte[] crcBytes = new byte[]
                                {
                                    (byte)(crc & 255u),
                                    (byte)((crc >> 8) & 255u),
                                    (byte)((crc >> 16) & 255u),
                                    (byte)((crc >> 24) & 255u)
                                };
                                writeFile.Write(crcBytes, 0, 4);
                                // Kept for the size values written after the name. For a directory
                                // it stays 0.
                                dataSize = fileData.Length;
                            }
                            else
                            {
                                // Directories get a CRC of zero, and dataSize stays 0, so both recorded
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
                        // Eight 255 bytes fill the header fields after the CRC. The entry's real
                        // size is written in the block after the name instead.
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
                        byte[] nameBytes = Encoding.UTF8.GetBytes(fileEntry);
                        // The length counts UTF-8 bytes, not characters, and is written low byte
                        // first. A 300-byte name gives 44 then 1.
                        short nameLength = (short)nameBytes.Length;
                        writeFile.WriteByte((byte)nameLength);
                        writeFile.WriteByte((byte)(nameLength >> 8));
                        // 20 is the byte count of the block written after the name: four bytes
                        // from the next array plus four four-byte size values, 4 + 16 = 20.
                        // Changing that block means changing this number.
                        byte[] extraFieldLength = new byte[]
                        {
                            20,
                            0
                        };
                        writeFile.Write(extraFieldLength, 0, 2);
                        writeFile.Write(nameBytes, 0, nameBytes.Length);
                        // The last two bytes give 16, the length of the four four-byte size values
                        // that follow.
                        byte[] bytes7 = new byte[]
                        {
                            1,
                            0,
                            16,
                            0
                        };
                        writeFile.Write(bytes7, 0, 4);
                        // Only the low 32 bits come from dataSize. The four bytes written after
                        // each copy are zero.
                        byte[] sizeLowBytes = new byte[]
                        {
                            (byte)(dataSize & 255),
                            (byte)((dataSize >> 8) & 255),
                            (byte)((dataSize >> 16) & 255),
                            (byte)((dataSize >> 24) & 255)
                        };
                        writeFile.Write(sizeLowBytes, 0, 4);
                        byte[] bytes9 = new byte[4];
                        writeFile.Write(bytes9, 0, 4);
                        // The same size is written twice because the data is copied without
                        // compression, so stored and original sizes are equal.
                        writeFile.Write(sizeLowBytes, 0, 4);
                        writeFile.Write(bytes9, 0, 4);
                        if (!isDirectory)
                        {
                            // The bytes are copied verbatim after the header, so their length
                            // matches the dataSize recorded above.
                            byte[] fileData = System.IO.File.ReadAllBytes(file);
                            writeFile.Write(fileData, 0, fileData.Length);
                        }
                    }
                    catch
                    {
                        // An entry that fails part way is cut off the archive again, and its
                        // offset is -1, so the central directory leaves it out.
                        if (localHeaderOffsets.Count > entryIndex)
                        {
                            // Truncating to the entry's start removes whatever part of its header
                            // or data got written. Resetting Position makes the next entry start
                            // there.
                            writeFile.SetLength(localHeaderOffsets[entryIndex]);
                            writeFile.Position = localHeaderOffsets[entryIndex];
                            localHeaderOffsets[entryIndex] = -1;
                        }
                        else
                            localHeaderOffsets.Add(-1);
                        // The else branch runs when the failure came before the offset was
                        // recorded, for example while shortening the path. Adding -1 keeps one
                        // element per listed entry.
                        continue;
                    }
                }
                // The central directory starts right after the last surviving local entry.
                long centralDirectoryStart = writeFile.Position;
                // Central records open with these twelve fixed bytes, where local headers have
                // ten. As in the local header, the four fixed bytes, the CRC, eight 255 bytes and
                // the name length follow.
                byte[] centralHeaderStart = new byte[]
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
                // Only records written in full are counted, so entries that failed in either loop
                // are left out of the totals.
                int centralRecordCount = 0;
                for (int i = 0; i < fileSystemEntries.Length; i++)
                {
                    string file = fileSystemEntries[i];
                    // Entries marked -1 in the first loop have no local header and get no central
                    // record.
                    if (localHeaderOffsets[i] < 0)
                        continue;
                    long recordStart = writeFile.Position;
                    try
                    {
                        // The name and the directory test repeat the first loop. Any difference
                        // between the two would give a central name that does not match its local
                        // header.
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(file);
                        string fileEntry = string.Empty;
                        fileEntry = file.Remove(0, sourceFolder.Length + 1);
                        fileEntry = fileEntry.Replace(StringDecoder.Decode(3353), StringDecoder.Decode(19500));
                        bool isDirectory = (fileInfo.Attributes & FileAttributes.Directory) == FileAttributes.Directory;
                        if (isDirectory)
                        {
                            fileEntry += StringDecoder.Decode(19500);
                        }
                        writeFile.Write(centralHeaderStart, 0, 12);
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
                        int dataSize = 0;
                        try
                        {
                            if (!isDirectory)
                            {
                                // The file is read from disk again to get the CRC for this record.
                                byte[] fileData = System.IO.File.ReadAllBytes(file);
                                uint crc = Crc32.Compute(fileData);
                                byte[] crcBytes = new byte[]
                                {
                                    (byte)(crc & 255u),
                                    (byte)((crc >> 8) & 255u),
                                    (byte)((crc >> 16) & 255u),
                                    (byte)((crc >> 24) & 255u)
                                };
                                writeFile.Write(crcBytes, 0, 4);
                                dataSize = fileData.Length;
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
                        byte[] nameBytes = Encoding.UTF8.GetBytes(fileEntry);
                        short nameLength = (short)nameBytes.Length;
                        writeFile.WriteByte((byte)nameLength);
                        writeFile.WriteByte((byte)(nameLength >> 8));
                        // 28 is the byte count of the block after the name: four bytes from the
                        // next array, four four-byte size values and the eight-byte offset, 4 + 16
                        // + 8 = 28.
                        byte[] extraFieldLength = new byte[]
                        {
                            28,
                            0
                        };
                        writeFile.Write(extraFieldLength, 0, 2);
                        // Eight zero bytes and six fixed bytes sit between the extra length and
                        // the name in every central record. They do not depend on the entry.
                        byte[] bytes15 = new byte[8];
                        writeFile.Write(bytes15, 0, 8);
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
                        writeFile.Write(nameBytes, 0, nameBytes.Length);
                        // The last two bytes give 24, the size values plus the offset that follow,
                        // 16 + 8 = 24.
                        byte[] bytes18 = new byte[]
                        {
                            1,
                            0,
                            24,
                            0
                        };
                        writeFile.Write(bytes18, 0, 4);
                        byte[] sizeLowBytes = new byte[]
                        {
                            (byte)(dataSize & 255),
                            (byte)((dataSize >> 8) & 255),
                            (byte)((dataSize >> 16) & 255),
                            (byte)((dataSize >> 24) & 255)
                        };
                        writeFile.Write(sizeLowBytes, 0, 4);
                        byte[] bytes20 = new byte[4];
                        writeFile.Write(bytes20, 0, 4);
                        writeFile.Write(sizeLowBytes, 0, 4);
                        writeFile.Write(bytes20, 0, 4);
                        // Eight-byte little-endian offset of this entry's local header, taken from
                        // the offset list at this entry's index.
                        byte[] bytes21 = new byte[]
                        {
                            (byte)(localHeaderOffsets[i] & 255L),
                            (byte)((localHeaderOffsets[i] >> 8) & 255L),
                            (byte)((localHeaderOffsets[i] >> 16) & 255L),
                            (byte)((localHeaderOffsets[i] >> 24) & 255L),
                            (byte)((localHeaderOffsets[i] >> 32) & 255L),
                            (byte)((localHeaderOffsets[i] >> 40) & 255L),
                            (byte)((localHeaderOffsets[i] >> 48) & 255L),
                            (byte)((localHeaderOffsets[i] >> 56) & 255L)
                        };
                        writeFile.Write(bytes21, 0, 8);
                        // Counts the central records written in full; the end records give this
                        // count.
                        centralRecordCount++;
                    }
                    catch
                    {
                        // A record that fails part way is cut off again; its local entry stays
                        // unlisted.
                        writeFile.SetLength(recordStart);
                        writeFile.Position = recordStart;
                        continue;
                    }
                }
                // This is also where the first closing record begins, and the second closing
                // record points back to it.
                long centralDirectoryEnd = writeFile.Position;
                // Sixteen fixed bytes open the first closing record, and eight zero bytes follow
                // before the counts.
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
                // Reused below as zero padding of eight, four and three bytes.
                byte[] zeroBytes = new byte[8];
                writeFile.Write(zeroBytes, 0, 8);
                // Entry count is the number of central records. It is written as eight bytes for
                // this disk and again for the total.
                byte[] entryCountBytes = new byte[]
                {
                    (byte)(centralRecordCount & 255),
                    (byte)((centralRecordCount >> 8) & 255),
                    (byte)((centralRecordCount >> 16) & 255),
                    (byte)((centralRecordCount >> 24) & 255)
                };
                writeFile.Write(entryCountBytes, 0, 4);
                writeFile.Write(zeroBytes, 0, 4);
                writeFile.Write(entryCountBytes, 0, 4);
                writeFile.Write(zeroBytes, 0, 4);
                // For example, a directory that starts at offset 1000 and ends at 1250 has a size
                // of 250, written as eight bytes lowest first.
                long centralDirectorySize = centralDirectoryEnd - centralDirectoryStart;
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
                // This is the start offset of the central directory, from which a reader finds the
                // first central record.
                byte[] offsetBytes = new byte[]
                {
                    (byte)(centralDirectoryStart & 255L),
                    (byte)((centralDirectoryStart >> 8) & 255L),
                    (byte)((centralDirectoryStart >> 16) & 255L),
                    (byte)((centralDirectoryStart >> 24) & 255L),
                    (byte)((centralDirectoryStart >> 32) & 255L),
                    (byte)((centralDirectoryStart >> 40) & 255L),
                    (byte)((centralDirectoryStart >> 48) & 255L),
                    (byte)((centralDirectoryStart >> 56) & 255L)
                };
                writeFile.Write(offsetBytes, 0, 8);
                // The second closing record locates the first one.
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
                // Four zero bytes come first, then the offset at which the first closing record
                // was written.
                writeFile.Write(zeroBytes, 0, 4);
                offsetBytes = new byte[]
                {
                    (byte)(centralDirectoryEnd & 255L),
                    (byte)((centralDirectoryEnd >> 8) & 255L),
                    (byte)((centralDirectoryEnd >> 16) & 255L),
                    (byte)((centralDirectoryEnd >> 24) & 255L),
                    (byte)((centralDirectoryEnd >> 32) & 255L),
                    (byte)((centralDirectoryEnd >> 40) & 255L),
                    (byte)((centralDirectoryEnd >> 48) & 255L),
                    (byte)((centralDirectoryEnd >> 56) & 255L)
                };
                writeFile.Write(offsetBytes, 0, 8);
                // A four-byte value of 1, low byte first, closes this record.
                writeFile.WriteByte(1);
                writeFile.Write(zeroBytes, 0, 3);
                // Third and last closing record.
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
                // Sixteen 255 bytes and two zero bytes. None of this comes from the entries, so
                // the counts, size and offset computed above appear only in the first closing
                // record.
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
                // Closes the file on success. The outer catch closes it when a failure escapes.
                writeFile.Close();
            }
            catch (Exception ex)
            {
                // The file is left as far as it got, and a partly written archive is not deleted.
                MessageBox.Show(ex.Message);
                if (writeFile != null)
                    writeFile.Close();
            }
        }
    }
}
