/*
 * Part of the main window: it fills the folder tree from mbox files, reacts to the source-mode
 * radio buttons and the filter toggle, and loads saved filter settings. ScanFile reads each
 * message with MboxrdStorageReader and pulls up to 1000 raw bytes of that message's span from the
 * same stream. It looks in those bytes for a marker, takes a folder path from the text after it,
 * and hands each comma-separated entry to AddPathNodes. AddPathToTree turns a '/'-separated path
 * into nested nodes and moves itself onto the UI thread when needed. During a scan, a node stays
 * listed in loadedNodes until the scan ends without cancellation, and isCancelRequested is checked
 * before each message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Aspose.Email;
using Aspose.Email.Storage.Mbox;
using Chilkat;
using System.Security.Cryptography;
using Localization;

namespace PSTConverterWizard
{
	public partial class MainWindow : Form
	{
		/// <summary>
		/// Adds one node for each '/'-separated segment under parentNode and reuses any child with
		/// the same key. For example, "Inbox/Work/Q1" under an empty node creates Inbox, recurses
		/// with "Work/Q1", creates Work, then adds Q1 as a leaf. Every node uses image indexes 19
		/// and 20.
		/// </summary>
		private void AddPathToTree(TreeNode parentNode, string path)
		{
			if (!this.fileTree.InvokeRequired)
			{
				string originalPath = path;
				try
				{
					for (; ; )
					{
						int slashIndex = path.IndexOf('/', 0);
						if (slashIndex != -1)
						{
							string folderName = path.Substring(0, slashIndex);
							// With a trailing slash, as in "a/", the remainder is "", so the
							// recursive call adds a child with an empty key.
							path = path.Remove(0, slashIndex + 1);
							if (!parentNode.Nodes.ContainsKey(folderName))
							{
								TreeNode childNode = parentNode.Nodes.Add(folderName, folderName, 19, 20);
								this.AddPathToTree(childNode, path);
								break;
							}
							int existingIndex = parentNode.Nodes.IndexOfKey(folderName);
							if (existingIndex != -1)
							{
								this.AddPathToTree(parentNode.Nodes[existingIndex], path);
								break;
							}
						}
						else
						{
							if (!parentNode.Nodes.ContainsKey(path))
							{
								parentNode.Nodes.Add(path, path, 19, 20);
							}
							break;
						}
					}
					return;
				}
				catch
				{
					// Any exception stops the walk silently, and nodes added before it stay in the
					// tree.
					return;
				}
			}
			// Off the UI thread, Invoke runs this same method there and blocks until it returns.
			AddFolderHandler method = new AddFolderHandler(this.AddPathToTree);
			object[] args = new object[]{parentNode, path};
			this.Invoke(method, args);
		}

		/// <summary>
		/// Returns true when the marker appears in any message's byte window, and false for a
		/// directory or on any exception. When checkOnly is true it stops at the first hit, adds no
		/// nodes and leaves loadedNodes alone.
		/// </summary>
		private bool ScanFile(TreeNode node, string filePath, bool checkOnly)
		{
			bool result;
			FileStream fileStream = null;
			try
			{
				bool foundMarker = false;
				long lastPosition = 0L;
				int messageIndex = 0;
				string fileName = string.Empty;
				int separatorIndex = filePath.LastIndexOf('\\');
				if (separatorIndex != -1)
				{
					fileName = filePath.Substring(separatorIndex + 1);
				}
				FileAttributes attributes = File.GetAttributes(filePath);
				if ((attributes & FileAttributes.Directory) != FileAttributes.Directory)
				{
					fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
					// binaryReader and the mbox reader share fileStream, so reading raw bytes
					// moves the position the mbox reader depends on.
					BinaryReader binaryReader = new BinaryReader(fileStream);
					MboxrdStorageReader mboxrdStorageReader = new MboxrdStorageReader(fileStream, false);
					MailMessage mailMessage = mboxrdStorageReader.ReadNextMessage();
					bool alreadyLoaded;
					// The node is recorded once, even if it is already present, and is removed
					// after a scan that is not cancelled.
					if (!checkOnly)
					{
						alreadyLoaded = false;
						for (int i = 0; i < this.loadedNodes.Count; i++)
						{
							if (node == this.loadedNodes[i])
							{
								alreadyLoaded = true;
								break;
							}
						}
						if (!alreadyLoaded)
						{
							this.loadedNodes.Add(node);
						}
					}
					while (mailMessage != null)
					{
						if (this.isCancelRequested)
						{
							break;
						}
						try
						{
							byte[] buffer = null;
							// The window runs from the previous position to the position after the
							// last read. Example: positions 0 then 4200 read bytes 0–999, and 4200
							// then 9000 read bytes 4200–5199.
							long currentPosition = fileStream.Position;
							fileStream.Seek(lastPosition, SeekOrigin.Begin);
							int count = (int)(currentPosition - lastPosition);
							if (count > 1000)
							{
								count = 1000;
							}
							buffer = binaryReader.ReadBytes(count);
							// The next window starts where this message ended, so windows never
							// overlap, and the stream goes back there for the reader.
							lastPosition = currentPosition;
							fileStream.Seek(currentPosition, SeekOrigin.Begin);
							if (buffer != null)
							{
								try
								{
									string chunk = Encoding.UTF8.GetString(buffer);
									// The folder text starts at the marker and runs to the next
									// delimiter. A second delimited segment is appended only when
									// it contains one of two tokens, and those tokens and the
									// delimiter are stripped from it first.
									if (chunk.IndexOf(StringDecoder.Decode(30459), 0) != -1)
									{
										foundMarker = true;
										if (checkOnly)
										{
											break;
										}
										int markerIndex = chunk.IndexOf(StringDecoder.Decode(30459), 0);
										int firstSlash = chunk.IndexOf(StringDecoder.Decode(25574), markerIndex);
										if (firstSlash != -1)
										{
											string folderPath = chunk.Substring(markerIndex, firstSlash - markerIndex);
											int secondSlash = chunk.IndexOf(StringDecoder.Decode(25574), firstSlash + 1);
											string segment = string.Empty;
											if (secondSlash != -1)
											{
												segment = chunk.Substring(firstSlash, secondSlash - firstSlash);
												if (segment.IndexOf(StringDecoder.Decode(30490), 0) >= 0)
												{
													segment = segment.Replace(StringDecoder.Decode(30490), "");
													segment = segment.Replace(StringDecoder.Decode(25574), "");
													folderPath += segment;
												}
												else if (segment.IndexOf(StringDecoder.Decode(28276), 0) >= 0)
												{
													segment = segment.Replace(StringDecoder.Decode(28276), "");
													segment = segment.Replace(StringDecoder.Decode(25574), "");
													folderPath += segment;
												}
											}
											// Other tokens are removed and the text is trimmed
											// before RestoreText, so AddPathNodes gets only the
											// bare folder names.
											folderPath = folderPath.Replace(StringDecoder.Decode(30459), "");
											folderPath = folderPath.Replace(StringDecoder.Decode(30513), "");
											folderPath = folderPath.Replace(StringDecoder.Decode(30534), "");
											folderPath = folderPath.Replace(StringDecoder.Decode(30549), "");
											folderPath = folderPath.Trim();
											this.RestoreText(ref folderPath);
											int commaIndex;
											// Each comma-separated entry becomes one AddPathNodes
											// call, and the remainder after the last comma is
											// added after the loop. "A,B,C" yields A, B, then C,
											// and a trailing comma makes the last call get "".
											for (; ; )
											{
												commaIndex = folderPath.IndexOf(',', 0);
												if (commaIndex == -1)
												{
													break;
												}
												string folderName = folderPath.Substring(0, commaIndex);
												folderPath = folderPath.Remove(0, commaIndex + 1);
												this.AddPathNodes(folderName, node);
											}
											this.AddPathNodes(folderPath, node);
										}
									}
									else
									{
										// If the first message's window lacks the marker, the scan
										// ends and the file counts as not matching. Later windows
										// without it are skipped.
										if (messageIndex == 0)
										{
											break;
										}
									}
								}
								catch
								{
								}
							}
							messageIndex++;
							try
							{
								// If a read throws, it is tried once more. An exception from the
								// retry leaves this message's catch, which ends the scan.
								mailMessage = mboxrdStorageReader.ReadNextMessage();
							}
							catch
							{
								mailMessage = mboxrdStorageReader.ReadNextMessage();
							}
						}
						catch
						{
							mailMessage = null;
						}
					}
					// Runs after the loop whether it finished or was cancelled.
					this.ResetUiState();
					fileStream.Close();
					mboxrdStorageReader.Dispose();
					// On cancellation the node stays in loadedNodes.
					if (!this.isCancelRequested && !checkOnly)
					{
						for (int i = 0; i < this.loadedNodes.Count; i++)
						{
							if (node == this.loadedNodes[i])
							{
								this.loadedNodes.RemoveAt(i);
								break;
							}
						}
					}
				}
				result = foundMarker;
			}
			catch
			{
				// ResetUiState is retried here because the failure may have skipped the call
				// above. Its own errors are ignored so that false is still returned. The file is
				// closed again.
				try
				{
					this.ResetUiState();
				}
				catch
				{
				}
				if (fileStream != null)
				{
					fileStream.Close();
				}
				result = false;
			}
			return result;
		}

		/// <summary>
		/// The license is applied first, then defaults are set, and then the activation handler is
		/// called directly.
		/// </summary>
		private void MainWindow_Load(object sender, EventArgs e)
		{
			ApplyLicense();
			InitializeDefaults();
			MainWindow_Activated(sender, e);
		}

		/// <summary>
		/// Assigns true only when the box is already checked, so the value never changes here.
		/// </summary>
		private void KeepSelectAllChecked(object sender, EventArgs e)
		{
			if (hasFilesCheck.Checked)
			{
				hasFilesCheck.Checked = true;
			}
		}

		/// <summary>
		/// File mode enables both browse buttons, clears the log and the source directory, and
		/// unchecks hasFilesCheck. Exceptions are ignored.
		/// </summary>
		private void OnFileModeChecked(object sender, EventArgs e)
		{
			try
			{
				if (fileModeRadio.Checked)
				{
					browseButton2.Enabled = true;
					browseSourceButton.Enabled = true;
					logTextBox.Text = string.Empty;
					this.strSourceDirectory = string.Empty;
					hasFilesCheck.Checked = false;
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Directory mode takes the source from formatLabel and searches it and all subdirectories
		/// with the decoded pattern. hasFilesCheck is checked only when a file matches. A missing
		/// or empty directory throws, and the catch leaves the box unchecked.
		/// </summary>
		private void OnDirectoryModeChecked(object sender, EventArgs e)
		{
			try
			{
				if (directoryModeRadio.Checked)
				{
					browseButton2.Enabled = false;
					browseSourceButton.Enabled = false;
					logTextBox.Text = formatLabel.Text;
					this.filesPicked = false;
					this.strSourceDirectory = formatLabel.Text;
					hasFilesCheck.Checked = false;
					string[] files = Directory.GetFiles(this.strSourceDirectory, StringDecoder.Decode(30568), SearchOption.AllDirectories);
					if (files.Length != 0)
					{
						hasFilesCheck.Checked = true;
					}
				}
			}
			catch
			{
			}
		}

		private void OnFormatChanged(object sender, EventArgs e)
		{
			// SelectedIndex is -1 when nothing is selected, and that value is stored as is.
			this.retryCount = formatCombo2.SelectedIndex;
		}

		private void OnLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// The decoded string is handed to the shell to open.
			Process.Start(new ProcessStartInfo(StringDecoder.Decode(30577)));
		}

		private void OnHelpClicked(object sender, EventArgs e)
		{
			Process.Start(new ProcessStartInfo(StringDecoder.Decode(30719)));
		}

		/// <summary>
		/// Both branches touch the same eighteen controls, so this toggle shows or hides them all
		/// together.
		/// </summary>
		private void OnFilterToggled(object sender, EventArgs e)
		{
			if (filterEnabledCheck.Checked)
			{
				filterPanel.Visible = true;
				dateFilterCheckBox.Visible = true;
				folderFilterCheckBox.Visible = true;
				filterBySubjectCheckBox.Visible = true;
				toFilterCheckBox.Visible = true;
				bccFilterCheck.Visible = true;
				attachmentsFilterCheck.Visible = true;
				dateLabel.Visible = true;
				startDatePicker.Visible = true;
				endDatePicker.Visible = true;
				logLabel.Visible = true;
				folderFilterTextBox.Visible = true;
				toFilterTextBox.Visible = true;
				subjectFilterTextBox.Visible = true;
				bccBox.Visible = true;
				ccFilterCheck.Visible = true;
				ccBox.Visible = true;
				attachmentsBox.Visible = true;
				return;
			}
			filterPanel.Visible = false;
			dateFilterCheckBox.Visible = false;
			folderFilterCheckBox.Visible = false;
			filterBySubjectCheckBox.Visible = false;
			toFilterCheckBox.Visible = false;
			bccFilterCheck.Visible = false;
			attachmentsFilterCheck.Visible = false;
			dateLabel.Visible = false;
			startDatePicker.Visible = false;
			endDatePicker.Visible = false;
			logLabel.Visible = false;
			folderFilterTextBox.Visible = false;
			toFilterTextBox.Visible = false;
			subjectFilterTextBox.Visible = false;
			bccBox.Visible = false;
			ccFilterCheck.Visible = false;
			ccBox.Visible = false;
			attachmentsBox.Visible = false;
		}

		/// <summary>
		/// The file holds Base64 text, which decodes to UTF-8 settings that must contain a
		/// signature. The settings are split on every character of the decoded delimiter, with
		/// empty entries dropped, so an empty value shifts all later fields.
		/// </summary>
		private void OnLoadSettingsClicked(object sender, EventArgs e)
		{
			if (this.openConfigDialog.ShowDialog() != DialogResult.Cancel)
			{
				try
				{
					string fileName = this.openConfigDialog.FileName;
					byte[] bytes = File.ReadAllBytes(fileName);
					string encoded = Encoding.UTF8.GetString(bytes);
					byte[] decodedBytes = Convert.FromBase64String(encoded);
					string settings = Encoding.UTF8.GetString(decodedBytes);
					if (settings.IndexOf(StringDecoder.Decode(30851), 0) == -1)
					{
						string errorMessage = StringDecoder.Decode(30880);
						MessageBox.Show(errorMessage, this.dialogCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
						return;
					}
					string[] fields = settings.Split(StringDecoder.Decode(25574).ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
					// Field 0 is skipped. Each filter then starts with a flag field, and only a
					// flag equal to the decoded token is followed by its value fields.
					int index = 1;
					if (fields[index] == StringDecoder.Decode(30935))
					{
						// The date filter has two value fields, start then end, and
						// Convert.ToDateTime parses them with the current culture.
						index++;
						dateFilterCheckBox.Checked = true;
						DateTime parsedDate = Convert.ToDateTime(fields[index]);
						index++;
						DateTime startDate = parsedDate;
						parsedDate = Convert.ToDateTime(fields[index]);
						index++;
						DateTime endDate = parsedDate;
						startDatePicker.Value = startDate;
						endDatePicker.Value = endDate;
					}
					else
					{
						// A flag that doesn't match consumes only itself, so the next field is the
						// next filter's flag.
						index++;
						dateFilterCheckBox.Checked = false;
					}
					if (fields[index] == StringDecoder.Decode(30935))
					{
						index++;
						folderFilterCheckBox.Checked = true;
						string folderFilter = fields[index];
						index++;
						folderFilterTextBox.Text = folderFilter;
					}
					else
					{
						index++;
						folderFilterCheckBox.Checked = false;
					}
					if (fields[index] == StringDecoder.Decode(30935))
					{
						index++;
						toFilterCheckBox.Checked = true;
						string toFilter = fields[index];
						index++;
						toFilterTextBox.Text = toFilter;
					}
					else
					{
						index++;
						toFilterCheckBox.Checked = false;
					}
					if (fields[index] == StringDecoder.Decode(30935))
					{
						index++;
						filterBySubjectCheckBox.Checked = true;
						string subjectFilter = fields[index];
						index++;
						subjectFilterTextBox.Text = subjectFilter;
					}
					else
					{
						index++;
						filterBySubjectCheckBox.Checked = false;
					}
					if (fields[index] == StringDecoder.Decode(30935))
					{
						index++;
						ccFilterCheck.Checked = true;
						string ccFilter = fields[index];
						index++;
						ccBox.Text = ccFilter;
					}
					else
					{
						index++;
						ccFilterCheck.Checked = false;
					}
					if (fields[index] == StringDecoder.Decode(30935))
					{
						index++;
						bccFilterCheck.Checked = true;
						string bccFilter = fields[index];
						index++;
						bccBox.Text = bccFilter;
					}
					else
					{
						index++;
						bccFilterCheck.Checked = false;
					}
					if (fields[index] == StringDecoder.Decode(30935))
					{
						index++;
						attachmentsFilterCheck.Checked = true;
						string attachmentsFilter = fields[index];
						index++;
						attachmentsBox.Text = attachmentsFilter;
					}
					else
					{
						index++;
						attachmentsFilterCheck.Checked = false;
					}
					// The last four options are flag-only and have no value fields.
					if (fields[index] == StringDecoder.Decode(30935))
					{
						index++;
						optionSevenCheck.Checked = true;
					}
					else
					{
						index++;
						optionSevenCheck.Checked = false;
					}
					if (fields[index] == StringDecoder.Decode(30935))
					{
						index++;
						minimizeCheckBox.Checked = true;
					}
					else
					{
						index++;
						minimizeCheckBox.Checked = false;
					}
					if (fields[index] == StringDecoder.Decode(30935))
					{
						index++;
						optionEightCheck.Checked = true;
					}
					else
					{
						index++;
						optionEightCheck.Checked = false;
					}
					if (fields[index] == StringDecoder.Decode(30935))
					{
						index++;
						autoStartCheckBox.Checked = true;
					}
					else
					{
						index++;
						autoStartCheckBox.Checked = false;
					}
					// Reached only when every flag and value field was present.
					string successMessage = StringDecoder.Decode(30944);
					MessageBox.Show(successMessage, this.dialogCaption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					return;
				}
				catch
				{
					// Bad Base64, too few fields or an unparsable date all show the same error as
					// a missing signature. Controls set before the failure keep their new values.
					string errorMessage = StringDecoder.Decode(30880);
					MessageBox.Show(errorMessage, this.dialogCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
		}
	}
}
