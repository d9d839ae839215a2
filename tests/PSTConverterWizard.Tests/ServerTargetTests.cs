/*
 * Runs the wizard against server targets, modes 5, 6 and 7, where each mailbox is a folder named
 * after an address under the directory in EWS_ROOT. NewServer makes that directory with two
 * mailboxes, and Connect walks to the target step with a two-item store and fills in the login.
 * The tests check that items reach the login's own mailbox, and that the all-mailboxes option
 * offers mailboxes in a grid context menu, or through a search dialog when there are many.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// The Office 365, Exchange and hosted Exchange targets against the Aspose.Email stand-in's
/// server: the mailboxes are the folders under EWS_ROOT.
/// </summary>
public class ServerTargetTests
{
    static string NewServer()
    {
        string root = WindowDriver.NewFolder();
        Directory.CreateDirectory(root + "/alice@example.com");
        Directory.CreateDirectory(root + "/bob@example.com");
        // The variable is set for the whole test process, so each call replaces the server root
        // used by the previous test.
        Environment.SetEnvironmentVariable("EWS_ROOT", root);
        return root;
    }

    static WindowDriver Connect(int exportMode, string user, bool allMailboxes)
    {
        // Two start times give two appointments, so a full conversion must produce two items.
        string store = WindowDriver.NewStore(WindowDriver.NewFolder(), "cal.edb", "2024-01-02T10:00:00", "2024-01-03T11:00:00");
        var driver = new WindowDriver();
        driver.ToTargetStep(exportMode, store);
        driver.Get<TextBox>("userNameTextBox").Text = user;
        driver.Get<TextBox>("passwordTextBox").Text = "secret";
        driver.Get<TextBox>("domainTextBox").Text = "localhost";
        driver.Get<CheckBox>("allMailboxesCheckBox").Checked = allMailboxes;
        // exportDirectory gets a folder separate from the server root, so searching the root for
        // eml files finds only converted items.
        driver.Set("exportDirectory", WindowDriver.NewFolder());
        return driver;
    }

    [Theory]
    [InlineData(5, "alice@example.com", "alice@example.com")]
    [InlineData(6, "alice@example.com", "alice@example.com")]
    [InlineData(7, "EXAMPLE\\bob", "bob@example.com")]
    public void TheStoreIsConvertedIntoTheMailboxOfTheLogin(int exportMode, string user, string mailbox)
    {
        string root = NewServer();
        using (var driver = Connect(exportMode, user, false))
            driver.Run();
        string[] items = Directory.GetFiles(root, "*.eml", SearchOption.AllDirectories);
        Assert.Equal(2, items.Length);
        // Every item must sit under the expected mailbox folder, which also shows that the other
        // mailbox received nothing.
        Assert.All(items, item => Assert.StartsWith(root + "/" + mailbox + "/", item));
    }

    [Fact]
    public void AllMailboxesListsThemForEachSourceToBeMapped()
    {
        NewServer();
        using (var driver = Connect(5, "alice@example.com", true))
        {
            driver.Click("actionButton");
            DataGridView grid = driver.Get<DataGridView>("pathsDataGridView");
            // Listing the mailboxes runs on scanWorker, so messages are pumped until the worker is
            // idle and the grid has a row.
            driver.PumpUntil(() => !driver.Get<System.ComponentModel.BackgroundWorker>("scanWorker").IsBusy && grid.Rows.Count > 0);

            // Column 0 holds the source store name, and column 1 holds the mailbox it is mapped
            // to.
            Assert.Equal("cal.edb", grid.Rows[0].Cells[0].Value);
            ContextMenuStrip menu = driver.Get<ContextMenuStrip>("gridContextMenu");
            ToolStripItem bob = menu.Items.Cast<ToolStripItem>().Single(item => item.Text.Contains("bob@example.com"));
            // The menu's Tag carries the grid row index that the chosen mailbox is applied to, and
            // it is set directly to row 0 here.
            menu.Tag = 0;
            bob.PerformClick();
            Assert.Equal(bob.Text, grid.Rows[0].Cells[1].Value);
        }
    }

    [Fact]
    public void WithAHundredMailboxesTheSearchDialogPicksThoseToMap()
    {
        string root = NewServer();
        // These 98 folders plus the two from NewServer make 100 mailboxes, which is enough here to
        // open the search dialog instead of listing every mailbox in the menu.
        for (int i = 0; i < 98; i++)
            Directory.CreateDirectory(root + "/user" + i + "@example.com");
        using (var driver = Connect(5, "alice@example.com", true))
        {
            // The driver's timer calls this through BeginInvoke on the dialog. It ticks one
            // mailbox and presses the dialog's only button.
            driver.AnswerDialog = dialog =>
            {
                CheckedListBox list = dialog.Controls.OfType<CheckedListBox>().Single();
                list.SetItemChecked(list.Items.IndexOf("bob@example.com"), true);
                dialog.Controls.OfType<Button>().Single().PerformClick();
            };
            driver.Click("actionButton");
            ContextMenuStrip menu = driver.Get<ContextMenuStrip>("gridContextMenu");
            driver.PumpUntil(() => !driver.Get<System.ComponentModel.BackgroundWorker>("scanWorker").IsBusy && menu.Items.Count > 0);

            // Only the mailbox ticked in the dialog is offered, and none of the 98 generated user
            // mailboxes.
            Assert.Single(menu.Items.Cast<ToolStripItem>(), item => item.Text.Contains("bob@example.com"));
            Assert.DoesNotContain(menu.Items.Cast<ToolStripItem>(), item => item.Text.Contains("user"));
        }
    }
}
