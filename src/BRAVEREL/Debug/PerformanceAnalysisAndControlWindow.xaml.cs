using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Diagnostics;
using System.Timers;
using System.Windows.Threading;
using System.ComponentModel;

namespace Braverel.Debug
{
	/// <summary>
	/// Performance Analysis and Control.
	/// </summary>
	/// <example>
	/// <para>The window can be created by simply passing the process name, and it will
	/// monitor its usage:</para>
	/// <code>
	/// PerformanceAnalysisAndControlWindow PAAC = new PerformanceAnalysisAndControlWindow(app.ProcessName);
	/// PAAC.ShowInTaskbar = false;
	/// PAAC.Show();
	/// 
	/// PAAC.CloseWindow()
	/// </code>
	/// </example>
	/// <summary>
	/// Interaction logic for PerformanceAnalysisAndControlWindow.xaml
	/// </summary>
	/// <remarks>Note: If the initialValue_ is <c>null</c>,
	/// there is NO CPU Limiter control at the top of the screen in the row definitions.</remarks>
	public partial class PerformanceAnalysisAndControlWindow : Window
	{
		/// <summary>Event Handler for the On Delay Change event.</summary>
		public event OnCPUDelayChangeEventHandler OnDelayChange
		{
			// These accessors expose the private delegate fields, so SetCpu and CpuChangeRelease
			// can invoke them directly.
			add
			{
				_onDelayChange += value;
			}
			remove
			{
				_onDelayChange -= value;
			}
		}

        /// <summary>Event Handler for the On CPU Peak.</summary>
        public event OnCPUPeakEventHandler OnCPUPeak
        {
            add
            {
                _onCPUPeak += value;
            }
            remove
            {
                _onCPUPeak -= value;
            }
        }

		/// <summary>Gets the peak CPU in percent.</summary>
		/// <returns>uint</returns>
		public uint PeakCpu
        {
            // The bar value is a double holding a whole percentage, so the cast loses nothing.
            get { return (uint)pbPkCpu.Value; }
        }

		/// <summary>Calculates the average CPU percent</summary>
		/// <returns>uint</returns>
		public uint AverageCpu
        {
            // This returns the last average pushed to the bar, which is not recomputed on read.
            get { return (uint)pbAvCpu.Value; }
        }

        private Timer _cpuTimer = new Timer();
        private bool _canClose = false;
        private OnCPUDelayChangeEventHandler _onDelayChange;
        private OnCPUPeakEventHandler _onCPUPeak;
        private string _processName = string.Empty;
        private double _previousValue = 0;
        private int _currentCpuPercentage = 0;
        private int _peakCpuPercentage = 0;
        /// <summary>This attribute needs to be nullable to call it unititiated
        /// the first time it is accessed.</summary>
        private bool? _status = null;

		/// <summary>Total CPU pecent together.</summary>
		/// <remarks>Accessible through <see cref="AverageCpu"/> division</remarks>
		private uint _total = 0;

		/// <summary>Total number of passes (passed CPU call to make Average).</summary>
		/// <remarks>Accessible through <see cref="AverageCpu"/> division</remarks>
		private uint _passes = 0;

		/// <summary>Initialises a new instance of the CPU Peak window.</summary>
		/// <param name="processName_">The process name to monitor.</param>
        /// <remarks>Note: This version of the control will disable the CPU Limiter controls:
		/// The slider and information row definitions are 0 height.</remarks>
        public PerformanceAnalysisAndControlWindow(string processName_)
        {
            InitializeComponent();
            this.Initialise(null, 500, processName_);
        }

		/// <summary>Initialises a new instance of the CPU Peak window.</summary>
		/// <param name="frequency_">The times in milliseconds to check the CPU.</param>
		/// <param name="processName_">The process name to monitor.</param>
		/// <remarks>Note: This version of the control will disable the CPU Limiter controls:
		/// The slider and information row definitions are 0 height.</remarks>
        public PerformanceAnalysisAndControlWindow(uint frequency_, string processName_)
        {
            InitializeComponent();
            this.Initialise(null, frequency_, processName_);
        }

