// Stand-in for the i-PRO decoder-renderer SDK (PSAPI) that the tiles and thumbnails drive; the vendor control cannot be had.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using CALRIVEX.Stubs;

namespace CALRIVEX.Lib.ipropsapi
{
    /// <summary>
    /// Video control of a camera or network recorder. It keeps the values it is given and answers
    /// with them. Open, Connect, PlayLive and Play succeed once IPAddr is set; the stream is a blank
    /// picture of the set resolution (the resolution of the stream format, taken as the width, 4:3).
    /// After PlayLive (status 0) or Play (status 1) the play status, for Play the record status,
    /// and the image refresh follow (see BlankStream), each only while its enable is on. Mouse
    /// input on the control becomes the mouse events.
    /// </summary>
    public class UserPsapi : UserControl
    {
        public enum FCropStyleNum { OriginalStyle = 0 }

        public enum SnapShotMode { None = 0 }

        private const int FORMAT_H264 = 3;
        private const int DEFAULT_WIDTH = 640;

        private readonly BlankStream _stream = new BlankStream();
        private readonly Dictionary<string, int[]> _kept = new Dictionary<string, int[]>();
        private readonly Dictionary<int, string> _titles = new Dictionary<int, string>();
        private int _veStatus;

        public UserPsapi()
        {
            UID = -1;
            BackColor = Color.Black;
            DigitalZoom = 10;
        }

        public new event EventHandler<OnMouseArgs> MouseUp;
        public new event EventHandler<OnMouseArgs> MouseDown;
        public new event EventHandler<OnMouseArgs> MouseMove;
        public event EventHandler<OnMouseArgs> DblClick;
        public new event EventHandler<OnMouseWArgs> MouseWheel;
        public event EventHandler<OnErrorArgs> OnError;
        public event EventHandler<OnStatusArgs> OnPlayStatus;
        public event EventHandler<OnRecordStatusArg> OnRecordStatus;
        public event EventHandler<NONEArgs> OnImageRefresh;

