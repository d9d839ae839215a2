/*
 * Builds one vCard text from a MAPI contact by filling a template file and writes it to the given
 * path. The template vCardSample.vcf is read from the folder in strInstallationPath as UTF-8 text.
 * In a fixed order, the HTML body, plain body and then thirteen contact fields each replace one
 * tagged block or line of that text. Each replacement finds the tag with IndexOf, cuts it out with
 * Remove and puts the new text back with Insert at the same index. Every field has its own
 * try/catch, so a failing field keeps the template's text and the rest still run. The finished
 * card is then created or appended at path, and the form's exportedCount field grows by one.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using Aspose.Email.Mapi;
using Aspose.Email;

namespace PSTConverterWizard
{
    public partial class MainWindow : Form
    {
        /// <summary>
        /// Returns nothing and never throws, because every failure is swallowed by an empty catch.
        /// A caller can only see success by the file at path changing and exportedCount going up,
        /// and both happen together at the very end.
        /// </summary>
        private void ExportContactToFile(MapiContact mapiContact,string path)
        {
            // This catch covers reading the template. If strInstallationPath is wrong or the file
            // cannot be read, no card is written and exportedCount stays the same.
            try
            {
                // strTemp is shared by all the field blocks below. Each block assigns it fresh
                // before use, so no value carries over from one field to the next.
                string strTemp , vCardPath;
                // The template path is the installation folder plus the platform separator, for
                // example a folder C:\App gives C:\App\vCardSample.vcf on Windows.
                vCardPath = strInstallationPath+System.IO.Path.DirectorySeparatorChar+"vCardSample.vcf";
                byte[] bytes = File.ReadAllBytes(vCardPath);
                // The raw bytes are decoded as UTF-8. All the tag searches and line-break searches
                // below run on this decoded string.
                string vCard = System.Text.Encoding.UTF8.GetString(bytes);
                // The HTML block and the XNote block share this try. An exception in the HTML
                // part, such as a null BodyHtml, also skips the XNote part. The inner try only
                // protects the XNote part on its own.
                try
                {
                    string strTagEnd = "", strTag = "";
                    // The HTML body is used only when the contact says its body is HTML. With any
                    // other body type the template's VNOTE block stays as it is.
                    if (mapiContact.BodyType == BodyContentType.Html)
                    {
                        string strBody = mapiContact.BodyHtml;
                        // An empty HTML body leaves the VNOTE block of the template untouched
                        // instead of clearing it.
                        if (strBody.Length > 0)
                        {
                            // Each double quote becomes two single quotes. For example say "hi"
                            // becomes say ''hi''.
                            strBody = strBody.Replace(@"""", "''");
                            strTag = "BEGIN:VNOTE";
                            strTagEnd = "END:VNOTE";

                            // The search starts at index 0, so only the first BEGIN:VNOTE in the
                            // template is used. If it is missing, tagBegin is -1 and the next
                            // IndexOf throws.
                            int tagBegin = vCard.IndexOf(strTag, 0);
                            // The end tag is searched from tagBegin, so the END:VNOTE found is the
                            // first one after the opening tag, not an earlier one.
                            int tagEnd = vCard.IndexOf(strTagEnd, tagBegin);
                            tagEnd = tagEnd + strTagEnd.Length;
                            // Worked example: with BEGIN:VNOTE at 200 and END:VNOTE found at 230,
                            // tagEnd becomes 239 and Remove(200, 39) cuts the whole block up to
                            // the end of END:VNOTE. Any line break after it stays in place.
                            vCard = vCard.Remove(tagBegin, tagEnd - tagBegin);
  
                            string strToInsert = string.Empty;
                            strBody = strBody.Replace(@"""", "''");
                            // In these verbatim strings @"\\" is two backslash characters, so each
                            // doubled backslash in the body is cut to one.
                            strBody = strBody.Replace(@"\\", @"\");
                            // The body gets a line of its own between BEGIN:VNOTE and END:VNOTE.
                            strToInsert = strTag + "\r\n" + strBody + "\r\n" + strTagEnd;
                            // The new block goes back at the index where the old one started, so
                            // it keeps its place among the template's other lines.
                            vCard=vCard.Insert(tagBegin, strToInsert);
                        }                      
                    }

                    //Adding note to vcard
                    try
                    {
                        // Body is the only field checked for
                        // null before use, so a null body skips the note without an exception.
                        if(mapiContact.Body!=null)
                        {                       
                            // The plain body is handled even when the HTML body was already
                            // written. The two go to separate template blocks, VNOTE and XNote.
                            strTemp = mapiContact.Body;
                            if (strTemp.Length > 0)
                            {
                                strTemp = strTemp.Replace(@"""", "''");
                                String m_strBodyTag = "BEGIN:XNote";
                                String m_strBodyTagEnd = "END:XNote";

                                // Like the VNOTE search, this takes the first BEGIN:XNote in the
                                // card and the first END:XNote after it. If either tag is missing,
                                // the exception skips only this note.
                                int tagBegin = vCard.IndexOf(m_strBodyTag, 0);
                                int tagEnd = vCard.IndexOf(m_strBodyTagEnd, tagBegin);
                                tagEnd = tagEnd + m_strBodyTagEnd.Length;
                                // Everything from BEGIN:XNote to the end of END:XNote is cut. The
                                // insert below then writes the tags back around the new body text.
                                vCard = vCard.Remove(tagBegin, tagEnd - tagBegin);

                                string strToInsert = string.Empty;
                                strTemp = strTemp.Replace(@"""", "''");
                                strTemp = strTemp.Replace(@"\\", @"\");
                                strToInsert = m_strBodyTag + "\r\n" + strTemp + "\r\n" + m_strBodyTagEnd;
                                vCard=vCard.Insert(tagBegin, strToInsert);

                            }
                        }
                        
                    }
                    catch
                    {
                    }
                }
           
                catch
                {
                }

                //Adding city to vcard
                try
                {
                   
                    // A null anywhere in this property chain, or a null City, makes the Length
                    // check throw. The empty catch then leaves the template's line unchanged. The
                    // same holds for every field block below. The city value is written into the
                    // template's X-ANNIVERSARY: line.
                    strTemp = mapiContact.PhysicalAddresses.WorkAddress.City;
                    // An empty value also keeps the template's own text for this line. So a field
                    // is replaced only when the contact actually has a value for it.
                    if (strTemp.Length > 0)
                    {
                        strTemp = strTemp.Replace(@"""", "''");
                        string m_strBodyTag = "X-ANNIVERSARY:";
                        string m_strBodyTagEnd = "\r\n";

                        // Each block below replaces only its tag's line of the template. A tag
                        // missing from the template gives IndexOf -1, Remove throws, and the empty
                        // catch skips the field.
                        int tagBegin = vCard.IndexOf(m_strBodyTag, 0);
                        // Every tag search starts at index 0, so the first match anywhere in the
                        // card is replaced. That includes text inserted by earlier blocks, which
                        // makes the order of these blocks matter. The line-break search finds the
                        // CR LF ending the tag's line, so the template's lines must end in CR LF.
                        int tagEnd = vCard.IndexOf(m_strBodyTagEnd, tagBegin);
                        // Worked example: with the tag at index 100 and its line break found at
                        // 114, tagEnd becomes 116 and Remove(100, 16) cuts the tag's line. The
                        // insert then puts back the tag, the value and the line break, so the rest
                        // of the template stays.
                        tagEnd = tagEnd + m_strBodyTagEnd.Length;
                        vCard = vCard.Remove(tagBegin, tagEnd - tagBegin);

                        string strToInsert = string.Empty;
                        // The value is written with the same CR LF that was removed, so the line
                        // count of the card stays the same.
                        strToInsert = m_strBodyTag + strTemp + m_strBodyTagEnd;
                        vCard = vCard.Insert(tagBegin, strToInsert);
                    }
                   
                }
                catch
                {
                }
                
                //Adding organisation to vcard
                try
                {
                    
                    // The company name replaces the template's ORG: line.
                    strTemp = mapiContact.ProfessionalInfo.CompanyName;
                    if (strTemp.Length > 0)
                    {
                        strTemp = strTemp.Replace(@"""", "''");
                        string m_strBodyTag = "ORG:";
                        string m_strBodyTagEnd = "\r\n";

                        int tagBegin = vCard.IndexOf(m_strBodyTag, 0);
                        int tagEnd = vCard.IndexOf(m_strBodyTagEnd, tagBegin);
                        tagEnd = tagEnd + m_strBodyTagEnd.Length;
                        vCard = vCard.Remove(tagBegin, tagEnd - tagBegin);

                        string strToInsert = string.Empty;
                        strToInsert = m_strBodyTag + strTemp + m_strBodyTagEnd;
                        vCard = vCard.Insert(tagBegin, strToInsert);
                    }
                    
                }
                catch
                {                   
                }
                //Adding country to vcard
                try
                {
                    
                    // The work address country replaces the template's COUNTRY: line.
                    strTemp = mapiContact.PhysicalAddresses.WorkAddress.Country;
                    if (strTemp.Length > 0)
                    {
                        strTemp = strTemp.Replace(@"""", "''");
                        string m_strBodyTag = "COUNTRY:";
                        string m_strBodyTagEnd = "\r\n";

                        int tagBegin = vCard.IndexOf(m_strBodyTag, 0);
                        int tagEnd = vCard.IndexOf(m_strBodyTagEnd, tagBegin);
                        tagEnd = tagEnd + m_strBodyTagEnd.Length;
                        vCard = vCard.Remove(tagBegin, tagEnd - tagBegin);

                        string strToInsert = string.Empty;
                        strToInsert = m_strBodyTag + strTemp + m_strBodyTagEnd;
                        vCard = vCard.Insert(tagBegin, strToInsert);
                    }
                    
                }
                catch
                {                    
                }

                //Adding fax number to vcard
                try
                {                    
                    // The business fax number replaces the template's FAX: line.
                    strTemp = mapiContact.ElectronicAddresses.BusinessFax.FaxNumber;
                    if (strTemp.Length > 0)
                    {
                        strTemp = strTemp.Replace(@"""", "''");
                        string m_strBodyTag = "FAX:";
                        string m_strBodyTagEnd = "\r\n";

                        int tagBegin = vCard.IndexOf(m_strBodyTag, 0);
                        int tagEnd = vCard.IndexOf(m_strBodyTagEnd, tagBegin);
                        tagEnd = tagEnd + m_strBodyTagEnd.Length;
                        vCard = vCard.Remove(tagBegin, tagEnd - tagBegin);

                        string strToInsert = string.Empty;
                        strToInsert = m_strBodyTag + strTemp + m_strBodyTagEnd;
                        vCard = vCard.Insert(tagBegin, strToInsert);
                    }
                    
                }
                catch
                {
                }
                
                //Adding department to vcard
                try
                {

                    // The department name is written into the template's X-ABRELATEDNAMES: line.
                    strTemp = mapiContact.ProfessionalInfo.DepartmentName;
                    if (strTemp.Length > 0)
                    {
                        strTemp = strTemp.Replace(@"""", "''");
                        string m_strBodyTag = "X-ABRELATEDNAMES:";
                        string m_strBodyTagEnd = "\r\n";

                        int tagBegin = vCard.IndexOf(m_strBodyTag, 0);
                        int tagEnd = vCard.IndexOf(m_strBodyTagEnd, tagBegin);
                        tagEnd = tagEnd + m_strBodyTagEnd.Length;
                        vCard = vCard.Remove(tagBegin, tagEnd - tagBegin);

                        string strToInsert = string.Empty;
                        strToInsert = m_strBodyTag + strTemp + m_strBodyTagEnd;
                        vCard = vCard.Insert(tagBegin, strToInsert);
                    }
                   
                }
                catch
                {
                }
                
                //Adding telephone to vcard
                try
                {
                    
                    // The business telephone number is written into the template's MOBILE: line.
                    strTemp = mapiContact.Telephones.BusinessTelephoneNumber;
                    if (strTemp.Length > 0)
                    {
                        strTemp = strTemp.Replace(@"""", "''");
                        string m_strBodyTag = "MOBILE:";
                        string m_strBodyTagEnd = "\r\n";

                        int tagBegin = vCard.IndexOf(m_strBodyTag, 0);
                        int tagEnd = vCard.IndexOf(m_strBodyTagEnd, tagBegin);
                        tagEnd = tagEnd + m_strBodyTagEnd.Length;
                        vCard = vCard.Remove(tagBegin, tagEnd - tagBegin);

                        string strToInsert = string.Empty;
                        strToInsert = m_strBodyTag + strTemp + m_strBodyTagEnd;
                        vCard = vCard.Insert(tagBegin, strToInsert);
                    }
                   
                }
                catch
                {
                }
                
                //Adding state to vcard
                try
                {

                    // The work address state or province is written into the template's
                    // X-ASSISTANTPHONE: line.
                    strTemp = mapiContact.PhysicalAddresses.WorkAddress.StateOrProvince;
                    if (strTemp.Length > 0)
                    {
                        strTemp = strTemp.Replace(@"""", "''");
                        string m_strBodyTag = "X-ASSISTANTPHONE:";
                        string m_strBodyTagEnd = "\r\n";

                        int tagBegin = vCard.IndexOf(m_strBodyTag, 0);
                        int tagEnd = vCard.IndexOf(m_strBodyTagEnd, tagBegin);
                        tagEnd = tagEnd + m_strBodyTagEnd.Length;
                        vCard = vCard.Remove(tagBegin, tagEnd - tagBegin);

                        string strToInsert = string.Empty;
                        strToInsert = m_strBodyTag + strTemp + m_strBodyTagEnd;
                        vCard = vCard.Insert(tagBegin, strToInsert);
                    }
                   
                }
                catch
                {
                }
                
                //Adding  street to vcard
                try
                {
                   
                    // The work address street is written into the template's X-MANAGER: line.
                    strTemp = mapiContact.PhysicalAddresses.WorkAddress.Street;
                    if (strTemp.Length > 0)
                    {
                        strTemp = strTemp.Replace(@"""", "''");
                        string m_strBodyTag = "X-MANAGER:";
                        string m_strBodyTagEnd = "\r\n";

                        int tagBegin = vCard.IndexOf(m_strBodyTag, 0);
                        int tagEnd = vCard.IndexOf(m_strBodyTagEnd, tagBegin);
                        tagEnd = tagEnd + m_strBodyTagEnd.Length;
                        vCard = vCard.Remove(tagBegin, tagEnd - tagBegin);

                        string strToInsert = string.Empty;
                        strToInsert = m_strBodyTag + strTemp + m_strBodyTagEnd;
                        vCard = vCard.Insert(tagBegin, strToInsert);
                    }
                    
                }
                catch
                {
                }
                
                //Adding  title to vcard
                try
                {
                    
                    // The job title replaces the template's ROLE: line.
                    strTemp = mapiContact.ProfessionalInfo.Title;
                    if (strTemp.Length > 0)
                    {
                        strTemp = strTemp.Replace(@"""", "''");
                        string m_strBodyTag = "ROLE:";
                        string m_strBodyTagEnd = "\r\n";

                        int tagBegin = vCard.IndexOf(m_strBodyTag, 0);
                        int tagEnd = vCard.IndexOf(m_strBodyTagEnd, tagBegin);
                        tagEnd = tagEnd + m_strBodyTagEnd.Length;
                        vCard = vCard.Remove(tagBegin, tagEnd - tagBegin);

                        string strToInsert = string.Empty;
                        strToInsert = m_strBodyTag + strTemp + m_strBodyTagEnd;
                        vCard = vCard.Insert(tagBegin, strToInsert);
                    }
                    
                }
                catch
                {
                }
                
                //Adding  email to vcard
                try
                {
                    
                    // The first e-mail address is used. Its quotes are replaced the same way as
                    // the other fields before it goes into the card.
                    strTemp = mapiContact.ElectronicAddresses.Email1.EmailAddress;
                    if (strTemp.Length > 0)
                    {
                        strTemp = strTemp.Replace(@"""", "''");
                        string m_strBodyTag = "NOTE:";
                        string m_strBodyTagEnd = "\r\n";

                        // The template's NOTE: line is found and removed exactly like the other
                        // one-line fields, up to and including its CR LF.
                        int tagBegin = vCard.IndexOf(m_strBodyTag, 0);
                        int tagEnd = vCard.IndexOf(m_strBodyTagEnd, tagBegin);
                        tagEnd = tagEnd + m_strBodyTagEnd.Length;
                        vCard = vCard.Remove(tagBegin, tagEnd - tagBegin);

                        string strToInsert = string.Empty;
                        // The NOTE: tag is not written back here. Its line is replaced by this
                        // EMAIL line with the decoded pieces and a closing line break.
                        strToInsert = "EMAIL;type=INTERNET;type=WORK;type=pref:";
                        // The rest of the line is joined from Localization.StringDecoder.Decode
                        // results for fixed numbers. The e-mail address sits between two
                        // Decode(20630) pieces. Any exception from the decoder skips the whole
                        // e-mail line, and by then the NOTE: line has already been removed.
                        strToInsert += Localization.StringDecoder.Decode(22475);
                        strToInsert = strToInsert + Localization.StringDecoder.Decode(22560) + Localization.StringDecoder.Decode(20630) + strTemp + Localization.StringDecoder.Decode(20630) + Localization.StringDecoder.Decode(19620);
                        strToInsert += Localization.StringDecoder.Decode(22621);
                        strToInsert += Localization.StringDecoder.Decode(22757);
                        strToInsert += m_strBodyTagEnd;
                        vCard = vCard.Insert(tagBegin, strToInsert);
                    }
                   
                }
                catch
                {
                }
                
                //Adding Given to vcard
                try
                {
                    
                    // The given name is written into the template's X-ABUID: line.
                    strTemp = mapiContact.NameInfo.GivenName;
                    if (strTemp.Length > 0)
                    {
                        strTemp = strTemp.Replace(@"""", "''");
                        string m_strBodyTag = "X-ABUID:";
                        string m_strBodyTagEnd = "\r\n";

                        int tagBegin = vCard.IndexOf(m_strBodyTag, 0);
                        int tagEnd = vCard.IndexOf(m_strBodyTagEnd, tagBegin);
                        tagEnd = tagEnd + m_strBodyTagEnd.Length;
                        vCard = vCard.Remove(tagBegin, tagEnd - tagBegin);

                        string strToInsert = string.Empty;
                        strToInsert = m_strBodyTag + strTemp + m_strBodyTagEnd;
                        vCard = vCard.Insert(tagBegin, strToInsert);
                    }
                    
                }
                catch
                {
                }
               
                //Adding homefax to vcard
                try
                {
                   
                    // The home fax number is written into the template's X-RADIO: line.
                    strTemp = mapiContact.ElectronicAddresses.HomeFax.FaxNumber;
                    if (strTemp.Length > 0)
                    {
                        strTemp = strTemp.Replace(@"""", "''");
                        string m_strBodyTag = "X-RADIO:";
                        string m_strBodyTagEnd = "\r\n";

                        int tagBegin = vCard.IndexOf(m_strBodyTag, 0);
                        int tagEnd = vCard.IndexOf(m_strBodyTagEnd, tagBegin);
                        tagEnd = tagEnd + m_strBodyTagEnd.Length;
                        vCard = vCard.Remove(tagBegin, tagEnd - tagBegin);

                        string strToInsert = string.Empty;
                        strToInsert = m_strBodyTag + strTemp + m_strBodyTagEnd;
                        vCard = vCard.Insert(tagBegin, strToInsert);
                    }
                   
                }
                catch
                {
                }
                
                //Adding  hometelephonenumber to vcard
                try
                {
                    
                    // The home telephone number is written into the template's
                    // X-BLACKBERRY-PROFILE-IMAGE-DATA: line.
                    strTemp = mapiContact.Telephones.HomeTelephoneNumber;
                    if (strTemp.Length > 0)
                    {
                        strTemp = strTemp.Replace(@"""", "''");
                        string m_strBodyTag = "X-BLACKBERRY-PROFILE-IMAGE-DATA:";
                        string m_strBodyTagEnd = "\r\n";

                        int tagBegin = vCard.IndexOf(m_strBodyTag, 0);
                        int tagEnd = vCard.IndexOf(m_strBodyTagEnd, tagBegin);
                        tagEnd = tagEnd + m_strBodyTagEnd.Length;
                        vCard = vCard.Remove(tagBegin, tagEnd - tagBegin);

                        string strToInsert = string.Empty;
                        strToInsert = m_strBodyTag + strTemp + m_strBodyTagEnd;
                        vCard = vCard.Insert(tagBegin, strToInsert);
                    }
                    
                }
                catch
                {
                }
                
                //Adding  surname to vcard
                try
                {
                    
                    // The surname is written into the template's X-BLACKBERRY-PROFILE-IMAGE-URL:
                    // line. It is the last field filled before the card is written.
                    strTemp = mapiContact.NameInfo.Surname;
                    if (strTemp.Length > 0)
                    {
                        strTemp = strTemp.Replace(@"""", "''");
                        string m_strBodyTag = "X-BLACKBERRY-PROFILE-IMAGE-URL:";
                        string m_strBodyTagEnd = "\r\n";

                        int tagBegin = vCard.IndexOf(m_strBodyTag, 0);
                        int tagEnd = vCard.IndexOf(m_strBodyTagEnd, tagBegin);
                        tagEnd = tagEnd + m_strBodyTagEnd.Length;
                        vCard = vCard.Remove(tagBegin, tagEnd - tagBegin);

                        string strToInsert = string.Empty;
                        strToInsert = m_strBodyTag + strTemp + m_strBodyTagEnd;
                        vCard = vCard.Insert(tagBegin, strToInsert);
                    }
                    
                }
                catch
                {
                }

                // A failed write is swallowed here too. In that case exportedCount is not
                // increased and nothing is reported.
                try
                {
                    // Whether the file exists decides between creating it and appending to it. So
                    // several calls with the same path collect several cards in one .vcf file, one
                    // after another.
                    if (!(File.Exists(path)))
                    {
                        // A new file gets the card as UTF-8 bytes. Encoding.UTF8.GetBytes writes
                        // no byte-order mark.
                        File.WriteAllBytes(path, System.Text.Encoding.UTF8.GetBytes(vCard));
                        exportedCount++;
                    }
                    else
                    {
                        // An existing file gets this card added at its end, using UTF-8 without a
                        // byte-order mark. No separator is added, so the cards meet exactly where
                        // the template text ends.
                        File.AppendAllText(path, vCard);
                        // The count goes up only after the write call returned. If the write
                        // throws, the increment is skipped.
                        exportedCount++;
                    }
                }
                catch
                {
                }
            }
            catch
            {
            }
        }
    }
}
