using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using Braverel.SysUtils;
using Timer = GarlaTix.Timer;

namespace GarlaTix.Logging
{
	/// <summary>
	/// LogWriter is used to write a category [LogWriter] logfile. It hooks into the Logger class to write all messages. Acting as a protocol log.
	/// </summary>
	public class LogWriter : IDisposable
	{
		#region Event Handler Declarations

		/// <summary>
		/// LogFileOpened event is generated on Open() and whenever a file is due to rotate.
		/// </summary>
		public event EventHandler<LogFileOpenedEventArgs> LogFileOpened;

		/// <summary>
		/// Raises LogFileOpened whenever the writer thread opens (or fails to open) a logfile.
		/// </summary>
		/// <param name="e"></param>
		private void onLogFileOpened(LogFileOpenedEventArgs e)
		{
			if (LogFileOpened != null)
				LogFileOpened(this, e);
		}
		#endregion
		private string filePath;
		private string fileName;
		private string appName;

		private LogFileNameFormat logFileMode;
		private uint dupVers = 0;

		private bool disposed = false;

		private bool development = false;

		private bool fullFormat = true;

		private string currentFile = string.Empty;

		private Thread writerThread;
		/// <summary>
		/// Created signalled, so the first WaitOne returns immediately.
		/// </summary>
		private AutoResetEvent goForWrite = new AutoResetEvent(true);
		private Queue<LogItem> messageQueue = new Queue<LogItem>();
		private bool quitWriting = false;

		private Timer.MidnightTimer tmrMidnight;
		private Timer.MidnightTimerInterval tmrMidnightInterval;

		#region Writer/Destructor
		/// <summary>
		/// Create the writer
		/// </summary>
		public LogWriter()
		{
		}

		/// <summary>
		/// Create the writer and destructor (to just close the thread down)
		/// </summary>
		~LogWriter()
		{
			Dispose(false);
		}

