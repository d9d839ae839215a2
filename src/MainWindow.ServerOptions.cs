/*
 * Connects the form to Office 365 or an on-premises Exchange server through an EWS client, then
 * either lists every mailbox or starts a conversion thread. OnWorkerDoWork picks the path from
 * exportMode, and the chosen option method checks the credential boxes, builds Client and
 * currentMailboxInfo, and copies the latter into archiveMailbox. From there it either fills
 * contacts and sets isPaused, or calls a Start…Worker method that creates and starts workerThread.
 * The status helpers marshal to the UI thread with Invoke and turn small integer codes into fixed
 * label texts. ResetUiState is the common exit on validation and connection failures.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Text;
using System.Net;
using Aspose.Email;
using Aspose.Email.PersonalInfo;
using Aspose.Email.Clients.Exchange.WebService;
using Aspose.Email.Clients.Exchange;


namespace PSTConverterWizard
{
    public partial class MainWindow : System.Windows.Forms.Form
    {
        //sets the visibility of the progress meter and percentage text
        private void SetStatusMessage(int progress)
        {
            // The two try blocks are separate, so an exception while setting the bar (for example
            // a value above its Maximum, which makes the ProgressBar setter throw) is swallowed
            // here and does not stop the label text from being updated below.
            try
            {
                //process for percent of total
                if (!mainPanel.InvokeRequired)
                {
                    exportProgressBar.Visible = true;
                    serverLabel.Visible = true;
                    // Only positive codes move the bar; the negative and zero codes are status
                    // signals that leave its value where it was.
                    if (progress > 0)
                    { exportProgressBar.Value = progress; }
                }
                else
                {
                    // Invoke blocks the calling worker thread until the UI thread has run this
                    // same method with the same code.
                    ProgressHandler d = new ProgressHandler(SetStatusMessage);

                    object[] paramArr = new object[] { progress };
                    this.Invoke(d, paramArr);
                }
            }
            catch { }

            // Text codes: -1 and 0 show fixed messages ending in 0%, -2 shows an analysing message
            // followed by currentFolderName, and any other value is shown as a percentage after
            // currentFolderName.
            try
            {
                //process for progress text display
                if (serverLabel.InvokeRequired)
                {
                    ProgressHandler d = new ProgressHandler(SetStatusMessage);

                    object[] paramArr = new object[] { progress };
                    this.Invoke(d, paramArr);
                }
                else
                {
                    // currentFolderName is read at call time, so the caller must set it before
                    // reporting -2 or a percentage for the label to name the right folder.
                    if (progress == -1)
                    {
                        serverLabel.Visible = true;
                        serverLabel.Text = "正在打开转换日志...0%";
                    }
                    else if (progress == -2)
                    {
                        serverLabel.Visible = true;
                        string str_status_message = string.Empty;
                        str_status_message = "分析592数据中... " + currentFolderName;
                        serverLabel.Text = str_status_message;
                    }
                    else if (progress == 0)
                    {
                        serverLabel.Visible = true;
                        serverLabel.Text = "正在转换...0%";
                    }
                    else if (progress == 1)
                    {
                        serverLabel.Visible = true;
                        string str_status_message = string.Empty;
                        str_status_message = currentFolderName + "正在转换文件夹： " + progress.ToString() + "%";
                        serverLabel.Text = str_status_message;
                    }
                    else if (!(progress == -2))
                    {
                        serverLabel.Visible = true;
						string str_status_message = string.Empty;
						str_status_message = currentFolderName + "正在转换文件夹： " + progress.ToString() + Localization.StringDecoder.Decode(15815);
                        serverLabel.Text = str_status_message;

                    }
                }
            }
            catch { }
        }

        //sets the visibility of the progress meter and status text
        //for the Office 365 and Exchange operations
        private void SetProgressState(int progress)
        {
            // Variant used by the Office 365 and Exchange paths. Here a value above 1 is an item
            // count rather than a percentage, yet it is still written to the bar as well as shown
            // in the label.
            try
            {
                //process for percent of total
                if (!mainPanel.InvokeRequired)
                {
                    // -1 and -2 hide the bar because no count exists yet; -3 changes only the
                    // label and leaves the bar's visibility as it was.
                    if (progress == -1)
                    {
                        serverLabel.Visible = true;
                        serverLabel.Text = "正在打开日志...";
                        exportProgressBar.Visible = false;
                    }
                    else if (progress == -2)
                    {
                        serverLabel.Visible = true;
                        serverLabel.Text = "正在发送WebService操作请求...";
                        exportProgressBar.Visible = false;
                    }
                    else if (progress == -3)
                    {
                        serverLabel.Visible = true;
                        serverLabel.Text = "正在整理收件箱...";

                    }
                    else
                    {
                        //set progressbar to whatever number has been reported
                        exportProgressBar.Visible = true;
                        serverLabel.Visible = true;
                        if (progress > 0)
                        { exportProgressBar.Value = progress; }
                    }
                }
                else
                {
                    // ProgressDelegate must have the void(int) shape of this method for Invoke to
                    // call it.
                    ProgressDelegate d = new ProgressDelegate(SetProgressState);

                    object[] paramArr = new object[] { progress };
                    this.Invoke(d, paramArr);
                }
            }
            catch { }

            // Runs even when the first block threw, so a count beyond the bar's range still
            // reaches the label.
            try
            {
                //process for progress text display
                if (serverLabel.InvokeRequired)
                {
                    ProgressDelegate d = new ProgressDelegate(SetProgressState);

                    object[] paramArr = new object[] { progress };
                    this.Invoke(d, paramArr);
                }
                else
                {
                    if (progress == -1)
                    {
                        serverLabel.Visible = true;
                        serverLabel.Text = "正在打开日志...";
                        exportProgressBar.Visible = false;
                    }
                    else if (progress == -2)
                    {
                        serverLabel.Visible = true;
                        serverLabel.Text = "正在发送WebService操作请求...";
                        exportProgressBar.Visible = false;
                    }
                    else if (progress == -3)
                    {
                        serverLabel.Visible = true;
                        serverLabel.Text = "正在整理收件箱...";

                    }
                    else if (progress == 0)
                    {
                        serverLabel.Visible = true;
                        serverLabel.Text = "正在转换...IN PROGRESS";
                    }
                    else if (progress == 1)
                    {
                        serverLabel.Visible = true;
                        string str_status_message = string.Empty;
						str_status_message = "正在连接到Office365： "  + "IN PROGRESS";
                        serverLabel.Text = str_status_message;
                    }
                    else if (progress > 1)
                    {
                        serverLabel.Visible = true;
						string str_status_message = string.Empty;
						str_status_message = "正在转换Office365： " + progress.ToString() + "个项目...";
                        serverLabel.Text = str_status_message;

                    }
                }
            }
            catch { }
        }

        //loads the mail library license
        private void ApplyLicense()
        {
            try
            {
                // The decoded text is treated as Base64. Any format error, and any rejection by
                // SetLicense, is swallowed, so the caller gets no signal that licensing failed.
                string licenseText = Localization.StringDecoder.Decode(16246);
                byte[] licenseBytes = Convert.FromBase64String(licenseText);
                string licenseXml = Encoding.UTF8.GetString(licenseBytes);
                // The bytes are turned back into UTF-8 text and encoded again, so the stream holds
                // the UTF-8 form of the decoded XML.
                byte[] licenseData = Encoding.UTF8.GetBytes(licenseXml);
                MemoryStream licenseStream = new MemoryStream(licenseData);
                new Aspose.Email.License().SetLicense(licenseStream);
            }
            catch { }
        }

        //sets the text of the currently visible status label
        private void SetMessageText(string message, bool isFolder)
        {
            try
            {
                // At step 4 the server label is the one on screen, so the message is routed there.
                // At every other step it goes to statusLabel2. The isFolder flag only travels
                // through the Invoke round trip.
                if (!statusLabel2.InvokeRequired)
                {
                    if (currentStep == 4)
                    {
                        serverLabel.Text = message;
                    }
                    else
                        statusLabel2.Text = message;
                }
                else
                {
                    MessageDelegate dd = new MessageDelegate(SetMessageText);
                    object[] paramArr = new object[] { message, isFolder };
                    this.Invoke(dd, paramArr);

                }
            }
            catch
            { }
        }

        //sets the mailbox text box
        private void SetMailboxText(string text)
        {
            try
            {
                // Same marshalling pattern as the other setters: run directly on the UI thread,
                // otherwise re-enter through a delegate with Invoke.
                if (!mainPanel.InvokeRequired)
                {
                    mailboxTextBox.Text = text;
                }
                else
                {
                    MailboxTextDelegate updateCallback = new MailboxTextDelegate(SetMailboxText);
                    object[] paramArr = new object[] { text };
                    this.Invoke(updateCallback, paramArr);
                }
            }
            catch { }
        }

        //resets the UI after a run
        private void ResetUiState()
        {
            try
            {
                // Clears both cancel flags and drops the workerThread reference. Dropping the
                // reference does not stop a thread that is still running.
                if (!mainPanel.InvokeRequired)
                {
                    optionsGroupBox.Visible = false;
                    cancelButton2.Visible = false;
                    isCancelRequested = false;

                    workerThread = null;


                    actionButton.Enabled = true;
                    exportProgressBar.Visible = false;
                    serverLabel.Visible = false;
                    actionButton.Text = "转换";

                    cancelRequested = false;
                    formatCombo.Enabled = true;

                    // Modes 5 to 7 are the server modes handled in this file. With all mailboxes
                    // checked, the action button gets a decoded caption instead of the default
                    // convert caption set above; other modes hide the folder picker.
                    if (exportMode == 5 || exportMode == 6 || exportMode == 7)
                    {
                        if (allMailboxesCheckBox.Checked)
                        {
                            actionButton.Text = Localization.StringDecoder.Decode(2844);
                        }
                    }
                    else
                    {
                        folderCombo.Enabled = false;
                        folderCombo.Visible = false;
                        folderLabel2.Visible = false;
                    }

                    // For server modes the EWS Client is discarded, so the next run must connect
                    // again. The credential fields are shown and re-enabled because the
                    // Start…Worker methods disabled them.
                    if (exportMode == 5 || exportMode == 6 || exportMode == 7)
                    {
                        Client = null;

                        defaultFolderPath = Localization.StringDecoder.Decode(4635);
                        folderCombo.Enabled = false;
                        folderCombo.Visible = false;
                        folderLabel2.Visible = false;
                        mailboxLabel.Visible = false;
                        mailboxTextBox.Visible = false;
                        browseButton.Visible = false;

                        sourceFileLabel.Visible = true;
                        userNameTextBox.Visible = true;
                        outputLabel.Visible = true;
                        passwordTextBox.Visible = true;

                        userNameTextBox.Enabled = true;
                        passwordTextBox.Enabled = true;
                        domainTextBox.Enabled = true;
                        filterTextBox.Enabled = true;
                    }

                    // Runs for every mode after the mode-specific changes, clearing the mailbox
                    // box and the per-run counters.
                    mailboxTextBox.Enabled = true;
                    browseButton.Enabled = true;
                    mailboxTextBox.Text = "";

                    isPreviewing = false;
                    exportedCount = 0;
                }
                else
                {
                    RefreshHandler updateCallback = new RefreshHandler(ResetUiState);
                    this.Invoke(updateCallback, new object[0]);
                }
            }
            catch { }
        }

        //puts the chosen context menu text into the grid row the menu was opened on
        private void ContextMenuItemClicked(object sender, EventArgs e)
        {
            // gridContextMenu.Tag must hold the int index of the grid row the menu was opened on;
            // the cast throws if it holds anything else.
            if (!(sender is ToolStripItem)) return;
            ToolStripItem menuItem = (ToolStripItem)sender;
            // The no-folder-selected item clears column 1 of that row instead of writing its
            // caption into the cell.
            if (menuItem.Text == "(没有选择任何文件夹)")
            {
                pathsDataGridView.Rows[(int)gridContextMenu.Tag].Cells[1].Value = "";
            }
            else pathsDataGridView.Rows[(int)gridContextMenu.Tag].Cells[1].Value = menuItem.Text;

        }

        /// <summary>
        /// Runs for exportMode 5, on the BackgroundWorker thread when started from OnWorkerDoWork.
        /// Emptiness is checked on trimmed text, but the credential below uses the boxes' untrimmed
        /// text.
        /// </summary>
        public void Office365Option()
        {
            try
            {
                //username is blank, password is blank
                if ((userNameTextBox.Text.Trim() == string.Empty) || (passwordTextBox.Text.Trim() == string.Empty))
                {
                    string message = "请输入你的O365用户名和密码";
                    MessageBoxButtons buttons = MessageBoxButtons.OK;
                    DialogResult result = MessageBox.Show
                        (message, dialogCaption, buttons, MessageBoxIcon.Exclamation);
                    ResetUiState();
                    return;
                }


                try
                {
                    // The progress channel depends on the mode: the mailbox-listing run reports
                    // through UpdateSearchProgress, and a single-mailbox run uses the percentage
                    // label.
                    if (allMailboxesCheckBox.Checked)
                        UpdateSearchProgress(0);
                    else
                        SetStatusMessage(-1);

                    System.Net.NetworkCredential nc = new NetworkCredential(userNameTextBox.Text, passwordTextBox.Text, "");

                    // If creating the client with the first endpoint throws, a second, decoded
                    // endpoint is tried with the same credential. An exception from the second
                    // attempt goes to the catch below.
                    try
                    {
                        Client = EWSClient.GetEWSClient("https://SERVER/EWS/Exchange.asmx", nc);
                    }
                    catch
                    {
                        Client = EWSClient.GetEWSClient(Localization.StringDecoder.Decode(19057), nc);
                    }
                    //grab the email account, test the configuration
                    Client.UseSlashAsFolderSeparator = true;
                    currentMailboxInfo = Client.GetMailboxInfo(userNameTextBox.Text);

                    if (Client == null)
                    {
                        string message = "在使用您提供的凭据通过服务发生故障之前，Outlook.com服务可能遇到问题。 转换终止，请再试一次";
                        MessageBoxButtons buttons = MessageBoxButtons.OK;
                        DialogResult result = MessageBox.Show
                            (message, dialogCaption, buttons, MessageBoxIcon.Exclamation);
                        ResetUiState();
                        return;



                    }

                    archiveMailbox = currentMailboxInfo;

                    // Listing mode stops here without starting a thread: the mailbox list is kept
                    // in contacts, isPaused is set, and UpdateSearchProgress(1) hands control
                    // back. Otherwise isPaused is cleared and execution reaches
                    // StartOffice365Worker.
                    if (allMailboxesCheckBox.Checked)
                    {
                        try
                        {
                            contacts = Client.GetMailboxes();
                            isPaused = true;
                            UpdateSearchProgress(1);
                            return;
                        }
                        catch (Exception listError)
                        {
                            MessageBox.Show(listError.Message, dialogCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            ResetUiState();
                            return;
                        }


                    }
                    else
                        isPaused = false;


                }
                catch
                {
                    // With no client the service message is shown and the run ends. With a client
                    // the exception is rethrown, so the outer catch reports the login details as
                    // incorrect.
                    if (Client == null)
                    {
                        string message = "在使用您提供的凭据通过服务发生故障之前，Outlook.com服务可能遇到问题。 转换终止，请再试一次";
                        MessageBoxButtons buttons = MessageBoxButtons.OK;
                        DialogResult result = MessageBox.Show
                            (message, dialogCaption, buttons, MessageBoxIcon.Exclamation);
                        ResetUiState();
                        return;
                    }
                    throw;
                }
                StartOffice365Worker();


            }
            catch (Exception)
            {
				string message = "转换目标登录详细信息不正确";
                MessageBoxButtons buttons = MessageBoxButtons.OK;
                DialogResult result = MessageBox.Show
                    (message, dialogCaption, buttons, MessageBoxIcon.Exclamation);
                ResetUiState();
            }
        }



        /// <summary>
        /// Must touch controls on the UI thread, so it re-invokes itself through
        /// StartWorkerDelegate when called from the worker. The new thread runs DoConversion.
        /// </summary>
        private void StartOffice365Worker()
        {

            try
            {

                if (!mainPanel.InvokeRequired)
                {
                    actionButton.Enabled = true;
                    workerThread = new Thread(new ThreadStart(this.DoConversion));

                    if (workerThread != null)
                    {
                        // Locks the browse button and credential boxes while the thread runs;
                        // ResetUiState re-enables them. The domain box is not locked on this path.
                        actionButton.Text = "开始连接";
                        browseButton.Enabled = false;
                        userNameTextBox.Enabled = false;
                        passwordTextBox.Enabled = false;
                    }

                    workerThread.Start();
                }
                else
                {
                    StartWorkerDelegate startWorkerDelegate = new StartWorkerDelegate(this.StartOffice365Worker);
                    this.Invoke(startWorkerDelegate, new object[0]);

                }
            }
            catch
            {
                ResetUiState();
            }
        }

        //do the process for web service
        public void ExchangeServerOption()
        {
            // Runs for exportMode 6 and 7. Unlike the Office 365 path it also requires the server
            // box, whose text becomes the host of a plain http EWS URL on port 80.
            try
            {
                //username, password or server is blank
                if ((userNameTextBox.Text.Trim() == string.Empty) || (passwordTextBox.Text.Trim() == string.Empty)
                || (domainTextBox.Text.Trim() == string.Empty))
                {
                    string message = "输入目的释放地址以及完成用户名和密码";
                    MessageBoxButtons buttons = MessageBoxButtons.OK;
                    DialogResult result = MessageBox.Show
                        (message, dialogCaption, buttons, MessageBoxIcon.Exclamation);
                    ResetUiState();
                    return;
                }

                try
                {
                    if (allMailboxesCheckBox.Checked)
                        UpdateSearchProgress(0);
                    else
                        SetStatusMessage(-1);

                    string client_Url = "http://" + domainTextBox.Text + ":80/EWS/Exchange.asmx";
                    int intMatch = userNameTextBox.Text.IndexOf(@"@");
                    if (intMatch == -1)
                    {
                        intMatch = userNameTextBox.Text.IndexOf(@"\");
                    }

                    string strCredential = string.Empty;
                    string strDomain = string.Empty;
                    if (!(intMatch == -1))
                    {
                        // "user@domain" has the domain after the separator, "DOMAIN\user" before it.
                        bool isUserAtDomain = userNameTextBox.Text[intMatch] == '@';
                        strDomain = isUserAtDomain ? userNameTextBox.Text.Substring(intMatch + 1) : userNameTextBox.Text.Substring(0, intMatch);
                        strCredential = isUserAtDomain ? userNameTextBox.Text.Substring(0, intMatch) : userNameTextBox.Text.Substring(intMatch + 1);
                    }
                    else
                    {
                        strCredential = userNameTextBox.Text;
                    }

                    try
                    {
                        // Both parts are trimmed before use; the password is passed exactly as
                        // typed.
                        strDomain = strDomain.Trim();
                        strCredential = strCredential.Trim();
                    }
                    catch
                    {
                    }

                    // This overload takes user, password and domain separately. GetMailboxInfo
                    // with no argument then asks for the mailbox of the signed-in account.
                    Client = EWSClient.GetEWSClient(client_Url, strCredential, passwordTextBox.Text, strDomain);
                    Client.UseSlashAsFolderSeparator = true;
                    currentMailboxInfo = Client.GetMailboxInfo();

                    if (Client == null)
                    {
                        string message = "登录项已被服务拒绝。 转换终止，请再试一次";
                        MessageBoxButtons buttons = MessageBoxButtons.OK;
                        DialogResult result = MessageBox.Show
                            (message, dialogCaption, buttons, MessageBoxIcon.Exclamation);
                        ResetUiState();
                        return;
                    }

                    archiveMailbox = currentMailboxInfo;

                    // Same split as the Office 365 path: listing mode keeps GetMailboxes in
                    // contacts and returns, and single-mailbox mode clears isPaused and falls
                    // through to start the import thread.
                    if (allMailboxesCheckBox.Checked)
                    {
                        try
                        {
                            contacts = Client.GetMailboxes();
                            isPaused = true;
                            UpdateSearchProgress(1);
                            return;
                        }
                        catch (Exception listError)
                        {
                            MessageBox.Show(listError.Message, dialogCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            ResetUiState();
                            return;
                        }
                    }
                    else
                        isPaused = false;
                }
                catch (Exception)
                {
                    // A null Client ends with the rejected-login message. Any other failure is
                    // rethrown to the outer catch and its generic message.
                    if (Client == null)
                    {
                        string message = "登录项已被服务拒绝。 转换终止，请再试一次";
                        MessageBoxButtons buttons = MessageBoxButtons.OK;
                        DialogResult result = MessageBox.Show
                            (message, dialogCaption, buttons, MessageBoxIcon.Exclamation);
                        ResetUiState();
                        return;
                    }
                    throw;
                }

                StartExchangeWorker();


            }
            catch (Exception)
            {
                string message = "转换目标登录详细信息不正确";
                MessageBoxButtons buttons = MessageBoxButtons.OK;
                DialogResult result = MessageBox.Show
                    (message, dialogCaption, buttons, MessageBoxIcon.Exclamation);
                ResetUiState();
            }


        }

        /// <summary>
        /// Exchange counterpart of StartOffice365Worker. Its thread runs ImportAllMailboxes, and it
        /// also locks the server box because that value was used to build the URL.
        /// </summary>
        private void StartExchangeWorker()
        {

            try
            {

                if (!mainPanel.InvokeRequired)
                {
                    actionButton.Enabled = true;
                    workerThread = new Thread(new ThreadStart(this.ImportAllMailboxes));

                    if (workerThread != null)
                    {
                        actionButton.Text = "开始连接";
                        browseButton.Enabled = false;
                        userNameTextBox.Enabled = false;
                        passwordTextBox.Enabled = false;
                        domainTextBox.Enabled = false;
                    }

                    workerThread.Start();
                }
                else
                {
                    CompleteHandler completeHandler = new CompleteHandler(this.StartExchangeWorker);
                    this.Invoke(completeHandler, new object[0]);

                }
            }
            catch
            {
                ResetUiState();
            }
        }

        /// <summary>
        /// DoWork runs on a thread-pool thread, which is why the code it reaches marshals UI work
        /// with Invoke. Modes other than 5, 6 and 7 do nothing, and exceptions are swallowed, so
        /// the completion event sees no error from this work.
        /// </summary>
        private void OnWorkerDoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                if (exportMode == 5)
                {
                    Office365Option();
                }
                else if (exportMode == 6 || exportMode == 7)
                    ExchangeServerOption();
            }
            catch { }
        }
    }
}