		/// <summary>Initialises a new instance of the CPU Peak window.</summary>
		/// <param name="initialValue_">Sets the initial value of the slider in milliseconds</param>
		/// <param name="frequency_">The times in milliseconds to check the CPU.</param>
		/// <param name="processName_">The process name to monitor.</param>
        public PerformanceAnalysisAndControlWindow(uint initialValue_, uint frequency_, string processName_)
        {
            InitializeComponent();
            this.Initialise(initialValue_, frequency_, processName_);
        }

		/// <summary>The actual initialiser method.</summary>
		/// <param name="initialValue_">Sets the initial value of the slider in milliseconds</param>
		/// <param name="frequency_">The times in milliseconds to check the CPU.</param>
		/// <param name="processName_">The process name to monitor.</param>
        private void Initialise(uint? initialValue_, uint frequency_, string processName_)
        {
            // The name is used both as the counter instance name and for the running check, so it
            // cannot be empty.
            if (null == processName_ || 0 == processName_.Length)
                throw new Exception("The processName_ argument may not be null or zero length.");

            // Timer.Interval must be greater than zero, so 0 is rejected here with a clearer
            // message.
            if (0 == frequency_)
                throw new Exception("The frequency_ argument must be at least 1 (millisecond)");
            
            this.Title += processName_;
            _processName = processName_;

            // A null initial value means there is no delay control. Its rows collapse, and the
            // slider keeps its XAML default of 0.
            if (null == initialValue_)
			{
                this.rdCpuDelay.Height = new GridLength(0);
				this.rdCpuDelayTitle.Height = new GridLength(0);
				// 45 is the combined height of the two hidden rows (20 + 25), so the window
				// shrinks by exactly the space they gave up.
				this.Height -= 45;
			}
            else
                sCpu.Value = (double)initialValue_;

            // This baseline stops the first mouse release from raising a delay change when the
            // value has not moved.
            _previousValue = sCpu.Value;
            // The interval is in milliseconds. Each tick also sleeps about 101 ms inside GetCpu.
            _cpuTimer.Interval = frequency_;
            _cpuTimer.Elapsed += new ElapsedEventHandler(CPUTimer);
            _cpuTimer.Start();
        }

		/// <summary>This is the actual method that displays the CPU percentage usage.</summary>
		/// <remarks>Handles displaying all three progress bars</remarks>
        private void SetCpu()
        {
            // The peak only ever rises. It is never reset while the window exists.
            if (_currentCpuPercentage > _peakCpuPercentage)
            {
                _peakCpuPercentage = _currentCpuPercentage;
                pbPkCpu.Value = _peakCpuPercentage;
                tbPkCpuPct.Text = _peakCpuPercentage.ToString() + "%";
                // Colour bands: exactly 100 is bold red, 85-99 is red, 30-84 is orange, and 0-29
                // is light green.
                if (100 == _peakCpuPercentage)
                {
                    tbPkCpuPct.FontWeight = FontWeights.Bold;
                    tbPkCpuPct.Foreground = Brushes.Red;
                }
                else if (_peakCpuPercentage > 84)
                {
                    tbPkCpuPct.FontWeight = FontWeights.Normal;
                    tbPkCpuPct.Foreground = Brushes.Red;
                }
                else if (_peakCpuPercentage > 29)
                {
                    tbPkCpuPct.FontWeight = FontWeights.Normal;
                    tbPkCpuPct.Foreground = Brushes.Orange;
                    pbPkCpu.Foreground = Brushes.Orange;
                }
                else
                {
                    tbPkCpuPct.FontWeight = FontWeights.Normal;
                    tbPkCpuPct.Foreground = Brushes.LightGreen;
                }

                // The peak event is raised on the UI thread, because SetCpu is only run through
                // the Dispatcher.
                if (null != _onCPUPeak)
                {
                    var pea = new OnCPUPeakEventArgs();
                    pea.Percentage = (uint)_peakCpuPercentage;
                    _onCPUPeak(this, pea);
                }
            }

			//Do the current information
            pbCpu.Value = _currentCpuPercentage;
            tbCpuPct.Text = _currentCpuPercentage.ToString() + "%";
            if (100 == _currentCpuPercentage)
            {
                tbCpuPct.FontWeight = FontWeights.Bold;
                tbCpuPct.Foreground = Brushes.Red;
            }
            else if (_currentCpuPercentage > 84)
            {
                tbCpuPct.FontWeight = FontWeights.Normal;
                tbCpuPct.Foreground = Brushes.Red;
            }
            else if (_currentCpuPercentage > 29)
            {
                tbCpuPct.FontWeight = FontWeights.Normal;
                tbCpuPct.Foreground = Brushes.Orange;
            }
            else
            {
                tbCpuPct.FontWeight = FontWeights.Normal;
                tbCpuPct.Foreground = Brushes.LightGreen; 
            }

			//Do the average
            var average = _total / _passes;
            if (pbAvCpu.Value != average)
            {
                pbAvCpu.Value = average;
                tbAvCpuPct.Text = average.ToString() + "%";
            }
            if (100 == average)
            {
                tbAvCpuPct.FontWeight = FontWeights.Bold;
                tbAvCpuPct.Foreground = Brushes.Red;
            }
            else if (average > 84)
            {
                tbAvCpuPct.FontWeight = FontWeights.Normal;
                tbAvCpuPct.Foreground = Brushes.Red;
            }
            else if (average > 29)
            {
                tbAvCpuPct.FontWeight = FontWeights.Normal;
                tbAvCpuPct.Foreground = Brushes.Orange;
            }
            else
            {
                tbAvCpuPct.FontWeight = FontWeights.Normal;
                tbAvCpuPct.Foreground = Brushes.LightGreen; 
            }
        }

