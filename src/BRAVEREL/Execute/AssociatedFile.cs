using System;
using System.IO;
using System.Xml.Serialization;

namespace Braverel.Execute {
	/// <summary>
	/// Class to save a file name and its associated program to make it easier to
	/// open files.
	/// </summary>
	public class AssociatedFile {
		private string _data = string.Empty;

		/// <summary>
		/// Default constructor
		/// </summary>
		public AssociatedFile() {}

		/// <summary>
		/// Constructor, creates class with predefined values.
		/// </summary>
		/// <param name="data_">Texy in the format of [Filename|]Program to load file with</param>
		public AssociatedFile(string data_) {
			_data=data_;
		}

		/// <summary>
		/// Runs a file with the associated program.
		/// </summary>
		/// <returns>True of execution success, false if there was an error: check
		/// the LastError property for details.</returns>
		public bool Run() {
			return Run(-1);
		}

		/// <summary>
		/// Runs a file with the associated program.
		/// </summary>
		/// <param name="wait_">True to wait for program exit, false to return immediatley.</param>
		/// <returns>True of execution success, false if there was an error: check
		/// the LastError property for details.</returns>
		public bool Run(bool wait_) {
			return Run(wait_?0:-1);
		}

		/// <summary>
		/// Runs a file with the associated program.
		/// </summary>
		/// <param name="timeout_">Wait type; -1=return immediately, 0=wait for program exit, otherwise wait int milliseconds</param>
		/// <returns>True of execution success, false if there was an error: check
		/// the LastError property for details.</returns>
		public bool Run(int timeout_) {
			// Quotes keep a filename containing spaces together as one argument.
			string quotedFilename="\""+Filename+"\"";

			// Without a '|' Program is empty, so this check fails and the system's default handler
			// opens the file instead.
			if (File.Exists(Program)) {
				return Execute.Run(Program,quotedFilename,timeout_);
			}
			else {
				// Only -1 skips waiting; 0 and any positive timeout are passed on for the wait.
				if (timeout_==-1)
					return Execute.ShellExecute(quotedFilename);
				else
					return Execute.ShellExecuteWait(quotedFilename,timeout_);
			}
		}

		/// <summary>
		/// Text in the format of [Filename|]Program to load file with
		/// </summary>
		[XmlAttribute("data")]
		public string Data {
			get { return _data; }
			set { _data=value; }
		}

		/// <summary>
		/// Gets the full filename of the file.
		/// </summary>
		[XmlIgnore]
		public string Filename {
			get {
				// Splits at the first '|': "a.txt|b.exe" gives Filename "a.txt"; with no '|' the
				// whole text is the filename.
				int i=_data.IndexOf('|');

				if (i>-1)
					return _data.Substring(0,i);
				return _data;
			}
		}

		/// <summary>
		/// Gets the full path of the program to assosiate with the file.
		/// </summary>
		[XmlIgnore]
		public string Program {
			get {
				int i=_data.IndexOf('|');

				if (i>-1)
					return _data.Substring(i+1);
				return string.Empty;
			}
		}

		/// <summary>
		/// Gets a boolean indicating if the file exists.
		/// </summary>
		[XmlIgnore]
		public bool Exists {
			get {
				bool exists=File.Exists(Filename);

				// The program is only checked when one is given.
				if (exists && (Program.Length>0))
					exists=File.Exists(Program);

				return exists;
			}
		}

		/// <summary>
		/// Gets a boolean indicating if the file exists.
		/// </summary>
		[XmlIgnore]
		public bool CanRun {
			// The program is not required here, as Run falls back to the default handler.
			get { return File.Exists(Filename); }
		}
	}
}
