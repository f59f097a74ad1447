/*
 * Hosts three collapsible sections (areas, a monitor tree and a camera tree) and re-raises their
 * child-control events as its own events for the owning window. It also creates, feeds and tears
 * down a floating SimpleOperationWindow, caching the settings, selection and data tables it needs
 * so that a window opened later gets the latest state. The current monitor and camera choice is
 * built up in selectedMonitorInfo by setMonItemBorderVisibility and setCamItemVisibility, then
 * pushed into the open window. XML_INFO must be set before any ScreenBuild_* call.
 * SetupOneShotImageObj must run before a camera item asks for an image, because _OneShotImageObj
 * starts as null.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using CALRIVEX.Lib.XML;
using System.Data;
using CALRIVEX.Lib.RemoteTransObject;
using CALRIVEX.Lib.Common;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System;
using System.Collections.Generic;
using CALRIVEX.control.GUI.WriteLog;
using CALRIVEX.Lib.WriteLog;

namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// MainLeftPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class MainLeftPanel : UserControl, IDisposable
    {
        /// <summary>
        /// Chooses which grids share the free height. ChangeOpenMode gives all of it to the area,
        /// monitor or camera grid, or splits it evenly between monitor and camera for MonCamOpen.
        /// </summary>
        public enum openmode
        {
            AreaOpen,       //エリアを開く
            MonCamOpen,     //両方開く
            MonitorOpen,    //モニタを開く
            CameraOpen,     //カメラを開く
        }


        public event RoutedEventHandler onAreaSelect;               // エリア選択Clickイベント
        public event EventHandler<RecvArg> MapChange;
        public event RoutedEventHandler onMonitorSelect;            // モニタ選択Clickイベント
        public event MouseButtonEventHandler onMonitorLock;         // モニタロックイベント
        public event EventHandler onMonitorRelease;                 // モニタロック解除イベント
        public event EventHandler onSeparateChange;                 // セパレートモード変更イベント
        public event RoutedEventHandler onCameraSelect;             // カメラ選択Clickイベント
        public event RoutedEventHandler onDVRMultiScreenSelect;     // DVR/マルチスクリーン選択Clickイベント
        public event RoutedEventHandler onUnitTitleClicked;         // UnitTitleClickイベント
        public event EventHandler<XmlAnalyzeArgs> onXmlAnalzeException; //xml解析中のエラー通知
        public event EventHandler<RecvArg> onNotifyLogMessage;      // ログへ出すメッセージ通知
        public event EventHandler<RequireImageEventArgs> onRequireImage;  //画像表示要求
        public event EventHandler<CroppingSettingEventArgs> onNotifyCroppingSetting;  //切り出し設定情報通知
        public event EventHandler<MonitorIDEventArgs> onCheckDisplayableCroppingSetting;  //切り出し設定情報問い合わせ
        public event SimpleOperationMointorSelectEventHandler onMonitorSelectFromSimpleOperationWindow;
        public event SimpleOperationCameraSelectEventHandler onCameraSelectFromSimpleOperationWindow;

        /// <summary>
        /// Starts as AreaOpen in the constructor; the three header buttons change it, and the new
        /// value only affects the layout when ChangeOpenMode runs.
        /// </summary>
        public openmode m_OpenMode { get; set; }

        /// <summary>
        /// Null while no window exists. showSimpleOperation creates it and simpleOperation_Closed
        /// sets it back to null; most callers also check IsVisible before using it.
        /// </summary>
        private SimpleOperationWindow simpleOperation;
        /// <summary>
        /// Collects the logical ID, area, title, camera ID and camera model of the current
        /// selection. It is copied into the window when it opens and again after each relevant
        /// selection change.
        /// </summary>
        private SimpleOperationWindow.MonitorInfo selectedMonitorInfo;

        public MainLeftPanel()
        {
            InitializeComponent();
            m_OpenMode = openmode.AreaOpen;
      
            // All three grids start at zero height, so the first ChangeOpenMode animates them open
            // from nothing to their computed heights.
            grd_Area.Height = 0;
            grd_cam.Height = 0;
            grd_mon.Height = 0;

            //主要イベント登録
            m_AreaPanel.onClickArea += new System.Windows.RoutedEventHandler(m_AreaPanel_onClickArea);
            m_AreaPanel.AreaMapChange += new EventHandler<RecvArg>(m_AreaPanel_AreaMapChange);
            m_AreaPanel.onXmlAnalzeException += new EventHandler<XmlAnalyzeArgs>(m_AreaPanel_onXmlAnalzeException);
            m_AreaPanel.onNotifyLogMessage += new EventHandler<RecvArg>(m_AreaPanel_onNotifyLogMessage);


            //モニタパネルイベント登録
            m_MonPanel.onClickMonitorItem += new RoutedEventHandler(m_MonPanel_onClickMonitorItem);
            m_MonPanel.onDClickMonitorItem += new MouseButtonEventHandler(m_MonPanel_onDClickMonitorItem);
            m_MonPanel.onReleaseEvent += new EventHandler(m_MonPanel_onReleaseEvent);
            m_MonPanel.onSeparateEvent += new EventHandler(m_MonPanel_onSeparateEvent);
            m_MonPanel.onXmlAnalzeException += new EventHandler<XmlAnalyzeArgs>(m_MonPanel_onXmlAnalzeException);
            m_MonPanel.onNotifyLogMessage += new EventHandler<RecvArg>(m_MonPanel_onNotifyLogMessage);

            //カメラパネルイベント登録
            m_CamPanel.onClickCameraButton += new RoutedEventHandler(m_CamPanel_onClickCameraButton);
            m_CamPanel.onClickRecTitleButton += new RoutedEventHandler(m_CamPanel_onClickRecTitleButton);
            m_CamPanel.onUnitTitleClicked += new RoutedEventHandler(m_CamPanel_onUnitTitleClicked);
            m_CamPanel.onNotifyLogMessage += new EventHandler<RecvArg>(m_CamPanel_onNotifyLogMessage);
            m_CamPanel.requireGetImage += new EventHandler(m_CamPanel_RequireGetImage);

            // The monitor panel asks this control for the current area number, which in turn asks
            // GetAreaNumberCall and gets 0 when no delegate has been assigned.
            m_MonPanel.GetAreaNumberCall = GetAreaNumber;
        }

        public XMLServerInfo XML_INFO { get; set; }

        /// <summary>
        /// Defaults to "0"; every assignment is pushed to the area panel at once, so the two never
        /// diverge.
        /// </summary>
        string _AreaChgRight = "0";
        public string AreaChgRight
        {
            get { return _AreaChgRight; }
            set
            {
                _AreaChgRight = value;
                m_AreaPanel.AreaChangeRight = value;
            }
        }

        /// <summary>
        /// Copied into the monitor panel only inside ScreenBuild_MonitorTreePanel, so a new value
        /// takes effect at the next monitor tree build.
        /// </summary>
        public int CCNumber { get; set; }

        /// <summary>
        /// Write-only from outside; it is read only when showSimpleOperation creates a new window,
        /// so a window that is already open keeps the collection it was given.
        /// </summary>
        Dictionary<string,ClsCroppingInfo> _CroppingInfos;
        public Dictionary<string,ClsCroppingInfo> CroppingInfos
        {
            set
            {
                _CroppingInfos = value;
            }
        }

        /// <summary>
        /// Its Info is passed to each new window and supplies the IsCheckSupportModel flag used by
        /// setCameraSelected.
        /// </summary>
        ClsCroppingCommonSettings _CroppingCommonSettings = new ClsCroppingCommonSettings();
        public ClsCroppingCommonSettings CroppingCommonSettings
        {
            get { return _CroppingCommonSettings; }
            set { _CroppingCommonSettings = value; }
        }

        /// <summary>
        /// Shared by the monitor tree, the camera tree, the one-shot image object and the window:
        /// CustomInfo feeds all four, and CommonInfo and AreaInfos are updated from the window and
        /// saved in SimpleOperation_OnNotifyMonitorControlSetting.
        /// </summary>
        ClsMonitorControlSettings _SimpleOperationWindowMonitorControlSettings = new ClsMonitorControlSettings();
        public ClsMonitorControlSettings SimpleOperationWindowMonitorControlSettings
        {
            get { return _SimpleOperationWindowMonitorControlSettings; }
        }



        /// <summary>
        /// エリア選択：クリックイベント
        /// </summary>
        private void m_AreaPanel_onClickArea(object sender, RoutedEventArgs e)
        {
            // Child-panel events are re-raised with the child's sender unchanged, so subscribers
            // see the control that was clicked rather than this panel.
            if (onAreaSelect != null)
            {
                onAreaSelect(sender, e);
            }
        }

        private void m_AreaPanel_AreaMapChange(object sender, RecvArg cla)
        {
            if (MapChange != null)
            {
                MapChange(sender, cla);
            }
        }
        /// <summary>
        /// エリア選択：ログメッセージ要求イベント
        /// </summary>
        private void m_AreaPanel_onNotifyLogMessage(object sender, RecvArg msg)
        {
            if (onNotifyLogMessage != null)
            {
                onNotifyLogMessage(sender, msg);
            }
            msg = null;
        }

        /// <summary>
        /// エリアパネル：xml解析エラーイベント
        /// </summary>
        private void m_AreaPanel_onXmlAnalzeException(object sender, XmlAnalyzeArgs xaa)
        {
            if (onXmlAnalzeException != null)
            {
                onXmlAnalzeException(sender, xaa);
            }
            xaa = null;
        }

        /// <summary>
        /// Turns the area panel's result into 0 or -1: zero stays 0 and any other value, for
        /// example 3, becomes -1.
        /// </summary>
        public long selectAreaItem(long AreaID)
        {
           long ret = m_AreaPanel.selectAreaItem(AreaID);
            if(ret != 0)
            {
                return -1;
            }
            return 0;
            

        }

        /// <summary>
        /// エリア情報　初期構築
        /// </summary>
        public void ScreenBuild_AreaPanel()
        {
            // Hands the current XML_INFO reference to the area panel right before it builds, so
            // XML_INFO must already be assigned.
            m_AreaPanel.XML_INFO = XML_INFO;
            m_AreaPanel.setXML();

            return;
        }

        /// <summary>
        /// 指定コントロール以外解除処理
        /// </summary>
        /// <param name="sender">Button</param>
        public void releaseNotSelectedItem(object sender)
        {
            // Overload that targets a control by its sender; the short overload below does the
            // same by area ID.
            m_AreaPanel.releaseNotSelectedItem(sender);
        }

        /// <summary>
        /// 指定されたコントロールにフォーカスを合せる
        /// </summary>
        /// <param name="sender">Button</param>
        public void focusSet(object sender, int selectButton)
        {
            m_AreaPanel.focusSet(sender,selectButton);
        }

        /// <summary>
        /// 指定コントロール以外解除処理
        /// </summary>
        /// <param name="AreaId">エリアID</param>
        public void releaseNotSelectedItem(short AreaId)
        {
            m_AreaPanel.releaseNotSelectedItem(AreaId);
        }

        /// <summary>
        /// 指定されたコントロールにフォーカスを合せる
        /// </summary>
        /// <param name="AreaId">エリアID</param>
        public void focusSet(short AreaId, int selectButton)
        {
            m_AreaPanel.focusSet(AreaId, selectButton);
        }

        /// <summary>
        /// 現在のエリア　再構築
        /// </summary>
        public void AreaReBuildItem(int unitID)
        {
            m_AreaPanel.AreaReBuildItem(unitID);
        }


        /// <summary>
        /// モニタ選択：クリックイベント
        /// </summary>
        private void m_MonPanel_onClickMonitorItem(object sender, RoutedEventArgs e)
        {
            if (onMonitorSelect != null)
            {
                onMonitorSelect(sender, e);
            }
        }

        /// <summary>
        /// モニタ選択：クリックイベント
        /// </summary>
        private void m_MonPanel_onDClickMonitorItem(object sender, MouseButtonEventArgs e)
        {
            if (onMonitorLock != null)
            {
                onMonitorLock(sender, e);
            }
        }

        /// <summary>
        /// モニタ選択：セパレートモード変更イベント
        /// </summary>
        private void m_MonPanel_onSeparateEvent(object sender, System.EventArgs e)
        {
            if (onSeparateChange != null)
            {
                onSeparateChange(sender, e);
            }
        }

        /// <summary>
        /// モニタ選択：モニタロック解除イベント
        /// </summary>
        private void m_MonPanel_onReleaseEvent(object sender, System.EventArgs e)
        {
            if (onMonitorRelease != null)
            {
                onMonitorRelease(sender, e);
            }
        }

        /// <summary>
        /// モニタパネル：xml解析エラーイベント
        /// </summary>
        private void m_MonPanel_onXmlAnalzeException(object sender, XmlAnalyzeArgs xaa)
        {
            if (onXmlAnalzeException != null)
            {
                onXmlAnalzeException(sender, xaa);
            }
        }

        /// <summary>
        /// モニタパネル：ログ書き込みイベント
        /// </summary>
        private void m_MonPanel_onNotifyLogMessage(object sender, RecvArg msg)
        {
            if (onNotifyLogMessage != null)
            {
                onNotifyLogMessage(sender, msg);
            }
            msg = null;
        }

        /// <summary>
        /// モニタ選択：外枠表示設定
        /// </summary>
        /// <param name="l_LogicalID">表示論理ID</param>
        /// <param name="bSetupFlg">表示フラグ</param>
        public void setMonItemBorderVisibility(string l_LogicalID, bool bSetupFlg, string area)
        {
            // These receive the monitor group lookup; homemonitorgroupidx is an out argument, so
            // its value after the call is whatever GetGroupInfo set, whether or not the lookup
            // succeeded.
            List<MonitorItem> items;
            string devId;
            string title;
            string devType;
            int homemonitorgroupidx = 0;
            // The title is updated only when the lookup succeeds; on failure the previous title
            // stays in selectedMonitorInfo.
            if (m_MonPanel.GetGroupInfo(area, l_LogicalID, out items, out devId, out title, out devType, out homemonitorgroupidx))
            {
                selectedMonitorInfo.Title = title;
            }

            // The cropping check and the push to the window run only when the logical ID or the
            // area differs from the stored one. Selecting the same monitor again in the same area
            // only refreshes the border.
            if (selectedMonitorInfo.LogicalID != l_LogicalID || selectedMonitorInfo.AreaID != area)
            {
                selectedMonitorInfo.LogicalID = l_LogicalID;
                selectedMonitorInfo.AreaID = area;

                //簡易ウィンドウに切り出しタブが表示されていれば、選択したモニタに切出し設定が出来るか確認する。
                if (simpleOperation != null && simpleOperation.IsVisible)
                {
                    // A negative group index means the monitor is outside the home monitor groups.
                    // In that case the cropping tab is hidden and a detail log is written;
                    // otherwise the owner is asked through CheckDisplayableCroppingSetting.
                    if (homemonitorgroupidx < 0)
                    {
                        simpleOperation.SetTabItemVisibility(SimpleOperationWindow.TabItemFlag.Cropping, Visibility.Collapsed);

                        //ログ出力
                        ClsOutputCtrLog cctrlog = new ClsOutputCtrLog();
                        cctrlog.OutputLog("[CALL] Cropping is not support. Target is not HomeMonitorGroup", LogLevel.DETAIL);
                        cctrlog = null;
                    }
                    else
                    {
                        CheckDisplayableCroppingSetting();
                    }
                    // Sent after the tab decision, so the window receives both the new ID and area
                    // together with the title found above.
                    simpleOperation.SelectedMonitorInfo = selectedMonitorInfo;
                }

            }

            // The border update runs on every call, whether or not the selection changed.
            m_MonPanel.setMonItemBorderVisibility(l_LogicalID, bSetupFlg);

        }


        /// <summary>
        /// モニタコントロール情報に、指定論理IDがあるか
        /// </summary>
        /// <param name="l_LogicalID">論理ID</param>
        /// <returns>[true]：ある [false]：ない</returns>
        public bool isHomeMonitor(string l_LogicalID, ref string msg)
        {
            // msg is passed by ref so that the monitor panel can fill it.
            return m_MonPanel.isHomeMonitor(l_LogicalID, ref msg);
        }

        /// <summary>
        /// モニタパネル情報　初期構築
        /// </summary>
        public void ScreenBuild_MonitorTreePanel(short area_number, int iMonitorTreeType)
        {
            // XML_INFO, the customize setting and CCNumber are all assigned before setXML, so the
            // build reads the current values.
            m_MonPanel.XML_INFO = XML_INFO;
            m_MonPanel.MonitorControlCustomizeSetting = SimpleOperationWindowMonitorControlSettings.CustomInfo;
            m_MonPanel.CCNumber = CCNumber;
            m_MonPanel.setXML(area_number, iMonitorTreeType);

            // An open window gets the stored settings for the new area, or null when none are
            // stored for it, so it never keeps settings from the previous area.
            if (simpleOperation != null && simpleOperation.IsVisible)
            {
                //最初はXMLのエリア情報構築が失敗していることがあるため
                if (SimpleOperationWindowMonitorControlSettings.AreaInfos.ContainsKey(area_number))
                {
                    simpleOperation.SetMointorControlAreaSetting(area_number, SimpleOperationWindowMonitorControlSettings.AreaInfos[area_number]);
                }
                else
                {
                    simpleOperation.SetMointorControlAreaSetting(area_number, null);
                }
            }

            return;
        }

        /// <summary>
        /// ホームモニタＩＤ指定取得
        /// </summary>
        /// <param name="chNo">表示chNO</param>
        /// <param name="monWinNum">モニタウィンドウ番号</param>
        /// <returns>ホームモニタＩＤ</returns>
        public short HomeMonitorId(int chNo, int monWinNum)
        {
            // Lookup by displayed channel number and monitor window number, passed straight to the
            // monitor panel.
            short id = m_MonPanel.SearchHomeMonitorId(chNo, monWinNum);

            return id;
        }

        /// <summary>
        /// 指定モニタ(VIは微妙)チャンネルを返却する
        /// </summary>
        /// <param name="strLogicalID"></param>
        /// <returns></returns>
        public int HomeMonitorChannel(string strLogicalID)
        {
            int iChannel;
            iChannel= m_MonPanel.SearchHomeMonitorChannel(strLogicalID);
            return iChannel;
        }
        /// <summary>
        /// カメラツリー：カメラボタンクリック
        /// </summary>
        private void m_CamPanel_onClickCameraButton(object sender, RoutedEventArgs e)
        {
            if (onCameraSelect != null)
            {
                onCameraSelect(sender,e);
            }
        }

        /// <summary>
        /// カメラツリー：レコーディングサーバボタンクリック
        /// </summary>
        private void m_CamPanel_onClickRecTitleButton(object sender, RoutedEventArgs e)
        {
            if (onDVRMultiScreenSelect != null)
            {
                onDVRMultiScreenSelect(sender,e);
            }
        }

        /// <summary>
        /// カメラツリー：ユニットタイトルボタン
        /// </summary>
        private void m_CamPanel_onUnitTitleClicked(object sender, RoutedEventArgs e)
        {
            if (onUnitTitleClicked != null)
            {
                onUnitTitleClicked(sender, e);
            }
        }

        /// <summary>
        /// カメラツリー：ログメッセージ
        /// </summary>
        private void m_CamPanel_onNotifyLogMessage(object sender, RecvArg msg)
        {
            if (onNotifyLogMessage != null)
            {
                onNotifyLogMessage(sender, msg);
            }
            msg = null;
        }

        /// <summary>
        /// カメラツリー：画像要求
        /// </summary>
        private void m_CamPanel_RequireGetImage(object sender, EventArgs e)
        {
            // Only senders that are CameraItem instances are handled; any other sender is ignored.
            CameraItem cameItem = sender as CameraItem;
            if (cameItem != null)
            {
                // The item's SetDraggingImage is added to a multicast delegate. If several items
                // ask before an image arrives, all of them receive that first image, and then the
                // list is cleared in _OneShotImageObj_OnGotImage.
                dlgtSetOneShotImage += new DelegateSetImage(cameItem.SetDraggingImage);
                int uid = 1;
                // A UnitID that does not parse, such as "" or "abc", falls back to unit 1.
                if (!int.TryParse(cameItem.UnitID, out uid))
                {
                    uid = 1;
                }
                int cid = cameItem.CameraLID;
                // _OneShotImageObj is created only by SetupOneShotImageObj, which therefore has to
                // run first.
                _OneShotImageObj.GetLiveImage(uid, cid);
            }
        }


        /// <summary>
        /// カメラ選択：外枠表示設定
        /// </summary>
        /// <param name="camera_id">カメラＩＤ</param>
        /// <param name="recorder_id">レコーダＩＤ</param>
        /// <param name="unit_id">ユニットＩＤ</param>
        /// <param name="bSetupFlg">表示フラグ</param>
        public void setCamItemVisibility(int camera_id,int recorder_id,short unit_id,bool bSetupFlg)
        {
            // ret and camera come back from the camera panel; the selection is updated only when
            // the item was found.
            bool ret = false;
            CameraItem camera = null;
            m_CamPanel.setCamItemVisibility(camera_id,recorder_id,unit_id,bSetupFlg,out ret,out camera);
            if (ret && camera != null)
            {
                int globalid;
                // Builds the camera ID stored in the selection. With global numbering it is
                // camera_id itself; otherwise it is unit_id * 100000 + camera_id, so unit 3,
                // camera 12 gives 300012.
                if (XML_INFO.isGlobal)
                {
                    globalid = camera_id;
                }
                else
                {
                    globalid = unit_id * 100000 + camera_id;
                }
                // The camera ID and the trimmed model are replaced only when the ID changes. The
                // window is not updated here; setCameraSelected does that.
                if (selectedMonitorInfo.CameraID != globalid.ToString())
                {
                    selectedMonitorInfo.CameraID = globalid.ToString();
                    selectedMonitorInfo.CameraModel = camera.Model.Trim();
                }
            }
        }

        /// <summary>
        /// Checks the stored camera model against the cropping support rules, using the
        /// IsCheckSupportModel flag. A supported model asks the owner to check the cropping
        /// setting; an unsupported one hides the cropping tab and writes a detail log. The window
        /// then receives the selection either way.
        /// </summary>
        public void setCameraSelected() //MonitorWindow.cs→VI選択時
        {
            if (simpleOperation != null && simpleOperation.IsVisible)
            {
                if (ClsCroppingFunc.IsSupportCroppingCamModel(selectedMonitorInfo.CameraModel, CroppingCommonSettings.Info.IsCheckSupportModel))
                {
                    CheckDisplayableCroppingSetting();
                }
                else
                {
                    simpleOperation.SetTabItemVisibility(SimpleOperationWindow.TabItemFlag.Cropping, Visibility.Collapsed);

                    //ログ出力
                    ClsOutputCtrLog cctrlog = new ClsOutputCtrLog();
                    cctrlog.OutputLog("[CALL] Cropping is not support. Model[" + selectedMonitorInfo.CameraModel + "]", LogLevel.DETAIL);
                    cctrlog = null;
                }
                simpleOperation.SelectedMonitorInfo = selectedMonitorInfo;
            }
        }

        /// <summary>
        /// カメラツリー情報　初期構築
        /// </summary>
        public void ScreenBuild_CameraTreePanel(int iCameraTreeType)
        {
            m_CamPanel.XML_INFO = XML_INFO;
            m_CamPanel.MonitorControlCustomizeSetting = SimpleOperationWindowMonitorControlSettings.CustomInfo;
            // GlobalCamNumbering equal to "1" selects setXML, and any other value selects
            // setXMLGlobal. ScreenRebuild_CameraTreePanel makes the same choice, so a build and
            // its rebuild use the same variant.
            if (XML_INFO.GlobalCamNumbering.Equals("1"))
            {
                m_CamPanel.setXML(iCameraTreeType);
            }
            else
            {
                m_CamPanel.setXMLGlobal(iCameraTreeType);
            }
            return;
        }

        /// <summary>
        /// カメラツリー情報　再構築
        /// </summary>
        public void ScreenRebuild_CameraTreePanel(int iCameraTreeType)
        {
            // Must branch the same way as ScreenBuild_CameraTreePanel, so a tree built with one
            // variant is rebuilt with that variant.
            if (XML_INFO.GlobalCamNumbering.Equals("1"))
            {
                m_CamPanel.Rebulid(iCameraTreeType);
            }
            else
            {
                m_CamPanel.RebulidGlobal(iCameraTreeType);
            }
            return;
        }

        /// <summary>
        /// カメラデータテーブル取得
        /// </summary>
        public DataTable getCameraDataTable
        {
            // Also handed to each new window and to the one-shot image object, so the camera tree
            // should be built before either is set up.
            get { return m_CamPanel.GlobalCamTable; }
        }

        /// <summary>
        /// レコーダデータテーブル取得
        /// </summary>
        public DataTable getRecorderDataTable
        {
            get { return m_CamPanel.RecTable; }
        }

        /// <summary>
        /// 現在選択されているカメラツリー順取得
        /// </summary>
        public short getNowSelectUnitID
        {
            get { return m_CamPanel.NowSelUnitID; }
        }

        /// <summary>
        /// カメラ情報必須
        /// </summary>
        public void UpdateHlsStatus(short lUnitId)
        {
            m_CamPanel.UpdateHlsStatus(lUnitId);
            return;
        }

        private void MonSel_OnPanelClosed(object sender, EventArgs e)
        {
            // The buttons are toggled only while neither is Collapsed. After
            // DispSimpleOperationWindowButton(false) collapses both, opening or closing the window
            // does not bring them back.
            if(btn_close.Visibility != Visibility.Collapsed && btn_open.Visibility != Visibility.Collapsed)
            {
                btn_close.Visibility = Visibility.Hidden;
                btn_open.Visibility = Visibility.Visible;
            }
        }

        private void MonSel_OnPanelOpened(object sender, EventArgs e)
        {
            if (btn_close.Visibility != Visibility.Collapsed && btn_open.Visibility != Visibility.Collapsed)
            {
                btn_close.Visibility = Visibility.Visible;
                btn_open.Visibility = Visibility.Hidden;
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            hideSimpleOperation();
        }

        private void btn_open_Click(object sender, RoutedEventArgs e)
        {
            // The owner is asked about cropping before the window is created, and the window then
            // opens with the current selection.
            CheckDisplayableCroppingSetting();
            showSimpleOperation();
        }

        void SimpleOperation_OnRequireImage(object sender, RequireImageEventArgs e)
        {
            if (onRequireImage != null)
            {
                // Unlike the child-panel forwarders, this replaces the window as sender with this
                // panel.
                onRequireImage(this, e);
            }
        }

        void SimpleOperation_OnNotifyCroppingSetting(object sender, CroppingSettingEventArgs e)
        {
            if (onNotifyCroppingSetting != null)
            {
                onNotifyCroppingSetting(this, e);
            }
        }

        void SimpleOperation_OnSeparateChange(object sender, EventArgs e)
        {
            if (onSeparateChange != null)
            {
                onSeparateChange(sender, e);
            }
        }
        /// <summary>
        /// The integer argument from the window is passed on unchanged to subscribers.
        /// </summary>
        void SimpleOperation_OnMonitorSelect(object sender, int arg)
        {
            if (onMonitorSelectFromSimpleOperationWindow != null)
            {
                onMonitorSelectFromSimpleOperationWindow(sender, arg);
            }
        }
        void SimpleOperation_OnCameraSelect(object sender, int arg)
        {
            if (onCameraSelectFromSimpleOperationWindow != null)
            {
                onCameraSelectFromSimpleOperationWindow(sender, arg);
            }
        }

        void SimpleOperation_OnNotifyMonitorControlSetting(object sender, EventArgs e)
        {
            // Reads both the common settings and the per-area settings back from the window.
            ClsMointorControlCommonSetting comInfo = simpleOperation.GetMointorControlCommonSetting();
            Dictionary<int, ClsMointorControlAreaSetting> areaInfos = simpleOperation.GetMointorControlAreaSetting();

            SimpleOperationWindowMonitorControlSettings.CommonInfo = comInfo;
            // Areas are merged instead of replaced: if areas 1 and 2 are stored and the window
            // returns 2 and 3, area 1 is kept, 2 is overwritten and 3 is added before saving.
            foreach (int area in areaInfos.Keys)
            {
                SimpleOperationWindowMonitorControlSettings.AreaInfos[area] = areaInfos[area];
            }

            SimpleOperationWindowMonitorControlSettings.Save();
        }

        void SimpleOperation_OnRequireCheckDisplayableCroppingSetting(object sender, EventArgs e)
        {
            CheckDisplayableCroppingSetting();
        }

        public void DispSimpleOperationWindowButton(bool bShow)
        {
            // Button visibility may only be changed on the UI thread. Other threads go through a
            // synchronous Dispatcher.Invoke at Render priority, so the caller waits until the
            // change is done.
            if (Dispatcher.CheckAccess())
            {
                DispSimpleOperationWindowButtonSub(bShow);
            }
            else
            {
                Action dlgt = () => { DispSimpleOperationWindowButtonSub(bShow); };
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, dlgt);
                dlgt = null;
            }
        }
        void DispSimpleOperationWindowButtonSub(bool bShow)
        {
            // true shows the open button and keeps close hidden, which is the normal state while
            // the window is closed. false collapses both, which also stops MonSel_OnPanelOpened
            // and MonSel_OnPanelClosed from toggling them.
            if (bShow)
            {
                btn_close.Visibility = Visibility.Hidden;
                btn_open.Visibility = Visibility.Visible;
            }
            else
            {
                btn_close.Visibility = Visibility.Collapsed;
                btn_open.Visibility = Visibility.Collapsed;
            }
        }

        public void showSimpleOperation()
        {
            // A visible window is reused as is. A non-null but hidden one is dropped and a new
            // window is built in its place.
            if(simpleOperation != null && simpleOperation.IsVisible)
            {
                return;
            }
            if(simpleOperation != null)
            {
                simpleOperation = null;
            }

            int area = GetAreaNumber();
            simpleOperation = new SimpleOperationWindow();
            simpleOperation.CroppingInfos = _CroppingInfos;
            simpleOperation.CroppingCommonInfo = CroppingCommonSettings.Info;
            simpleOperation.SelectedMonitorInfo = selectedMonitorInfo;
            simpleOperation.Owner = Window.GetWindow(this);
            // Places the window just right of the open button in screen coordinates: with the
            // button at (100, 200) and 40 wide, Top is 200 and Left is 145.
            Point pos = btn_open.PointToScreen(new Point(0,0));
            simpleOperation.Top = pos.Y;
            simpleOperation.Left = pos.X + btn_open.Width + 5;
            simpleOperation.ServerInfo = XML_INFO;
            simpleOperation.GlobalCamTable = getCameraDataTable;
            // Every handler attached here is detached in simpleOperation_Closed, so an event added
            // or removed here has to be changed there too.
            simpleOperation.Closed += new EventHandler(simpleOperation_Closed);
            simpleOperation.OnRequireImage += SimpleOperation_OnRequireImage;
            simpleOperation.OnNotifyCroppingSetting += SimpleOperation_OnNotifyCroppingSetting;
            // Separate-mode changes from the window reuse the monitor panel's handler, so they
            // reach onSeparateChange with the window as sender.
            simpleOperation.OnSeparateChange += new EventHandler(m_MonPanel_onSeparateEvent);
            simpleOperation.OnMonitorSelect += SimpleOperation_OnMonitorSelect;
            simpleOperation.OnCameraSelect += SimpleOperation_OnCameraSelect;
            simpleOperation.OnNotifyMonitorControlSetting += SimpleOperation_OnNotifyMonitorControlSetting;
            simpleOperation.OnRequireCheckDisplayableCroppingSetting += SimpleOperation_OnRequireCheckDisplayableCroppingSetting;

            // Lets the window query monitor groups through this control, backed by the monitor
            // panel.
            simpleOperation.GetGroupInfoCall = GetGroupInfo;

            simpleOperation.SetMointorControlCommonSetting(SimpleOperationWindowMonitorControlSettings.CommonInfo);
            simpleOperation.MonitorControlCustomizeSetting = SimpleOperationWindowMonitorControlSettings.CustomInfo;
            // The window gets the stored settings for the current area, or null when that area has
            // none yet.
            if (SimpleOperationWindowMonitorControlSettings.AreaInfos.ContainsKey(area))
            {
                simpleOperation.SetMointorControlAreaSetting(area, SimpleOperationWindowMonitorControlSettings.AreaInfos[area]);
            }
            else
            {
                simpleOperation.SetMointorControlAreaSetting(area, null);
            }

            // The cached table copies are handed over, so a window opened after the Set* calls
            // still gets the last data.
            simpleOperation.SetRecorderHistory(backupHistory);
            simpleOperation.SetASR500CamID(ASR500CamID);
            simpleOperation.SetVISVRCamID(VISVRCamID);

            simpleOperation.Show();
            // Switches the buttons to the open state, provided they are not collapsed.
            MonSel_OnPanelOpened(this, new EventArgs());
        }

        public void hideSimpleOperation()
        {
            if(simpleOperation != null)
            {
                // Only closes the window; the Closed handler does the cleanup.
                simpleOperation.Close();
            }
        }

        void simpleOperation_Closed(object sender, EventArgs e)
        {
            if (simpleOperation != null)
            {
                // Detaches the same handlers showSimpleOperation attached and clears the callback,
                // then drops the reference so the next show builds a new window.
                simpleOperation.Closed -= new EventHandler(simpleOperation_Closed);
                simpleOperation.OnRequireImage -= SimpleOperation_OnRequireImage;
                simpleOperation.OnNotifyCroppingSetting -= SimpleOperation_OnNotifyCroppingSetting;
                simpleOperation.OnSeparateChange -= new EventHandler(m_MonPanel_onSeparateEvent);
                simpleOperation.OnMonitorSelect -= SimpleOperation_OnMonitorSelect;
                simpleOperation.OnCameraSelect -= SimpleOperation_OnCameraSelect;
                simpleOperation.OnNotifyMonitorControlSetting -= SimpleOperation_OnNotifyMonitorControlSetting;
                simpleOperation.OnRequireCheckDisplayableCroppingSetting -= SimpleOperation_OnRequireCheckDisplayableCroppingSetting;

                simpleOperation.GetGroupInfoCall = null;


                simpleOperation = null;
            }
            MonSel_OnPanelClosed(this, new EventArgs());
            // Focus goes back to the hosting window; any exception there is only traced and does
            // not stop the close handling.
            try
            {
                Window.GetWindow(this).Focus();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }

        //モニタ画像とるデータを渡す
        public void SetImage(ClsMonitorImageSnapShot snap)
        {
            // Snapshots are passed on only while the window is visible; otherwise they are
            // discarded.
            if (simpleOperation != null && simpleOperation.IsVisible)
            {
                simpleOperation.SetImage(snap);
            }
        }

        public void showSimpleOperationCroppingTab()
        {
            // Unlike SetImage, these two need only an existing window, not a visible one.
            if (simpleOperation != null)
            {
                simpleOperation.SetTabItemVisibility(SimpleOperationWindow.TabItemFlag.Cropping, Visibility.Visible);
            }
        }

        public void hideSimpleOperationCroppingTab()
        {
            if (simpleOperation != null)
            {
                simpleOperation.SetTabItemVisibility(SimpleOperationWindow.TabItemFlag.Cropping, Visibility.Collapsed);
            }
        }

        public void CheckDisplayableCroppingSetting()
        {
            // Raises the query with the selected logical ID; the owner decides and answers through
            // the tab show and hide methods. Nothing happens without a subscriber.
            if (onCheckDisplayableCroppingSetting != null)
            {
                MonitorIDEventArgs e = new MonitorIDEventArgs();
                e.monitorID = selectedMonitorInfo.LogicalID;
                onCheckDisplayableCroppingSetting(this, e);
            }
        }

        public void UpdateCroppingSettingDisp()
        {
            if (simpleOperation != null && simpleOperation.IsVisible)
            {
                simpleOperation.UpdateCroppingSettingDisp();
            }
        }


        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Any size change recomputes the grid heights for the current mode.
            ChangeOpenMode();
        }

        private void btn_Area_Click(object sender, RoutedEventArgs e)
        {
            // The area button toggles between AreaOpen and MonCamOpen; from MonitorOpen or
            // CameraOpen it goes straight to AreaOpen. The monitor and camera buttons below follow
            // the same pattern with their own modes.
            switch (m_OpenMode)
            {
                case openmode.AreaOpen:
                    m_OpenMode = openmode.MonCamOpen;
                    break;
                default:
                    m_OpenMode = openmode.AreaOpen;
                    break;
            }
            ChangeOpenMode();
        }

        private void btn_Mon_Click(object sender, RoutedEventArgs e)
        {
            switch (m_OpenMode)
            {
                case openmode.MonitorOpen:
                    m_OpenMode = openmode.MonCamOpen;
                    break;
                default:
                    m_OpenMode = openmode.MonitorOpen;
                    break;
            }
            ChangeOpenMode();
        }

        private void btn_Cam_Click(object sender, RoutedEventArgs e)
        {
            switch (m_OpenMode)
            {
                case openmode.CameraOpen:
                    m_OpenMode = openmode.MonCamOpen;
                    break;
                default:
                    m_OpenMode = openmode.CameraOpen;
                    break;
            }
            ChangeOpenMode();
        }

        /// <summary>
        /// Public entry for the owner to re-run the layout, for example after changing m_OpenMode
        /// directly.
        /// </summary>
        public void ChgOpenMode()
        {
            ChangeOpenMode();
        }

        private void ChangeOpenMode()
        {
            double area;
            double mon;
            double cam;
            double btm_margin = 10;

            switch (m_OpenMode)
            {
                case openmode.AreaOpen:
                    //エリア
                    area = this.ActualHeight - (btn_Area.Height + btn_Mon.Height + btn_Cam.Height) - btm_margin;
                    if (area < 0)
                        return;
                    mon = 0;
                    cam = 0;
                    MakeAnimation(area, mon, cam);
                    break;
                case openmode.MonCamOpen:
                    area = 0;
                    // Splits the same free height in two: 600 with 30-high buttons gives 250 each
                    // to the monitor and camera grids.
                    mon = (this.ActualHeight - (btn_Area.Height + btn_Mon.Height + btn_Cam.Height) - btm_margin) / 2;
                    // When the free height is negative the method returns without starting an
                    // animation, so the grids keep their current heights.
                    if (mon < 0)
                        return;
                    cam = mon;
                    MakeAnimation(area, mon, cam);
                    break;
                case openmode.MonitorOpen:
                    mon = this.ActualHeight - (btn_Area.Height + btn_Mon.Height + btn_Cam.Height) - btm_margin;
                    if (mon < 0)
                        return;
                    area = 0;
                    cam = 0;
                    MakeAnimation(area, mon, cam);
                    break;
                case openmode.CameraOpen:
                    cam = this.ActualHeight - (btn_Area.Height + btn_Mon.Height + btn_Cam.Height) - btm_margin;
                    if (cam < 0)
                        return;
                    area = 0;
                    mon = 0;
                    MakeAnimation(area, mon, cam);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Animates the Height of the three named grids to the given targets over 150 ms, each
        /// starting from its current value. The grids are found by name inside this control's
        /// namescope, so those names must match the XAML.
        /// </summary>
        private void MakeAnimation(double area, double mon, double cam)
        {
            Storyboard sb = new Storyboard();

            Duration dr = new Duration(TimeSpan.FromMilliseconds(150));
            PropertyPath pp = new PropertyPath(Grid.HeightProperty);
            DoubleAnimation daArea = new DoubleAnimation(area, dr);
            Storyboard.SetTargetProperty(daArea, pp);
            Storyboard.SetTargetName(daArea, "grd_Area");
            sb.Children.Add(daArea);

            DoubleAnimation daMon = new DoubleAnimation(mon, dr);
            Storyboard.SetTargetProperty(daMon, pp);
            Storyboard.SetTargetName(daMon, "grd_mon");
            sb.Children.Add(daMon);

            DoubleAnimation daCam = new DoubleAnimation(cam, dr);
            Storyboard.SetTargetProperty(daCam, pp);
            Storyboard.SetTargetName(daCam, "grd_cam");
            sb.Children.Add(daCam);

            daArea = null;
            daMon = null;
            daCam = null;

            this.BeginStoryboard(sb);
            pp = null;
            sb.Children.Clear();
            sb = null;
        }

        public void ClearCamItemBorderVisible()
        {
            m_CamPanel.clearCamItemVisibility();
        }

        /// <summary>
        /// Disposes only the camera panel and sets it to null, so camera-tree methods must not be
        /// called afterwards.
        /// </summary>
        public void Dispose()
        {
            if (m_CamPanel != null)
            {
                m_CamPanel.Dispose();
                m_CamPanel = null;
            }
        }

        public delegate int GetAreaNumberDelegate();
        public GetAreaNumberDelegate GetAreaNumberCall = null;
        private int GetAreaNumber()
        {
            // Returns 0 when no delegate is assigned; this value is used as the area key by
            // showSimpleOperation and by the monitor panel.
            if (GetAreaNumberCall != null)
            {
                return GetAreaNumberCall();
            }
            return 0;
        }

        private bool GetGroupInfo(string area, string lid, out List<MonitorItem> items, out string devId, out string title, out string devType, out int homemonitorgroupidx)
        {    
            // Adapter used as the window's GetGroupInfoCall, so the window's lookups use the same
            // monitor panel data as this control.
            return m_MonPanel.GetGroupInfo(area, lid, out items, out devId, out title, out devType, out homemonitorgroupidx);
        }

        ClsOneShotCameraImage _OneShotImageObj = null;
        public void SetupOneShotImageObj()
        {
            // Created only once; later calls do nothing, so XML_INFO, the camera table and the
            // customize setting are taken from the first call. Build the camera tree before
            // calling it.
            if (_OneShotImageObj == null)
            {
                _OneShotImageObj = new ClsOneShotCameraImage();
                _OneShotImageObj.XML_INFO = XML_INFO;
                _OneShotImageObj.GlobalCamTable = getCameraDataTable;
                _OneShotImageObj.MonitorControlCustomizeSetting = SimpleOperationWindowMonitorControlSettings.CustomInfo;
                
                _OneShotImageObj.OnGotImage += new EventHandler(_OneShotImageObj_OnGotImage);
            }
        }

        void _OneShotImageObj_OnGotImage(object sender, EventArgs e)
        {
            // Sends the received image to every callback registered since the last delivery, then
            // clears the list so each registration is used once.
            ClsOneShotCameraImage img = sender as ClsOneShotCameraImage;
            if (img != null && dlgtSetOneShotImage != null)
            {
                dlgtSetOneShotImage(img.GotImage);
                dlgtSetOneShotImage = null;
            }
        }

        public delegate void DelegateSetImage(System.Drawing.Image img);
        public DelegateSetImage dlgtSetOneShotImage = null;
        public void RequireGetImage(DelegateSetImage dlgt, int uid, int cid)
        {
            // Same accumulate-then-clear path as a camera item's drag image request; the callback
            // fires on the next image received from any request.
            dlgtSetOneShotImage += dlgt;
            _OneShotImageObj.GetLiveImage(uid, cid);
        }

        
        /// <summary>
        /// Kept copies of the last tables from the Set* methods, passed to each new window in
        /// showSimpleOperation.
        /// </summary>
        protected DataTable backupHistory = null;
        protected DataTable ASR500CamID = null;
        protected DataTable VISVRCamID = null;

        /// <summary>
        /// 録画履歴情報登録
        /// </summary>
        public void SetRecorderHistory(DataTable dt)
        {

            if (backupHistory != null) { backupHistory = null; }
            // dt must not be null, since Copy is called on it. The cache keeps a copy, while the
            // open window and the one-shot object receive the caller's table itself.
            backupHistory = dt.Copy();
            if(simpleOperation != null)
            {
                simpleOperation.SetRecorderHistory(dt);
            }
            if (_OneShotImageObj != null)
            {
                _OneShotImageObj.SetRecorderHistory(dt);
            }
        }
        /// <summary>
        /// 切出し用カメラID
        /// </summary>
        /// <param name="dt"></param>
        public void SetASR500CamID(DataTable dt)
        {

            if (ASR500CamID != null) { ASR500CamID = null; }
            // Same pattern as SetRecorderHistory: a copy is cached for future windows and the
            // original table goes to the live receivers.
            ASR500CamID = dt.Copy();
            if (simpleOperation != null)
            {
                simpleOperation.SetASR500CamID(dt);
            }
            if (_OneShotImageObj != null)
            {
                _OneShotImageObj.SetASR500CamID(dt);
            }
        }

        public void SetVISVRCamID(DataTable dt)
        {

            if (VISVRCamID != null) { VISVRCamID = null; }
            // Same pattern again; a receiver that does not exist yet gets the cached copy later,
            // and only the window does so, in showSimpleOperation.
            VISVRCamID = dt.Copy();
            if (simpleOperation != null)
            {
                simpleOperation.SetVISVRCamID(dt);
            }
            if (_OneShotImageObj != null)
            {
                _OneShotImageObj.SetVISVRCamID(dt);
            }
        }


    }
    
}
