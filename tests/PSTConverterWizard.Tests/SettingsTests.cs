/*
 * Checks a date filter that drops calendar items outside its range from a PST run, and a close
 * request that asks for confirmation and is refused while a worker thread is set. Both tests drive
 * the shown window through WindowDriver, which closes or answers each message box.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

public class SettingsTests
{
    [Fact]
    public void AFilteredRunSkipsTheItemsOutsideTheDateRange()
    {
        string store = WindowDriver.NewStore(WindowDriver.NewFolder(), "cal.edb", "2024-01-02T10:00:00", "2024-01-05T10:00:00");
        string pst = WindowDriver.NewFolder() + "/calendar.pst";
        using (var driver = new WindowDriver())
        {
            // The filter controls are on the settings tab, which is selected before they are
            // changed and left again before the wizard starts.
            driver.Get<TabControl>("mainTabControl").SelectedTab = driver.Get<TabPage>("settingsTabPage");
            driver.Get<CheckBox>("filterEnabledCheck").Checked = true;
            Assert.True(driver.Get<Panel>("filterPanel").Visible);
            driver.Get<CheckBox>("dateFilterCheckBox").Checked = true;
            // The range from 1 to 3 January keeps the item that starts on 2 January and excludes
            // the one on 5 January.
            driver.Get<DateTimePicker>("startDatePicker").Value = new DateTime(2024, 1, 1);
            driver.Get<DateTimePicker>("endDatePicker").Value = new DateTime(2024, 1, 3);
            driver.Get<TabControl>("mainTabControl").SelectedTab = driver.Get<TabPage>("mainTabPage");

            driver.ToTargetStep(2, store);
            driver.Get<TextBox>("mailboxTextBox").Text = pst;
            driver.Set("exportDirectory", Path.GetDirectoryName(pst));
            driver.Run();
        }
        // The PST is read as text only to look for each item's DTSTART line.
        string written = File.ReadAllText(pst);
        Assert.Contains("DTSTART:20240102T100000Z", written);
        Assert.DoesNotContain("DTSTART:20240105T100000Z", written);
    }

    [Fact]
    public void ClosingAsksFirstAndIsRefusedWhileAConversionRuns()
    {
        using (var driver = new WindowDriver())
        {
            // With AnswerYes false, the driver closes the confirmation box without pressing Yes,
            // so the window stays open.
            driver.Window.Close();
            Assert.True(driver.Window.Visible);

            driver.AnswerYes = true;
            // A non-null workerThread counts as a running conversion even though the thread never
            // starts, so closing is refused despite the Yes.
            driver.Set("workerThread", new Thread(() => { }));
            driver.Window.Close();
            Assert.True(driver.Window.Visible);

            // Clearing the field lets the next confirmed close go through.
            driver.Set("workerThread", null);
            driver.Window.Close();
            Assert.False(driver.Window.Visible);
        }
    }
}