        #region connection and event enables
        public int UID { get; private set; }
        public int DeviceType { get; set; }
        public string IPAddr { get; set; }
        public int HttpPort { get; set; }
        public int HttpTimeout { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public int MPEG4Port { get; set; }
        public int H264Port { get; set; }
        public string MulticastAddr { get; set; }
        public int MulticastAutoConf { get; set; }
        public int InternetMode { get; set; }
        public int StreamFormat { get; set; }
        public int StreamNumber { get; set; }
        public int OnErrorEnable { get; set; }
        public int OnPlayStatusEnable { get; set; }
        public int OnRecordStatusEnable { get; set; }
        public int OnImageRefreshEnable { get; set; }
        public int MouseUpEnable { get; set; }
        public int MouseDownEnable { get; set; }
        public int MouseWheelEnable { get; set; }
        public int MouseMoveEnable { get; set; }
        public int DblClickEnable { get; set; }
        #endregion

        #region picture, decoding, playback and audio
        public int MPEG4Resolution { get; set; }
        public int H264Resolution { get; set; }
        public int JPEGResolution { get; set; }
        /// <summary>0 while a picture is shown (ImageResolutionWidth/Height hold its size), else -1.</summary>
        public int GetImageResolution { get { return _stream.Status == BlankStream.NONE ? -1 : 0; } }
        public int ImageResolutionWidth { get { return _stream.Status == BlankStream.NONE ? 0 : PictureSize.Width; } }
        public int ImageResolutionHeight { get { return _stream.Status == BlankStream.NONE ? 0 : PictureSize.Height; } }
        public int FastPlayMode { get; set; }
        public int TransIntervalMode { get; set; }
        public int DecBufferNum { get; set; }
        public int TransFrameRate { get; set; }
        public int SkipRecordGap { get; set; }
        public string MultiScreenChannel { get; set; }
        public int DecResolutionMode { get; set; }
        public int H264DecType { get; set; }
        public int H264ColorRangeMode { get; set; }
        public int ResourceReductionMode { get; set; }
        public int DispMode { get; set; }
        /// <summary>Ten times the zoom factor: 10 is x1, as a fresh control starts.</summary>
        public int DigitalZoom { get; set; }
        public int DigitalZoomMode { get; set; }
        public int PictureFitMode { get; set; }
        /// <summary>The picture fills the control.</summary>
        public int PicturePosTopX { get { return 0; } }
        public int PicturePosTopY { get { return 0; } }
        public int PicturePosBottomX { get { return ClientSize.Width; } }
        public int PicturePosBottomY { get { return ClientSize.Height; } }
        public int GetPicturePosition { get { return 0; } }
        public int AudioRcvEnable { get; set; }
        public int AudioRcvVolume { get; set; }
        public int AudioRcvMute { get; set; }
        public int AudioSendVolume { get; set; }
        public int AudioSendMute { get; set; }
        /// <summary>-1 no stream, 0 live, 1 playback.</summary>
        public int GetPlayStatus { get { return _stream.Status; } }
        public int GetPlaySpeed { get; private set; }
        public string GetFrameTime { get { return _stream.FrameTime; } }
        /// <summary>Offset 0, no daylight saving: the device runs on this machine's time.</summary>
        public string GetDevTimeZone { get { return "0,0\r\n\r\n\r\n"; } }
        public int GetDevCurrentInfo { get { return 0; } }
        public int SnapShotExMode { get; set; }
        #endregion

        #region fisheye and cropping
        public int DevMaxChannel { get; set; }
        public int FCropStyle { get; set; }
        public int FCropZoomValue { get; private set; }
        public int FCropPosX { get; private set; }
        public int FCropPosY { get; private set; }
        public int FCropPosImageW { get; private set; }
        public int FCropPosImageH { get; private set; }
        public int FCropSizeCropW { get; private set; }
        public int FCropSizeCropH { get; private set; }
        public int FCropSizeImageW { get; private set; }
        public int FCropSizeImageH { get; private set; }
        public int CroppingEnabled { get; set; }
        public int CropRectLtX { get; private set; }
        public int CropRectLtY { get; private set; }
        public int CropRectRbX { get; private set; }
        public int CropRectRbY { get; private set; }
        public int CropDrawRectLtX { get; private set; }
        public int CropDrawRectLtY { get; private set; }
        public int CropDrawRectRbX { get; private set; }
        public int CropDrawRectRbY { get; private set; }
        public int CropDrawMode { get; private set; }
        #endregion

        #region visibility enhancement
        public int VEDecMaxRate { get; set; }
        public int VEProcMode { get; set; }
        public int VEDtccEnable { get; set; }
        public int VEFrmsynEnable { get; set; }
        public int VESnowEnable { get; set; }
        public int VEDtccMode { get; private set; }
        public int VEDtccLv { get; private set; }
        public int VEDtccBrightness { get; private set; }
        public int VEDtccColor { get; private set; }
        public int VEDtccSize { get; private set; }
        public int VEFrmType { get; private set; }
        public int VEFrmPrecision { get; private set; }
        public int VEFrmRange { get; private set; }
        public int VEFrmDetectMode { get; private set; }
        public int VEFrmDetectLv { get; private set; }
        public int VEFrmNoiseLv { get; private set; }
        public int VESnowMode { get; private set; }
        public int VESnowLv { get; private set; }
        public int VEMaskXPos { get; private set; }
        public int VEMaskYPos { get; private set; }
        public int VEMaskWidth { get; private set; }
        public int VEMaskHeight { get; private set; }
        public int VEMaskImageWidth { get; private set; }
        public int VEMaskImageHeight { get; private set; }
        #endregion

        #region connection and playback
        public int Open()
        {
            return HasAddress ? 0 : -1;
        }

        public int Connect(int uid)
        {
            if (!HasAddress) return -1;
            UID = uid;
            return 0;
        }

        public void Close()
        {
            _stream.Stop();
        }

        public void DisConnect()
        {
            Close();
            UID = -1;
        }

        public int PlayLive(int channel, int mode)
        {
            return Start(channel, BlankStream.LIVE, DateTime.Now);
        }

        public int Play(int channel, string timedate, int mode)
        {
            DateTime from;
            if (!BlankStream.ParseTime(timedate, out from)) return -1;
            return Start(channel, BlankStream.PLAY, from);
        }

        public int PlayControl(int command, int speed, int mode)
        {
            if (_stream.Status == BlankStream.NONE) return -1;
            GetPlaySpeed = speed;
            return 0;
        }

        public int PlayControlByTime(string timedate, int speed, int mode)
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

        public int RecCtrl(int channel, int command, int mode)
        {
            return 0;
        }

        public void ClearImage()
        {
            Invalidate();
        }
        #endregion

        #region display and audio
        public int AudioSend(int mode) { return 0; }

        public int BoxOperation(int no, int mode, int color, int width, int x1, int y1, int x2, int y2) { return 0; }

        public int DigitalZoomMove(int x, int y) { return 0; }

        public int SetIntelligentView(int mode, int value) { return 0; }

        public int SetH264DecMaxRate(int stream, int rate, int mode) { return 0; }

        public int setMultiAutoStMode(int a, int b, int c, int d) { return 0; }

        public int setInternetModeCam(int a, int b, int c, int d) { return 0; }

        public int TitleOperation(int id, int disp, string text, int x, int y, int blink, string fontName, int fontSize, int foreColor, int backColor, int backAttr)
        {
            _titles[id] = text;
            return 0;
        }

        public string GetTitle(int id)
        {
            string text;
            return _titles.TryGetValue(id, out text) ? text : string.Empty;
        }

        public string GetInfoString(string key)
        {
            return string.Empty;
        }

        /// <summary>A blank picture of the stream's size, or null without a stream.</summary>
        public Image getBitmapImage()
        {
            return _stream.Picture(PictureSize);
        }

        public int SaveJpegImage(string fileName)
        {
            return _stream.Save(PictureSize, fileName, ImageFormat.Jpeg);
        }

        public int SaveBitmapImage(string fileName)
        {
            return _stream.Save(PictureSize, fileName, ImageFormat.Bmp);
        }
        #endregion

        #region fisheye and cropping
        public int SetFCropSize(int cropW, int cropH, int imageW, int imageH)
        {
            FCropSizeCropW = cropW;
            FCropSizeCropH = cropH;
            FCropSizeImageW = imageW;
            FCropSizeImageH = imageH;
            return 0;
        }

        public int GetFCropSize() { return 0; }

        public int SetFCropPos(int id, int x, int y, int imageW, int imageH) { return Keep("FCropPos", id, x, y, imageW, imageH); }

        public int GetFCropPos(int id)
        {
            int[] v = Load("FCropPos", id, 4);
            FCropPosX = v[0];
            FCropPosY = v[1];
            FCropPosImageW = v[2];
            FCropPosImageH = v[3];
            return 0;
        }

        public int SetFCropZoom(int id, int zoom) { return Keep("FCropZoom", id, zoom); }

        public int GetFCropZoom(int id)
        {
            FCropZoomValue = Load("FCropZoom", id, 1)[0];
            return 0;
        }

        public int SetCroppingRect(int no, int ltX, int ltY, int rbX, int rbY) { return Keep("CropRect", no, ltX, ltY, rbX, rbY); }

        public int GetCroppingRect(int no)
        {
            int[] v = Load("CropRect", no, 4);
            CropRectLtX = v[0];
            CropRectLtY = v[1];
            CropRectRbX = v[2];
            CropRectRbY = v[3];
            return 0;
        }

        public int SetCroppingDrawRect(int no, int ltX, int ltY, int rbX, int rbY) { return Keep("CropDrawRect", no, ltX, ltY, rbX, rbY); }

        public int GetCroppingDrawRect(int no)
        {
            int[] v = Load("CropDrawRect", no, 4);
            CropDrawRectLtX = v[0];
            CropDrawRectLtY = v[1];
            CropDrawRectRbX = v[2];
            CropDrawRectRbY = v[3];
            return 0;
        }

        public int SetCroppingDrawEnabled(int no, int mode) { return Keep("CropDrawMode", no, mode); }

        public int GetCroppingDrawEnabled(int no)
        {
            CropDrawMode = Load("CropDrawMode", no, 1)[0];
            return 0;
        }
        #endregion

        #region visibility enhancement
        public int VEStart()
        {
            _veStatus = 1;
            return 0;
        }

        public int VEStop()
        {
            _veStatus = 0;
            return 0;
        }

        /// <summary>0 stopped, 1 running.</summary>
        public int GetVEStatus() { return _veStatus; }

        public int SetVEDtccParameter(int mode, int level, int brightness, int color, int size)
        {
            VEDtccMode = mode;
            VEDtccLv = level;
            VEDtccBrightness = brightness;
            VEDtccColor = color;
            VEDtccSize = size;
            return 0;
        }

        public int GetVEDtccParameter() { return 0; }

        public int SetVEFrmsynParameter(int type, int precision, int range, int detectMode, int detectLevel, int noiseLevel)
        {
            VEFrmType = type;
            VEFrmPrecision = precision;
            VEFrmRange = range;
            VEFrmDetectMode = detectMode;
            VEFrmDetectLv = detectLevel;
            VEFrmNoiseLv = noiseLevel;
            return 0;
        }

        public int GetVEFrmsynParameter() { return 0; }

        public int SetVESnowParameter(int mode, int level)
        {
            VESnowMode = mode;
            VESnowLv = level;
            return 0;
        }

        public int GetVESnowParameter() { return 0; }

        public int SetVEMaskArea(int no, int x, int y, int width, int height, int imageW, int imageH) { return Keep("VEMask", no, x, y, width, height, imageW, imageH); }

        public int DeleteVEMaskArea(int no)
        {
            _kept.Remove("VEMask:" + no);
            return 0;
        }

        public int GetVEMaskArea(int no)
        {
            int[] v = Load("VEMask", no, 6);
            VEMaskXPos = v[0];
            VEMaskYPos = v[1];
            VEMaskWidth = v[2];
            VEMaskHeight = v[3];
            VEMaskImageWidth = v[4];
            VEMaskImageHeight = v[5];
            return 0;
        }
        #endregion

        #region mouse input
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (MouseDownEnable != 0 && MouseDown != null) MouseDown(this, ToArgs(e));
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (MouseUpEnable != 0 && MouseUp != null) MouseUp(this, ToArgs(e));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (MouseMoveEnable != 0 && MouseMove != null) MouseMove(this, ToArgs(e));
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (DblClickEnable != 0 && DblClick != null) DblClick(this, ToArgs(e));
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (MouseWheelEnable == 0 || MouseWheel == null) return;
            Point p = PointToScreen(e.Location);
            MouseWheel(this, new OnMouseWArgs(MouseBits.Button(e.Button), MouseBits.Shift(), (short)e.Delta, p.X, p.Y));
        }

