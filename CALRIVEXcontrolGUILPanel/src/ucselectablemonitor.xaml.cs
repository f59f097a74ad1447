/*
 * Shows up to sixteen monitor tiles for one selected monitor device, slides open and shut by
 * animating its own width, and keeps the tile layout in step with the device's screen division as
 * read from the server. A caller first passes the group's items and the selected keys through
 * SetMonGroupInfo, then calls Open. Open starts a BackgroundWorker that fetches the device's XML
 * through ServerInfo into _objSelectedMonDevInfo; its completion handler lays out the tiles with
 * DivisionChange, sets the snap icon, widens the panel and starts two five-second timers. While
 * the panel is open, the update timer repeats the query to refresh only the layout, and the image
 * timer feeds the selected tile's logical ID to the cropping control and refreshes its image.
 * Close stops both timers and the worker, and clears the open flags so a late query result cannot
 * reopen the panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using System.ComponentModel;
using CALRIVEX.Lib.XML;
using System.Diagnostics;
using CALRIVEX.control.GUI.LPanel.Properties;


namespace CALRIVEX.control.GUI.LPanel
{
    public partial class UCSelectableMonitor : UserControl
    {
        #region Member Variables

        /// <summary>
        /// Width the open animation runs to; Close animates back to 0.
        /// </summary>
        private const int MYWIDTH = 640;
        private const int MYHEIGTH = 480;
        public const string Asr500Name = "ASR500";
        /// <summary>
        /// Codes returned by getDeviceType when the model contains the matching name; the other
        /// model families return 0, 1, 3 or 4.
        /// </summary>
        private const int DEVICE_TYPE_ASR500 = 500;
        public const string VisvrName = "VideoInsight";
        private const int DEVICE_TYPE_VISVR = 600;

        /// <summary>
        /// Raised after the division picker window reports a new division, with that window as the
        /// sender.
        /// </summary>
        public event EventHandler OnSeparateChange;
        /// <summary>
        /// Forwards a click on any tile; the sender is the clicked Mon, whose Tag holds its
        /// two-digit channel key.
        /// </summary>
        public event RoutedEventHandler OnMonitorSelect;
        public event EventHandler OnPanelOpened;
        public event EventHandler OnPanelClosed;
        public event EventHandler<RequireImageEventArgs> OnRequireImage;
        public string Title
        {
            // The setter also writes the text to txt_Title, and Image_MouseLeftButtonDown puts
            // this title into the picker window's label.
            set { _strTitle = value;txt_Title.Text = _strTitle; }
            get { return _strTitle; }
        }
        public string DevType 
        {
            set { _strDevType = value; }
            get { return _strDevType; }
        }

        public XMLServerInfo ServerInfo { get; set; }

        /// <summary>
        /// Chooses which completion handler StartWorker attaches, so the same DoWork query either
        /// opens the panel or only refreshes the layout.
        /// </summary>
        enum AfterWork
        {
            OpenPanel,
            OnlyDivisionChange,
        }
        /// <summary>
        /// Holds the selection keys set by SetMonGroupInfo (AreaID, LogicalID, DevId) together with
        /// the device attributes read from the server XML. Because it is a struct stored in a
        /// field, its members are assigned in place on _objSelectedMonDevInfo.
        /// </summary>
        struct MonDevInfo
        {
            public string SWType;
            public string DevId;
            public string Model;
            public string LogicalID;
            public string AreaID;
            public string VideoState;
            public string DivScreen;
            public string DivPattern;
        }

        /// <summary>
        /// Model substrings tested by getDeviceType in array order; the first match wins, so a
        /// model containing names from two arrays gets the earlier array's code.
        /// </summary>
        private string[] Encorder = new string[] { "GXE5", "NT3" };
        private string[] Recorder = new string[] { "HD6", "HD7" };
        private string[] NDR = new string[] { "ND", "NV" };
        private string[] HD3xxNW = new string[] { "HD3" };
        private string[] EXACQs = new string[] { "ASR500" };
        private string[] VISVRs = new string[] { "VideoInsight" };

        /// <summary>
        /// Shared by the UI thread and the worker's DoWork. Its strings start as null, so the first
        /// SetMonGroupInfo call with a non-null devId counts as a device change.
        /// </summary>
        private MonDevInfo _objSelectedMonDevInfo;
        /// <summary>
        /// The sixteen tiles, keyed "01" to "16", are built once in the constructor and reused;
        /// DivisionChange moves them between panels and never creates new ones.
        /// </summary>
        private Dictionary<string, Mon> _dicMon = new Dictionary<string, Mon>();
        /// <summary>
        /// The four sub-panels, keyed 1 to 4, that DivisionChange sizes and adds to rap_Main in key
        /// order.
        /// </summary>
        private Dictionary<int, WrapPanel> _dicPanel = new Dictionary<int, WrapPanel>();
        /// <summary>
        /// The worker currently in flight; StartWorker replaces it, and StopGetMonDevWorker clears
        /// it from each completion handler and from Close.
        /// </summary>
        private BackgroundWorker _wrkGetdevInfo;
        private DispatcherTimer _tmrUpdate;
        private DispatcherTimer _tmrImageUpdate;
        /// <summary>
        /// True only once the open animation has started; it gates the timer restarts and the
        /// refresh in SetMonGroupInfo.
        /// </summary>
        private bool _isOpened = false;
        /// <summary>
        /// Set by Open and cleared by Close, so a query that finishes after Close does not open the
        /// panel.
        /// </summary>
        private bool _isOpenRequested = false;

        private string _strTitle = "";
        private string _strDevType = "";

        /// <summary>
        /// Camera ID most recently applied to the selected tiles; 0 means no camera.
        /// </summary>
        private int _intSelectCamera = 0;
        private CameraItem _objCamItem;

        #endregion Member Variables



        #region System Event Handler

        /// <summary>
        /// The update timer is only configured here; it first starts from the Open completion
        /// handler. Each tile key comes from ToString("00"), so i = 7 gives "07", the same form
        /// matched against ChnlID in SetMonGroupInfo and looked up in DivisionChange.
        /// </summary>
        public UCSelectableMonitor()
        {
            InitializeComponent();
            TimeSpan spTime = new TimeSpan(0, 0, 0, 5, 0);
            _tmrUpdate = new DispatcherTimer();
            _tmrUpdate.Tick += new EventHandler(UpdateTimer_Tick);
            _tmrUpdate.Interval = spTime;

            for (int i = 1; i <= 16; i++)
            {
                Mon mon = new Mon();
                mon.HorizontalAlignment = HorizontalAlignment.Left;
                mon.VerticalAlignment = VerticalAlignment.Top;
                mon.OnClicked += new MouseButtonEventHandler(Mon_OnClicked);
                mon.Tag = i.ToString("00");
                _dicMon.Add(mon.Tag.ToString(), mon);
            }
            _dicPanel.Add(1, rap1);
            _dicPanel.Add(2, rap2);
            _dicPanel.Add(3, rap3);
            _dicPanel.Add(4, rap4);
        }


        #endregion System Event Handler



        #region Public Feature

        /// <summary>
        /// Binds the group's items to the tiles when the device changes, then marks the tiles whose
        /// logical ID matches lId as selected. The new keys are stored even if this fails, because
        /// the worker reads AreaID and LogicalID from them.
        /// </summary>
        public void SetMonGroupInfo(List<MonitorItem> items, string area, 
            string lId, string devId, string title, string devType)
        {
            // A device change is detected by DevId alone; the same device with a different lId
            // only moves the selection.
            bool isDevClear = _objSelectedMonDevInfo.DevId != devId;

            try
            {
                if (isDevClear)
                {
                    // Removing the tiles from their panels lets DivisionChange add them again
                    // later, since a WPF element can have only one parent.
                    rap_Main.Children.Clear();
                    rap1.Children.Clear();
                    rap2.Children.Clear();
                    rap3.Children.Clear();
                    rap4.Children.Clear();

                    foreach (KeyValuePair<string, Mon> kp in _dicMon)
                    {
                        string chnl = kp.Key;
                        Mon mon = kp.Value;
                        mon.IsSelected = false;

                        // A tile matches an item whose ChnlID equals its key exactly, so a channel
                        // must be written like "03". If two items share a channel, only the first
                        // is used.
                        var result = from n in items where n.ChnlID == chnl select n;
                        MonitorItem[] items2 = result.ToArray();
                        if (result != null && items2.Length > 0)
                        {
                            mon.MonItem = items2[0];
                        }
                        else
                        {
                            // A tile with no matching item gets a null MonItem, so the selection
                            // loop below can never select it.
                            mon.MonItem = null;
                        }
                    }
                    this.Title = title;
                    this.DevType = devType;
                }

                // Runs on every call. Every tile whose MonItem has a LogicalID equal to lId is
                // selected, so a repeated logical ID selects several tiles.
                foreach (KeyValuePair<string, Mon> kp in _dicMon)
                {
                    Mon mon = kp.Value;
                    mon.IsSelected = false;
                    if (mon.MonItem != null &&
                        mon.MonItem.LogicalID == lId)
                    {
                        mon.IsSelected = true;
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // Done in finally so the worker always sees the latest keys, even when the tile
                // update above throws.
                _objSelectedMonDevInfo.AreaID = area;
                _objSelectedMonDevInfo.LogicalID = lId;
                _objSelectedMonDevInfo.DevId = devId;

                // Only a device change while the panel is open triggers a refresh; a closed panel
                // picks up the new device on the next Open.
                if (isDevClear && _isOpened)
                    StartWorker(AfterWork.OnlyDivisionChange);
            }
        }

        /// <summary>
        /// Applies a camera to every selected tile. An id of 0 clears _objCamItem. A non-zero id
        /// with a null camera keeps the previous _objCamItem, so the tile title can still come from
        /// an earlier camera. For example, (true, 0, x) leaves each selected tile with CameraID 0
        /// and an empty title.
        /// </summary>
        public void SetSelectCamera(bool isSelect, int id, CameraItem camera)
        {
            if (isSelect)
            {
                _intSelectCamera = id;
                if (_intSelectCamera == 0)
                {
                    _objCamItem = null;
                }
                else if (camera != null)
                {
                    _objCamItem = camera;
                }
                
                foreach (KeyValuePair<string, Mon> kp in _dicMon)
                {
                    Mon mon = kp.Value as Mon;
                    if (mon.IsSelected)
                    {
                        mon.CameraID = id;
                        mon.CameraTitle = (_objCamItem != null ? _objCamItem.ItemLeft : string.Empty);
                    }
                }
            }
            else
            {
                _intSelectCamera = 0;
                foreach (KeyValuePair<string, Mon> kp in _dicMon)
                {
                    Mon mon = kp.Value as Mon;
                    if (mon.IsSelected)
                    {
                        mon.CameraID = 0;
                        mon.CameraTitle = string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// The width animation to 0 starts before the flags are cleared. The Open completion
        /// handler checks _isOpenRequested, which is why it is reset here as well as _isOpened.
        /// </summary>
        public void Close()
        {            
            MakeAnimation(0);
            _isOpened = false;
            _isOpenRequested = false;
            StopUpdateTimer();
            StopGetMonDevWorker();
            StopImageUpdateTimer();
            if (OnPanelClosed != null)
                OnPanelClosed(this, new EventArgs());
        }

        /// <summary>
        /// The flag is set before the worker starts. The panel widens only if the query succeeds
        /// and the completion handler still sees the flag; if the query fails, the panel stays
        /// closed and OnPanelOpened is not raised.
        /// </summary>
        public void Open()
        {
            _isOpenRequested = true;
            StartWorker(AfterWork.OpenPanel);   
        }

        /// <summary>
        /// The buffer is used only while the cropping tab is the selected tab; otherwise it is
        /// dropped, and any exception is only traced.
        /// </summary>
        public void SetCroppingImage(byte[] buf)
        {
            try
            {
                if (buf != null)
                {
                    TabItem tabItem = tabctrl_function.SelectedItem as TabItem;
                    if (tabItem != null)
                    {
                        if (tabItem == tabitem_Cropping)
                        {
                            uc_CroppingAreaSetup.SetImage(buf);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.ToString());
            }
        }
        #endregion Public Feature

        #region Private Feature

        /// <summary>
        /// Stops the timer first so that only one refresh is in flight. The OnlyDivisionChange
        /// completion handler restarts it while the panel is open, so each refresh comes about five
        /// seconds after the previous one completed.
        /// </summary>
        private void UpdateTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                StopUpdateTimer();
                if(_isOpened)
                    StartWorker(AfterWork.OnlyDivisionChange);
            }
            catch
            { }
        }

        /// <summary>
        /// Stops itself and restarts only while the panel is open and visible. Once it stops, it
        /// stays stopped until StartImageUpdateTimer runs on the next successful open.
        /// </summary>
        void ImageUpdateTimer_Tick(object sender, EventArgs e)
        {
            System.Diagnostics.Trace.WriteLine("ASM970.control.GUI.LPanel.UCSelectableMonitor.ImageUpdateTimer_Tick");
            try
            {
                if (_tmrImageUpdate != null)
                    _tmrImageUpdate.Stop();

                if (_isOpened && this.IsVisible)
                {
                    foreach (KeyValuePair<string, Mon> kp in _dicMon)
                    {
                        Mon mon = kp.Value as Mon;
                        if (mon.IsSelected)
                        {
                            // The first selected tile in dictionary order supplies the logical ID
                            // for the cropping control.
                            uc_CroppingAreaSetup.MonitorLID = mon.MonItem.LogicalID;
                            break;
                        }
                    }
                    uc_CroppingAreaSetup.UpdateImage();
                    if (_tmrImageUpdate != null)
                        _tmrImageUpdate.Start();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.ToString());
            }
        }

        private void Mon_OnClicked(object sender, MouseButtonEventArgs e)
        {
            if (OnMonitorSelect != null)
                OnMonitorSelect(sender, e);
        }

        /// <summary>
        /// Opens the non-modal division picker at the mouse position converted to screen
        /// coordinates. A DevType containing "ASM970" selects MonDevice.ASM and any other type
        /// selects MonDevice.GXD; the label joins three resource strings around the device name and
        /// Title. The window's handlers are removed in msw_onCloseWindow.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MonitorStyleWindow msw = new MonitorStyleWindow();
            msw.onMonitoDivided += new RoutedEventHandler(msw_onMonitoDivided);
            msw.onCloseWindow += new EventHandler(msw_onCloseWindow);

            Point pt = new Point();
            pt = Mouse.GetPosition((IInputElement)this);
            pt = this.PointToScreen(pt);

            string strTitle = this.Title;
            string strType = this.DevType;
            if (strType.Contains("ASM970"))
            {
                msw.SelectMonitorID(MonDevice.ASM);
                msw.label1.Text =
                    Properties.Resources.msg1214 +
                    "ASM970" + Properties.Resources.msg1215 +
                    strTitle + Properties.Resources.msg1216;
            }
            else
            {
                msw.SelectMonitorID(MonDevice.GXD);
                msw.label1.Text =
                    Properties.Resources.msg1214 +
                    "GXD400" + Properties.Resources.msg1215 +
                    strTitle + Properties.Resources.msg1216;
            }
            msw.Top = pt.Y;
            msw.Left = pt.X;           
            msw.Show();
        }

        private void Snap_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Removes both handlers when the picker closes, so that window no longer calls back into
        /// this control.
        /// </summary>
        private void msw_onCloseWindow(object sender, EventArgs e)
        {
            MonitorStyleWindow msw = sender as MonitorStyleWindow;
            if (msw != null)
            {
                msw.onMonitoDivided -= new RoutedEventHandler(msw_onMonitoDivided);
                msw.onCloseWindow -= new EventHandler(msw_onCloseWindow);
                msw = null;
            }
            e = null;
        }

        /// <summary>
        /// Empties the layout at once. rap_Main stays empty until the next DivisionChange, which
        /// the update timer's refresh runs while the panel is open.
        /// </summary>
        private void msw_onMonitoDivided(object sender, RoutedEventArgs e)
        {
            rap_Main.Children.Clear();
            rap1.Children.Clear();
            rap2.Children.Clear();
            rap3.Children.Clear();
            rap4.Children.Clear();
            if (OnSeparateChange != null)
                OnSeparateChange(sender, e);
        }

        /// <summary>
        /// On success, lays out the tiles again and updates the snap icon. The finally block always
        /// drops the worker and restarts the update timer while open, so a failed query still
        /// schedules the next attempt.
        /// </summary>
        private void WorkerGetdevInfoOnlyDivisionChange_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                bool result = (bool)e.Result;
                if (result)
                {
                    DivisionChange(
                        _objSelectedMonDevInfo.DivScreen,
                        _objSelectedMonDevInfo.DivPattern);

                    SetSnapVisibility();
                }
            }
            catch
            { }
            finally
            {
                StopGetMonDevWorker();

                if(_isOpened)
                    StartUpdateTimer();
            }
        }

        /// <summary>
        /// The layout is applied even if Close ran during the query. The early return then skips
        /// opening, while finally still drops the worker. On a failed query, no timer starts and no
        /// event is raised.
        /// </summary>
        private void WorkerGetdevInfoAndOpenPanel_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                bool result = (bool)e.Result;
                if (result)
                {
                    DivisionChange(
                        _objSelectedMonDevInfo.DivScreen,
                        _objSelectedMonDevInfo.DivPattern);

                    SetSnapVisibility();

                    if (!_isOpenRequested)
                        return;
                    MakeAnimation(MYWIDTH);
                    _isOpened = true;
                    StartUpdateTimer();
                    StartImageUpdateTimer();
                    if (OnPanelOpened != null)
                        OnPanelOpened(this, new EventArgs());
                }
            }
            catch
            { }
            finally
            {
                StopGetMonDevWorker();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. AreaID and LogicalID are parsed as integers and passed to
        /// GetMonDevInfo as map and mon; null keys give a false result.
        /// </summary>
        private void WorkerGetdevInfo_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (_objSelectedMonDevInfo.AreaID != null &&
                    _objSelectedMonDevInfo.LogicalID != null)
                {
                    int devfrom = 0;
                    int devto = 0;
                    if (int.TryParse(_objSelectedMonDevInfo.AreaID, out devfrom) &&
                        int.TryParse(_objSelectedMonDevInfo.LogicalID, out devto))
                    {
                        e.Result = GetMonDevInfo(devfrom, devto);
                    }
                }
                else
                {
                    e.Result = false;
                }
            }
            catch
            {
                e.Result = false;
            }
        }

        /// <summary>
        /// Wrapped because it is called from Close and from the timer tick, and neither should
        /// throw.
        /// </summary>
        private void StopUpdateTimer()
        {
            try
            {
                _tmrUpdate.Stop();
            }
            catch
            { }
        }

        private void StartUpdateTimer()
        {
            try
            {
                _tmrUpdate.Start();
            }
            catch
            { }
        }

        /// <summary>
        /// Disposes the worker and clears the field. The finally block clears it even if Dispose
        /// throws, so StartWorker always begins from a null reference.
        /// </summary>
        private void StopGetMonDevWorker()
        {
            try
            {
                if (_wrkGetdevInfo != null)
                {
                    _wrkGetdevInfo.Dispose();
                    _wrkGetdevInfo = null;
                }
            }
            catch
            { }
            finally
            {
                _wrkGetdevInfo = null;
            }
        }

        /// <summary>
        /// Each call makes a new worker with exactly one completion handler, so handlers never pile
        /// up on one instance. Any previous reference is overwritten.
        /// </summary>
        private void StartWorker(AfterWork after)
        {
            _wrkGetdevInfo = new BackgroundWorker();
            _wrkGetdevInfo.DoWork += new DoWorkEventHandler(WorkerGetdevInfo_DoWork);
            switch (after)
            {
                case AfterWork.OpenPanel:
                    _wrkGetdevInfo.RunWorkerCompleted +=
                        new RunWorkerCompletedEventHandler(WorkerGetdevInfoAndOpenPanel_RunWorkerCompleted);
                    break;
                case AfterWork.OnlyDivisionChange:
                    _wrkGetdevInfo.RunWorkerCompleted +=
                        new RunWorkerCompletedEventHandler(WorkerGetdevInfoOnlyDivisionChange_RunWorkerCompleted);
                    break;
            }
            _wrkGetdevInfo.RunWorkerAsync();
        }

        /// <summary>
        /// Builds the query ID as map * 10000 + mon; for example, area 3 and logical ID 12 give
        /// 30012. Only the first MonDevInfo element is used. A null or empty reply returns true and
        /// leaves the fields unchanged. A null ServerInfo, a parse error or an attribute error
        /// returns false.
        /// </summary>
        private bool GetMonDevInfo(int map, int mon)
        {
            XMLServerInfo xInfo = this.ServerInfo;
            if (xInfo == null)
                return false;

            try
            {
                int monID = map * 10000 + mon;
                string xmlInfo = xInfo.GetMonDevInfo(monID);
                if (!string.IsNullOrEmpty(xmlInfo))
                {
                    XElement devElement = XElement.Parse(xmlInfo);
                    var xmlresult = from n in devElement.Descendants("MonDevInfo") select n;
                    foreach (var device in xmlresult)
                    {
                        try
                        {
                            // The key update is marshalled to the UI thread and happens only if
                            // the selection still matches the queried area and logical ID. This
                            // way a selection made while the query ran is not overwritten by the
                            // old device's keys.
                            Dispatcher.Invoke(new Action(() =>
                            {
                                int curArea, curLid;
                                if (int.TryParse(_objSelectedMonDevInfo.AreaID, out curArea) && curArea == map &&
                                    int.TryParse(_objSelectedMonDevInfo.LogicalID, out curLid) && curLid == mon)
                                {
                                    _objSelectedMonDevInfo.AreaID =
                                        (string)device.Attribute("AreaID");

                                    _objSelectedMonDevInfo.DevId =
                                        (string)device.Attribute("DevId");

                                    _objSelectedMonDevInfo.LogicalID =
                                        (string)device.Attribute("LogicalID");
                                }
                            }));

                            // These attributes are written whether or not the selection still
                            // matched; a missing attribute casts to a null string.
                            _objSelectedMonDevInfo.SWType =
                                (string)device.Attribute("SWType");

                            _objSelectedMonDevInfo.VideoState =
                                (string)device.Attribute("VideoState");

                            _objSelectedMonDevInfo.Model = 
                                (string)device.Attribute("Model");

                            _objSelectedMonDevInfo.DivPattern =
                                (string)device.Attribute("DivPattern");

                            _objSelectedMonDevInfo.DivScreen =
                                (string)device.Attribute("DivScreen");
                            break;
                        }
                        catch
                        {
                            return false;
                        }
                    }
                    xmlresult = null;
                    devElement = null;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Animates Width from its current value to num over 100 ms. A new storyboard on Width
        /// takes over from one still running, so Close right after Open ends at 0.
        /// </summary>
        private void MakeAnimation(double num)
        {
            Storyboard sb = new Storyboard();
            Duration dr = new Duration(TimeSpan.FromMilliseconds(100));
            DoubleAnimation da = new DoubleAnimation(num, dr);
            Storyboard.SetTargetProperty(da, new PropertyPath(WidthProperty));
            Storyboard.SetTarget(da, this);
            sb.Children.Add(da);
            da = null;
            this.BeginStoryboard(sb);
            sb.Children.Clear();
            sb = null;
        }

        /// <summary>
        /// divNum is DivScreen, the number of tiles in the layout; selectNum is DivPattern, taken
        /// as zero-based and turned into the one-based num. A non-numeric pattern or an unknown
        /// divNum leaves every panel empty. Panel k is 638 / (k &lt;= bigS ? irW1 : irW2) wide and
        /// 478 / irH1 high. A tile in panel k &lt;= bigL is 638/irW1 by 478/irH1; otherwise it is
        /// 638/irH2 by 478/irH3.
        /// </summary>
        private void DivisionChange(string divNum, string selectNum)
        {
            int num = 0;
            const double maxWidth = 638;
            const double maxHeight = 478;
            rap_Main.Children.Clear();
            rap1.Children.Clear();
            rap2.Children.Clear();
            rap3.Children.Clear();
            rap4.Children.Clear();         

            // For example, pattern "1" gives num 2, which case "4" turns into start 5, so tiles 05
            // to 08 are shown.
            if (int.TryParse(selectNum, out num))
            {
                num++;
            }
            else
            {
                return;
            }

            List<int> cnt = new List<int>();
            // Defaults used by "7", "10" and "13" unless a case overrides them: four panels at
            // half width and half height.
            int bigS = 4;
            int bigL = 1;
            int pnlCount = 4;
            double irW1 = 2;
            double irW2 = 2;
            double irH1 = 2;
            double irH2 = 4;
            double irH3 = 4;
            int start = 1;

            // Only "1" and "4" move start with the pattern; "9", "16", "6" and the multi-panel
            // layouts always begin at tile 01.
            switch (divNum)
            {
                case "1":
                    {
                        cnt.Add(1);
                        pnlCount = 1;
                        irW1 = 1;
                        irH1 = 1;
                        irH2 = 1;
                        irH3 = 1;
                        bigL = 0;
                        start = num;
                    }
                    break;
                // One full-size panel holding four tiles of 638/2 = 319 by 478/2 = 239.
                case "4":
                    {
                        cnt.Add(4);
                        pnlCount = 1;
                        irW1 = 1;
                        irH1 = 1;
                        irH2 = 2;
                        irH3 = 2;
                        bigL = 0;
                        start = ((num - 1) * 4) + 1;
                    }
                    break;
                case "9":
                    {
                        cnt.Add(9);
                        pnlCount = 1;
                        irW1 = 1;
                        irH1 = 1;
                        irH2 = 3;
                        irH3 = 3;
                        bigL = 0;
                    }
                    break;
                case "16":
                    {
                        cnt.Add(16);
                        pnlCount = 1;
                        irW1 = 1;
                        irH1 = 1;
                        irH2 = 4;
                        irH3 = 4;
                        bigL = 0;
                    }
                    break;
                case "6":
                    {
                        cnt.Add(6);
                        pnlCount = 1;
                        irW1 = 1;
                        irH1 = 1;
                        irH2 = 3;
                        irH3 = 2;
                        bigL = 0;
                    }
                    break;
                // Four panels of 319 by 239. Panels 1 to 3 each hold one full-panel tile, and
                // panel 4 holds four tiles of 159.5 by 119.5, giving tiles 01 to 07.
                case "7":
                    {
                        cnt.Add(1);
                        cnt.Add(1);
                        cnt.Add(1);
                        cnt.Add(4);
                        bigL = 3;
                        irW2 = 4;
                    }
                    break;
                case "10":
                    {
                        cnt.Add(1);
                        cnt.Add(1);
                        cnt.Add(8);
                        bigL = 2;
                        pnlCount = 3;
                        bigS = 2;
                        irW2 = 1;
                    }
                    break;
                case "13":
                    {
                        cnt.Add(1);
                        cnt.Add(4);
                        cnt.Add(8);
                        bigL = 1;
                        pnlCount = 3;
                        bigS = 2;
                        irW2 = 1;
                    }
                    break;
                // Panel 1 is 638/1.5 ≈ 425.3 wide and 478 high, holding tile 01 at that size.
                // Panel 2 is 638/3 ≈ 212.7 wide, holding tiles 02 and 03 at 212.7 by 239.
                case "3":
                    {
                        cnt.Add(1);
                        cnt.Add(2);
                        bigS = 1;
                        bigL = 1;
                        pnlCount = 2;
                        irW1 = 1.5;
                        irW2 = 3;
                        irH1 = 1;
                        irH2 = 3;
                        irH3 = 2;
                    }
                    break;
                default:
                    {
                        return;
                    }
            }

            for (int k = 1; k <= pnlCount; k++)
            {
                WrapPanel wrp = _dicPanel[k];
                wrp.Width = maxWidth / (k <= bigS ? irW1 : irW2);
                wrp.Height = maxHeight / irH1;
                rap_Main.Children.Add(wrp);
                // start is advanced inside the loop and never reset, so numbering runs on across
                // panels; with "13", panel 1 gets 01, panel 2 gets 02 to 05 and panel 3 gets 06 to
                // 13.
                int loop = start + cnt[k - 1] - 1;
                for (int i = start; i <= loop; i++)
                {
                    // A key past "16", such as pattern 4 under "4" (tiles 17 to 20), is skipped,
                    // but start still advances.
                    if (_dicMon.ContainsKey(i.ToString("00")))
                    {
                        Mon mon = _dicMon[i.ToString("00")];
                        mon.Width = maxWidth / (k <= bigL ? irW1 : irH2);
                        mon.Height = maxHeight / (k <= bigL ? irH1 : irH3);
                        wrp.Children.Add(mon);
                    }
                    start++;
                }
            }
        }

        /// <summary>
        /// Returns the code of the first array whose entry occurs in the model as a case-sensitive
        /// substring, or -1 for a null or empty model or no match.
        /// </summary>
        private int getDeviceType(string model)
        {
            int result = -1;

            if (!string.IsNullOrEmpty(model))
            {
                for (int i = 0; i < Encorder.Length; i++)
                {
                    if (model.Contains(Encorder[i]))
                    {
                        result = 3;
                        return result;
                    }
                }
                for (int j = 0; j < Recorder.Length; j++)
                {
                    if (model.Contains(Recorder[j]))
                    {
                        result = 4;
                        return result;
                    }
                }
                for (int i = 0; i < NDR.Length; i++)
                {
                    if (model.Contains(NDR[i]))
                    {
                        result = 1;
                        return result;
                    }
                }
                for (int i = 0; i < HD3xxNW.Length; i++)
                {
                    if (model.Contains(HD3xxNW[i]))
                    {
                        result = 0;
                        return result;
                    }
                }
                for (int i = 0; i < EXACQs.Length; i++)
                {
                    if (model.Contains(EXACQs[i]))
                    {
                        result = DEVICE_TYPE_ASR500;
                        return result;
                    }
                }
                for (int i = 0; i < VISVRs.Length; i++)
                {
                    if (model.Contains(VISVRs[i]))
                    {
                        result = DEVICE_TYPE_VISVR;
                        return result;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The snap icon is shown only for the exact string "LIVE"; any other value, including
        /// null, hides it while keeping its layout space.
        /// </summary>
        private void SetSnapVisibility()
        {
            if (_objSelectedMonDevInfo.VideoState == "LIVE")
            {
                img_Snap.Visibility = Visibility.Visible;
            }
            else
            {
                img_Snap.Visibility = Visibility.Hidden;
            }

        }

        /// <summary>
        /// The timer is created once, on the first successful open, and reused afterwards. If it is
        /// already running, nothing happens. Otherwise the first selected tile's logical ID goes to
        /// the cropping control, the image is refreshed at once, and the five-second cycle starts.
        /// </summary>
        private void StartImageUpdateTimer()
        {
            try
            {
                if (_tmrImageUpdate == null)
                {
                    _tmrImageUpdate = new DispatcherTimer();
                    _tmrImageUpdate.Tick += new EventHandler(ImageUpdateTimer_Tick);
                    _tmrImageUpdate.Interval = new TimeSpan(0, 0, 0, 5);
                }

                if (!_tmrImageUpdate.IsEnabled)
                {
                    foreach (KeyValuePair<string, Mon> kp in _dicMon)
                    {
                        Mon mon = kp.Value as Mon;
                        if (mon.IsSelected)
                        {
                            uc_CroppingAreaSetup.MonitorLID = mon.MonItem.LogicalID;
                            break;
                        }
                    }
                    uc_CroppingAreaSetup.UpdateImage();
                    _tmrImageUpdate.Start();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Only stops the timer; StartImageUpdateTimer reuses the same instance on the next open.
        /// </summary>
        private void StopImageUpdateTimer()
        {
            try
            {
                if (_tmrImageUpdate != null)
                    _tmrImageUpdate.Stop();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.ToString());
            }
        }
        #endregion Private Feature
    }
}
