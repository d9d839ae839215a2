/*
 * Builds one comma-separated text line per MAPI contact and writes a finished output file by
 * wrapping a body file with a header and a closing chunk. BuildContactRecord turns each contact
 * into a row with a fixed number of columns. FMove copies a source file behind a header that
 * includes the form's exportedCount, appends an end chunk, then deletes the source. The header
 * uses exportedCount as it is when FMove is called, so the count must be final before the move.
 * GenerateRandomLetters draws on the form's shared randomGenerator.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

using Aspose.Email.Mapi;

namespace PSTConverterWizard
{
    public partial class MainWindow : Form
    {
        #region Required Variables

        string GenerateRandomLetters(int passwordLength)
        {
            // For a length of zero or less the loop never runs and an empty string is returned.
            StringBuilder builder = new StringBuilder();
            char ch;
            for (int i = 0; i < passwordLength; i++)
            {
                // NextDouble is in [0,1), so the floor of 26 times it is 0 to 25, and adding 65
                // gives the codes for 'A' through 'Z'. For example, 0.5 gives 13 + 65 = 78, which
                // is 'N'.
                ch = Convert.ToChar(Convert.ToInt32(Math.Floor(0x1a * this.randomGenerator.NextDouble()) + 0x41));
                builder.Append(ch);
            }
            return builder.ToString().ToUpper();
        }


        /// <summary>
        /// Column position depends only on how many delimiters come before a field, so adding or
        /// removing any append shifts every later column. Each field is quoted and followed by a
        /// comma, so the line ends with a trailing comma. A quote inside a value is doubled.
        /// </summary>
        string BuildContactRecord(MapiContact argContact)
        {
            // Any field that throws, for example through a null sub-object, still adds an empty
            // quoted field. This keeps later columns in place. If the outer catch is reached, the
            // partly built line is returned as it stands.
            string value = string.Empty;
            string demiliter = ",";
            try
            {

                // Each read has its own try, so one missing property blanks only its own column
                // and the rest of the row still fills.
                try { value += "\"" + DoubleQuotes(argContact.NameInfo.DisplayNamePrefix) + "\"" + demiliter; } catch { value += "\"" + "\"" + demiliter; }
                try { value += "\"" + DoubleQuotes(argContact.NameInfo.GivenName) + "\"" + demiliter; } catch { value += "\"" + "\"" + demiliter; }
                try { value += "\"" + DoubleQuotes(argContact.NameInfo.MiddleName) + "\"" + demiliter; } catch { value += "\"" + "\"" + demiliter; }
                try { value += "\"" + DoubleQuotes(argContact.NameInfo.Surname) + "\"" + demiliter; } catch { value += "\"" + "\"" + demiliter; }
                try { value += "\"" + DoubleQuotes(argContact.NameInfo.Generation) + "\"" + demiliter; } catch { value += "\"" + "\"" + demiliter; }
                try { value += "\"" + DoubleQuotes(argContact.ProfessionalInfo.CompanyName) + "\"" + demiliter; } catch { value += "\"" + "\"" + demiliter; }
                try { value += "\"" + DoubleQuotes(argContact.ProfessionalInfo.DepartmentName) + "\"" + demiliter; } catch { value += "\"" + "\"" + demiliter; }
                try { value += "\"" + DoubleQuotes(argContact.ProfessionalInfo.Title) + "\"" + demiliter; } catch { value += "\"" + "\"" + demiliter; }
                try { value += "\"" + DoubleQuotes(argContact.PhysicalAddresses.WorkAddress.Street) + "\"" + demiliter; } catch { value += "\"" + "\"" + demiliter; }
                // A bare delimiter adds an empty, unquoted column. These two follow the work
                // street.
                value += demiliter; // nothing.  needed to cater for street 2 and 3
                value += demiliter;
                try { value += "\"" + DoubleQuotes(argContact.PhysicalAddresses.WorkAddress.City) + "\"" + demiliter; } catch { value += "\"" + "\"" + demiliter; }
                try { value += "\"" + DoubleQuotes(argContact.PhysicalAddresses.WorkAddress.StateOrProvince) + "\"" + demiliter; } catch { value += "\"" + "\"" + demiliter; }
                try { value += "\"" + DoubleQuotes(argContact.PhysicalAddresses.WorkAddress.PostalCode) + "\"" + demiliter; } catch { value += "\"" + "\"" + demiliter; }
                try { value += "\"" + DoubleQuotes(argContact.PhysicalAddresses.WorkAddress.Country) + "\"" + demiliter; } catch { value += "\"" + "\"" + demiliter; }
                try { value += "\"" + DoubleQuotes(argContact.PhysicalAddresses.HomeAddress.Street) + "\"" + demiliter; } catch { value += "\"" + "\"" + demiliter; }
                value += demiliter; // nothing.  needed to cater for street 2 and 3
                value += demiliter;
                try { value += "\"" + DoubleQuotes(argContact.PhysicalAddresses.HomeAddress.City) + "\"" + demiliter; } catch { value += "\"" + "\"" + demiliter; }
                try { value += "\"" + DoubleQuotes(argContact.PhysicalAddresses.HomeAddress.StateOrProvince) + "\"" + demiliter; } catch { value += "\"" + "\"" + demiliter; }
                try { value += "\"" + DoubleQuotes(argContact.PhysicalAddresses.HomeAddress.PostalCode) + "\"" + demiliter; } catch { value += "\"" + "\"" + demiliter; }
                try { value += "\"" + DoubleQuotes(argContact.PhysicalAddresses.HomeAddress.Country) + "\"" + demiliter; } catch { value += "\"" + "\"" + demiliter; }
                // These eight empty columns bring the count to 30, so the business fax, read next,
                // is the 31st column: 9 + 2 + 4 + 1 + 2 + 4 + 8 delimiters come before it.
                value += demiliter;
                value += demiliter;
                value += demiliter;
                value += demiliter;
                value += demiliter;
                value += demiliter;
                value += demiliter;
                value += demiliter;
                try { value += "\"" + DoubleQuotes(argContact.ElectronicAddresses.BusinessFax.FaxNumber) + "\"" + demiliter; } catch { value += "\"" + "\"" + demiliter; }
                try { value += "\"" + DoubleQuotes(argContact.Telephones.BusinessTelephoneNumber) + "\"" + demiliter; } catch { value += "\"" + "\"" + demiliter; }
                value += demiliter;
                value += demiliter;
                value += demiliter;
                value += demiliter;
                value += demiliter;
                try { value += "\"" + DoubleQuotes(argContact.Telephones.HomeTelephoneNumber) + "\"" + demiliter; } catch { value += "\"" + "\"" + demiliter; }
                value += demiliter;
                value += demiliter;
                try { value += "\"" + DoubleQuotes(argContact.Telephones.MobileTelephoneNumber) + "\"" + demiliter; } catch { value += "\"" + "\"" + demiliter; }
                value += demiliter;
                value += demiliter;
                value += demiliter;
                value += demiliter;
                value += demiliter;
                value += demiliter;
                value += demiliter;
                value += "\"" + "" + "\"" + demiliter;
                // Decoded constants fill fixed columns with the same text for every contact, no
                // matter what the contact holds.
                value += "\"" + Localization.StringDecoder.Decode(20676) + "\"" + demiliter;
                value += demiliter;
                value += demiliter;
                value += "\"" + Localization.StringDecoder.Decode(20676) + "\"" + demiliter;
                value += demiliter;
                value += demiliter;
                value += demiliter;
                value += demiliter;
                try { value += "\"" + DoubleQuotes(argContact.ElectronicAddresses.Email1.EmailAddress) + "\"" + demiliter; } catch { value += "\"" + "\"" + demiliter; }
                value += "\"" + Localization.StringDecoder.Decode(20689) + "\"" + demiliter;
                value += "\"" + "" + "\"" + demiliter;
                value += demiliter;
                value += demiliter;
                value += demiliter;
                value += demiliter;
                value += demiliter;
                value += demiliter;
                // Gender is joined through string concatenation without DoubleQuotes, so its text
                // is not quote-doubled like the other fields.
                try { value += "\"" + argContact.PersonalInfo.Gender + "\"" + demiliter; } catch { value += "\"" + "\"" + demiliter; }

                value += demiliter;
                value += demiliter;
                value += demiliter;
                value += demiliter;
                value += demiliter;
                value += demiliter;
                value += demiliter;
                value += demiliter;
                value += demiliter;
                value += demiliter;

                // Notes is the last column. Like every other field it ends with a delimiter, so
                // the row ends in a comma.
                try { value += "\"" + DoubleQuotes(argContact.PersonalInfo.Notes) + "\"" + demiliter; } catch { value += "\"" + "\"" + demiliter; }
            }
            catch
            {
            }
            return value;

        }


        #endregion

        #region Private Functions

        public void FMove(string source, string destination)
        {
            // The buffer is 2^19 = 524,288 bytes and is used both for the stream buffers and for
            // each read chunk.
            int bufferSize = (int)Math.Pow(2, 19);
            byte[] sourceBuffer = new byte[bufferSize];
            // FileShare.None locks both files for the whole copy. FileMode.Create overwrites any
            // existing destination.
            using (FileStream sourceStream = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.None, bufferSize), destinationStream = new FileStream(destination, FileMode.Create, FileAccess.Write, FileShare.None, bufferSize))
            using (BinaryReader sourceReader = new BinaryReader(sourceStream))
            using (BinaryWriter destWriter = new BinaryWriter(destinationStream))
            {
                string header = Localization.StringDecoder.Decode(20698);
                // The header is written before any body bytes, so the count it carries is the
                // value of exportedCount at this moment.
                header += (this.exportedCount.ToString() + Localization.StringDecoder.Decode(20630) + Localization.StringDecoder.Decode(20789));

                // Encoding.UTF8.GetBytes returns no byte-order mark, so the header bytes begin the
                // file directly.
                destWriter.Write(Encoding.UTF8.GetBytes(header));
                for (; ; )
                {
                    // The loop ends once the source position reaches its length, which also covers
                    // an empty source: only the header and end chunk are written.
                    if ((sourceStream.Position == sourceStream.Length))
                    {
                        break;
                    }
                    int count = sourceReader.Read(sourceBuffer, 0, bufferSize);
                    // Only the count actually read is written, so a short last chunk adds no stale
                    // buffer bytes.
                    destWriter.Write(sourceBuffer, 0, count);
                }

                string endChunk = Localization.StringDecoder.Decode(20792);
                destWriter.Write(Encoding.UTF8.GetBytes(endChunk));
            }
            // The delete runs only after the using blocks have closed both streams. If the copy
            // throws, this line is never reached and the source file stays.
            File.Delete(source);
        }

        #endregion

        #region Private Subs

        #endregion

    }
}
