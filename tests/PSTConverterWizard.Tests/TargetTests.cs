/*
 * Runs each file target, modes 0 to 4, from the run button on a calendar store built in the test,
 * then checks the written files and the debug log. RunTarget walks the wizard, runs it, asserts
 * that a message box was answered and returns debug.txt from the target's parent. ItemFilesBeside
 * finds the calendar files that start with the output folder's name. CalendarToCsvLine is also
 * called directly, and one test checks that pressing run during a run cancels.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Aspose.Email;
using Aspose.Email.Calendar;
using Aspose.Email.Mapi;
using Xunit;

/// <summary>
/// Each target run from the run button on a store made here. With the blank string table the
/// separators and file names that the code takes from it are empty, so item files of the folder
/// targets land beside the output folder, named after it.
/// </summary>
public class TargetTests
{
    static string RunTarget(int exportMode, string target, params string[] starts)
    {
        // The common path leaves the store in place.
        return RunTarget(exportMode, target, false, starts);
    }

    /// <summary>With deleteStore the picked store is gone before the run, so reading it fails.</summary>
    internal static string RunTarget(int exportMode, string target, bool deleteStore, params string[] starts)
    {
        string store = WindowDriver.NewStore(WindowDriver.NewFolder(), "cal.edb", starts);
        using (var driver = new WindowDriver())
        {
            driver.ToTargetStep(exportMode, store);
            if (deleteStore)
                File.Delete(store);
            driver.Get<TextBox>("mailboxTextBox").Text = target;
            // exportDirectory is the target's parent folder, which is where debug.txt is read from
            // afterwards.
            driver.Set("exportDirectory", Path.GetDirectoryName(target));
            driver.Run();
            // Every run is expected to end with at least one message box, answered by the driver's
            // timer.
            Assert.True(driver.DialogsClosed > 0);
        }
        return File.ReadAllText(Path.GetDirectoryName(target) + "/debug.txt");
    }

    static string[] ItemFilesBeside(string folder)
    {
        // Files in the parent folder whose names start with the output folder's name are kept only
        // if they contain a VCALENDAR.
        return Directory.GetFiles(Path.GetDirectoryName(folder), Path.GetFileName(folder) + "*")
            .Where(f => File.ReadAllText(f).Contains("BEGIN:VCALENDAR")).ToArray();
    }

    [Fact]
    public void IcsWritesOneCalendarFilePerItem()
    {
        string output = WindowDriver.NewFolder();
        string log = RunTarget(0, output, "2024-01-02T10:00:00", "2024-01-03T11:00:00");
        string[] items = ItemFilesBeside(output);
        Assert.Equal(2, items.Length);
        Assert.Contains(items, f => File.ReadAllText(f).Contains("DTSTART:20240102T100000Z"));
        // The log must name the output path in its Export source line.
        Assert.Contains("Export source '" + output, log);
    }

    [Fact]
    public void CsvReadsTheStoreButItsFileNameIsBlank()
    {
        // The CSV file is the output folder plus blank names, that is the folder itself, so the
        // store's one item is read and none is written.
        string output = WindowDriver.NewFolder();
        // The log is split on LF and each line's trailing CR is removed, so the store name and 01
        // can be matched as whole lines.
        string[] log = RunTarget(1, output, "2024-01-02T10:00:00").Split('\n').Select(line => line.TrimEnd('\r')).ToArray();
        Assert.Contains("cal.edb", log);
        Assert.Contains("01", log);
    }

    [Fact]
    public void CalendarToCsvLineGivesOneRowOfTheItem()
    {
        // An appointment in Room 1 from 10:00 to 11:00 on 2 January 2024, with no organizer and no
        // attendees, is turned into a request and converted to a MapiCalendar.
        var appointment = new Appointment("Room 1", new DateTime(2024, 1, 2, 10, 0, 0), new DateTime(2024, 1, 2, 11, 0, 0), (MailAddress)null, new MailAddressCollection());
        appointment.Summary = "Stand-up";
        var message = new MailMessage();
        message.AddAlternateView(appointment.RequestApointment());
        var calendar = (MapiCalendar)MapiMessage.FromMailMessage(message, MapiConversionOptions.UnicodeFormat).ToMapiMessageItem();
        using (var driver = new WindowDriver())
        {
            string row = (string)driver.Call("CalendarToCsvLine", calendar);
            // The dates in the row come from DateTime's current-culture text, so the expected
            // prefix is built the same way.
            Assert.StartsWith("\"Stand-up\",\"" + new DateTime(2024, 1, 2, 10, 0, 0) + "\",\"" + new DateTime(2024, 1, 2, 11, 0, 0) + "\",", row);
            Assert.Contains("\"Room 1\"", row);
        }
    }

    [Fact]
    public void PstKeepsAtMost25ItemsAStoreInTrial()
    {
        string pst = WindowDriver.NewFolder() + "/calendar.pst";
        // This gives 26 items, one per day from 1 to 26 January at 09:00 in sortable format, which
        // is one more than the trial keeps.
        RunTarget(2, pst, Enumerable.Range(1, 26).Select(day => new DateTime(2024, 1, day, 9, 0, 0).ToString("s")).ToArray());
        string written = File.ReadAllText(pst);
        Assert.Contains("=== Folder \\cal.edb", written);
        // Counting IPM.Appointment occurrences counts the items written: 25, so the 26th is
        // dropped.
        Assert.Equal(25, written.Split(new[] { "IPM.Appointment" }, StringSplitOptions.None).Length - 1);
    }

    [Fact]
    public void PressingTheRunButtonWhileARunGoesOnStopsItInsteadOfStartingAnother()
    {
        string store = WindowDriver.NewStore(WindowDriver.NewFolder(), "cal.edb", "2024-01-02T10:00:00");
        string pst = WindowDriver.NewFolder() + "/calendar.pst";
        using (var driver = new WindowDriver())
        {
            driver.ToTargetStep(2, store);
            driver.Get<TextBox>("mailboxTextBox").Text = pst;
            // A disabled format combo makes the window look as if a run is in progress, so this
            // click must request a cancel instead of starting a run.
            driver.Get<ComboBox>("formatCombo").Enabled = false;
            driver.Click("actionButton");
            Assert.True(driver.Get<bool>("cancelRequested"));
        }
        // No PST exists afterwards, which shows that no run started.
        Assert.False(File.Exists(pst));
    }

    [Fact]
    public void NotesSavesADocumentPerItem()
    {
        string database = WindowDriver.NewFolder() + "/calendar.nsf";
        string log = RunTarget(3, database, "2024-01-02T10:00:00", "2024-01-03T11:00:00");
        // Each item becomes one [Document] section, so two items must give two sections.
        Assert.Equal(2, File.ReadAllText(database).Split(new[] { "[Document]" }, StringSplitOptions.None).Length - 1);
        Assert.Contains(database, log);
    }

    [Fact]
    public void TarGzWritesTheCalendarFilesButTheRefusedUnlockWritesNoArchive()
    {
        string output = WindowDriver.NewFolder();
        RunTarget(4, output, "2024-01-02T10:00:00", "2024-01-03T11:00:00");
        // The calendar files are still written beside the output folder, but no archive is made
        // and the folder remains.
        Assert.Equal(2, ItemFilesBeside(output).Length);
        Assert.False(File.Exists(output + ".tar.gz"));
        Assert.True(Directory.Exists(output));
    }
}
