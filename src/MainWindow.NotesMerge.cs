/*
 * Merges several source files into one Latin-1 output file, recording where each wrapped record
 * starts and a length figure for it in entryOffsets and checkedIndexes. ConvertSources takes its
 * sources either from folderNames or, when that list is empty, from the note file inside each
 * top-level *.nsf subfolder of folderPath. Every source is either copied raw (.nsf files) or
 * wrapped between markers after an optional form-name rewrite; in folder mode, referenced images
 * are also copied into an imagesTemp folder. All failures go through WriteLog, which appends to
 * debug.txt in exportDirectory, while IsUnderPath gates each image copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace PSTConverterWizard
{
	public partial class MainWindow : Form
	{
		/// <summary>
		/// Appends msg plus a newline to debug.txt in exportDirectory, creating the file on first
		/// use. Every exception is swallowed, so a logging failure never reaches the caller.
		/// </summary>
		private void WriteLog(string msg)
		{
			try
			{
				StreamWriter sw;
				FileStream fs = null;
				string logFilePath = exportDirectory + "\\debug.txt";
				FileInfo fi = new FileInfo(logFilePath);
				// Both branches leave the stream at the end of the file: Create starts an empty
				// file and Append opens an existing one at its end.
				if (!fi.Exists)
				{
					fs = fi.Create();
				}
				else
				{
					fs = new FileStream(logFilePath, FileMode.Append);
				}
				sw = new StreamWriter(fs);
				sw.WriteLine(msg);
				// Closing the writer also closes fs, so no handle stays open between calls.
				sw.Close();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Both paths are resolved to absolute form before the case-insensitive prefix test, so
		/// ".." segments are collapsed first. For example, base C:\out\files\ and path
		/// C:\out\files\..\x.png resolve to C:\out\x.png, which gives false. An unparsable path
		/// also gives false.
		/// </summary>
		private static bool IsUnderPath(string basePath, string path)
		{
			try
			{
				string fullBase = Path.GetFullPath(basePath);
				string fullPath = Path.GetFullPath(path);
				return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Merges sources into mergedNsfPath. Every failure is written to the log, and then false is
		/// returned. If folderPath is an existing file, nothing is written. If folderNames has
		/// entries, those files are merged. Otherwise each top-level subfolder matching *.nsf is
		/// scanned for its 00000001 note file. Bytes are read and written as Latin-1, one char a
		/// byte, so any text is copied as it is and char counts are byte offsets.
		/// </summary>
		private bool ConvertSources(string mergedNsfPath, string folderPath)
		{
			// Starts true and is only ever set to false by a catch, so one failed source is logged
			// and the remaining sources are still processed.
			bool succeeded = true;
			try
			{
				// FileMode.Create truncates any existing output, so a run that writes nothing
				// leaves an empty file.
				FileStream mergeFileStream = new FileStream(mergedNsfPath, FileMode.Create, FileAccess.Write, FileShare.None);
				StreamWriter outFile = new StreamWriter(mergeFileStream, System.Text.Encoding.GetEncoding(28591));
				bool folderExists = true;
				bool isDirectory = false;
				FileAttributes attr = (FileAttributes)0;
				try
				{
					// A missing or unreadable folderPath throws here. That sends control to the
					// folderNames branch, or to the directory scan, which then throws and is
					// logged by the catch near the end.
					attr = File.GetAttributes(folderPath);
				}
				catch
				{
					folderExists = false;
				}
				try
				{
					if (folderExists)
					{
						// Flag names are joined by commas, as in "ReadOnly, Directory", so the
						// substring test detects the Directory bit even when other attributes are
						// set.
						if (attr.ToString().IndexOf("Directory") != -1 || attr == FileAttributes.Directory)
						{
							isDirectory = true;
						}
					}
				}
				catch
				{
				}
				try
				{
					if (folderExists && !isDirectory)
					{
					}
					else if (folderNames.Count > 0)
					{
						// Running count of chars written, which equals the byte offset in the
						// output, and supplies each record's entryOffsets value.
						long position = 0L;
						for (int outerIndex = 0; outerIndex < folderNames.Count; outerIndex++)
						{
							try
							{
								// A cancel keeps the records already written, closes the output
								// normally and leaves succeeded unchanged.
								if (cancelRequested)
								{
									break;
								}
								string progressMsg = "Processing Log File " + (outerIndex + 1);
								SetMessageText(progressMsg, true);
								string thisNsfPath = folderNames[outerIndex];
								if (thisNsfPath.LastIndexOf('\\') != -1)
								{
									int lastIndex = thisNsfPath.LastIndexOf('.');
									string fileExtension = thisNsfPath;
									// For C:\a\b.nsf the extension is ".nsf". The comparison is
									// case-sensitive, so ".NSF" takes the wrapped-record path.
									fileExtension = lastIndex == -1 ? string.Empty : fileExtension.Remove(0, lastIndex);
									if (fileExtension == ".nsf" && File.Exists(thisNsfPath))
									{
										// A source ending in .nsf is copied whole to the end of
										// the output, and position counts its bytes, so later
										// records follow it. No offset or length is recorded for
										// this source.
										outFile.Flush();
										// The writer is flushed first so its buffered text reaches
										// mergeFileStream ahead of the raw bytes; without the
										// flush, the copied file would land before earlier
										// records.
										using (FileStream nsfStream = File.OpenRead(thisNsfPath))
										{
											nsfStream.CopyTo(mergeFileStream);
											position += nsfStream.Length;
										}
										continue;
									}
								}
								// Non-.nsf sources land here, and so does a missing .nsf, whose
								// open throws and is logged by the outer catch.
								using (FileStream inFileStream = System.IO.File.OpenRead(thisNsfPath))
								{
									using (BinaryReader reader = new BinaryReader(inFileStream, System.Text.Encoding.GetEncoding(28591)))
									{
										try
										{
											long inFileStreamLength = inFileStream.Length;
											// The 1000 extra chars leave room for the form-name
											// rewrite. They are cut off on the path that rewrites
											// the form; an unpatched record is cut back to its
											// length before it is written.
											char[] charArray = new char[inFileStreamLength + 1000L];
											reader.Read(charArray, 0, (int)inFileStreamLength);
											string inputData = new string(charArray);
											char[] chars = new char[1000];
											chars[0] = '\0';
											// Only records longer than 10 chars that contain a
											// case-sensitive "Form\0" are rewritten.
											if (inFileStreamLength > 10L && inputData.IndexOf("Form\0", 0) != -1)
											{
												int formEnd = 0;
												int tmp = 0;
												bool bStart = false;
												bool bEnd = false;
												// Finds the last "--" that starts at or before
												// length-3, then walks back from there to the
												// nearest CRLF.
												for (int j = (int)inFileStreamLength - 3; j >= 0; j--)
												{
													if (charArray[j] == '-' && charArray[j + 1] == '-')
													{
														formEnd = j;
														bStart = true;
														break;
													}
												}
												if (bStart)
												{
													for (int j = formEnd; j >= 0; j--)
													{
														if (charArray[j] == '\r' && charArray[j + 1] == '\n')
														{
															tmp = j;
															bEnd = true;
															break;
														}
													}
													// The name runs from 4 chars after the CR up to the
													// "--". For example, tmp=100 and formEnd=120 copy
													// chars 104..119, 16 chars. Only lengths from 1 to
													// 999 are taken.
													if (bStart && bEnd && formEnd - tmp - 4 < 1000 && formEnd - tmp - 4 > 0)
													{
														Array.Copy(charArray, tmp + 4, chars, 0, formEnd - tmp - 4);
														chars[formEnd - tmp - 4] = '\0';
														// Trimming to the exact length keeps trailing NULs
														// out of new string(chars).
														Array.Resize(ref chars, formEnd - tmp - 4);
													}
													// chars[0] is still '\0' when no name was taken, and
													// the rewrite is then skipped.
													if (chars[0] != 0)
													{
														inputData = new string(charArray);
														int formIndex = inputData.IndexOf("Form\0", 0, StringComparison.OrdinalIgnoreCase);
														if (formIndex > 0)
														{
															// Skips past "Form\0" and the 4 chars after it. The
															// rest of that line, up to the next CR, is removed,
															// and the "Form\0" found is replaced by the
															// extracted name.
															formIndex += 9;
															int lfendPosition = inputData.IndexOf('\r', formIndex);
															if (lfendPosition != -1)
															{
																// The name is wrapped in quotes unless it already
																// starts with one. The name ABC gives
																// "Form=\0\"ABC\"".
																string insertClassString = "Form=\0";
																bool addedQuote = false;
																if (chars[0] != '"')
																{
																	addedQuote = true;
																	insertClassString += '"';
																}
																insertClassString += new string(chars);
																if (addedQuote)
																{
																	insertClassString += "\"";
																}
																// The tail after formIndex is cut first, so the
																// earlier index formIndex-9 is unchanged for the
																// swap of the 5-char "Form\0".
																inputData = inputData.Remove(formIndex, lfendPosition - formIndex);
																inputData = inputData.Remove(formIndex - 9, 5).Insert(formIndex - 9, insertClassString);
																// Every edit lies before the padding, so the last
																// 1000 chars are still the padding being dropped.
																inputData = inputData.Remove(inputData.Length - 1000, 1000);
																charArray = inputData.ToCharArray();
																// The length is updated so the resize below keeps
																// the whole edited record.
																inFileStreamLength = inputData.Length;
															}
														}
													}
												}
											}
											Array.Resize(ref charArray, (int)inFileStreamLength);
											// Holds the offset of the start marker. Raw .nsf
											// copies add no entry, so these lists index wrapped
											// records only.
											entryOffsets.Add((int)position);
											// 43 is the 23-char start marker plus one 20-char end
											// marker. A 100-char record stores 147, while position
											// advances by 163 for its block.
											checkedIndexes.Add((int)inFileStreamLength + 43 + 2 + 2);
											string dataMarker = "FILE_START_IDENTIFIER__";
											string endFileMarker = "__END_IDENTIFIER\r\n\r\n";
											// Block layout: start marker, end marker, record, end
											// marker. position grows by each part so it stays
											// equal to bytes written.
											outFile.Write(dataMarker);
											position += dataMarker.Length;
											outFile.Write(endFileMarker);
											position += endFileMarker.Length;
											outFile.Write(charArray);
											position += charArray.Length;
											outFile.Write(endFileMarker);
											position += endFileMarker.Length;
											charArray = null;
										}
										catch (Exception ex)
										{
											WriteLog(ex.Message);
											succeeded = false;
										}
									}
								}
							}
							catch (Exception ex)
							{
								WriteLog(ex.Message);
								succeeded = false;
							}
						}
					}
					else
					{
						long position = 0L;
						int outerIndex = 0;
						// The pattern matches folder names, not files, and only one level deep.
						string[] folders = Directory.GetDirectories(folderPath, "*.nsf", SearchOption.TopDirectoryOnly);
						for (int i = 0; i < folders.Length; i++)
						{
							if (cancelRequested)
							{
								break;
							}
							string concatenatedPath = folders[i] + "\\00000001";
							string displayPath = folders[i];
							// The last path segment, used below to find that folder's files
							// directory.
							if (displayPath.LastIndexOf('\\') != -1)
							{
								int lastIndex = displayPath.LastIndexOf('\\');
								displayPath = displayPath.Substring(lastIndex + 1);
							}
							// Folders without the note file are skipped without a log entry, and
							// outerIndex counts only the folders processed.
							if (File.Exists(concatenatedPath))
							{
								try
								{
									outerIndex++;
									string progressMsg = "Processing Note " + outerIndex;
									SetMessageText(progressMsg, true);
									string thisNsfPath = concatenatedPath;
									if (thisNsfPath.LastIndexOf('\\') != -1)
									{
										int lastIndex = thisNsfPath.LastIndexOf('.');
										string fileExtension = thisNsfPath;
										// For C:\a\x.nsf\00000001 the last dot lies in the folder
										// name, so the extension is ".nsf\00000001" and the note
										// takes the wrapped-record path.
										fileExtension = fileExtension.Remove(0, lastIndex);
										if (fileExtension == ".nsf" && File.Exists(thisNsfPath))
										{
											outFile.Flush();
											using (FileStream nsfStream = File.OpenRead(thisNsfPath))
											{
												nsfStream.CopyTo(mergeFileStream);
												position += nsfStream.Length;
											}
											continue;
										}
									}
									using (FileStream inFileStream = System.IO.File.OpenRead(thisNsfPath))
									{
										using (BinaryReader reader = new BinaryReader(inFileStream, System.Text.Encoding.GetEncoding(28591)))
										{
											try
											{
												long inFileStreamLength = inFileStream.Length;
												char[] charArray = new char[inFileStreamLength + 1000L];
												reader.Read(charArray, 0, (int)inFileStreamLength);
												string inputData = new string(charArray);
												char[] chars = new char[1000];
												chars[0] = '\0';
												// Same form-name rewrite as in the folderNames
												// branch.
												if (inFileStreamLength > 10L && inputData.IndexOf("Form\0", 0) != -1)
												{
													int formEnd = 0;
													int tmp = 0;
													bool bStart = false;
													bool bEnd = false;
													for (int j = (int)inFileStreamLength - 3; j >= 0; j--)
													{
														if (charArray[j] == '-' && charArray[j + 1] == '-')
														{
															formEnd = j;
															bStart = true;
															break;
														}
													}
													if (bStart)
													{
														for (int j = formEnd; j >= 0; j--)
														{
															if (charArray[j] == '\r' && charArray[j + 1] == '\n')
															{
																tmp = j;
																bEnd = true;
																break;
															}
														}
														if (bStart && bEnd && formEnd - tmp - 4 < 1000 && formEnd - tmp - 4 > 0)
														{
															Array.Copy(charArray, tmp + 4, chars, 0, formEnd - tmp - 4);
															chars[formEnd - tmp - 4] = '\0';
															Array.Resize(ref chars, formEnd - tmp - 4);
														}
														if (chars[0] != 0)
														{
															inputData = new string(charArray);
															int formIndex = inputData.IndexOf("Form\0", 0, StringComparison.OrdinalIgnoreCase);
															if (formIndex > 0)
															{
																formIndex += 9;
																int lfendPosition = inputData.IndexOf('\r', formIndex);
																if (lfendPosition != -1)
																{
																	string insertClassString = "Form=\0";
																	bool addedQuote = false;
																	if (chars[0] != '"')
																	{
																		addedQuote = true;
																		insertClassString += '"';
																	}
																	insertClassString += new string(chars);
																	if (addedQuote)
																	{
																		insertClassString += "\"";
																	}
																	inputData = inputData.Remove(formIndex, lfendPosition - formIndex);
																	inputData = inputData.Remove(formIndex - 9, 5).Insert(formIndex - 9, insertClassString);
																	inputData = inputData.Remove(inputData.Length - 1000, 1000);
																	charArray = inputData.ToCharArray();
																	inFileStreamLength = inputData.Length;
																}
															}
														}
													}
												}
												// Any exception in the image pass is ignored.
												// charArray is replaced only after the loop, so a
												// failure writes the record unchanged, while images
												// already copied stay.
												try
												{
													if (inFileStreamLength > 10L && inputData.IndexOf("ImgDataPath", 0) != -1)
													{
														// The record as it stands, without the read padding.
														inputData = new string(charArray, 0, (int)inFileStreamLength);
														int ImagesIndex = 0;
														while (true)
														{
															// For each ",&quot;" match, 34 chars are removed
															// from that point. The text up to ".png" is then
															// taken as the image name and also removed, so the
															// next search resumes at the same index.
															int cIndex = inputData.IndexOf(",&quot;", ImagesIndex);
															if (cIndex == -1)
															{
																break;
															}
															inputData = inputData.Remove(cIndex, 34);
															// Without ".png" the loop stops, and the 34 chars
															// already removed stay removed.
															int endImgIndex = inputData.IndexOf(".png", cIndex);
															if (endImgIndex == -1)
															{
																break;
															}
															// The name stops before ".png", which stays in the
															// record, and the source file is looked up under the
															// name exactly as taken.
															string imgName = inputData.Substring(cIndex, endImgIndex - cIndex);
															inputData = inputData.Remove(cIndex, imgName.Length);
															string srcImagesFolder = folderPath + "\\" + displayPath + "\\files\\";
															string expectedSrcImagePath = srcImagesFolder + imgName;
															// Copies only when the resolved path stays inside
															// that note's files folder and the file exists.
															if (IsUnderPath(srcImagesFolder, expectedSrcImagePath) && File.Exists(expectedSrcImagePath))
															{
																int lastBackSlash = mergedNsfPath.LastIndexOf('\\');
																// imagesTemp is created beside the merged file; with
																// no backslash in mergedNsfPath the prefix is empty
																// and the folder is relative.
																string newImagePath = mergedNsfPath.Substring(0, lastBackSlash + 1);
																newImagePath += "imagesTemp";
																string imagesTempBase = newImagePath;
																if (!Directory.Exists(newImagePath))
																{
																	Directory.CreateDirectory(newImagePath);
																}
																newImagePath += "\\" + imgName;
																if (IsUnderPath(imagesTempBase, newImagePath))
																{
																	// Overwrite is on, so a later note's image with the
																	// same name replaces an earlier copy.
																	File.Copy(expectedSrcImagePath, newImagePath, true);
																}
															}
														}
														// The record is written without the removed references.
														charArray = inputData.ToCharArray();
														inFileStreamLength = charArray.Length;
													}
												}
												catch
												{
												}
												Array.Resize(ref charArray, (int)inFileStreamLength);
												entryOffsets.Add((int)position);
												checkedIndexes.Add((int)inFileStreamLength + 43 + 2 + 2);
												string dataMarker = "FILE_START_IDENTIFIER__";
												string endFileMarker = "__END_IDENTIFIER\r\n\r\n";
												outFile.Write(dataMarker);
												position += dataMarker.Length;
												outFile.Write(endFileMarker);
												position += endFileMarker.Length;
												outFile.Write(charArray);
												position += charArray.Length;
												outFile.Write(endFileMarker);
												position += endFileMarker.Length;
												charArray = null;
											}
											catch (Exception ex)
											{
												WriteLog(ex.Message);
												succeeded = false;
											}
										}
									}
								}
								catch (Exception ex)
								{
									WriteLog(ex.Message);
									succeeded = false;
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					// Catches failures outside the per-source handlers, such as GetDirectories on
					// a missing folder.
					WriteLog(ex.Message);
					succeeded = false;
				}
				// Closes the writer and the output file.
				outFile.Close();
				mergeFileStream.Close();
			}
			catch (Exception ex)
			{
				// Reached when the output file or its writer cannot be created, or a close fails.
				WriteLog(ex.Message);
				succeeded = false;
			}
			return succeeded;
		}
	}
}
