/*
 * Reads and writes key=value settings grouped under [section] headers in one text file, holding
 * the file open for the object's lifetime through a single FileStream and StreamReader. Every read
 * rewinds the shared reader to the start and scans line by line, so nothing is cached and each
 * lookup walks the file. Every write copies the file line by line into a temp file with the change
 * applied, closes both streams, hands the temp file to FileFuncs.Move under the original name and
 * reopens it through OpenReadFile. If the file can only be opened for reading, saves and deletes
 * do nothing and IsReadOnly reports true.
 */
using System;
using System.IO;
using System.Security;
using System.Collections;
using System.Text.RegularExpressions;
using Braverel.SysUtils;

namespace GarlaTix.INIFile
{
	/// <summary>
	/// Dispose must be called to release the file handle; with FileShare.None no other process can
	/// open the file until then.
	/// </summary>
	public class INIFileWrangler : IDisposable
	{
		private FileStream _stream;
		private StreamReader _reader;
		private bool _disposed = false;
		private string _nameOfFile;
		/// <summary>
		/// Chosen once in the constructor and reused on every reopen after a save or delete.
		/// </summary>
		private FileShare _shareMode;
		/// <summary>
		/// True only while ReadOrInitInt or ReadOrInitBool is running, so ReadInt and ReadBool
		/// write a missing value back only when reached through those wrappers.
		/// </summary>
		private bool _writeDefaultNonExistentSetting = false;
		/// <summary>
		/// Once set it is never cleared, since OpenReadFile is called again only from the save and
		/// delete paths, which do nothing while this is true.
		/// </summary>
		private bool _readOnly = false;
		/// <summary>
		/// Anchored to the start of the line, so only a header line is listed. Names with other
		/// characters, such as spaces, are not.
		/// </summary>
		private Regex _sectionCheck = new Regex(@"^\[([A-Za-z0-9-_]+)\]");

		public INIFileWrangler(string filename_, bool share_)
		{
			_nameOfFile = filename_;

			if(share_)
				_shareMode = FileShare.ReadWrite;
			else
				_shareMode = FileShare.None;

			OpenReadFile();
		}

		~INIFileWrangler()
		{
			Dispose(false);
		}

		private void OpenReadFile()
		{
			try
			{
				// OpenOrCreate creates an empty file when none exists, so a writable location
				// always ends up with a file.
				_stream = new FileStream(_nameOfFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, _shareMode);		
			}
			catch (UnauthorizedAccessException)
			{
				// file is readonly - flag it
				_readOnly = true;
			}
			catch (IOException)
			{
				// Assume for any other reason we are not here to write...
				_readOnly = true;
			}

			// The fallback opens for reading only; if that fails too, _stream and _reader stay
			// null and the read methods return null or empty lists.
			if (_readOnly)
			{
				try
				{
					_stream = new FileStream(_nameOfFile, FileMode.Open, FileAccess.Read, _shareMode);
				}
				catch (FileNotFoundException) { _stream = null; }
				catch (IOException) { _stream = null; }
			}

			if (_stream != null)
				_reader = new StreamReader(_stream);
		}

