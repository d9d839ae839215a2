using System;
using System.Windows.Forms;
using System.IO;
using Aspose.Email.Mapi;

namespace PSTConverterWizard
{
  public partial class MainWindow:Form {
    /// <summary>
    /// Picks the export target according to exportMode. Modes 2 and 3 ask for a file through
    /// saveFileDialog, and every other mode asks for a folder. In each branch, a confirmed choice
    /// is written to mailboxTextBox and defaultFolderPath is set. Cancelling the dialog leaves both
    /// unchanged. The folder branch stores decoded value 4635 and the file branches store 4697.
    /// </summary>
    void BrowseOutput(object sender, EventArgs args) {
      // Every mode other than 2 and 3, including mode 0 set by InitializeDefaults, lands in this
      // folder branch.
      if (exportMode != 2 && !(exportMode == 3)) {
        if (folderBrowser.ShowDialog() == DialogResult.OK) {
          // The same Decode(4025) format string stamps the name here, below and in InitializeDefaults, so
          // all default names from one mode follow the same layout.
          string stamp = DateTime.Now.ToString(Localization.StringDecoder.Decode(4025));
          string path = folderBrowser.SelectedPath;
          // The selected folder is not used directly. A child named from exportFolderName and the
          // stamp, joined by decoded separators, is appended to it, so the text box ends up
          // pointing at that stamped subfolder.
          path = path + Localization.StringDecoder.Decode(3353) + exportFolderName + Localization.StringDecoder.Decode(15006) + stamp;
          // The folder is created as soon as the user confirms, before any export runs.
          // CreateDirectory also creates missing parent folders and does nothing if the folder
          // already exists.
          Directory.CreateDirectory(path);
          mailboxTextBox.Text = path;
          defaultFolderPath = Localization.StringDecoder.Decode(4635);
        }
      } else if (exportMode == 2) {
        string fileStamp = DateTime.Now.ToString(Localization.StringDecoder.Decode(4025));
        // This is the same name pattern as the folder branch but without a parent path, because
        // the dialog supplies the folder.
        string fileName = exportFolderName + Localization.StringDecoder.Decode(15006) + fileStamp;
        saveFileDialog.FileName = fileName;
        if (saveFileDialog.ShowDialog() == DialogResult.OK) {
          mailboxTextBox.Text = saveFileDialog.FileName;
          // After the dialog closes, FileName is set back to the suggested stamped name, while the
          // text box keeps the full path the user chose.
          saveFileDialog.FileName = fileName;
          defaultFolderPath = Localization.StringDecoder.Decode(4697);
        }
      } else if (exportMode == 3) {
        string fileStamp = DateTime.Now.ToString(Localization.StringDecoder.Decode(4025));
        string fileName = exportFolderName + Localization.StringDecoder.Decode(15006) + fileStamp;
        saveFileDialog.FileName = fileName;
        // Only mode 3 assigns Filter here; mode 2 shows whatever filter the dialog already holds.
        saveFileDialog.Filter = Localization.StringDecoder.Decode(15388);
        if (saveFileDialog.ShowDialog() == DialogResult.OK) {
          mailboxTextBox.Text = saveFileDialog.FileName;
          defaultFolderPath = Localization.StringDecoder.Decode(4697);
        }
      }
    }
    /// <summary>
    /// Resets the option controls, sets exportMode 0 and sets a stamped default output path under
    /// the Desktop. The body runs inside a try with an empty catch, so a failing step silently
    /// skips the rest of the try. The split-size selection below still runs, and the method returns
    /// true in every case.
    /// </summary>
    bool InitializeDefaults() {
      try {
        dateModeComboBox.SelectedIndex = 0;
        nameOrder = 0;
        folderCombo.SelectedIndex = 0;
        formatCombo.SelectedIndex = 0;
        exportMode = 0;
        formatCombo2.SelectedIndex = 0;
        folderCombo.Enabled = false;
        folderCombo.Visible = false;
        folderLabel2.Visible = false;
        mailboxTextBox.Text = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        // The dialog starts in the Desktop itself; the text box is overwritten with the stamped
        // subfolder path a few lines later.
        saveFileDialog.InitialDirectory = mailboxTextBox.Text;
        string stamp = DateTime.Now.ToString(Localization.StringDecoder.Decode(4025));
        string path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        // Unlike BrowseOutput, this only computes the path and does not create the folder on disk.
        path = path + Localization.StringDecoder.Decode(3353) + exportFolderName + Localization.StringDecoder.Decode(15006) + stamp;
        // defaultOutputPath receives the same default path that is shown in the text box.
        defaultOutputPath = path;
        mailboxTextBox.Text = path;
        defaultFolderPath = Localization.StringDecoder.Decode(4635);
        includeDeletedCheckBox.Enabled = true;
        pstSplitSizeComboBox.Enabled = true;
        includeAttachmentsCheckBox.Enabled = false;
        if (!isNewOutlookFormat) {
          // Removing index 2 six times drops the six items that sat at positions 2 through 7,
          // keeping items 0 and 1 and any after 7. With fewer than eight items RemoveAt throws,
          // and the catch leaves the list partly trimmed.
          formatCombo.Items.RemoveAt(2);
          formatCombo.Items.RemoveAt(2);
          formatCombo.Items.RemoveAt(2);
          formatCombo.Items.RemoveAt(2);
          formatCombo.Items.RemoveAt(2);
          formatCombo.Items.RemoveAt(2);
        }
      } catch {
      }
      // This sits outside the try, so it runs even when a step above threw.
      pstSplitSizeComboBox.SelectedIndex = 0;
      return true;
    }
    /// <summary>
    /// Builds the base name for one exported message from its subject, sender and date parts, in
    /// the layout chosen by nameOrder. Each part starts as an empty string, so a part that cannot
    /// be read drops out of the name instead of aborting.
    /// </summary>
    string BuildFileName(MapiMessage mapiMessage, Aspose.Email.MailMessage mailMessage, int index) {
      string result = string.Empty;
      string subject = string.Empty;
      string sender = string.Empty;
      string day = string.Empty;
      string month = string.Empty;
      string year = string.Empty;
      string hour = string.Empty;
      string minute = string.Empty;
      string second = string.Empty;
      try {
        // Replaces characters that Windows forbids in file names, plus tab and newline, with
        // underscores; for example "Re: Q1?" becomes "Re_ Q1_". If reading Subject throws, the
        // catch leaves subject empty.
        if (mailMessage.Subject.Length > 0) {
          subject = mailMessage.Subject;
          subject = subject.Replace(':', '_');
          subject = subject.Replace('*', '_');
          subject = subject.Replace('?', '_');
          subject = subject.Replace('>', '_');
          subject = subject.Replace('<', '_');
          subject = subject.Replace('|', '_');
          subject = subject.Replace('"', '_');
          subject = subject.Replace('\\', '_');
          subject = subject.Replace('/', '_');
          subject = subject.Replace('\t', '_');
          subject = subject.Replace('\n', '_');
        }
      } catch {
      }

      try {
        // The sender comes from the text of From.ToString() and gets the same replacements, so
        // angle brackets around an address become underscores.
        if (mailMessage.From.ToString().Length > 0) {
          sender = mailMessage.From.ToString();
          sender = sender.Replace(':', '_');
          sender = sender.Replace('*', '_');
          sender = sender.Replace('?', '_');
          sender = sender.Replace('>', '_');
          sender = sender.Replace('<', '_');
          sender = sender.Replace('|', '_');
          sender = sender.Replace('"', '_');
          sender = sender.Replace('\\', '_');
          sender = sender.Replace('/', '_');
          sender = sender.Replace('\t', '_');
          sender = sender.Replace('\n', '_');
        }
      } catch {
      }

      // The MAPI delivery time is preferred. If reading it throws, all six parts come from
      // mailMessage.Date instead, and that fallback is not guarded, so an exception there leaves
      // the method.
      try {
        // The parts are not zero-padded, so 5 March gives "5" and "3". Only hour and minute are
        // padded, and only in layouts 5 and 6.
        day = mapiMessage.DeliveryTime.Day.ToString();
        month = mapiMessage.DeliveryTime.Month.ToString();
        year = mapiMessage.DeliveryTime.Year.ToString();
        hour = mapiMessage.DeliveryTime.Hour.ToString();
        minute = mapiMessage.DeliveryTime.Minute.ToString();
        second = mapiMessage.DeliveryTime.Second.ToString();
      } catch {
        day = mailMessage.Date.Day.ToString();
        month = mailMessage.Date.Month.ToString();
        year = mailMessage.Date.Year.ToString();
        hour = mailMessage.Date.Hour.ToString();
        minute = mailMessage.Date.Minute.ToString();
        second = mailMessage.Date.Second.ToString();
      }

      // nameOrder 0 to 9 selects the layout. Decode(15006) joins whole fields and Decode(12619)
      // joins date parts. Any other nameOrder returns the empty string.
      if (nameOrder == 0) {
        result = subject + Localization.StringDecoder.Decode(15006) + day + Localization.StringDecoder.Decode(12619) + month + Localization.StringDecoder.Decode(12619) + year;
      } else if (nameOrder == 1) {
        result = sender + Localization.StringDecoder.Decode(15006) + subject + Localization.StringDecoder.Decode(15006) + year + Localization.StringDecoder.Decode(12619) + month + Localization.StringDecoder.Decode(12619) + day;
      } else if (nameOrder == 2) {
        result = sender + Localization.StringDecoder.Decode(15006) + subject + Localization.StringDecoder.Decode(15006) + day + Localization.StringDecoder.Decode(12619) + month + Localization.StringDecoder.Decode(12619) + year;
      } else if (nameOrder == 3) {
        result = day + Localization.StringDecoder.Decode(12619) + month + Localization.StringDecoder.Decode(12619) + year + Localization.StringDecoder.Decode(15006) + sender + Localization.StringDecoder.Decode(15006) + subject;
      } else if (nameOrder == 4) {
        // This is the only layout that includes seconds. It uses Decode(19620) between the date
        // and the hour, and Decode(15006) between the time parts.
        result = year + Localization.StringDecoder.Decode(12619) + month + Localization.StringDecoder.Decode(12619) + day + Localization.StringDecoder.Decode(19620) + hour + Localization.StringDecoder.Decode(15006) + minute + Localization.StringDecoder.Decode(15006) + second + Localization.StringDecoder.Decode(15006) + sender + Localization.StringDecoder.Decode(15006) + subject;
      } else if (nameOrder == 5) {
        // Hour and minute are joined with no separator but padded to two digits each, so 9:07
        // gives "0907" and 10:30 gives "1030".
        result = year + Localization.StringDecoder.Decode(12619) + month + Localization.StringDecoder.Decode(12619) + day + Localization.StringDecoder.Decode(12619) + hour.PadLeft(2, '0') + minute.PadLeft(2, '0');
      } else if (nameOrder == 6) {
        result = sender + Localization.StringDecoder.Decode(15006) + year + Localization.StringDecoder.Decode(12619) + month + Localization.StringDecoder.Decode(12619) + day + Localization.StringDecoder.Decode(12619) + hour.PadLeft(2, '0') + minute.PadLeft(2, '0');
      } else if (nameOrder == 7) {
        result = month + Localization.StringDecoder.Decode(12619) + day + Localization.StringDecoder.Decode(12619) + year + Localization.StringDecoder.Decode(15006) + subject + Localization.StringDecoder.Decode(15006) + sender;
      } else if (nameOrder == 8) {
        result = year + Localization.StringDecoder.Decode(12619) + month + Localization.StringDecoder.Decode(12619) + day + Localization.StringDecoder.Decode(15006) + sender + Localization.StringDecoder.Decode(15006) + subject;
      } else if (nameOrder == 9) {
        // Layout 9 ignores the message content, so the names differ only as far as the index
        // values passed in by the caller differ.
        result = index.ToString();
      }

      return result;
    }
    /// <summary>
    /// Fills the ref strings with decoded text chosen by layoutIndex 1 to 8. Parameters that a
    /// branch does not assign keep the caller's values: extraLabel is set only for layout 1, and a
    /// layoutIndex outside 1 to 8 leaves all seven untouched.
    /// </summary>
    void LoadLocalizedFolderNames(ref string title, ref string description, ref string sourceLabel, ref string targetLabel, ref string extraLabel, ref string buttonLabel, ref string statusLabel) {
      if (layoutIndex == 1) {
        title = Localization.StringDecoder.Decode(19623);
        description = Localization.StringDecoder.Decode(19658);
        sourceLabel = Localization.StringDecoder.Decode(19679);
        targetLabel = Localization.StringDecoder.Decode(19702);
        extraLabel = Localization.StringDecoder.Decode(19721);
        buttonLabel = Localization.StringDecoder.Decode(19752);
        statusLabel = Localization.StringDecoder.Decode(19765);
      } else if (layoutIndex == 2) {
        title = Localization.StringDecoder.Decode(19796);
        description = Localization.StringDecoder.Decode(19833);
        sourceLabel = Localization.StringDecoder.Decode(19870);
        targetLabel = Localization.StringDecoder.Decode(19897);
        buttonLabel = Localization.StringDecoder.Decode(19918);
        statusLabel = Localization.StringDecoder.Decode(11643);
      } else if (layoutIndex == 3) {
        title = Localization.StringDecoder.Decode(19939);
        description = Localization.StringDecoder.Decode(19974);
        sourceLabel = Localization.StringDecoder.Decode(19997);
        targetLabel = Localization.StringDecoder.Decode(20020);
        buttonLabel = Localization.StringDecoder.Decode(20037);
        statusLabel = Localization.StringDecoder.Decode(20054);
      } else if (layoutIndex == 4) {
        title = Localization.StringDecoder.Decode(20071);
        description = Localization.StringDecoder.Decode(20112);
        sourceLabel = Localization.StringDecoder.Decode(20149);
        targetLabel = Localization.StringDecoder.Decode(20184);
        buttonLabel = Localization.StringDecoder.Decode(20201);
        statusLabel = Localization.StringDecoder.Decode(20222);
      } else if (layoutIndex == 5) {
        title = Localization.StringDecoder.Decode(20241);
        description = Localization.StringDecoder.Decode(20264);
        sourceLabel = Localization.StringDecoder.Decode(20277);
        targetLabel = Localization.StringDecoder.Decode(20290);
        // Layouts 3, 5 and 6 share button text Decode(20037), and layouts 5 and 6 also share
        // status text Decode(20303).
        buttonLabel = Localization.StringDecoder.Decode(20037);
        statusLabel = Localization.StringDecoder.Decode(20303);
      } else if (layoutIndex == 6) {
        title = Localization.StringDecoder.Decode(20322);
        description = Localization.StringDecoder.Decode(20359);
        sourceLabel = Localization.StringDecoder.Decode(20374);
        targetLabel = Localization.StringDecoder.Decode(20387);
        buttonLabel = Localization.StringDecoder.Decode(20037);
        statusLabel = Localization.StringDecoder.Decode(20303);
      } else if (layoutIndex == 7) {
        title = Localization.StringDecoder.Decode(20398);
        description = Localization.StringDecoder.Decode(20413);
        sourceLabel = Localization.StringDecoder.Decode(20444);
        targetLabel = Localization.StringDecoder.Decode(20475);
        // Layouts 4 and 7 share button text Decode(20201).
        buttonLabel = Localization.StringDecoder.Decode(20201);
        statusLabel = Localization.StringDecoder.Decode(20486);
      } else if (layoutIndex == 8) {
        title = Localization.StringDecoder.Decode(20503);
        description = Localization.StringDecoder.Decode(20522);
        sourceLabel = Localization.StringDecoder.Decode(20541);
        targetLabel = Localization.StringDecoder.Decode(20558);
        buttonLabel = Localization.StringDecoder.Decode(20579);
        statusLabel = Localization.StringDecoder.Decode(20598);
      }
    }
  }
}
