/*
 * Turns one MAPI contact into a single CSV-style text row in one of four fixed column layouts.
 * BuildContactLine picks the layout from its format number and appends one field after another to
 * a single string. Each text value read from the contact passes through DoubleQuotes before it is
 * wrapped in quotes. Reads are grouped in try blocks, so a group that throws still writes its
 * share of empty fields and the later columns keep their positions.
 */
using System.Windows.Forms;
using Localization;
using Aspose.Email.Mapi;
namespace PSTConverterWizard
{
	public partial class MainWindow : System.Windows.Forms.Form
	{

		/// <summary>
		/// Builds one contact as a row of quoted fields for the column layout picked by format (1
		/// to 4). Importers map columns by position, so each layout's field order and count must
		/// stay exactly as written. No line break is added, and every field, the last one included,
		/// ends with a comma. A quote inside a value is doubled, so the field does not end early.
		/// </summary>
		private string BuildContactLine(MapiContact contact, int format)
		{
			// Stays empty if format is not 1 to 4, because no branch matches and this value is
			// returned unchanged.
			string r = string.Empty;

			// Catches anything thrown outside the per-group try blocks, such as the
			// StringDecoder.Decode calls in layout 1; in that case the row built so far is
			// returned as it is.
			try
			{
				// A field is written as q + value + q + p, so for layout 2 a contact with given
				// name Ann and surname Lee starts "Ann","Lee",; a null value gives "", because
				// string concatenation treats null as empty.
				char q = '"';
				char p = ',';
				// Layout 4 writes 33 quoted fields followed by 21 bare commas, for 54 commas per
				// row.
				if (format == 4)
				{
					try
					{
						// If NameInfo is null, this first read throws, and the catch writes the
						// four name columns as empty quoted fields.
						r = r + q + DoubleQuotes(contact.NameInfo.GivenName) + q + p;
						r = r + q + DoubleQuotes(contact.NameInfo.MiddleName) + q + p;
						r = r + q + DoubleQuotes(contact.NameInfo.Surname) + q + p;
						r = r + q + DoubleQuotes(contact.NameInfo.Nickname) + q + p;
					}
					catch
					{
						r = r + q + q + p;
						r = r + q + q + p;
						r = r + q + q + p;
						r = r + q + q + p;
					}
					try
					{
						// A null Email1 object throws when its EmailAddress is read, so the catch
						// writes one empty field in its place.
						r = r + q + DoubleQuotes(contact.ElectronicAddresses.Email1.EmailAddress) + q + p;
					}
					catch
					{
						r = r + q + q + p;
					}
					try
					{
						// Columns that take no contact data are written as empty quoted fields,
						// which keeps each following value in its expected position.
						r = r + q + q + p;
					}
					catch
					{
						r = r + q + q + p;
					}
					try
					{
						r = r + q + q + p;
					}
					catch
					{
						r = r + q + q + p;
					}
					try
					{
						r = r + q + q + p;
					}
					catch
					{
						r = r + q + q + p;
					}
					try
					{
						// Each phone number has its own try, so a failure here does not blank the
						// neighbouring phone columns.
						r = r + q + DoubleQuotes(contact.Telephones.HomeTelephoneNumber) + q + p;
					}
					catch
					{
						r = r + q + q + p;
					}
					try
					{
						r = r + q + DoubleQuotes(contact.Telephones.BusinessTelephoneNumber) + q + p;
					}
					catch
					{
						r = r + q + q + p;
					}
					try
					{
						r = r + q + DoubleQuotes(contact.ElectronicAddresses.BusinessFax.FaxNumber) + q + p;
					}
					catch
					{
						r = r + q + q + p;
					}
					try
					{
						r = r + q + DoubleQuotes(contact.Telephones.MobileTelephoneNumber) + q + p;
					}
					catch
					{
						r = r + q + q + p;
					}
					try
					{
						r = r + q + DoubleQuotes(contact.Telephones.OtherTelephoneNumber) + q + p;
					}
					catch
					{
						r = r + q + q + p;
					}
					try
					{
						r = r + q + q + p;
					}
					catch
					{
						r = r + q + q + p;
					}
					try
					{
						// DefaultEmailAddress gets its own column, separate from Email1 to Email3.
						r = r + q + DoubleQuotes(contact.ElectronicAddresses.DefaultEmailAddress.EmailAddress) + q + p;
					}
					catch
					{
						r = r + q + q + p;
					}
					try
					{
						r = r + q + DoubleQuotes(contact.ElectronicAddresses.Email2.EmailAddress) + q + p;
					}
					catch
					{
						r = r + q + q + p;
					}
					try
					{
						r = r + q + DoubleQuotes(contact.ElectronicAddresses.Email3.EmailAddress) + q + p;
					}
					catch
					{
						r = r + q + q + p;
					}
					try
					{
						// Two empty quoted placeholders sit between the e-mail columns and title.
						r = r + q + q + p;
						r = r + q + q + p;
					}
					catch
					{
						r = r + q + q + p;
						r = r + q + q + p;
					}
					try
					{
						// Title comes before company name in this layout; in layout 1 the order is
						// reversed.
						r = r + q + DoubleQuotes(contact.ProfessionalInfo.Title) + q + p;
						r = r + q + DoubleQuotes(contact.ProfessionalInfo.CompanyName) + q + p;
					}
					catch
					{
						r = r + q + q + p;
						r = r + q + q + p;
					}
					try
					{
						// The five work address columns run address, city, state or province,
						// postal code, country; a null WorkAddress blanks all five through the
						// catch.
						r = r + q + DoubleQuotes(contact.PhysicalAddresses.WorkAddress.Address) + q + p;
						r = r + q + DoubleQuotes(contact.PhysicalAddresses.WorkAddress.City) + q + p;
						r = r + q + DoubleQuotes(contact.PhysicalAddresses.WorkAddress.StateOrProvince) + q + p;
						r = r + q + DoubleQuotes(contact.PhysicalAddresses.WorkAddress.PostalCode) + q + p;
						r = r + q + DoubleQuotes(contact.PhysicalAddresses.WorkAddress.Country) + q + p;
					}
					catch
					{
						r = r + q + q + p;
						r = r + q + q + p;
						r = r + q + q + p;
						r = r + q + q + p;
						r = r + q + q + p;
					}
					try
					{
						// The home address uses the same five-column order as the work address
						// above.
						r = r + q + DoubleQuotes(contact.PhysicalAddresses.HomeAddress.Address) + q + p;
						r = r + q + DoubleQuotes(contact.PhysicalAddresses.HomeAddress.City) + q + p;
						r = r + q + DoubleQuotes(contact.PhysicalAddresses.HomeAddress.StateOrProvince) + q + p;
						r = r + q + DoubleQuotes(contact.PhysicalAddresses.HomeAddress.PostalCode) + q + p;
						r = r + q + DoubleQuotes(contact.PhysicalAddresses.HomeAddress.Country) + q + p;
					}
					catch
					{
						r = r + q + q + p;
						r = r + q + q + p;
						r = r + q + q + p;
						r = r + q + q + p;
						r = r + q + q + p;
					}
					// Two more empty quoted fields close the data columns. The 21 bare commas
					// after them each add an empty unquoted field, which pads the row to this
					// layout's width.
					r = r + q + q + p;
					r = r + q + q + p;
					r = r + p;
					r = r + p;
					r = r + p;
					r = r + p;
					r = r + p;
					r = r + p;
					r = r + p;
					r = r + p;
					r = r + p;
					r = r + p;
					r = r + p;
					r = r + p;
					r = r + p;
					r = r + p;
					r = r + p;
					r = r + p;
					r = r + p;
					r = r + p;
					r = r + p;
					r = r + p;
					r = r + p;
				}
				else
				{
					// Layout 3 writes 29 fields, the last of them notes.
					if (format == 3)
					{
						try
						{
							// Here surname comes before middle name, and the display name is
							// included as well.
							r = r + q + DoubleQuotes(contact.NameInfo.GivenName) + q + p;
							r = r + q + DoubleQuotes(contact.NameInfo.Surname) + q + p;
							r = r + q + DoubleQuotes(contact.NameInfo.MiddleName) + q + p;
							r = r + q + DoubleQuotes(contact.NameInfo.DisplayName) + q + p;
							r = r + q + DoubleQuotes(contact.NameInfo.Nickname) + q + p;
						}
						catch
						{
							r = r + q + q + p;
							r = r + q + q + p;
							r = r + q + q + p;
							r = r + q + q + p;
							r = r + q + q + p;
						}
						try
						{
							r = r + q + DoubleQuotes(contact.ElectronicAddresses.Email1.EmailAddress) + q + p;
						}
						catch
						{
							r = r + q + q + p;
						}
						try
						{
							// This layout reads Street where layouts 2 and 4 read Address, and it
							// puts postal code before state or province.
							r = r + q + DoubleQuotes(contact.PhysicalAddresses.HomeAddress.Street) + q + p;
							r = r + q + DoubleQuotes(contact.PhysicalAddresses.HomeAddress.City) + q + p;
							r = r + q + DoubleQuotes(contact.PhysicalAddresses.HomeAddress.PostalCode) + q + p;
							r = r + q + DoubleQuotes(contact.PhysicalAddresses.HomeAddress.StateOrProvince) + q + p;
							r = r + q + DoubleQuotes(contact.PhysicalAddresses.HomeAddress.Country) + q + p;
						}
						catch
						{
							r = r + q + q + p;
							r = r + q + q + p;
							r = r + q + q + p;
							r = r + q + q + p;
							r = r + q + q + p;
						}
						try
						{
							r = r + q + DoubleQuotes(contact.Telephones.HomeTelephoneNumber) + q + p;
						}
						catch
						{
							r = r + q + q + p;
						}
						try
						{
							// Layout 3 uses the home fax; the other layouts use the business fax.
							r = r + q + DoubleQuotes(contact.ElectronicAddresses.HomeFax.FaxNumber) + q + p;
						}
						catch
						{
							r = r + q + q + p;
						}
						try
						{
							r = r + q + DoubleQuotes(contact.Telephones.MobileTelephoneNumber) + q + p;
						}
						catch
						{
							r = r + q + q + p;
						}
						try
						{
							r = r + q + q + p;
						}
						catch
						{
							r = r + q + q + p;
						}
						try
						{
							// The work address uses the same Street-based order as the home
							// address in this layout.
							r = r + q + DoubleQuotes(contact.PhysicalAddresses.WorkAddress.Street) + q + p;
							r = r + q + DoubleQuotes(contact.PhysicalAddresses.WorkAddress.City) + q + p;
							r = r + q + DoubleQuotes(contact.PhysicalAddresses.WorkAddress.PostalCode) + q + p;
							r = r + q + DoubleQuotes(contact.PhysicalAddresses.WorkAddress.StateOrProvince) + q + p;
							r = r + q + DoubleQuotes(contact.PhysicalAddresses.WorkAddress.Country) + q + p;
						}
						catch
						{
							r = r + q + q + p;
							r = r + q + q + p;
							r = r + q + q + p;
							r = r + q + q + p;
							r = r + q + q + p;
						}
						try
						{
							r = r + q + q + p;
						}
						catch
						{
							r = r + q + q + p;
						}
						try
						{
							r = r + q + DoubleQuotes(contact.Telephones.BusinessTelephoneNumber) + q + p;
						}
						catch
						{
							r = r + q + q + p;
						}
						try
						{
							r = r + q + DoubleQuotes(contact.ElectronicAddresses.BusinessFax.FaxNumber) + q + p;
						}
						catch
						{
							r = r + q + q + p;
						}
						try
						{
							// Only layout 3 writes a pager number.
							r = r + q + DoubleQuotes(contact.Telephones.PagerTelephoneNumber) + q + p;
						}
						catch
						{
							r = r + q + q + p;
						}
						try
						{
							r = r + q + DoubleQuotes(contact.ProfessionalInfo.CompanyName) + q + p;
							r = r + q + DoubleQuotes(contact.ProfessionalInfo.Title) + q + p;
							r = r + q + DoubleQuotes(contact.ProfessionalInfo.DepartmentName) + q + p;
						}
						catch
						{
							r = r + q + q + p;
							r = r + q + q + p;
							r = r + q + q + p;
						}
						// A bare comma leaves one empty unquoted column between department and
						// notes.
						r = r + p;
						try
						{
							// Notes is the last column. Line breaks inside it stay within the
							// quotes, because DoubleQuotes only doubles quote characters.
							r = r + q + DoubleQuotes(contact.PersonalInfo.Notes) + q + p;
						}
						catch
						{
							r = r + q + q + p;
						}
					}
					else
					{
						// Layout 2 writes 33 fields, ending with notes.
						if (format == 2)
						{
							try
							{
								r = r + q + DoubleQuotes(contact.NameInfo.GivenName) + q + p;
								r = r + q + DoubleQuotes(contact.NameInfo.Surname) + q + p;
								r = r + q + DoubleQuotes(contact.NameInfo.DisplayName) + q + p;
								r = r + q + DoubleQuotes(contact.NameInfo.Nickname) + q + p;
							}
							catch
							{
								r = r + q + q + p;
								r = r + q + q + p;
								r = r + q + q + p;
								r = r + q + q + p;
							}
							try
							{
								r = r + q + DoubleQuotes(contact.ElectronicAddresses.Email1.EmailAddress) + q + p;
							}
							catch
							{
								r = r + q + q + p;
							}
							try
							{
								// Email2 follows Email1 directly, and one empty quoted column
								// comes after it.
								r = r + q + DoubleQuotes(contact.ElectronicAddresses.Email2.EmailAddress) + q + p;
							}
							catch
							{
								r = r + q + q + p;
							}
							try
							{
								r = r + q + q + p;
							}
							catch
							{
								r = r + q + q + p;
							}
							try
							{
								// Business and home phone share one try, so a null Telephones
								// blanks both columns.
								r = r + q + DoubleQuotes(contact.Telephones.BusinessTelephoneNumber) + q + p;
								r = r + q + DoubleQuotes(contact.Telephones.HomeTelephoneNumber) + q + p;
							}
							catch
							{
								r = r + q + q + p;
								r = r + q + q + p;
							}
							try
							{
								r = r + q + DoubleQuotes(contact.ElectronicAddresses.BusinessFax.FaxNumber) + q + p;
							}
							catch
							{
								r = r + q + q + p;
							}
							try
							{
								r = r + q + q + p;
							}
							catch
							{
								r = r + q + q + p;
							}
							try
							{
								r = r + q + DoubleQuotes(contact.Telephones.MobileTelephoneNumber) + q + p;
							}
							catch
							{
								r = r + q + q + p;
							}
							try
							{
								// Home address comes before work address here, each in the order
								// address, city, state, postal code, country.
								r = r + q + DoubleQuotes(contact.PhysicalAddresses.HomeAddress.Address) + q + p;
								r = r + q + DoubleQuotes(contact.PhysicalAddresses.HomeAddress.City) + q + p;
								r = r + q + DoubleQuotes(contact.PhysicalAddresses.HomeAddress.StateOrProvince) + q + p;
								r = r + q + DoubleQuotes(contact.PhysicalAddresses.HomeAddress.PostalCode) + q + p;
								r = r + q + DoubleQuotes(contact.PhysicalAddresses.HomeAddress.Country) + q + p;
							}
							catch
							{
								r = r + q + q + p;
								r = r + q + q + p;
								r = r + q + q + p;
								r = r + q + q + p;
								r = r + q + q + p;
							}
							try
							{
								r = r + q + DoubleQuotes(contact.PhysicalAddresses.WorkAddress.Address) + q + p;
								r = r + q + DoubleQuotes(contact.PhysicalAddresses.WorkAddress.City) + q + p;
								r = r + q + DoubleQuotes(contact.PhysicalAddresses.WorkAddress.StateOrProvince) + q + p;
								r = r + q + DoubleQuotes(contact.PhysicalAddresses.WorkAddress.PostalCode) + q + p;
								r = r + q + DoubleQuotes(contact.PhysicalAddresses.WorkAddress.Country) + q + p;
							}
							catch
							{
								r = r + q + q + p;
								r = r + q + q + p;
								r = r + q + q + p;
								r = r + q + q + p;
								r = r + q + q + p;
							}
							try
							{
								// The order here is title, department, company; layout 3 writes
								// company first.
								r = r + q + DoubleQuotes(contact.ProfessionalInfo.Title) + q + p;
								r = r + q + DoubleQuotes(contact.ProfessionalInfo.DepartmentName) + q + p;
								r = r + q + DoubleQuotes(contact.ProfessionalInfo.CompanyName) + q + p;
							}
							catch
							{
								r = r + q + q + p;
								r = r + q + q + p;
								r = r + q + q + p;
							}
							// Seven bare commas add seven empty unquoted columns before notes.
							r = r + p;
							r = r + p;
							r = r + p;
							r = r + p;
							r = r + p;
							r = r + p;
							r = r + p;
							try
							{
								r = r + q + DoubleQuotes(contact.PersonalInfo.Notes) + q + p;
							}
							catch
							{
								r = r + q + q + p;
							}
						}
						else
						{
							// Layout 1 writes 78 fields. Most are empty bare commas, and a few
							// hold fixed values instead of contact data.
							if (format == 1)
							{
								try
								{
									// The five name columns run prefix, given, middle, surname,
									// generation.
									r = r + q + DoubleQuotes(contact.NameInfo.DisplayNamePrefix) + q + p;
									r = r + q + DoubleQuotes(contact.NameInfo.GivenName) + q + p;
									r = r + q + DoubleQuotes(contact.NameInfo.MiddleName) + q + p;
									r = r + q + DoubleQuotes(contact.NameInfo.Surname) + q + p;
									r = r + q + DoubleQuotes(contact.NameInfo.Generation) + q + p;
								}
								catch
								{
									r = r + q + q + p;
									r = r + q + q + p;
									r = r + q + q + p;
									r = r + q + q + p;
									r = r + q + q + p;
								}
								try
								{
									r = r + q + DoubleQuotes(contact.ProfessionalInfo.CompanyName) + q + p;
									r = r + q + DoubleQuotes(contact.ProfessionalInfo.DepartmentName) + q + p;
									r = r + q + DoubleQuotes(contact.ProfessionalInfo.Title) + q + p;
								}
								catch
								{
									r = r + q + q + p;
									r = r + q + q + p;
									r = r + q + q + p;
								}
								try
								{
									// Work street has a try of its own, so the two bare commas
									// after it are written even when WorkAddress is null.
									r = r + q + DoubleQuotes(contact.PhysicalAddresses.WorkAddress.Street) + q + p;
								}
								catch
								{
									r = r + q + q + p;
								}
								// Two empty unquoted columns sit between street and city.
								r = r + p;
								r = r + p;
								try
								{
									r = r + q + DoubleQuotes(contact.PhysicalAddresses.WorkAddress.City) + q + p;
									r = r + q + DoubleQuotes(contact.PhysicalAddresses.WorkAddress.StateOrProvince) + q + p;
									r = r + q + DoubleQuotes(contact.PhysicalAddresses.WorkAddress.PostalCode) + q + p;
									r = r + q + DoubleQuotes(contact.PhysicalAddresses.WorkAddress.Country) + q + p;
								}
								catch
								{
									r = r + q + q + p;
									r = r + q + q + p;
									r = r + q + q + p;
									r = r + q + q + p;
								}
								try
								{
									r = r + q + DoubleQuotes(contact.PhysicalAddresses.HomeAddress.Street) + q + p;
								}
								catch
								{
									r = r + q + q + p;
								}
								// The two empty columns after the home street mirror the two after
								// the work street.
								r = r + p;
								r = r + p;
								try
								{
									r = r + q + DoubleQuotes(contact.PhysicalAddresses.HomeAddress.City) + q + p;
									r = r + q + DoubleQuotes(contact.PhysicalAddresses.HomeAddress.StateOrProvince) + q + p;
									r = r + q + DoubleQuotes(contact.PhysicalAddresses.HomeAddress.PostalCode) + q + p;
									r = r + q + DoubleQuotes(contact.PhysicalAddresses.HomeAddress.Country) + q + p;
								}
								catch
								{
									r = r + q + q + p;
									r = r + q + q + p;
									r = r + q + q + p;
									r = r + q + q + p;
								}
								// Eight empty columns come before the business fax.
								r = r + p;
								r = r + p;
								r = r + p;
								r = r + p;
								r = r + p;
								r = r + p;
								r = r + p;
								r = r + p;
								try
								{
									r = r + q + DoubleQuotes(contact.ElectronicAddresses.BusinessFax.FaxNumber) + q + p;
								}
								catch
								{
									r = r + q + q + p;
								}
								try
								{
									r = r + q + DoubleQuotes(contact.Telephones.BusinessTelephoneNumber) + q + p;
								}
								catch
								{
									r = r + q + q + p;
								}
								// Five empty columns sit between business phone and home phone.
								r = r + p;
								r = r + p;
								r = r + p;
								r = r + p;
								r = r + p;
								try
								{
									r = r + q + DoubleQuotes(contact.Telephones.HomeTelephoneNumber) + q + p;
								}
								catch
								{
									r = r + q + q + p;
								}
								// Two empty columns sit between home phone and mobile.
								r = r + p;
								r = r + p;
								try
								{
									r = r + q + DoubleQuotes(contact.Telephones.MobileTelephoneNumber) + q + p;
								}
								catch
								{
									r = r + q + q + p;
								}
								r = r + p;
								r = r + p;
								r = r + p;
								r = r + p;
								r = r + p;
								r = r + p;
								r = r + p;
								// These three fixed fields come from StringDecoder.Decode, not
								// from the contact, and skip DoubleQuotes. Decode is called
								// outside any inner try, so an exception here goes to the outer
								// catch and the row is cut short.
								r = r + q + StringDecoder.Decode(20677) + q + p;
								r = r + q + StringDecoder.Decode(20676) + q + p;
								r = r + p;
								r = r + p;
								r = r + q + StringDecoder.Decode(20676) + q + p;
								r = r + p;
								r = r + p;
								r = r + p;
								r = r + p;
								try
								{
									r = r + q + DoubleQuotes(contact.ElectronicAddresses.Email1.EmailAddress) + q + p;
								}
								catch
								{
									r = r + q + q + p;
								}
								// Two more fixed StringDecoder values follow the Email1 column.
								r = r + q + StringDecoder.Decode(20689) + q + p;
								r = r + q + StringDecoder.Decode(20724) + q + p;
								r = r + p;
								r = r + p;
								r = r + p;
								r = r + p;
								r = r + p;
								r = r + p;
								try
								{
									// Gender is concatenated directly, as its string form, without
									// DoubleQuotes.
									r = r + q + contact.PersonalInfo.Gender + q + p;
								}
								catch
								{
									r = r + q + q + p;
								}
								// Ten empty columns separate gender from notes.
								r = r + p;
								r = r + p;
								r = r + p;
								r = r + p;
								r = r + p;
								r = r + p;
								r = r + p;
								r = r + p;
								r = r + p;
								r = r + p;
								try
								{
									// Notes closes the layout-1 row as its 78th field.
									r = r + q + DoubleQuotes(contact.PersonalInfo.Notes) + q + p;
								}
								catch
								{
									r = r + q + q + p;
								}
							}
						}
					}
				}

			}
			catch
			{
				// Returns whatever fields were appended before the exception, so the row can be
				// shorter than its layout.
				return r;
			}

			return r;

		}

		/// <summary>
		/// The text with each double quote doubled, as a quoted CSV field needs; null stays null.
		/// </summary>
		private static string DoubleQuotes(string value)
		{
			// Example: the value a"b becomes a""b and is written as "a""b", so a CSV reader sees
			// one literal quote and the field does not end early.
			return value == null ? null : value.Replace("\"", "\"\"");
		}
		}
	}