		/// <summary>
		/// User-calleable destructor
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					// Pending messages are dropped on Dispose. The timer is disposed before the
					// thread is stopped so no rotation can reopen a file.
					lock (messageQueue)
						messageQueue.Clear();
					if (tmrMidnight != null)
						tmrMidnight.Dispose();
					if ((writerThread != null) && (writerThread.IsAlive))
						closeFile();
				}
			}
			disposed = true;
		}
		#endregion

		#region Public Interface
		/// <summary>
		/// Specify a filename based on the device number, which will be at least 3 digits and zero padded
		/// </summary>
		/// <param name="DeviceNumber">Device number</param>
		public void SetFileName(uint DeviceNumber)
		{
			// Device number 7 gives "DEV_007" and 1234 gives "DEV_1234". The format pads to at
			// least three digits and never truncates.
			fileName = "DEV_" + DeviceNumber.ToString("000");
		}
		
		/// <summary>
		/// Specify a filename directly, with no processing
		/// </summary>
		/// <param name="Name">filename</param>
		public void SetFileName(string Name)
		{
			fileName = Name;
		}

		/// <summary>
		/// Specify an application name to appears in the log start-up message
		/// </summary>
		/// <param name="Name"></param>
		public void SetAppName(string Name)
		{
			appName = Name;
		}

		/// <summary>
		/// Specify the file path (directory). Will be created if it does not exist.
		/// </summary>
		/// <param name="Path"></param>
		public void SetFilePath(string Path)
		{
			filePath = Path;
			if (!Directory.Exists(filePath))
				Directory.CreateDirectory(filePath);
		}

		/// <summary>
		/// Used by the logger to know which kind of logging is required.
		/// </summary>
		public LogFileNameFormat LogFileMode
		{
			get { return logFileMode; }
		}

		/// <summary>
		/// If true, writes a full format message to file with more details of the log message (default). Set to false for a shorter output.
		/// </summary>
		public bool UseFullFormat
		{
			set { fullFormat = value; }
			get { return fullFormat; }
		}

		/// <summary>
		/// Sets the development mode. This will ensure that a filename with a Tick count is used. Default is false.
		/// </summary>
		public bool DevelopmentMode
		{
			set { development = value; }
			get { return development; }
		}

		/// <summary>
		/// Gets the filename that has been specified
		/// </summary>
		public string FileName
		{
			get { return fileName; }
		}

		/// <summary>
		/// Gets the fully qualified path and name of the current file
		/// </summary>
		public string FileNameAndPath
		{
			get { return currentFile; }
		}
		
		/// <summary>
		/// Opens (or rotates) the current logfile. IMPORTANT - filename and path must be set before calling.
		/// </summary>
		/// <param name="Mode">Defines how logfiles are opened/rotated</param>
		public void Open(LogFileNameFormat Mode)
		{
			Open(Mode, 0);
		}

		/// <summary>
		/// Opens (or rotates) the current logfile. IMPORTANT - filename and path must be set before calling.
		/// Also specifies an AdditionalOffset to give additional milliseconds before the midnight rotation. Useful for when you know that your logfile rotation
		/// tool will effect the current Open filename for a given time after the rotation to let the tool run to completion/timout.  It is 0 by default.
		/// </summary>
		/// <param name="Mode">Defines how log files are opened/rotated</param>
		/// <param name="AdditionalOffset"></param>
		public void Open(LogFileNameFormat Mode, int AdditionalOffset)
		{
			DateTime now = DateTime.Now;
			Timer.MidnightTimerInterval rotationInterval = Timer.MidnightTimerInterval.Midnightly;

			// Stop the old thread before currentFile changes. It then writes its closing line to
			// the old file before the new thread opens the next one.
			if ((writerThread != null) && (writerThread.IsAlive))
			{				
				closeFile();
			}

			switch (Mode)
			{
				case LogFileNameFormat.Daily_NoRotation:
					currentFile = Path.Combine(filePath, fileName + now.ToString(".yyyyMMdd"));
					rotationInterval = Timer.MidnightTimerInterval.Midnightly;
					break;
				case LogFileNameFormat.Daily_MonthlyRotation:
					// The name repeats each month, for example "DEV_007.05" on the fifth. openFile
					// deletes the stale copy from the previous month.
					currentFile = Path.Combine(filePath, fileName + now.ToString(".dd"));
					rotationInterval = Timer.MidnightTimerInterval.Midnightly;
					break;
				case LogFileNameFormat.Hourly_DailyRotation:
					// The name repeats each day, for example "DEV_007.14" for the 14:00 hour.
					// openFile deletes yesterday's copy.
					currentFile = Path.Combine(filePath, fileName + now.ToString(".HH"));
					rotationInterval = Timer.MidnightTimerInterval.Hourly;
					break;
				case LogFileNameFormat.Hourly_NoRotation:
					currentFile = Path.Combine(filePath, fileName + now.ToString("_yyyyMMdd.HH"));
					rotationInterval = Timer.MidnightTimerInterval.Hourly;
					break;
				default:
					throw new InvalidOperationException("LogFileNameFormat is not valid for Open()");
			}

			if (development)
				currentFile = currentFile + "." + now.Ticks.ToString();
			logFileMode = Mode;

			// The event is signalled so the new thread drains at once any messages queued while no
			// writer was running. The queue is not cleared on rotation.
			goForWrite.Set();
			quitWriting = false;
			writerThread = new Thread(new ThreadStart(doWriting));
			writerThread.IsBackground = true;
			writerThread.Start();

			// A timer-driven rotation keeps the same interval, so the existing timer is kept and
			// restarts itself. AdditionalOffset only takes effect when the interval changes.
			if (tmrMidnightInterval != rotationInterval)
			{
				if (tmrMidnight != null)
					tmrMidnight.Dispose();

				tmrMidnightInterval = rotationInterval;
				tmrMidnight = new Timer.MidnightTimer(rotationInterval);
				tmrMidnight.TimeReached += new GarlaTix.Timer.TimeReachedEventHandler(tmrMidnight_TimeReached);
				tmrMidnight.Name = "LogRotate";
				tmrMidnight.Offset = AdditionalOffset;
				tmrMidnight.Start();
			}
		}

		private void tmrMidnight_TimeReached()
		{
			// The stored mode is reused. The offset of 0 passed here is ignored because the
			// interval is unchanged.
			Open(logFileMode);
		}
		#endregion

		private void doWriting()
		{
			LogItem li;
			StreamWriter sw = openFile();

			// If the file cannot be opened, the thread ends. Messages then pile up in the queue
			// until the next successful Open.
			if (sw == null)
				return;

			try
			{
				sw.WriteLine("Log file opened at " + DateTime.Now.ToString() + " by " + appName);
				while (!quitWriting)
				{
					// An AutoResetEvent merges several Set calls into one wake, so each wake drains
					// the whole queue.
					goForWrite.WaitOne();
					// Messages still queued at quit are left for the next writer thread, so a
					// backlog does not keep this thread past closeFile's wait and into an abort
					// that could land inside the Dequeue.
					if (quitWriting)
						break;

					while (messageQueue.Count > 0 && !quitWriting)
					{
						lock (messageQueue)
							li = messageQueue.Dequeue();

						if (fullFormat)
							sw.WriteLine(li.LogLevel + "/" + li.Colour + " " + li.Time.ToString("HH:mm:ss-fff") + " [" + li.Section + "] " + li.Message);
						else
							sw.WriteLine(li.Time.ToString("HH:mm:ss-fff") + " [" + li.Section + "] " + li.Message);
					}
					sw.Flush();
				}
				sw.WriteLine("Log file closed at " + DateTime.Now.ToString());
			}
			finally
			{
				// An abort from closeFile still writes out what is buffered and closes the file.
				sw.Dispose();
			}
		}

		private StreamWriter openFile()
		{
			StreamWriter sw;
			DateTime modTime;

			if (File.Exists(currentFile))
			{
				modTime = File.GetLastWriteTime(currentFile);
				// This is what rotates names that repeat. A ".dd" file last written in an earlier
				// month, or an ".HH" file from an earlier day, has a different date, so it is
				// deleted and started fresh.
				if (modTime.Date != DateTime.Now.Date)
				{
					try { File.Delete(currentFile); }
					catch (Exception)
					{ currentFile = currentFile + "." + Convert.ToString(++dupVers); }
				}
			}

			try
			{
				sw = File.AppendText(currentFile);
				// This is raised on the writer thread, not the caller's thread.
				onLogFileOpened(new LogFileOpenedEventArgs(currentFile));
			}
			catch (Exception e)
			{
				onLogFileOpened(new LogFileOpenedEventArgs(currentFile, e.Message));
				return null;
			}

			return sw;
		}

		private void closeFile()
		{
			// The flag must be set before signalling so the woken thread sees it and leaves the
			// loop.
			quitWriting = true;
			goForWrite.Set();

			// Normally quitting is quick, but in the case of a very heavily loaded machine we want to give the thread time to close the log file
			if (!writerThread.Join(250))
			{
				writerThread.Abort();
				writerThread.Join();
			}
		}

		/// <summary>
		/// Used by Logger to send messages to be written. If a backlog of messages is encountered then they are queued
		/// until the thread is ready to service them again.
		/// </summary>
		/// <param name="li">LogItem to be written</param>
		public void WriteLine(LogItem li)
		{
			// The same lock guards the Dequeue on the writer thread.
			lock (messageQueue)
				messageQueue.Enqueue(li);

			goForWrite.Set();
		}
	}
}
