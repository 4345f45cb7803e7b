using System;
using System.IO;
using System.Timers;
using System.Windows;

namespace BRAVEREL
{
    /// <summary>
    /// Writes one log file per instance, named with the start time and the driver name, and can
    /// roll over to a fresh file on a timer. All constructors funnel into Initialise.
    /// </summary>
    public class BRAVERELLogFile
    {
        #region Variables...

        private string _filename    = string.Empty;
        private string _directory   = string.Empty;
        private TextWriter _writer;
        private Timer _timer;
        private string _driverName  = string.Empty;
        private string _infoDriverNumber = string.Empty;
        private uint       _archiveSeconds;
        private bool       _archiveTopOfHour = false;

        private string _mirrorTailFile = string.Empty;

		// Event that triggers when archiving occurs
		private event OnArchiveEventHandler _onArchive = null;

        // Critical section to stop thread clash as we are multithreaded
        private object _criticalSection = new object();

        // Flagging
        bool _okToWrite     = false;
        bool _closeCalled   = false;

        #endregion

        #region Constructors & Destructors...
        public BRAVERELLogFile(string driverName_)
        {
            Initialise(driverName_, null, 0, string.Empty);
        }

        public BRAVERELLogFile(string driverName_, uint archiveSeconds_)
        {
            Initialise(driverName_, null, archiveSeconds_, string.Empty);
        }

        public BRAVERELLogFile(string driverName_, string logDirectory_)
        {
            Initialise(driverName_, null, 0, logDirectory_);
        }

        public BRAVERELLogFile(string driverName_, uint archiveSeconds_, string logDirectory_)
        {
            Initialise(driverName_, null, archiveSeconds_, logDirectory_);
        }

        public BRAVERELLogFile(string driverName_, int infoDriverNumber_)
        {
            Initialise(driverName_, infoDriverNumber_.ToString(), 0, string.Empty);
        }

        public BRAVERELLogFile(string driverName_, int infoDriverNumber_, uint archiveSeconds_)
        {
            Initialise(driverName_, infoDriverNumber_.ToString(), archiveSeconds_, string.Empty);
        }

        public BRAVERELLogFile(string driverName_, int infoDriverNumber_, string logDirectory_)
        {
            Initialise(driverName_, infoDriverNumber_.ToString(), 0, logDirectory_);
        }

        public BRAVERELLogFile(string driverName_, int infoDriverNumber_, uint archiveSeconds_, string logDirectory_)
        {
            Initialise(driverName_, infoDriverNumber_.ToString(), archiveSeconds_, logDirectory_);
        }

        public BRAVERELLogFile(string driverName_, string deviceID_, uint archiveSeconds_, string logDirectory_)
        {
            Initialise(driverName_, deviceID_, archiveSeconds_, logDirectory_);
        }

        public BRAVERELLogFile(string driverName_, string deviceID_, string logDirectory_)
        {
            Initialise(driverName_, deviceID_, 0, logDirectory_);
        }

        public BRAVERELLogFile(string driverName_, string deviceID_, uint archiveSeconds_)
        {
            Initialise(driverName_, deviceID_, archiveSeconds_, string.Empty);
        }
        #endregion

        #region Constructor/Destructor Helper Functions...
        ~BRAVERELLogFile()
        {
            // The writer's file stream may have been finalised first; its buffered lines are then
            // lost, and flushing into it must not throw on the finaliser thread.
            try
            {
                Close();
            }
            catch (ObjectDisposedException) { }
        }

