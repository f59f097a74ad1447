using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using CALRIVEX.Lib.VIApi;

namespace CALRIVEX.Tests.VIApi
{
    internal static class VIApiTestHelpers
    {
        public static bool WaitUntil(Func<bool> condition, int timeoutMs = 10000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!condition())
            {
                if (sw.ElapsedMilliseconds > timeoutMs) return false;
                Thread.Sleep(50);
            }
            return true;
        }
    }

    /// <summary>A form with a UserVIAPI, as a monitor tile hosts it, on one UI thread kept for the whole test run.</summary>
    internal sealed class UserVIAPIHost : IDisposable
    {
        private static readonly Lazy<Control> uiThread = new Lazy<Control>(StartUiThread);
        private Form form;

        public UserVIAPI View { get; private set; }

        public UserVIAPIHost()
        {
            uiThread.Value.Invoke(new Action(() =>
            {
                form = new Form { Width = 320, Height = 240 };
                View = new UserVIAPI { Dock = DockStyle.Fill };
                form.Controls.Add(View);
                form.Show();
            }));
        }

        public void Dispose()
        {
            uiThread.Value.Invoke(new Action(form.Close));
        }

        private static Control StartUiThread()
        {
            Control marshal = null;
            ManualResetEvent running = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                marshal = new Control();
                marshal.CreateControl();
                // Mono's WinForms context posts to the process's first UI thread (whichever test made the first
                // control); give this one its own, set outside any callback (set in one, it ends with it)
                SynchronizationContext.SetSynchronizationContext(new ControlContext(marshal));
                marshal.BeginInvoke(new Action(() => running.Set()));
                Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            if (!running.WaitOne(10000)) throw new TimeoutException("UI thread not running");
            return marshal;
        }

        private sealed class ControlContext : SynchronizationContext
        {
            private readonly Control control;

            public ControlContext(Control control) { this.control = control; }

            public override void Post(SendOrPostCallback d, object state) { control.BeginInvoke(d, state); }

            public override void Send(SendOrPostCallback d, object state) { control.Invoke(d, state); }

            public override SynchronizationContext CreateCopy() { return this; }
        }
    }
}
