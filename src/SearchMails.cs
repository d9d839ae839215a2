using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Aspose.Email.PersonalInfo;

namespace PSTConverterWizard
{
    /// <summary>
    /// Picks mailboxes from a long list. iButtonPressed is 2 after OK; strUserName[i] and
    /// strAccountsSelected[i] are the display name and address of the i-th checked mailbox.
    /// </summary>
    public class SearchMails : Form
    {
        public string strMessageBoxCaption;
        public int iExportMode;
        public int iButtonPressed;
        public List<string> strUserName = new List<string>();
        public List<string> strAccountsSelected = new List<string>();
        private readonly Contact[] contacts;
        private readonly CheckedListBox mailboxList = new CheckedListBox();

        public SearchMails(Contact[] contacts, int exportMode)
        {
            this.contacts = contacts;
            iExportMode = exportMode;
            mailboxList.Dock = DockStyle.Fill;
            mailboxList.CheckOnClick = true;
            foreach (Contact contact in contacts)
                mailboxList.Items.Add(contact.DisplayName);
            Button okButton = new Button();
            okButton.Text = "OK";
            okButton.Dock = DockStyle.Bottom;
            okButton.Click += OnOkClick;
            Controls.Add(mailboxList);
            Controls.Add(okButton);
            Load += delegate { Text = strMessageBoxCaption; };
        }

        private void OnOkClick(object sender, EventArgs e)
        {
            foreach (int index in mailboxList.CheckedIndices)
            {
                strUserName.Add(contacts[index].DisplayName);
                strAccountsSelected.Add(contacts[index].EmailAddresses[0].Address);
            }
            iButtonPressed = 2;
            DialogResult = DialogResult.OK;
        }
    }
}