		/// <summary>
		/// Called with false from the finalizer, when the reader and stream may already have been
		/// finalized, so only the true path disposes them.
		/// </summary>
		private void Dispose(bool disposing_)
		{
			if (!_disposed)
			{
				if (disposing_)
				{
					if (_reader != null)
						_reader.Dispose();

					if (_stream != null)
						_stream.Dispose();
				}
			}

			_disposed = true;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public int ReadInt(string section_, string setting_, int defaultValue_)
		{
			string returnVal;
			int returnInt;

			// Case-insensitive lookup. A present but unparsable value such as "abc" returns the
			// default and is not overwritten, unlike a missing one.
			returnVal = ReadSetting(section_, setting_, false);

			if (returnVal == null)
			{
				if(_writeDefaultNonExistentSetting)
					SaveSetting(section_, setting_, defaultValue_.ToString(), false);

				return defaultValue_;
			}
			else
			{
				if(int.TryParse(returnVal, out returnInt))
					return returnInt;
				else
					return defaultValue_;
			}
		}

		public int ReadOrInitInt(string section_, string setting_, int defaultValue_)
		{
			int returnVal;

			_writeDefaultNonExistentSetting = true;
			returnVal = ReadInt(section_, setting_, defaultValue_);
			_writeDefaultNonExistentSetting = false;

			return returnVal;
		}

		public bool ReadBool(string section_, string setting_, bool defaultValue_)
		{
			string returnString;

			returnString = ReadSetting(section_, setting_, false);
			
			if (returnString == null)
			{
				if(_writeDefaultNonExistentSetting)
					SaveSetting(section_, setting_, defaultValue_ ? "1" : "0", false);

				return defaultValue_;
			}
			else
			{
				// Any stored value other than exactly "0" counts as true, so "1", "false" and an
				// empty value all give true.
				return (!returnString.Equals("0"));
			}
		}

		public bool ReadOrInitBool(string section_, string setting_, bool defaultValue_)
		{
			bool returnVal;

			_writeDefaultNonExistentSetting = true;
			returnVal = ReadBool(section_, setting_, defaultValue_);
			_writeDefaultNonExistentSetting = false;

			return returnVal;
		}

		public string ReadSetting(string section_, string setting_, string defaultValue_)
		{
			string returnVal;

			returnVal = ReadSetting(section_, setting_, false);

			if (returnVal != null)
				return returnVal;
			else
				return defaultValue_;

		}

		public string ReadOrInitSetting(string section_, string setting_, string defaultValue_)
		{
			string returnVal;

			// Unlike ReadOrInitInt this calls SaveSetting directly and needs no flag; a missing
			// section is created along with the key.
			returnVal = ReadSetting(section_, setting_, false);
			if (returnVal == null)
			{
				SaveSetting(section_, setting_, defaultValue_, false);
				return defaultValue_;
			}
			else
			{
				return returnVal;
			}
		}

		/// <summary>
		/// Returns the text after the first '=' of the first matching line in the first matching
		/// section, or null when there is no readable file, the section is absent, or another
		/// header starts before the key is found. For "url=a=b" it returns "a=b".
		/// </summary>
		public string ReadSetting(string section_, string setting_, bool caseSensitive_)
		{
			StringComparison strCompare;
			string currentLine;
			string[] retVal;
			bool inSection;

			if (caseSensitive_)
				strCompare = StringComparison.CurrentCulture;
			else
				strCompare = StringComparison.CurrentCultureIgnoreCase;

			if (_reader == null)
				return null;

			// Moving the base stream alone would leave stale text in the reader's buffer, so the
			// buffer is discarded too; every scan does both.
			_reader.BaseStream.Position = 0;
			_reader.DiscardBufferedData();

			currentLine = _reader.ReadLine();
			inSection = false;
			
			while(currentLine != null)
			{
				if (inSection)
				{
					if (currentLine.StartsWith("["))
						return null;

					if (currentLine.StartsWith(setting_ + "=", strCompare) )
					{
						retVal = currentLine.Split(new char[] {'='}, 2);
						return retVal[1];
					}
				}
				else
				{
					// The whole line must equal the header, so "[Main] ;note" or trailing spaces
					// do not open the section here, though the write methods, which check only the
					// prefix, accept them.
					if( string.Equals(currentLine, "[" + section_ + "]", strCompare) )
						inSection = true;
				}

				currentLine = _reader.ReadLine();
			}

			return null;
		}

		/// <summary>
		/// Replaces the first key line in the section, inserts the key at the end of the section,
		/// or appends a new section holding the key at the end of the file.
		/// </summary>
		public void SaveSetting(string iniFileSection_, string newSetting_, string newValue_, bool caseSensitive_)
		{
			StringComparison strCompare;

			if (!_readOnly)
			{
				if (caseSensitive_)
					strCompare = StringComparison.CurrentCulture;
				else
					strCompare = StringComparison.CurrentCultureIgnoreCase;

				string lineFromFile;
				string newTempFile;
				FileStream tempFS;
				StreamWriter tempSW;

				_reader.BaseStream.Position = 0;
				_reader.DiscardBufferedData();

				lineFromFile = null;
				newTempFile = Path.GetTempFileName();
				tempFS = new FileStream(newTempFile, FileMode.Create);
				tempSW = new StreamWriter(tempFS);

				bool settingChanged = false;
				bool inSection = false;
				
				do
				{
					lineFromFile = _reader.ReadLine();

					if (lineFromFile == null)
					{
						// Reached the end of the file

						if (!inSection)
						{
							tempSW.WriteLine(); //Just to make things cleaner.
							tempSW.WriteLine("[" + iniFileSection_ + "]");
						}

						if (!settingChanged)
							tempSW.WriteLine(newSetting_ + "=" + newValue_);

						break;
					}

					//if this is a section header or a blank line
					if (lineFromFile.StartsWith("[") || lineFromFile == "" && inSection != false)
					{
						//we're no longer in the desired section
						if (inSection)
						{
							//if already changed the setting
							if (settingChanged)
								tempSW.WriteLine(lineFromFile);
							else
							{
								tempSW.WriteLine(newSetting_ + "=" + newValue_);
								settingChanged = true;
								tempSW.WriteLine(lineFromFile);
							}
						}
						else
						{

							// A prefix match, so "[A] ; note" counts as the section header.
							if (lineFromFile.StartsWith("[" + iniFileSection_ + "]", strCompare))
								inSection = true;
							else
								inSection = false;

							tempSW.WriteLine(lineFromFile);
						}
					}

					//else this is a line we are interested in changing
					else if (lineFromFile.StartsWith(newSetting_ + "=", strCompare) && inSection != false && settingChanged == false)
					{
						tempSW.WriteLine(newSetting_ + "=" + newValue_);
						settingChanged = true;
					}

					//just copy original line
					else
						tempSW.WriteLine(lineFromFile);

				}
				while (lineFromFile != null);

				//clean up
				_reader.Dispose();
				// The original's handle is released before FileFuncs.Move gets its name; _reader
				// stays null until OpenReadFile runs again below.
				_reader = null;
				_stream.Dispose();
				_stream = null;
				tempSW.Dispose();
				tempSW = null;
				tempFS.Dispose();
				tempFS = null;

				// And delete the previous one...
				FileFuncs.Move(newTempFile, _nameOfFile);

				// Re-open read file
				OpenReadFile();
			}
		}

		/// <summary>
		/// Removes every matching key line in the section, not just the first, and returns whether
		/// any were removed; the file is rewritten even when nothing matched.
		/// </summary>
		public bool DeleteSetting(string iniFileSection_, string settingToDelete_, bool caseSensitive_)
		{
			StringComparison strCompare;

			if (!_readOnly)
			{
				if (caseSensitive_)
					strCompare = StringComparison.CurrentCulture;
				else
					strCompare = StringComparison.CurrentCultureIgnoreCase;

				string lineFromFile;
				string newTempFile;
				FileStream tempFS;
				StreamWriter tempSW;
				bool settingDeleted = false;

				_reader.BaseStream.Position = 0;
				_reader.DiscardBufferedData();

				lineFromFile = null;
				newTempFile = Path.GetTempFileName();
				tempFS = new FileStream(newTempFile, FileMode.Create);
				tempSW = new StreamWriter(tempFS);

				bool inSection = false;

				do
				{
					lineFromFile = _reader.ReadLine();

					if (lineFromFile == null)
					{
						// Reached the end of the file
						break;
					}

					//if this is a section header
					if (lineFromFile.StartsWith("["))
					{
						//we're no longer in the desired section
						if (lineFromFile.StartsWith("[" + iniFileSection_ + "]", strCompare))
							inSection = true;
						else
							inSection = false;

						tempSW.WriteLine(lineFromFile);

					}
					//else this is a line we are interested in Deleting
					else if (lineFromFile.StartsWith(settingToDelete_ + "=", strCompare) && inSection != false)
					{
						settingDeleted = true;
					}
					//just copy original line
					else
						tempSW.WriteLine(lineFromFile);

				}
				while (lineFromFile != null);

				//clean up
				_reader.Dispose();
				_reader = null;
				_stream.Dispose();
				_stream = null;
				tempSW.Dispose();
				tempSW = null;
				tempFS.Dispose();
				tempFS = null;

				// And delete the previous one...
				FileFuncs.Move(newTempFile, _nameOfFile);

				// Re-open read file
				OpenReadFile();

				return settingDeleted;
			}
			else
				return false;
		}

		/// <summary>
		/// Lists every header matching _sectionCheck in file order, so a name that appears twice is
		/// listed twice. Text after the closing bracket is ignored: "[Main] ;x" gives "Main".
		/// </summary>
		public ArrayList ReadAllSectionNames()
		{
			ArrayList returnAL = new ArrayList();
			string fileLine;

			if (_reader == null)
				return returnAL;

			_reader.BaseStream.Position = 0;
			_reader.DiscardBufferedData();

			fileLine = _reader.ReadLine();
			if (fileLine == null)
				return returnAL;

			do
			{
				Match thisMatch = _sectionCheck.Match(fileLine);
				if (thisMatch.Success)
				{
					GroupCollection thisMatchDetails = thisMatch.Groups;
					returnAL.Add(thisMatchDetails[1].ToString());
				}
				fileLine = _reader.ReadLine();
			}
			while (fileLine != null);

			return returnAL;
		}
		
		/// <summary>
		/// Returns raw lines, blanks and comments included, from every section with this name,
		/// since each matching header switches collection back on.
		/// </summary>
		public ArrayList ReadAllSettingsInSection(string iniFileSection, bool caseSensitive)
		{
			StringComparison strCompare;
			ArrayList linesInSection = new ArrayList();
			string fileLine;
			bool inSection = false;

			if (caseSensitive)
				strCompare = StringComparison.CurrentCulture;
			else
				strCompare = StringComparison.CurrentCultureIgnoreCase;

			if (_reader == null)
				return linesInSection;

			_reader.BaseStream.Position = 0;
			_reader.DiscardBufferedData();

			fileLine = _reader.ReadLine();

			if (fileLine == null)
				return linesInSection;

			do
			{
				if (fileLine.StartsWith("["))
				{
					//we're no longer in the desired section
					if (fileLine.StartsWith("[" + iniFileSection + "]", strCompare))
						inSection = true;
					else
						inSection = false;
				}
				else if (inSection)
				{
					linesInSection.Add(fileLine);
				}

				fileLine = _reader.ReadLine();
			}
			while (fileLine != null);

			return linesInSection;
		}

		/// <summary>
		/// Fills ReadValue of each requested setting from one scan of the section, then saves the
		/// default for every item still null. Each such save is a full file rewrite, so three
		/// missing settings rewrite the file three times. An item whose ReadValue was already set
		/// before the call and is not found keeps that value and is not defaulted.
		/// </summary>
		public void ReadOrInitAllSettingsInSect(string iniFileSection_, ArrayList settingsOfInterest_, bool caseSensitive_)
		{
			ArrayList linesInSection;
			INIFileSetting currentSetting;
			string newValue;
			string[] splitIniLine;
			StringComparison strCompare;

			linesInSection = ReadAllSettingsInSection(iniFileSection_, caseSensitive_);

			foreach (INIFileSetting item in settingsOfInterest_)
			{
				currentSetting = item;
				newValue = null;

				foreach (string iniLine in linesInSection)
				{
					splitIniLine = iniLine.Split(new char[] { '=' }, 2);
					if (caseSensitive_)
						strCompare = StringComparison.CurrentCulture;
					else
						strCompare = StringComparison.CurrentCultureIgnoreCase;

					// Found the setting - no need to search any more
					if (string.Equals(currentSetting.SettingName, splitIniLine[0], strCompare))
					{
						newValue = splitIniLine[1];
						break;
					}
				}

				if (newValue != null)
				{
					// If we found a setting, store the new value in the class
					currentSetting.ReadValue = newValue;
				}
			}

			// So - go round again to see if there are any we didn't find the setting for
			foreach (INIFileSetting item in settingsOfInterest_)
			{
				currentSetting = item;

				if (currentSetting.ReadValue == null)
				{
					currentSetting.ReadValue = currentSetting.DefaultValue;
					SaveSetting(iniFileSection_, currentSetting.SettingName, currentSetting.DefaultValue, caseSensitive_);
				}
			}
		}

		public bool IsReadOnly
		{
			get { return _readOnly; }
		}
	}
}
