/*
 * Compares OpimWriter's output with the text and byte constants held in OPIM. One test checks the
 * package folder with its ._ companion files, and the other checks the companion written beside a
 * vCard. Each test writes into its own GUID-named temporary folder, so runs never read each
 * other's files.
 */
using System;
using System.IO;
using PSTConverterWizard;
using Xunit;

public class OpimWriterTests
{
    [Fact]
    public void DumpRGEFilesWritesThePackageWithItsCompanionFiles()
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        // The folder is passed with a trailing backslash, and the asserted paths show the files
        // land directly inside it, with Info.plist, PkgInfo and their companions under Contents.
        OpimWriter.DumpRGEFiles(folder + "\\");

        Assert.Equal(OPIM.Archive, File.ReadAllText(Path.Combine(folder, "Archive")));
        Assert.Equal(OPIM.TEXTOPIM, File.ReadAllBytes(Path.Combine(folder, "._Archive")));
        Assert.Equal(OPIM.folderOPIM, File.ReadAllBytes(Path.Combine(folder, "._Contents")));
        Assert.Equal(OPIM.Info, File.ReadAllBytes(Path.Combine(folder, "Contents", "Info.plist")));
        Assert.Equal(OPIM.InfoPlistOPIM, File.ReadAllBytes(Path.Combine(folder, "Contents", "._Info.plist")));
        Assert.Equal(OPIM.PkgInfo, File.ReadAllBytes(Path.Combine(folder, "Contents", "PkgInfo")));
        Assert.Equal(OPIM.PkgInfoOPIM, File.ReadAllBytes(Path.Combine(folder, "Contents", "._PkgInfo")));
    }

    [Fact]
    public void VCardCompanionsDifferOnlyInTheirRandomBytes()
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        OpimWriter.WriteOPIM(folder + "\\a.vcf", OPIMType.VCard);
        OpimWriter.WriteOPIM(folder + "\\b.vcf", OPIMType.VCard);
        byte[] a = File.ReadAllBytes(Path.Combine(folder, "._a.vcf"));
        byte[] b = File.ReadAllBytes(Path.Combine(folder, "._b.vcf"));

        Assert.Equal(OPIM.VCARDOPIM.Length, a.Length);
        // Indices 88 to 91 inclusive are skipped because they hold the random bytes; every other
        // byte must match the template. The NotEqual check below shows that two writes do differ.
        for (int i = 0; i < a.Length; i++)
            if (i < 88 || i > 91) Assert.Equal(OPIM.VCARDOPIM[i], a[i]);
        Assert.NotEqual(a, b);
    }
}
