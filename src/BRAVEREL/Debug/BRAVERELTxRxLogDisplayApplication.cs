/*
 * Sends transmit and receive debug records to a separately running log display process, using
 * SendMessage with registered message ids. IsRunning finds the display process by NAME and caches
 * its HwndInfo. Write marshals each record into unmanaged memory and passes the pointer as the
 * message's lParam. A record that cannot be delivered is queued: when the display is not running,
 * when SendMessage does not return 1, or when an exception is thrown. The public Write sends
 * queued records before the new one, and ProcessQueue retries them on demand.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using Braverel.Execute;
using Braverel.Comms;
using System.Diagnostics;
using Braverel.SysUtils;

namespace Braverel.Debug
{
    public class BRAVERELTxRxLogDisplayApplication
    {
        #region Variables

        private const string NAME = @"BRAVERELTxRxLogDisplay";
        /// <summary>
        /// Holds undelivered records in arrival order. A retry that fails goes back to the end.
        /// </summary>
        private Queue<TxRxDebugData> _queue = new Queue<TxRxDebugData>();
        private BRAVERELTxRxLogDisplayWindowsMessages _braverelTxRxMessages = new BRAVERELTxRxLogDisplayWindowsMessages();
        private HwndInfo _info;

        #endregion

        private bool FindLogDisplayWindow()
        {
            Process process = Execute.Execute.GetFirstProcessByName(NAME);

            if (null != process)
            {
                _info = new HwndInfo(process);

                if (IntPtr.Zero != _info.Hwnd)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// processQueue_ is false for records taken from the queue, so a retry does not start
        /// another flush.
        /// </summary>
        private bool Write(TxRxDebugData message_, bool processQueue_)
        {
            if (IsRunning)
            {
                bool ok = false;

                if (_queue.Count > 0)
                {
                    if (processQueue_)
                    {
                        // The count is fixed before the loop because failed retries are queued
                        // again. Each record is tried once per flush: with three queued and one
                        // failing, that one ends up alone at the back before the new record is
                        // sent.
                        int count = _queue.Count;
                        for (int i = 0; i < count; i++)
                        {
                            Write(_queue.Dequeue(), false);
                        }
                    }
                }

                IntPtr ptr = IntPtr.Zero;

                try
                {
                    int size = Marshal.SizeOf(message_);
                    byte[] bytes = new byte[size];
                    ptr = Marshal.AllocHGlobal(size);
                    Marshal.StructureToPtr(message_, ptr, true);
                    Marshal.Copy(ptr, bytes, 0, size);

                    // wParam carries 0 when the direction is unknown, 1 for transmit and 2 for
                    // receive. Only 1 selects the Tx message id; 0 and 2 use
                    // the Rx message id.
                    int direction = !message_.IsTx.HasValue ? 0 : (message_.IsTx.Value) ? 1 : 2;

                    IntPtr result = WinAPI.SendMessage(_info.Hwnd, 
                        direction == 1 ? _braverelTxRxMessages.BraverelTxMessage : _braverelTxRxMessages.BraverelRxMessage, 
                        (IntPtr)direction, ptr);

                    // The record counts as delivered only when the display window returns 1.
                    ok = result.Equals((IntPtr)1);
                    if (!ok)
                    {
                        _queue.Enqueue(message_);
                    }
                }
                catch
                {
                    _queue.Enqueue(message_);
                    return false;
                }
                finally
                {
                    // SendMessage is synchronous, so the display has read the block by now and
                    // it is freed whether or not the message was delivered.
                    if (IntPtr.Zero != ptr)
                    {
                        Marshal.FreeHGlobal(ptr);
                    }
                }

                return ok;
            }

            // While the display is not running, records are kept for a later ProcessQueue or
            // Write.
            _queue.Enqueue(message_);
            return false;
        }

        public bool Write(OnTxRxDebugEventArgs message_, string applicationName_)
        {
            TxRxDebugData data = new TxRxDebugData(message_);
            data.ApplicationName = applicationName_;
            return Write(data, true);
        }

        public void ClearQueue()
        {
            _queue.Clear();
        }

        /// <summary>
        /// Tries each record queued at the time of the call once. It returns true when the queue
        /// was empty or every record was delivered: with four queued and three delivered, it
        /// returns false and one record remains.
        /// </summary>
        public bool ProcessQueue()
        {
            int undelivered = _queue.Count;

            if (undelivered > 0)
            {
                int count = undelivered;
                for (int i = 0; i < count; i++)
                {
                    if (Write(_queue.Dequeue(), false))
                    {
                        undelivered--;
                    }
                }

                return 0 == undelivered;
            }

            return true;
        }

        /// <summary>
        /// IsRunning may replace _info and search the process list, and each Write calls it.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                // If it's true then the window instance is valid; so no
                // need to search the process list again for the window.
                bool result = null != _info && null != _info.Process && !_info.Process.HasExited;

                if (!result)
                {
                    result = FindLogDisplayWindow();
                }

                return result;
            }
        }
    }
}
