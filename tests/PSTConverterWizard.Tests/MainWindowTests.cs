/*
 * Checks the main window's start state and the wizard's step navigation through WindowDriver,
 * which shows the window and reads its private fields by name. The second test builds a one-item
 * calendar store in a fresh temporary folder, walks to step 4 with it, then steps back with the
 * cancel button.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class MainWindowTests
{
    [Fact]
    public void WithoutALicenceValueTheWindowStartsAsATrialOnStepOne()
    {
        // With no licence value set before the window is built, it is expected to start in trial
        // mode with default settings. A title that equals windowTitleSuffix exactly means nothing
        // else was added to it.
        using (var driver = new WindowDriver())
        {
            Assert.True(driver.Get<bool>("useDefaultSettings"));
            Assert.Equal(driver.Get<string>("windowTitleSuffix"), driver.Window.Text);
            Assert.True(driver.Get<Button>("connectButton").Visible);
            Assert.True(driver.Get<Button>("disconnectButton").Visible);
            Assert.Equal(1, driver.Get<int>("currentStep"));
            Assert.False(driver.Get<Panel>("logPanel").Visible);
        }
    }

    [Fact]
    public void TheWizardFillsTheTreeFromPickedFilesAndGoesBackAndForth()
    {
        string source = WindowDriver.NewFolder();
        string store = WindowDriver.NewStore(source, "cal.edb", "2024-01-02T10:00:00");
        using (var driver = new WindowDriver())
        {
            driver.ToTargetStep(0, store);
            Assert.Equal(4, driver.Get<int>("currentStep"));
            TreeView tree = driver.Get<TreeView>("fileTree");
            // The picked store is expected three levels deep, as the first child of the first
            // child of the first root node.
            Assert.Equal("cal.edb", tree.Nodes[0].Nodes[0].Nodes[0].Text);

            // On this step the cancel button acts as Back: one press returns from step 4 to step 3
            // and shows the tree again, and two more presses reach step 1.
            driver.Click("cancelButton");
            Assert.Equal(3, driver.Get<int>("currentStep"));
            Assert.True(tree.Visible);
            driver.Click("cancelButton");
            driver.Click("cancelButton");
            Assert.Equal(1, driver.Get<int>("currentStep"));
        }
    }
}
