/*
 * Calls MainWindow's private output writers by reflection through WindowDriver, on items built in
 * the test. Messages are parsed from an inline mbox string, and contacts are made through a
 * non-public constructor and filled with Put. The tests cover same-named attachments, quote
 * doubling in CSV rows, vCard template filling, a PST rollover that fails, logging of failed or
 * cancelled calendar and contact runs, and the error box when zipping a missing folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Aspose.Email;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Mbox;
using Aspose.Email.Storage.Pst;
using Xunit;

/// <summary>
/// The writers of message, contact and calendar output, called on items made here. The stand-in
/// makes a contact only from a contact .msg, so the contacts are filled through their setters.
/// </summary>
public class OutputMendTests
{
    /// <summary>
    /// A single mbox message with a quoted subject, a text body of hello, and two attachments that
    /// are both named a.txt. A writer that keyed saved files by name alone would keep only one of
    /// them.
    /// </summary>
    const string Mbox = "From a@b.c Mon Jan  1 00:00:00 2024\n" +
        "From: a@b.c\nSubject: Say \"hi\"\nMIME-Version: 1.0\nContent-Type: multipart/mixed; boundary=\"X\"\n\n" +
        "--X\nContent-Type: text/plain\n\nhello\n" +
        "--X\nContent-Type: text/plain\nContent-Disposition: attachment; filename=\"a.txt\"\n\nfirst\n" +
        "--X\nContent-Type: text/plain\nContent-Disposition: attachment; filename=\"a.txt\"\n\nsecond\n--X--\n";

    static MailMessage PlainMessageWithTwoAttachmentsOfOneName()
    {
        // Only the first message is read from the stream, and that message is all of Mbox.
        return new MboxrdStorageReader(new MemoryStream(Encoding.ASCII.GetBytes(Mbox)), false).ReadNextMessage();
    }

    static MapiContact NewContact()
    {
        // Passing true lets Activator use a non-public parameterless constructor.
        return (MapiContact)Activator.CreateInstance(typeof(MapiContact), true);
    }

    /// <summary>Sets a property whose setter the stand-in keeps internal.</summary>
    static void Put(object target, string property, object value)
    {
        // GetProperty finds only public properties, and SetValue reaches a non-public setter. A
        // wrong name yields a null PropertyInfo and then a NullReferenceException.
        target.GetType().GetProperty(property).SetValue(target, value);
    }

    [Fact]
    public void APlainTextMessageSavesBothAttachmentsOfOneName()
    {
        string folder = WindowDriver.NewFolder();
        Directory.CreateDirectory(folder + "/Data");
        // The window's installation path is pointed at this folder below, so a minimal template
        // with empty Subject and Body sections is placed under its Data folder first.
        File.WriteAllText(folder + "/Data/NSF.eml", "<Subject>\r\n</Subject>\r\n<Body>\r\n</Body>\r\n");
        MailMessage mail = PlainMessageWithTwoAttachmentsOfOneName();
        using (var driver = new WindowDriver())
        {
            driver.Window.strInstallationPath = folder;
            driver.Get<TextBox>("mailboxTextBox").Text = folder;
            driver.Call("ExportMessageToHtml", mail, MapiMessage.FromMailMessage(mail, MapiConversionOptions.UnicodeFormat), folder + "/message.xml", folder + "\\Out");
        }
        // The attachments are expected in Out/LandingPage. Sorting their trimmed contents makes
        // the check independent of the file names given to the two a.txt attachments.
        string[] saved = Directory.GetFiles(folder + "/Out/LandingPage").Select(f => File.ReadAllText(f).Trim()).OrderBy(t => t).ToArray();
        Assert.Equal(new[] { "first", "second" }, saved);
        // Splitting on the tag gives one more piece than there are tags, so subtracting one counts
        // the Attachment entries, which must be two.
        Assert.Equal(2, File.ReadAllText(folder + "/message.xml").Split(new[] { "<Attachment>" }, StringSplitOptions.None).Length - 1);
    }

    [Fact]
    public void CsvRowsDoubleAQuoteInsideAField()
    {
        MapiContact contact = NewContact();
        Put(contact.PersonalInfo, "Notes", "say \"hi\"");
        MailMessage mail = PlainMessageWithTwoAttachmentsOfOneName();
        using (var driver = new WindowDriver())
        {
            // Both contact writers must quote the notes field and double its inner quotes, so say
            // "hi" becomes "say ""hi""", and the row must end with a comma after that field.
            Assert.EndsWith(",\"say \"\"hi\"\"\",", (string)driver.Call("BuildContactLine", contact, 2));
            Assert.EndsWith(",\"say \"\"hi\"\"\",", (string)driver.Call("BuildContactRecord", contact));
            // The mbox subject Say "hi" must appear quoted with doubled quotes, followed directly
            // by the body field that starts with hello.
            string row = (string)driver.Call("MessageToCsvLine", MapiMessage.FromMailMessage(mail, MapiConversionOptions.UnicodeFormat), mail, WindowDriver.NewFolder());
            Assert.Contains(",\"Say \"\"hi\"\"\",\"hello", row);
        }
    }

    [Fact]
    public void AVCardFillsEachTagOnItsOwnLine()
    {
        string folder = WindowDriver.NewFolder();
        // The template has one line per tag. The writer is expected to put the HTML body between
        // BEGIN:VNOTE and END:VNOTE and to append each value after its tag, keeping the CRLF line
        // endings.
        File.WriteAllText(folder + "/vCardSample.vcf", "BEGIN:VCARD\r\nBEGIN:VNOTE\r\nEND:VNOTE\r\nORG:\r\nCOUNTRY:\r\nROLE:\r\nEND:VCARD\r\n");
        MapiContact contact = NewContact();
        Put(contact, "BodyHtml", "<p>hi</p>");
        // BodyType is set to Html together with BodyHtml, and the HTML text is what must end up in
        // the note.
        Put(contact, "BodyType", BodyContentType.Html);
        Put(contact.ProfessionalInfo, "CompanyName", "Acme");
        Put(contact.ProfessionalInfo, "Title", "Boss");
        Put(contact.PhysicalAddresses.WorkAddress, "Country", "Norway");
        using (var driver = new WindowDriver())
        {
            driver.Window.strInstallationPath = folder;
            driver.Call("ExportContactToFile", contact, folder + "/out.vcf");
        }
        // ORG takes the company name, COUNTRY takes the work address country, and ROLE takes the
        // title.
        Assert.Equal("BEGIN:VCARD\r\nBEGIN:VNOTE\r\n<p>hi</p>\r\nEND:VNOTE\r\nORG:Acme\r\nCOUNTRY:Norway\r\nROLE:Boss\r\nEND:VCARD\r\n",
            File.ReadAllText(folder + "/out.vcf"));
    }

    [Fact]
    public void AFailedPstRolloverGoesOnWritingIntoTheCurrentFile()
    {
        string folder = WindowDriver.NewFolder();
        PersonalStorage storage = PersonalStorage.Create(folder + "/box.pst", FileFormatVersion.Unicode);
        FolderInfo inbox = storage.RootFolder.AddSubFolder("Inbox");
        using (FileStream big = File.Create(folder + "/big.pst"))
            big.SetLength(2147483649L);
        // The name of the new file is taken by a folder, so it cannot be created.
        Directory.CreateDirectory(folder + "/box(1)");
        using (var driver = new WindowDriver())
        {
            driver.Set("pstStorage", storage);
            driver.Set("outputPath", folder + "/big.pst");
            driver.Set("sourcePath", folder + "/box.pst");
            driver.Set("exportFolderPath", "x\\Inbox");
            // outputPath names the oversized file, while pstStorage is the small box.pst. With
            // box(1) blocked, the rollover fails, and inbox must still be usable in box.pst.
            driver.Window.CheckPstSize(ref inbox, "", "Inbox");
            // Adding a message after the failed rollover shows that the current storage still
            // accepts writes.
            inbox.AddMapiMessageItem(MapiMessage.FromMailMessage(PlainMessageWithTwoAttachmentsOfOneName(), MapiConversionOptions.UnicodeFormat));
            driver.Get<PersonalStorage>("pstStorage").Dispose();
        }
        File.Delete(folder + "/big.pst");
        // The file is read as text only to find the message class IPM.Note of the item just added.
        Assert.Contains("IPM.Note", File.ReadAllText(folder + "/box.pst"));
    }

    [Fact]
    public void CalendarAndContactsRunsReportAFailedOrCancelledRunAsSuch()
    {
        string error = null;
        // The expected log text comes from a real out-of-range List index exception, first line
        // only, so it matches the runtime's own wording.
        try { new List<TreeNode>()[0].ToString(); } catch (Exception e) { error = e.Message.Split('\n')[0]; }
        foreach (string handler in new[] { "RunCalendarExport", "RunContactsExport" })
            foreach (bool cancel in new[] { false, true })
            {
                string folder = WindowDriver.NewFolder();
                using (var driver = new WindowDriver())
                {
                    driver.Set("exportDirectory", folder);
                    driver.Get<TextBox>("mailboxTextBox").Text = folder;
                    // The store has no tree node, so its export call fails.
                    driver.Window.srcMboxFiles.Add("x\\cal.edb");
                    // cancelRequested is set before the handler runs. A cancelled run must log
                    // nothing containing TAR, while a run that is not cancelled must log the index
                    // error.
                    driver.Set("cancelRequested", cancel);
                    // Each handler is an event handler, so it is invoked with the window as sender
                    // and empty event arguments.
                    driver.Call(handler, driver.Window, EventArgs.Empty);
                }
                // debug.txt is read from exportDirectory after the driver has been disposed.
                string log = File.ReadAllText(folder + "/debug.txt");
                if (cancel)
                    Assert.DoesNotContain("TAR", log);
                else
                    Assert.Contains(error, log);
            }
    }

    [Fact]
    public void ArchivingAMissingFolderShowsTheError()
    {
        string folder = WindowDriver.NewFolder();
        using (var driver = new WindowDriver())
        {
            // DialogsClosed counts the modal forms that the driver's timer has answered, so
            // exactly one more after the call means one box appeared.
            int shown = driver.DialogsClosed;
            driver.Call("CreateZipArchive", folder + "/missing", folder + "/a.zip");
            Assert.Equal(shown + 1, driver.DialogsClosed);
        }
    }
}