        /// <summary>
        /// A null infoDriverNumber_ leaves no suffix in the file name. A missing or nonexistent
        /// directory falls back to the configured BRAVEREL log path. If that also does not exist, or
        /// driverName_ is empty, no file is opened and every Write returns false.
        /// </summary>
        private void Initialise(string driverName_, string infoDriverNumber_, uint archiveSeconds_, string directory_)
        {
            _driverName = driverName_;

            if (infoDriverNumber_ != null)
            {
                _infoDriverNumber = "_" + infoDriverNumber_;
            }


            _directory = directory_;
            if (!System.IO.Directory.Exists(_directory))
            {
                _directory = BRAVERELUtilities.GetBRAVERELFilePaths().LogFilePath;
            }

            if (System.IO.Directory.Exists(_directory) && driverName_.Length > 0)
            {
                // The file name is built by plain concatenation, so the directory must end in a
                // separator.
                if (!_directory.EndsWith(Path.DirectorySeparatorChar.ToString())) _directory+= Path.DirectorySeparatorChar;
                _filename = driverName_ + _infoDriverNumber + ".log";

                // Stamp the current date/time at the front of the filename
                _filename  = _directory + string.Format("{0:0000}{1:00}{2:00}_{3:00}{4:00}{5:00}_",
                                DateTime.Now.Year, 
                                DateTime.Now.Month, 
                                DateTime.Now.Day,
                                DateTime.Now.Hour,
                                DateTime.Now.Minute,
                                DateTime.Now.Second)
                                + _filename;

                // StreamWriter truncates an existing file, so two instances started in the same
                // second with the same name would overwrite each other.
                _writer = new System.IO.StreamWriter(_filename);
                _okToWrite = true;

                // Get archiving
                _archiveSeconds = archiveSeconds_;
                StartArchiver();
            }
            else
            {
                _directory = string.Empty;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread from System.Timers.Timer, so it takes Write's lock to swap
        /// the writer.
        /// </summary>
        private void TimerElapsed(System.Object sender, ElapsedEventArgs e)
        {
            // If we're archiving by time, reset our timer to top of hour.
            if(_archiveTopOfHour)
                _timer.Interval = 3600000;      // 3,600,000 milliseconds is 60 minutes

            // archive time has passed,
            // close our current log file and create a new one.

            string filename = _driverName + _infoDriverNumber + ".log";

            // Stamp the current date/time at the front of the filename
            filename     = _directory + String.Format("{0:0000}{1:00}{2:00}_{3:00}{4:00}{5:00}_",
                            DateTime.Now.Year, 
                            DateTime.Now.Month, 
                            DateTime.Now.Day,
                            DateTime.Now.Hour,
                            DateTime.Now.Minute,
                            DateTime.Now.Second)
                            + filename;

            // The notice goes into the old file before it is closed, so the two files can be
            // linked when reading.
            Write("Automatic closing of log, log will continue in \"" + filename + "\"");															
            // Close sets _closeCalled and stops the timer. Both are undone below, so the rollover
            // can continue. The writer is swapped under the lock, so no Write meets it closed.
            lock(_criticalSection)
            {
                // A Close from another thread, or before this late tick, keeps the log closed.
                if (_closeCalled) return;
                this.Close();

                _filename = filename;														
                _writer = new System.IO.StreamWriter(_filename);
                _okToWrite = true;
                _closeCalled = false;
            }

            if (_onArchive != null)
            {
                OnArchiveEventArgs e_ = new OnArchiveEventArgs();
                e_.NewFilename = _filename;
                _onArchive(this, e_);
            }


			// Close disabled the timer, so it must be re-enabled here or rollover would happen
			// only once.
			_timer.Enabled = true;
        }

        // Calculate time from now to the top of the hour (to the nearest second)
        private double GetTopOfHour()
        {
            // Example: at 10:42:15, offsetToNext is 17, so the result is 60 - 15 + 17*60 = 1065
            // seconds, or 1,065,000 ms, which lands on 11:00:00.
            int currentMinute = DateTime.Now.Minute;
            int offsetToNext = 59 - currentMinute;

            int timeSeconds = 60 - DateTime.Now.Second + (offsetToNext * 60);

            return timeSeconds * 1000.0;     // convert to milliseconds and return
        }

        /// <summary>
        /// Does nothing when neither archive mode is set. Any existing timer is disabled before it
        /// is replaced.
        /// </summary>
        private void StartArchiver()
        {
            if (_archiveSeconds > 0 || _archiveTopOfHour)
            {
                StopArchiver();

                _timer = new Timer();

                // archiveSeconds is uint, so the multiplication is done in uint. Values above
                // about 4.29 million seconds wrap around.
                _timer.Interval = _archiveTopOfHour ? GetTopOfHour() : (_archiveSeconds * 1000);        // 1 sec * number of S's to archive
                _timer.Elapsed += new ElapsedEventHandler(this.TimerElapsed);
                _timer.Enabled = true;
            }
        }

        private void StopArchiver()
        {
            if(IsArchivingActive())
            {
                _timer.Enabled = false;
            }
        }

        private bool IsArchivingActive()
        {
            return (_timer != null && _timer.Enabled);
        }
        #endregion

        #region Log Control Functions...
        /// <summary>
        /// Every entry is also appended to this file. A non-empty path shows a modal warning box,
        /// so this must be called from a thread that can show UI.
        /// </summary>
        public void AssignMirrorTailFile(string mirrorTailFile_)
        {
            _mirrorTailFile = mirrorTailFile_;

            if (_mirrorTailFile.Length > 0)
            {
                MessageBox.Show("Remember to remove your call to BRAVERELLogFile.AssignMirrorTailFile() before building a release build.\n\nWriting to a mirrored debug file is intended for tailing only whilst debugging.", "Warning");
            }
        }

        /// <summary>
        /// With appendToExistingFile_ false, any existing tail file is deleted first, so tailing
        /// starts empty.
        /// </summary>
        public void AssignMirrorTailFile(string mirrorTailFile_, bool appendToExistingFile_)
        {
            if (!appendToExistingFile_)
            {
                if (System.IO.File.Exists(mirrorTailFile_))
                {
                    Braverel.SysUtils.FileFuncs.Delete(mirrorTailFile_);
                }
            }

            AssignMirrorTailFile(mirrorTailFile_);
        }

        /// <summary>
        /// Opening with append false truncates the file. The confirmation box is shown even when
        /// the file does not exist.
        /// </summary>
        public void EmptyTailFile()
        {
            if (System.IO.File.Exists(_mirrorTailFile))
            {

                // Empty the file
                TextWriter writer = new System.IO.StreamWriter(_mirrorTailFile, false);
                writer.Close();
            }

            MessageBox.Show(@"Emptied your Mirror Tail File.", "Confirmation");
        }

        private void UnassignMirrorTailFile()
        {
            _mirrorTailFile = string.Empty;
        }

        /// <summary>
        /// Can be called more than once, including from the finaliser. Only the first call stops
        /// the timer and releases the writer.
        /// </summary>
        public void Close()
        {
            // Taken first, so a Close during a rollover waits for it and then closes the new file.
            lock(_criticalSection)
            {
                if (!_closeCalled)
                {
                    _closeCalled = true;

                    StopArchiver();

                    if (_writer != null)
                    {
                        // The flag is cleared before the writer closes, so Write stops using the
                        // writer.
                        _okToWrite = false;
                        _writer.Close();
                        try
                        {
                            _writer.Dispose();
                        }
                        catch (ArgumentOutOfRangeException) { }
                        catch (IndexOutOfRangeException) { }
                        catch (ObjectDisposedException) { }

                        _writer = null;
                    }
                }
            }
        }

        /// <summary>
        /// The loop busy-waits for about 100 ms of TickCount, blocking the calling thread. The
        /// writer is used under the lock, so a rollover never leaves it null here.
        /// </summary>
        public void Flush()
        {
            lock(_criticalSection) ((StreamWriter)_writer).AutoFlush = true;
            int waitUntil_ = System.Environment.TickCount + 100;
            do{}while(System.Environment.TickCount < waitUntil_);
            lock(_criticalSection)
            {
                _writer.Flush();
                ((StreamWriter)_writer).AutoFlush = false;
            }
        }
        #endregion

        #region Write Functions...
        public bool Write(string message_)
        {
            return Write(message_, false);
        }

        /// <summary>
        /// writeToDebug_ is not read here. The tail file is opened, appended and closed for each
        /// message, so it can be deleted or emptied while logging runs.
        /// </summary>
        public bool Write(string message_, bool writeToDebug_)
        {
            if (_mirrorTailFile.Length > 0)
            {
                // Open the mirrored debug file to append data
                try
                {
                    TextWriter writer_ = new System.IO.StreamWriter(_mirrorTailFile, true);
                    writer_.WriteLine(message_);
                    writer_.Close();
                }
                catch (Exception e)
                {
                    // A failure writing the tail file is recorded in the main log, one line per
                    // exception in the inner-exception chain.
                    lock(_criticalSection)
                    {
                        if (_okToWrite && _writer != null)
                        {
                            // The above code is causing Driver crashes when the _mirorTai..file contains a pipe symbol as it's an array seperator which the C++ Class doesn't understand
                            // So we should write an alert to the logfile to tell the user their dastardly mistake.
                            for (Exception e2 = e; e2 != null; e2 = e2.InnerException)
                            {
                                string msg = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + "   EXCEPTION IN DEBUG: " + e2.Message;
                                _writer.WriteLine(msg);
                            }
                        }
                    }
                }
            }

            // A rollover swaps the writer under the lock, so the flags are read under it too, and a
            // Write during the swap waits for the new file.
            bool okToWrite_;
            lock(_criticalSection) okToWrite_ = _okToWrite && _writer != null;

            if (okToWrite_)
            {
                bool ok_ = true;
                // The timestamp is built from DateTime.Now before the lock is taken, so lines from
                // different threads can land slightly out of time order.
                string messageToWrite_ = DateTime.Now.ToShortDateString() + " " +
                    String.Format("{0:00}", DateTime.Now.Hour) + ":" +
                    String.Format("{0:00}", DateTime.Now.Minute) + ":" +
                    String.Format("{0:00}", DateTime.Now.Second) + "." +
                    String.Format("{0:000}", DateTime.Now.Millisecond) + "   " +
                    message_;

                lock(_criticalSection)
                {
                    try
                    {
                        _writer.WriteLine(messageToWrite_);
                    }
                    catch
                    {
                        // Any write failure is swallowed and reported only through the false
                        // return value.
                        ok_ = false;
                    }
                }

                return(ok_);
            }
            else
            {
                return(false);
            }
        }

        public bool Write(string[] messageElements_)
        {
            return Write(messageElements_, false);
        }

        /// <summary>
        /// Elements are joined with two spaces. Null or empty elements add nothing, but they still
        /// count once text exists.
        /// </summary>
        public bool Write(string[] messageElements_, bool writeToDebug_)
        {
            bool hasWriter_;
            lock(_criticalSection) hasWriter_ = _writer != null;

            if (hasWriter_)
            {
                string message = string.Empty;

                foreach (string element_ in messageElements_)
                {
                    if (message.Length > 0)
                    {
                        message += "  ";
                    }

                    message += element_;
                }

                return(Write(message));
            }
            else
            {
                return(false);
            }
        }
        #endregion

        #region Property Get & Set Functions...
        public string Filename
        {
            get { return _filename; }
        }

        public bool Tailing
        {
            get { return _mirrorTailFile.Length > 0 ? true : false; }
        }

        /// <summary>
        /// Setting a non-zero value turns top-of-hour mode off and restarts the timer with the new
        /// interval. Setting zero stops the timer.
        /// </summary>
        public uint ArchiveSeconds
        {
            get { return _archiveSeconds; }
            set 
            { 
                if (value != _archiveSeconds)
                {
                    _archiveSeconds = value;

                    if (_archiveSeconds == 0)
                    {
                        StopArchiver();
                    }
                    else
                    {
                        // If we're assigning a valid archiveSeconds value
                        // the user no longer wants to archive top of hour.

                        _archiveTopOfHour = false;
                        StartArchiver();
                    }
                }
            }
        }

        /// <summary>
        /// The two modes are exclusive. Turning this on clears ArchiveSeconds, and turning it off
        /// stops rollover entirely.
        /// </summary>
        public bool ArchiveTopOfHour
        {
            get { return _archiveTopOfHour; }
            set
            {
                if (value != _archiveTopOfHour)
                {
                    _archiveTopOfHour = value;

                    if (_archiveTopOfHour)
                    {
                        // If we're using archive top of hour
                        // we should disable archive seconds. 
                        _archiveSeconds = 0;

                        StartArchiver();                   
                    }
                    else
                    {
                        StopArchiver();
                    }
                }
            }
        }
        #endregion

        #region OnArchive Event Functions...
        public event OnArchiveEventHandler OnArchive
        {
            add
            {
                _onArchive += value;
            }
            remove
            {
                _onArchive -= value;
            }
        }
        #endregion
    }
}
