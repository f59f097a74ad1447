// Stand-in for the ASR-500 recorder decoder-renderer SDK (EvAPI); the vendor control cannot be had.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using CALRIVEX.Stubs;

namespace CALRIVEX.Lib.EvApi
{
    /// <summary>
    /// Video control of an ASR-500 recorder. It keeps the values it is given and answers with them.
    /// Open, StartLive and Play succeed once IPAddr is set; the stream is a blank 640x480 picture.
    /// After StartLive (status 0) or Play (status 1) the play status, and for Play the record
    /// status, follow (see BlankStream) while their enables are on. Mouse input on the control
    /// becomes the ev mouse events.
    /// </summary>
    public class UserEvAPI : UserControl
    {
        /// <summary>What a monitor window shows.</summary>
        public struct MonitorInfo
        {
            public IntPtr WindowHandle;
            public string FrameTime;
            public int ResolutionWidth;
            public int ResolutionHeight;
            public int PicturePosTopX;
            public int PicturePosTopY;
            public int PicturePosBottomX;
            public int PicturePosBottomY;
        }

        private static readonly Size PictureSize = new Size(640, 480);

        private readonly BlankStream _stream = new BlankStream();
        private bool _opened;

        public UserEvAPI()
        {
            BackColor = Color.Black;
        }

        public event EventHandler<MouseArgs> evMouseUp;
        public event EventHandler<MouseArgs> evMouseDown;
        public event EventHandler<MouseArgs> evMouseWheel;
        public event EventHandler<MouseArgs> evMouseDblclick;
        public event EventHandler<ErrorArgs> evError;
        public event EventHandler<PSAPIPlayStatusArgs> evPSAPIPlayStatus;
        public event EventHandler<RecordStatus> evRecordStatus;

        #region settings and status
        public string IPAddr { get; set; }
        public ushort Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public int HttpTimeout { get; set; }
        public int ErrorEnable { get; set; }
        public int PSAPIPlayStatusEnable { get; set; }
        public int RecordStatusEnable { get; set; }
        public int MouseUpEnable { get; set; }
        public int MouseDownEnable { get; set; }
        public int MouseWheelEnable { get; set; }
        public int MouseMoveEnable { get; set; }
        public int DblclickEnable { get; set; }
        /// <summary>-1 no stream, 0 live, 1 playback.</summary>
        public int PSAPIPlayStatus { get { return _stream.Status; } }
        public int Speed { get; private set; }
        public string FrameTime { get { return _stream.FrameTime; } }
        public int ResolutionWidth { get { return _stream.Status == BlankStream.NONE ? 0 : PictureSize.Width; } }
        public int ResolutionHeight { get { return _stream.Status == BlankStream.NONE ? 0 : PictureSize.Height; } }
        public int GapClearImage { get; set; }
        public int PictureFitMode { get; set; }
        /// <summary>The picture fills the control.</summary>
        public int PicturePosTopX { get { return 0; } }
        public int PicturePosTopY { get { return 0; } }
        public int PicturePosBottomX { get { return ClientSize.Width; } }
        public int PicturePosBottomY { get { return ClientSize.Height; } }
        public int AudioRcvEnable { get; set; }
        public int Mute { get; set; }
        public int Volume { get; set; }
        public int FastLiveMode { get; set; }
        public int FastPlayMode { get; set; }
        public int SleepMilliseconds { get; set; }
        public int AutoLowRateModeTime { get; set; }
        public int SetFrameFullrateTimerIntervalReversePlay { get; set; }
        public int SkipRecordGap { get; set; }
        public int PlaySearchInterval { get; set; }
        public int PlayCacheInterval { get; set; }
        public int PlayStartFrameThresh { get; set; }
        public int RevPlaySearchInterval { get; set; }
        public int RevPlayCacheInterval { get; set; }
        public int HispeedPlaySearchInterval { get; set; }
        public int HispeedPlayCacheInterval { get; set; }
        public int HispeedPlayStartFrameThresh { get; set; }
        public int HispeedRevPlaySearchInterval { get; set; }
        public int HispeedRevPlayCacheInterval { get; set; }
        public int FramePlaySearchInterval { get; set; }
        public int FramePlayCacheInterval { get; set; }
        public int FrameRevPlaySearchInterval { get; set; }
        public int FrameRevPlayCacheInterval { get; set; }
        #endregion

