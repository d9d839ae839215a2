/*
 * Fills in a message template for one mail item and writes it to strMessageFilePath. It copies a
 * template from the installation's Data folder to that path, reads it back as UTF-8 text, and
 * rewrites tagged sections with values from the two message objects. Attachments are saved as
 * files in a "LandingPage" subfolder of the target folder and described in a block placed before
 * the first "<Body>" tag. After that, the body, CC, From, To, subject, three date fields and an
 * HTML marker are replaced in that order, and the text is written back over the copied file.
 * GetAttachmentSavePath gives every saved attachment a file name not yet taken in that folder, and
 * the relative paths written for attachments depend on the form's mailboxTextBox text.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Collections.Generic;
using System.ServiceProcess;
using Aspose.Email;
using Aspose.Email.Mapi;
using Localization;

namespace PSTConverterWizard
{
    public partial class MainWindow : System.Windows.Forms.Form
    {
        #region Private Methods
        //Save the eml file
        private void ExportMessageToHtml(MailMessage emlMessage, MapiMessage msgWrapper, string strMessageFilePath, string strTargetFolder)
        {
            // Every step below edits strData, the whole template held as one string. Each section
            // searches for its tags again because earlier inserts and removals shift all later
            // offsets. Each section also has its own empty catch, so a missing tag or failing
            // value skips only that section. A failure outside those, such as a missing template,
            // ends the method before anything is written back.
            try
            {
                string strTemplatePath = strInstallationPath + "\\" + "Data\\NSF.eml";
                // The template is copied over any existing file at strMessageFilePath, since
                // overwrite is true, and is then read back. That file serves as the working copy
                // that the final WriteAllBytes replaces.
                File.Copy(strTemplatePath, strMessageFilePath, true);

                byte[] byteArray = File.ReadAllBytes(strMessageFilePath);
                // The file is decoded as UTF-8, and the final write encodes with UTF-8 again, so
                // text round-trips in the same encoding.
                string strData = Encoding.UTF8.GetString(byteArray);

                //Attachments START
                try
                {
                    // Rows build up here in order: an opening marker, one <Attachment> block per
                    // saved file, and a closing "</Attachments>" added near the end of this
                    // section.
                    string strNotesAttachmentDBRows = string.Empty;
                    string strAttachmentsFolder = strTargetFolder + "\\" + "LandingPage";
                    // This is the same test as the closing step below, so the opening marker and
                    // the closing tag are added together. A message with no attachments on either
                    // object creates no folder and leaves the template's attachment area
                    // untouched.
                    if (emlMessage.Attachments.Count > 0 || msgWrapper.Attachments.Count > 0)
                    {
                        if (Directory.Exists(strAttachmentsFolder) == false)
                        {
                            Directory.CreateDirectory(strAttachmentsFolder);
                        }

                        try
                        {
                            // If decoding this marker throws, the empty catch leaves the rows
                            // without an opening marker, but the attachment blocks and the closing
                            // tag are still added.
                            string strAttachmentsStart = StringDecoder.Decode(23281);
                            strNotesAttachmentDBRows = strAttachmentsStart + "\r\n";
                        }
                        catch
                        {
                        }
                    }

                    //Save Inline Attachments
                    #region Save Inline attachments
                    MapiAttachment mapMsgINLineAttachments;
                    MapiAttachmentCollection msgAttachments = msgWrapper.Attachments;
                    // Only the MAPI attachments that pass the inline test below are saved in this
                    // loop; the rest are left to the second loop, which walks the MailMessage
                    // attachments.
                    for (int i = 0; i < msgAttachments.Count; i++)
                    {
                        mapMsgINLineAttachments = msgAttachments[i];

                        // Only MAPI attachments whose display name appears in the HTML body count
                        // as inline. A message without an HTML body, or an attachment without a
                        // display name, has none, so its attachments go on to the regular step.
                        if (msgWrapper.BodyHtml != null && mapMsgINLineAttachments.DisplayName != null && msgWrapper.BodyHtml.Contains(mapMsgINLineAttachments.DisplayName))
                        {
                            try
                            {
                                string strContentID = string.Empty;
                                try
                                {
                                    // PR_ATTACH_CONTENT_ID is preferred, and the _W tag is read
                                    // only when the first is absent. If reading either value
                                    // throws, strContentID stays empty and the <ContentID> line is
                                    // later left out.
                                    if ((mapMsgINLineAttachments.Properties.ContainsKey(MapiPropertyTag.PR_ATTACH_CONTENT_ID) ||
                                mapMsgINLineAttachments.Properties.ContainsKey(MapiPropertyTag.PR_ATTACH_CONTENT_ID_W)))
                                    {
                                        strContentID = (mapMsgINLineAttachments.Properties.ContainsKey(MapiPropertyTag.PR_ATTACH_CONTENT_ID)) ? mapMsgINLineAttachments.Properties[MapiPropertyTag.PR_ATTACH_CONTENT_ID].GetString() : mapMsgINLineAttachments.Properties[MapiPropertyTag.PR_ATTACH_CONTENT_ID_W].GetString();
                                    }
                                }
                                catch
                                {
                                }

                                //Saves the file into the folder
                                string strAttachmentName = string.Empty;
                                // The name falls back from LongFileName to DisplayName to
                                // FileName. If all three are null, the name stays empty,
                                // GetAttachmentSavePath throws, and the catch skips this
                                // attachment.
                                if (mapMsgINLineAttachments.LongFileName != null)
                                    strAttachmentName = mapMsgINLineAttachments.LongFileName;
                                else if (mapMsgINLineAttachments.DisplayName != null)
                                    strAttachmentName = mapMsgINLineAttachments.DisplayName;
                                else if (mapMsgINLineAttachments.FileName != null)
                                    strAttachmentName = mapMsgINLineAttachments.FileName;

                                string strMasterAttachmentPath = GetAttachmentSavePath(strAttachmentsFolder, strAttachmentName);
                                // The attachment is written to a path that GetAttachmentSavePath
                                // has already checked is not taken, so an earlier file with the
                                // same name is not overwritten.
                                mapMsgINLineAttachments.Save(strMasterAttachmentPath);

                                // A block is written only when the saved file exists. Its size is
                                // read from the file on disk, not from the attachment object.
                                if (File.Exists(strMasterAttachmentPath) == true)
                                {
                                    long length = new System.IO.FileInfo(strMasterAttachmentPath).Length;

                                    string strNotesAttachmentCaptureInformation = "<Attachment>" + "\r\n";
                                    string strExtention = string.Empty;
                                    if (mapMsgINLineAttachments.Extension != null)
                                    {
                                        strExtention = mapMsgINLineAttachments.Extension;
                                    }
                                    else
                                    {
                                        // Without an Extension property, the text after the last
                                        // dot is used. For example, "report.final.pdf" gives
                                        // "pdf", and a name with no dot gives an empty extension.
                                        int dotLocation = strAttachmentName.LastIndexOf(".");
                                        if (dotLocation != -1)
                                        {
                                            strExtention = strAttachmentName.Substring(dotLocation + 1);
                                        }
                                    }
                                    // Each field line holds an opening tag followed directly by
                                    // its value and a line break. Only <Path> gets a closing tag,
                                    // and the empty "" pieces add nothing.
                                    strNotesAttachmentCaptureInformation = strNotesAttachmentCaptureInformation + "<Extension>" + "" + strExtention + "" + "\r\n";

                                    // The byte count is formatted with a decoded format string,
                                    // and the same format is used in the second loop.
                                    string strFileSize = length.ToString(StringDecoder.Decode(23543));
                                    strNotesAttachmentCaptureInformation = strNotesAttachmentCaptureInformation + "<FileSize>" + "" + strFileSize + "" + "\r\n";

                                    // <ContentID> is written only when a content ID was read
                                    // above, so blocks for attachments without one have no such
                                    // line.
                                    if (strContentID.Length > 0) strNotesAttachmentCaptureInformation = strNotesAttachmentCaptureInformation + "<ContentID>" + "" + strContentID + "" + "\r\n";

                                    // If MimeTag is null, calling ToString throws and the catch
                                    // drops the whole block. The attachment file has already been
                                    // saved by then and stays on disk.
                                    strNotesAttachmentCaptureInformation = strNotesAttachmentCaptureInformation + "<ContentType>" + "" + mapMsgINLineAttachments.MimeTag.ToString() + "" + "\r\n";

                                    strNotesAttachmentCaptureInformation = strNotesAttachmentCaptureInformation + "<Name>" + "" + strAttachmentName + "" + "\r\n";

                                    string strAttachmentPath = string.Empty;
                                    // Drops as many leading characters as mailboxTextBox.Text has,
                                    // plus one for the separator, and then turns backslashes into
                                    // slashes. With a text of "C:\Out" (6 characters) and a saved
                                    // file "C:\Out\x\LandingPage\a.png", the result is
                                    // "x/LandingPage/a.png". This relies on the saved path
                                    // beginning with that text.
                                    strAttachmentPath = strMasterAttachmentPath.Remove(0, mailboxTextBox.Text.Length + 1);
                                    strAttachmentPath = strAttachmentPath.Replace("\\", "/");

                                    strNotesAttachmentCaptureInformation = strNotesAttachmentCaptureInformation + "<Path>" + "" + strAttachmentPath + "" + "</Path>" + "\r\n";
                                    strNotesAttachmentCaptureInformation = strNotesAttachmentCaptureInformation + "</Attachment>" + "\r\n";
                                    // The finished block is appended after the rows already built,
                                    // so blocks follow the order in which attachments were saved.
                                    strNotesAttachmentDBRows = strNotesAttachmentDBRows + strNotesAttachmentCaptureInformation;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    //Save Inline attachments
                    #endregion

                    //Save all other attachments
                    #region Save all other attachments
                    foreach (Attachment mapMsgOtherAttachments in emlMessage.Attachments)
                    {
                        // A failure here skips only this attachment. A file already written before
                        // the failure stays in the folder without a block.
                        try
                        {
                            // The attachment's Name goes straight to GetAttachmentSavePath. A null
                            // name makes Path.GetFileName return null, which that method rejects
                            // by throwing.
                            string strMasterAttachmentPath = GetAttachmentSavePath(strAttachmentsFolder, mapMsgOtherAttachments.Name);
                            mapMsgOtherAttachments.Save(strMasterAttachmentPath);

                            if (File.Exists(strMasterAttachmentPath) == true)
                            {
                                long length = new System.IO.FileInfo(strMasterAttachmentPath).Length;

                                string strNotesAttachmentCaptureInformation = "<Attachment>" + "\r\n";
                                string strExtention = string.Empty;
                                // The extension comes only from the text after the last dot in
                                // Name, because this attachment type is not asked for a separate
                                // extension.
                                int dotLocation = mapMsgOtherAttachments.Name.LastIndexOf(".");
                                if (dotLocation != -1)
                                {
                                    strExtention = mapMsgOtherAttachments.Name.Substring(dotLocation + 1);
                                }
                                strNotesAttachmentCaptureInformation = strNotesAttachmentCaptureInformation + "<Extension>" + "" + strExtention + "" + "\r\n";
                                string strFileSize = length.ToString(StringDecoder.Decode(23543));
                                strNotesAttachmentCaptureInformation = strNotesAttachmentCaptureInformation + "<FileSize>" + "" + strFileSize + "" + "\r\n";
                                // The content type is the media type alone, taken from
                                // ContentType.MediaType, with no parameters.
                                strNotesAttachmentCaptureInformation = strNotesAttachmentCaptureInformation + "<ContentType>" + "" + mapMsgOtherAttachments.ContentType.MediaType.ToString() + "" + "\r\n";
                                strNotesAttachmentCaptureInformation = strNotesAttachmentCaptureInformation + "<Name>" + "" + mapMsgOtherAttachments.Name + "" + "\r\n";
                                string strAttachmentPath = string.Empty;
                                // This builds the same relative, slash-separated path as in the
                                // inline loop, so it depends on mailboxTextBox.Text in the same
                                // way.
                                strAttachmentPath = strMasterAttachmentPath.Remove(0, mailboxTextBox.Text.Length + 1);
                                strAttachmentPath = strAttachmentPath.Replace("\\", "/");

                                strNotesAttachmentCaptureInformation = strNotesAttachmentCaptureInformation + "<Path>" + "" + strAttachmentPath + "" + "</Path>" + "\r\n";

                                strNotesAttachmentCaptureInformation = strNotesAttachmentCaptureInformation + "</Attachment>" + "\r\n";
                                strNotesAttachmentDBRows = strNotesAttachmentDBRows + strNotesAttachmentCaptureInformation;
                            }
                        }
                        catch
                        {
                        }
                    }
                    #endregion

                    // The closing tag is added and the rows inserted only under the same condition
                    // that opened them, so a message without attachments changes nothing here.
                    if (emlMessage.Attachments.Count > 0 || msgWrapper.Attachments.Count > 0)
                    {
                        strNotesAttachmentDBRows = strNotesAttachmentDBRows + "</Attachments>" + "\r\n";//Attachments
                        string strSearchExpressionAttachmentsEND = "<Body>";
                        // The rows go in front of the first "<Body>". If that tag is missing,
                        // IndexOf returns -1 and Insert throws, so the block is lost while the
                        // saved files stay. Because of this insert, the plain-text body step below
                        // finds "<Body>" again after the rows.
                        int startIndexAttachmentsEnd = strData.IndexOf(strSearchExpressionAttachmentsEND, 0);
                        strData = strData.Insert(startIndexAttachmentsEnd, strNotesAttachmentDBRows);
                    }
                }
                catch
                {
                }
                //Attachments END

                //Body START
                try
                {
                    string strSearchExpressionBodySTART = "";
                    string strSearchExpressionBodyEND = "";
                    // An HTML body replaces the <Body_HTML> section, and any other body type
                    // replaces the <Body> section.
                    if (msgWrapper.BodyType == BodyContentType.Html)
                    {
                        strSearchExpressionBodySTART = "<Body_HTML>";
                        strSearchExpressionBodyEND = "</Body_HTML>";
                    }
                    else
                    {
                        strSearchExpressionBodySTART = "<Body>";
                        strSearchExpressionBodyEND = "</Body>";
                    }

                    int startIndexBodyStart = strData.IndexOf(strSearchExpressionBodySTART, 0);
                    // If the start tag is missing, the first IndexOf returns -1 and this call,
                    // started at -1, throws, so the section is skipped unchanged.
                    int endIndexBodyEnd = strData.IndexOf(strSearchExpressionBodyEND, startIndexBodyStart);
                    endIndexBodyEnd = endIndexBodyEnd + strSearchExpressionBodyEND.Length;
                    // Removes everything from the start of the opening tag to the end of the
                    // closing tag. For example, "<Body>x</Body>" at index 10 ends its closing tag
                    // at 17 + 7 = 24, so 14 characters are removed.
                    strData = strData.Remove(startIndexBodyStart, endIndexBodyEnd - startIndexBodyStart);

                    #region Strip Body Unwanted characters
                    string strNotesBodyCaptureInformation = string.Empty;
                    string strBody = string.Empty;

                    // The tagged section has already been removed at this point. If the chosen
                    // body is null, Replace throws and the section is left out of the output
                    // entirely.
                    if (msgWrapper.BodyType == BodyContentType.Html)
                        strBody = msgWrapper.BodyHtml;
                    else
                        strBody = msgWrapper.Body;
                    //Strip Unwanted characters
                    strBody = strBody.Replace("&#160;", "&nbsp;");
                    // "&#8211;" is removed outright, not replaced with another character. "&#160;"
                    // above is swapped for the named form of the same character.
                    strBody = strBody.Replace("&#8211;", "");
                    //Strip Unwanted characters

                    strNotesBodyCaptureInformation = strSearchExpressionBodySTART + "\r\n" + strBody + strSearchExpressionBodyEND;

                    // The new section goes back at the same index, with a line break after the
                    // opening tag and the body running straight into the closing tag.
                    strData = strData.Insert(startIndexBodyStart, strNotesBodyCaptureInformation);
                    #endregion
                }
                catch
                {
                }
                //Body END

                //CC START
                try
                {
                    string strNotesCCDBRows = "";

                    // The <CC> opening and closing lines are added only when there is at least one
                    // CC recipient, so an empty list inserts nothing.
                    if (emlMessage.CC.Count > 0)
                        strNotesCCDBRows = "<CC>" + "\r\n";

                    for (int i = 0; i < emlMessage.CC.Count; i++)
                    {
                        // Each recipient becomes a <Person> block, with its address in <Od> and
                        // its user part in <Cn>.
                        string strNotesCCName = emlMessage.CC[i].User;
                        string strNotesCCEmail = emlMessage.CC[i].Address;
                        strNotesCCDBRows = strNotesCCDBRows + "<Person>" + "\r\n";
                        strNotesCCDBRows = strNotesCCDBRows + "<Od>" + "" + strNotesCCEmail + "" + "\r\n";
                        strNotesCCDBRows = strNotesCCDBRows + "<Cn>" + "" + strNotesCCName + "" + "\r\n";
                        strNotesCCDBRows = strNotesCCDBRows + "</Person>" + "\r\n";
                    }

                    if (emlMessage.CC.Count > 0)
                        strNotesCCDBRows = strNotesCCDBRows + "</CC>" + "\r\n";

                    if (emlMessage.CC.Count > 0 && strNotesCCDBRows.Length > 0)
                    {
                        // The CC rows are inserted in front of the first occurrence of the decoded
                        // marker. The To step below removes text starting at that same marker, so
                        // the rows placed ahead of it are not removed.
                        string strSearchExpressionCCEND = StringDecoder.Decode(24373);
                        int startIndexCCEnd = strData.IndexOf(strSearchExpressionCCEND, 0);
                        strData = strData.Insert(startIndexCCEnd, strNotesCCDBRows);
                    }
                }
                catch
                {
                }
                //CC END

                //From START
                try
                {
                    string strSearchExpressionFROMSTART = "<From>";
                    string strSearchExpressionFROMEND = "</From>";

                    int startIndexFromStart = strData.IndexOf(strSearchExpressionFROMSTART, 0);
                    int endIndexFromEnd = strData.IndexOf(strSearchExpressionFROMEND, startIndexFromStart);
                    endIndexFromEnd = endIndexFromEnd + strSearchExpressionFROMEND.Length;
                    // Unlike the CC step, the From section is always replaced. With an empty From
                    // list, it becomes "<From>", a line break and "</From>".
                    strData = strData.Remove(startIndexFromStart, endIndexFromEnd - startIndexFromStart);

                    string strNotesFromCaptureInformation = string.Empty;
                    strNotesFromCaptureInformation = "<From>" + "\r\n";
                    for (int i = 0; i < emlMessage.From.Count; i++)
                    {
                        string strNotesFromName = emlMessage.From[i].User;
                        string strNotesFromEmail = emlMessage.From[i].Address;
                        strNotesFromCaptureInformation = strNotesFromCaptureInformation + "<Person>" + "\r\n";
                        strNotesFromCaptureInformation = strNotesFromCaptureInformation + "<Od>" + "" + strNotesFromEmail + "" + "\r\n";
                        strNotesFromCaptureInformation = strNotesFromCaptureInformation + "<Cn>" + "" + strNotesFromName + "" + "\r\n";
                        strNotesFromCaptureInformation = strNotesFromCaptureInformation + "</Person>" + "\r\n";
                    }
                    // The closing tag follows the last person block directly, without a line break
                    // before it.
                    strNotesFromCaptureInformation = strNotesFromCaptureInformation + strSearchExpressionFROMEND;
                    strData = strData.Insert(startIndexFromStart, strNotesFromCaptureInformation);
                }
                catch
                {
                }
                //From END

                //To START
                try
                {
                    // This removes the span from the first occurrence of the decoded marker to the
                    // first "</CC>" after it. The To recipients are then written into that place
                    // wrapped in <CC> and </CC>. With no To recipients, the replacement is just
                    // those two tags.
                    string strSearchExpressionTOSTART = StringDecoder.Decode(24373);
                    string strSearchExpressionTOEND = "</CC>";

                    int startIndexToStart = strData.IndexOf(strSearchExpressionTOSTART, 0);
                    int endIndexToEnd = strData.IndexOf(strSearchExpressionTOEND, startIndexToStart);
                    endIndexToEnd = endIndexToEnd + strSearchExpressionTOEND.Length;
                    strData = strData.Remove(startIndexToStart, endIndexToEnd - startIndexToStart);

                    string strNotesToCaptureInformation = string.Empty;
                    strNotesToCaptureInformation = "<CC>" + "\r\n";

                    for (int i = 0; i < emlMessage.To.Count; i++)
                    {
                        string strNotesToName = emlMessage.To[i].User;
                        string strNotesToEmail = emlMessage.To[i].Address;
                        strNotesToCaptureInformation = strNotesToCaptureInformation + "<Person>" + "\r\n";
                        strNotesToCaptureInformation = strNotesToCaptureInformation + "<Od>" + "" + strNotesToEmail + "" + "\r\n";
                        strNotesToCaptureInformation = strNotesToCaptureInformation + "<Cn>" + "" + strNotesToName + "" + "\r\n";
                        strNotesToCaptureInformation = strNotesToCaptureInformation + "</Person>" + "\r\n";
                    }
                    strNotesToCaptureInformation = strNotesToCaptureInformation + strSearchExpressionTOEND;
                    strData = strData.Insert(startIndexToStart, strNotesToCaptureInformation);
                }
                catch
                {
                }
                //To END

                //Subject START
                try
                {
                    string strSearchExpressionSubjectSTART = "<Subject>";
                    string strSearchExpressionSubjectEND = "</Subject>";

                    int startIndexSubjectStart = strData.IndexOf(strSearchExpressionSubjectSTART, 0);
                    int endIndexSubjectEnd = strData.IndexOf(strSearchExpressionSubjectEND, startIndexSubjectStart);
                    endIndexSubjectEnd = endIndexSubjectEnd + strSearchExpressionSubjectEND.Length;
                    strData = strData.Remove(startIndexSubjectStart, endIndexSubjectEnd - startIndexSubjectStart);

                    string strNotesSubjectCaptureInformation = string.Empty;
                    // If Subject is null, concatenation treats it as empty, so the section becomes
                    // the tags with only a line break between them.
                    strNotesSubjectCaptureInformation = strSearchExpressionSubjectSTART + "\r\n" + msgWrapper.Subject + strSearchExpressionSubjectEND;
                    strData = strData.Insert(startIndexSubjectStart, strNotesSubjectCaptureInformation);
                }
                catch
                {
                }
                //Subject END

                //CreationTime START
                try
                {
                    string strSearchExpressionCREATESTART = "<Creation-date>";
                    string strSearchExpressionCREATEEND = "</Creation-date>";

                    int startIndexCreateStart = strData.IndexOf(strSearchExpressionCREATESTART, 0);
                    int endIndexCreateEnd = strData.IndexOf(strSearchExpressionCREATEEND, startIndexCreateStart);
                    endIndexCreateEnd = endIndexCreateEnd + strSearchExpressionCREATEEND.Length;
                    strData = strData.Remove(startIndexCreateStart, endIndexCreateEnd - startIndexCreateStart);

                    string strNotesCreateTimeCaptureInformation = string.Empty;
                    // The parts are not zero-padded. For example, month 3, day 5, hour 9, minute 7
                    // and second 4 give ".../3/5 9:7:4" after the year.
                    string strCreateTime = msgWrapper.DeliveryTime.Year.ToString() + "/" + msgWrapper.DeliveryTime.Month.ToString() + "/" + msgWrapper.DeliveryTime.Day.ToString() + " " + msgWrapper.DeliveryTime.Hour.ToString() + ":" + msgWrapper.DeliveryTime.Minute.ToString() + ":" + msgWrapper.DeliveryTime.Second.ToString();
                    strNotesCreateTimeCaptureInformation = strSearchExpressionCREATESTART + "\r\n" + strCreateTime + strSearchExpressionCREATEEND;
                    strData = strData.Insert(startIndexCreateStart, strNotesCreateTimeCaptureInformation);
                }
                catch
                {
                }
                //CreationTime END

                //ModificationTime START

                try
                {
                    string strSearchExpressionMODIFYSTART = "<Modification-date>";
                    string strSearchExpressionMODIFYEND = "</Modification-date>";

                    int startIndexModifyStart = strData.IndexOf(strSearchExpressionMODIFYSTART, 0);
                    int endIndexModifyEnd = strData.IndexOf(strSearchExpressionMODIFYEND, startIndexModifyStart);
                    endIndexModifyEnd = endIndexModifyEnd + strSearchExpressionMODIFYEND.Length;
                    strData = strData.Remove(startIndexModifyStart, endIndexModifyEnd - startIndexModifyStart);

                    string strNotesModifyTimeCaptureInformation = string.Empty;
                    // The modification date is taken from DeliveryTime, the same source and format
                    // as the creation and delivery dates, so all three fields always match.
                    string strModifyTime = msgWrapper.DeliveryTime.Year.ToString() + "/" + msgWrapper.DeliveryTime.Month.ToString() + "/" + msgWrapper.DeliveryTime.Day.ToString() + " " + msgWrapper.DeliveryTime.Hour.ToString() + ":" + msgWrapper.DeliveryTime.Minute.ToString() + ":" + msgWrapper.DeliveryTime.Second.ToString();
                    strNotesModifyTimeCaptureInformation = strSearchExpressionMODIFYSTART + "\r\n" + strModifyTime + strSearchExpressionMODIFYEND;
                    strData = strData.Insert(startIndexModifyStart, strNotesModifyTimeCaptureInformation);
                }
                catch
                {
                }
                //ModificationTime END

                //DeliveryTime START
                try
                {
                    string strSearchExpressionDELIVERSTART = "<Delivered-date>";
                    string strSearchExpressionDELIVEREND = "</Delivered-date>";

                    int startIndexDeliverStart = strData.IndexOf(strSearchExpressionDELIVERSTART, 0);
                    int endIndexDeliverEnd = strData.IndexOf(strSearchExpressionDELIVEREND, startIndexDeliverStart);
                    endIndexDeliverEnd = endIndexDeliverEnd + strSearchExpressionDELIVEREND.Length;
                    strData = strData.Remove(startIndexDeliverStart, endIndexDeliverEnd - startIndexDeliverStart);

                    string strNotesDeliverTimeCaptureInformation = string.Empty;
                    // The delivery date is built the same way as the two dates above.
                    string strDevlierTime = msgWrapper.DeliveryTime.Year.ToString() + "/" + msgWrapper.DeliveryTime.Month.ToString() + "/" + msgWrapper.DeliveryTime.Day.ToString() + " " + msgWrapper.DeliveryTime.Hour.ToString() + ":" + msgWrapper.DeliveryTime.Minute.ToString() + ":" + msgWrapper.DeliveryTime.Second.ToString();
                    strNotesDeliverTimeCaptureInformation = strSearchExpressionDELIVERSTART + "\r\n" + strDevlierTime + strSearchExpressionDELIVEREND;
                    strData = strData.Insert(startIndexDeliverStart, strNotesDeliverTimeCaptureInformation);
                }
                catch
                {
                }
                //DeliveryTime END

                //HTMLTagFix Start
                if (msgWrapper.BodyType == BodyContentType.Html)
                {
                    try
                    {
                        // This runs only for HTML bodies and edits only the first occurrence of
                        // the marker in the template.
                        string strSearchExpressionHTMLTagFixSTART = "<HTMLTagFix_CLOSED>";
                        string strSearchExpressionHTMHLTagFixEND = " />";

                        int startIndexHTMLTagFixStart = strData.IndexOf(strSearchExpressionHTMLTagFixSTART, 0);
                        int endIndexHTMLTagFixEnd = strData.IndexOf(strSearchExpressionHTMHLTagFixEND, startIndexHTMLTagFixStart);
                        endIndexHTMLTagFixEnd = endIndexHTMLTagFixEnd + strSearchExpressionHTMHLTagFixEND.Length;
                        // Removes the text from the marker through the first " />" after it. The
                        // rebuilt text is the marker followed directly by " />", so anything that
                        // sat between them is dropped.
                        strData = strData.Remove(startIndexHTMLTagFixStart, endIndexHTMLTagFixEnd - startIndexHTMLTagFixStart);

                        string strNotesHTMLFixTagCaptureInformation = strSearchExpressionHTMLTagFixSTART + "" + strSearchExpressionHTMHLTagFixEND;
                        strData = strData.Insert(startIndexHTMLTagFixStart, strNotesHTMLFixTagCaptureInformation);
                    }
                    catch
                    {
                    }
                }
                //HTMLTagFix End

                File.WriteAllBytes(strMessageFilePath, Encoding.UTF8.GetBytes(strData));
            }
            catch
            {
            }
        }

        //Builds the path of an attachment file directly inside the given folder
        private static string GetAttachmentSavePath(string strFolder, string strAttachmentName)
        {
            // Only the last path segment is kept, so the file lands directly in the given folder.
            // Path.GetFileName throws on invalid path characters, and each caller's catch then
            // skips that attachment. A name already taken in the folder gets a counter before its
            // extension, so "a.png" twice gives "a.png" and "a(1).png".
            string strFileName = Path.GetFileName(strAttachmentName);
            // After the last path segment is taken, a name that is empty or made only of dots and
            // spaces, such as "..", is rejected.
            if (string.IsNullOrEmpty(strFileName) || strFileName.Trim('.', ' ').Length == 0)
                throw new ArgumentException("Invalid attachment file name.");
            string strPath = strFolder + "\\" + strFileName;
            // The counter starts at 1 and goes up until a free name is found. A name without an
            // extension gets the counter at its end, so "notes" becomes "notes(1)".
            for (int i = 1; File.Exists(strPath); i++)
                strPath = strFolder + "\\" + Path.GetFileNameWithoutExtension(strFileName) + "(" + i + ")" + Path.GetExtension(strFileName);
            // The returned path is only checked here, not created, so the caller's Save is what
            // actually creates the file.
            return strPath;
        }
        #endregion

    }
}
