/*
 * Raises TimeReached just after each next midnight, hour or minute boundary of local time, using a
 * fresh System.Timers.Timer whose delay runs to that boundary plus 500 ms plus Offset. Start must
 * be called once to arm it; after each firing the timer is disposed and Start recomputes the
 * delay, and a system clock change rebuilds it the same way. _lock serializes firing and
 * clock-change rebuilds.
 */
using System;
using System.Timers;
using Braverel.SysUtils;

namespace GarlaTix.Timer
{
	internal class MidnightTimer : IDisposable
	{
		private string _name = "MidnightTimer";

		private bool _disposed = false;
		private System.Timers.Timer _timer = null;
		private MidnightTimerInterval _interval;
		private int _additionalOffset;
		private EventHandler _timeChangedEventHandler;
		private readonly object _lock = new object();

		public MidnightTimer(MidnightTimerInterval interval_)
		{
			_interval = interval_;
			_timeChangedEventHandler = new EventHandler(SystemEvents_TimeChanged);
			Microsoft.Win32.SystemEvents.TimeChanged += _timeChangedEventHandler; 
		}

		public event TimeReachedEventHandler TimeReached;
		private void OnTimeReached()
		{
			if (TimeReached != null)
				TimeReached();
		}

		private void SystemEvents_TimeChanged(object sender, EventArgs e)
		{
			GarlaTix.Logging.Logger.LogMessage(Name, "Clock change detected, recalculating interval.", 5);
			// After a clock change the pending delay is wrong, so it is rebuilt from the new time.
			// Before Start there is no delay to rebuild.
			lock (_lock)
			{
				if (_timer == null)
					return;
				_timer.Dispose();
				this.Start();
			}
		}

		private void TimerElapsed(object sender, ElapsedEventArgs e)
		{
			lock (_lock)
			{
				// Subscribers run under the lock before the next delay is computed, so the delay
				// is measured from when they finish and a clock change cannot rebuild mid-firing.
				_timer.Dispose();
				OnTimeReached();
				this.Start();
			}
		}

		protected void Dispose(bool disposing_)
		{
			if (!_disposed)
			{
				if (disposing_)
				{
					if (_timer != null)
						_timer.Dispose();

					Microsoft.Win32.SystemEvents.TimeChanged -= _timeChangedEventHandler; 
				}
			}
			_disposed = true;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public void Start()
		{
			DateTime now = DateTime.Now;
			double timeToNext;

			// Calculate the total number of milliseconds between now and the required time

			switch (_interval)
			{
				case MidnightTimerInterval.Midnightly:
					// At 23:59:30 this is 86,400,000 − 86,370,000 = 30,000 ms, then 30,500 ms
					// after the margin below.
					timeToNext = TimeSpan.FromDays(1).TotalMilliseconds - now.TimeOfDay.TotalMilliseconds;
					break;
				case MidnightTimerInterval.Hourly:
					// Time past the current hour subtracted from one hour: at 10:15:00, 3,600,000
					// − 900,000 = 2,700,000 ms.
					timeToNext = TimeSpan.FromHours(1).TotalMilliseconds -
									now.TimeOfDay.Subtract(new TimeSpan(now.TimeOfDay.Hours, 0, 0)).TotalMilliseconds;
					break;
				case MidnightTimerInterval.Minutely:
					timeToNext = TimeSpan.FromMinutes(1).TotalMilliseconds -
									now.TimeOfDay.Subtract(new TimeSpan(now.TimeOfDay.Hours, now.TimeOfDay.Minutes, 0)).TotalMilliseconds;
					break;
				default:
					throw new ArgumentException("Unsupported MidnightTimerInterval");
			}

			// Allow half a second for the midnight tasks to perform
			timeToNext = timeToNext + 500 + _additionalOffset;

			_timer = new System.Timers.Timer(timeToNext);
			_timer.AutoReset = true;
			_timer.Elapsed += new ElapsedEventHandler(TimerElapsed);
			Logging.Logger.LogMessage(Name, _interval.ToString() + " timer started with " + timeToNext + "ms before next event.", 5);
			_timer.Start();
		}

		public string Name
		{
			set { _name = value; }
			get { return _name; }
		}

		/// <summary>
		/// Read by Start each time, so a change applies from the next delay computed.
		/// </summary>
		public int Offset
		{
			set { _additionalOffset = value; }
			get { return _additionalOffset; }
		}
	}
}