		/// <summary>Gets the CPU Percentage.</summary>
		/// <returns>int</returns>
        private int GetCpu()
        {
            int currentCpu = 0;
            PerformanceCounter pc;
            if (true == Execute.Execute.IsProcessRunning(_processName))
            {
                if (null == _status || false == _status)
                {
                    _status = true;
                    // The status starts as null, so the first check always shows either the
                    // running or the not-running message. After that, the message is only redrawn
                    // when the state flips.
                    Dispatcher.BeginInvoke(new Action(() => { this.ErrorStatus(); }));
                }

                // A new counter is opened and disposed on every tick, so a process that restarts
                // under the same name is picked up again.
                pc = new PerformanceCounter("Process", "% Processor Time", _processName);
                try
                {
                    // The first NextValue call on a new counter only primes it and returns 0, so a
                    // second sample taken after this pause is the real reading over that roughly 101
                    // ms window.
                    pc.NextValue();
                    System.Threading.Thread.Sleep(101);
                    // The counter adds up time across all cores, so it can exceed 100; dividing by the
                    // core count brings it back to 0-100. For example, on 4 cores a reading of 199.6
                    // rounds to 200, and 200 / 4 gives 50. Convert.ToInt32 rounds first, then the
                    // integer division truncates.
                    currentCpu = Convert.ToInt32(pc.NextValue()) / Environment.ProcessorCount;
                    // Passes and the total only grow while the process is running, so the average
                    // leaves out the time it was down.
                    ++_passes;
                    _total += (uint)currentCpu; //Must be cast back :( as can't add uint to int.
                }
                finally
                {
                    // The counter is closed even when the process exits before a read throws.
                    pc.Close();
                    pc.Dispose();
                }
                return currentCpu;
            }
            else
            {
                if (null == _status || true == _status)
                {
                    _status = false;
                    // ErrorStatus clears the display to 0, so the next reading is compared with 0.
                    _currentCpuPercentage = 0;
                    // This runs on the timer thread, so the display change is queued to the UI
                    // thread rather than done here.
                    Dispatcher.BeginInvoke(new Action(() => { this.ErrorStatus(); }));
                }
            }
            // -1 is the not-running marker that CPUTimer tests for.
            return -1;
        }

		/// <summary>This method is for disabling the current display for a down status.</summary>
        private void ErrorStatus()
        {
            if (false == _status)
            {
                tbStatus.Foreground = Brushes.Red;
                tbStatus.Text = "Process \"" + _processName + "\" is not running";
                 //Clear the display:
                pbCpu.Value = 0;
                tbCpuPct.Text = "0%";
            }
            else
            {
                tbStatus.Foreground = Brushes.Green;
                tbStatus.Text = "Monitoring process \"" + _processName + "\"";
            }
        }

