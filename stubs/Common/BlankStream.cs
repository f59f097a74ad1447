// Shared by the stand-ins for the camera/recorder video controls (ipropsapi, EvApi): the stream
// they pretend to show, a blank picture, compiled into each of them.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Threading;

namespace CALRIVEX.Stubs
{
    /// <summary>
    /// Play status (-1 none, 0 live, 1 playback) and played time of a control, its blank picture,
    /// and its events: raised after the call on the context of the thread that created the control
    /// (else the thread pool), unless the stream was stopped or replaced or the enable is off by then.
    /// </summary>
    internal sealed class BlankStream
    {
        public const int NONE = -1;
        public const int LIVE = 0;
        public const int PLAY = 1;
        private const string TIME_FORMAT = "yyyy/MM/dd HH:mm:ss";

        // Created by a field initialiser, so before the control's base constructor can install a
        // WinForms context of its own.
        private readonly SynchronizationContext _context = SynchronizationContext.Current;
        private int _session;
        private DateTime _from;
        private DateTime _started;

        public BlankStream()
        {
            Status = NONE;
        }

        public int Status { get; private set; }

        /// <summary>Live: now; playback: the played time moving on; empty without a stream.</summary>
        public string FrameTime
        {
            get
            {
                if (Status == NONE) return string.Empty;
                DateTime t = Status == LIVE ? DateTime.Now : _from + (DateTime.Now - _started);
                return t.ToString(TIME_FORMAT, CultureInfo.InvariantCulture);
            }
        }

        public void Start(int status, DateTime from)
        {
            _session++;
            Status = status;
            _from = from;
            _started = DateTime.Now;
        }

        public void Stop()
        {
            _session++;
            Status = NONE;
        }

        /// <summary>Moves the played time; -1 without a stream or for a time that does not parse.</summary>
        public int MoveTo(string timedate)
        {
            DateTime at;
            if (Status == NONE || !ParseTime(timedate, out at)) return -1;
            _from = at;
            _started = DateTime.Now;
            return 0;
        }

        /// <summary>"yyyy/MM/dd HH:mm:ss", a 'U' between date and time allowed.</summary>
        public static bool ParseTime(string timedate, out DateTime time)
        {
            time = DateTime.MinValue;
            return !string.IsNullOrEmpty(timedate)
                && DateTime.TryParse(timedate.Replace('U', ' '), CultureInfo.InvariantCulture, DateTimeStyles.None, out time);
        }

        public static string Format(DateTime time)
        {
            return time.ToString(TIME_FORMAT, CultureInfo.InvariantCulture);
        }

        /// <summary>A blank picture of the given size, or null without a stream.</summary>
        public Image Picture(Size size)
        {
            if (Status == NONE) return null;
            Bitmap bmp = new Bitmap(size.Width, size.Height, PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.Black);
            }
            return bmp;
        }

        /// <summary>Writes the picture: 0, or -1 without a stream or when the file cannot be written.</summary>
        public int Save(Size size, string fileName, ImageFormat format)
        {
            Image image = Picture(size);
            if (image == null) return -1;
            try
            {
                image.Save(fileName, format);
                return 0;
            }
            catch (Exception)
            {
                return -1;
            }
            finally
            {
                image.Dispose();
            }
        }

        public void Post<T>(object sender, Func<int> enable, Func<EventHandler<T>> handler, T args) where T : EventArgs
        {
            int session = _session;
            SendOrPostCallback raise = state =>
            {
                EventHandler<T> h = handler();
                if (session == _session && enable() != 0 && h != null) h(sender, args);
            };
            if (_context != null) _context.Post(raise, null);
            else ThreadPool.QueueUserWorkItem(state => raise(state));
        }
    }
}