        #region connection and playback
        public int Open()
        {
            _opened = !string.IsNullOrEmpty(IPAddr);
            return _opened ? 0 : -1;
        }

        public void Close()
        {
            _opened = false;
            _stream.Stop();
        }

        public bool IsOpened()
        {
            return _opened;
        }

        /// <summary>The recorder's cameras are listed in the order of their IDs.</summary>
        public uint CameraID2Index(uint cameraID)
        {
            return cameraID;
        }

        public int StartLive(uint cameraIndex)
        {
            return Start(cameraIndex, BlankStream.LIVE, DateTime.Now);
        }

        public int Play(uint cameraIndex, string timedate)
        {
            DateTime from;
            if (!BlankStream.ParseTime(timedate, out from)) return -1;
            return Start(cameraIndex, BlankStream.PLAY, from);
        }

        public int PlayControl(int command, int speed)
        {
            if (_stream.Status == BlankStream.NONE) return -1;
            Speed = speed;
            return 0;
        }

        public int PlayControlByTime(string timedate)
        {
            return _stream.MoveTo(timedate);
        }

        public int MultiSyncPause()
        {
            return _stream.Status == BlankStream.NONE ? -1 : 0;
        }

        public int MultiSyncTime(string timedate, int isDst)
        {
            return _stream.MoveTo(timedate);
        }
        #endregion

        #region picture
        public void ClearImage()
        {
            Invalidate();
        }

        public int GetPicturePosition()
        {
            return 0;
        }

        /// <summary>A blank picture of the stream's size, or null without a stream.</summary>
        public Image SnapShot()
        {
            return _stream.Picture(PictureSize);
        }

        /// <summary>Writes the picture as a bitmap for a .bmp name, else as JPEG.</summary>
        public int SaveImage(string fileName)
        {
            bool bmp = string.Equals(Path.GetExtension(fileName), ".bmp", StringComparison.OrdinalIgnoreCase);
            return _stream.Save(PictureSize, fileName, bmp ? ImageFormat.Bmp : ImageFormat.Jpeg);
        }
        #endregion

        #region mouse input
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (MouseDownEnable != 0 && evMouseDown != null) evMouseDown(this, ToArgs(e, 0, e.Location));
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (MouseUpEnable != 0 && evMouseUp != null) evMouseUp(this, ToArgs(e, 0, e.Location));
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (DblclickEnable != 0 && evMouseDblclick != null) evMouseDblclick(this, ToArgs(e, 0, e.Location));
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (MouseWheelEnable != 0 && evMouseWheel != null) evMouseWheel(this, ToArgs(e, e.Delta, PointToScreen(e.Location)));
        }

        private static MouseArgs ToArgs(MouseEventArgs e, int wheel, Point at)
        {
            return new MouseArgs(MouseBits.Button(e.Button), MouseBits.Shift(), wheel, at.X, at.Y);
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            Close();
            base.Dispose(disposing);
        }

        private int Start(uint cameraIndex, int status, DateTime from)
        {
            if (string.IsNullOrEmpty(IPAddr)) return -1;
            _stream.Start(status, from);
            Speed = 1;
            _stream.Post(this, () => PSAPIPlayStatusEnable, () => evPSAPIPlayStatus, new PSAPIPlayStatusArgs(status, cameraIndex));
            if (status == BlankStream.PLAY)
            {
                _stream.Post(this, () => RecordStatusEnable, () => evRecordStatus, new RecordStatus(1, BlankStream.Format(from), 0, null, 0));
            }
            return 0;
        }
    }
}
