/*
 * Replays a recorded TX/RX communication log in its original timing. OpenLogServer runs Execute on
 * a worker thread. Execute checks the files, concatenates the source files, reads the connection
 * logs, and then parses lines in ReadData into timestamped items. During loading it reports
 * progress through OnInitialising, readiness through OnInitialised, and hour-sized batches through
 * OnHourlyUpdate. The caller then drives playback: each ScheduleNextMessage call dequeues one item
 * and, if the process role may send it, arms a one-shot timer whose OnQueueTimer raises OnReplay.
 * _status is shared by the loader thread, the timer callbacks and the caller, and Stop or
 * CloseLogServer set it to Stopped to end loading or playback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Braverel.XML;
using System.IO;
using Braverel.SysUtils;
using System.Threading;
using System.Timers;

namespace Braverel.Comms
{
    /// <summary>
    /// Only the properties without XmlIgnore are written when the object is persisted as XML: Items
    /// under "items" and ConnectionItems under "conItems".
    /// </summary>
    [XmlRootAttribute("CCDLogServer")]
    public class CCDLogServer:PersistedXML
    {
        #region Constructors 
        public CCDLogServer()
        { }
        /// <summary>
        /// A single filename is stored as given, with no sorting.
        /// </summary>
        public CCDLogServer(string sourceFilename_)
        {
            _sourceFilenames.Add(sourceFilename_);
        }
        /// <summary>
        /// A list of source files is put in last-write-time order, oldest first, so that ReadFiles
        /// concatenates them into one chronological stream.
        /// </summary>
        public CCDLogServer(List<string> sourceFilenames_)
        {
            _sourceFilenames = SortFilenamesByDateTimeStamp(sourceFilenames_);
        }
        public CCDLogServer(string sourceFilename_,string braverelLogfilename_)
        {
            _sourceFilenames.Add(sourceFilename_);
            _braverelLogFilenames.Add(braverelLogfilename_);
        }
        /// <summary>
        /// Both lists are sorted independently by last-write time, oldest first.
        /// </summary>
        public CCDLogServer(List<string> sourceFilenames_,List<string> braverelLogfilenames_)
        {
            _sourceFilenames = SortFilenamesByDateTimeStamp(sourceFilenames_);
            _braverelLogFilenames = SortFilenamesByDateTimeStamp(braverelLogfilenames_);
        }
        public CCDLogServer(List<string> sourceFilenames_, string braverelLogfilename_)
        {
            _sourceFilenames = SortFilenamesByDateTimeStamp(sourceFilenames_);
            _braverelLogFilenames.Add(braverelLogfilename_);
        }
        public CCDLogServer(string sourceFilename_, List<string> braverelLogfilenames_)
        {
            _sourceFilenames.Add(sourceFilename_);
            _braverelLogFilenames = SortFilenamesByDateTimeStamp(braverelLogfilenames_);
        }
        #endregion

        #region Execution, Reading Files and Building Data Structure

        private void Execute2()
        {
            Boolean running_ = true;
            while(running_)
            {
                DataBuffer buffer_ = ReadFiles2();
                running_ = !(null == buffer_);
                if (running_)
                {
                    ReadData2();
                }
            }
        }
        private DataBuffer ReadFiles2()
        {
            byte[] chunk_;
            if (null == _readStream)
            {
                if (File.Exists(_sourceFilenames[_sourceFileNameIndex]))
                {
                    if (++_sourceFileNameIndex < _sourceFilenames.Count)
                    {
                        try
                        {
                            _readStream = new FileStream(_sourceFilenames[_sourceFileNameIndex],
                                FileMode.Open, FileAccess.Read);
                            _reader = new BinaryReader(_readStream);
                            _filePosition = 0;
                            _readStream.Seek(_filePosition, SeekOrigin.Begin);
                        }
                        catch (IOException) { return null; }
                    }
                    else { return null; }
                }
                else { return null; }
            }
            else
            {
                try
                {
                    _filePosition += 1024;
                    _readStream.Seek(_filePosition, SeekOrigin.Current);
                }
                catch (Exception ) 
                {   return null; }
            }
            chunk_ = _reader.ReadBytes(1024);
            if ((null == chunk_) || (0 == chunk_.Length))
            { return null; }
            return new DataBuffer(chunk_); 

        }

        private void ReadData2()
        { }
        
        /// <summary>
        /// Insertion sort by File.GetLastWriteTime that gives ascending (oldest first) order. For
        /// example, with files A at time 10 and B at time 5, A goes in first; B compares at or
        /// before A, so it is inserted at index 0, giving [B, A].
        /// </summary>
        private List<string> SortFilenamesByDateTimeStamp(List<string> filenames_)
        {
            List<string> files_ = new List<string>();
            foreach (string filename_ in filenames_)
            {
                if (0 == files_.Count)
                { files_.Add(filename_); }
                else
                {
                    // index_ stays -1 unless some stored file is not older than the new one; in
                    // that case the new file is appended at the end.
                    int index_ = -1;
                    DateTime dt_ = File.GetLastWriteTime(filename_);
                    // The scan runs from the end towards the start and keeps overwriting index_.
                    // It therefore ends on the lowest position whose file is at least as new,
                    // which is where the new file is inserted. A tie places the new file ahead of
                    // the equal one.
                    for (int i = files_.Count - 1; i > -1; i--)
                    {
                        DateTime dtTmp_ = File.GetLastWriteTime(files_[i]);
                        int diff_ = DateTime.Compare(dt_, dtTmp_);
                        if (diff_ < 1)
                        { index_ = i; }
                    }
                    if (index_ > -1)
                    { files_.Insert(index_, filename_); }
                    else
                    { files_.Add(filename_); }
                }
            }
            return files_;
        }

        /// <summary>
        /// Reads every existing source file whole and appends them in list order into a single byte
        /// buffer, which becomes _content. A failing file records its message and reading goes on
        /// with the next file, so only the last error survives. Returns null when all reads
        /// succeeded.
        /// </summary>
        private string ReadFiles()
        {
            string errorMessage_ = null;
            DataBuffer buffer_ = null;
            foreach (string filename_ in _sourceFilenames)
            {
                // Files that do not exist are skipped here; Execute has already called FilesExist
                // before this runs.
                if (File.Exists(filename_))
                {
                    try
                    {
                        FileStream fs_ = new FileStream(filename_, 
                                            FileMode.Open, FileAccess.Read);
                        BinaryReader reader_ = new BinaryReader(fs_); 
                        fs_.Seek(0, SeekOrigin.Begin);
                        
                        try
                        {
                            if(null == buffer_)
                            {
                                // The whole file is read in one call, sized by the (int) cast of
                                // the stream length, so each file must fit in an int-sized array.
                                buffer_ = new DataBuffer(reader_.ReadBytes(
                                    (int)fs_.Length));
                            }
                            else
                            {
                                buffer_.AppendToBuffer(reader_.ReadBytes(
                                    (int)fs_.Length));                                
                            }
                        }
                        catch(OutOfMemoryException oomExc_)
                        { errorMessage_ = oomExc_.Message; }
                        
                        fs_.Close();
                        reader_.Close();
                    }
                    catch (IOException ioExc_)
                    { errorMessage_ = ioExc_.Message; }
                }
            }
            // _content and _size are only replaced when at least one file was read, so a run where
            // every file fails keeps whatever an earlier load left.
            if(null != buffer_)
            {
                _content = buffer_.Buffer;
                _size = _content.Length;
            }
            return errorMessage_;
        }
        /// <summary>
        /// Splits _content at LF bytes into lines. A line starting with "TX - " or "RX - " becomes
        /// a new item; any other line is appended to the previous item's message, so a message can
        /// span several lines. Lines before the first item are dropped. While parsing, it raises
        /// progress, the first-hour OnInitialised and the later hourly batches. At the end it sets
        /// _duration.
        /// </summary>
        private void ReadData()
        {
            byte[] lf_ = { 10 }; 
            DataBuffer tmpBuffer_ = new DataBuffer(_content);
            int index_;
            int srcIndex_ = 0;
            uint searchIndex_ = 0;
            byte[] message_ = null;
            int currentPercentage = -1;
            int newPercentage_ = -1;
            int lastMsMinute_ = -1;
            int lastMs_ = -1;
            int lastHourDiff_ = 0;
            while (-1 != (index_ = tmpBuffer_.IndexOf(lf_, ++searchIndex_)))
            {
                // Stop or CloseLogServer from another thread set _status to Stopped. Checking it
                // on each line lets parsing end part way through.
                if (_status == ReplayStatus.Stopped)
                { return; }
                if (null != _onInitialising)
                {
                    // The long cast keeps srcIndex_ * 100 from overflowing int on content above
                    // about 21 MB. For example, 5,000 bytes consumed of 20,000 gives 25.
                    newPercentage_ = (int)((long)srcIndex_ * 100 / _content.Length);
                    // Progress is raised only when the whole percentage rises, so a handler sees
                    // at most 101 events however long the file is.
                    if (newPercentage_ > currentPercentage)
                    {
                        currentPercentage = newPercentage_;
                        InitialisingEventArgs args_ = new InitialisingEventArgs();
                        args_.Percentage = newPercentage_;
                        _onInitialising(this, args_);
                    }
                }
                // Checked again because the progress handler itself may have stopped the replay.
                if (_status == ReplayStatus.Stopped)
                { return; }
                if (-1 < index_)
                {
                    // The slice runs from the end of the previous line up to and including this
                    // LF, so the LF stays part of the message bytes.
                    message_ = tmpBuffer_.SubBuffer(srcIndex_, index_ - srcIndex_ + 1);
                    if (null != message_)
                    {
                        // srcIndex_ moves past the consumed line; the next slice and the progress
                        // figure both start from it.
                        srcIndex_ += message_.Length;
                        string line_ = new DataBuffer(message_).ToString();
                        if ((line_.StartsWith("TX - ")) || (line_.StartsWith("RX - ")))
                        {
                            // The item parses its own type and timestamp from the line text; lines
                            // it cannot parse are dropped through IsValidItem.
                            CCDLogServerItem item_ = new CCDLogServerItem(line_, lastMsMinute_, lastMs_); 
                            if (item_.IsValidItem)
                            {
                                _items.Add(item_);
                                // Items join the hourly batch only after initialisation. The item
                                // that triggers initialisation is counted in _items but is not
                                // part of the first hourly batch.
                                if (_initialised)
                                {
                                    _hourlyConnectionItems.Items.Add(item_);
                                }
                                // Hour boundaries are measured from the first item's timestamp,
                                // not from clock hours. A jump over several hours raises one
                                // event, because lastHourDiff_ moves straight to the new
                                // whole-hour count. For example, items at 09:00 and then 12:30
                                // give 3 and one event.
                                if (_items.Count > 1)
                                {
                                    DateTime dt_ = _items[_items.Count - 1].TimeStamp;
                                    TimeSpan ts_ = dt_.Subtract(_items[0].TimeStamp);
                                    // Whole hours of the span: a 1h30m span gives 1 and a 25h
                                    // span gives 25, so boundaries are still seen after a day.
                                    if ((int)ts_.TotalHours > lastHourDiff_)
                                    {
                                        lastHourDiff_ = (int)ts_.TotalHours; 
                                        // The first boundary signals OnInitialised with
                                        // MoreToFollow true, so a consumer can start replaying
                                        // while parsing continues. Each later boundary is sent as
                                        // an hourly batch instead.
                                        if (!_initialised)
                                        {
                                            _initialised = true;
                                            if (null != _onInitialised)
                                            {
                                                InitialisedEventArgs args_ = new InitialisedEventArgs();
                                                args_.Count = _items.Count;
                                                args_.ConnectionDataItems = _connectionItems;
                                                args_.MoreToFollow = true;
                                                _onInitialised(this, args_);
                                            }
                                        }
                                        else     
                                        {
                                            if (null != _onHourlyUpdate)
                                            {
                                                HourlyUpdateEventArgs args_ = new HourlyUpdateEventArgs();
                                                args_.MoreToFollow = true;
                                                args_.Items = _hourlyConnectionItems;
                                                _onHourlyUpdate(this, args_);
                                                // The batch is cleared as soon as the handler
                                                // returns. A handler that keeps the items must copy
                                                // them first.
                                                _hourlyConnectionItems.Items.Clear();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if(0 < _items.Count)
                        {
                            // A line that does not start a new item is a continuation of the
                            // previous item's message.
                            _items[_items.Count-1].AppendToMessage(message_);
                        }
                    }
                }
            }
            // append any unread data after the last LF to the last message
            message_ = tmpBuffer_.SubBuffer(srcIndex_);
            // Bytes after the last LF are a line with no terminator. They go onto the last item
            // and are dropped when no item exists.
            if((null != message_) && 
                (0 < message_.Length) &&
                (0 < _items.Count))
            {
                _items[_items.Count - 1].AppendToMessage(message_);
            }

            // A single item gets a 1 ms duration so that Duration is not zero. With no items,
            // _duration is left as it was.
            if (1 == _items.Count)
            {
                _duration = new TimeSpan(0,0,0,0,1);
            }
            else if(1 < _items.Count)
            {
                _duration = _items[_items.Count - 1].TimeStamp.Subtract(_items[0].TimeStamp); 
            }
            // A final 100 percent is always sent, since the rounded figure in the loop may never
            // reach 100.
            if (null != _onInitialising)
            {
                InitialisingEventArgs args_ = new InitialisingEventArgs();
                args_.Percentage = 100;
                _onInitialising(this, args_);
            }
            // Once hourly batches have started, the items read since the last one go out in a
            // final batch with MoreToFollow false.
            if (_initialised && (null != _onHourlyUpdate))
            {
                HourlyUpdateEventArgs args_ = new HourlyUpdateEventArgs();
                args_.Items = _hourlyConnectionItems;
                _onHourlyUpdate(this, args_);
                _hourlyConnectionItems.Items.Clear();
            }
        }

        /// <summary>
        /// Parses every connection log line into a ConnectionDataItem and keeps only valid ones.
        /// They are appended to _connectionItems, which is emptied only by CloseLogServer or the
        /// ConnectionItems setter.
        /// </summary>
        private void ReadBRAVERELLogFiles()
        {
            foreach (string filename_ in _braverelLogFilenames)
            {
                TextReader txtReader_ = new StreamReader(filename_);
                string line_;
                while (null != (line_ = txtReader_.ReadLine()))
                {
                    ConnectionDataItem item_ = new ConnectionDataItem(line_);
                    if (item_.IsValid)
                    { _connectionItems.Add(item_); }
                }
                txtReader_.Close();
            }
        }
        #endregion
                

        #region FileHandling
        /// <summary>
        /// Returns false at the first missing file, checking connection logs before source files.
        /// Execute relies on this same order when it names the missing file. With both lists empty
        /// it returns true.
        /// </summary>
        private Boolean FilesExist()
        {
            if (_braverelLogFilenames.Count > 0)
            {
                foreach (string filename_ in _braverelLogFilenames)
                {
                    if (!File.Exists(filename_))
                    { return false; }
                }
            }
            foreach (string filename_ in _sourceFilenames)
            {
                if (!File.Exists(filename_))
                { return false; }
            }
            return true;
        }
        #endregion

        #region Event Management and Public Control
        /// <summary>
        /// Worker-thread body started by OpenLogServer. It loads and parses everything, then sets
        /// _status to Stopped, and makes sure OnInitialised is raised exactly once per load when a
        /// handler exists. That one event carries either the item count or an error message.
        /// </summary>
        private void Execute()
        {
            String missing_ = null;
            if (FilesExist())
            {
                String error_;
                // A read error is reported and ends the load only when an OnInitialised handler
                // exists. Without a handler the error is ignored and whatever was read is still
                // parsed.
                if (( null != ( error_ = ReadFiles() )) &&
                    ( null != _onInitialised ))
                {
                    InitialisedEventArgs args_ = new InitialisedEventArgs();
                    args_.Count = _items.Count;
                    args_.ConnectionDataItems = _connectionItems;
                    args_.ErrorMessage = error_;
                    _onInitialised(this, args_);
                    return;
                }
                // The connection logs are read before parsing, so they are there whether
                // initialisation is signalled at the first hour boundary in ReadData or below.
                if (0 < _braverelLogFilenames.Count)
                { ReadBRAVERELLogFiles(); }
                // Parsing is skipped if Stop or CloseLogServer changed the status after
                // OpenLogServer set Initialising.
                if (ReplayStatus.Initialising == _status)
                { ReadData(); }
            }
            else
            { missing_ = _braverelLogFilenames.Concat(_sourceFilenames).FirstOrDefault(f => !File.Exists(f)); }
            // The loader marks the replay as Stopped once loading is over, whether it succeeded or
            // not.
            _status = ReplayStatus.Stopped;
            // Initialisation may already have been signalled at the first hour boundary in
            // ReadData. In that case no second OnInitialised is raised.
            if ((!_initialised) && 
                (null != _onInitialised))
            {
                _initialised = true;
                InitialisedEventArgs args_ = new InitialisedEventArgs();
                args_.Count = _items.Count;
                args_.ConnectionDataItems = _connectionItems;
                // Set only when FilesExist failed. The message quotes the first missing path, with
                // connection logs checked first.
                if (null != missing_)
                { args_.ErrorMessage = "\"" + missing_ + "\" not found."; }
                _onInitialised(this, args_);
            }
        }

        /// <summary>
        /// Decides whether the current role replays an item. A client replays only Tx items. A
        /// server replays every type except Tx, which includes connection items. Any other role, or
        /// a null item, replays nothing.
        /// </summary>
        private Boolean CanSend(CCDLogServerItem item_)
        {
            if (null != item_)
            {
                switch (_processRole)
                {
                    case ProcessRole.Client:
                        return (LogServerItemType.Tx == item_.ItemType);

                    case ProcessRole.Server:
                        return (LogServerItemType.Tx != item_.ItemType);

                    default: { return false; }
                }
            }
            return false;
        }

        private void OnReplayTimer(object sender, ElapsedEventArgs e)
        {
            _replayTimer.Stop();

            if (null != _onReplay)
            {
                ReplayEventArgs args_ = new ReplayEventArgs();
                args_.IsFinalMessage = (_replayIndex == _items.Count - 1);
                args_.DispatchType = _items[_replayIndex].ItemType;
                args_.Message = _items[_replayIndex].Message;
                args_.TimeStamp = _items[_replayIndex].TimeStamp;
                _onReplay(this,args_);
                if (args_.IsFinalMessage)
                { _status = ReplayStatus.Stopped; } 
                else
                {
                    _replayTimer.Interval = _items[_replayIndex+1].TimeStamp.Subtract(_items[_replayIndex].TimeStamp).TotalMilliseconds;
                    ++_replayIndex;
                    _replayTimer.Start();
                }
            }
            else
            { _status = ReplayStatus.Stopped; }
        }

        /// <summary>
        /// Handler for the one-shot timer armed by ScheduleNextMessage, raised on a thread-pool
        /// thread. It raises OnReplay for _nextQueuedItem but does not schedule the next item; the
        /// caller must call ScheduleNextMessage again to keep playback going.
        /// </summary>
        private void OnQueueTimer(object sender, ElapsedEventArgs e)
        {
            _replayTimer.Stop();
            if (null != _onReplay)
            {
                if (null != _nextQueuedItem)
                {
                    ReplayEventArgs args_ = new ReplayEventArgs();
                    // When the queue is empty at firing time, this item was the last one dequeued,
                    // so it is flagged as final.
                    args_.IsFinalMessage = (0 == _queue.Count);
                    args_.DispatchType = _nextQueuedItem.ItemType;
                    args_.Message = _nextQueuedItem.Message;
                    args_.TimeStamp = _nextQueuedItem.TimeStamp;
                    _onReplay(this, args_);
                }
            }
            else
            { _status = ReplayStatus.Stopped; }
        }

        /// <summary>
        /// Returns true only if the status is one declared after Ready in ReplayStatus, that is,
        /// loading or playback is under way. The timer is discarded, so the next
        /// ScheduleNextMessage after a restart builds a new one.
        /// </summary>
        public Boolean Stop()
        {
            if (_status > ReplayStatus.Ready)
            {
                if (null != _replayTimer)
                { _replayTimer.Stop(); }
                _status = ReplayStatus.Stopped;
                _replayTimer = null;
                return true;
            }
            return false;
        }

        //---------------------------------------------------------------
        public ReplayResult ScheduleNextMessage()
        {
            // Advances playback by one item, and the caller repeats it after each OnReplay or
            // ignored result. When the status is Ready or earlier in ReplayStatus, the first call
            // copies all items into a new queue, marks Playing and creates the timer. Each later
            // call dequeues the next item and sets the timer to the gap since the previously
            // dequeued item. SuccessIgnore means the item was consumed without being sent, and
            // SuccessEof means the queue was exhausted.
            if (null != _onReplay)
            {
                DateTime? lastTime_;
                if (ReplayStatus.Ready >= _status)
                {
                    // The queue is a snapshot of _items. Items added later, such as by hourly
                    // parsing or InsertConnectionData, are not played in this run.
                    _queue = new Queue<CCDLogServerItem>();
                    _nextQueuedItem = null;
                    foreach (CCDLogServerItem item_ in _items)
                    { _queue.Enqueue(item_); }
                    _status = ReplayStatus.Playing;
                    //------------------------------------------------
                    if (_queue.Count > 0)
                    {
                        // _nextQueuedItem was cleared just above, so on this path lastTime_ is
                        // null and the first message fires after 1 ms.
                        lastTime_ = (null != _nextQueuedItem) ? 
                            (DateTime?)_nextQueuedItem.TimeStamp :   
                            null;
                        _nextQueuedItem = _queue.Dequeue();
                        if (null == _nextQueuedItem)
                        {
                            _status = ReplayStatus.Stopped;
                            _queue = null;
                            return ReplayResult.Failure;
                        }
                        _replayTimer = new System.Timers.Timer();
                        // One-shot timer: each interval serves exactly one item.
                        _replayTimer.AutoReset = false;
                        if (null == lastTime_)
                        { _replayTimer.Interval = 1; }
                        else
                        {
                            _replayTimer.Interval = _nextQueuedItem.TimeStamp.Subtract(
                               (DateTime)lastTime_).TotalMilliseconds;
                        }
                        _replayTimer.Elapsed += new ElapsedEventHandler(OnQueueTimer);
                        _startTime= DateTime.Now;
                        // Even when the first item is not sent, the timer is created, so later
                        // calls can reuse it.
                        if (CanSend(_nextQueuedItem))
                        {
                            _replayTimer.Start();
                            return ReplayResult.Success;
                        }
                        else
                        { return ReplayResult.SuccessIgnore; }
                    }
                    else
                    { return ReplayResult.SuccessEof; }
                }
                //-------------------------------------------------
                else
                {
                    if (_queue.Count > 0)
                    {
                        lastTime_ = (null != _nextQueuedItem) ?
                            (DateTime?)_nextQueuedItem.TimeStamp :
                            null;
                        // lastTime_ is taken from the previously dequeued item even if that item
                        // was skipped. The gap is therefore measured between consecutive log
                        // items, whether or not they were sent. For example, a Tx at 10:00:00.000,
                        // then a skipped Rx at 10:00:00.250, then a Tx at 10:00:01.000 gives a 750
                        // ms interval for the second Tx.
                        _nextQueuedItem = _queue.Dequeue();
                        if (null == _nextQueuedItem)
                        {
                            _replayTimer.Stop();
                            _status = ReplayStatus.Stopped;
                            _queue = null;
                            _replayTimer = null;
                            return ReplayResult.Failure;
                        }
                        else
                        {
                            if (CanSend(_nextQueuedItem))
                            {
                                if (null == lastTime_)
                                { _replayTimer.Interval = 1; }
                                else
                                {
                                    double interval_ = _nextQueuedItem.TimeStamp.Subtract(
                                        (DateTime)lastTime_).TotalMilliseconds;
                                    // Identical or backwards timestamps would give a zero or
                                    // negative interval, which System.Timers.Timer rejects. Such
                                    // gaps are raised to 1 ms.
                                    if (1 > interval_)
                                    { interval_ = 1; }
                                    _replayTimer.Interval = interval_;
                                }
                                _replayTimer.Start();
                                return ReplayResult.Success;
                            }
                            // The item is dropped without starting the timer; the caller is
                            // expected to call again at once for the next one.
                            return ReplayResult.SuccessIgnore; 
                        }
                    }
                    else
                    {
                        // An empty queue on a later call ends playback and marks the status
                        // Stopped.
                        _status = ReplayStatus.Stopped;
                        return ReplayResult.SuccessEof;
                    }
                }
            }
            // Without an OnReplay subscriber, nothing is queued and the status is left unchanged.
            return ReplayResult.CallbackNotDefined;
        }

        /// <summary>
        /// Returns at once; loading runs on a new thread and finishes through the OnInitialising
        /// and OnInitialised events. The status is set before the thread starts, so Execute's
        /// Initialising check sees it.
        /// </summary>
        public void OpenLogServer()
        {
            _status = ReplayStatus.Initialising;
            Thread thread_ = new Thread(new ThreadStart(Execute));
            thread_.Start();
        }

        public void CloseLogServer()
        {
            _status = ReplayStatus.Stopped;
            if (null != _replayTimer)
            {
                _replayTimer.Stop();
                _replayTimer = null;
            }
            // Loaded items and connection records are discarded, so a later replay needs the
            // data loaded again, and that load is signalled through OnInitialised again.
            _items.Clear();
            _connectionItems.Clear();
            _initialised = false;
        }
        #endregion

        #region ConnectionDataManagement
        /// <summary>
        /// Merges disconnect/connect pairs into the loaded log items at their time positions. The
        /// input must alternate Dc, Cn, Dc, Cn among its valid entries, starting with Dc; otherwise
        /// it returns false before anything is inserted. Invalid entries are ignored. It also
        /// returns false when no valid entry remains.
        /// </summary>
        public Boolean InsertConnectionData(List<ConnectionDataItem> items_)
        {
            // In both passes, connect_ true means a Dc is expected next and false means the
            // matching Cn.
            Boolean connect_ = true;
            List<CCDLogServerItem> itemsTmp = new List<CCDLogServerItem>();
            foreach(ConnectionDataItem incoming_ in items_)
            {
                CCDLogServerItem item_ = new CCDLogServerItem(incoming_);
                if (item_.IsValidItem)
                {
                    Boolean valid_ = ((LogServerItemType.Dc == item_.ItemType) && 
                                        (true == connect_)) ||
                                    ((LogServerItemType.Cn == item_.ItemType) &&
                                        (false == connect_));
                    if (valid_)
                    {
                        connect_ = !connect_;
                        itemsTmp.Add( item_ );
                    }
                    else
                    { return false; }
                }
            }
            if (0 < itemsTmp.Count)
            {
                int lastIndex_ = -1;
                // Reset so that the second pass again treats entries as Dc, Cn pairs in the order
                // validated above.
                connect_ = true;
                CCDLogServerItem lastItem_ = null;
                foreach (CCDLogServerItem item_ in itemsTmp)
                {
                    int insertIndex_ = -1;
                    int scanIndex_ = -1;
                    // Each scan runs over _items as it stands, so earlier pairs already inserted
                    // take part in positioning the later ones.
                    foreach(CCDLogServerItem itemsItem_ in _items)
                    {
                        ++scanIndex_;
                        // insertIndex_ becomes the first item strictly later than this record, or -1
                        // if none is later. An item with an equal timestamp stays ahead of the
                        // record.
                        if (-1 == item_.TimeStamp.CompareTo(itemsItem_.TimeStamp))
                        { 
                            insertIndex_ = scanIndex_;
                            break;      
                        }
                    }
                    // A disconnect goes at its natural position. lastIndex_ records the slot right
                    // after it, or -2 when it was appended at the end, so the following connect
                    // can check whether it lands in that exact slot.
                    if (connect_)
                    {
                        if (-1 == insertIndex_)
                        {
                            _items.Add(item_);
                            lastIndex_ = -2;
                            lastItem_ = item_;
                        }
                        else
                        {
                            _items.Insert(insertIndex_, item_);
                            lastIndex_ = insertIndex_+1;
                            lastItem_ = item_;
                        }
                    }
                    else
                    {
                        // The connect is placed directly after its disconnect when no log items
                        // fall between them; that covers both the end-of-list case and the
                        // matching-slot case.
                        Boolean error_ = false;
                        if (-1 == insertIndex_)//log message timestamp is later than the last one
                        {
                            if (lastIndex_ == -2) //last added item is the last
                            { _items.Add(item_); }
                            else //not added as the next insert failed
                            { error_ = true; }
                        }
                        else if (insertIndex_ == lastIndex_) //insertIndex_ is the last add position
                        { _items.Insert(insertIndex_, item_); }
                        else
                        { error_ = true; }

                        // When log items lie between the pair, the connect is still placed
                        // straight after the disconnect. For example, with Dc at 10:00:00 inserted
                        // at k, then log items at 10:00:05 and 10:00:30, a Cn at 10:00:20 scans to
                        // k+2, which differs from lastIndex_ k+1. It is inserted at k+1 instead
                        // and then takes the 10:00:05 timestamp below.
                        if (error_ )
                        {
                            if (-1 == insertIndex_) //log has entries later than this connection data
                            {
                                //if timestamp is earlier than the last log server entry we need to increment it by 20s
                                // A connect older than its disconnect is moved to 20 seconds after
                                // the disconnect, so the pair stays ordered. For example, a
                                // disconnect at 10:00:00 with a connect at 09:59:50 gives
                                // 10:00:20.
                                if (item_.TimeStamp.CompareTo(lastItem_.TimeStamp) < 0 )
                                { item_.TimeStamp = lastItem_.TimeStamp.AddSeconds(20); }
                                _items.Add(item_);
                            }
                            else //log has entries before and after but not between the disconnect/connect items
                            {
                                //need to add the connection item before the first message after 
                                //the initial connection and with a timestamp less than it +20seconds
                                insertIndex_ = lastIndex_;
                                //if timestamp is earlier than the last log server entry we need to increment it by 20s
                                if (item_.TimeStamp.CompareTo(lastItem_.TimeStamp) < 0)
                                { item_.TimeStamp = lastItem_.TimeStamp.AddSeconds(20); }
                                _items.Insert(insertIndex_, item_);
                            }
                        }
                        // A connect inserted in the middle takes the timestamp of the item right
                        // after it, so its time does not run past the messages that follow it. An
                        // appended connect keeps its own time.
                        if ((-1 < insertIndex_) && (insertIndex_ + 1 < _items.Count))
                        { item_.TimeStamp = _items[insertIndex_ + 1].TimeStamp; }
                    }
                    connect_ = !connect_;
                }//end for each
                // True once at least one valid pair has been merged.
                return true;
            }
            return false;
        }
        #endregion

        #region Properties
        [XmlIgnore]
        public int Size
        {
            get { return _size; }
        }

        /// <summary>
        /// Counted by a full scan of _items on every read.
        /// </summary>
        [XmlIgnore]
        public int TXCount
        {
            get 
            {
                int count_ = 0;
                foreach (CCDLogServerItem item_ in _items)
                {
                    if (LogServerItemType.Tx == item_.ItemType)
                    { ++count_; }
                }
                return count_;
            }
        }

        [XmlIgnore]
        public int RXCount
        {
            get 
            {
                int count_ = 0;
                foreach (CCDLogServerItem item_ in _items)
                {
                    if (LogServerItemType.Rx == item_.ItemType)
                    { ++count_; }
                }
                return count_;
            }
        }

        [XmlIgnore]
        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// Valid only after ScheduleNextMessage has built the queue; before that, and after a
        /// Failure result, _queue is null.
        /// </summary>
        [XmlIgnore]
        public int DynamicCount
        {
            get { return _queue.Count; }
        }

        [XmlIgnore]
        public ReplayStatus Status
        {
            get { return _status; }
        }

        [XmlIgnore]
        public List<string> SourceFilenames
        {
            get { return _sourceFilenames; }
        }

        [XmlIgnore]
        public CCDLogServerItem NextQueuedItem
        {
            get { return _nextQueuedItem; }
        }

        /// <summary>
        /// Zero until a load has produced at least one item.
        /// </summary>
        [XmlIgnore]
        public TimeSpan Duration
        {
            get
            {
                if (null != _duration)
                { return (TimeSpan)_duration; }
                return new TimeSpan(0, 0, 0);
            }
        }

        /// <summary>
        /// Playback start time plus the span of the whole log, in current-culture text. For
        /// example, a start at 14:00:00 with a log spanning 2 h 15 min gives 16:15:00. It reads
        /// "Unknown" unless playback is under way.
        /// </summary>
        [XmlIgnore]
        public string Eta
        {
            get 
            {
                if (ReplayStatus.Playing == _status)
                {
                    if (1 < _items.Count)
                    {
                        DateTime dt_ = _items[_items.Count - 1].TimeStamp;
                        TimeSpan ts_ = dt_.Subtract(_items[0].TimeStamp);
                        // _startTime is set by the same ScheduleNextMessage call that first starts
                        // a non-empty queue.
                        return _startTime.Value.Add(ts_).ToString();
                    }
                    else
                    { return DateTime.Now.ToString(); }
                }
                else
                { return "Unknown"; }
            }
        }

        [XmlIgnore]
        public ProcessRole ProcessRole
        {
            get { return _processRole; }
            set { _processRole = value; }
        }

        /// <summary>
        /// The setter replaces the list object itself, and later loads append to whichever list is
        /// in place.
        /// </summary>
        [XmlElement("conItems")]       
        public List<ConnectionDataItem> ConnectionItems
        {
            get { return _connectionItems; }
            set { _connectionItems = value; }
        }

        /// <summary>
        /// Replacing this list replaces the data that the next ScheduleNextMessage restart copies
        /// into its queue.
        /// </summary>
        [XmlElement("items")]
        public List<CCDLogServerItem> Items
        {
            get { return _items; }
            set { _items = value; }
        }
        #endregion


        #region Event Handling
        /// <summary>
        /// Private event fields with public add/remove accessors. Internal code checks the field
        /// for null to know whether anyone is subscribed.
        /// </summary>
        private event ReplayEventHandler _onReplay;

        private event HourlyUpdateEventHandler _onHourlyUpdate;


        public event ReplayEventHandler OnReplay
        {
            add { _onReplay += value; }
            remove { _onReplay -= value; }
        }

        public event HourlyUpdateEventHandler OnHourlyUpdate
        {
            add { _onHourlyUpdate += value; }
            remove { _onHourlyUpdate -= value; }
        }

        private event InitialisedEventHandler _onInitialised;

        public event InitialisedEventHandler OnInitialised
        {
            add { _onInitialised += value; }
            remove { _onInitialised -= value; }
        }

        private event InitialisingEventHandler _onInitialising;

        public event InitialisingEventHandler OnInitialising
        {
            add { _onInitialising += value; }
            remove { _onInitialising -= value; }
        }
        #endregion

        #region Attributes
        private List<string> _sourceFilenames=new List<string>();
        private List<string> _braverelLogFilenames=new List<string>();
        private byte[] _content;
        /// <summary>
        /// Parsed log items in time order, shared by loading, connection merging, playback and
        /// persistence.
        /// </summary>
        private List<CCDLogServerItem> _items= new List<CCDLogServerItem>();
        /// <summary>
        /// Playback snapshot of _items, consumed one item per ScheduleNextMessage call.
        /// </summary>
        private Queue<CCDLogServerItem> _queue;
        private object _criticalSection = new object();
        /// <summary>
        /// Written by the caller's thread, the loader thread and the timer handler. The loader
        /// reads it to stop early.
        /// </summary>
        private ReplayStatus _status;
        private int _replayIndex;
        private System.Timers.Timer _replayTimer; 
        private List<ConnectionDataItem> _connectionItems = new List<ConnectionDataItem>();
        private CCDLogServerItem _nextQueuedItem;
        private int _size;
        /// <summary>
        /// Null until a load sets it; the Duration property turns null into zero.
        /// </summary>
        private TimeSpan? _duration = null;
        /// <summary>
        /// True once OnInitialised has been raised for the current load. It moves later items into
        /// hourly batches and prevents a second OnInitialised. Only CloseLogServer resets it.
        /// </summary>
        private Boolean _initialised = false;
        private ProcessRole _processRole;
        private DateTime? _startTime = null;
        /// <summary>
        /// One collection reused for every hourly batch; it is cleared after each handler call.
        /// </summary>
        private CCDLogServerItemCollection _hourlyConnectionItems 
            = new CCDLogServerItemCollection();
        #endregion

        #region New Stuff
        private FileStream _readStream;
        private BinaryReader _reader;
        private int _sourceFileNameIndex = -1;
        private int _filePosition = -1;

        #endregion
    }

    //-------------------------------------------------------------------
    //event definitions
    public class ReplayEventArgs : EventArgs
    {
        /// <summary>
        /// Filled from one replayed item; IsFinalMessage marks the last item of the run.
        /// </summary>
        public LogServerItemType DispatchType;
        public byte[] Message;
        public DateTime TimeStamp;
        public Boolean IsFinalMessage;
    }

    public class HourlyUpdateEventArgs : EventArgs
    {
        public CCDLogServerItemCollection Items;
        /// <summary>
        /// True for batches raised during parsing and false for the closing batch raised once
        /// parsing ends.
        /// </summary>
        public Boolean MoreToFollow;
    }

    public class InitialisedEventArgs : EventArgs
    {
        public int Count;
        public List<ConnectionDataItem> ConnectionDataItems;
        /// <summary>
        /// True only when OnInitialised fires at the first hour boundary while parsing still
        /// continues.
        /// </summary>
        public Boolean MoreToFollow;
        /// <summary>
        /// Stays empty unless a log file was missing or reading the source files failed.
        /// </summary>
        public string ErrorMessage = string.Empty;
    }

    public class InitialisingEventArgs : EventArgs
    {
        /// <summary>
        /// Whole percent of the source bytes parsed, from 0 to 100.
        /// </summary>
        public int Percentage;
    }

}
