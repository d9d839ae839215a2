using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Mbox;
using PSTConverterWizard;
using Xunit;

/// <summary>
/// Reading the sources: the calendar table, the Notes merge (ConvertSources), the date filter's
/// unset date, the folder tree and the tar.gz run.
/// </summary>
public class SourceMendTests
{
    /// <summary>
    /// Code page 28591 maps each character to one byte, so ä is compared byte for byte.
    /// </summary>
    static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

    static string Record(string text)
    {
        // The framing that the merge writes around each entry it reads.
        return "FILE_START_IDENTIFIER____END_IDENTIFIER\r\n\r\n" + text + "__END_IDENTIFIER\r\n\r\n";
    }

    [Fact]
    public void ConnectDbReadsEachCalendarColumnIntoItsEntry()
    {
        string db = WindowDriver.NewFolder() + "/cal.db";
        // Tab-separated: the table name, a header line, then one row.
        File.WriteAllText(db, "Calendar\nSubject\tStartTime\tEndTime\tLocation\tBody\nTalk\t10:00\t11:00\tRoom 1\tNotes\n");
        using (var driver = new WindowDriver())
        {
            // The database has to be open before ConnectDB; Wait blocks until it is.
            driver.Get<EseView.MainViewModel>("ViewModel").OpenDatabaseAsync(db, false).Wait();
            StreamWriter final = null;
            driver.Window.ConnectDB(db, ref final, "", false, db, 0, 0, false, "Calendar");
            var entry = driver.Get<LinkedList<MainWindow.StoreDBContainersTableCal>>("calendarContainers").Single();
            Assert.Equal(new[] { "10:00", "11:00", "Room 1", "Notes" }, new[] { entry.szStartDate, entry.szEndDate, entry.szLocation, entry.szSummary });
        }
    }

    [Fact]
    public void MergingANoteFolderWritesTheEditedRecordBytesAndCopiesItsImageIntoImagesTemp()
    {
        // Mono lists the folder root\src as root\src/x.nsf, so the code takes src/x.nsf as the
        // note folder's name and looks for its images in root/src/src/x.nsf/files.
        string root = WindowDriver.NewFolder(), output = WindowDriver.NewFolder();
        Directory.CreateDirectory(root + "/src/x.nsf");
        Directory.CreateDirectory(root + "/src/src/x.nsf/files");
        File.WriteAllText(root + "/src/src/x.nsf/files/pic1", "png");
        // The edit drops ",&quot;", the 27 x and pic1: 7 + 27 + 4 = 38 characters. pic1 is the
        // image name, copied from the files folder.
        File.WriteAllText(root + "/src/x.nsf/00000001", "H\u00e4llo ImgDataPath ,&quot;" + new string('x', 27) + "pic1.png&quot; end", Latin1);
        using (var driver = new WindowDriver())
        {
            driver.Set("exportDirectory", output);
            Assert.True((bool)driver.Call("ConvertSources", output + "\\merged.nsf", root + "\\src"));
        }
        Assert.Equal(Record("H\u00e4llo ImgDataPath .png&quot; end"), File.ReadAllText(output + "/merged.nsf", Latin1));
        // The image is copied under its name without the extension.
        Assert.True(File.Exists(output + "/imagesTemp/pic1"));
    }

    [Fact]
    public void AnNsfListedAfterALogIsAppendedAndCountedInTheOffsets()
    {
        string root = WindowDriver.NewFolder();
        File.WriteAllText(root + "/a.log", "A1");
        File.WriteAllText(root + "/db.nsf", "NSFDATA");
        File.WriteAllText(root + "/b.log", "B2");
        using (var driver = new WindowDriver())
        {
            driver.Set("exportDirectory", root);
            // Sources are merged in list order: a .log is framed as a record, a .nsf is copied as
            // it stands.
            driver.Get<List<string>>("folderNames").AddRange(new[] { root + "\\a.log", root + "\\db.nsf", root + "\\b.log" });
            // Cleared so that only this merge's offsets are compared.
            driver.Get<List<int>>("entryOffsets").Clear();
            Assert.True((bool)driver.Call("ConvertSources", root + "\\merged.nsf", root));
            // Record("A1") is 65 characters long, so b.log starts at 65 + 7 = 72; the .nsf gets no
            // offset of its own.
            Assert.Equal(new[] { 0, Record("A1").Length + 7 }, driver.Get<List<int>>("entryOffsets"));
        }
        Assert.Equal(Record("A1") + "NSFDATA" + Record("B2"), File.ReadAllText(root + "/merged.nsf"));
    }