		/// <summary>Event handler for the window closing event.</summary>
		/// <param name="sender" type="Window">The sending Window object.</param>
		/// <param name="e" type="CancelEventArgs">Passes any cancel request from the Close method.</param>
        private void WindowClosing(object sender, CancelEventArgs e)
        {
            // A plain Close or the title-bar button only hides the window, and the timer keeps
            // sampling. Only CloseWindow sets _canClose, which lets the window really close and
            // stops the timer.
            e.Cancel = !_canClose;
            if (e.Cancel)
                this.Hide();
            else
                _cpuTimer.Stop();
        }

        /// <summary>Event handler for the slider change event.</summary>
        private void CpuChange(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            tbCpu.Text = "CPU Delay: ";
            if (0 == sCpu.Value)
                tbCpu.Text += "OFF";
            else
                tbCpu.Text += ((int)sCpu.Value).ToString() + "ms";
        }

        /// <summary>Event handler for the mouse up event.</summary>
        private void CpuChangeRelease(Object sender, MouseButtonEventArgs e)
        {
            // Listeners are told only when the mouse is released, not on every ValueChanged while
            // dragging. _previousValue only moves when a listener exists and the value really
            // differs, so a release with no change raises nothing.
            if (null != _onDelayChange && _previousValue != sCpu.Value)
            {
                _previousValue = sCpu.Value;
                var odcea = new OnCPUDelayChangeEventArgs();
                    // The slider runs from 0 to 1000, and the cast drops the fraction. A delay of
                    // 0 is shown as OFF.
                    odcea.Delay = (uint)sCpu.Value;
                _onDelayChange(this, odcea);
            }
        }

		/// <summary>The main timer event method that calls getting the status
		/// and number of passes.</summary>
		/// <param name="sender">Not used, inherited parameter.</param>
		/// <param name="e">Not used, inherited parameter.</param>
		private void CPUTimer(object sender, ElapsedEventArgs e)
        {
            // A frequency below the time GetCpu takes lets ticks overlap on pool threads. A tick
            // that comes while the last one still samples is skipped, so the totals and the
            // status are changed by one tick at a time.
            if (!System.Threading.Monitor.TryEnter(_cpuTimer))
                return;
            try
            {
                int percentage = GetCpu();
                // -1 means the process is not running. A reading equal to the last one queues no
                // redraw, so the peak and average bars are only refreshed when the current value
                // changes.
                if (percentage != _currentCpuPercentage && -1 < percentage)
                {
                    _currentCpuPercentage = percentage;
                    // System.Timers.Timer raises Elapsed on a thread-pool thread, so every control
                    // update has to go through the Dispatcher.
                    Dispatcher.BeginInvoke(new Action(() => { this.SetCpu(); }));
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(_cpuTimer);
            }
        }

        /// <summary>Closes the Window.</summary>
        public void CloseWindow()
        {
            // This must be set before Close, because WindowClosing reads it to decide whether to
            // cancel.
            _canClose = true;
            Close();
        }

        /// <summary>Overrides the .NET ToString method and returns the value of the processName</summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            return _processName;
        }
    }

	/// <summary>The CPU Delay Change Event</summary>
	/// <param name="sender">Event sending object</param>
	/// <param name="e">Event arguments that contain the value</param>
    public delegate void OnCPUDelayChangeEventHandler(object sender, OnCPUDelayChangeEventArgs e);

	/// <summary>The Peak CPU Event</summary>
	/// <param name="sender">Event sending object</param>
	/// <param name="e">Event arguments that contain the value</param>
    public delegate void OnCPUPeakEventHandler(object sender, OnCPUPeakEventArgs e);

    /// <summary>CPU Delay Change Event Arguments</summary>
    public class OnCPUDelayChangeEventArgs : EventArgs
    {
        /// <summary>Delay Value</summary>
        public uint Delay;

		/// <summary>Completes initialisation of CPUDelayEventArgs</summary>
		public OnCPUDelayChangeEventArgs() { }
	}

	/// <summary>CPU Peak Values Event Arguments</summary>
	public class OnCPUPeakEventArgs : EventArgs
	{
		/// <summary>Percentage</summary>
		public uint Percentage;

		/// <summary>Completes initialisation of CPU Event Arguments</summary>
		public OnCPUPeakEventArgs() { }
	}
}
