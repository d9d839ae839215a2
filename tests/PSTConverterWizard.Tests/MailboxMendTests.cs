using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using PSTConverterWizard;
using Xunit;

/// <summary>
/// Errors of the Office 365, Exchange and PST targets reach the user or the log, and the run
/// does not report completion after them.
/// </summary>
public class MailboxMendTests
{
    /// <summary>
    /// Returns the empty string when the run wrote no debug.txt, so a missing log fails the
    /// Contains checks instead of throwing.
    /// </summary>
    static string Log(WindowDriver driver)
    {
        string log = driver.Get<string>("exportDirectory") + "/debug.txt";
        return File.Exists(log) ? File.ReadAllText(log) : string.Empty;
    }

    /// <summary>
    /// Both modes reach the mailbox mapping grid when all mailboxes are picked.
    /// </summary>
    [Theory]
    [InlineData(5)]
    [InlineData(6)]
    public void AllMailboxesStopsWhenTheFolderCannotBeMadeInTheMappedMailbox(int exportMode)
    {
        string root = WindowDriver.NewFolder();
        Directory.CreateDirectory(root + "/alice@example.com");
        Directory.CreateDirectory(root + "/bob@example.com");
        // The target folder's name is taken by a file in bob's mailbox.
        File.WriteAllText(root + "/bob@example.com/Imported", "");
        Environment.SetEnvironmentVariable("EWS_ROOT", root);
        using (var driver = new WindowDriver())
        {
            driver.ToTargetStep(exportMode, WindowDriver.NewStore(WindowDriver.NewFolder(), "cal.edb", "2024-01-02T10:00:00"));
            driver.Get<TextBox>("userNameTextBox").Text = "alice@example.com";
            driver.Get<TextBox>("passwordTextBox").Text = "secret";
            driver.Get<TextBox>("domainTextBox").Text = "localhost";
            driver.Get<TextBox>("mailboxTextBox").Text = "Imported";
            driver.Get<CheckBox>("allMailboxesCheckBox").Checked = true;
            driver.Set("exportDirectory", WindowDriver.NewFolder());
            driver.Click("actionButton");
            DataGridView grid = driver.Get<DataGridView>("pathsDataGridView");
            // Row 0 exists only once the scan has finished and listed the store, so the cell
            // cannot be set any earlier.
            driver.PumpUntil(() => !driver.Get<BackgroundWorker>("scanWorker").IsBusy && grid.Rows.Count > 0);
            // Maps the store to bob's mailbox, where the file named Imported blocks the target
            // folder.
            grid.Rows[0].Cells[1].Value = "Bob <bob@example.com>";
            driver.Click("addButton");
            // The run is over once the worker thread is cleared and at least one dialog, the
            // error, has been shown and closed.
            driver.PumpUntil(() => driver.Get<Thread>("workerThread") == null && driver.DialogsClosed > 0);
            // Gives the closing log entries time to be written and handled before the log is read.
            Thread.Sleep(500);
            Application.DoEvents();
            // The run's closing entries name the target folder.
            Assert.Contains("bob@example.com", Log(driver));
            Assert.DoesNotContain("Imported", Log(driver));
        }
    }

    [Fact]
    public void AConversionThatCannotReadTheSourceFolderLogsItAndCountsAsNotRun()
    {
        string folder = WindowDriver.NewFolder();
        using (var driver = new WindowDriver())
        {
            driver.Set("strSourceDirectory", folder + "/gone");
            driver.Set("exportDirectory", folder);
            // ConvertStoreCalendar is non-public, so it is reached by reflection; the six
            // arguments must match its parameters in count and order.
            var task = (Task<int>)typeof(MainWindow).GetMethod("ConvertStoreCalendar", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(driver.Window, new object[] { folder + "\\cal.edb", "cal.edb", 9, null, folder, null });
            // Pumping messages until the task completes avoids blocking the UI thread that the
            // task may need before Result is read.
            driver.PumpUntil(() => task.IsCompleted);
            // 0 counts the conversion as not run.
            Assert.Equal(0, task.Result);
            Assert.Contains(folder + "/gone", Log(driver));
        }
    }

    [Fact]
    public void APstRunLogsAStoreThatCannotBeRead()
    {
        // Mode 2 is the PST target; the store is deleted after it is picked, so reading it fails.
        Assert.Contains("cal.edb", TargetTests.RunTarget(2, WindowDriver.NewFolder() + "/calendar.pst", true, "2024-01-02T10:00:00"));
    }

    [Fact]
    public void AnExchangeRunTakesAStoreEndingInEdbAsAnArchiveWithTheTreeFlagOff()
    {
        string root = WindowDriver.NewFolder();
        Directory.CreateDirectory(root + "/alice@example.com");
        Environment.SetEnvironmentVariable("EWS_ROOT", root);
        using (var driver = new WindowDriver())
        {
            driver.ToTargetStep(6, WindowDriver.NewStore(WindowDriver.NewFolder(), "cal.edb", "2024-01-02T10:00:00"));
            driver.Get<TextBox>("userNameTextBox").Text = "alice@example.com";
            driver.Get<TextBox>("passwordTextBox").Text = "secret";
            driver.Get<TextBox>("domainTextBox").Text = "localhost";
            driver.Get<TextBox>("mailboxTextBox").Text = "Imported";
            driver.Set("exportDirectory", WindowDriver.NewFolder());
            driver.Set("isLoadingTree", false);
            driver.Run();
        }
        // The store's one item lands as a single .eml in the Imported folder of the login's
        // mailbox.
        Assert.Single(Directory.GetFiles(root + "/alice@example.com/Imported", "*.eml"));
    }

    [Fact]
    public void SavingTheSettingsWhereTheyCannotBeWrittenShowsTheErrorNotSuccess()
    {
        // No new file can be created under /proc, so the save has to fail.
        string target = "/proc/settings.cfg";
        var texts = new System.Collections.Generic.List<string>();
        using (var driver = new WindowDriver())
        {
            ((System.Windows.Forms.Timer)typeof(WindowDriver).GetField("dialogCloser", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(driver)).Stop();
            SaveFileDialog save = driver.Get<SaveFileDialog>("saveConfigDialog");
            Func<string, object> field = name => typeof(FileDialog).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(save);
            // Every 20 ms the timer checks which modal form is open, while that form runs its own
            // message loop.
            var answer = new System.Windows.Forms.Timer { Interval = 20 };
            answer.Tick += delegate
            {
                // The save dialog's form and controls are private fields of FileDialog, read here
                // by reflection.
                foreach (Form form in Application.OpenForms)
                    if (form == field("form") && form.Visible)
                    {
                        ((ComboBox)field("fileNameComboBox")).Text = target;
                        ((Button)field("openSaveButton")).PerformClick();
                        return;
                    }
                    else if (form.Modal && form != field("form"))
                    {
                        // Keeps the message box's text, then closes it later with BeginInvoke,
                        // after this tick handler has returned.
                        texts.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form));
                        form.BeginInvoke(new MethodInvoker(form.Close));
                        return;
                    }
            };
            answer.Start();
            driver.Call("SaveFilterSettings", driver.Window, EventArgs.Empty);
            answer.Stop();
        }
        // Exactly one message is shown and it names the path: the error, not a success note.
        Assert.Contains(target, Assert.Single(texts));
    }
}
