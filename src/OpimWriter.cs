/*
 * Writes fixed byte arrays from OPIM to disk as companion files named "._" plus the target name,
 * placed beside each target. DumpRGEFiles builds a folder layout made of an Archive text file and
 * a Contents directory holding Info.plist and PkgInfo. Each of these items gets its own companion
 * file through WriteOPIM.
 */
using System;
using System.IO;

namespace PSTConverterWizard
{
    public class OpimWriter
    {
        /// <summary>
        /// pathToRGEFolder must end with a separator, because "Archive" and "Contents" are appended
        /// to it directly.
        /// </summary>
        public static void DumpRGEFiles(string pathToRGEFolder)
        {
            //write rgedata
            #region Write RGE Archive
            StreamWriter sw = new StreamWriter(pathToRGEFolder + "Archive");
            sw.Write(OPIM.Archive);
            sw.Flush();
            sw.Close();

            WriteOPIM(pathToRGEFolder + "Archive", OPIMType.Text);
            #endregion

            //write Contents
            #region Write Contents
            string mac_folder = pathToRGEFolder + "Contents";
            // The directory must exist before Info.plist and PkgInfo can be created inside it.
            Directory.CreateDirectory(mac_folder);
            WriteOPIM(mac_folder, OPIMType.Directory);

            FileStream file3 = new FileStream(mac_folder + "\\Info.plist", FileMode.Create, FileAccess.Write);
            file3.Write(OPIM.Info, 0, OPIM.Info.Length);
            file3.Close();
            WriteOPIM(mac_folder + "\\Info.plist", OPIMType.Info);

            FileStream file4 = new FileStream(mac_folder + "\\PkgInfo", FileMode.Create, FileAccess.Write);
            file4.Write(OPIM.PkgInfo, 0, OPIM.PkgInfo.Length);
            file4.Close();
            WriteOPIM(mac_folder + "\\PkgInfo", OPIMType.PkgInfo);
            #endregion                
        }

        /// <summary>
        /// Picks the companion content for the type. Unlisted types return without writing
        /// anything.
        /// </summary>
        public static void WriteOPIM(string file, OPIMType type)
        {
            byte[] content = null;

            switch (type)
            {
                case OPIMType.MBox:
                    content = OPIM.MBOXOPIM;
                    break;
                case OPIMType.VCard:
                    content = OPIM.VCARDOPIM;
                    break;
                case OPIMType.Text:
                    content = OPIM.TEXTOPIM;
                    break;
                case OPIMType.Directory:
                    content = OPIM.folderOPIM;
                    break;
                case OPIMType.Info:
                    content = OPIM.InfoPlistOPIM;
                    break;
                case OPIMType.PkgInfo:
                    content = OPIM.PkgInfoOPIM;
                    break;
                default:
                    return;
            }

            // A trailing backslash is trimmed so GetFileName returns the folder name. For example,
            // "C:\x\Contents\" becomes "C:\x\Contents", and the companion is written as
            // "C:\x\._Contents".
            if (type == OPIMType.Directory)
            {
                file = file.TrimEnd('\\');
            }
            string dir = Path.GetDirectoryName(file);
            string filename = Path.GetFileName(file);
            string opimfilename = dir + "\\._" + filename;
            FileStream opimfile = new FileStream(opimfilename, FileMode.Create, FileAccess.Write);
            opimfile.Write(content, 0, content.Length);
            // For vCards, the four bytes at offset 88 are overwritten with random bytes after the
            // content is written. As a result, each vCard companion file differs.
            if (type == OPIMType.VCard)
            {
                opimfile.Seek(88, SeekOrigin.Begin);
                byte[] buffer = new byte[4];
                rnd.NextBytes(buffer);
                opimfile.Write(buffer, 0, 4);
            }
            opimfile.Close();
        }

        public static Random rnd = new Random();
    }
}