    [Fact]
    public void MergingReportsFailureWhenTheOutputCannotBeMadeOrASourceCannotBeRead()
    {
        string root = WindowDriver.NewFolder();
        using (var driver = new WindowDriver())
        {
            driver.Set("exportDirectory", root);
            // The output's folder does not exist, so the merge fails.
            Assert.False((bool)driver.Call("ConvertSources", root + "\\missing\\merged.nsf", root));
            driver.Get<List<string>>("folderNames").Add(root + "\\gone.log");
            // A listed source that is gone makes the merge fail.
            Assert.False((bool)driver.Call("ConvertSources", root + "\\merged.nsf", root));
        }
    }

    [Fact]
    public void AnUnsetSourceDateTakesTheDeliveryDateInAnyCulture()
    {
        var mbox = new MemoryStream(Encoding.ASCII.GetBytes("From a\r\nDate: Tue, 2 Jan 2024 10:00:00 +0000\r\nSubject: s\r\n\r\nb\r\n"));
        MapiMessage message = MapiMessage.FromMailMessage(new MboxrdStorageReader(mbox, false).ReadNextMessage(), MapiConversionOptions.UnicodeFormat);
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        using (var driver = new WindowDriver())
        {
            driver.Get<CheckBox>("dateFilterCheckBox").Checked = true;
            driver.Get<DateTimePicker>("startDatePicker").Value = new DateTime(2024, 1, 1);
            driver.Get<DateTimePicker>("endDatePicker").Value = new DateTime(2024, 1, 3);
            // A German culture makes any date text parsed with the current culture fail.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // 1601-01-01 is the FILETIME zero and marks the date as unset; the delivery date,
                // 2 January, is used and falls within the range.
                Assert.True((bool)driver.Call("MatchesFilters", message, "", new DateTime(1601, 1, 1, 5, 0, 0)));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }

    [Fact]
    public void TheFolderTreeGoesOnPastASubfolderThatCannotBeListed()
    {
        // A subtree deeper than the system's path limit cannot be listed, like one the user may
        // not read (the tests run as root, who may read every folder).
        string root = WindowDriver.NewFolder();
        Directory.CreateDirectory(root + "/r/a");
        Directory.CreateDirectory(root + "/r/b");
        File.WriteAllText(root + "/r/b/x.pst", "");
        // 25 nested folders of 200 zeros each, about 5025 characters with separators, are beyond
        // the system's path limit.
        File.WriteAllText(root + "/deep.sh", "cd $1 && n=$(printf %0200d 0) && for i in $(seq 25); do mkdir $n && cd $n; done");
        // The shell goes into each folder in turn, so every mkdir needs only a short relative
        // path.
        Process.Start("sh", root + "/deep.sh " + root + "/r/a").WaitForExit();
        try
        {
            using (var driver = new WindowDriver())
            {
                driver.Set("exportDirectory", root);
                TreeNode node = driver.Get<TreeView>("fileTree").Nodes.Add("root");
                driver.Call("LoadFolderTree", root + "\\r", node);
                // x.pst under r/b is found two levels down even though r/a could not be listed.
                Assert.Contains(node.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()), n => n.Text.EndsWith("x.pst"));
            }
            Assert.Contains("too long", File.ReadAllText(root + "/debug.txt"));
        }
        finally
        {
            // Removed from the shell, because the tree holds paths longer than the limit.
            Process.Start("rm", "-rf " + root).WaitForExit();
        }
    }

    [Fact]
    public void ATarRunLogsAStoreThatFailsToRead()
    {
        Assert.Contains("cal.edb", TargetTests.RunTarget(4, WindowDriver.NewFolder() + "/out", true, "2024-01-02T10:00:00"));
    }
}
