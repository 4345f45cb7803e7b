using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using GarlaTix.BRAVEREL;
namespace GarlaTix.Logging
{
    /// <summary>
    /// This class is a listbox that can be used as a log output screen. It listens to the log system and
    /// prints messages to the listing.
    /// Because the messages may come from more than one thread, we must ensure that we are invoked on the
    /// UI thread. Creating the object in the UI thread does not protect us from getting log events on background
    /// threads. For this reason we don't even use a display event handler, instead we use a timer to flush the
    /// logmessages to the screen.
    /// Messages may also be filtered by module number. This is done by setting the filterByModule variable to
    /// the number of the module to display. This affects all messages, including those not logged from any module!
    /// </summary>
    [System.ComponentModel.DefaultProperty("Name")]
    public class LoggingListBox : ListBox
    {
        /// <summary>
        /// The current log level. Messages of a priority below this level will not be displayed.
        /// </summary>
        private int logLevel;
        /// <summary>
        /// The flush timer.
        /// </summary>
        private System.Threading.Timer logTimer;
        /// <summary>
        /// Because logging events arrive on a background thread, we need to push output to the foreground thread for
        /// display. This delegate and the BeginInvoke() method mean the control will handle that for us, but we must
        /// define a delagate type and keep an instance of it around.
        /// </summary>
        private loggingDelegate processLogMessages;
        /// <summary>
        /// Have we been disposed of?
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// The number of lines shown.
        /// </summary>
        private int linesDisplayed;
        /// <summary>
        /// Used to supress displaying messages.
        /// </summary>
        private int filterByModule;
        /// <summary>
        /// The maximum number of items displayed.
        /// </summary>
        private int maxItems = 1000;
        /// <summary>
        /// A queue to hold the messages. We don't want to allocate new objects each time we need one.
        /// </summary>
        private Queue<LogItem> msgList = new Queue<LogItem>();

        public LoggingListBox()
        {
            processLogMessages = new loggingDelegate(logToScreen);
            // Owner drawing lets each item be painted in its own colour in
            // LoggingListBox_DrawItem.
            DrawMode = DrawMode.OwnerDrawFixed; // So we can format text in the list.
            SetStyle(ControlStyles.ResizeRedraw, true); // To stop flickering during resize.
            DrawItem += LoggingListBox_DrawItem;
            // Keeps the height a whole number of rows, so the line count from reCalcLines matches
            // what is visible.
            IntegralHeight = true;
            reCalcLines();
        }

        /// <summary>
        /// Our destructor.
        /// </summary>
        ~LoggingListBox()
        {
            Dispose(false);
        }

        /// <summary>
        /// Resizing stuff.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            reCalcLines();
            base.OnResize(e);
        }

        /// <summary>
        /// Work out how many lines we'll need to display.
        /// </summary>
        private void reCalcLines()
        {
            // Integer division drops a partly shown row. For a height of 100 and rows of 13 this
            // gives 7 lines.
            linesDisplayed = ClientSize.Height / ItemHeight;
        }

        /// <summary>
        /// Give to colour to each items text.
        /// </summary>
        private void LoggingListBox_DrawItem(object sender, DrawItemEventArgs e)
        {
            Brush drawBrush = Brushes.Black;
            // Filling with Transparent paints nothing, so the background drawn before the item
            // remains.
            Brush clearBrush = Brushes.Transparent;

            if (Items.Count == 0)
            {
                return;
            }

            if (e.Index >= 0)
            {

                LogItem item = (LogItem)Items[e.Index];
                // Colour 0 and any value outside 1 to 7 draw in black.
                switch (item.Colour)
                {
                    case 1:
                        drawBrush = Brushes.Red;
                        break;
                    case 2:
                        drawBrush = Brushes.DarkGreen;
                        break;
                    case 3:
                        drawBrush = Brushes.DarkOrange;
                        break;
                    case 4:
                        drawBrush = Brushes.Blue;
                        break;
                    case 5:
                        drawBrush = Brushes.Fuchsia;
                        break;
                    case 6:
                        drawBrush = Brushes.DarkTurquoise;
                        break;
                    case 7:
                        drawBrush = Brushes.Purple;
                        break;
                    default:
                        drawBrush = Brushes.Black;
                        break;
                }
                e.Graphics.FillRectangle(clearBrush, e.Bounds);
                e.Graphics.DrawString(item.ToString(), e.Font, drawBrush, e.Bounds, StringFormat.GenericDefault);
            }
            return;
        }

