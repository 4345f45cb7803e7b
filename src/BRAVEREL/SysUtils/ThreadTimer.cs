/*
 * Raises Tick repeatedly on a thread of its own, every Interval milliseconds. Start sets the
 * running flag and launches Execute, which polls Environment.TickCount without waiting until Stop
 * clears that flag.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Braverel.SysUtils
{
    public class ThreadTimer
    {
        private bool _isRunning;
        private int _nextFireTickCount;
        private EventHandler _tick;

        public event EventHandler Tick
        {
            add
            {
                _tick = (EventHandler)Delegate.Combine(_tick, value);
            }
            remove
            {
                _tick = (EventHandler)Delegate.Remove(_tick, value);

            }
        }

        /// <summary>
        /// The next fire time is set before the handlers run, so handler time counts toward the
        /// interval. With an interval of 1000 and a tick at 6000, the next tick is due at 7000. A
        /// changed Interval applies from the next rescheduling.
        /// </summary>
        private void Execute()
        {
            while (_isRunning)
            {
                if (Environment.TickCount >= _nextFireTickCount)
                {
                    _nextFireTickCount = Environment.TickCount + (int)_interval;

                    if (_tick != null)
                        _tick(this, new EventArgs());

                }

            }

        }

        /// <summary>
        /// A second Start while running does nothing; the first tick is due one interval after
        /// Start.
        /// </summary>
        public void Start()
        {
            if (!_isRunning)
            {
                _isRunning = true;
                _nextFireTickCount = Environment.TickCount + (int)_interval;

                Thread thread = new Thread(this.Execute);
                thread.Start();


            }

        }

        /// <summary>
        /// The loop ends after its current pass, and Stop does not wait for the thread.
        /// </summary>
        public void Stop()
        {
            _isRunning = false;

        }

        public bool IsRunning
        {
            get { return _isRunning; }
        }

        private uint _interval = 1000;
        public uint Interval
        {
            get { return _interval; }
            // Zero is ignored and the previous interval is kept.
            set
            {
                if (value != _interval)
                {
                    if (value > 0)
                    {
                        _interval = value;

                    }

                }

            }

        }

    }

}
