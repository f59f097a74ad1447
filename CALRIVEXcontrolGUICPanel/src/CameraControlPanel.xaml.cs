/*
 * Turns the buttons, holds, preset combos and fog-level binding of a camera control panel into
 * custom events for a host to handle; the panel itself contacts a video server only for named
 * presets. Hold buttons start worker threads that resend values kept in volatile fields until a
 * mouse up or leave sets a stop flag, and one shared 2-second timer limits how soon a new hold can
 * start. The host must call setInfo and InitCameraList before SetPresetComboBox, and must call
 * SetRecorderHistory before any named preset can load. For a camera classed as VISVR, the numbered
 * preset controls are swapped for name-based ones. Their lists are fetched, registered and deleted
 * on worker threads and written back on the UI thread through SetVIPresetComboBox.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using CALRIVEX.Lib.Common;
using System.Threading;
using System.ComponentModel;
using CALRIVEX.control.GUI.WriteLog;
using CALRIVEX.Lib.WriteLog;
using CALRIVEX.Lib.XML;
using System.Xml.Linq;
using CALRIVEX.Lib.RegistryAccess;
using CALRIVEX.Lib.VIApi;
using CALRIVEX.Lib.ResolveHost;
using CALRIVEX.control.GUI.IPanel;

namespace CALRIVEX.control.GUI.CPanel
{
    /// <summary>
    /// CameraControlPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class CameraControlPanel : UserControl, IDisposable
    {
        #region 定数宣言

        /// <summary>
        /// HOME is the first item of the pad combo and also the exact text the pad handlers test
        /// for. A HOME pick is sent as preset mode 3 with number 0, never as a numbered recall.
        /// </summary>
        private const string HOME = "HOME";             // ホームポジション
        /// <summary>
        /// MIN_PRESET_NUM and MAX_PRESET_NUM set how many numbered items the constructor creates
        /// and where IsEnableChange disables a step button. charCheck (limit 257), btnPresetPrev
        /// and btnPresetNext write the same bounds as literals, so changing these constants alone
        /// changes the item list but not the input filter or the step handlers.
        /// </summary>
        private const int MAX_PRESET_NUM = 256;         // プリセットポジション番号最大値
        private const int MIN_PRESET_NUM = 1;           // プリセットポジション番号最小値
        /// <summary>
        /// Every host-name resolution in this class, in the list fetch and in register and delete,
        /// waits up to this many milliseconds before giving up.
        /// </summary>
        private const int TIMER_RESOLVEHOST_VAL  = 5000;   // IPアドレス変換処理タイムアウト値
        /// <summary>
        /// The value 1000 serves two purposes. It is the pause after a named-preset register or
        /// delete, and it is also written into _focus, _zoom or _iris to mark an axis that a hold
        /// does not drive. The operation-log code tests against this same value to find which axis
        /// a hold moves.
        /// </summary>
        private const int FORCE_SLEEP_GETPRESETLIST = 1000;     // プリセットリスト取得処理前のスリープ

        // ASR500対応
        public const string Asr500Name = "ASR500";                  // メーカ名 = ASR500             
        /// <summary>
        /// getDeviceType returns these two codes alongside the small codes 0, 1, 3 and 4. Only
        /// DEVICE_TYPE_VISVR changes behavior in this class: it switches the preset controls to
        /// named presets and allows register and delete.
        /// </summary>
        private const int DEVICE_TYPE_ASR500 = 500;                 // 機種：ASR500
        public const string VISvrName  = "VideoInsight";           // メーカ名 = VISVR             
        private const int DEVICE_TYPE_VISVR = 600;                 // 機種：VISVR
        /// <summary>
        /// This limit is applied as MaxLength on both named-preset edit boxes when they load. It
        /// limits typing only; text set from code, such as a name that comes from the server, is
        /// not cut.
        /// </summary>
        private const int MAXLENGTH_PRESETNAME = 256;              // ASR用プリセット名最大文字数

        #endregion

        #region カスタムイベント

        /// <summary>
        /// Single presses and the stop are raised from the UI thread, but during a hold this event
        /// is raised from a worker thread every 2 seconds. Handlers must not assume they run on the
        /// UI thread.
        /// </summary>
        public event EventHandler<CameraCtlElemEventArg> onCameraCtlElemEvent;
        /// <summary>
        /// cPad_onPointEvent re-raises this event with the pad's own sender and argument object,
        /// unchanged.
        /// </summary>
        public event EventHandler<MousePointEventArg> onPositionEvent;
        /// <summary>
        /// Each argument is a receiver command made of a control type code and an on/off flag. One
        /// event covers the aux switches, wiper, defroster, black-and-white, the black-and-white
        /// auto pair and the start and stop of the auto operations.
        /// </summary>
        public event EventHandler<CameraRcvrCtlElemEventArg> AuxButtonEvent;
        /// <summary>
        /// Numbered and named recalls both send PresetMode 0 with a number and PositionSet false.
        /// The numbered register button alone sends PositionSet true, and the pad's HOME pick sends
        /// mode 3 with number 0.
        /// </summary>
        public event EventHandler<CamPresetElemEventArg> onCamPresetEvent;
        public event EventHandler onChangeStyle_L;
        public event EventHandler onChangeStyle_S;
        public event EventHandler<CameraMenuCtlElemEventArg> onCameraMenuEvent;
        public event RoutedEventHandler onPBMenu;
        /// <summary>
        /// While Far or Near is held, this event is raised from a worker thread every 100 ms. The
        /// auto-mode, adjusting-method and reset buttons raise it once from the UI thread.
        /// </summary>
        public event EventHandler<CameraBackFocusCtlElemEventArg> BackFocusEvent;
        /// <summary>
        /// Image setup reuses the back-focus argument type: ControlType is the back-focus MODE code
        /// and ControlCode is a CAMERAIMAGESETUP_MODE value.
        /// </summary>
        public event EventHandler<CameraBackFocusCtlElemEventArg> CameraImageSetupEvent;
        /// <summary>
        /// Each argument carries a FOGCOMP_CONTROL code and a level read from the bound
        /// FogCompLevel when the event is raised.
        /// </summary>
        public event EventHandler<CameraCtlFogCompEventArg> FogCompEvent;

        #endregion

        /// <summary>
        /// フィールド
        /// </summary>
        #region フィールド
        private volatile bool _threadStop = false;              // メニュースレッドストップフラグ
        /// <summary>
        /// _sender, _focus, _zoom and _iris are written by UI handlers and read by the sender
        /// thread on every pass, which is why they are volatile. The thread sends whatever values
        /// they hold when it wakes, not the values from when it started.
        /// </summary>
        private volatile object _sender = null;                 // メニュー送信先
        private volatile Int16 _focus = 0;                      // フォーカスイベント情報
        private volatile Int16 _zoom = 0;                       // ズームイベント情報
        private volatile Int16 _iris = 0;                       // アイリスイベント情報
        /// <summary>
        /// A hold press sets this flag and its up or leave handler clears it. As a result, the
        /// mouse leaving a button that was never pressed sends no stop event. The back-focus
        /// presses clear it as well.
        /// </summary>
        private bool _mouseLeftButtonClickFlg = false;          // マウスクリックフラグ
        private bool m_isCompactStyle = false;                  // 小型パネルモードフラグ
        /// <summary>
        /// Holds the last preset sent, as text. The numbered and named paths both write it, and the
        /// register and delete worker threads read it. When Enter is pressed on invalid text, the
        /// combo is reset to this value, so it may show a number that came from another combo.
        /// </summary>
        private string _presetNumber = string.Empty;            // プリセット番号
        /// <summary>
        /// Holds the text before the latest non-Enter key. charCheck returns it unchanged when a
        /// new character would push the value to 257 or beyond, or past three digits. The
        /// named-preset combo writes it too.
        /// </summary>
        private string _comboBoxText = string.Empty;            // プリセットコンボボックステキスト
        private string _comboBoxTextPad = string.Empty;         // プリセットコンボボックス(操作パッド側)テキスト
        /// <summary>
        /// Holds the text captured when a drop-down opens. It is compared at close to decide
        /// whether a new preset was picked. The numbered main combo and both named-preset combos
        /// write it.
        /// </summary>
        private string _comboBoxTextDOpen = string.Empty;       // ドロップダウンOpen直前のコンボボックステキスト
        private string _comboBoxTextDOpenPad = string.Empty;    // ドロップダウンOpen直前の操作パッド側コンボボックステキスト
        /// <summary>
        /// One Windows Forms timer clears the press block for both hold kinds. The constructor
        /// creates it and Dispose releases it.
        /// </summary>
        private System.Windows.Forms.Timer m_ClickTimer = null;  // ボタン押下有効化タイマ
        /// <summary>
        /// Set to false for 2000 ms after a hold starts. While it is false, both focus/zoom/iris
        /// holds and back-focus holds are ignored.
        /// </summary>
        private bool _isClick = true;                           // ボタン押下有効化
        /// <summary>
        /// The back-focus stop flag, sender, type and code work like _threadStop and _focus: UI
        /// handlers write them and the 100 ms sender loop reads them on each pass.
        /// </summary>
        private volatile bool _threadBackFocusStop = false;     // バックフォーカススレッドストップフラグ
        private volatile object _senderBackFocus = null;        // バックフォーカス送信先
        private volatile Int16 _controlType = 0;                // バックフォーカス制御タイプ
        private volatile Int16 _controlCode = 0;                // バックフォーカス制御コード
        /// <summary>
        /// Supplies the camera ID written to each operation-log entry. While it is null, every log
        /// call receives -1 from GetSelectedCameraID.
        /// </summary>
        private UserCtrlInfoPart m_objInfoPanel = null;         // 情報パネル
        /// <summary>
        /// Only InitCameraList reads this field. setInfo must have set it first; the per-unit
        /// overload returns -1 without it.
        /// </summary>
        private XMLServerInfo _info = null;                     // DS情報
        /// <summary>
        /// InitCameraList builds this list. SetPresetComboBox and the register and delete handlers
        /// search it by unit and camera number. It is null until the first InitCameraList call.
        /// </summary>
        private List<CamListItem> C_CamList;                    // カメラリスト
        /// <summary>
        /// C_UnitID and C_CamID identify the camera whose presets are shown, and -1 means none has
        /// been chosen. SetPresetComboBox sets both, the per-unit InitCameraList also sets the
        /// unit, and SetVIPresetComboBox drops any fetch result for another camera number.
        /// </summary>
        private int C_UnitID = -1;
        private int C_CamID = -1;
        /// <summary>
        /// Holds the last busy state passed to SetPresetComboBox. While it is true, the
        /// named-preset register and delete buttons return at once.
        /// </summary>
        private bool _CamBusy = false;
        /// <summary>
        /// Holds the last valid name that was recalled or chosen for register or delete. It is
        /// restored on an Enter with unknown text and shown again after a list rebuild if the name
        /// is still in the list.
        /// </summary>
        private string _viPresetName = string.Empty;            // ASR用プリセット名
        /// <summary>
        /// SetVISVRCamID copies the table into this field. RecRdd_GetVISVRInfo passes it to
        /// getVISVRCameraID to map a channel and recorder address to the server's camera ID.
        /// </summary>
        protected DataTable VISVRCamID;                         // VISVRカメラID情報
        /// <summary>
        /// The delete handler sets this from SearchVIPreetNo: it is the server's untrimmed spelling
        /// of the name chosen for deletion, and the delete worker sends it.
        /// </summary>
        private string _viPresetNameOriginal = string.Empty;    // ASR用プリセット名Original
        /// <summary>
        /// SetRecorderHistory copies the table into this field. RecRdd_GetVISVRInfo picks main or
        /// backup recorder settings from the row whose time period covers now.
        /// </summary>
        protected DataTable backupHistory;                      // 録画ダウンロード 録画バックアップ設定タブ情報
        /// <summary>
        /// While this flag is false, FogCompLevel changes from the binding send nothing. Drags,
        /// repeat-button presses and reset clear it and set it back afterwards.
        /// </summary>
        private bool _enableNotifyFogCompFlg = true;            // Notifyフォグ補正動作フラグ

        /// <summary>
        /// 機種判定用文字列
        /// </summary>
        #region フィールド

        private string[] Encorder = { "GXE5", "NT3" };                      // ENCオーダー
        private string[] Recorder = { "HD6", "HD7" };                       // レコーダーオーダー
        private string[] NDR = { "ND", "NV" };                              // ND/NVオーダー
        private string[] HD3xxNW = { "HD3" };                               // HD3xxNWオーダー
        private string[] EXACQs = { Asr500Name };                           // ASR500オーダー
        private string[] VISVR = { VISvrName };                             // VISVRオーダー
        #endregion
        /// <summary>
        /// 機種情報から機種種別を判定
        /// </summary>
        /// <param name="model">機種情報</param>
        /// <returns>0:HD3xxNW  1:NDレコーダー  3:ENC  4:レコーダー  500:ASR500  600:VISVR  -1:データ無し</returns>
        private int getDeviceType ( string model )
        {
            // Each marker is a case-sensitive substring test. The arrays are tried in a fixed
            // order and the first hit is returned, so a model containing both an NDR marker and
            // the HD3 marker yields 1, never 0. A null or empty model, or one that matches
            // nothing, gives -1. The value 2 is never returned.
            int type = -1;          // -1:データ無し
            if ( !string.IsNullOrEmpty ( model ) )
            {
                for ( int i = 0; i < this.Encorder.Length; i++ )
                {
                    // Returns 3 for any model containing one of the Encorder markers.
                    if ( model.Contains ( this.Encorder[ i ] ) )
                    {
                        type = 3;       // ENC
                        return type;
                    }
                }
                for ( int i = 0; i < this.Recorder.Length; i++ )
                {
                    if ( model.Contains ( this.Recorder[ i ] ) )
                    {
                        type = 4;       // レコーダー
                        return type;
                    }
                }
                // The NDR markers are only two letters long, so they match anywhere inside a
                // longer model string. Only the four markers tested earlier take precedence over
                // them.
                for ( int i = 0; i < this.NDR.Length; i++ )
                {
                    if ( model.Contains ( this.NDR[ i ] ) )
                    {
                        type = 1;       // NDレコーダー
                        return type;
                    }
                }
                for ( int i = 0; i < this.HD3xxNW.Length; i++ )
                {
                    if ( model.Contains ( this.HD3xxNW[ i ] ) )
                    {
                        type = 0;       // HD3xxNW
                        return type;
                    }
                }
                // The ASR500 and VISVR markers are the public maker-name constants. Renaming those
                // constants changes detection here too.
                for ( int i = 0; i < this.EXACQs.Length; i++ )
                {
                    if ( model.Contains ( this.EXACQs[ i ] ) )
                    {
                        type = DEVICE_TYPE_ASR500;  // ASR500
                        return type;
                    }
                }
                for ( int i = 0; i < this.VISVR.Length; i++ )
                {
                    if ( model.Contains ( this.VISVR[ i ] ) )
                    {
                        type = DEVICE_TYPE_VISVR;   // VISVR
                        return type;
                    }
                }
            }
            return type;
        }

        #endregion


        /// <summary>
        /// This object is the binding source for the fog level. Its PropertyChanged handler decides
        /// whether a change to the level is sent.
        /// </summary>
        INotifyPropertyChangedCameraControlPanel NotifyPropertyChangedCameraControlPanel = new INotifyPropertyChangedCameraControlPanel();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CameraControlPanel ( )
        {
            // Preset items are built in code: 256 numbered items for each combo, plus HOME first
            // in the pad combo only. The numbers must match MIN_PRESET_NUM..MAX_PRESET_NUM, which
            // charCheck also enforces.
            InitializeComponent ( );

            // 操作パッド側にホームポジションを追加
            ComboBoxItem homeItem = new ComboBoxItem ( );
            try
            {
                // The item style is optional; if the resource is missing, the item keeps the
                // default look.
                homeItem.Style = ( Style ) FindResource ( "SimpleComboBoxItem" );
            }
            catch ( ResourceReferenceKeyNotFoundException )
            {
            }
            homeItem.Content = HOME;
            // HOME is added before the numbers. In the pad combo, preset n therefore sits at index
            // n with HOME at index 0, while in the main combo preset n sits at index n-1.
            comboBoxPresetPad.Items.Add ( homeItem );

            // プリセット番号を追加
            for ( int n = MIN_PRESET_NUM; n <= MAX_PRESET_NUM; n++ )
            {
                // Each number needs two separate items, one per combo, because a WPF element can
                // belong to only one ItemsControl at a time.
                ComboBoxItem item = new ComboBoxItem ( );
                try
                {
                    item.Style = ( Style ) FindResource ( "SimpleComboBoxItem" );
                }
                catch ( ResourceReferenceKeyNotFoundException )
                {
                }
                item.Content = n.ToString ( );
                comboBoxPreset.Items.Add ( item );

                ComboBoxItem itemPad = new ComboBoxItem ( );
                try
                {
                    itemPad.Style = ( Style ) FindResource ( "SimpleComboBoxItem" );
                }
                catch ( ResourceReferenceKeyNotFoundException )
                {
                }
                itemPad.Content = n.ToString ( );
                comboBoxPresetPad.Items.Add ( itemPad );
            }

            // Pad point events reach host listeners only through this forwarder, so
            // onPositionEvent stays silent until the pad raises onPointEvent.
            cPad.onPointEvent += new EventHandler<MousePointEventArg> ( cPad_onPointEvent );

            // One timer serves as the 2-second debounce for both focus/zoom/iris holds and
            // back-focus holds.
            m_ClickTimer = new System.Windows.Forms.Timer ( );
            m_ClickTimer.Tick += new EventHandler ( m_ClickTimer_Tick );

            // FogCompLevel in the XAML binds to this object. Its PropertyChanged is what sends
            // level changes to the camera.
            this.DataContext = NotifyPropertyChangedCameraControlPanel;
            NotifyPropertyChangedCameraControlPanel.PropertyChanged += new PropertyChangedEventHandler ( NotifyPropertyChangedCameraControlPanel_PropertyChanged );
        }

        /// <summary>
        /// 小型パネルモードフラグ
        /// </summary>
        public bool IsCompactStyle
        {
            // Reflects the last ChangeLongMode call; it is false when the panel is created.
            get { return m_isCompactStyle; }
        }
        /// <summary>
        /// プロパティ
        /// </summary>
        #region プロパティ
        /// <summary>
        /// バックフォーカススレッドストップフラグ
        /// </summary>
        public bool threadBackFocusStop
        {
            // The host can write true here to end a running back-focus sender loop from outside.
            // The loop checks the flag before each 100 ms send.
            get { return _threadBackFocusStop; }
            set { _threadBackFocusStop = value; }
        }
        /// <summary>
        /// バックフォーカス制御タイプ
        /// </summary>
        public Int16 controlType
        {
            // Writing ControlType or ControlCode while a hold runs changes what the next 100 ms
            // send carries, because the loop reads both fields on every pass.
            get { return _controlType; }
            set { _controlType = value; }
        }
        /// <summary>
        /// バックフォーカス制御コード
        /// </summary>
        public Int16 controlCode
        {
            get { return _controlCode; }
            set { _controlCode = value; }
        }
        /// <summary>
        /// 情報パネル
        /// </summary>
        public UserCtrlInfoPart InfoPanel
        {
            get { return m_objInfoPanel; }
            set
            {
                // The pad shares the same info panel so both report against the same camera.
                m_objInfoPanel = value;
                cPad.InfoPanel = value;
            }
        }
        #endregion

        /// <summary>
        /// 操作パッドのポイントイベント転送
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="arg"></param>
        private void cPad_onPointEvent ( object sender, MousePointEventArg arg )
        {
            // The pad's sender and argument object are passed on as they are, so listeners see the
            // pad's sender rather than this panel.
            if ( onPositionEvent != null )
            {
                onPositionEvent ( sender, arg );
            }
        }

        /// <summary>
        /// パネルサイズ切替ボタンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button1_Click ( object sender, RoutedEventArgs e )
        {
            // m_isCompactStyle flips the button: compact expands to full width and full shrinks to
            // compact. Listeners are told before the animation starts.
            if ( m_isCompactStyle )
            {
                if ( onChangeStyle_L != null )
                {
                    onChangeStyle_L ( sender, e );
                }
                ChangeLongMode ( true );
                return;
            }
            if ( onChangeStyle_S != null )
            {
                onChangeStyle_S ( sender, e );
            }
            ChangeLongMode ( false );
        }

        /// <summary>
        /// パネルサイズ切替
        /// </summary>
        /// <param name="mode">true:通常パネル / false:小型パネル</param>
        public void ChangeLongMode ( bool mode )
        {
            // The widths match the XAML: 1050 full, 200 compact.
            if ( mode )
            {
                MakeAnimation ( 1050 );
                imageOpen.Visibility = Visibility.Hidden;
                imageClose.Visibility = Visibility.Visible;
                // The mode flag changes as soon as the 100 ms animation starts, not when it ends,
                // so IsCompactStyle and the next button1 click already see the new mode.
                m_isCompactStyle = false;
                return;
            }
            MakeAnimation ( 200 );
            imageOpen.Visibility = Visibility.Visible;
            imageClose.Visibility = Visibility.Hidden;
            m_isCompactStyle = true;
        }

        /// <summary>
        /// パネル幅変更アニメーション
        /// </summary>
        /// <param name="num">変更後の幅</param>
        private void MakeAnimation ( double num )
        {
            Storyboard storyboard = new Storyboard ( );
            Duration duration = new Duration ( TimeSpan.FromMilliseconds ( 100 ) );
            // DoubleAnimation with only a target value animates from the current width. Its
            // default HoldEnd fill keeps Width at the target after the animation finishes,
            // overriding any local Width set later.
            DoubleAnimation animation = new DoubleAnimation ( num, duration );
            Storyboard.SetTargetProperty ( animation, new PropertyPath ( FrameworkElement.WidthProperty ) );
            // The animation targets the UserControl by its x:Name "main", so that name must stay
            // in the XAML.
            Storyboard.SetTargetName ( animation, "main" );
            storyboard.Children.Add ( animation );
            animation = null;
            // Starting a new storyboard on the same element replaces a running width animation
            // under the default SnapshotAndReplace handoff, so quick toggles end at the last
            // requested width.
            this.BeginStoryboard ( storyboard );
            storyboard.Children.Clear ( );
            storyboard = null;
        }

        /// <summary>
        /// ASR用カメラID情報設定メソッド
        /// </summary>
        /// <param name="dt">カメラID情報</param>
        public void SetVISVRCamID( DataTable dt )
        {
            // A copy is kept so later changes to the caller's table do not affect camera ID
            // lookups. Presets are then reloaded for the current camera; errors, including an
            // empty camera list, are ignored.
            if ( VISVRCamID != null )
            {
                VISVRCamID = null;
            }
            // DataTable.Copy copies both the schema and the rows. Calling it on a null table
            // throws before the reload below is attempted.
            VISVRCamID = dt.Copy ( );
            // 現在のユニットIDとカメラIDで再度状態更新をかける
            try
            {
                // The stored unit, camera and busy state are passed back in. For a VISVR camera
                // this fetches the named presets only when the list is still empty, because unit
                // and camera are unchanged; for any other camera it only keeps the numbered
                // controls visible.
                SetPresetComboBox ( this.C_UnitID, this.C_CamID, this._CamBusy );
            }
            catch
            {
                ;
            }
        }
        /// <summary>
        /// DS情報設定メソッド
        /// </summary>
        /// <param name="info">DS情報</param>
        public void setInfo ( XMLServerInfo info )
        {
            // The server info is only stored here; nothing is loaded until InitCameraList runs.
            this._info = info;
        }
        /// <summary>
        /// カメラリスト取得メソッド
        /// </summary>
        /// <param name="unit_id">ユニットID</param>
        public int InitCameraList ( int unit_id )
        {
            // Rebuilds C_CamList for one unit. Camera elements come from the CAMERA structure
            // list, sorted by numeric LogicalID, and connection details and model come from the
            // matching VIDEO_CHNL entry when there is one. It returns 0 on success, -1 without
            // _info or camera data, and -2 without channel data; in the last two cases the old
            // list and the named-preset combos are already cleared.
            ClsOutputCtrLog Log = new ClsOutputCtrLog();
            Log.OutputLog("[Call][Cpanel]InitCameraList unit_id[" + unit_id.ToString() + "]",
                                                        LogLevel.DEBUG);
            Log = null;

            if ( _info == null )
            {
                return -1;
            }
            if ( C_CamList != null )
            {
                C_CamList.Clear ( );
                C_CamList = null;
            }
            C_CamList = new List<CamListItem> ( );
            // Named-preset lists belong to a single camera, so they are emptied together with the
            // camera list.
            comboBoxVIPreset.Items.Clear ( );
            comboBoxVIPresetPad.Items.Clear ( );
            _viPresetName = string.Empty;


            ResultDat data = new ResultDat ( );

            ResultDat dataType = new ResultDat ( );

            //  カメラ情報取得
            data = _info.getStructureList ( ( int ) DATA_TYPE.CAMERA, 0, unit_id );
            // Only CONTENT_DATA_NONE counts as a failure here; any other error code goes on to
            // parse XmlData.
            if ( data.ErrorCode == ( int ) ERROR_CODE.CONTENT_DATA_NONE )
            {
                return -1;
            }

            //  機器接続情報取得
            dataType = _info.getStructureList ( ( int ) DATA_TYPE.VIDEO_CHNL, 0, unit_id );
            if ( dataType.ErrorCode == ( int ) ERROR_CODE.CONTENT_DATA_NONE )
            {
                return -2;
            }

            // カメラデータを抜粋
            XElement xElm = XElement.Parse ( data.XmlData );
            // int.Parse makes the sort numeric, so camera 10 comes after 9 rather than after 1. A
            // Camera element with a missing or non-numeric LogicalID throws out of this method.
            var tmpElm = from n in xElm.Descendants ( "Camera" )
                         orderby int.Parse ( n.Attribute ( "LogicalID" ).Value )
                         select n;

            // 機器接続情報
            XElement xElmType = XElement.Parse ( dataType.XmlData );

            // カメラアイテムをカメラリストに格納
            int i = 0;
            foreach ( XElement elm in tmpElm )
            {
                CamListItem item = new CamListItem ( );
                // Content starts with a 2-digit unit and a 5-digit camera number, for example unit
                // 3, ID 12, title "Gate" gives "0300012 Gate". The preset dialogs take the first 7
                // characters of it.
                item.Content = ( string ) unit_id.ToString("00") +
                    ( string ) ( int.Parse ( elm.Attribute ( "LogicalID" ).Value ) ).ToString ( "00000" ) + " " +
                    ( string ) elm.Attribute ( "Title" );

                // Tag keeps the raw LogicalID string. CameraNo below holds the parsed value, and
                // that is what all lookups compare.
                item.Tag = ( string ) elm.Attribute ( "LogicalID" );

                // These camera-level connection values are only a fallback; a matching VIDEO_CHNL
                // entry overwrites all of them below.
                item.IPA = ( string ) elm.Attribute ( "IPA" );
                item.Port = ( string ) elm.Attribute ( "Port" );

                // ユーザ名とパスはPort設定とは別
                item.Username = ( string ) elm.Attribute ( "Username" );
                item.Password = ( string ) elm.Attribute ( "Password" );

                // A missing EncCh defaults to channel 1. GetVIPresetList parses Chnl as an int, so
                // it must never be empty.
                if ( string.IsNullOrEmpty ( ( string ) elm.Attribute ( "EncCh" ) ) )
                {
                    item.Chnl = "1";
                }
                else
                {
                    item.Chnl = ( string ) elm.Attribute ( "EncCh" );
                }

                // The type stays -1 only when the getDeviceType call below finds no marker in the
                // model it is given.
                item.DeviceType = -1;   // デバイス機種を初期化

                item.UnitID = ( int ) unit_id;
                item.CameraNo = int.Parse ( elm.Attribute ( "LogicalID" ).Value );

                // タグの探索を行い、ユニットID、カメラIP、カメラ番号から機種判定
                var tmpElmType = xElmType.Descendants ( "VideoChnl" ).Where ( n => ( string ) n.Attribute ( "CameraLID" ) == ( string ) elm.Attribute ( "LogicalID" ) && ( string ) n.Parent.Attribute ( "IPA" ) == ( string ) elm.Attribute ( "IPA" ) );

                // A channel matches when its CameraLID equals this camera's LogicalID and its
                // parent device's IPA equals the camera's IPA, both compared as exact strings. If
                // several channels match, the first in document order is used.
                int count = tmpElmType.Count ( );
                if ( count != 0 )
                {
                    // デバイスデータを取得
                    XElement typeElm = tmpElmType.First ( );

                    // The parent device element supplies the address, port, credentials and
                    // channel number, replacing the camera-level values read above.
                    item.IPA = ( string ) typeElm.Parent.Attribute ( "IPA" );
                    item.Port = ( string ) typeElm.Parent.Attribute ( "Port" );
                    item.Username = ( string ) typeElm.Parent.Attribute ( "Username" );
                    item.Password = ( string ) typeElm.Parent.Attribute ( "Password" );

                    item.Chnl = (string)typeElm.Attribute("Chnl");
                    item.DeviceType = getDeviceType ( ( string ) typeElm.Parent.Attribute ( "Model" ) );
                }
                else
                {
                    // カメラ側で機種が登録されているか確認
                    if ( !string.IsNullOrEmpty ( ( string ) elm.Attribute ( "EncModel" ) ) )
                    {
                        // 機器接続情報探索ミスだとしても、カメラ情報から判断して処理を進める
                        item.DeviceType = getDeviceType ( ( string ) elm.Attribute ( "EncModel" ) );
                    }
                    else
                    {
                        // カメラ側で機種が登録されていなければ、レコーダー情報に登録されている情報で判断する
                        item.DeviceType = getDeviceType ( ( string ) elm.Attribute ( "Model" ) );
                    }
                }

                C_CamList.Add ( item );
                i++;
            }
            // Records the unit for later SetPresetComboBox comparisons. C_CamID is left unchanged,
            // so a camera-change check still sees the previous camera number.
            C_UnitID = unit_id;

            return 0;
        }
        /// <summary>
        /// カメラリスト取得メソッド(全ユニット)
        /// </summary>
        public void InitCameraList ( )
        {
            // Builds C_CamList across every unit listed under the UNIT structure list. Each unit's
            // cameras are read as in the per-unit overload, except that a missing VIDEO_CHNL list
            // makes model detection fall back to the camera's own EncModel or Model instead of
            // failing.
            ClsOutputCtrLog Log = new ClsOutputCtrLog();
            Log.OutputLog("[Call][Cpanel]InitCameraList Global",
                                                        LogLevel.DEBUG);
            Log = null;
            // The list and both named-preset combos are cleared before anything is read, so a
            // failed UNIT read returns with them empty.
            if ( C_CamList != null )
            {
                C_CamList.Clear ( );
                C_CamList = null;
            }
            C_CamList = new List<CamListItem> ( );
            comboBoxVIPreset.Items.Clear ( );
            comboBoxVIPresetPad.Items.Clear ( );
            _viPresetName = string.Empty;

            //全て取得
            ResultDat data = _info.getStructureList ( ( int ) DATA_TYPE.UNIT, 0, ( int ) _info.UnitID );
            if ( data.ErrorCode == ( int ) ERROR_CODE.CONTENT_DATA_NONE )
            {
                ClsOutputCtrLog Log2 = new ClsOutputCtrLog();
                Log2.OutputLog("[Error][Cpanel]InitCameraList Global: UnitData Read Error",
                                                        LogLevel.DEBUG);
                Log2 = null;
                return;
            }
            XElement xElmUnit = XElement.Parse ( data.XmlData );
            var tmpElmUnit = from n in xElmUnit.Descendants ( "Unit" ) select n;

            foreach ( XElement elmUnit in tmpElmUnit )
            {
                // A failure inside one unit skips the rest of that unit. Items already added for
                // it stay in the list, and later units still load.
                try
                {
                    // The explicit int conversion of the attribute throws when UnitID is missing
                    // or not an integer, and the catch below then skips that unit.
                    int unit_id = ( int ) elmUnit.Attribute ( "UnitID" );

                    // カメラ情報取得
                    ResultDat dataCam = _info.getStructureList ( ( int ) DATA_TYPE.CAMERA, 0, unit_id );
                    if ( dataCam.ErrorCode == ( int ) ERROR_CODE.CONTENT_DATA_NONE )
                    {
                        dataCam = null;
                        continue;
                    }

                    // 機器接続情報取得
                    ResultDat dataType = _info.getStructureList ( ( int ) DATA_TYPE.VIDEO_CHNL, 0, unit_id );

                    // カメラデータを抜粋
                    XElement xElmCam = XElement.Parse ( dataCam.XmlData );
                    var tmpElmCam = from n in xElmCam.Descendants ( "Camera" )
                                    orderby int.Parse ( n.Attribute ( "LogicalID" ).Value )
                                    select n;

                    // カメラアイテムをカメラリストに格納
                    foreach ( XElement elm in tmpElmCam )
                    {
                        CamListItem item = new CamListItem ( );
                        // In the global view the 7-digit prefix is the camera ID alone, so the
                        // Substring(0,7) in the dialogs still finds a full code.
                        item.Content = ( string ) ( int.Parse ( elm.Attribute ( "LogicalID" ).Value ) ).ToString ( "0000000" ) +
                            " " + ( string ) elm.Attribute ( "Title" );
                        item.Tag = ( string ) elm.Attribute ( "LogicalID" );
                        item.IPA = ( string ) elm.Attribute ( "IPA" );
                        item.Port = ( string ) elm.Attribute ( "Port" );

                        // ユーザ名とパスはPort設定とは別
                        item.Username = ( string ) elm.Attribute ( "Username" );
                        item.Password = ( string ) elm.Attribute ( "Password" );

                        if ( string.IsNullOrEmpty ( ( string ) elm.Attribute ( "EncCh" ) ) )
                        {
                            item.Chnl = "1";
                        }
                        else
                        {
                            item.Chnl = ( string ) elm.Attribute ( "EncCh" );
                        }

                        item.DeviceType = -1;   // デバイス機種を初期化

                        // Each item keeps its own unit, so SetPresetComboBox can still match unit
                        // and camera number within the combined list.
                        item.UnitID = unit_id;
                        item.CameraNo = int.Parse ( elm.Attribute ( "LogicalID" ).Value );

                        // タグの探索を行い、ユニットID、カメラIP、カメラ番号から機種判定
                        if ( dataType.ErrorCode != ( int ) ERROR_CODE.CONTENT_DATA_NONE )
                        {
                            XElement xElmType = XElement.Parse ( dataType.XmlData );
                            var tmpElmType = xElmType.Descendants("VideoChnl").Where(n => (string)n.Attribute("CameraLID") == (string)elm.Attribute("LogicalID") && (string)n.Parent.Attribute("IPA") == (string)elm.Attribute("IPA"));

                            int count = tmpElmType.Count ( );
                            if (count != 0)
                            {
                                // デバイスデータを取得
                                XElement typeElm = tmpElmType.First ( );

                                item.IPA = (string)typeElm.Parent.Attribute("IPA");
                                item.Port = (string)typeElm.Parent.Attribute("Port");
                                item.Username = ( string ) typeElm.Parent.Attribute ( "Username" );
                                item.Password = ( string ) typeElm.Parent.Attribute ( "Password" );
                                item.Chnl = ( string ) typeElm.Attribute ( "Chnl" );
                                item.DeviceType = getDeviceType ( ( string ) typeElm.Parent.Attribute ( "Model" ) );
                            }
                            else
                            {
                                // カメラ側で機種が登録されているか確認
                                if ( !string.IsNullOrEmpty ( ( string ) elm.Attribute ( "EncModel" ) ) )
                                {
                                    // 機器接続情報探索ミスだとしても、カメラ情報から判断して処理を進める
                                    item.DeviceType = getDeviceType ( ( string ) elm.Attribute ( "EncModel" ) );
                                }
                                else
                                {
                                    // カメラ側で機種が登録されていなければ、レコーダー情報に登録されている情報で判断する
                                    item.DeviceType = getDeviceType ( ( string ) elm.Attribute ( "Model" ) );
                                }
                            }
                        }
                        else
                        {
                            // カメラ側で機種が登録されているか確認
                            if ( !string.IsNullOrEmpty ( ( string ) elm.Attribute ( "EncModel" ) ) )
                            {
                                // 機器接続情報が取れないとしても、カメラ情報から判断して処理を進める
                                item.DeviceType = getDeviceType ( ( string ) elm.Attribute ( "EncModel" ) );
                            }
                            else
                            {
                                // カメラ側で機種が登録されていなければ、レコーダー情報に登録されている情報で判断する
                                item.DeviceType = getDeviceType ( ( string ) elm.Attribute ( "Model" ) );
                            }
                        }

                        C_CamList.Add ( item );
                    }

                    dataCam = null;
                    dataType = null;
                }
                catch
                {
                    ;
                }
            }
            // Unlike the per-unit overload, this one leaves C_UnitID as it was and returns
            // nothing, so a caller cannot tell whether any unit loaded.
            data = null;
        }
        /// <summary>
        /// プリセットポジション一覧更新メソッド
        /// </summary>
        /// <param name="unit">ユニットID</param>
        /// <param name="cam">カメラID</param>
        /// <param name="busy">カメラビジー状態</param>
        /// <returns>true:成功</returns>
        public bool SetPresetComboBox ( int unit, int cam, bool busy )
        {
            // The busy state is stored first, so register and delete see the latest value even
            // when no camera matches. C_CamList must already have been built by InitCameraList.
            this._CamBusy = busy;

            // ユニットIDとカメラIDが合致するカメラアイテムを取得
            CamListItem camItem = null;

            // カメラリスト取得
            foreach ( CamListItem item in C_CamList )
            {
                // Both the unit and the camera number must match, and the first match ends the
                // search.
                if ( item.UnitID == unit && item.CameraNo == cam )
                {
                    camItem = item;
                    break;
                }
            }

            // 通常のプリセット設定 / ASR用プリセット設定 書き換え
            int type = -1;
            // When no camera matches, type stays -1 and the numbered branch is taken, so an
            // unknown camera shows the numbered preset controls.
            if ( camItem != null )
                type = camItem.DeviceType;
            if ( type != DEVICE_TYPE_VISVR )
            {
                // Visibility is only swapped when the other set is showing, so repeated calls for
                // the same kind of camera do no extra work.
                if ( comboBoxPreset.Visibility == Visibility.Hidden )
                {
                    comboBoxPreset.Visibility = Visibility.Visible;
                    btnPresetPrev.Visibility = Visibility.Visible;
                    btnPresetNext.Visibility = Visibility.Visible;
                    btnPresetRegist.Visibility = Visibility.Visible;
                    comboBoxPresetPad.Visibility = Visibility.Visible;

                    comboBoxVIPreset.Visibility = Visibility.Hidden;
                    btnVIPresetPrev.Visibility = Visibility.Hidden;
                    btnVIPresetNext.Visibility = Visibility.Hidden;
                    btnVIPresetRegist.Visibility = Visibility.Hidden;
                    comboBoxVIPresetPad.Visibility = Visibility.Hidden;
                    btnVIPresetDelete.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                if ( comboBoxVIPreset.Visibility == Visibility.Hidden )
                {
                    comboBoxPreset.Visibility = Visibility.Hidden;
                    btnPresetPrev.Visibility = Visibility.Hidden;
                    btnPresetNext.Visibility = Visibility.Hidden;
                    btnPresetRegist.Visibility = Visibility.Hidden;
                    comboBoxPresetPad.Visibility = Visibility.Hidden;

                    comboBoxVIPreset.Visibility = Visibility.Visible;
                    btnVIPresetPrev.Visibility = Visibility.Visible;
                    btnVIPresetNext.Visibility = Visibility.Visible;
                    btnVIPresetRegist.Visibility = Visibility.Visible;
                    comboBoxVIPresetPad.Visibility = Visibility.Visible;
                    btnVIPresetDelete.Visibility = Visibility.Visible;
                }
                // The server is only queried again when the camera changes or the list is empty.
                // Reselecting the same camera keeps the loaded names.
                if ( C_UnitID != unit || //カメラユニット変更
                    C_CamID != cam || //カメラ変更
                    comboBoxVIPreset.Items.Count <= 0 ) //プリセット名無し
                {
                    // The combos are cleared before the fetch starts, so they stay empty until it
                    // returns. If the fetch fails they remain empty, and the next call for the
                    // same camera retries because Items.Count is 0.
                    comboBoxVIPreset.Items.Clear ( );
                    comboBoxVIPresetPad.Items.Clear ( );
                    _viPresetName = string.Empty;
                    // The fetch does network I/O and waits, so it runs off the UI thread. Its
                    // result returns through SetVIPresetComboBox.
                    Thread th = new Thread ( new ParameterizedThreadStart ( GetVIPresetList ) );
                    // camItem cannot be null on this branch, since the VISVR type was read from
                    // it. The thread receives it as an object and GetVIPresetList(object) casts it
                    // back.
                    th.Start ( camItem );
                }
            }
            // These are updated after the thread starts. A fast reply is still accepted because
            // SetVIPresetComboBox marshals to the UI thread, which only runs it after this method
            // returns.
            C_UnitID = unit;
            C_CamID = cam;
            return true;
        }
        /// <summary> 
        /// ASR用プリセットポジション一覧読み込み結果更新メソッド 
        /// </summary> 
        /// <param name="cam">カメラID</param> 
        /// <param name="preset">プリセット一覧</param> 
        /// <returns>true:成功</returns> 
        private bool SetVIPresetComboBox(int cam, ArrayList preset)
        {
            // シングルスレッド対策
            if ( !this.Dispatcher.CheckAccess ( ) )
            {
                // Invoke blocks the worker until the UI thread has run this same method. The
                // worker then receives true, whatever the UI-thread run returned.
                this.Dispatcher.Invoke ( new Func<int, ArrayList, bool> ( this.SetVIPresetComboBox ), cam, preset );
                return true;
            }
            ClsOutputCtrLog Log = new ClsOutputCtrLog();
            Log.OutputLog("[Call][Cpanel]SetVIPresetComboBox cam[" + cam.ToString() + "] C_CamID=[" + C_CamID.ToString() + "]",
                                                        LogLevel.DEBUG);
            Log = null;

            // A fetch started for an earlier camera can finish after the user has switched. Its
            // result is dropped so the wrong list is never shown. Only the camera number is
            // compared, not the unit.
            if ( cam != C_CamID ) //プリセット取得を送ったカメラと違う場合は処理中止                
            {
                return false;
            }
            // PresetGet returning null leaves the current, already cleared, lists as they are.
            if ( preset == null ) //プリセットリストは無し
            {
                ClsOutputCtrLog Log2 = new ClsOutputCtrLog();
                Log2.OutputLog("[Error][Cpanel]SetVIPresetComboBox cam[" + cam.ToString() +"] Preset list is empty.",
                                                        LogLevel.DEBUG);
                Log2 = null;
                return false;
            }
            // Closing the drop-downs first stops an open popup from showing items that are being
            // removed.
            comboBoxVIPreset.IsDropDownOpen = false;
            comboBoxVIPresetPad.IsDropDownOpen = false;

            ComboBoxItem item = null;
            ComboBoxItem itemPad = null;

            // Each combo gets its own items holding the same PresetInfo objects, in server order.
            // That order decides first and last in SearchVIPreetNo and the targets of the Prev and
            // Next buttons.
            comboBoxVIPreset.Items.Clear ( );
            comboBoxVIPresetPad.Items.Clear ( );

            // foreach casts every element to PresetInfo, so the list must hold only PresetInfo
            // objects. This runs on the UI thread.
            foreach ( PresetInfo info in preset )
            {
                item = new ComboBoxItem ( );
                try
                {
                    item.Style = ( Style ) FindResource ( "SimpleComboBoxItem" );
                }
                catch ( ResourceReferenceKeyNotFoundException )
                {
                }
                item.Content = info;
                comboBoxVIPreset.Items.Add ( item );

                itemPad = new ComboBoxItem ( );
                try
                {
                    itemPad.Style = ( Style ) FindResource ( "SimpleComboBoxItem" );
                }
                catch ( ResourceReferenceKeyNotFoundException )
                {
                }
                itemPad.Content = info;
                comboBoxVIPresetPad.Items.Add ( itemPad );
            }
            // After a rebuild, the last chosen name is shown again only if it still exists. For
            // example, after a delete it is cleared from both combos.
            if ( !string.IsNullOrEmpty ( _viPresetName ) )
            {
                int hit;
                bool first, last;
                bool found;
                // プリセットIDのテキストボックスへの表示
                comboBoxVIPreset.Text = _viPresetName;
                found = SearchVIPreetNo ( comboBoxVIPreset, out hit, out first, out last );

                if ( found )
                {
                    comboBoxVIPreset.Text = _viPresetName;
                    comboBoxVIPresetPad.Text = _viPresetName;
                }
                else
                {
                    _viPresetName = String.Empty;
                    comboBoxVIPreset.Text = string.Empty;
                    comboBoxVIPresetPad.Text = string.Empty;
                }
            }

			return true;
        }

        #region カスタムイベント
        /// <summary>
        /// フォーカス、ズーム、アイリスイベント
        /// </summary>
        private void CameraCtlElemSend()
        {
            // Resends the current focus/zoom/iris values every 2 seconds while the button is held.
            // Mouse up or leave sets _threadStop and zeroes the values, and that handler sends the
            // final stop event itself.
            while ( !_threadStop )
            {
                // Each pass reads the volatile fields again. A value changed by another press
                // during the sleep goes out on the next pass.
                if ( onCameraCtlElemEvent != null )
                {
                    onCameraCtlElemEvent ( _sender, new CameraCtlElemEventArg ( ) { Focus = _focus, Zoom = _zoom, iris = _iris } );
                    // Because of the 2000 ms sleep, a stop can take up to two seconds to end this
                    // thread. The stop event itself is sent at once by the up or leave handler.
                    System.Threading.Thread.Sleep ( 2000 );
                }
            }
        }

        /// <summary>
        /// Starts a hold. It arms the 2000 ms press block, writes the operation log for the axis
        /// being driven, and then starts a new foreground thread (the Thread default) that runs
        /// until _threadStop is set.
        /// </summary>
        private void CameraCtlElemSenderThread()
        {
            // _isClick blocks a new hold from starting another sender thread until m_ClickTimer
            // fires 2000 ms later. The flag is shared with back focus, so a zoom press also blocks
            // a back-focus press for that time.
            if ( !_isClick )
            {
                return;
            }
            _isClick = false;
            // The interval is set on every start, so the block always lasts 2000 ms from the
            // accepted press.
            m_ClickTimer.Interval = 2000;
            m_ClickTimer.Start ( );

            // 操作ログ出力
            try
            {
                // ズームの場合
                if ( _zoom != FORCE_SLEEP_GETPRESETLIST )
                {
                    // An axis that is not driven holds 1000, so these tests find the axis a hold
                    // moves. Zoom presses leave _zoom at ±1 and _focus at 1000, focus presses do
                    // the reverse, and brightness presses put 1000 in both and ±1 in _iris.
                    CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_Zoom,
                                                                                            this.GetSelectedCameraID ( ), false );
                }
                // フォーカスの場合
                if ( _focus != FORCE_SLEEP_GETPRESETLIST )
                {
                    CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_FocusPulse,
                                                                                            this.GetSelectedCameraID ( ), false );
                }
                // アイリスの場合
                if ( _iris != 0 )
                {
                    // Brightness is detected by a non-zero _iris instead, because zoom and focus
                    // presses leave _iris at 0.
                    CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_BrightnessPulse,
                                                                                            this.GetSelectedCameraID ( ), false );
                }
            }
            catch
            {
            }
            
            // A new sender thread is started per accepted press. It stops on its own only through
            // _threadStop.
            Thread th = new Thread ( new ThreadStart ( this.CameraCtlElemSend ) );
            th.Start ( );

            // The values logged are the ones present when the hold starts; the thread sends
            // whatever the fields hold later.
            ClsOutputCtrLog Log = new ClsOutputCtrLog();
            Log.OutputLog("[EVENT_CALL]onCameraCtlElemEvent " +
                                                    " [Focus:" + _focus.ToString ( ) +
                                                    "][Zoom:" + _zoom.ToString ( ) +
                                                    "][iris:" + _iris.ToString ( ) + "]",
                                                    LogLevel.DEBUG);
            Log = null;
        }

        #region フォーカス、ズーム、アイリスイベント処理スレッド終了
        /// <summary>
        /// アップでボタンが離されたとき処理停止
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCommon_PreviewMouseLeftButtonUp ( object sender, System.Windows.Input.MouseButtonEventArgs e )
        {
            // The stop event carries all-zero values, which the receiver gets after the repeated
            // drive events.
            _threadStop = true;
            _focus = 0;
            _zoom = 0;
            _iris = 0;
            _mouseLeftButtonClickFlg = false;
            if ( onCameraCtlElemEvent != null )
            {
                // The stop is sent on every left-button up over a hold button, even when no press
                // came first, so a receiver may get a stop when nothing is running.
                onCameraCtlElemEvent ( _sender, new CameraCtlElemEventArg ( ) { Focus = _focus, Zoom = _zoom, iris = _iris } );
            }
        }
        /// <summary>
        /// リーブしたときに処理停止
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCommon_MouseLeave ( object sender, System.Windows.Input.MouseEventArgs e )
        {
            // マウスのクリックイベント未発生時はここから処理を抜ける
            if ( !_mouseLeftButtonClickFlg )
            {
                return;
            }

            // Leave and up run the same stop sequence. The flag check above keeps a leave that
            // follows an up from sending a second stop, because the up has already cleared the
            // flag.
            _threadStop = true;
            _focus = 0;
            _zoom = 0;
            _iris = 0;
            _mouseLeftButtonClickFlg = false;
            if ( onCameraCtlElemEvent != null )
            {
                onCameraCtlElemEvent ( _sender, new CameraCtlElemEventArg ( ) { Focus = _focus, Zoom = _zoom, iris = _iris } );
            }
        }

        #endregion
        /// <summary>
        /// ズームTのイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnZoomT_PreviewMouseLeftButtonDown ( object sender, System.Windows.Input.MouseButtonEventArgs e )
        {
            _threadStop = false;
            _sender = sender;
            // Zoom T: zoom +1, focus set to 1000 so it counts as untouched.
            _focus = FORCE_SLEEP_GETPRESETLIST;
            _zoom = 1;
            _iris = 0;
            _mouseLeftButtonClickFlg = true;
            CameraCtlElemSenderThread ( );
        }
        /// <summary>
        /// ズームwのイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnZoomW_PreviewMouseLeftButtonDown ( object sender, System.Windows.Input.MouseButtonEventArgs e )
        {
            // Zoom W matches Zoom T except that zoom is -1.
            _threadStop = false;
            _sender = sender;
            _focus = FORCE_SLEEP_GETPRESETLIST;
            _zoom = -1;
            _iris = 0;
            _mouseLeftButtonClickFlg = true;
            CameraCtlElemSenderThread ( );
        }
        /// <summary>
        /// ズーム等倍のボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnZoom_equmag_Click ( object sender, RoutedEventArgs e )
        {
            // The _sender set here is also what the later brightness-reset and auto-focus events
            // carry, since those pass _sender.
            _sender = sender;
            _focus = FORCE_SLEEP_GETPRESETLIST;
            // The x1 button sends zoom 10 once, with no repeat thread and no debounce.
            _zoom = 10;
            _iris = 0;
            // When no listener is attached, neither the log entry nor the event happens.
            if ( onCameraCtlElemEvent != null )
            {
                // 操作ログ出力
                try
                {
                    CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_Zoom,
                                                                                            this.GetSelectedCameraID ( ), false );
                }
                catch
                {
                }
                // The event is raised once, from the UI thread. The fields keep these values until
                // the next press overwrites them.
                onCameraCtlElemEvent ( _sender, new CameraCtlElemEventArg ( ) { Focus = _focus, Zoom = _zoom, iris = _iris } );
            }
        }
        /// <summary>
        /// 明るさリセットボタンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnBrightnessRes_PreviewMouseLeftButtonDown ( object sender, System.Windows.Input.MouseButtonEventArgs e )
        {
            // Stops any running hold thread before sending the one-shot reset values.
            _threadStop = true;
            // The _sender passed on here is whatever the last hold or x1 press stored, not this
            // button. It is null if no such press has happened yet.
            if ( onCameraCtlElemEvent != null )
            {
                // 操作ログ出力
                try
                {
                    CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_BrightnessPulse,
                                                                                            this.GetSelectedCameraID ( ), false );
                }
                catch
                {
                }
                // These fixed codes are not the ±1 drive values, so the receiver can tell a reset
                // from a hold step.
                onCameraCtlElemEvent ( _sender, new CameraCtlElemEventArg ( ) { Focus = 1000, Zoom = 1000, iris = 999 } );
            }

            ClsOutputCtrLog Log = new ClsOutputCtrLog();
            Log.OutputLog("[EVENT_CALL]onCameraCtlElemEvent  [Focus:1000][Zoom:1000][iris:999]",
                                                        LogLevel.DEBUG);
            Log = null;
        }
        /// <summary>
        /// 明るさマイナスのイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnBrightnessMns_PreviewMouseLeftButtonDown ( object sender, System.Windows.Input.MouseButtonEventArgs e )
        {
            // Brightness presses mark both focus and zoom as not driven with 1000 and step iris by
            // -1; the plus button below steps it by +1.
            _threadStop = false;
            _sender = sender;
            _focus = FORCE_SLEEP_GETPRESETLIST;
            _zoom = FORCE_SLEEP_GETPRESETLIST;
            _iris = -1;
            _mouseLeftButtonClickFlg = true;
            CameraCtlElemSenderThread ( );
        }
        /// <summary>
        /// 明るさプラスのイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnBrightnessPls_PreviewMouseLeftButtonDown ( object sender, System.Windows.Input.MouseButtonEventArgs e )
        {
            _threadStop = false;
            _sender = sender;
            _focus = FORCE_SLEEP_GETPRESETLIST;
            _zoom = FORCE_SLEEP_GETPRESETLIST;
            _iris = 1;
            _mouseLeftButtonClickFlg = true;
            CameraCtlElemSenderThread ( );
        }
        /// <summary>
        /// フォーカス自動ボタンのイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnFocusAuto_PreviewMouseLeftButtonDown ( object sender, System.Windows.Input.MouseButtonEventArgs e )
        {
            // Like the brightness reset, auto focus stops any running hold and passes the last
            // stored _sender rather than this button.
            _threadStop = true;
            if ( onCameraCtlElemEvent != null )
            {
                // 操作ログ出力
                try
                {
                    CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_FocusPulse,
                                                                                            this.GetSelectedCameraID ( ), false );
                }
                catch
                {
                }
                // Auto focus sends focus 999 with zoom 1000, so only the focus axis is addressed.
                onCameraCtlElemEvent ( _sender, new CameraCtlElemEventArg ( ) { Focus = 999, Zoom = 1000, iris = 0 } );
            }

            ClsOutputCtrLog Log = new ClsOutputCtrLog();
            Log.OutputLog("[EVENT_CALL]onCameraCtlElemEvent  [Focus:999][Zoom:1000][iris:0]",
                                                        LogLevel.DEBUG);
            Log = null;
        }
        /// <summary>
        /// フォーカスマイナスボタンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnFocusMns_PreviewMouseLeftButtonDown ( object sender, System.Windows.Input.MouseButtonEventArgs e )
        {
            // Focus presses drive focus by ±1 and leave zoom at 1000. An iris value of 0 also
            // means iris is not driven.
            _threadStop = false;
            _sender = sender;
            _focus = -1;
            _zoom = FORCE_SLEEP_GETPRESETLIST;
            _iris = 0;
            _mouseLeftButtonClickFlg = true;
            CameraCtlElemSenderThread ( );
        }
        /// <summary>
        /// フォーカスプラスボタンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnFocusPls_PreviewMouseLeftButtonDown ( object sender, System.Windows.Input.MouseButtonEventArgs e )
        {
            _threadStop = false;
            _sender = sender;
            _focus = 1;
            _zoom = FORCE_SLEEP_GETPRESETLIST;
            _iris = 0;
            _mouseLeftButtonClickFlg = true;
            CameraCtlElemSenderThread ( );
        }
        /// <summary>
        /// 補助スイッチ(1A)セットボタンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAux1_On_Click ( object sender, RoutedEventArgs e )
        {
            // Aux 1 uses control type 2, aux 2 type 3 and aux 3 type 24. Set sends ControlCode
            // true and release sends false. The log and debug entries are written even when no
            // listener is attached.
            if ( AuxButtonEvent != null )
            {
                AuxButtonEvent ( sender, new CameraRcvrCtlElemEventArg ( ) { ControlType = 2, ControlCode = true } );
            }
            // 操作ログ出力
            try
            {
                CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_Aux1On,
                                                                                            this.GetSelectedCameraID ( ), false );
            }
            catch
            {
            }
            ClsOutputCtrLog Log = new ClsOutputCtrLog();
            Log.OutputLog("[EVENT_CALL]AuxButtonEvent [ControlType:2][ControlCode:true]",
                                                        LogLevel.DEBUG);
            Log = null;
        }
        /// <summary>
        /// 補助スイッチ(1A)解除ボタンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAux1_Off_Click ( object sender, RoutedEventArgs e )
        {
            if ( AuxButtonEvent != null )
            {
                AuxButtonEvent ( sender, new CameraRcvrCtlElemEventArg ( ) { ControlType = 2, ControlCode = false } );
            }
            // 操作ログ出力
            try
            {
                CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_Aux1Off,
                                                                                            this.GetSelectedCameraID ( ), false );
            }
            catch
            {
            }
            ClsOutputCtrLog Log = new ClsOutputCtrLog();
            Log.OutputLog("[EVENT_CALL]AuxButtonEvent [ControlType:2][ControlCode:false]",
                                                        LogLevel.DEBUG);
            Log = null;
        }
        /// <summary>
        /// 補助スイッチ(2A)セットボタンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAux2_On_Click ( object sender, RoutedEventArgs e )
        {
            if ( AuxButtonEvent != null )
            {
                AuxButtonEvent ( sender, new CameraRcvrCtlElemEventArg ( ) { ControlType = 3, ControlCode = true } );
            }
            // 操作ログ出力
            try
            {
                CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_Aux2On,
                                                                                            this.GetSelectedCameraID ( ), false );
            }
            catch
            {
            }
            ClsOutputCtrLog Log = new ClsOutputCtrLog();
            Log.OutputLog("[EVENT_CALL]AuxButtonEvent [ControlType:3][ControlCode:true]",
                                                        LogLevel.DEBUG);
            Log = null;
        }
        /// <summary>
        /// 補助スイッチ(2A)解除ボタンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAux2_Off_Click ( object sender, RoutedEventArgs e )
        {
            if ( AuxButtonEvent != null )
            {
                AuxButtonEvent ( sender, new CameraRcvrCtlElemEventArg ( ) { ControlType = 3, ControlCode = false } );
            }
            // 操作ログ出力
            try
            {
                CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_Aux2Off,
                                                                                            this.GetSelectedCameraID ( ), false );
            }
            catch
            {
            }
            ClsOutputCtrLog Log = new ClsOutputCtrLog();
            Log.OutputLog("[EVENT_CALL]AuxButtonEvent [ControlType:3][ControlCode:false]",
                                                        LogLevel.DEBUG);
            Log = null;
        }
        /// <summary>
        /// 補助スイッチ(3A)セットボタンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAux3_On_Click ( object sender, RoutedEventArgs e )
        {
            if ( AuxButtonEvent != null )
            {
                AuxButtonEvent ( sender, new CameraRcvrCtlElemEventArg ( ) { ControlType = 24, ControlCode = true } );
            }
            // 操作ログ出力
            try
            {
                CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_Aux3On,
                                                                                            this.GetSelectedCameraID ( ), false );
            }
            catch
            {
            }
            ClsOutputCtrLog Log = new ClsOutputCtrLog();
            Log.OutputLog("[EVENT_CALL]AuxButtonEvent [ControlType:24][ControlCode:true]",
                                                        LogLevel.DEBUG);
            Log = null;
        }
        /// <summary>
        /// 補助スイッチ(3A)解除ボタンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAux3_Off_Click ( object sender, RoutedEventArgs e )
        {
            if ( AuxButtonEvent != null )
            {
                AuxButtonEvent ( sender, new CameraRcvrCtlElemEventArg ( ) { ControlType = 24, ControlCode = false } );
            }
            // 操作ログ出力
            try
            {
                CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_Aux3Off,
                                                                                            this.GetSelectedCameraID ( ), false );
            }
            catch
            {
            }
            ClsOutputCtrLog Log = new ClsOutputCtrLog();
            Log.OutputLog("[EVENT_CALL]AuxButtonEvent [ControlType:24][ControlCode:false]",
                                                        LogLevel.DEBUG);
            Log = null;
        }
        /// <summary>
        /// カメラ動作開始イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCamAuto_Ctl_Click ( object sender, RoutedEventArgs e )
        {
            Int16 controlType = 0;
            ClsOutputCtrLog Log;

            int index = comboBoxAuto.SelectedIndex;
            // Maps the auto-operation combo index to the control type sent to the receiver. For
            // example, index 3 sends 7. The stop handler uses the same table with ControlCode
            // false. An unknown index sends -1.
            switch ( index )
            {
                case 0:		//オートパン
                    controlType = 0;
                    break;
                case 1:		//オートチルト
                    controlType = 8;
                    break;
                case 2:		//オートズーム
                    controlType = 9;
                    break;
                case 3:		//オートピント
                    controlType = 7;
                    break;

                case 4:		//オートアイリス	≪参考≫
                    controlType = 20;
                    break;
                case 5:		//オートシャッタ	≪参考≫
                    controlType = 21;
                    break;
                case 6:		//オートスーパー	≪参考≫
                    controlType = 22;
                    break;
                case 7:		//パトロールスタート
                    controlType = 16;
                    break;
                default:
                    controlType = -1;
                    break;
            }

            // The event is raised even with -1 when nothing is selected; only the log switch below
            // skips indexes outside 0–7.
            if ( AuxButtonEvent != null )
            {
                AuxButtonEvent ( sender, new CameraRcvrCtlElemEventArg ( ) { ControlType = controlType, ControlCode = true } );
            }
            // 操作ログ出力
            try
            {
                switch ( this.comboBoxAuto.SelectedIndex )
                {
                    case 0: // AutoPan
                        CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_AutoPanStart,
                                                                                                this.GetSelectedCameraID ( ), false );
                        break;
                    case 1: // AutoTilt
                        CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_AutoTiltStart,
                                                                                                this.GetSelectedCameraID ( ), false );
                        break;
                    case 2: // AutoZoom
                        CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_AutoZoomStart,
                                                                                                this.GetSelectedCameraID ( ), false );
                        break;
                    case 3: // AutoFocus
                        CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_AutoFocusStart,
                                                                                                this.GetSelectedCameraID ( ), false );
                        break;
                    case 4: // AutoIris
                        CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_AutoIrisStart,
                                                                                                this.GetSelectedCameraID ( ), false );
                        break;
                    case 5: // AutoShutter
                        CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_AutoShutterStart,
                                                                                                this.GetSelectedCameraID ( ), false );
                        break;
                    case 6: // AutoSuper
                        CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_AutioSuperStart,
                                                                                                this.GetSelectedCameraID ( ), false );
                        break;
                    case 7: // Patrol
                        CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_PatrolStart,
                                                                                                this.GetSelectedCameraID ( ), false );
                        break;
                    default:
                        break;
                }
            }
            catch
            {
            }

            Log = new ClsOutputCtrLog();
            Log.OutputLog("[EVENT_CALL]AuxButtonEvent [ControlType:" + controlType + "][ControlCode:true]",
                                                        LogLevel.DEBUG);
            Log = null;
        }
        /// <summary>
        /// カメラ動作停止イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCamAuto_Stop_Click ( object sender, RoutedEventArgs e )
        {
            Int16 controlType = 0;
            ClsOutputCtrLog Log;

            int index = comboBoxAuto.SelectedIndex;
            // Same index-to-type table as the start handler; both must be changed together.
            switch ( index )
            {
                case 0:		//オートパン
                    controlType = 0;
                    break;
                case 1:		//オートチルト
                    controlType = 8;
                    break;
                case 2:		//オートズーム
                    controlType = 9;
                    break;
                case 3:		//オートピント
                    controlType = 7;
                    break;

                case 4:		//オートアイリス	≪参考≫
                    controlType = 20;
                    break;
                case 5:		//オートシャッタ	≪参考≫
                    controlType = 21;
                    break;
                case 6:		//オートスーパー	≪参考≫
                    controlType = 22;
                    break;
                case 7:		//パトロールスタート
                    controlType = 16;
                    break;
                default:
                    controlType = -1;
                    break;
            }

            // Stop uses the start table and sends ControlCode false with the same type. For
            // example, index 7 sends 16 with false.
            if ( AuxButtonEvent != null )
            {
                AuxButtonEvent ( sender, new CameraRcvrCtlElemEventArg ( ) { ControlType = controlType, ControlCode = false } );
            }
            // 操作ログ出力
            try
            {
                switch ( this.comboBoxAuto.SelectedIndex )
                {
                    case 0: // AutoPan
                        CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_AutoPanStart,
                                                                                                this.GetSelectedCameraID ( ), false );
                        break;
                    case 1: // AutoTilt
                        CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_AutoTiltStart,
                                                                                                this.GetSelectedCameraID ( ), false );
                        break;
                    case 2: // AutoZoom
                        CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_AutoZoomStart,
                                                                                                this.GetSelectedCameraID ( ), false );
                        break;
                    case 3: // AutoFocus
                        CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_AutoFocusStart,
                                                                                                this.GetSelectedCameraID ( ), false );
                        break;
                    case 4: // AutoIris
                        CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_AutoIrisStart,
                                                                                                this.GetSelectedCameraID ( ), false );
                        break;
                    case 5: // AutoShutter
                        CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_AutoShutterStart,
                                                                                                this.GetSelectedCameraID ( ), false );
                        break;
                    case 6: // AutoSuper
                        CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_AutioSuperStart,
                                                                                                this.GetSelectedCameraID ( ), false );
                        break;
                    case 7: // Patrol
                        CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_PatrolStart,
                                                                                                this.GetSelectedCameraID ( ), false );
                        break;
                    default:
                        break;
                }
            }
            catch
            {
            }

            Log = new ClsOutputCtrLog();
            Log.OutputLog("[EVENT_CALL]AuxButtonEvent [ControlType:" + controlType + "][ControlCode:false]",
                                                        LogLevel.DEBUG);
            Log = null;
        }

        #region プリセット操作

        /// <summary>
        /// プリセットポジションセットイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPresetRegist_Click ( object sender, RoutedEventArgs e )
        {
            // Int16.Parse throws on text that is not a number. charCheck only lets up to three
            // digits of 1–256 into this combo, which keeps the parse within range.
            if (!String.IsNullOrEmpty(comboBoxPreset.Text))
            {
                _presetNumber = comboBoxPreset.Text;
                if (onCamPresetEvent != null)
                {
                    // PositionSet true is used only by this register button; every recall path in
                    // the class sends false.
                    onCamPresetEvent(sender, new CamPresetElemEventArg() { PresetMode = 0, PresetNumber = Int16.Parse(_presetNumber), PositionSet = true });
                }
            }

            // 操作ログ出力
            try
            {
                CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_PresetSetZero,
                                                                                        this.GetSelectedCameraID ( ), false );
            }
            catch
            {
            }
            ClsOutputCtrLog Log = new ClsOutputCtrLog();
            Log.OutputLog("[EVENT_CALL]onCamPresetEvent " +
                                                    " [PresetMode:0]" +
                                                    "[PresetNumber:" + _presetNumber + "]" +
                                                    "[PositionSet:false]",
                                                    LogLevel.DEBUG);
            Log = null;
        }
        /// <summary>
        /// プリセットポジションコンボボックスキーダウンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBoxPreset_KeyDown ( object sender, KeyEventArgs e )
        {
            if ( e.Key == Key.Return )
            {
                //半角数字以外
                short presetNum;
                // Text that does not parse counts as 0. Enter on empty or invalid text therefore
                // restores the last sent preset number instead of sending.
                if ( !Int16.TryParse ( comboBoxPreset.Text, out presetNum ) )
                {
                    presetNum = 0;
                }
                if ( presetNum != 0 )
                {
                    //リスト選択
                    if ( !string.IsNullOrEmpty ( comboBoxPreset.Text ) )
                    {
                        _presetNumber = comboBoxPreset.Text;
                        if ( onCamPresetEvent != null )
                        {
                            onCamPresetEvent ( sender, new CamPresetElemEventArg ( ) { PresetMode = 0, PresetNumber = Int16.Parse ( _presetNumber ), PositionSet = false } );
                        }
                        // Copies the chosen number into the pad combo so both views show the same
                        // preset.
                        comboBoxPresetPad.Text = _presetNumber;

                        // 操作ログ出力
                        try
                        {
                            CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.
                                OPE_Camera_PresetEntry, this.GetSelectedCameraID ( ), false );
                        }
                        catch
                        {
                        }
                    }

                    ClsOutputCtrLog Log = new ClsOutputCtrLog();
                    Log.OutputLog("[EVENT_CALL]onCamPresetEvent " +
                                                            " [PresetMode:0]" +
                                                            "[PresetNumber:" + _presetNumber + "]" +
                                                            "[PositionSet:true]",
                                                            LogLevel.DEBUG);
                    Log = null;
                }
                else
                {
                    // _presetNumber may have been set by the pad or a named preset, so the text
                    // restored here is whatever was sent last from any combo.
                    comboBoxPreset.Text = _presetNumber;
                }
            }
            else
            {
                // Any other key records the current text. charCheck returns this text when a new
                // digit would overflow.
                _comboBoxText = comboBoxPreset.Text;
            }
        }
        /// <summary>
        /// プリセットポジションコンボボックス文字列変更イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBoxPreset_TextChanged ( object sender, TextChangedEventArgs e )
        {
            TextBox myText = new TextBox();
            // The editable part of an editable ComboBox is the template's PART_EditableTextBox.
            // The caret is read and restored around the rewrite so the cursor does not jump to the
            // start when the text is replaced.
            myText = ( TextBox ) comboBoxPreset.Template.FindName ( "PART_EditableTextBox", comboBoxPreset );

            int Caret = myText.CaretIndex;
            if ( !string.IsNullOrEmpty ( comboBoxPreset.Text ) )
            {
                // The filtered text is written back. If it differs, TextChanged runs again, and on
                // that pass the text already passes the filter.
                comboBoxPreset.Text = charCheck ( comboBoxPreset.Text, ref Caret, false );
            }

            myText.CaretIndex = Caret;

            short sValue;
            // Empty or non-numeric text disables both step buttons.
            if ( Int16.TryParse ( comboBoxPreset.Text, out sValue ) )
            {
                // A valid number sets both step buttons through IsEnableChange, so typing 1 or 256
                // disables Prev or Next just as stepping does.
                IsEnableChange ( sValue );
            }
            else
            {
                btnPresetNext.IsEnabled = false;
                btnPresetPrev.IsEnabled = false;
            }
        }
        /// <summary>
        /// 文字列入力制御メソッド
        /// </summary>
        /// <param name="input">入力文字</param>
        /// <param name="Caret">呼出し側のCaret</param>
        /// <param name="bPadFlg">false:プリセットポジションコンボボックスchecker呼出 / true:プリセットポジションコンボボックス(操作パッド側)checker呼出</param>
        /// <returns></returns>
        private string charCheck ( string input, ref int Caret, bool bPadFlg )
        {
            // Keeps only ASCII digits and builds the result one digit at a time. The whole edit is
            // rejected as soon as the value would reach 257 or a fourth digit. Trace for "2a57"
            // with the caret at 4: '2' gives "2", 'a' is dropped and the caret moves to 3, '5'
            // gives "25", then "257" fails, so the caret becomes 2 and the saved earlier text is
            // returned.
            Regex re = new Regex ( "^[0-9]+$" );

            List<char> inputChars = new List<char> ( );
            inputChars.AddRange ( input.ToCharArray ( ) );
            string checkInput = string.Empty;
            for ( int i = 0; i < inputChars.Count; i++ )
            {
                if ( re.IsMatch ( inputChars[ i ].ToString ( ) ) )
                {
                    // The limit is checked on the value including the new digit, so 256 passes and
                    // 257 fails.
                    if ( ( int.Parse ( checkInput + inputChars[ i ].ToString ( ) ) < 257 ) &&
                        ( checkInput.Length < 3 ) )
                    {
                        checkInput = checkInput + inputChars[ i ].ToString ( );
                    }
                    else
                    {
                        Caret = Caret - 1;
                        if ( bPadFlg )
                        {
                            return _comboBoxTextPad;
                        }
                        else
                        {
                            return _comboBoxText;
                        }
                    }
                }
                else
                {
                    Caret = Caret - 1;
                }
            }
            inputChars = null;
            re = null;

            // A zero result such as "0" or "000" becomes empty, because 0 is not a preset. Leading
            // zeros in a non-zero value, such as "007", pass through unchanged.
            if ( ( string.IsNullOrEmpty ( checkInput ) ) || ( int.Parse ( checkInput ) == 0 ) )
            {
                return string.Empty;
            }
            return checkInput;
        }
        /// <summary>
        /// プリセットポジションコンボボックス(操作パッド側)記入→Enter強制メソッド
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBoxPresetPad_KeyDown ( object sender, KeyEventArgs e )
        {
            if ( e.Key == Key.Return )
            {
                //半角数字以外
                short presetNum;
                // HOME does not parse, so Enter on HOME only restores _presetNumber. Home can be
                // requested only by picking it from the drop-down.
                if ( !Int16.TryParse ( comboBoxPresetPad.Text, out presetNum ) )
                {
                    presetNum = 0;
                }
                if ( presetNum != 0 )
                {   //全角チェック,ゼロ以下チェック
                    //リスト選択
                    if ( !string.IsNullOrEmpty ( comboBoxPresetPad.Text ) )
                    {
                        _presetNumber = comboBoxPresetPad.Text;
                        if ( onCamPresetEvent != null )
                        {
                            onCamPresetEvent ( sender, new CamPresetElemEventArg ( ) { PresetMode = 0, PresetNumber = Int16.Parse ( _presetNumber ), PositionSet = false } );
                        }
                        // 操作ログ出力
                        try
                        {
                            CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.
                                OPE_Camera_PresetEntry, this.GetSelectedCameraID ( ), false );
                        }
                        catch
                        {
                        }
                        // The chosen number is copied into the main combo, just as the main
                        // combo's Enter copies its number into the pad.
                        comboBoxPreset.Text = _presetNumber;
                    }

                    ClsOutputCtrLog Log = new ClsOutputCtrLog();
                    Log.OutputLog("[EVENT_CALL]onCamPresetEvent " +
                                                            " [PresetMode:0]" +
                                                            "[PresetNumber:" + _presetNumber + "]" +
                                                            "[PositionSet:true]",
                                                            LogLevel.DEBUG);
                    Log = null;
                }
                else
                {
                    comboBoxPresetPad.Text = _presetNumber;
                }
            }
            else
            {
                // This text is charCheck's fallback for the pad combo. The named-preset pad combo
                // writes the same field.
                _comboBoxTextPad = comboBoxPresetPad.Text;
            }
        }
        /// <summary>
        /// プリセットポジションコンボボックス(操作パッド側)文字列変更イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBoxPresetPad_TextChanged ( object sender, TextChangedEventArgs e )
        {
            TextBox myText = new TextBox();
            myText = ( TextBox ) comboBoxPresetPad.Template.FindName ( "PART_EditableTextBox", comboBoxPresetPad );

            int Caret = myText.CaretIndex;
            if ( !string.IsNullOrEmpty ( comboBoxPresetPad.Text ) )
            {
                // HOME is the one non-numeric entry allowed in the pad combo; filtering it would
                // erase it.
                if(comboBoxPresetPad.Text.Equals(HOME))
                {
                    // Returning here leaves the caret where it was, since nothing is rewritten.
                    return;
                }
                comboBoxPresetPad.Text = charCheck ( comboBoxPresetPad.Text, ref Caret, true );
            }

            myText.CaretIndex = Caret;

        }

        /// <summary>
        /// アプリケーションPreviewKeyDownイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void main_PreviewKeyDown ( object sender, KeyEventArgs e )
        {
            //貼りつけ禁止
            if ( Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.V )
            {
                // Marking Ctrl+V handled in the preview phase stops the paste before any edit box
                // in the panel receives it, so only typed input reaches the filters.
                e.Handled = true;
            }
        }

        /// <summary>
        /// プリセットポジションコンボボックスドロップダウンオープンイベント
        /// ドロップダウンオープン直前のテキストボックス文字列記憶処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBoxPreset_DropDownOpened ( object sender, EventArgs e )
        {
            // Saved so that DropDownClosed can tell a new pick from simply opening and closing the
            // list.
            _comboBoxTextDOpen = comboBoxPreset.Text;
        }
        /// <summary>
        /// プリセットポジションコンボボックスドロップダウンクローズイベント
        /// ドロップダウンオープン前のテキストとクローズ後のテキストが異なる場合の処理実行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBoxPreset_DropDownClosed ( object sender, EventArgs e )
        {
            short sCurValue;
            short sOpenValue;
            // Text is compared as numbers, so the same preset written differently, such as "5" and
            // "05", does not send a second recall.
            if ( !Int16.TryParse ( _comboBoxTextDOpen, out sOpenValue ) )
            {
                //半角数字以外
                sOpenValue = 0;
            }
            if ( !Int16.TryParse ( comboBoxPreset.Text, out sCurValue ) )
            {
                //半角数字以外
                sCurValue = 0;
            }
            // Picking the number already shown sends nothing, so the same preset cannot be
            // recalled again from the list; Enter sends it again.
            if ( sOpenValue != sCurValue )
            {   //全角チェック，存在チェック
                // Flg:true.プリセットポジションConboBox
                if ( !string.IsNullOrEmpty ( comboBoxPreset.Text ) )
                {
                    _presetNumber = comboBoxPreset.Text;
                    if ( onCamPresetEvent != null )
                    {
                        onCamPresetEvent ( sender, new CamPresetElemEventArg ( ) { PresetMode = 0, PresetNumber = Int16.Parse ( _presetNumber ), PositionSet = false } );
                    }
                    comboBoxPresetPad.Text = _presetNumber;
                    // 操作ログ出力
                    try
                    {
                        CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.
                            OPE_Camera_PresetEntry, this.GetSelectedCameraID ( ), false );
                    }
                    catch
                    {
                    }
                }

                ClsOutputCtrLog Log = new ClsOutputCtrLog();
                Log.OutputLog("[EVENT_CALL]onCamPresetEvent " +
                                                        " [PresetMode:0]" +
                                                        "[PresetNumber:" + _presetNumber + "]" +
                                                        "[PositionSet:true]",
                                                        LogLevel.DEBUG);
                Log = null;
            }
        }
        /// <summary>
        /// プリセットポジションコンボボックス(操作パッド側)ドロップダウンオープンイベント
        /// ドロップダウンオープン直前のテキストボックス文字列記憶処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBoxPresetPad_DropDownOpened ( object sender, EventArgs e )
        {
            _comboBoxTextDOpenPad = comboBoxPresetPad.Text;
        }
        /// <summary>
        /// プリセットポジションコンボボックス(操作パッド側)ドロップダウンクローズイベント
        /// ドロップダウンオープン前のテキストとクローズ後のテキストが異なる場合の処理実行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBoxPresetPad_DropDownClosed ( object sender, EventArgs e )
        {
            short sCurValue, sCurValuePad;
            // HOME maps to 0 and non-numeric text to -1, so leaving and choosing HOME are seen as
            // a change while two bad texts are not.
            if ( _comboBoxTextDOpenPad.Equals ( HOME ) )
            {
                sCurValue = 0;
            }
            else if ( !Int16.TryParse ( _comboBoxTextDOpenPad, out sCurValue ) )
            {
                //半角数字以外
                sCurValue = -1;
            }
            if ( comboBoxPresetPad.Text.Equals ( HOME ) )
            {
                sCurValuePad = 0;
            }
            else if ( !Int16.TryParse ( comboBoxPresetPad.Text, out sCurValuePad ) )
            {
                //半角数字以外
                sCurValuePad = -1;
            }

            // Example: opening on 12 and closing on HOME compares 12 with 0 and sends mode 3.
            // Opening and closing on HOME compares 0 with 0 and sends nothing.
            if ( sCurValue != sCurValuePad )
            {   //全角チェック，存在チェック,ゼロチェック
                // Flg:false.プリセットポジションConboBox(操作パッド側)
                if ( !string.IsNullOrEmpty ( comboBoxPresetPad.Text ) )
                {
                    _presetNumber = comboBoxPresetPad.Text;
                    if ( onCamPresetEvent != null )
                    {
                        // HOME is sent as preset mode 3 with number 0, not as a numbered recall.
                        if ( sCurValuePad == 0 )
                        {
                            onCamPresetEvent ( sender, new CamPresetElemEventArg ( ) { PresetMode = 3, PresetNumber = 0, PositionSet = false } );
                        }
                        else
                        {
                            onCamPresetEvent ( sender, new CamPresetElemEventArg ( ) { PresetMode = 0, PresetNumber = Int16.Parse ( _presetNumber ), PositionSet = false } );
                        }
                        // 操作ログ出力
                        try
                        {
                            CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.
                                OPE_Camera_PresetEntry, this.GetSelectedCameraID ( ), false );
                        }
                        catch
                        {
                        }
                    }
                    //ホームポジション以外を選択したとき
                    if ( sCurValuePad != 0 )
                    {
                        // HOME is not copied to the main combo, which has no HOME item, so the
                        // main combo keeps its last number.
                        comboBoxPreset.Text = _presetNumber;
                    }
                }

                ClsOutputCtrLog Log = new ClsOutputCtrLog();
                Log.OutputLog("[EVENT_CALL]onCamPresetEvent " +
                                                        " [PresetMode:0]" +
                                                        "[PresetNumber:" + _presetNumber + "]" +
                                                        "[PositionSet:true]",
                                                        LogLevel.DEBUG);
                Log = null;
            }
        }
        /// <summary>
        /// プリセットポジション戻るボタンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPresetPrev_Click(object sender, RoutedEventArgs e)
        {
            short sValue;
            // Stepping only changes the text. Nothing is sent until Enter or a different drop-down
            // pick.
            if (Int16.TryParse(comboBoxPreset.Text, out sValue))
            {
                // Stepping writes new text, which fires TextChanged; that filters the value and
                // updates the button states again. Prev is disabled at 1 so the step cannot reach
                // 0.
                comboBoxPreset.Text = (sValue - 1).ToString();

                // 1の場合は戻るボタンは不可能
                if (Int16.Parse(comboBoxPreset.Text) == 1 && btnPresetPrev.IsEnabled)
                {
                    btnPresetPrev.IsEnabled = false;
                }
                // 256以外は進むボタンは可能
                if (Int16.Parse(comboBoxPreset.Text) != 256 && !btnPresetNext.IsEnabled)
                {
                    btnPresetNext.IsEnabled = true;
                }
            }
        }
        /// <summary>
		/// プリセットポジション進むボタンイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
        private void btnPresetNext_Click(object sender, RoutedEventArgs e)
        {
            short sValue;
            if (Int16.TryParse(comboBoxPreset.Text, out sValue))
            {
                // Next is disabled at 256, as Prev is at 1. The text written here passes through
                // TextChanged and charCheck like typed input.
                comboBoxPreset.Text = (sValue + 1).ToString();

                // 256の場合は進むボタンは不可能
                if (Int16.Parse(comboBoxPreset.Text) == 256 && btnPresetNext.IsEnabled)
                {
                    btnPresetNext.IsEnabled = false;
                }
                // 1以外は戻るボタンは可能
                if (Int16.Parse(comboBoxPreset.Text) != 1 && !btnPresetPrev.IsEnabled)
                {
                    btnPresetPrev.IsEnabled = true;
                }
            }
        }
        /// <summary>
        /// ボタンの使用可否の切換え
        /// </summary>
        /// <param name="sValue">Combboxの値</param>
        private void IsEnableChange ( Int16 sValue )
        {
            // Example: 1 turns Prev off and Next on, 256 turns Next off and Prev on, and 5 turns
            // both on. The IsEnabled checks only skip writing a value that is already set.
            if ( sValue == 1 )
            {
                //戻るボタンのとき,使用不可
                if ( btnPresetPrev.IsEnabled )
                {
                    btnPresetPrev.IsEnabled = false;
                }
                // 256以外のとき，進むボタン使用可
                if ( !btnPresetNext.IsEnabled )
                {
                    btnPresetNext.IsEnabled = true;
                }
            }
            else if ( sValue == MAX_PRESET_NUM )
            {
                //進むボタンのとき,使用不可
                if ( btnPresetNext.IsEnabled )
                {
                    btnPresetNext.IsEnabled = false;
                }
                // 1以外のとき，戻るボタン使用可
                if ( !btnPresetPrev.IsEnabled )
                {
                    btnPresetPrev.IsEnabled = true;
                }
            }
            else
            {
                //進むボタン使用可
                if ( !btnPresetNext.IsEnabled )
                {
                    btnPresetNext.IsEnabled = true;
                }
                // 1以外のとき，戻るボタン使用可
                if ( !btnPresetPrev.IsEnabled )
                {
                    btnPresetPrev.IsEnabled = true;
                }
            }
        }

        #endregion

        /// <summary>
        /// ASR用プリセットポジション選択ボタン処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBoxVIPreset_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                int presetID = 0;
                bool first = false;
                bool last = false;

                // Trimmed before the search, since the list is matched against trimmed names.
                comboBoxVIPreset.Text = comboBoxVIPreset.Text.Trim ( );
                if ( SearchVIPreetNo ( comboBoxVIPreset, out presetID, out first, out last ) )
                {
                    _presetNumber = presetID.ToString ( );
                    // _viPresetName is shown again after a list refresh, so it only ever holds a
                    // name found in the list.
                    _viPresetName = comboBoxVIPreset.Text;
                    
                    if ( onCamPresetEvent != null )
                    {
                        // Named presets are recalled by their server preset ID, through the same
                        // mode-0 numeric event as numbered presets. Int16.Parse needs the ID to
                        // fit in 16 bits.
                        onCamPresetEvent ( sender, new CamPresetElemEventArg ( ) { PresetMode = 0, PresetNumber = Int16.Parse ( _presetNumber ), PositionSet = false } );
                    }
                    comboBoxVIPresetPad.Text = _viPresetName;

                    // 操作ログ出力
                    try
                    {
                        CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.
                            OPE_Camera_PresetEntry, this.GetSelectedCameraID ( ), false );
                    }
                    catch
                    {
                    }

                    ClsOutputCtrLog Log = new ClsOutputCtrLog();
                    Log.OutputLog("[EVENT_CALL]onCamPresetEvent " +
                                                            " [PresetMode:0]" +
                                                            "[PresetNumber:" + _presetNumber + "]" +
                                                            "[PositionSet:true]",
                                                            LogLevel.DEBUG);
                    Log = null;
                }
                else
                {
                    // An unknown name on Enter brings back the last valid one.
                    comboBoxVIPreset.Text = _viPresetName;
                }
            }
            else
            {
                // Any other key stores the text in _comboBoxText, the same field the numbered
                // combo uses as charCheck's fallback.
                _comboBoxText = comboBoxVIPreset.Text;
            }
        }

        /// <summary>
        /// ASR用ComboBox入力変更処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBoxVIPreset_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox myText = ( TextBox ) comboBoxVIPreset.Template.FindName ( "PART_EditableTextBox", comboBoxVIPreset );
            if ( myText != null )
            {
                // The tooltip repeats the text, so a long name of up to 256 characters can be read
                // in full.
                myText.ToolTip = myText.Text;
            }
            // The Prev and Next buttons follow whether the typed text matches a list item and
            // where that item sits in the list.
            this.IsEnableChangeVIPreset ( this.comboBoxVIPreset );
        }
        /// <summary>
        /// ASRComboBoxドロップダウンオープン時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBoxVIPreset_DropDownOpened(object sender, EventArgs e)
        {
            TextBox myText = ( TextBox ) comboBoxVIPreset.Template.FindName ( "PART_EditableTextBox", comboBoxVIPreset );
            if ( myText != null )
            {
                // The selection is cleared on open and again on close, so the edit box does not
                // show the name highlighted.
                myText.SelectionLength = 0;
            }
            _comboBoxTextDOpen = comboBoxVIPreset.Text;
        }
        /// <summary>
        /// ASR用ComboBoxドロップダウンクローズ時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBoxVIPreset_DropDownClosed(object sender, EventArgs e)
        {
            TextBox myText = ( TextBox ) comboBoxVIPreset.Template.FindName ( "PART_EditableTextBox", comboBoxVIPreset );
            if ( myText != null )
            {
                myText.SelectionLength = 0;
            }
            // This is a plain string comparison, not a numeric one. A changed text sends a recall
            // only if the new text also matches a name in the list.
            if ( _comboBoxTextDOpen != comboBoxVIPreset.Text )
            {
                int presetID = 0;
                bool first = false, last = false;
                if ( this.SearchVIPreetNo ( comboBoxVIPreset, out presetID, out first, out last ) )
                {
                    _presetNumber = presetID.ToString ( );
                    _viPresetName = comboBoxVIPreset.Text;

                    if ( onCamPresetEvent != null )
                    {
                        onCamPresetEvent ( sender, new CamPresetElemEventArg ( ) { PresetMode = 0, PresetNumber = Int16.Parse ( _presetNumber ), PositionSet = false } );
                    }
                    comboBoxVIPresetPad.Text = _viPresetName;

                    // 操作ログ出力
                    try
                    {
                        CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.
                            OPE_Camera_PresetEntry, this.GetSelectedCameraID ( ), false );
                    }
                    catch
                    {
                    }

                    ClsOutputCtrLog Log = new ClsOutputCtrLog();
                    Log.OutputLog("[EVENT_CALL]onCamPresetEvent " +
                                                            " [PresetMode:0]" +
                                                            "[PresetNumber:" + _presetNumber + "]" +
                                                            "[PositionSet:true]",
                                                            LogLevel.DEBUG);
                    Log = null;
                }
            }
        }

        /// <summary>
        /// ASR用ComboBox文字数設定処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBoxVIPreset_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox myText = ( TextBox ) comboBoxVIPreset.Template.FindName ( "PART_EditableTextBox", comboBoxVIPreset );
            if ( myText != null )
            {
                // Server preset names are capped at MAXLENGTH_PRESETNAME (256) characters at
                // input. The limit can only be set once the template exists, so it is applied in
                // Loaded.
                myText.MaxLength = MAXLENGTH_PRESETNAME;
            }
        }

        /// <summary>
        /// ASR用プリセットポジション戻るボタン処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnVIPresetPrev_Click(object sender, RoutedEventArgs e)
        {
            // Picks the name just before the current one in list order. Text not in the list ends
            // with the last item's name, and the first item gives empty text.
            string comboText = this.comboBoxVIPreset.Text;
            string prevText = string.Empty;
            PresetInfo item = null;

            for ( int i = 0; i < this.comboBoxVIPreset.Items.Count; i++ )
            {
                // Example with items A, B and C: text B stops the loop at index 1 with prevText A;
                // text A stops it at once and leaves empty text.
                item = ( PresetInfo ) ( ( ComboBoxItem ) this.comboBoxVIPreset.Items[ i ] ).Content;
                // This compares the untrimmed PresetName exactly, unlike SearchVIPreetNo, which
                // trims it first.
                if ( comboText == item.PresetName )
                {
                    break;
                }
                prevText = item.PresetName;
            }
            this.comboBoxVIPreset.Text = prevText;

            this.IsEnableChangeVIPreset ( this.comboBoxVIPreset );
        }

        /// <summary>
        /// ASR用プリセットポジション進むボタン処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnVIPresetNext_Click(object sender, RoutedEventArgs e)
        {
            // Picks the name after the current one. The current item's own name stays when it is
            // last, and text not in the list gives empty text.
            string comboText = this.comboBoxVIPreset.Text;
            string nextText = string.Empty;
            PresetInfo item = null;

            for ( int i = 0; i < this.comboBoxVIPreset.Items.Count; i++ )
            {
                // Example with items A, B and C: for text B, index 1 sets nextText to B and C at
                // index 2 ends the loop with C. Text A gives B, and text C stays C.
                item = ( PresetInfo ) ( ( ComboBoxItem ) this.comboBoxVIPreset.Items[ i ] ).Content;
                if ( comboText == item.PresetName )
                {
                    nextText = item.PresetName;
                    continue;
                }
                else if ( !string.IsNullOrEmpty ( nextText ) )
                {
                    nextText = item.PresetName;
                    break;
                }
            }
            this.comboBoxVIPreset.Text = nextText;

            this.IsEnableChangeVIPreset ( this.comboBoxVIPreset );
        }

        /// <summary>
        /// ASR用プリセットポジション作成ボタン処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnVIPresetRegist_Click(object sender, RoutedEventArgs e)
        {
            int presetID = 0;
            bool first = false, last = false;
            
            // カメラがビジーの場合はレコーダ側からプリセット登録不可能
            if ( this._CamBusy )
            {
                return;
            }

            // The text is trimmed so that a name typed with surrounding spaces is matched and
            // registered without them.
            this.comboBoxVIPreset.Text = this.comboBoxVIPreset.Text.Trim ( );
            if ( this.SearchVIPreetNo ( comboBoxVIPreset, out presetID, out first, out last ) )
            {
                _presetNumber = presetID.ToString ( );
                _viPresetName = comboBoxVIPreset.Text;
            }
            else
            {
                // A new name not in the list is registered under preset ID 1.
                _presetNumber = "1";
                _viPresetName = comboBoxVIPreset.Text;
            }

            // ユニットIDとカメラIDが合致するカメラアイテムを取得
            CamListItem camItem = null;

            // カメラリスト取得
            foreach ( CamListItem item in C_CamList )
            {
                // The camera comes from C_UnitID and C_CamID, as last set by SetPresetComboBox,
                // not from what the combos show.
                if ( item.UnitID == C_UnitID && item.CameraNo == C_CamID )
                {
                    camItem = item;
                    break;
                }
            }

            if ( camItem != null )
            {
                // Only a VISVR camera can register. For any other camera, or when no camera
                // matches, the button does nothing.
                if ( camItem.DeviceType == DEVICE_TYPE_VISVR )
                {
                    string buttonTrue = CALRIVEX.control.GUI.CPanel.Properties.Resources.msg1467; //登録
                    string buttonFalse = CALRIVEX.control.GUI.CPanel.Properties.Resources.msg1468; //キャンセル
                    // Content starts with a 7-digit unit+camera code, for example "0300012 Gate",
                    // so Substring(0,7) gives the camera code for the message. Shorter Content
                    // would throw here.
                    string mess = CALRIVEX.control.GUI.CPanel.Properties.Resources.msg1469 + " " +
                                  ( (string)camItem.Content ).Substring(0,7) + " " +
                                  CALRIVEX.control.GUI.CPanel.Properties.Resources.msg1470 + " \"" + _viPresetName + "\" " +
                                  CALRIVEX.control.GUI.CPanel.Properties.Resources.msg1471;
                    // The dialog is modal, so the worker can start only after the user answers.
                    msgDialog msgDialog = new msgDialog ( iconSelect.Notice_Q, buttonTrue, null, buttonFalse, mess );
                    try
                    {
                        // ウィンドウが取得できない場合はowner設定は行わない
                        msgDialog.Owner = Window.GetWindow ( this );
                    }
                    catch
                    {
                        ;
                    }
                    msgDialog.ShowDialog ( );
                    // Confirmation is detected by comparing the pressed button's label with
                    // buttonTrue, so the two resource labels must differ.
                    if ( msgDialog.isPushButton == buttonTrue )
                    {
                        // 操作ログ出力
                        try
                        {
                            CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.
                                OPE_Camera_PresetSetZero, this.GetSelectedCameraID ( ), false );
                        }
                        catch
                        {
                        }
                        // The lists are cleared before the worker starts, so no stale entry can be
                        // chosen while the server call runs. GetVIPresetList fills them again.
                        comboBoxVIPreset.Items.Clear ( );
                        comboBoxVIPresetPad.Items.Clear ( );
                        Thread th = new Thread ( new ParameterizedThreadStart ( this.VIPresetRegist ) );
                        th.Start ( camItem );
                    }
                }
            }
        }

        /// <summary>
        /// ASR用プリセットポジション削除ボタン処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnVIPresetDelete_Click(object sender, RoutedEventArgs e)
        {
            int presetID = 0;
            bool first = false, last = false;

            // カメラがビジーの場合はレコーダ側からプリセット削除不可能
            if ( this._CamBusy )
            {
                return;
            }

            this.comboBoxVIPreset.Text = this.comboBoxVIPreset.Text.Trim ( );
            // Cleared first; the search overload below writes the server's untrimmed name into it,
            // or leaves it empty when nothing matches.
            this._viPresetNameOriginal = string.Empty;

            // The overload with the original name is used so the delete can send the server's
            // untrimmed spelling.
            if ( this.SearchVIPreetNo ( comboBoxVIPreset, out presetID, out first, out last ,out this._viPresetNameOriginal ) )
            {
                _presetNumber = presetID.ToString ( );
                _viPresetName = comboBoxVIPreset.Text;
            }
            else
            {
                // A name not in the list ends the delete here. Unlike register, delete never falls
                // back to a default ID.
                return;
            }

            // ユニットIDとカメラIDが合致するカメラアイテムを取得
            CamListItem camItem = null;

            // カメラリスト取得
            foreach ( CamListItem item in C_CamList )
            {
                if ( item.UnitID == C_UnitID && item.CameraNo == C_CamID )
                {
                    camItem = item;
                    break;
                }
            }

            if ( camItem != null )
            {
                if ( camItem.DeviceType == DEVICE_TYPE_VISVR )
                {
                    string buttonTrue = CALRIVEX.control.GUI.CPanel.Properties.Resources.msg1467; //登録
                    string buttonFalse = CALRIVEX.control.GUI.CPanel.Properties.Resources.msg1468; //キャンセル
                    string mess = CALRIVEX.control.GUI.CPanel.Properties.Resources.msg1472 + " \"" + _viPresetName + "\" " +
                                  CALRIVEX.control.GUI.CPanel.Properties.Resources.msg1473 + " " +
                                  ( (string)camItem.Content ).Substring(0,7) + " " +
                                  CALRIVEX.control.GUI.CPanel.Properties.Resources.msg1474;
                    msgDialog msgDialog = new msgDialog ( iconSelect.Notice_Q, buttonTrue, null, buttonFalse, mess );
                    try
                    {
                        // ウィンドウが取得できない場合はowner設定は行わない
                        msgDialog.Owner = Window.GetWindow ( this );
                    }
                    catch
                    {
                        ;
                    }
                    msgDialog.ShowDialog ( );
                    if ( msgDialog.isPushButton == buttonTrue )
                    {
                        // 操作ログ出力
                        try
                        {
                            CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.
                                OPE_Camera_PresetDelete, this.GetSelectedCameraID ( ), false );
                        }
                        catch
                        {
                        }
                        // As with register, the lists are cleared before the worker starts, and
                        // GetVIPresetList fills them again afterwards.
                        comboBoxVIPreset.Items.Clear ( );
                        comboBoxVIPresetPad.Items.Clear ( );
                        Thread th = new Thread ( new ParameterizedThreadStart ( this.VIPresetDelete ) );
                        th.Start ( camItem );
                    }
                }
            }
        }

        /// <summary>
        /// ASR用PAD用ComboBoxでのReturnキー処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBoxVIPresetPad_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                int presetID = 0;
                bool first = false;
                bool last = false;

                comboBoxVIPresetPad.Text = comboBoxVIPresetPad.Text.Trim ( );
                if ( SearchVIPreetNo ( comboBoxVIPresetPad, out presetID, out first, out last ) )
                {
                    _presetNumber = presetID.ToString ( );
                    _viPresetName = comboBoxVIPresetPad.Text;
                    
                    if ( onCamPresetEvent != null )
                    {
                        onCamPresetEvent ( sender, new CamPresetElemEventArg ( ) { PresetMode = 0, PresetNumber = Int16.Parse ( _presetNumber ), PositionSet = false } );
                    }
                    // The main named-preset combo is kept in step with the pad, just as the main
                    // combo updates the pad.
                    comboBoxVIPreset.Text = _viPresetName;

                    // 操作ログ出力
                    try
                    {
                        CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.
                            OPE_Camera_PresetEntry, this.GetSelectedCameraID ( ), false );
                    }
                    catch
                    {
                    }

                    ClsOutputCtrLog Log = new ClsOutputCtrLog();
                    Log.OutputLog("[EVENT_CALL]onCamPresetEvent " +
                                                            " [PresetMode:0]" +
                                                            "[PresetNumber:" + _presetNumber + "]" +
                                                            "[PositionSet:true]",
                                                            LogLevel.DEBUG);
                    Log = null;
                }
                else
                {
                    comboBoxVIPresetPad.Text = _viPresetName;
                }
            }
            else
            {
                // Stored in the pad's charCheck fallback field, which the numbered pad combo also
                // uses.
                _comboBoxTextPad = comboBoxVIPresetPad.Text;
            }
        }

        /// <summary>
        /// ASR用PAD用ComboBoxの入力制御
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBoxVIPresetPad_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox myText = ( TextBox ) comboBoxVIPresetPad.Template.FindName ( "PART_EditableTextBox", comboBoxVIPresetPad );
            if ( myText != null )
            {
                // Unlike the main combo's handler, pad text changes do not update the Prev and
                // Next buttons.
                myText.ToolTip = myText.Text;
            }
        }
        /// <summary>
        /// ASRComboBoxドロップダウンオープン時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBoxVIPresetPad_DropDownOpened(object sender, EventArgs e)
        {
            TextBox myText = ( TextBox ) comboBoxVIPresetPad.Template.FindName ( "PART_EditableTextBox", comboBoxVIPresetPad );
            if ( myText != null )
            {
                myText.SelectionLength = 0;
            }
            // Shares _comboBoxTextDOpen with the other preset combos, so the value compared at
            // close is the one saved by the most recent drop-down opening.
            _comboBoxTextDOpen = comboBoxVIPresetPad.Text;
        }
        /// <summary>
        /// ASR用ComboBoxドロップダウンクローズ時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBoxVIPresetPad_DropDownClosed(object sender, EventArgs e)
        {
            TextBox myText = ( TextBox ) comboBoxVIPresetPad.Template.FindName ( "PART_EditableTextBox", comboBoxVIPresetPad );
            if ( myText != null )
            {
                myText.SelectionLength = 0;
            }
            if ( _comboBoxTextDOpen != comboBoxVIPresetPad.Text )
            {
                int presetID = 0;
                bool first = false, last = false;
                if ( this.SearchVIPreetNo ( comboBoxVIPresetPad, out presetID, out first, out last ) )
                {
                    _presetNumber = presetID.ToString ( );
                    _viPresetName = comboBoxVIPresetPad.Text;

                    if ( onCamPresetEvent != null )
                    {
                        onCamPresetEvent ( sender, new CamPresetElemEventArg ( ) { PresetMode = 0, PresetNumber = Int16.Parse ( _presetNumber ), PositionSet = false } );
                    }
                    // The main combo is updated from the pad; otherwise this matches the main
                    // combo's close handler.
                    comboBoxVIPreset.Text = _viPresetName;
                    
                    // 操作ログ出力
                    try
                    {
                        CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.
                            OPE_Camera_PresetEntry, this.GetSelectedCameraID ( ), false );
                    }
                    catch
                    {
                    }

                    ClsOutputCtrLog Log = new ClsOutputCtrLog();
                    Log.OutputLog("[EVENT_CALL]onCamPresetEvent " +
                                                            " [PresetMode:0]" +
                                                            "[PresetNumber:" + _presetNumber + "]" +
                                                            "[PositionSet:true]",
                                                            LogLevel.DEBUG);
                    Log = null;
                }
            }
        }

        /// <summary>
        /// ASR用PAD用ComboBoxの文字数指定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBoxVIPresetPad_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox myText = ( TextBox ) comboBoxVIPresetPad.Template.FindName ( "PART_EditableTextBox", comboBoxVIPresetPad );
            if ( myText != null )
            {
                myText.MaxLength = MAXLENGTH_PRESETNAME;
            }
        }

        /// <summary>
        /// ASR用プリセットの情報検索メソッド
        /// </summary>
        /// <param name="target">対象のプリセットコンボボックス</param>
        /// <param name="presetid">対象のプリセットID</param>
        /// <param name="first">先頭の項目か否か</param>
        /// <param name="last">最後の項目か否か</param>
        /// <returns>存在かどうか</returns>
        private bool SearchVIPreetNo ( ComboBox target, out int presetid, out bool first, out bool last )
        {
            // This wrapper discards the original name and returns only the ID and the first and
            // last flags.
            presetid = 0;
            first = false;
            last = false;

            string viPresenetNameOriginal = string.Empty;
            return this.SearchVIPreetNo ( target, out presetid, out first, out last, out viPresenetNameOriginal);
        }
        /// <summary>
        /// Matches the combo text against each item's trimmed PresetName, so a server name with
        /// stray spaces still matches the trimmed text the user typed. presetNameOriginal returns
        /// the untrimmed server name, which delete needs to hit the exact stored entry. first/last
        /// report whether the hit is at index 0 or the final index; a one-item list sets both.
        /// Empty text never matches.
        /// </summary>
        private bool SearchVIPreetNo ( ComboBox target, out int presetid, out bool first, out bool last, out string presetNameOriginal )
        {
            first = false;
            last = false;
            presetid = 0;
            presetNameOriginal = string.Empty;

            string text = target.Text;
            if ( !string.IsNullOrEmpty ( text ) )
            {
                for ( int i = 0; i < target.Items.Count; i++ )
                {
                    // Every item in a VI combo must be a ComboBoxItem whose Content is a
                    // PresetInfo. SetVIPresetComboBox is the only place that fills these lists.
                    PresetInfo item = ( PresetInfo ) ( ( ComboBoxItem ) target.Items[ i ] ).Content;
                    // Example: a server name "Gate 1 " with a trailing space matches the text
                    // "Gate 1", returns its PresetID and passes "Gate 1 " back as the original
                    // name.
                    if ( text == item.PresetName.Trim ( ) )
                    {
                        presetid = item.PresetID;
                        presetNameOriginal = item.PresetName;
                        if ( i == 0 )
                        {
                            first = true;
                        }
                        // With one item, index 0 is also the last index, so first and last are
                        // both true and both step buttons turn off.
                        if ( i == target.Items.Count - 1 )
                        {
                            last = true;
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// ASR用プリセットの使用可・不可変更メソッド
        /// </summary>
        /// <param name="target">対象の操作スイッチコンボボックス</param>
        private void IsEnableChangeVIPreset ( ComboBox target )
        {
            int presetid = 0;
            bool first = false;
            bool last = false;

            // A match at index 0 disables Prev, and a match at the last index disables Next; text
            // not in the list disables both. With three items, the middle name enables both
            // buttons.
            if ( this.SearchVIPreetNo ( target, out presetid, out first, out last ) )
            {
                if ( first )
                {
                    if ( btnVIPresetPrev.IsEnabled )
                    {
                        btnVIPresetPrev.IsEnabled = false;
                    }
                }
                else
                {
                    if ( !btnVIPresetPrev.IsEnabled )
                    {
                        btnVIPresetPrev.IsEnabled = true;
                    }
                }

                if ( last )
                {
                    if ( btnVIPresetNext.IsEnabled )
                    {
                        btnVIPresetNext.IsEnabled = false;
                    }
                }
                else
                {
                    if ( !btnVIPresetNext.IsEnabled )
                    {
                        btnVIPresetNext.IsEnabled = true;
                    }
                }
            }
            else
            {
                if ( btnVIPresetPrev.IsEnabled )
                {
                    btnVIPresetPrev.IsEnabled = false;
                }
                if ( btnVIPresetNext.IsEnabled )
                {
                    btnVIPresetNext.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// ASR用プリセットリスト取得メソッド
        /// </summary>
        /// <param name="cam">対象カメラ</param>
        private void GetVIPresetList ( object cam )
        {
            // Thread entry point. A parameter of any other type makes the thread end without doing
            // anything.
            if ( cam is CamListItem )
            {
                this.GetVIPresetList ( ( CamListItem ) cam, null );
            }
        }
        /// <summary>
        /// Fetches the preset list from the video server and hands it to SetVIPresetComboBox. When
        /// viapi is passed in already opened (after register/delete), name resolution and Open are
        /// skipped and that connection is reused. When null, a new client is built and opened here.
        /// This method always closes and disposes the client it ends with.
        /// </summary>
        private void GetVIPresetList ( CamListItem cam, LibVIAPILight viapi )
        {
            ClsOutputCtrLog Log = new ClsOutputCtrLog();
            Log.OutputLog("[Call][Cpanel]GetVIPresetList cam[" + cam.CameraNo.ToString() + "]",
                                                        LogLevel.DEBUG);
            Log = null;

            uint uCameraID = 0u;
            bool ret;
            string isToUserIpAddress = "";
            bool init = true;

            if ( viapi != null )
            {
                // A client that is passed in but closed keeps init true, so it is resolved and
                // opened like a new one, except that SetVIRegValue is not applied to it here.
                if ( viapi.IsOpened ( ) )
                {
                    init = false;
                    // For a reused connection, the address already used by the open client stands
                    // in for the resolved host.
                    isToUserIpAddress = viapi.IPAddr;
                }
            }
            else
            {
                viapi = new LibVIAPILight ( );
                this.SetVIRegValue ( viapi );
            }

            // The camera's host must resolve within TIMER_RESOLVEHOST_VAL (5000 ms) or the fetch
            // is abandoned with no UI change.
            if ( init )
            {
                // The first resolution produces the address that RecRdd_GetVISVRInfo uses as its
                // key into the history table.
                ClsResolveHostName objClsResolveHostName = new ClsResolveHostName();
                // ホスト名解決を行わない場合のみ、DNSで名前解決
                ret = objClsResolveHostName.ResolveHostName(cam.IPA, TIMER_RESOLVEHOST_VAL, ref isToUserIpAddress);
                objClsResolveHostName = null;
                // 変換不可なIPアドレスの場合は、
                if ( !ret )
                {
                    viapi.Dispose ( );
                    viapi = null;
                    return;
                }
			}

            
            // sIPAddr starts as the resolved camera address. RecRdd_GetVISVRInfo replaces it, the
            // port and the credentials only when a history row matches, so otherwise the camera's
            // own values are used.
            string sIPAddr = isToUserIpAddress;
            int iPort = 4011;
            Int32.TryParse ( cam.Port, out iPort );
            string sName = cam.Username;
            string sPasswd = cam.Password;
            int chnl = int.Parse ( cam.Chnl );
            // Swaps in the recorder address, port and credentials active now (main or backup) and
            // gets the server-side camera ID. On failure the list stays empty.
            ret = RecRdd_GetVISVRInfo ( isToUserIpAddress, iPort, chnl, ref uCameraID, ref sIPAddr, ref iPort, ref sName, ref sPasswd );
            if ( !ret )
            {
                // A new client has not been opened on this path. The IsOpened check applies to a
                // reused client, which is closed here before disposal.
                if ( viapi.IsOpened ( ) )
                {
                    viapi.Close ( );
                }
                viapi.Dispose ( );
                viapi = null;
                return;
            }


            // 処理中にDBが変更されることも想定し、改めて名前解決する
            if ( init )
            {
                ClsResolveHostName objClsResolveHostName = new ClsResolveHostName();
                // ホスト名解決を行わない場合のみ、DNSで名前解決
                ret = objClsResolveHostName.ResolveHostName(cam.IPA, TIMER_RESOLVEHOST_VAL, ref isToUserIpAddress);
                objClsResolveHostName = null;
                // 変換不可なIPアドレスの場合は、
                if ( !ret )
                {
                    viapi.Dispose ( );
                    viapi = null;
                    return;
                }

                // Only at this point does the client receive the address, port and credentials
                // chosen above. The address from the second resolution is not used after the
                // check.
                viapi.IPAddr = sIPAddr;
                viapi.Port = (ushort)iPort;
                viapi.UserName = sName;
                viapi.Password = sPasswd;
                // Server calls time out after 3 seconds so a dead server does not hold the worker
                // thread long.
                viapi.HttpTimeout = 3;//NG処理を受けて、アプリ側3秒ぐらいが適切と思いますので
                viapi.Open ( );
            }

            // For a reused client the setup block above is skipped. It keeps its existing
            // connection, and only the uCameraID just looked up is new.
            if ( !viapi.IsOpened ( ) )
            {
                viapi.Dispose ( );
                viapi = null;
                return;
            }

            // The client is closed before the UI update, so no connection stays open while the
            // dispatcher call blocks.
            ArrayList presets = viapi.PresetGet ( uCameraID );
            viapi.Close ( );
            viapi.Dispose ( );
            viapi = null;
            // The result is reported with cam.CameraNo, and SetVIPresetComboBox drops it if the
            // user has since moved to another camera number.
            this.SetVIPresetComboBox ( cam.CameraNo, presets );
        }
        /// <summary>
        /// ASR用プリセット登録メソッド
        /// </summary>
        /// <param name="cam">対象カメラ</param>
        private void VIPresetRegist ( object cam )
        {
            // Thread entry point; any parameter that is not a CamListItem is ignored.
            if ( cam is CamListItem )
            {
                this.VIPresetRegist ( ( CamListItem ) cam );
            }
        }
        /// <summary>
        /// Registers _viPresetName under the preset ID in _presetNumber on the recording server,
        /// then re-reads the list. It runs on a worker thread started by the register button and
        /// reads those two fields as they are at run time.
        /// </summary>
        private void VIPresetRegist ( CamListItem cam )
        {
            // Register always builds a fresh client and resolves the camera's host once before
            // opening.
            LibVIAPILight viapi = new LibVIAPILight ( );
            this.SetVIRegValue ( viapi );

            // 名前解決できない場合は処理を抜ける
            bool ret;
            string isToUserIpAddress = "";
            ClsResolveHostName objClsResolveHostName = new ClsResolveHostName();
            // ホスト名解決を行わない場合のみ、DNSで名前解決
            ret = objClsResolveHostName.ResolveHostName(cam.IPA, TIMER_RESOLVEHOST_VAL, ref isToUserIpAddress);
            objClsResolveHostName = null;
            if ( !ret )
            {
                viapi.Dispose ( );
                viapi = null;
                return;
            }

            uint uCameraID = 0u;
            string sIPAddr = isToUserIpAddress;
            int iPort = 4011;
            Int32.TryParse ( cam.Port, out iPort );
            string sName = cam.Username;
            string sPasswd = cam.Password;
            int chnl = int.Parse ( cam.Chnl );
            // The camera's own port is matched against MainPort and BackupPort in the history
            // table, together with the resolved address.
            ret = RecRdd_GetVISVRInfo ( isToUserIpAddress, iPort, chnl, ref uCameraID, ref sIPAddr, ref iPort, ref sName, ref sPasswd );
            if ( !ret )
            {
                if ( viapi.IsOpened ( ) )
                {
                    viapi.Close ( );
                }
                viapi.Dispose ( );
                viapi = null;
                return;
            }


            // The connection values come from the matching history row, or, with no match, from
            // the resolved camera address with the camera's own port and credentials.
            viapi.IPAddr = sIPAddr;
            viapi.Port = ( ushort ) iPort;
            viapi.UserName = sName;
            viapi.Password = sPasswd;
            viapi.HttpTimeout = 3;//NG処理を受けて、アプリ側3秒ぐらいが適切と思いますので
            viapi.Open ( );
            if ( !viapi.IsOpened ( ) )
            {
                viapi.Dispose ( );
                viapi = null;
                return;
            }

            // A camera ID of 0 means none was found. Nothing is sent, and the combos stay cleared,
            // since the button handler emptied them before starting this thread.
            if ( uCameraID <= 0 )
            {
                Trace.WriteLine("[ERROR] ASC970から情報取得できていない");
                uCameraID = uint.MaxValue;
                viapi.Close ( );
                viapi.Dispose ( );
                viapi = null;
                return;
            }


            uint presetid = 0u;
            // A name not yet in the list has _presetNumber "1" (set in the button handler), and a
            // non-numeric value falls back to 1 as well.
            if ( !uint.TryParse ( this._presetNumber, out presetid ) )
            {
                presetid = 1;
            }

            ClsOutputCtrLog Log = new ClsOutputCtrLog();
            Log.OutputLog("[Call][Cpanel]VIPresetRegist cam[" + cam.CameraNo.ToString() +
                                                        "]" + "[PresetName:" + _viPresetName +
                                                        "][PresetNo:]" + presetid.ToString() + "]",
                                                        LogLevel.DEBUG);
            Log = null;

            viapi.PresetReg ( uCameraID, presetid, this._viPresetName );

            // Waits FORCE_SLEEP_GETPRESETLIST (1000 ms) before re-reading, so the list fetched
            // next should already hold the change; then the open client is reused.
            Thread.Sleep ( FORCE_SLEEP_GETPRESETLIST );
            // The still-open client is passed on, so GetVIPresetList skips resolution and Open and
            // then closes and disposes it.
            this.GetVIPresetList ( cam, viapi );
        }
        /// <summary>
        /// ASR用プリセット削除メソッド
        /// </summary>
        /// <param name="cam">対象カメラ</param>
        private void VIPresetDelete ( object cam )
        {
            if ( cam is CamListItem )
            {
                this.VIPresetDelete ( ( CamListItem ) cam );
            }
        }
        /// <summary>
        /// Deletes the preset on the recording server by ID and original untrimmed name, then
        /// re-reads the list. It does nothing if the name no longer matches an entry.
        /// </summary>
        private void VIPresetDelete ( CamListItem cam )
        {
            // Delete follows the same resolve, look-up and open sequence as register before it
            // sends anything.
            LibVIAPILight viapi = new LibVIAPILight ( );
            this.SetVIRegValue ( viapi );

            // 名前解決できない場合は処理を抜ける
            bool ret;
            string isToUserIpAddress = "";
            ClsResolveHostName objClsResolveHostName = new ClsResolveHostName();
            // ホスト名解決を行わない場合のみ、DNSで名前解決
            ret = objClsResolveHostName.ResolveHostName(cam.IPA, TIMER_RESOLVEHOST_VAL, ref isToUserIpAddress);
            objClsResolveHostName = null;

            // 変換不可なIPアドレスの場合は、
            if ( !ret )
            {
                viapi.Dispose ( );
                viapi = null;
                return;
            }

            uint uCameraID = 0u;
            string sIPAddr = isToUserIpAddress;
            int iPort = 4011;
            Int32.TryParse ( cam.Port, out iPort );
            string sName = cam.Username;
            string sPasswd = cam.Password;
            int chnl = int.Parse ( cam.Chnl );
            ret = RecRdd_GetVISVRInfo ( isToUserIpAddress, iPort, chnl, ref uCameraID, ref sIPAddr, ref iPort, ref sName, ref sPasswd );
            if ( !ret )
            {
                if ( viapi.IsOpened ( ) )
                {
                    viapi.Close ( );
                }
                viapi.Dispose ( );
                viapi = null;
                return;
            }


            viapi.IPAddr = sIPAddr;
            viapi.Port = ( ushort ) iPort;
            viapi.UserName = sName;
            viapi.Password = sPasswd;
            viapi.HttpTimeout = 3;//NG処理を受けて、アプリ側3秒ぐらいが適切と思いますので
            viapi.Open ( );
            if ( !viapi.IsOpened ( ) )
            {
                viapi.Dispose ( );
                viapi = null;
                return;
            }

            if ( uCameraID <= 0 )
            {
                Trace.WriteLine("[ERROR] ASC970から情報取得できていない");
                uCameraID = uint.MaxValue;
                viapi.Close ( );
                viapi.Dispose ( );
                viapi = null;
                return;
            }


            uint presetid = 0u;
            // Unlike register, delete has no fallback ID. A non-numeric _presetNumber aborts
            // without sending.
            if ( !uint.TryParse ( this._presetNumber, out presetid ) )
            {
                viapi.Close ( );
                viapi.Dispose ( );
                viapi = null;
                return;
            }

            ClsOutputCtrLog Log = new ClsOutputCtrLog();
            Log.OutputLog("[Call][Cpanel]VIPresetDelete cam[" + cam.CameraNo.ToString() +
                                                        "]" + "[PresetName:" + _viPresetName +
                                                        "][PresetNo:]" + presetid.ToString() + "]",
                                                        LogLevel.DEBUG);
            Log = null;
            
            // The untrimmed server name is sent so the delete targets the entry exactly as the
            // server stores it.
            viapi.PresetDel ( uCameraID, presetid, this._viPresetNameOriginal );

            Thread.Sleep ( FORCE_SLEEP_GETPRESETLIST );
            // As after register, the open client is reused for the list re-read and closed there.
            this.GetVIPresetList ( cam, viapi );
        }

        #endregion

        #region 明るさリセットボタンのダブルクリック防止
        /// <summary>
        /// Fires once, 2000 ms after a hold starts, and re-allows new holds. It is a Windows Forms
        /// timer, so Tick needs a running message loop on the creating thread.
        /// </summary>
        private void m_ClickTimer_Tick ( object sender, EventArgs e )
        {
            // Stopping the timer here makes it fire only once per hold; the next accepted press
            // restarts it.
            m_ClickTimer.Stop ( );
            _isClick = true;
        }
        #endregion

        private void btnWiper_On_Click ( object sender, RoutedEventArgs e )
        {
            // The wiper uses control type 1: true switches it on and false switches it off.
            if ( AuxButtonEvent != null )
            {
                AuxButtonEvent ( sender, new CameraRcvrCtlElemEventArg ( ) { ControlType = 1, ControlCode = true } );
            }
            // 操作ログ出力
            try
            {
                CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_WiperOn,
                                                                                        this.GetSelectedCameraID ( ), false );
            }
            catch
            {
            }
        }

        private void btnWiper_Off_Click ( object sender, RoutedEventArgs e )
        {
            if ( AuxButtonEvent != null )
            {
                AuxButtonEvent ( sender, new CameraRcvrCtlElemEventArg ( ) { ControlType = 1, ControlCode = false } );
            }
            // 操作ログ出力
            try
            {
                CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_WiperOn,
                                                                                        this.GetSelectedCameraID ( ), false );
            }
            catch
            {
            }
        }

        private void btnDefroster_On_Click ( object sender, RoutedEventArgs e )
        {
            // The defroster uses control type 5, with true for on and false for off.
            if ( AuxButtonEvent != null )
            {
                AuxButtonEvent ( sender, new CameraRcvrCtlElemEventArg ( ) { ControlType = 5, ControlCode = true } );
            }
            // 操作ログ出力
            try
            {
                CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_DefrosterOn,
                                                                                        this.GetSelectedCameraID ( ), false );
            }
            catch
            {
            }
        }

        private void btnDefroster_Off_Click ( object sender, RoutedEventArgs e )
        {
            if ( AuxButtonEvent != null )
            {
                AuxButtonEvent ( sender, new CameraRcvrCtlElemEventArg ( ) { ControlType = 5, ControlCode = false } );
            }
            // 操作ログ出力
            try
            {
                CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_DefrosterOn,
                                                                                        this.GetSelectedCameraID ( ), false );
            }
            catch
            {
            }
        }

        private void btnBW_On_Click(object sender, RoutedEventArgs e)
        {
            // Black-and-white uses control type 6, with true for on and false for off.
            if (AuxButtonEvent != null)
            {
                AuxButtonEvent(sender, new CameraRcvrCtlElemEventArg() { ControlType = 6, ControlCode = true });
            }
            // 操作ログ出力
            try
            {
                CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write(CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_BWOn,
                                                                                        this.GetSelectedCameraID(), false);
            }
            catch
            {
            }
        }

        private void btnBW_Off_Click(object sender, RoutedEventArgs e)
        {
            if (AuxButtonEvent != null)
            {
                AuxButtonEvent(sender, new CameraRcvrCtlElemEventArg() { ControlType = 6, ControlCode = false });
            }
            // 操作ログ出力
            try
            {
                CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write(CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_BWOn,
                                                                                        this.GetSelectedCameraID(), false);
            }
            catch
            {
            }
        }

        private void btnBW_Auto1_Click(object sender, RoutedEventArgs e)
        {
            // Both black-and-white auto buttons share control type 25 and differ only in
            // ControlCode: Auto1 sends false and Auto2 sends true.
            if (AuxButtonEvent != null)
            {
                AuxButtonEvent(sender, new CameraRcvrCtlElemEventArg() { ControlType = 25, ControlCode = false });
            }
            // 操作ログ出力
            try
            {
                CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write(CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_SubCam1,
                                                                                        this.GetSelectedCameraID(), false);
            }
            catch
            {
            }
        }

        private void btnBW_Auto2_Click(object sender, RoutedEventArgs e)
        {
            if (AuxButtonEvent != null)
            {
                AuxButtonEvent(sender, new CameraRcvrCtlElemEventArg() { ControlType = 25, ControlCode = true });
            }
            // 操作ログ出力
            try
            {
                CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write(CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_SubCam2,
                                                                                        this.GetSelectedCameraID(), false);
            }
            catch
            {
            }
        }

        /// <summary>
        /// フォグ補正Offボタンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnFogComp_Off_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // On and Off both send the current bound level with their command code. A
                // conversion failure is caught and traced, and the log entry is still written.
                if (this.FogCompEvent != null)
                {
                    this.FogCompEvent(sender, new CameraCtlFogCompEventArg() { Control = (Int16)Consts.FOGCOMP_CONTROL.FOGCOMP_OFF, Level = Convert.ToInt16(this.NotifyPropertyChangedCameraControlPanel.FogCompLevel)});
                }
            }
            catch ( Exception ex )
            {
                Trace.WriteLine("ASM970.control.GUI.CPanel.CameraControlPanel.btnFogComp_On_Click [" + ex.ToString() + "]");
            }

            // 操作ログ出力
            try
            {
                CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write(CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_FogCompOff,
                                                                                        this.GetSelectedCameraID(), false);
            }
            catch
            {
            }
        }
        /// <summary>
        /// フォグ補正Onボタンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnFogComp_On_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.FogCompEvent != null)
                {
                    // On sends the same level as Off, with FOGCOMP_ON as the command code.
                    this.FogCompEvent(sender, new CameraCtlFogCompEventArg() { Control = (Int16)Consts.FOGCOMP_CONTROL.FOGCOMP_ON, Level = Convert.ToInt16(this.NotifyPropertyChangedCameraControlPanel.FogCompLevel) });
                }
            }
            catch ( Exception ex )
            {
                Trace.WriteLine("ASM970.control.GUI.CPanel.CameraControlPanel.btnFogComp_On_Click [" + ex.ToString() + "]");
            }

            // 操作ログ出力
            try
            {
                CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write(CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_FogCompOn,
                                                                                        this.GetSelectedCameraID(), false);
            }
            catch
            {
            }
        }
        /// <summary>
        /// フォグ補正リセットボタンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnFogComp_Reset_Click(object sender, RoutedEventArgs e)
        {
            // Notification is turned off around the level reset so only the RESET command is sent,
            // not a level-change command as well.
            _enableNotifyFogCompFlg = false;
            NotifyPropertyChangedCameraControlPanel.FogCompLevelReset();
            _enableNotifyFogCompFlg = true;
            try
            {
                if (this.FogCompEvent != null)
                {
                    this.FogCompEvent(sender, new CameraCtlFogCompEventArg() { Control = (Int16)Consts.FOGCOMP_CONTROL.FOGCOMP_RESET, Level = (Int16)Consts.VAL_NUMBER.NUM_0 });
                }
            }
            catch ( Exception ex )
            {
                Trace.WriteLine("ASM970.control.GUI.CPanel.CameraControlPanel.btnFogComp_On_Click [" + ex.ToString() + "]");
            }

            // 操作ログ出力
            try
            {
                CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write(CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_FogCompReset,
                                                                                        this.GetSelectedCameraID(), false);
            }
            catch
            {
            }
        }
        /// <summary>
        /// フォグ補正Slider変化開始時イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sliderFogComp_ThumbDragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            // A drag changes the bound level many times. With the flag off those steps send
            // nothing, and drag-completed sends the final value once.
            _enableNotifyFogCompFlg = false;
        }
        /// <summary>
        /// フォグ補正Slider変化完了時イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sliderFogComp_ThumbDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            _enableNotifyFogCompFlg = true;
            try
            {
                if (this.FogCompEvent != null)
                {
                    // FOGCOMP_DEFAULT is the control code used for plain level sends, here, after
                    // repeat-button presses and in the PropertyChanged handler.
                    this.FogCompEvent(sender, new CameraCtlFogCompEventArg() { Control = (Int16)Consts.FOGCOMP_CONTROL.FOGCOMP_DEFAULT, Level = Convert.ToInt16(this.NotifyPropertyChangedCameraControlPanel.FogCompLevel) });
                }
            }
            catch ( Exception ex )
            {
                Trace.WriteLine("ASM970.control.GUI.CPanel.CameraControlPanel.sliderFogComp_ThumbDragCompleted [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// フォグ補正BackDecrease開始時イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RepeatButtonFogCompDecrease_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // While the repeat button is held, each step changes the level without sending. The
            // mouse-up handler then sends the final level once.
            _enableNotifyFogCompFlg = false;
        }
        /// <summary>
        /// フォグ補正BackDecrease完了時イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RepeatButtonFogCompDecrease_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _enableNotifyFogCompFlg = true;
            try
            {
                if (this.FogCompEvent != null)
                {
                    // On release, the level reached after all repeat steps is sent once with
                    // FOGCOMP_DEFAULT.
                    this.FogCompEvent(sender, new CameraCtlFogCompEventArg() { Control = (Int16)Consts.FOGCOMP_CONTROL.FOGCOMP_DEFAULT, Level = Convert.ToInt16(this.NotifyPropertyChangedCameraControlPanel.FogCompLevel) });
                }
            }
            catch ( Exception ex )
            {
                Trace.WriteLine("ASM970.control.GUI.CPanel.CameraControlPanel.sliderFogComp_ThumbDragCompleted [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// フォグ補正BackIncrease開始時イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RepeatButtonFogCompIncrease_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _enableNotifyFogCompFlg = false;
        }
        /// <summary>
        /// フォグ補正BackIncrease完了時イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RepeatButtonFogCompIncrease_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _enableNotifyFogCompFlg = true;
            try
            {
                if (this.FogCompEvent != null)
                {
                    this.FogCompEvent(sender, new CameraCtlFogCompEventArg() { Control = (Int16)Consts.FOGCOMP_CONTROL.FOGCOMP_DEFAULT, Level = Convert.ToInt16(this.NotifyPropertyChangedCameraControlPanel.FogCompLevel) });
                }
            }
            catch ( Exception ex )
            {
                Trace.WriteLine("ASM970.control.GUI.CPanel.CameraControlPanel.sliderFogComp_ThumbDragCompleted [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// フォグ補正NotifyPropertyチェンジイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NotifyPropertyChangedCameraControlPanel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only FogCompLevel changes are acted on; changes to any other property name are
            // ignored.
            if (e.PropertyName.Equals("FogCompLevel"))
            {
                try
                {
                    // Level changes from the binding are sent only when no drag or repeat press is
                    // in progress. The operation log entry is written for every change either way.
                    if (_enableNotifyFogCompFlg)
                    {
                        if (this.FogCompEvent != null)
                        {
                            this.FogCompEvent(sender, new CameraCtlFogCompEventArg() { Control = (Int16)Consts.FOGCOMP_CONTROL.FOGCOMP_DEFAULT, Level = Convert.ToInt16(this.NotifyPropertyChangedCameraControlPanel.FogCompLevel) });
                        }
                    }
                }
                catch ( Exception ex )
                {
                    Trace.WriteLine("ASM970.control.GUI.CPanel.CameraControlPanel.NotifyPropertyChangedCameraControlPanel_PropertyChanged [" + ex.ToString() + "]");
                }
                try
                {
                    CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write(CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_FogCompLevelChange,
                                                                                            this.GetSelectedCameraID(), false);
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// メニューON
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMenu_On_Click(object sender, RoutedEventArgs e)
        {
            if (this.onCameraMenuEvent != null)
            {
                // Each menu button sends one CAMERAMENUCONTROL code through onCameraMenuEvent,
                // with no operation log and no repeat.
                this.onCameraMenuEvent(sender, new CameraMenuCtlElemEventArg() { MenuCode = (Int16)Consts.CAMERAMENUCONTROL.CAMERAMENUPLUSE });
            }
        }
        /// <summary>
        /// メニューOFF
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMenu_Off_Click(object sender, RoutedEventArgs e)
        {
            if (this.onCameraMenuEvent != null)
            {
                this.onCameraMenuEvent(sender, new CameraMenuCtlElemEventArg() { MenuCode = (Int16)Consts.CAMERAMENUCONTROL.CAMERAMENUMINUS });
            }        
        }
		/// <summary>
        /// メニューアップ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMenu_Up_Click(object sender, RoutedEventArgs e)
        {
            if ( this.onCameraMenuEvent != null )
            {
                this.onCameraMenuEvent(sender, new CameraMenuCtlElemEventArg() { MenuCode = (Int16)Consts.CAMERAMENUCONTROL.CAMERAMENUUP });
            }
        }
        /// <summary>
        /// メニューダウン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMenu_Down_Click(object sender, RoutedEventArgs e)
        {
            if ( this.onCameraMenuEvent != null )
            {
                this.onCameraMenuEvent(sender, new CameraMenuCtlElemEventArg() { MenuCode = (Int16)Consts.CAMERAMENUCONTROL.CAMERAMENUDOWN });
            }
        }
        /// <summary>
        /// メニューレフト
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMenu_Left_Click(object sender, RoutedEventArgs e)
        {
            if ( this.onCameraMenuEvent != null )
            {
                this.onCameraMenuEvent(sender, new CameraMenuCtlElemEventArg() { MenuCode = (Int16)Consts.CAMERAMENUCONTROL.CAMERAMENULEFT });
            }
        }
		/// <summary>
        /// メニューライト
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMenu_Right_Click(object sender, RoutedEventArgs e)
        {
            if ( this.onCameraMenuEvent != null )
            {
                this.onCameraMenuEvent(sender, new CameraMenuCtlElemEventArg() { MenuCode = (Int16)Consts.CAMERAMENUCONTROL.CAMERAMENURIGHT });
            }
            
        }
        /// <summary>
        /// 決定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMenu_Set_Click(object sender, RoutedEventArgs e)
        {
            if ( this.onCameraMenuEvent != null )
            {
                this.onCameraMenuEvent(sender, new CameraMenuCtlElemEventArg() { MenuCode = (Int16)Consts.CAMERAMENUCONTROL.CAMERAMENUENTER });
            }
        }
        /// <summary>
        /// メニュー抜け
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMenu_Esc_Click(object sender, RoutedEventArgs e)
        {
            if ( this.onCameraMenuEvent != null )
            {
                this.onCameraMenuEvent(sender, new CameraMenuCtlElemEventArg() { MenuCode = (Int16)Consts.CAMERAMENUCONTROL.CAMERAMENUESCAPE });
            }
        }
        /// <summary>
        /// メニュー設定値リセット
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMenu_Reset_Click(object sender, RoutedEventArgs e)
        {
            if ( this.onCameraMenuEvent != null )
            {
                this.onCameraMenuEvent(sender, new CameraMenuCtlElemEventArg() { MenuCode = (Int16)Consts.CAMERAMENUCONTROL.CAMERAMENURESET });
            }
        }
        /// <summary>
        /// メニュー全初期化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMenu_AllReset_Click(object sender, RoutedEventArgs e)
        {
            if ( this.onCameraMenuEvent != null )
            {
                this.onCameraMenuEvent(sender, new CameraMenuCtlElemEventArg() { MenuCode = (Int16)Consts.CAMERAMENUCONTROL.CAMERAMENUINIT });
            }
        }

        #region IDisposable メンバ

        /// <summary>
        /// Releases the debounce timer after unhooking its handler, then disposes the pad. It runs
        /// only on explicit Dispose; there is no finalizer path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // リソースの解放
                if ( this.m_ClickTimer != null )
                {
                    // Removing the handler with a new delegate works because delegates compare
                    // equal when target and method match.
                    this.m_ClickTimer.Tick -= new EventHandler( this.m_ClickTimer_Tick );
                    this.m_ClickTimer.Dispose ( );
                    this.m_ClickTimer = null;
                }
                
                // パッド操作のDispose
                this.cPad.Dispose ( );
            }
        }

        public void Dispose()
        {
            Dispose ( true );
            GC.SuppressFinalize ( this );
        }
	    #endregion

        /// <summary>
        /// PBメニューボタンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PBMenu_Click(object sender, RoutedEventArgs e)
        {
            if (this.onPBMenu != null)
            {
                // The sender passed on is this panel, not the button that was clicked.
                this.onPBMenu(this, e);
            }
        }
        /// <summary>
        /// 自動バックフォーカスボタンを押下したタイミングで
        /// _backFocusイベントを送信
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAutoBackFocus_Click ( object sender, RoutedEventArgs e )
        {
            // バックフォーカスの操作処理を送付
            if ( this.BackFocusEvent != null )
            {
                // The log entry is written even when no listener is attached, unlike the reset
                // button, which logs only when one is.
                this.BackFocusEvent ( sender, new CameraBackFocusCtlElemEventArg ( ) { ControlType = ( Int16 ) Consts.BACKFOCUSCONTROL.MODE, ControlCode = ( Int16 ) Consts.BACKFOCUS_MODE.AUTO } );
            }
            // 操作ログ出力
            try
            {
                CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_BFAuto,
                                                                                        this.GetSelectedCameraID ( ), false );
            }
            catch
            {
            }
        }
        /// <summary>
        /// 調整方法ボタンを押下したタイミングで
        /// _backFocusイベントを送信
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAdjustingMethod_Click ( object sender, RoutedEventArgs e )
        {
            // The combo index is 0-based and the control code is 1-based, so 調整方法1 sends 1.
            Int16 controlCode = ( Int16 ) ( comboBoxBackFocusAdjestMethod.SelectedIndex + 1 );
            // バックフォーカスの操作処理を送付
            if ( this.BackFocusEvent != null )
            {
                // With nothing selected, SelectedIndex is -1, so the control code sent is 0.
                this.BackFocusEvent ( sender, new CameraBackFocusCtlElemEventArg ( ) { ControlType = ( Int16 ) Consts.BACKFOCUSCONTROL.ADJUSTINGTYPE, ControlCode = controlCode } );
            }
            // 操作ログ出力
            try
            {
                CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_BFSelect,
                                                                                        this.GetSelectedCameraID ( ), false );
            }
            catch
            {
            }
        }

        /// <summary>
        /// バックフォーカスリセットボタンを押下したタイミングで
        /// _backFocusイベントを送信
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnBackFocusReset_Click(object sender, RoutedEventArgs e)
        {
            // バックフォーカスの操作処理を送付
            if (this.BackFocusEvent != null)
            {
                // 操作ログ出力
                try
                {
                    CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write(CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_BFReset,
                                                                                            this.GetSelectedCameraID(), false);
                }
                catch
                {
                }
                // Reset sends the ADJUSTING control with the STOP code; there is no separate reset
                // code.
                this.BackFocusEvent(sender, new CameraBackFocusCtlElemEventArg() { ControlType = (Int16)Consts.BACKFOCUSCONTROL.ADJUSTING, ControlCode = (Int16)Consts.BACKFOCUS_ADJUSTING.STOP });
            }
        }

        /// <summary>
        /// 「Far」が押下されたタイミングで
        /// _backFocusイベントを送信
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void labelBackFocusFar_MouseLeftButtonDown ( object sender, MouseButtonEventArgs e )
        {
            // Far and Near differ only in the control code. Both send ADJUSTING and repeat every
            // 100 ms until up or leave.
            _threadBackFocusStop = false;
            _senderBackFocus = sender;
            _controlType = ( Int16 ) Consts.BACKFOCUSCONTROL.ADJUSTING;
            _controlCode = ( Int16 ) Consts.BACKFOCUS_ADJUSTING.FAR;
            // Back focus holds use their own stop flag. _isClick still applies, so a second press
            // within 2000 ms of any hold is ignored.
            _mouseLeftButtonClickFlg = false;

            this.CameraBackFocusCtlElemSenderThread ( );
        }
        /// <summary>
        /// 「Near」が押下されたタイミングで
        /// _backFocusイベントを送信
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void labelBackFocusNear_MouseLeftButtonDown ( object sender, MouseButtonEventArgs e )
        {
            _threadBackFocusStop = false;
            _senderBackFocus = sender;
            _controlType = ( Int16 ) Consts.BACKFOCUSCONTROL.ADJUSTING;
            _controlCode = ( Int16 ) Consts.BACKFOCUS_ADJUSTING.NEAR;
            _mouseLeftButtonClickFlg = false;

            this.CameraBackFocusCtlElemSenderThread ( );
        }
        /// <summary>
        /// アップでボタンが離されたとき処理停止
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BackFocus_MouseLeftButtonUp ( object sender, MouseButtonEventArgs e )
        {
            // Unlike the focus/zoom/iris stop, nothing is sent on release; the 100 ms loop exits
            // at its next check.
            _threadBackFocusStop = true;
            _controlType = 0;
            _controlCode = 0;
        }
        /// <summary>
        /// リーブしたときに処理停止
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BackFocus_MouseLeave ( object sender, MouseEventArgs e )
        {
            // Leave stops the loop every time, with no pressed-flag check like the focus/zoom/iris
            // leave handler has.
            _threadBackFocusStop = true;
            _controlType = 0;
            _controlCode = 0;
        }

        /// <summary>
        /// バックフォーカス操作のためのイベントを送付
        /// </summary>
        private void CameraBackFocusCtlElemSend ( )
        {
            // Resends the back-focus command every 100 ms until mouse up or leave sets
            // _threadBackFocusStop and zeroes type and code.
            while ( !_threadBackFocusStop )
            {
                if ( this.BackFocusEvent != null )
                {
                    this.BackFocusEvent ( _senderBackFocus, new CameraBackFocusCtlElemEventArg ( ) { ControlType = _controlType, ControlCode = _controlCode } );
                    // At 100 ms the loop sends about ten commands a second while held, far more
                    // often than the 2-second focus/zoom/iris repeat.
                    System.Threading.Thread.Sleep ( 100 );
                }
            }
        }

        /// <summary>
        /// Uses the same press block as CameraCtlElemSenderThread. Here the thread starts before
        /// the log write.
        /// </summary>
        private void CameraBackFocusCtlElemSenderThread ( )
        {
            if ( !_isClick )
            {
                return;
            }
            _isClick = false;
            m_ClickTimer.Interval = 2000;
            m_ClickTimer.Start ( );

            Thread th = new Thread ( new ThreadStart ( this.CameraBackFocusCtlElemSend ) );
            th.Start ( );

            // 操作ログ出力
            try
            {
                CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write ( CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_BFReset,
                                                                                        this.GetSelectedCameraID ( ), false );
            }
            catch
            {
            }

            ClsOutputCtrLog Log = new ClsOutputCtrLog();
            Log.OutputLog("[EVENT_CALL]onCameraCtlElemEvent " +
                                                    " [Focus:" + _focus.ToString ( ) +
                                                    "][Zoom:" + _zoom.ToString ( ) +
                                                    "][iris:" + _iris.ToString ( ) + "]",
                                                    LogLevel.DEBUG);
            Log = null;
        }
        
        /// <summary>
        /// スーパーダイナミックＯＮボタンを押下したタイミングで
        /// 画質設定イベントを送信
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSuperDymanic_On_Click(object sender, RoutedEventArgs e)
        {
            if (this.CameraImageSetupEvent != null)
            {
                // Image setup reuses the back-focus MODE control type, with DYNAMIC_ON or
                // DYNAMIC_OFF as the code.
                this.CameraImageSetupEvent(sender, new CameraBackFocusCtlElemEventArg() { ControlType = (Int16)Consts.BACKFOCUSCONTROL.MODE, ControlCode = (Int16)Consts.CAMERAIMAGESETUP_MODE.DYNAMIC_ON });
            }
            // 操作ログ出力
            try
            {
                CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write(CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_Dynamic_On,
                                                                                        this.GetSelectedCameraID(), false);
            }
            catch
            {
            }
        }

        /// <summary>
        /// スーパーダイナミックＯＦＦボタンを押下したタイミングで
        /// 画質設定イベントを送信
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSuperDymanic_Off_Click(object sender, RoutedEventArgs e)
        {
            if (this.CameraImageSetupEvent != null)
            {
                this.CameraImageSetupEvent(sender, new CameraBackFocusCtlElemEventArg() { ControlType = (Int16)Consts.BACKFOCUSCONTROL.MODE, ControlCode = (Int16)Consts.CAMERAIMAGESETUP_MODE.DYNAMIC_OFF });
            }
            // 操作ログ出力
            try
            {
                CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write(CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_Dynamic_On,
                                                                                        this.GetSelectedCameraID(), false);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 現在表示している情報パネルの情報からカメラIDを返却
        /// </summary>
        /// <returns>カメラID</returns>
        private int GetSelectedCameraID ( )
        {
            // The result is -1 when no info panel is set, the call throws, or the camera number is
            // not positive. With global numbering the unit is folded in as unit*100000+camera; for
            // example, unit 2 camera 15 gives 200015.
            int rCamID = -1;
            try
            {
                short sUnitID = 0;
                int camID = 0;
                m_objInfoPanel.getCameraNumber ( out sUnitID, out camID );
                rCamID = camID;
                if ( rCamID > 0 )
                {
                    // GlobalCamNumbering must be exactly the string "1"; any other value keeps the
                    // plain camera number.
                    if ( m_objInfoPanel.GlobalCamNumbering.Equals ( "1" ) )
                    {
                        // ユニットは 0 からのスタート
                        rCamID = sUnitID * 100000 + rCamID;
                    }
                }
            }
            catch
            {

            }
            return rCamID;
        }

        /// <summary>
        /// 録画バックアップ履歴の設定
        /// </summary>
        /// <param name="dt">履歴データ</param>
        public void SetRecorderHistory ( DataTable dt )
        {
            if ( this.backupHistory != null )
            {
                this.backupHistory = null;
            }
            // The copy separates the panel from later edits to the caller's table.
            // RecRdd_GetVISVRInfo copies it again for each query.
            this.backupHistory = dt.Copy ( );
        }
        /// <summary>
        /// VISVR情報取得メソッド
        /// </summary>
        /// <param name="strIPA">対象IPアドレス</param>
        /// <param name="iPort">対象ポート</param>
        /// <param name="channel">チャンネル</param>
        /// <param name="viCameraID">対象VISVRのカメラID</param>
        /// <param name="curRecIPA">録画時に利用するIPアドレス(録画バックアップを考慮)</param>
        /// <param name="curRecPort">録画時に利用するポート(録画バックアップを考慮)</param>
        /// <param name="curUserName">録画時に利用するユーザ名(録画バックアップを考慮)</param>
        /// <param name="curPass">録画時に利用するパスワード(録画バックアップを考慮)</param>
        /// <returns>true:カメラID取得成功</returns>
        public bool RecRdd_GetVISVRInfo(
            string strIPA, int iPort, int channel, ref uint viCameraID, ref string curRecIPA, ref int curRecPort, ref string curUserName, ref string curPass )
        {
            bool ret = false;

            // カメラのIPAとカメラIDを設定し、キーを設定
            string searchIpa = strIPA;
            // searchIpa defaults to the caller's address. With no matching history row, the camera
            // ID is looked up by that address and all ref values return unchanged.
            Int16 recType = 0;

            // Without a history table the method returns false before the camera ID lookup. So
            // SetRecorderHistory must have been called before any preset list, register or delete
            // can work.
            if ( this.backupHistory == null )
            {
                return ret;
            }

            // The query runs on a copy, so a SetRecorderHistory call on the UI thread cannot swap
            // the table out from under this worker thread mid-query.
            DataTable bu = this.backupHistory.Copy ( );
            try
            {
                // (カメラIPA) AND (カメラチャネル) AND (現在日時 >= 期間情報スタート時刻) AND (現在日時) <= 期間情報のエンド時刻 を条件として検索し、
                // いればバックアップか録画かを判定する
                if ( bu.Rows.Count > 0 )
                {
                    // 日付関連
                    long now = 0;
                    // A fixed-width yyyyMMddHHmmss string read as a long sorts in time order. That
                    // lets StartTime/EndTime be compared as plain numbers, provided the table
                    // stores them in the same UTC 14-digit form.
                    string nowTime = System.DateTime.UtcNow.ToString ( "yyyyMMddHHmmss" );
                    if ( !long.TryParse ( nowTime, out now ) )
                    {
                        return ret;
                    }

                    // 録画バックアップ履歴から検索開始
                    System.Data.DataRow[] backupRows;
                    string selectStr;

                    // 検索条件に埋め込むIPアドレスの引用符をエスケープ
                    string escapedIPA = ( strIPA ?? string.Empty ).Replace ( "'", "''" );

                    // 録画バックアップ履歴に合致する時間を探す
                    selectStr = "" +
                        "( " +
						"( " +
                        "( (MainIPA = '" + escapedIPA + "' ) " + "AND ( MainPort = '" + iPort.ToString() + "' ) )" +
                        " OR " +
						"( (BackupIPA = '" + escapedIPA + "' ) " + "AND ( BackupPort = '" + iPort.ToString() + "' ) )" +
                        " )" +
                        " AND " +
						"( " +
						"(StartTime <= " + now.ToString() + ") AND (EndTime >= " + now.ToString() + ") " +
						" )" +
						" )";

					// The filter keeps rows where either the main or the backup address and port
					// equal the caller's and whose StartTime–EndTime range covers now. The port is
					// written into the filter as a quoted literal.
					backupRows = bu.Select ( selectStr );

                    // Only the first matching row is used; the break below ends the loop after one
                    // pass. When periods overlap, row order in the table decides the result.
                    foreach ( System.Data.DataRow rec in backupRows )
                    {
                        // The Int16 unboxing needs RecType to be stored as Int16; any other type
                        // throws and ends in the catch below.
                        recType = ( Int16 ) rec[ "RecType" ];
                        // searchIpa is always the row's MainIPA, even when the backup server is
                        // chosen. The camera ID lookup below is therefore keyed by the main
                        // recorder address.
                        searchIpa = (string)rec[ "MainIPA" ];

                        // Any RecType other than RECORDING selects the backup columns.
                        if ( recType == ( int ) RECORDING_TYPE.RECORDING )
                        {
                            // 映像収録
                            curRecIPA = ( string ) rec[ "MainIPA" ];
                            // These casts need the port columns to be Int16 and the name columns
                            // to be strings. Any other column type throws, and the catch below
                            // turns that into a false return.
                            curRecPort = ( short ) rec[ "MainPort" ];
                            curUserName = ( string ) rec[ "MainUsername" ];
                            curPass = ( string ) rec[ "MainPassword" ];
                        }
                        else
                        {
                            // 映像バックアップ
                            curRecIPA = ( string ) rec[ "BackupIPA" ];
                            curRecPort = ( short ) rec[ "BackupPort" ];
                            curUserName = ( string ) rec[ "BackupUsername" ];
                            curPass = ( string ) rec[ "BackupPassword" ];
                        }
                        break;
                    }
                }

                // 録画バックアップを考慮して取得できたIPAから、カメラIDを取得する。
                string tmpCamID = XMLServerInfo.getVISVRCameraID ( ( Int16 ) channel, searchIpa, this.VISVRCamID );
                // A null or empty ID from the lookup leaves ret false and viCameraID unchanged.
                if ( !string.IsNullOrEmpty ( tmpCamID ) )
                {
                    // Convert.ToUInt32 throws on a non-numeric ID. The catch below logs it and
                    // leaves ret false.
                    viCameraID = System.Convert.ToUInt32 ( tmpCamID );
                    ret = true;
                }
            }
            catch ( Exception ex )
            {
                Trace.WriteLine("RecRdd_GetVISVRInfo:Error"+ex.Message);
            }
            bu = null;

            return ret;
        }
        /// <summary>
        /// レジストリからVI検索結果フィルタ終了時間を取得して設定する
        /// </summary>
        /// <param name="obj">対象オブジェクト</param>
        private void SetVIRegValue ( LibVIAPILight obj )
        {
            if ( obj == null )
            {
                return;
            }

            // レジストリ情報の取得
            ClsRegAccess reg = new ClsRegAccess();
            // Reads the integer registry value VISearchResultFilterEndTime, passing 60 along with
            // the key and value name, and copies it to the client's SearchResultFilterEndTime.
            // Each new client in this class gets it before it is opened.
            int videndtime = reg.getRegData ( "SOFTWARE\\Lorvolin\\ASM970\\Monitor\\Play",
                "VISearchResultFilterEndTime", 60 );
            obj.SearchResultFilterEndTime = videndtime;
        }
    }
}
