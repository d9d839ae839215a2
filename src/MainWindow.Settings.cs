/*
 * Saves the filter options chosen in the window to a file the user picks, and holds small helpers
 * and record types the window uses. The save handler builds one text record field by field from
 * the checkboxes and text boxes. It encodes that record as Base64, writes it, then reports either
 * success or the write error. The nested classes are plain data holders for accounts, containers,
 * calendar items and messages. A message-box helper gives the box a topmost owner form.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Localization;
using File = System.IO.File;

namespace PSTConverterWizard
{
	public partial class MainWindow : Form
	{
		/// <summary>
		/// Does nothing unless the save dialog returns OK. The outer catch ignores any exception,
		/// so a failure before the write shows no message at all.
		/// </summary>
		private void SaveFilterSettings(object sender, EventArgs e)
		{
			try
			{
				string str;
				// Proposes a default file name built from the current time, formatted by a decoded
				// pattern, followed by a decoded suffix.
				DateTime now = DateTime.Now;
				str = now.ToString(StringDecoder.Decode(4025));
				str += StringDecoder.Decode(31037);
				saveConfigDialog.FileName = str;
				if (saveConfigDialog.ShowDialog() == DialogResult.OK)
				{
					string fileName = saveConfigDialog.FileName;
					// The record starts with a decoded header and a separator. Every field after
					// it also ends with that same separator, so a reader can split the record on
					// it.
					string str1 = StringDecoder.Decode(30851);
					str1 += StringDecoder.Decode(25574);
					try
					{
						// Each filter adds one decoded marker when checked and a different one
						// when not. A checked date filter also adds its start and end as
						// DateTime.ToString text, which depends on the current culture. Each block
						// has its own catch, so a field that throws is dropped and the later
						// fields are still written.
						if (dateFilterCheckBox.Checked)
						{
							str1 += StringDecoder.Decode(30935);
							str1 += StringDecoder.Decode(25574);
							DateTime next = startDatePicker.Value;
							DateTime dateTime = endDatePicker.Value;
							str1 += next.ToString();
							str1 += StringDecoder.Decode(25574);
							str1 += dateTime.ToString();
							str1 += StringDecoder.Decode(25574);
						}
						else
						{
							str1 += StringDecoder.Decode(31090);
							str1 += StringDecoder.Decode(25574);
						}
					}
					catch
					{
					}
					try
					{
						if (folderFilterCheckBox.Checked)
						{
							str1 += StringDecoder.Decode(30935);
							str1 += StringDecoder.Decode(25574);
							str1 += folderFilterTextBox.Text;
							str1 += StringDecoder.Decode(25574);
						}
						else
						{
							str1 += StringDecoder.Decode(31090);
							str1 += StringDecoder.Decode(25574);
						}
					}
					catch
					{
					}
					try
					{
						if (toFilterCheckBox.Checked)
						{
							str1 += StringDecoder.Decode(30935);
							str1 += StringDecoder.Decode(25574);
							str1 += toFilterTextBox.Text;
							str1 += StringDecoder.Decode(25574);
						}
						else
						{
							str1 += StringDecoder.Decode(31090);
							str1 += StringDecoder.Decode(25574);
						}
					}
					catch
					{
					}
					try
					{
						if (filterBySubjectCheckBox.Checked)
						{
							str1 += StringDecoder.Decode(30935);
							str1 += StringDecoder.Decode(25574);
							str1 += subjectFilterTextBox.Text;
							str1 += StringDecoder.Decode(25574);
						}
						else
						{
							str1 += StringDecoder.Decode(31090);
							str1 += StringDecoder.Decode(25574);
						}
					}
					catch
					{
					}
					try
					{
						if (ccFilterCheck.Checked)
						{
							str1 += StringDecoder.Decode(30935);
							str1 += StringDecoder.Decode(25574);
							str1 += ccBox.Text;
							str1 += StringDecoder.Decode(25574);
						}
						else
						{
							str1 += StringDecoder.Decode(31090);
							str1 += StringDecoder.Decode(25574);
						}
					}
					catch
					{
					}
					try
					{
						if (bccFilterCheck.Checked)
						{
							str1 += StringDecoder.Decode(30935);
							str1 += StringDecoder.Decode(25574);
							str1 += bccBox.Text;
							str1 += StringDecoder.Decode(25574);
						}
						else
						{
							str1 += StringDecoder.Decode(31090);
							str1 += StringDecoder.Decode(25574);
						}
					}
					catch
					{
					}
					try
					{
						if (attachmentsFilterCheck.Checked)
						{
							str1 += StringDecoder.Decode(30935);
							str1 += StringDecoder.Decode(25574);
							str1 += attachmentsBox.Text;
							str1 += StringDecoder.Decode(25574);
						}
						else
						{
							str1 += StringDecoder.Decode(31090);
							str1 += StringDecoder.Decode(25574);
						}
					}
					catch
					{
					}
					// The last four options store only the checked or unchecked marker, with no
					// value after it.
					try
					{
						if (optionSevenCheck.Checked)
						{
							str1 += StringDecoder.Decode(30935);
							str1 += StringDecoder.Decode(25574);
						}
						else
						{
							str1 += StringDecoder.Decode(31090);
							str1 += StringDecoder.Decode(25574);
						}
					}
					catch
					{
					}
					try
					{
						if (minimizeCheckBox.Checked)
						{
							str1 += StringDecoder.Decode(30935);
							str1 += StringDecoder.Decode(25574);
						}
						else
						{
							str1 += StringDecoder.Decode(31090);
							str1 += StringDecoder.Decode(25574);
						}
					}
					catch
					{
					}
					try
					{
						if (optionEightCheck.Checked)
						{
							str1 += StringDecoder.Decode(30935);
							str1 += StringDecoder.Decode(25574);
						}
						else
						{
							str1 += StringDecoder.Decode(31090);
							str1 += StringDecoder.Decode(25574);
						}
					}
					catch
					{
					}
					try
					{
						if (autoStartCheckBox.Checked)
						{
							str1 += StringDecoder.Decode(30935);
							str1 += StringDecoder.Decode(25574);
						}
						else
						{
							str1 += StringDecoder.Decode(31090);
							str1 += StringDecoder.Decode(25574);
						}
					}
					catch
					{
					}
					try
					{
						// The text becomes UTF-8 bytes, then Base64, and the Base64 string is
						// written as UTF-8 bytes. For example, the text "ab" becomes bytes 61 62,
						// then "YWI=", so four bytes reach the file.
						byte[] bytes = Encoding.UTF8.GetBytes(str1);
						str1 = Convert.ToBase64String(bytes);
						File.WriteAllBytes(fileName, Encoding.UTF8.GetBytes(str1));
					}
					catch (Exception ex)
					{
						MessageBox.Show(ex.Message, dialogCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						// Returning here skips the success message when the write fails.
						return;
					}
					MessageBox.Show(StringDecoder.Decode(31101), dialogCaption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				}
			}
			catch
			{
			}
		}

		private void ClearCcText(object sender, EventArgs e)
		{
			ccBox.Text = string.Empty;
		}

		private void OnFooterLabelClick(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Adds selectedTreeNode at the end of the root list but then expands Nodes[0], so the new
		/// node is expanded only when the tree was empty. The first root must also have at least
		/// one child, or indexing its Nodes[0] throws.
		/// </summary>
		private void PopulateTree()
		{
			fileTree.Nodes.Add(selectedTreeNode);
			fileTree.Nodes[0].Expand();
			fileTree.Nodes[0].Nodes[0].Expand();
		}

		/// <summary>
		/// Plain field holders with no behavior of their own.
		/// </summary>
		public class StoreAccountsTable
		{
			public int iAccountID;

			public string szUserName;
		}

		private class AppointmentRecord
		{
			public string Subject;

			public DateTime StartDate;

			public DateTime EndDate;
		}

		/// <summary>
		/// The TreeNode field lets a row refer to a node in the window's tree.
		/// </summary>
		public class StoreDBContainersTableCal
		{
			public string szDBPath;

			public string szLocation;

			public string szStartDate;

			public string szEndDate;

			public string szSummary;

			public string szFileName;

			public string szLabel;

			public TreeNode hItemDB;
		}

		public class StoreDBContainersTable
		{
			public string szDBPath;

			public string szContainerID;

			public string szParentContainerID;

			public string szFileName;

			public int iContainerID;

			public int iParentContainerID;

			public int iAccountID;

			public string szLabel;

			public TreeNode hItemDB;
		}

		public class StoreMessagesTable
		{
			public DateTime Received;

			public string strSubject;

			public bool isRead;

			public int iMessageBodyID;
		}

		/// <summary>
		/// The two shorter overloads pass an empty title, and the OK button where none is given, on
		/// to the full overload.
		/// </summary>
		public static class TopMostMessageBox
		{
			public static DialogResult Show(string message)
			{
				return TopMostMessageBox.Show(message, string.Empty, MessageBoxButtons.OK);
			}

			public static DialogResult Show(string message, string title)
			{
				return TopMostMessageBox.Show(message, title, MessageBoxButtons.OK);
			}

			public static DialogResult Show(string message, string title, MessageBoxButtons buttons)
			{
				DialogResult dialogResult;
				// A 1x1 form placed by hand is shown, focused and made TopMost so it can own the
				// message box. It is disposed after the box closes, and the user's choice is
				// returned.
				Form control = new Form()
				{
					Size = new Size(1, 1),
					StartPosition = FormStartPosition.Manual
				};
				Rectangle virtualScreen = SystemInformation.VirtualScreen;
				control.Location = new Point(virtualScreen.Bottom + 10, virtualScreen.Right + 10);
				control.Show();
				control.Focus();
				control.BringToFront();
				control.TopMost = true;
				dialogResult = MessageBox.Show(control, message, title, buttons);
				control.Dispose();
				return dialogResult;
			}
		}
	}
}