        private static OnMouseArgs ToArgs(MouseEventArgs e)
        {
            return new OnMouseArgs(MouseBits.Button(e.Button), MouseBits.Shift(), e.X, e.Y);
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            Close();
            base.Dispose(disposing);
        }

        private bool HasAddress { get { return !string.IsNullOrEmpty(IPAddr); } }

        private Size PictureSize
        {
            get
            {
                int res = StreamFormat == FORMAT_H264 ? H264Resolution
                        : StreamFormat == (int)PSAPIStreamFormat.JPEG ? JPEGResolution : MPEG4Resolution;
                int width = res > 0 ? res : DEFAULT_WIDTH;
                return new Size(width, width * 3 / 4);
            }
        }

        private int Start(int channel, int status, DateTime from)
        {
            if (!HasAddress) return -1;
            _stream.Start(status, from);
            GetPlaySpeed = 1;
            _stream.Post(this, () => OnPlayStatusEnable, () => OnPlayStatus, new OnStatusArgs { channel = channel, status = status });
            if (status == BlankStream.PLAY)
            {
                _stream.Post(this, () => OnRecordStatusEnable, () => OnRecordStatus, new OnRecordStatusArg(1, BlankStream.Format(from), 0, null, 0));
            }
            _stream.Post(this, () => OnImageRefreshEnable, () => OnImageRefresh, new NONEArgs());
            return 0;
        }

        private int Keep(string name, int id, params int[] values)
        {
            _kept[name + ":" + id] = values;
            return 0;
        }

        private int[] Load(string name, int id, int count)
        {
            int[] values;
            return _kept.TryGetValue(name + ":" + id, out values) ? values : new int[count];
        }
    }
}
