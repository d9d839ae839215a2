/*
 * Rolls PST output over to a new numbered file once it grows past a size limit, and turns mail
 * items and calendar items into quoted CSV rows. CheckPstSize swaps the shared pstStorage,
 * outputPath and pstFolder to the new file. It then rebuilds the caller's folder path inside it,
 * so later writes land in the same place. The two row builders wrap each field in its own
 * try/catch, so a failing property yields an empty "" column rather than a shorter row.
 */
#pragma warning disable 1591

using System;

namespace PSTConverterWizard {
    
    
    
    public partial class MainWindow : System.Windows.Forms.Form {

        #region CheckPstSize

        /// <summary>
        /// Starts a new PST once the current output file is larger than the chosen limit.
        /// folderInfo_Write is passed by ref so the caller keeps writing into the matching folder
        /// of the new file. Any failure is swallowed and the current file stays in use: the old
        /// storage is disposed, and pstStorage and outputPath moved on, only once the new file and
        /// its top folder exist.
        /// </summary>
        public void CheckPstSize(ref Aspose.Email.Storage.Pst.FolderInfo folderInfo_Write, string strTreePath, string strCurrentFolder) {
            
            // FileInfo.Length throws when outputPath does not exist, and the outer catch then
            // leaves every field unchanged.
            try {
                System.IO.FileInfo currentFileInfo = new System.IO.FileInfo(outputPath);
                long intCurrentFileSize = currentFileInfo.Length;
                // Limits are binary gigabytes: 2 * 1024^3 = 2147483648, 5 * 1024^3 = 5368709120,
                // 10 * 1024^3 = 10737418240. A pstSplitSizeIndex outside 0..2 keeps the 2 GB
                // default.
                long intFileMaxSize = 2147483648;
                if ((pstSplitSizeIndex == 0)) {
                    intFileMaxSize = 2147483648;
                } else if ((pstSplitSizeIndex == 1)) {
                    intFileMaxSize = 5368709120;
                } else if ((pstSplitSizeIndex == 2)) {
                    intFileMaxSize = 10737418240;
                }
                // The comparison is strict, so a file exactly at the limit, for example 2147483648
                // bytes at index 0, does not roll over.
                if ((intCurrentFileSize > intFileMaxSize)) {
                    // The flag and counter are advanced before the new file exists, so they stay
                    // advanced even if the rollover is abandoned below, and a later attempt uses
                    // the next number.
                    isPstSplit = true;
                    pstPartNumber = (pstPartNumber + 1);
                    // The old storage is held here so it can be disposed only after the new file
                    // and its top folder have been created.
                    Aspose.Email.Storage.Pst.PersonalStorage oldStorage = pstStorage;
                    string strtmpFilePath = sourcePath;
                    // Drops the last four characters of sourcePath and appends the counter, e.g.
                    // "C:\mail\box.pst" with pstPartNumber 2 gives "C:\mail\box(2)". A path shorter
                    // than four characters throws and the outer catch abandons the rollover.
                    strtmpFilePath = strtmpFilePath.Remove(strtmpFilePath.Length - 4, 4);
                    strtmpFilePath = (strtmpFilePath + (@"(" + (pstPartNumber.ToString() + ")")));
                    Aspose.Email.Storage.Pst.PersonalStorage newStorage = Aspose.Email.Storage.Pst.PersonalStorage.Create(strtmpFilePath, Aspose.Email.Storage.Pst.FileFormatVersion.Unicode);
                    // The store's display name gets the same suffix as the file, e.g.
                    // storeDisplayName "Mail" at part 3 becomes "Mail(3)".
                    string tmpTreePath = (storeDisplayName + (@"(" + (pstPartNumber.ToString() + ")")));
                    newStorage.Store.ChangeDisplayName(tmpTreePath);
                    string strCurrentFolderName = string.Empty;
                    // Takes the last segment of exportFolderPath as the new top folder, e.g.
                    // "C:\out\Inbox" gives "Inbox". Without a backslash the name stays empty.
                    int lastBackslash = exportFolderPath.LastIndexOf('\\');
                    if ((lastBackslash != -1)) strCurrentFolderName = exportFolderPath.Substring((lastBackslash + 1));
                    try {
                        Aspose.Email.Storage.Pst.FolderInfo folderInfo_Write_Sub = newStorage.RootFolder.AddSubFolder(strCurrentFolderName);
                        oldStorage.Dispose();
                        pstStorage = newStorage;
                        outputPath = strtmpFilePath;
                        folderInfo_Write = folderInfo_Write_Sub;
                        pstFolder = folderInfo_Write;
                    } catch (Exception) {
                        // Without its top folder the new file is closed again and the caller
                        // goes on in the current file.
                        newStorage.Dispose();
                        return;
                    }
                    // Walks strCurrentFolder one backslash-separated segment at a time, reusing an
                    // existing subfolder or adding it. For example, "Inbox\Work\Old" descends or
                    // creates Inbox, then Work, then Old under the new top folder. A failure here
                    // keeps the swap already made and leaves folderInfo_Write at the deepest
                    // folder reached.
                    try {
                        string tmpstrCurrentFolder = strCurrentFolder;
                        // Starting at 1 only lets the loop run its first pass; the real index is
                        // read at the top of each pass.
                        int backslashIndex = 1;
                        while ((backslashIndex != -1)) {
                            backslashIndex = tmpstrCurrentFolder.IndexOf('\\');
                            if ((backslashIndex != -1)) {
                                string tmpstrFilderName = tmpstrCurrentFolder.Substring(0, backslashIndex);
                                Aspose.Email.Storage.Pst.FolderInfo tmpfolderInfo_Write_Sub = folderInfo_Write.GetSubFolder(tmpstrFilderName);
                                if ((tmpfolderInfo_Write_Sub == null)) folderInfo_Write = folderInfo_Write.AddSubFolder(tmpstrFilderName);
                                else folderInfo_Write = tmpfolderInfo_Write_Sub;
                                // Removes the consumed segment together with its backslash, so
                                // "Inbox\Work" becomes "Work" for the next pass.
                                tmpstrCurrentFolder = tmpstrCurrentFolder.Remove(0, (backslashIndex + 1));
                            } else {
                                Aspose.Email.Storage.Pst.FolderInfo tmpfolderInfo_Write_Sub = folderInfo_Write.GetSubFolder(tmpstrCurrentFolder);
                                if ((tmpfolderInfo_Write_Sub == null)) {
                                    folderInfo_Write = folderInfo_Write.AddSubFolder(tmpstrCurrentFolder);
                                } else folderInfo_Write = tmpfolderInfo_Write_Sub;
                                break;
                            }
                        }
                    } catch (Exception) {
                    }
                }
            } catch (System.Exception) {
            }
        }
        #endregion 
        #region MessageToCsvLine

