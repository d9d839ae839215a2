/*
 * Sets the wizard's controls to match the export format picked in formatCombo, and fills the
 * results grid when a mailbox search reports back. OnFormatSelectionChanged stores the combo index
 * in exportMode. UpdateSearchProgress later reads exportMode to choose the grid's second column
 * header. UpdateSearchProgress acts on integer codes: 0 clears the grid, the mailbox list and the
 * context menu; 1 rebuilds them from storeFolderNames plus either a dialog selection or the
 * contacts array; -1 shows a status message. Both it and SetBusyIndicatorVisible call themselves
 * again through Invoke when used off the UI thread, and both swallow every exception.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Localization;

namespace PSTConverterWizard
{
	public partial class MainWindow : Form
	{

		/// <summary>
		/// Resets the shared controls first, then shows, hides or refills them by the selected
		/// index. Because each branch starts from the same reset, the order in which formats are
		/// chosen does not matter. Removing the results tab here means it only comes back when
		/// UpdateSearchProgress gets code 1.
		/// </summary>
		private void OnFormatSelectionChanged(object sender, EventArgs e)
		{

			// This is the default action caption. Branches for modes 5, 6 and 7 replace it when
			// allMailboxesCheckBox is checked.
			this.actionButton.Text = StringDecoder.Decode(2783);

			this.domainLabel.Visible = false;
			this.domainTextBox.Visible = false;
			this.filterLabel.Visible = false;
			this.filterTextBox.Visible = false;
			this.modeLabel.Visible = false;
			this.includeAttachmentsCheckBox.Visible = false;
			this.mailboxTextBox.Text = "";
			this.browseButton.Enabled = true;
			this.includeSubfoldersCheckBox.Checked = false;

			this.splitFilesCheckBox.Visible = false;
			this.compressCheckBox.Visible = false;
			this.etaLabel.Visible = false;
			this.formatCombo2.Visible = false;
			this.helpLinkLabel.Visible = false;
			this.mainTabControl.TabPages.Remove(resultsTabPage);

			// The value kept here is read later by UpdateSearchProgress. It must be set before any
			// search runs.
			this.exportMode = this.formatCombo.SelectedIndex;

			// Mode 2 turns on the attachment filter, overwrite, deleted-item and split-size
			// options. It points the output box at a file on the Desktop.
			if ((this.exportMode == 2))
			{

				this.mailboxLabel.Visible = true;
				this.mailboxTextBox.Visible = true;
				this.browseButton.Visible = true;

				this.sourceFileLabel.Visible = false;
				this.userNameTextBox.Visible = false;
				this.outputLabel.Visible = false;
				this.passwordTextBox.Visible = false;
				this.domainLabel.Visible = false;
				this.filterLabel.Visible = false;
				this.domainTextBox.Visible = false;
				this.filterTextBox.Visible = false;

				this.attachmentFilterCheckBox.Visible = true;
				this.dateModeComboBox.Visible = true;
				
				this.attachmentFilterCheckBox.Enabled = true;
				// The date mode combo is only usable while the attachment filter is checked. This
				// keeps the two controls in step whenever the format changes.
				if (this.attachmentFilterCheckBox.Checked)
					this.dateModeComboBox.Enabled = true;
				else
					this.dateModeComboBox.Enabled = false;

				
				this.folderCombo.Enabled = false;
				this.folderCombo.Visible = false;
				this.folderLabel2.Visible = false;


                // Builds the default target as Desktop, separator, file name and suffix. The save
                // dialog gets the Desktop as its directory and the bare file name, so its two
                // parts match the text box.
                this.mailboxTextBox.Text = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

                this.saveFileDialog.InitialDirectory = this.mailboxTextBox.Text;

                this.defaultFolderPath = StringDecoder.Decode(4697);
				this.saveFileDialog.Filter = StringDecoder.Decode(14397);

				// The timestamp makes each default name unique per change of selection. The format
				// string comes from StringDecoder.
				string timestamp = DateTime.Now.ToString(StringDecoder.Decode(4025));

				string fileName = this.exportFolderName + StringDecoder.Decode(15006) + timestamp;

				this.saveFileDialog.FileName = fileName;

				this.mailboxTextBox.Text = this.mailboxTextBox.Text
					+ StringDecoder.Decode(3353) + fileName
					+ StringDecoder.Decode(15009);

				this.overwriteCheckBox.Visible = true;
				this.overwriteCheckBox.Enabled = true;
				this.includeDeletedCheckBox.Enabled = true;
				this.pstSplitSizeComboBox.Enabled = true;

				this.includeAttachmentsCheckBox.Enabled = false;
			}
			else
			{

				// Every mode other than 2 hides and disables the attachment filter pair here.
				// Modes 5, 6 and 7 turn it back on below.
				this.attachmentFilterCheckBox.Visible = false;
				this.dateModeComboBox.Visible = false;

				this.attachmentFilterCheckBox.Enabled = false;
				this.dateModeComboBox.Enabled = false;

				this.includeAttachmentsCheckBox.Enabled = true;
				this.overwriteCheckBox.Visible = false;
				this.overwriteCheckBox.Enabled = false;
				this.includeDeletedCheckBox.Enabled = false;
				this.pstSplitSizeComboBox.Enabled = false;

				// By De Morgan, this condition is true exactly when exportMode is 5, 6 or 7. Those
				// modes show the credential fields in place of the output path.
				if (!((this.exportMode != 5) 
					&& (this.exportMode != 6))
					|| (this.exportMode == 7))
				{

					if ((this.exportMode == 5))
					{
						this.resultsTabPage.Text = StringDecoder.Decode(15018);
						this.pathsGroupBox.Text = StringDecoder.Decode(15049);
						this.sourceFileLabel.Text = StringDecoder.Decode(15098);
						this.splitFilesCheckBox.Visible = true;


						this.attachmentFilterCheckBox.Visible = true;
						this.dateModeComboBox.Visible = true;

						this.attachmentFilterCheckBox.Enabled = true;
						if (this.attachmentFilterCheckBox.Checked)
							this.dateModeComboBox.Enabled = true;
						else
							this.dateModeComboBox.Enabled = false;

						this.allMailboxesCheckBox.Visible = true;
						this.modeLabel.Visible = true;
						this.modeLabel.Text = StringDecoder.Decode(15143);

						// When all mailboxes are selected, the action button takes a different
						// caption. Otherwise the caption set at the top of the method stays.
						if (this.allMailboxesCheckBox.Checked)
							this.actionButton.Text = StringDecoder.Decode(2844);

					}
					else if ((this.exportMode == 6))
					{
						this.resultsTabPage.Text = StringDecoder.Decode(15018);
						this.pathsGroupBox.Text = StringDecoder.Decode(15049);
						this.sourceFileLabel.Text = StringDecoder.Decode(15277);
						this.splitFilesCheckBox.Visible = true;


						this.attachmentFilterCheckBox.Visible = true;
						this.dateModeComboBox.Visible = true;

						this.attachmentFilterCheckBox.Enabled = true;
						if (this.attachmentFilterCheckBox.Checked)
							this.dateModeComboBox.Enabled = true;
						else
							this.dateModeComboBox.Enabled = false;

						this.allMailboxesCheckBox.Visible = true;
						this.modeLabel.Visible = true;
						this.modeLabel.Text = StringDecoder.Decode(6819);

						if (this.allMailboxesCheckBox.Checked)
							this.actionButton.Text = StringDecoder.Decode(2844);

					}
					else if ((this.exportMode == 7))
					{
						this.resultsTabPage.Text = StringDecoder.Decode(15018);
						this.pathsGroupBox.Text = StringDecoder.Decode(15049);
						this.sourceFileLabel.Text = StringDecoder.Decode(15314);
						this.splitFilesCheckBox.Visible = true;


						this.attachmentFilterCheckBox.Visible = true;
						this.dateModeComboBox.Visible = true;

						this.attachmentFilterCheckBox.Enabled = true;
						if (this.attachmentFilterCheckBox.Checked)
							this.dateModeComboBox.Enabled = true;
						else
							this.dateModeComboBox.Enabled = false;

						this.allMailboxesCheckBox.Visible = true;
						this.modeLabel.Visible = true;
						this.modeLabel.Text = StringDecoder.Decode(6819);

						if (this.allMailboxesCheckBox.Checked)
							this.actionButton.Text = StringDecoder.Decode(2844);

					}
					
					// Modes 5, 6 and 7 share one default folder value. Modes 2 and 3 use another.
					this.defaultFolderPath = StringDecoder.Decode(4635);

					this.folderCombo.Enabled = false;
					this.folderCombo.Visible = false;
					this.folderLabel2.Visible = false;

					if ((this.exportMode != 5) 
						&& (this.exportMode != 6) 
						&& !(this.exportMode == 7))
						this.compressCheckBox.Visible = true;
					else
						this.compressCheckBox.Visible = false;

					this.mailboxLabel.Visible = false;
					this.mailboxTextBox.Visible = false;
					this.browseButton.Visible = false;

					this.sourceFileLabel.Visible = true;
					this.userNameTextBox.Visible = true;
					this.outputLabel.Visible = true;
					this.passwordTextBox.Visible = true;

					string timestamp = DateTime.Now.ToString(StringDecoder.Decode(4025));
					// The text box is hidden in these modes, but it still gets a timestamp, so any
					// later read of its text is not empty.
					this.mailboxTextBox.Text = timestamp;
					if ((this.exportMode == 5))
					{

						this.allMailboxesCheckBox.Enabled = true;
					}
					else if ((this.exportMode == 6 || this.exportMode == 7))
					{
						// Only modes 6 and 7 show the domain field, with its own label text. Mode
						// 5 only enables allMailboxesCheckBox.
						this.domainLabel.Visible = true;
						this.domainLabel.Text = StringDecoder.Decode(15361);
						this.domainTextBox.Visible = true;
						this.filterLabel.Visible = false;
						this.filterTextBox.Visible = false;

						this.allMailboxesCheckBox.Enabled = true;
					}
					else
					{
						this.domainLabel.Visible = false;
						this.filterLabel.Visible = false;
						this.domainTextBox.Visible = false;
						this.filterTextBox.Visible = false;
					}
				}
				else if ((this.exportMode == 3))
				{
					// Mode 3 has the same layout as mode 2, but with its own save filter and file
					// suffix, and without the mode 2 option toggles.
					this.mailboxLabel.Visible = true;
					this.mailboxTextBox.Visible = true;
					this.browseButton.Visible = true;

					this.sourceFileLabel.Visible = false;
					this.userNameTextBox.Visible = false;
					this.outputLabel.Visible = false;
					this.passwordTextBox.Visible = false;
					this.domainLabel.Visible = false;
					this.filterLabel.Visible = false;
					this.domainTextBox.Visible = false;
					this.filterTextBox.Visible = false;

					this.folderCombo.Enabled = false;
					this.folderCombo.Visible = false;
					this.folderLabel2.Visible = false;

                    this.mailboxTextBox.Text = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

                    this.saveFileDialog.InitialDirectory = this.mailboxTextBox.Text;

                    this.defaultFolderPath = StringDecoder.Decode(4697);

					string timestamp = DateTime.Now.ToString(StringDecoder.Decode(4025));

					string fileName = this.exportFolderName + StringDecoder.Decode(15006) + timestamp;
					this.saveFileDialog.FileName = fileName;
					this.saveFileDialog.Filter = StringDecoder.Decode(15388);
					this.mailboxTextBox.Text = this.mailboxTextBox.Text
						+ StringDecoder.Decode(3353) + fileName
						+ StringDecoder.Decode(15419);
				}
				else
				{
					this.folderCombo.Enabled = true;
					this.folderCombo.Visible = true;
					this.folderCombo.Visible = true;
					this.folderLabel2.Visible = true;
					this.mailboxLabel.Visible = true;
					this.mailboxTextBox.Visible = true;
					this.browseButton.Visible = true;

					this.sourceFileLabel.Visible = false;
					this.userNameTextBox.Visible = false;
					this.outputLabel.Visible = false;
					this.passwordTextBox.Visible = false;
					this.domainLabel.Visible = false;
					this.filterLabel.Visible = false;
					this.domainTextBox.Visible = false;
					this.filterTextBox.Visible = false;

					this.folderCombo.Enabled = false;
					this.folderCombo.Visible = false;
					this.folderLabel2.Visible = false;

					if ((this.includeSubfoldersCheckBox.Checked))
					{
						int separatorIndex = this.strSourceDirectory.LastIndexOf('\\');

						if (!(separatorIndex == -1))
						{
							this.mailboxTextBox.Text = this.strSourceDirectory.Substring(0, separatorIndex);
						}
						else
							this.mailboxTextBox.Text = this.strSourceDirectory;

						this.defaultFolderPath = StringDecoder.Decode(4635);

						this.browseButton.Enabled = false;
					}
					else
					{
						string timestamp = DateTime.Now.ToString(StringDecoder.Decode(4025));

						string outputPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
						// Mode 20 adds an extra infix and suffix around the timestamp. Other modes
						// here join only the folder name, separator and timestamp.
						if ((exportMode == 20))
						{
							outputPath = outputPath + StringDecoder.Decode(3353) + this.exportFolderName + StringDecoder.Decode(15428)
								+ timestamp + StringDecoder.Decode(15433);
						}
						else
						{
							outputPath = outputPath + StringDecoder.Decode(3353) + this.exportFolderName + StringDecoder.Decode(15006)
								+ timestamp;
						}

						this.mailboxTextBox.Text = outputPath;

						this.defaultFolderPath = StringDecoder.Decode(4635);
					}
				}
			}
			return;
		}

		/// <summary>
		/// Keeps the chosen name-order index in a field, so it does not have to be read from the
		/// combo later.
		/// </summary>
		private void OnNameOrderChanged(object sender, EventArgs e)
		{
			this.nameOrder = this.folderCombo.SelectedIndex;
			return;
		}
		/// <summary>
		/// The code decides the phase. A code above 0 also moves the progress bar, so code 1 sets
		/// it to 1 just before it is hidden. Codes above 1 only update the bar.
		/// </summary>
		private void UpdateSearchProgress(int progress)
		{

			try
			{
				// Calls from a worker thread go to the else branch and come back here through a
				// synchronous Invoke.
				if ((!this.mainPanel.InvokeRequired))
				{
					this.exportProgressBar.Visible = true;
					this.serverLabel.Visible = true;

					if ((progress > 0))
					{
						this.exportProgressBar.Value = progress;
					}

					try
					{
						// Any exception in a phase is swallowed. That can leave the grid, the
						// label or addButton half updated.
						if ((progress == 0))
						{

							this.serverLabel.Visible = true;
	                        this.serverLabel.Text = StringDecoder.Decode(15442);
	                        this.addButton.Enabled = false;

							// Clearing the rows, mailboxUsers and the menu here keeps the grid row
							// indexes aligned with storeFolderNames when the search ends.
							this.pathsDataGridView.Rows.Clear();
							this.mailboxUsers.Clear();
							this.gridContextMenu.Items.Clear();
							// The header for column 1 follows the mode stored by
							// OnFormatSelectionChanged. Other modes keep the existing header.
							if ((this.exportMode == 5))
							{
								this.pathsDataGridView.Columns[1].HeaderText = StringDecoder.Decode(15497);
							}
							else if ((this.exportMode == 6 || this.exportMode == 7))
							{
								this.pathsDataGridView.Columns[1].HeaderText = StringDecoder.Decode(14628);
							}

						}
						else if ((progress == 1))
						{
							List<string> accounts = new List<string>();
							List<string> userNames = new List<string>();

							ToolStripMenuItem menuItem = null;

							// With 100 or more contacts, the user picks accounts in a SearchMails
							// dialog instead of getting every contact.
							if (this.contacts.Length >= 100)
							{
								SearchMails searchDialog = new SearchMails(this.contacts, this.exportMode);
								try
								{
									searchDialog.strMessageBoxCaption = this.dialogCaption;
									searchDialog.iExportMode = this.exportMode;
								}
								catch
								{
								}
								searchDialog.ShowDialog();

								// Only button code 2 takes the selection. Any other result leaves
								// mailboxUsers empty, so the fallback below lists all contacts.
								if ((searchDialog.iButtonPressed == 2))
								{
									userNames = searchDialog.strUserName;
									accounts = searchDialog.strAccountsSelected;

									int index = 0;

									while ((index < userNames.Count))
									{
										try
										{
											// User names and accounts are paired by index. If
											// accounts is shorter, the indexer throws, and that
											// pair is skipped.
											string account = accounts[index];
											string userName = userNames[index];
											string entry = userName + StringDecoder.Decode(15530) + account
								+ StringDecoder.Decode(15535);

											this.mailboxUsers.Add(entry);
										}
										catch
										{
										}
										index += 1;
									}
								}
								searchDialog.Dispose();
							}

							// Fills the list from every contact when the dialog was not shown or
							// gave nothing. A contact with no address, or one that throws, is
							// skipped.
							if ((this.mailboxUsers.Count == 0))
							{
								int contactIndex = 0;

								while ((contactIndex < this.contacts.Length))
								{
									try
									{
										string address = this.contacts[contactIndex].EmailAddresses[0].Address;
										// If the first address starts with the decoded prefix
										// (ignoring case) and a second address exists, the second
										// is used.
										if ((address.IndexOf(StringDecoder.Decode(15538), 0, StringComparison.OrdinalIgnoreCase) == 0))
										{
											if ((this.contacts[contactIndex].EmailAddresses.Count > 1))
											{
												address = this.contacts[contactIndex].EmailAddresses[1].Address;
											}
										}
										// Only the text before the first comma is kept as the
										// address.
										string[] addressParts = address.Split(new char[] {','});
										string displayEntry = this.contacts[contactIndex].DisplayName + StringDecoder.Decode(15530) + addressParts[0]
							+ StringDecoder.Decode(15535);

										this.mailboxUsers.Add(displayEntry);
									}
									catch
									{
									}
									contactIndex += 1;
								}
							}

							this.mainTabControl.TabPages.Remove(resultsTabPage);
							// Removing the tab first stops it from being added twice. Inserting it
							// at index 2 and then selecting index 2 brings the results tab to the
							// front.
							this.mainTabControl.TabPages.Insert(2, resultsTabPage);
							this.serverLabel.Visible = false;
	                        this.serverLabel.Text = "";
							this.exportProgressBar.Visible = false;
							this.mainTabControl.SelectedIndex = 2;
	                        this.addButton.Enabled = true;

							int rowIndex = 0;

							// Row i holds storeFolderNames[i] because the grid was emptied at progress
							// 0. The matching loop below relies on that index pairing.
							while ((rowIndex < storeFolderNames.Count))
							{
								try
								{
									this.pathsDataGridView.Rows.Add();
									this.pathsDataGridView.Rows[rowIndex].Cells[0].Value = storeFolderNames[rowIndex];
									// Each row starts with placeholder values in columns 1 and 2.
									// The matching loop below replaces column 1 only when a
									// candidate fits.
									this.pathsDataGridView.Rows[rowIndex].Cells[1].Value = StringDecoder.Decode(5174);
									this.pathsDataGridView.Rows[rowIndex].Cells[2].Value = StringDecoder.Decode(14680);
								}
								catch
								{
								}
								rowIndex += 1;
							}

							menuItem = null;

							int menuIndex = 0;

							while ((menuIndex < this.mailboxUsers.Count))
							{
								try
								{
									// Each mailbox entry becomes a context menu item, and all of
									// them share one click handler. They appear in the same order
									// as mailboxUsers.
									menuItem = (ToolStripMenuItem)this.gridContextMenu.Items.Add(this.mailboxUsers[menuIndex]);
									menuItem.Click += this.ContextMenuItemClicked;
								}
								catch
								{
								}
								menuIndex += 1;
							}

							int fileIndex = 0;

							while ((fileIndex < storeFolderNames.Count))
							{
								try
								{
									string fileName = storeFolderNames[fileIndex];

									int candidateIndex = 0;

									// The loop never breaks, so when several candidates match, the
									// last one in mailboxUsers ends up in the cell.
									while ((candidateIndex < this.mailboxUsers.Count))
									{
										try
										{
											string candidate = this.mailboxUsers[candidateIndex];
											if (candidate.Contains(fileName))
											{
												this.pathsDataGridView.Rows[fileIndex].Cells[1].Value = candidate;
											}
											else if ((candidate.IndexOf(fileName, 0, StringComparison.OrdinalIgnoreCase) != -1))
											{
												this.pathsDataGridView.Rows[fileIndex].Cells[1].Value = candidate;
											}
											else
											{
												// If neither full-name test matches, the text before
												// '@' (or, failing that, before '.') is tried. For
												// example, "user@host" is tried as "user", and
												// "report.pst" as "report". A separator at index 0
												// gives an empty short name, which every candidate
												// contains.
												int separatorIndex = fileName.IndexOf('@');
												if ((separatorIndex == -1))
												{
													separatorIndex = fileName.IndexOf('.');
												}
												if (!(separatorIndex == -1))
												{
													string shortName = fileName.Substring(0, separatorIndex);
													if (candidate.Contains(shortName))
													{
														this.pathsDataGridView.Rows[fileIndex].Cells[1].Value = candidate;
													}
													else if ((candidate.IndexOf(shortName, 0, StringComparison.OrdinalIgnoreCase) != -1))
													{
														this.pathsDataGridView.Rows[fileIndex].Cells[1].Value = candidate;
													}
												}
											}
										}
										catch
										{
										}
										candidateIndex += 1;
									}
								}
								catch
								{
								}
								fileIndex += 1;
							}
						}
						else if ((progress == -1))
						{
							// Code -1 leaves the grid and the tabs as they are, and only shows a
							// status text.
							this.serverLabel.Visible = true;
	                        this.serverLabel.Text = StringDecoder.Decode(15545);
						}
					}
					catch
					{
					}
				}
				else
				{
					// Sends the same code to the UI thread. Invoke blocks the caller until the
					// UI-thread call ends.
					MainWindow.ProgressTotalHandler handler = 
						new MainWindow.ProgressTotalHandler(this.UpdateSearchProgress);
					object[] args = new object[] {progress};

					this.Invoke(handler, args);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Shows or hides pathsLabel from any thread. Off the UI thread it calls itself again
		/// through Invoke, with the same argument.
		/// </summary>
		private void SetBusyIndicatorVisible(bool visible)
		{
			try
			{
				if ((!this.mainPanel.InvokeRequired))
				{
					if (visible)
					{
						this.pathsLabel.Visible = true;
					}
					else
					{
						this.pathsLabel.Visible = false;
					}
				}
				else
				{
					MainWindow.SetBusyIndicatorVisibleDelegate handler = 
						new MainWindow.SetBusyIndicatorVisibleDelegate(this.SetBusyIndicatorVisible);
					object[] args = new object[] {visible};

					this.Invoke(handler, args);
				}
			}
			catch
			{
			}
		}

	}
}
