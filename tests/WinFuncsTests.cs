/*
 * Tests WinFuncs window lookup and WinAPI.SendMessage against real WinForms windows with
 * User32StandIn installed. The first test builds a shown form with a button child and a form that
 * is never shown, then checks finding by class and caption, child listing, show states, process
 * lookup and hex formatting. The second test puts one receiving window on the test thread and one
 * on a background message-loop thread, then traces a send that crosses threads and calls back into
 * the waiting sender.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Braverel.SysUtils;
using Stubs;
using Xunit;

namespace Braverel.Tests
{
    public class WinFuncsTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the install runs before every test.
        /// </summary>
        public WinFuncsTests()
        {
            User32StandIn.Install();
        }

        [Fact]
        public void FindsWindowsByClassCaptionChildAndProcess()
        {
            using (Form form = new Form { Text = "WinFuncs find me", StartPosition = FormStartPosition.Manual })
            using (Form other = new Form { Text = "WinFuncs other" })
            {
                Button button = new Button { Text = "child" };
                form.Controls.Add(button);
                form.Show();
                Application.DoEvents();

                Assert.Contains(form.Handle, WinFuncs.GetWindows());
                // The class list is split on semicolons, and the caption matches despite different
                // casing. The button is left out because its caption is "child".
                Assert.Equal(new List<IntPtr> { form.Handle }, WinFuncs.GetWindows("Button; Form;", "winfuncs FIND me"));
                Assert.Empty(WinFuncs.GetWindows("Button", "WinFuncs find me"));
                // The other form was never shown, so hidden windows are still found.
                Assert.Contains(other.Handle, WinFuncs.GetWindows("Form"));
                Assert.Equal(new List<IntPtr> { button.Handle }, WinFuncs.GetChildWindows(form.Handle));

                // A shown form reports Normal and one never shown reports Hide. A zero handle
                // gives Null rather than throwing.
                Assert.Equal(ShowWindowCommands.Normal, WinFuncs.GetWindowShowCommand(form.Handle));
                Assert.Equal(ShowWindowCommands.Hide, WinFuncs.GetWindowShowCommand(other.Handle));
                form.WindowState = FormWindowState.Minimized;
                Assert.Equal(ShowWindowCommands.ShowMinimized, WinFuncs.GetWindowShowCommand(form.Handle));
                Assert.Equal(ShowWindowCommands.Null, WinFuncs.GetWindowShowCommand(IntPtr.Zero));

                Process self = Process.GetCurrentProcess();
                // The shown form is expected here, not the hidden one.
                Assert.Equal(form.Handle, WinFuncs.GetWindow(self).Hwnd);
                Assert.Equal(form.Handle, WinFuncs.GetInfo(new[] { self })[0].Hwnd);
                HwndInfo info = WinFuncs.GetInfo(new List<IntPtr> { button.Handle })[0];
                Assert.Equal(self.Id, info.Process.Id);
                // Passing false skips the process lookup, which leaves Process null.
                Assert.Null(WinFuncs.GetInfo(new List<IntPtr> { button.Handle }, false)[0].Process);
                // The expected text is uppercase hex with no prefix or padding.
                Assert.Equal(form.Handle.ToInt64().ToString("X"), WinFuncs.IntPtrToHex(form.Handle));
            }
        }

        private class Receiver : NativeWindow
        {
            public Func<Message, IntPtr> Handler;
            public Thread Thread;

            public Receiver()
            {
                CreateHandle(new CreateParams { Caption = "receiver" });
                Thread = Thread.CurrentThread;
            }

            /// <summary>
            /// Only messages at WM_APP (0x8000) and above reach Handler, so Handler must be set
            /// before such a message arrives. Lower messages keep the default handling.
            /// </summary>
            protected override void WndProc(ref Message message_)
            {
                if (message_.Msg >= 0x8000)
                {
                    message_.Result = Handler(message_);
                }
                else
                {
                    base.WndProc(ref message_);
                }
            }
        }

        [Fact]
        public void SendMessageRunsTheWindowOnItsThreadAndWaitsReentrantly()
        {
            Receiver local = new Receiver { Handler = m_ => (IntPtr)(m_.LParam.ToInt32() + 1) };
            Receiver remote = null;
            // The event makes sure remote is assigned before the test thread reads it.
            ManualResetEvent created = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                remote = new Receiver();
                created.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.Start();
            created.WaitOne();

            Func<IntPtr, int, IntPtr, IntPtr, IntPtr?> host = User32StandIn.HostSendMessage;
            // Only handle 0x5EED gets an answer, which is lParam times ten. Any other handle gets
            // null.
            User32StandIn.HostSendMessage = (h_, m_, w_, l_) => h_ == (IntPtr)0x5EED ? (IntPtr?)(l_.ToInt32() * 10) : null;
            Thread ranOn = null;
            remote.Handler = m_ =>
            {
                ranOn = Thread.CurrentThread;
                // Back to a window of the waiting sender's thread, and to a host handle.
                int back = WinAPI.SendMessage(local.Handle, (uint)0x8001, IntPtr.Zero, m_.LParam).ToInt32();
                return (IntPtr)(back + WinAPI.SendMessage(0x5EED, 0x8002, 0, -3));
            };
            try
            {
                // Remote receives 40 and sends it back to local. Local runs on the blocked test
                // thread and answers 41. The host handle then answers -3 * 10 = -30, which gives
                // 11.
                Assert.Equal(41 - 30, WinAPI.SendMessage(remote.Handle, (uint)0x8003, IntPtr.Zero, (IntPtr)40).ToInt32());
                Assert.Same(remote.Thread, ranOn);
                // The int overload reaches the same window, and local adds one to 7.
                Assert.Equal(8, WinAPI.SendMessage(local.Handle.ToInt32(), 0x8004, 0, 7));
            }
            finally
            {
                User32StandIn.HostSendMessage = host;
                // The new handler ends the background loop once the next message arrives. Join is
                // limited to 2000 ms so a stuck thread cannot hang the run.
                remote.Handler = m_ => { Application.ExitThread(); return IntPtr.Zero; };
                WinAPI.SendMessage(remote.Handle, (uint)0x8005, IntPtr.Zero, IntPtr.Zero);
                thread.Join(2000);
            }
        }
    }
}