        /// <summary>
        /// Builds one mail CSV row of eight quoted columns, each followed by a comma: delivery
        /// time, subject, body, sender address, To, Cc, attachment names and attachment folder. As
        /// a side effect it saves the attachments to disk. A failing column becomes "", and if the
        /// outer try fails the partial row built so far is returned.
        /// </summary>
        private string MessageToCsvLine(Aspose.Email.Mapi.MapiMessage message, Aspose.Email.MailMessage mailMessage, string outputAttFilePath) {
            string strCSV = string.Empty;
            try {
                char tangChar = '"';
                char kanmaChar = ',';
                try {
                    // DeliveryTime is written with the default DateTime.ToString, so the format
                    // follows the current culture.
                    System.DateTime sendTime = message.DeliveryTime;
                    strCSV += tangChar + sendTime.ToString() + tangChar + kanmaChar;
                } catch (Exception) {
                    strCSV += tangChar.ToString() + tangChar + kanmaChar;
                }
                try {
                    // Only the subject goes through DoubleQuotes; the other mail text columns
                    // below strip characters instead.
                    strCSV += tangChar + DoubleQuotes(message.Subject) + tangChar + kanmaChar;
                } catch (Exception) {
                    strCSV += tangChar.ToString() + tangChar + kanmaChar;
                }
                try {
                    string tmpStr = message.Body;
                    // Quotes are stripped from the body before the length cut, so a
                    // 40000-character body keeps its first 32500 characters after removal.
                    tmpStr = tmpStr.Replace("\"", "");
                    if ((tmpStr.Length > 32500)) {
                        tmpStr = tmpStr.Remove(32500);
                    }
                    strCSV += tangChar + tmpStr + tangChar + kanmaChar;
                } catch (Exception) {
                    strCSV += tangChar.ToString() + tangChar + kanmaChar;
                }
                try {
                    string tmpStr = message.SenderEmailAddress;
                    // Quotes and commas are removed outright, e.g. an address list "Doe, Jane"
                    // becomes "Doe Jane".
                    tmpStr = tmpStr.Replace(tangChar.ToString(), "");
                    tmpStr = tmpStr.Replace(",", string.Empty);
                    strCSV += tangChar + tmpStr + tangChar + kanmaChar;
                } catch (Exception) {
                    strCSV += tangChar.ToString() + tangChar + kanmaChar;
                }
                try {
                    string tmpStr = message.DisplayTo;
                    tmpStr = tmpStr.Replace(tangChar.ToString(), "");
                    tmpStr = tmpStr.Replace(",", string.Empty);
                    strCSV += tangChar + tmpStr + tangChar + kanmaChar;
                } catch (Exception) {
                    strCSV += tangChar.ToString() + tangChar + kanmaChar;
                }
                try {
                    string tmpStr = message.DisplayCc;
                    tmpStr = tmpStr.Replace(tangChar.ToString(), "");
                    tmpStr = tmpStr.Replace(",", string.Empty);
                    strCSV += tangChar + tmpStr + tangChar + kanmaChar;
                } catch (Exception) {
                    strCSV += tangChar.ToString() + tangChar + kanmaChar;
                }
                try {
                    string strAtmCid = string.Empty;
                    // For each attachment the name is LongFileName, else DisplayName, else
                    // FileName. Names that come out empty are skipped and the rest are joined with
                    // a trailing ";", e.g. "a.pdf;b.png;".
                    foreach (Aspose.Email.Mapi.MapiAttachment attach in message.Attachments) {
                        string attachement_filename = string.Empty;
                        if ((attach.LongFileName != null)) {
                            attachement_filename = attach.LongFileName;
                        } else if ((attach.DisplayName != null)) {
                            attachement_filename = attach.DisplayName;
                        } else if ((attach.FileName != null)) {
                            attachement_filename = attach.FileName;
                        }
                        if ((attachement_filename.Length > 0)) {
                            strAtmCid += (attachement_filename + ";");
                        }
                    }
                    strCSV += tangChar + strAtmCid + tangChar + kanmaChar;
                } catch (Exception) {
                    strCSV += tangChar.ToString() + tangChar + kanmaChar;
                }
                try {
                    string strAllAttachPath = string.Empty;
                    // Second pass over the same attachments, picking names with the same
                    // precedence, this time to save each one to disk.
                    foreach (Aspose.Email.Mapi.MapiAttachment attach in message.Attachments) {
                        string attachement_filename = string.Empty;
                        if ((attach.LongFileName != null)) {
                            attachement_filename = attach.LongFileName;
                        } else if ((attach.DisplayName != null)) {
                            attachement_filename = attach.DisplayName;
                        } else if ((attach.FileName != null)) {
                            attachement_filename = attach.FileName;
                        }
                        try {
                            if ((attachement_filename != null)) {
                                string outputDir = (outputAttFilePath + @"");
                                // The output directory is created by the first attachment that
                                // reaches this point.
                                if (! System.IO.Directory.Exists(outputDir)) {
                                    System.IO.DirectoryInfo di = System.IO.Directory.CreateDirectory(outputDir);
                                }
                                // GetFileName drops any directory part of the stored name, so
                                // "..\x\report.pdf" is saved as "report.pdf" directly in
                                // outputDir. Empty, "." and ".." names are not saved.
                                string attachFileName = System.IO.Path.GetFileName(attachement_filename);
                                if ((attachFileName.Length > 0) && (attachFileName != ".") && (attachFileName != "..")) {
                                    attach.Save((outputDir + (@"\" + attachFileName)));
                                    // The column holds the folder, not the file paths, and stays
                                    // empty when no attachment was saved.
                                    strAllAttachPath = outputDir;
                                }
                            }
                        } catch (Exception) {
                        }
                    }
                    strCSV += tangChar + strAllAttachPath + tangChar + kanmaChar;
                } catch (Exception) {
                    strCSV += tangChar.ToString() + tangChar + kanmaChar;
                }
            } catch {
            }
            return strCSV;
        }
        #endregion 
        #region CalendarToCsvLine

        /// <summary>
        /// Builds one calendar CSV row in the fixed order Subject, Start, End, AllDay, Reminder,
        /// ReminderFileParameter, two blank columns, Billing, first category, Location and Mileage.
        /// Any failing field becomes "", and a quote inside a text is doubled.
        /// </summary>
        private string CalendarToCsvLine(Aspose.Email.Mapi.MapiCalendar message) {
            string strCSV = string.Empty;
            try {
                char tangChar = '"';
                char kanmaChar = ',';
                try {
                    strCSV += tangChar + DoubleQuotes(message.Subject) + tangChar + kanmaChar;
                } catch {
                    strCSV += tangChar.ToString() + tangChar + kanmaChar;
                }
                try {
                    // Convert.ToDateTime normalises StartDate; if the conversion throws, the
                    // column is "".
                    System.DateTime startDate = Convert.ToDateTime(message.StartDate);
                    strCSV += tangChar + startDate.ToString() + tangChar + kanmaChar;
                } catch {
                    strCSV += tangChar.ToString() + tangChar + kanmaChar;
                }
                try {
                    System.DateTime endDate = Convert.ToDateTime(message.EndDate);
                    strCSV += tangChar + endDate.ToString() + tangChar + kanmaChar;
                } catch {
                    strCSV += tangChar.ToString() + tangChar + kanmaChar;
                }
                try {
                    bool isAllDay = message.IsAllDay;
                    strCSV += tangChar + isAllDay.ToString() + tangChar + kanmaChar;
                } catch {
                    strCSV += tangChar.ToString() + tangChar + kanmaChar;
                }
                try {
                    bool reminderSet = message.ReminderSet;
                    // ReminderSet is written as the literal "True" or "False", the same text
                    // bool.ToString gives.
                    if ((reminderSet == true)) {
                        string tmpreminderstr = "True";
                        strCSV += tangChar + tmpreminderstr + tangChar + kanmaChar;
                    } else strCSV += tangChar + "False" + tangChar + kanmaChar;
                } catch {
                    strCSV += tangChar.ToString() + tangChar + kanmaChar;
                }
                try {
                    string tmpStr = message.ReminderFileParameter;
                    strCSV += tangChar + DoubleQuotes(tmpStr) + tangChar + kanmaChar;
                } catch {
                    strCSV += tangChar.ToString() + tangChar + kanmaChar;
                }

                // Two unquoted empty columns keep the later fields at their expected positions.
                strCSV += kanmaChar;
                strCSV += kanmaChar;

                try {
                    string tmpStr = message.Billing;
                    strCSV += tangChar + DoubleQuotes(tmpStr) + tangChar + kanmaChar;
                } catch {
                    strCSV += tangChar.ToString() + tangChar + kanmaChar;
                }
                try {
                    string[] categories = message.Categories;
                    // Only the first category is written; a null or empty array throws and gives
                    // "".
                    strCSV += tangChar + DoubleQuotes(categories[0]) + tangChar + kanmaChar;
                } catch {
                    strCSV += tangChar.ToString() + tangChar + kanmaChar;
                }
                try {
                    string tmpStr = message.Location;
                    strCSV += tangChar + DoubleQuotes(tmpStr) + tangChar + kanmaChar;
                } catch {
                    strCSV += tangChar.ToString() + tangChar + kanmaChar;
                }
                try {
                    string tmpStr = message.Mileage;
                    strCSV += tangChar + DoubleQuotes(tmpStr) + tangChar + kanmaChar;
                } catch {
                    strCSV += tangChar.ToString() + tangChar + kanmaChar;
                }
            } catch {
            }
            // Every column, including Mileage, ends in a comma, so the row has a trailing
            // separator.
            return strCSV;
        }
        #endregion 
    }
}

#pragma warning restore 1591