        /// <summary>
        /// Add a new log entry.
        /// </summary>
        public void AddMessage(LogItem message)
        {
            // Called from any thread; the lock serialises with the dequeue in logToScreen.
            lock (msgList)
            {
                msgList.Enqueue(message);
            }
        }

        /// <summary>
        /// Set the filter. This currently only suppots module filtering.
        /// </summary>
        public void SetFilter(int moduleID)
        {
            filterByModule = moduleID;
            // Zero shows every module; any other value shows that module only, and the pink
            // background marks that a filter is active.
            if (moduleID == 0)
            {
                this.BackColor = System.Drawing.SystemColors.Window;
            }
            else
            {
                this.BackColor = System.Drawing.Color.LightPink;
            }
        }

        [Category("Behavior")]
        [Description("The maximum number of items to display in the control.")]
        [DefaultValue(1000)]
        public int MaximumItems
        {
            get { return maxItems; }
            set
            {
                maxItems = value;
                // Trims the oldest items straight away when the limit is lowered.
                lock (Items)
                {
                    while (Items.Count > maxItems)
                    {
                        Items.RemoveAt(0);
                    }
                }
            }
        }

        [Category("Behavior")]
        [Description("Message filtering level. Messages with a priority below this will not be displayed.")]
        [DefaultValue(0)]
        public int LoggingLevel
        {
            get
            {
                return logLevel;
            }
            set { logLevel = value; }
        }

        /// <summary>
        /// This event fires on the Timer 'thread' ie not the UI thread. This is guaranteed. See page 763 MSDN library.
        /// </summary>
        private void logTick(Object state)
        {
            // Marshals the flush onto the UI thread. BeginInvoke throws if the control's handle
            // has not been created yet or is gone; the queue then waits for a later tick.
            try
            {
                this.BeginInvoke(processLogMessages);
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// Outputs the queued log messages onto the viewable area of the list (if not filtered).
        /// </summary>
        private void logToScreen()
        {
            bool refreshItems = false;
            int width = HorizontalExtent;
            lock (Items)
            {
                if (msgList.Count > 0)
                {
                    Graphics g = CreateGraphics();
                    while (msgList.Count > 0)
                    {
                        LogItem message;
                        lock (msgList)
                        {
                            message = msgList.Dequeue();
                        }

                        // Displays a message when its level is at or below logLevel, so a higher
                        // logLevel shows more.
                        if (logLevel >= message.LogLevel)
                        {
                            if ((filterByModule == 0) ||
                                (filterByModule == message.ModuleID))
                            {
                                if (!refreshItems)
                                {
                                    // The update is begun only once something is added, so an
                                    // all-filtered batch causes no redraw.
                                    BeginUpdate();
                                    refreshItems = true;
                                }
                                Items.Add(message);
                                // The widest line seen sets the horizontal scroll extent, plus 5
                                // pixels margin; the extent only grows.
                                int newWidth = (int)(g.MeasureString(Items[Items.Count - 1].ToString(),
                                    Font).Width + 5);
                                if (newWidth > width)
                                {
                                    width = newWidth;
                                }
                                if (Items.Count > maxItems)
                                {
                                    lock (Items)
                                    {
                                        Items.RemoveAt(0);
                                    }
                                }
                            }
                        }
                    }
                    g.Dispose();
                    if (refreshItems)
                    {
                        if (Items.Count > linesDisplayed)
                        {
                            // Scrolls so the newest item sits on the last visible line.
                            TopIndex = Items.Count - linesDisplayed;
                        }
                        HorizontalExtent = width;
                        EndUpdate();
                    }
                }
            }
        }

        /// <summary>
        /// Start logging to the listing.
        /// </summary>
        public void Start()
        {
            // Flushes the queue every 250 ms, first tick at once. Calling Start twice leaves the
            // first timer running.
            logTimer = new System.Threading.Timer(logTick, null, 0, 250);
        }

        /// <summary>
        /// Stop logging to the listing.
        /// </summary>
        public void Stop()
        {
            if (logTimer != null)
            {
                logTimer.Dispose();
                logTimer = null;
            }
        }

        /// <summary>
        /// Resource clean-up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    Stop();
                }
                base.Dispose(disposing);
            }
            disposed = true;
        }

        /// <summary>
        /// Delegate for outputting to the listing. Needed as we have to output on the UI thread and
        /// the log events are coming from a background timer thread.
        /// </summary>
        private delegate void loggingDelegate();
    }
}
