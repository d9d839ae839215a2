// Stand-in for Chilkat.Tar (Chilkat .NET), which no package registry here serves.
// Only the members PSTConverterWizard calls. The archive work is done with SharpZipLib.
using System;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;

namespace Chilkat
{
    public class Tar
    {
        // Set only by a successful unlock. This stand-in accepts no unlock code,
        // so it stays false and WriteTarGz refuses, as the locked library does.
        private bool _unlocked;
        private string _dirRoot;

        /// <summary>Header style asked for ("gnu", "ustar", "pax"). Recorded only:
        /// the archive is written with SharpZipLib's GNU-style headers whatever the value.</summary>
        public string WriteFormat { get; set; } = "gnu";

        /// <summary>The library's licence check. The stand-in refuses every code.</summary>
        public bool UnlockComponent(string unlockCode)
        {
            _unlocked = false;
            return false;
        }

        /// <summary>Records the directory whose tree WriteTarGz archives; its own name is
        /// the top-level entry of the archive. False when the directory does not exist.</summary>
        public bool AddDirRoot(string dirPath)
        {
            if (string.IsNullOrEmpty(dirPath) || !Directory.Exists(dirPath))
                return false;
            _dirRoot = Path.GetFullPath(dirPath);
            return true;
        }

        /// <summary>Writes a gzip-compressed tar of the directory given to AddDirRoot.
        /// False when the component is not unlocked, no directory was added, or writing failed.</summary>
        public bool WriteTarGz(string tarGzPath)
        {
            if (!_unlocked || _dirRoot == null || string.IsNullOrEmpty(tarGzPath))
                return false;
            string outPath = Path.GetFullPath(tarGzPath);
            try
            {
                using (var file = File.Create(outPath))
                using (var gzip = new GZipOutputStream(file))
                using (var tar = new TarOutputStream(gzip, Encoding.UTF8))
                {
                    string top = Path.GetFileName(_dirRoot.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                    AddTree(tar, _dirRoot, string.IsNullOrEmpty(top) ? "" : top + "/", outPath);
                }
                return true;
            }
            catch (Exception)
            {
                try { File.Delete(outPath); } catch (Exception) { }
                return false;
            }
        }

        private static void AddTree(TarOutputStream tar, string dir, string prefix, string skipPath)
        {
            if (prefix.Length > 0)
                PutEntry(tar, dir, prefix);
            foreach (string file in Directory.GetFiles(dir))
            {
                if (string.Equals(Path.GetFullPath(file), skipPath, StringComparison.OrdinalIgnoreCase))
                    continue; // never archive the archive being written
                PutEntry(tar, file, prefix + Path.GetFileName(file));
            }
            foreach (string sub in Directory.GetDirectories(dir))
                AddTree(tar, sub, prefix + Path.GetFileName(sub) + "/", skipPath);
        }

        private static void PutEntry(TarOutputStream tar, string path, string name)
        {
            TarEntry entry = TarEntry.CreateEntryFromFile(path); // size, time, mode, type
            entry.Name = name;
            entry.TarHeader.Mode = entry.IsDirectory ? 0x1ED : 0x1A4; // 0755 / 0644
            tar.PutNextEntry(entry);
            if (!entry.IsDirectory)
            {
                using (var input = File.OpenRead(path))
                    input.CopyTo(tar);
            }
            tar.CloseEntry();
        }
    }

    /// <summary>Stand-in for Chilkat.Imap: the program only declares a field of this type.</summary>
    public class Imap
    {
    }
}
