using System;
using System.Diagnostics;

namespace Braverel.Execute {
	/// <summary>
	/// Starts programs, opens files with the desktop's default handler and finds running processes.
	/// </summary>
	public static class Execute {
		/// <summary>
		/// Runs a program.
		/// </summary>
		/// <param name="program_">The program to run.</param>
		/// <param name="arguments_">The command line arguments.</param>
		/// <param name="timeout_">Wait type; -1=return immediately, 0=wait for program exit, otherwise wait int milliseconds</param>
		/// <returns>True if the program started, false on failure.</returns>
		public static bool Run(string program_, string arguments_, int timeout_) {
			try {
				return Wait(Process.Start(new ProcessStartInfo(program_,arguments_) { UseShellExecute=false }),timeout_);
			}
			catch {
				return false;
			}
		}

		/// <summary>
		/// Opens a file with the desktop's default handler, returning immediately.
		/// </summary>
		/// <param name="file_">The file to open, quoted when it holds spaces.</param>
		/// <returns>True if the handler started, false on failure.</returns>
		public static bool ShellExecute(string file_) {
			return ShellExecuteWait(file_,-1);
		}

		/// <summary>
		/// Opens a file with the desktop's default handler.
		/// </summary>
		/// <param name="file_">The file to open, quoted when it holds spaces.</param>
		/// <param name="timeout_">Wait type; -1=return immediately, 0=wait for the handler to exit, otherwise wait int milliseconds</param>
		/// <returns>True if the handler started, false on failure.</returns>
		public static bool ShellExecuteWait(string file_, int timeout_) {
			// Off Windows the desktop's default handler is xdg-open.
			if (Environment.OSVersion.Platform==PlatformID.Unix)
				return Run("xdg-open",file_,timeout_);
			try {
				return Wait(Process.Start(new ProcessStartInfo(file_.Trim('"')) { UseShellExecute=true }),timeout_);
			}
			catch {
				return false;
			}
		}

		/// <summary>
		/// Gets the first running process with the given name (no path or extension).
		/// </summary>
		/// <returns>The process, null when there is none.</returns>
		public static Process GetFirstProcessByName(string name_) {
			Process[] processes=Process.GetProcessesByName(name_);

			return processes.Length>0?processes[0]:null;
		}

		/// <summary>
		/// Checks if a process with the given name (no path or extension) is running.
		/// </summary>
		public static bool IsProcessRunning(string name_) {
			return null!=GetFirstProcessByName(name_);
		}

		private static bool Wait(Process process_, int timeout_) {
			// A shell handler may hand the file to a running program and give no process.
			if (process_!=null) {
				if (timeout_==0)
					process_.WaitForExit();
				else if (timeout_>0)
					process_.WaitForExit(timeout_);
			}
			return true;
		}
	}
}
