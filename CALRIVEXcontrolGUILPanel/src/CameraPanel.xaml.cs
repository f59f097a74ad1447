/*
 * Builds and maintains a WPF tree of cameras and recorders from XML structure lists fetched
 * through XML_INFO, keeping the parsed rows in three DataTables that callers read through public
 * properties. There are two layouts. setXML shows one collapsible CameraUnitGroup per unit and
 * loads only the selected unit's cameras and recorders. setXMLGlobal loads every unit's rows into
 * the same tables and lists groups, cameras and recorders directly in ItemList. Rebulid and
 * RebulidGlobal redraw from the rows already loaded, setCamItemVisibility moves the selection
 * frame, and child clicks and image requests are re-raised as this panel's events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using System.Data;
using System.Collections;
using CALRIVEX.Lib.XML;
using CALRIVEX.Lib.WriteLog;
using CALRIVEX.Lib.Common;
using System.Globalization;

namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// CameraPanel の相互作用ロジック
    /// </summary>
    public partial class CameraPanel : UserControl,IDisposable
    {
        /// <summary>
        /// Relative image path for the home unit's header icon; getUnitData wraps it in a
        /// BitmapImage with UriKind.RelativeOrAbsolute, so it resolves against the application's
        /// base location.
        /// </summary>
        private const string img_path_h = @"..\Resources\screen\asm970_localunit.png";
        /// <summary>
        /// Relative image path used for the header icon of every unit other than the home unit.
        /// </summary>
        private const string img_path_s = @"..\Resources\screen\asm970_satelliteunit.png";

        private const int MAX_CAM_NUM = 2048;
        /// <summary>
        /// Upper bound on the distinct camera group IDs collected per unit in the per-unit layout
        /// and in Rebulid. Once 1024 IDs are gathered the scan stops, so any further group IDs are
        /// left out of the list handed to addGroup. The global loaders do not apply this cap.
        /// </summary>
        private const int MAX_CAM_GROUP_NUM = 1024;
        private const int MAX_CAM_RECORDER_NUM = 64;
        /// <summary>
        /// Label for the bucket of cameras whose CamGroupID is -1, that is, cameras whose XML had
        /// no CamGroupID attribute or an empty one.
        /// </summary>
        private const string STR_NO_GROUP_NAME = "---------";

        /// <summary>
        /// Layout mode given by the caller. 0 groups cameras by CamGroupID and orders them by
        /// LogicalID, 2 groups them and orders them by Title, and 1 lists them flat by LogicalID.
        /// With any other value the per-unit paths load the cameras into the table but add none to
        /// the tree. Rebulid and RebulidGlobal send any value other than 1 down the grouped path.
        /// </summary>
        private int _iCameraTreeType;
        /// <summary>
        /// UNITパネルのマウスボタンをクリックした際に発生する
        /// </summary>
        public event RoutedEventHandler onClickCameraButton;
        /// <summary>
        /// REC空きタイトルボタンをクリック
        /// </summary>
        public event RoutedEventHandler onClickRecTitleButton;
        /// <summary>
        /// UNITパネルのマウスボタンをクリックまたはUNIT名クリックした際に発生する
        /// </summary>
        public event RoutedEventHandler onUnitTitleClicked;
        /// <summary>
        /// Logイベント
        /// </summary>
        public event EventHandler<RecvArg> onNotifyLogMessage;
        /// <summary>
        /// 画像取り込み要求イベント
        /// </summary>        
        public event EventHandler requireGetImage;
        /// <summary>
        /// Web URL通知イベント
        /// </summary>
        public event EventHandler<RecvArg> onNotifyWebURL;

        /// <summary>
        /// Unit ID and item key consulted by clearCamItemVisibility. That method acts only when
        /// both are non-empty and sets both back to null afterwards.
        /// </summary>
        private string c_LeftItem;
        private string c_UnitID;

        /// <summary>
        /// String form of sHomeUnitID, used as the prefix of the home unit's GroupName, so unit 3
        /// gives a name starting with "3_".
        /// </summary>
        private string HomeUnitID;
        /// <summary>
        /// Home unit ID, copied from XML_INFO.UnitID at the start of setXML and setXMLGlobal.
        /// getUnitData and setXMLGlobal stop without building anything when the unit list does not
        /// contain it.
        /// </summary>
        private short sHomeUnitID;
        /// <summary>
        /// Kind of item that carries the selection frame: -1 for none, 0 for a camera, 1 for a
        /// recorder. setCamItemVisibility reads it to decide what must be hidden and writes it
        /// after each change.
        /// </summary>
        private int Now_Select_Type = -1;
        /// <summary>
        /// Unit whose cameras and recorders are loaded in the per-unit layout. It starts as the
        /// home unit and changes only when unit_onTitleClicked loads another unit.
        /// Unit_onToggleClicked, unit_onTitleClicked and Rebulid use it to find the matching
        /// CameraUnitGroup.
        /// </summary>
        private short Now_Select_UnitID;
        private string strHomeUnitName;
        /// <summary>
        /// Camera rows, either for the loaded unit (per-unit layout) or for all units (global
        /// layout). Every reload and unit switch clears it before refilling, so the per-unit layout
        /// never mixes rows of two units.
        /// </summary>
        private DataTable cameraDataTable = new DataTable();
        /// <summary>
        /// Recorder rows, filled by setRecorderTable for one unit or by setRecorderGlobalTable
        /// across all units.
        /// </summary>
        private DataTable RecorderDataTable = new DataTable();
        /// <summary>
        /// Backup recorder rows with the same columns as the recorder table; they are cleared
        /// together with the other two tables on each reload.
        /// </summary>
        private DataTable BackupRecorderDataTable = new DataTable();
        /// <summary>
        /// Lookup from short string keys to device image paths. AddRecorderItem hands it unchanged
        /// to every RecorderItem it builds in the global layout, and several keys share the same
        /// path. Dispose clears it and drops the reference.
        /// </summary>
        private Hashtable hs_dvrImgPath = new Hashtable() 
        {
            {"HD3",@"..\Resources\device\HD300.png"},
            {"HD6",@"..\Resources\device\HD716.png"},
            {"ND2",@"..\Resources\device\ND200.png"},
            {"ND3",@"..\Resources\device\ND300.png"},
            {"ND4",@"..\Resources\device\ND400.png"},
            {"RT4",@"..\Resources\device\RT416.png"},
            {"HD7",@"..\Resources\device\HD716.png"},
            {"NV2",@"..\Resources\device\NV200.png"},
            {"ASR5",@"..\Resources\device\ASR500.png"},
            {"NV3",@"..\Resources\device\NV200.png"},
            {"VideoInsight",@"..\Resources\device\ASR500.png"},
        };

        /// <summary>
        /// Logical ID of the framed camera or recorder, or -1 when nothing is framed. Together with
        /// Now_Select_Type it lets setCamItemVisibility recognise a repeated selection and find the
        /// old frame.
        /// </summary>
        private int Now_Sel_LogicID = -1;
        /// <summary>
        /// Unit ID of the framed recorder. It is set to -1 when a camera is selected, because
        /// cameras are matched by logical ID alone.
        /// </summary>
        private short Now_Sel_UnitID = -1;
       
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CameraPanel()
        {
            // Loads the XAML children, including ItemList, before any code here touches them.
            this.InitializeComponent();

            // With InvariantCulture, string comparisons in this table's sorts, RowFilter and
            // Select expressions do not depend on the machine's regional settings.
            cameraDataTable.Locale = CultureInfo.InvariantCulture;
            // These column names must match the keys written in setCameraDataTable and the names
            // used in the sort and filter strings elsewhere, such as "CamGroupID ASC,Title ASC"
            // and "UnitID = 3 AND LogicalID = 12"; an unknown name in a sort or filter throws at
            // run time.
            cameraDataTable.Columns.Add("UnitID", typeof(Int16));
            cameraDataTable.Columns.Add("UnitName", typeof(string));
            cameraDataTable.Columns.Add("LogicalID", typeof(Int32));
            cameraDataTable.Columns.Add("Model", typeof(string));
            cameraDataTable.Columns.Add("Title", typeof(string));
            // CamGroupID holds -1 for cameras without a group, and the grouping code collects
            // those rows under STR_NO_GROUP_NAME.
            cameraDataTable.Columns.Add("CamGroupID", typeof(Int32));
            cameraDataTable.Columns.Add("CamGroupName", typeof(string));
            cameraDataTable.Columns.Add("IPA", typeof(string));
            // Port falls back to 80 when the XML attribute is missing or empty.
            cameraDataTable.Columns.Add("Port", typeof(Int32));
            cameraDataTable.Columns.Add("Username", typeof(string));
            cameraDataTable.Columns.Add("Password", typeof(string));
        
            cameraDataTable.Columns.Add("EncModel", typeof(string));
            // HlsStatus is filled once per load from XML_INFO.getHlsStsCamFromXML and is later
            // read back by GetHlsStsbyCamLID.
            cameraDataTable.Columns.Add("HlsStatus", typeof(Int32));
            // EncCh falls back to 1 when the XML attribute is missing or empty.
            cameraDataTable.Columns.Add("EncCh", typeof(Int32));

            // The recorder schema matches the camera table without the group and encoder columns,
            // and adds SWType.
            RecorderDataTable.Locale = CultureInfo.InvariantCulture;
            RecorderDataTable.Columns.Add("UnitID", typeof(Int16));
            RecorderDataTable.Columns.Add("UnitName", typeof(string));
            RecorderDataTable.Columns.Add("LogicalID", typeof(Int32));
            RecorderDataTable.Columns.Add("Model", typeof(string));
            RecorderDataTable.Columns.Add("Title", typeof(string));
            RecorderDataTable.Columns.Add("IPA", typeof(string));
            RecorderDataTable.Columns.Add("Port", typeof(Int32));
            RecorderDataTable.Columns.Add("Username", typeof(string));
            RecorderDataTable.Columns.Add("Password", typeof(string));
            RecorderDataTable.Columns.Add("SWType", typeof(Int32));
            RecorderDataTable.Columns.Add("HlsStatus", typeof(Int32));

            // Same columns as RecorderDataTable. The loaders fill LogicalID from the BackupID
            // attribute and always set SWType to 4.
            BackupRecorderDataTable.Columns.Add("UnitID", typeof(Int16));
            BackupRecorderDataTable.Columns.Add("UnitName", typeof(string));
            BackupRecorderDataTable.Columns.Add("LogicalID", typeof(Int32));
            BackupRecorderDataTable.Columns.Add("Model", typeof(string));
            BackupRecorderDataTable.Columns.Add("Title", typeof(string));
            BackupRecorderDataTable.Columns.Add("IPA", typeof(string));
            BackupRecorderDataTable.Columns.Add("Port", typeof(Int32));
            BackupRecorderDataTable.Columns.Add("Username", typeof(string));
            BackupRecorderDataTable.Columns.Add("Password", typeof(string));
            BackupRecorderDataTable.Columns.Add("SWType", typeof(Int32));
            BackupRecorderDataTable.Columns.Add("HlsStatus", typeof(Int32));
        }

        /// <summary>
        /// グローバルカメラテーブル
        /// </summary>
        public DataTable GlobalCamTable
        {
            // Returns the live table rather than a copy, so callers see every later Clear and
            // refill; after Dispose it returns null.
            get { return this.cameraDataTable; }
        }

        /// <summary>
        /// レコーダーテーブル
        /// </summary>
        public DataTable RecTable
        {
            // Live recorder table shared with callers; after Dispose it returns null.
            get { return this.RecorderDataTable; }
        }

        /// <summary>
        /// バックアップレコーダーテーブル
        /// </summary>
        public DataTable BackupRecTable
        {
            // Live backup recorder table, shared with callers.
            get { return this.BackupRecorderDataTable; }
        }

        /// <summary>
        /// 選択中のユニットID
        /// </summary>
        public short NowSelUnitID
        {
            // Unit loaded in the per-unit layout. Handlers of onUnitTitleClicked still see the
            // previous unit here, because unit_onTitleClicked updates the field only after raising
            // that event.
            get { return this.Now_Select_UnitID; }
        }
        
        /// <summary>
        /// XMLサーバー情報
        /// </summary>
        public XMLServerInfo XML_INFO { get; set; }

        /// <summary>
        /// CAMリストを取得します
        /// </summary>
        /// <param name="iCameraTreeType"></param>
        /// <returns></returns>
        public long setXML(int iCameraTreeType)
        {          
            // Logs the call at DEBUG level through onNotifyLogMessage; nothing is logged when no
            // handler is attached.
            if (onNotifyLogMessage != null)
            {
                onNotifyLogMessage(null, new RecvArg("[CALL][CameraPanel] setXML", LogLevel.DEBUG));
            }

            // The selection state is reset before the tree is rebuilt, so the next
            // setCamItemVisibility call treats nothing as framed.
            _iCameraTreeType = iCameraTreeType;
            Now_Sel_LogicID = -1;
            Now_Select_Type = -1;

            // The old tree is removed before the tables are cleared, which also detaches the
            // handlers this class attached to global-layout children.
            AllItemRemove();

            // All three tables are cleared first because the load methods append rows rather than
            // replace them; otherwise rows from an earlier load would reappear in the rebuilt
            // tree.
            if (cameraDataTable.Rows.Count > 0)
            {
                cameraDataTable.Clear();
            }

            if (RecorderDataTable.Rows.Count > 0)
            {
                RecorderDataTable.Clear();
            }

            if (BackupRecorderDataTable.Rows.Count > 0)
            {
                BackupRecorderDataTable.Clear();
            }

            // XML_INFO must be assigned before setXML is called, because the home unit and every
            // structure list below are read from it.
            sHomeUnitID = XML_INFO.UnitID;
            HomeUnitID = XML_INFO.UnitID.ToString();
            // The home unit becomes the loaded unit, so setHomeUnitData fills
            // ItemList.Children[0], which getUnitData fills first with the home header.
            Now_Select_UnitID = sHomeUnitID;

            // getUnitData returns only 0 or -1, and on -1 no header has been added, so ItemList
            // stays empty.
            if (getUnitData() != 0)
            {
                if (onNotifyLogMessage != null)
                {
                    onNotifyLogMessage(null, new RecvArg("[ERROR][CameraPanel] The error occurs by [unitinfo.xml] data acquisition."
                                            , LogLevel.ERROR)); 
                }
                return -1;
            }

            // Camera or recorder failures inside setHomeUnitData are only logged, so setXML still
            // returns 0 in that case.
            setHomeUnitData();

            return 0;
        }

        /// <summary>
        /// Unitデータを取得し、CAMリストを生成します
        /// </summary>
        /// <returns></returns>
        long getUnitData()
        {
            if (onNotifyLogMessage != null)
            {
                onNotifyLogMessage(null, new RecvArg("[CALL][CameraPanel] getUnitData", LogLevel.DEBUG));
            }

            long lErrCode = 0;
            // Requests the unit structure list for the home unit. ErrorCode -1 means the request
            // failed; every other value is treated as success here.
            ResultDat tmpResult = XML_INFO.getStructureList((int)XMLServerInfo.TABLE_TYPE.StructureInfo_Unit, 0, sHomeUnitID);
            if (tmpResult.ErrorCode != -1)
            {
                Dictionary<Int16, String> unit = new Dictionary<Int16, String>();

                // XElement.Parse sits outside any try block, so malformed XmlData throws out of
                // getUnitData and setXML.
                XElement node = XElement.Parse(tmpResult.XmlData);
                IEnumerable<XElement> list = node.Descendants("Unit").Select(n => n);
                foreach (XElement unit_node in list)
                {
                    try
                    {
                        // A Unit element whose UnitID is missing or not a 16-bit number throws on
                        // the cast and is skipped. A missing UnitName becomes null. A repeated
                        // UnitID keeps the name of its last occurrence.
                        unit[((Int16)unit_node.Attribute("UnitID"))] = (string)unit_node.Attribute("UnitName");
                    }
                    catch
                    {
                    }
                }

                // Sorting by unit ID sets the order of the satellite headers. For example, IDs {7,
                // 2, 5} with home unit 5 give the home header 5 first, then 2 and 7.
                SortedDictionary<Int16, String> sdict_unit = new SortedDictionary<short, string>(unit);
                // If the home unit is not in the list, no header is built at all and -1 is
                // returned.
                if (sdict_unit.ContainsKey(this.sHomeUnitID))
                {
                    // The home header is created and added before any satellite, so other methods
                    // can reach it as ItemList.Children[0] right after a load.
                    CameraUnitGroup items = new CameraUnitGroup();
                    items.onTitleClicked += new System.Windows.RoutedEventHandler(unit_onTitleClicked);
                    items.onToggleClicked += new System.Windows.RoutedEventHandler(Unit_onToggleClicked);

                    items.imgarea.BeginInit();
                    items.imgarea.Source = new BitmapImage(new Uri(img_path_h, UriKind.RelativeOrAbsolute));
                    items.imgarea.EndInit();
                    items.imgarea.Visibility = System.Windows.Visibility.Visible;

                    // GroupName combines ID and name; unit 3 named "North" gives "3_North".
                    items.GroupName = HomeUnitID.ToString() + "_" + sdict_unit[this.sHomeUnitID];
                    this.strHomeUnitName = sdict_unit[this.sHomeUnitID];
                    items.UnitName = strHomeUnitName;
                    items.UnitID = this.sHomeUnitID;

                    // Each header receives this panel's customize setting object when it is
                    // created; assigning the property later does not reach headers that already
                    // exist.
                    items.MonitorControlCustomizeSetting = this.MonitorControlCustomizeSetting;
                    
                    ItemList.Children.Add(items);

                    // Satellites follow in ascending unit ID order. They start with no camera or
                    // recorder content until unit_onTitleClicked loads them.
                    foreach (Int16 i in sdict_unit.Keys)
                    {
                        if (i != this.sHomeUnitID)
                        {
                            CameraUnitGroup satellite_items = new CameraUnitGroup();

                            satellite_items.onTitleClicked += new System.Windows.RoutedEventHandler(unit_onTitleClicked);
                            satellite_items.onToggleClicked += new System.Windows.RoutedEventHandler(Unit_onToggleClicked);

                            
                            satellite_items.imgarea.BeginInit();
                            satellite_items.imgarea.Source = new BitmapImage(new Uri(img_path_s, UriKind.RelativeOrAbsolute));
                            satellite_items.imgarea.EndInit();
                            satellite_items.imgarea.Visibility = System.Windows.Visibility.Visible;

                            
                            satellite_items.GroupName = i.ToString() + "_" + sdict_unit[i];
                            satellite_items.UnitName = sdict_unit[i];
                            satellite_items.UnitID = i;
                                
                            satellite_items.MonitorControlCustomizeSetting = this.MonitorControlCustomizeSetting;

                            ItemList.Children.Add(satellite_items);
                        }
                    }
                }
                else
                {
                    tmpResult = null;
                    // The home unit is absent from the list, so the load is reported as a failure.
                    return -1;
                }
            }
            else
            {
                // Only -1 reaches this branch, which is why getUnitData returns nothing but 0 or
                // -1.
                lErrCode = tmpResult.ErrorCode;
            }

            return lErrCode;
        }

        /// <summary>
        /// Expands or collapses a unit header or a camera group. Closing sets the height to the
        /// 25-unit header height; opening adds the content's current ActualHeight, so a 180-high
        /// content gives 25 + 180 = 205.
        /// </summary>
        private void Unit_onToggleClicked(object sender, RoutedEventArgs e)
        {
            if (sender is CameraUnitGroup)
            {
                CameraUnitGroup cug = sender as CameraUnitGroup;
                if (cug.isOpened)
                {
                    cug.Height = 25;
                    cug.isOpened = false;
                }
                else
                {
                    // Uses the current height as the base, so the result assumes the control was
                    // collapsed at 25 when the toggle arrives.
                    cug.Height = cug.Height + cug.stkPanel.ActualHeight;
                    cug.isOpened = true;
                }
            }
            else if (sender is CameraGroup)
            {
                CameraGroup cg = sender as CameraGroup;
                if (cg.isOpened)
                {
                    cg.Height = 25;
                    cg.isOpened = false;
                }
                else
                {
                    cg.Height = cg.Height + cg.stkPanel.ActualHeight;
                    cg.isOpened = true;
                }

                // After a group inside a unit changes height, the loaded unit is resized so that
                // its own height follows. The loop casts every ItemList child to CameraUnitGroup,
                // so this branch expects the per-unit layout.
                CameraUnitGroup selUnit = null;
                foreach (CameraUnitGroup u in ItemList.Children)
                {
                    if (u.UnitID == Now_Select_UnitID)
                    {
                        selUnit = u;
                        break;
                    }
                }
                if (selUnit != null)
                {
                    selUnit.Resize();
                }
            }
        }

        /// <summary>
        /// カメラリストを作成する
        /// </summary>
        private void setHomeUnitData()
        {
            // Cameras load before recorders, and both attach to the home header at
            // ItemList.Children[0].
            setCamGroupHome();
            setRecGroupHome();
        }

        private void setCamGroupHome()
        {
            // Fills cameraDataTable for the home unit. A return of -1 means the structure request
            // failed and is logged below.
            int err = setCameraDataTable(sHomeUnitID, strHomeUnitName);
            if (err != -1)
            {
                if (cameraDataTable.Rows.Count > 0)
                {
                    // Tree types 0 and 2 build a group list and type 1 a flat list. With any other
                    // value the cameras stay in the table but nothing is added to the header.
                    if (_iCameraTreeType == 0 || _iCameraTreeType == 2)
                    {
                        DataView CamDV = cameraDataTable.DefaultView;
                        // The sort is set on the DefaultView before the table is handed to the
                        // header; type 2 replaces the secondary key with Title.
                        CamDV.Sort = "CamGroupID ASC,LogicalID ASC";
                        if (_iCameraTreeType == 2)
                        {
                            CamDV.Sort = "CamGroupID ASC,Title ASC";
                        }

                        List<int> CamGroupIDList = new List<int>();
                        // Group IDs are taken in the table's row order, which follows the XML
                        // rather than the view's sort. Rows with CamGroupID 3, -1, 1, 3 give [3,
                        // -1, 1].
                        foreach (DataRow row in cameraDataTable.Rows)
                        {
                            if (CamGroupIDList.Count >= MAX_CAM_GROUP_NUM)
                            {
                                break;
                            }

                            if (CamGroupIDList.Contains((int)row["CamGroupID"]) == false)
                            {
                                CamGroupIDList.Add((int)row["CamGroupID"]);
                            }
                        }

                        //GroupIDの-1のものは後ろにまわす
                        if (CamGroupIDList.Contains(-1))
                        {
                            // Worked example: [3, -1, 1] becomes [3, 1, -1]. The list holds at
                            // most one -1, because the IDs were de-duplicated above.
                            CamGroupIDList.Remove(-1);
                            CamGroupIDList.Add(-1);
                        }

                        ((CameraUnitGroup)ItemList.Children[0]).onCamItemClicked += new System.Windows.RoutedEventHandler(CameraPanel_onItemClicked);
                        ((CameraUnitGroup)ItemList.Children[0]).RequireGetImage += new EventHandler(CameraPanel_RequireGetImaged);
                        ((CameraUnitGroup)ItemList.Children[0]).addGroup(CamGroupIDList, cameraDataTable, XML_INFO.iPROSetup);
                        ((CameraUnitGroup)ItemList.Children[0]).togBut.Visibility = System.Windows.Visibility.Visible;
                    }
                    else if (_iCameraTreeType == 1)
                    {
                        // Flat mode orders cameras by LogicalID alone and hands them to addItem
                        // instead of addGroup.
                        DataView CamDV = cameraDataTable.DefaultView;
                        CamDV.Sort = "LogicalID ASC";

                        ((CameraUnitGroup)ItemList.Children[0]).onCamItemClicked += new System.Windows.RoutedEventHandler(CameraPanel_onItemClicked);
                        ((CameraUnitGroup)ItemList.Children[0]).RequireGetImage += new EventHandler(CameraPanel_RequireGetImaged);
                        ((CameraUnitGroup)ItemList.Children[0]).addItem(cameraDataTable, XML_INFO.iPROSetup);
                        ((CameraUnitGroup)ItemList.Children[0]).togBut.Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }
            else
            {
                if (onNotifyLogMessage != null)
                {
                    onNotifyLogMessage(null, new RecvArg("[ERROR][CameraPanel] The error occurred by acquiring the XML data.", LogLevel.ERROR));
                }
            }
        }

        /// <summary>
        /// Re-raises a camera click that arrives through a unit header, passing on the sender and
        /// arguments the header supplied. Nothing happens when no handler is attached.
        /// </summary>
        private void CameraPanel_onItemClicked(object sender, RoutedEventArgs e)
        {
            if (onClickCameraButton != null)
            {
                onClickCameraButton(sender, e);
            }
        }

        private void setRecGroupHome()
        {
            // Fills RecorderDataTable for the home unit. Recorders are attached to the header only
            // when at least one row was parsed.
            int err = setRecorderTable(sHomeUnitID, strHomeUnitName);
            if (err != -1)
            {
                if (RecorderDataTable.Rows.Count > 0)
                {
                    DataView RecDV = RecorderDataTable.DefaultView;
                    // Recorders are presented in LogicalID order through the DefaultView handed to
                    // addRecorder.
                    RecDV.Sort = "LogicalID ASC";

                    ((CameraUnitGroup)ItemList.Children[0]).onRecItemClicked += new System.Windows.RoutedEventHandler(CameraPanel_onRecItemClicked);
                    ((CameraUnitGroup)ItemList.Children[0]).addRecorder(RecorderDataTable, XML_INFO.iPROSetup);
                }
            }
            else
            {
                if (onNotifyLogMessage != null)
                {
                    onNotifyLogMessage(null, new RecvArg("[ERROR][CameraPanel] The error occurred by acquiring the XML data.", LogLevel.ERROR));
                }
            }
        }

        /// <summary>
        /// Forwards recorder clicks from a unit header to onClickRecTitleButton unchanged.
        /// </summary>
        private void CameraPanel_onRecItemClicked(object sender, RoutedEventArgs e)
        {
            if (onClickRecTitleButton != null)
            {
                onClickRecTitleButton(sender, e);
            }
        }

        /// <summary>
        /// Appends one row per Camera element of the unit's structure list and returns the
        /// request's ErrorCode. Each row is stamped with the unit ID and name passed in. A camera
        /// whose attributes fail to convert is dropped silently by the catch, so a success code can
        /// come back even when no row was added.
        /// </summary>
        private int setCameraDataTable(Int16 unitID, String unitName)
        {

            // An ErrorCode of -1 leaves the table untouched, and the code is passed back to the
            // caller.
            ResultDat tmpResult = XML_INFO.getStructureList((int)XMLServerInfo.TABLE_TYPE.StructureInfo_Camera, 0, unitID);

            if (tmpResult.ErrorCode != -1)
            {
                // Malformed XmlData throws from XElement.Parse and is not caught in this method.
                XElement node = XElement.Parse(tmpResult.XmlData);
                IEnumerable<XElement> list = node.Descendants("Camera").Select(n => n);
                int hls_status;
                foreach (XElement camera_node in list)
                {
                    try
                    {
                        DataRow row = cameraDataTable.NewRow();

                        row["UnitID"] = unitID;

                        row["UnitName"] = unitName;

                        // The explicit int cast throws when LogicalID is missing or not numeric,
                        // which skips the whole camera.
                        row["LogicalID"] = (int)camera_node.Attribute("LogicalID");

                        row["Model"] = (string)camera_node.Attribute("Model");

                        row["Title"] = (string)camera_node.Attribute("Title");

                        // A missing or empty CamGroupID puts the camera in the -1 bucket with no
                        // group name. A present but non-numeric value throws and drops the camera.
                        if (string.IsNullOrEmpty((string)camera_node.Attribute("CamGroupID")))
                        {
                            row["CamGroupID"] = -1;
                            row["CamGroupName"] = null;
                        }
                        else
                        {
                            row["CamGroupID"] = (int)camera_node.Attribute("CamGroupID");
                            row["CamGroupName"] = (string)camera_node.Attribute("CamGroupName");
                        }

                        row["IPA"] = (string)camera_node.Attribute("IPA");

                        // An empty or missing Port becomes 80; a non-numeric Port drops the
                        // camera.
                        if (string.IsNullOrEmpty((string)camera_node.Attribute("Port")))
                        {
                            row["Port"] = 80;
                        }
                        else
                        {
                            row["Port"] = (int)camera_node.Attribute("Port");
                        }

                        row["Username"] = (string)camera_node.Attribute("Username");
                        row["Password"] = (string)camera_node.Attribute("Password");

                        row["EncModel"] = (string)camera_node.Attribute("EncModel");
                        // The HLS status comes from XML_INFO per unit and LogicalID at load time,
                        // and it stays the same in the table until the next reload.
                        hls_status = 0;
                        XML_INFO.getHlsStsCamFromXML(unitID, (int)camera_node.Attribute("LogicalID"), out hls_status);
                        row["HlsStatus"] = hls_status;

                        // EncCh defaults to 1 when the attribute is absent or empty; a non-numeric
                        // value drops the camera.
                        if (string.IsNullOrEmpty((string)camera_node.Attribute("EncCh")))
                        {
                            row["EncCh"] = 1;
                        }
                        else
                        {
                            row["EncCh"] = (int)camera_node.Attribute("EncCh");
                        }
                       
                        // The row is added only after every field has converted, so no half-filled
                        // row reaches the table.
                        cameraDataTable.Rows.Add(row);
                    }
                    catch
                    {
                    }
                }
            }
           
            return tmpResult.ErrorCode;
        }

        /// <summary>
        /// Follows the same pattern as setCameraDataTable for Recorder elements. Rows are appended
        /// to RecorderDataTable, a failing node is dropped, and the request's ErrorCode is
        /// returned.
        /// </summary>
        private int setRecorderTable(Int16 unitID, String unitName)
        {
            ResultDat tmpResult = XML_INFO.getStructureList((int)XMLServerInfo.TABLE_TYPE.StructureInfo_Recorder, 0, unitID);

            if (tmpResult.ErrorCode != -1)
            {
                XElement node = XElement.Parse(tmpResult.XmlData);
                IEnumerable<XElement> list = node.Descendants("Recorder").Select(n => n);
                int hls_status;
                foreach (XElement recorder_node in list)
                {
                    try
                    {
                        DataRow row = RecorderDataTable.NewRow();

                        row["UnitID"] = unitID;
                        row["UnitName"] = unitName;
                        row["LogicalID"] = (int)recorder_node.Attribute("LogicalID");
                        row["Model"] = (string)recorder_node.Attribute("Model");
                        row["Title"] = (string)recorder_node.Attribute("Title");
                        row["IPA"] = (string)recorder_node.Attribute("IPA");
                        if (string.IsNullOrEmpty((string)recorder_node.Attribute("Port")))
                        {
                            row["Port"] = 80;
                        }
                        else
                        {
                            row["Port"] = (int)recorder_node.Attribute("Port");
                        }
                        row["Username"] = (string)recorder_node.Attribute("Username");
                        row["Password"] = (string)recorder_node.Attribute("Password");
                        // SWType must be present and numeric, or the cast throws and the recorder
                        // is skipped. The column is addressed as "SWtype", and
                        // DataColumnCollection falls back to a case-insensitive name match, so the
                        // value lands in SWType.
                        row["SWtype"] = (int)recorder_node.Attribute("SWType");

                        hls_status = 0;
                        XML_INFO.getHlsStsRecFromXML(unitID, (int)recorder_node.Attribute("LogicalID"), out hls_status);
                        row["HlsStatus"] = hls_status;


                        RecorderDataTable.Rows.Add(row);
                    }
                    catch
                    {
                    }
                }
            }
            return tmpResult.ErrorCode;
        }

        /// <summary>
        /// Loads BackupRecorder elements into BackupRecorderDataTable, reading the BackupID
        /// attribute into LogicalID and setting SWType to 4, and returns the request's ErrorCode.
        /// </summary>
        private int setBackupRecorderTable(Int16 unitID, String unitName)
        {
            ResultDat tmpResult = XML_INFO.getStructureList((int)XMLServerInfo.TABLE_TYPE.StructureInfo_BackupRecorder, 0, unitID);
            if (tmpResult.ErrorCode != -1)
            {
                XElement node = XElement.Parse(tmpResult.XmlData);
                IEnumerable<XElement> list = node.Descendants("BackupRecorder").Select(n => n);
                foreach (XElement brecorder_node in list)
                {
                    try
                    {
                        DataRow row = BackupRecorderDataTable.NewRow();

                        row["UnitID"] = unitID;
                        row["UnitName"] = unitName;
                        row["LogicalID"] = (int)brecorder_node.Attribute("BackupID");
                        row["Model"] = (string)brecorder_node.Attribute("Model");
                        row["Title"] = (string)brecorder_node.Attribute("Title");
                        row["IPA"] = (string)brecorder_node.Attribute("IPA");
                        if (string.IsNullOrEmpty((string)brecorder_node.Attribute("Port")))
                        {
                            row["Port"] = 80;
                        }
                        else
                        {
                            row["Port"] = (int)brecorder_node.Attribute("Port");
                        }
                        row["Username"] = (string)brecorder_node.Attribute("Username");
                        row["Password"] = (string)brecorder_node.Attribute("Password");
                        row["SWtype"] = 4;
                        BackupRecorderDataTable.Rows.Add(row);
                    }
                    catch
                    {
                    }
                }
            }
            return tmpResult.ErrorCode;
        }

        /// <summary>
        /// Variant of setRecorderTable for the global layout. It parses into an empty clone of
        /// RecorderDataTable and then copies the rows across with ImportRow, so rows already loaded
        /// for other units stay in place and recorders accumulate unit by unit. It returns nothing,
        /// and a failed request adds nothing.
        /// </summary>
        private void setRecorderGlobalTable(Int16 unitID, String unitName)
        {
            ResultDat tmpResult = XML_INFO.getStructureList((int)XMLServerInfo.TABLE_TYPE.StructureInfo_Recorder, 0, unitID);
            // Clone copies the schema and Locale but no rows.
            DataTable tmpRecorderDataTable = RecorderDataTable.Clone();
            if (tmpResult.ErrorCode != -1)
            {
                XElement node = XElement.Parse(tmpResult.XmlData);
                IEnumerable<XElement> list = node.Descendants("Recorder").Select(n => n);
                int hls_status;
                foreach (XElement recorder_node in list)
                {
                    try
                    {
                        DataRow row = tmpRecorderDataTable.NewRow();

                        row["UnitID"] = unitID;
                        row["UnitName"] = unitName;
                        row["LogicalID"] = (int)recorder_node.Attribute("LogicalID");
                        row["Model"] = (string)recorder_node.Attribute("Model");
                        row["Title"] = (string)recorder_node.Attribute("Title");
                        row["IPA"] = (string)recorder_node.Attribute("IPA");
                        if (string.IsNullOrEmpty((string)recorder_node.Attribute("Port")))
                        {
                            row["Port"] = 80;
                        }
                        else
                        {
                            row["Port"] = (int)recorder_node.Attribute("Port");
                        }
                        row["Username"] = (string)recorder_node.Attribute("Username");
                        row["Password"] = (string)recorder_node.Attribute("Password");
                        row["SWtype"] = (int)recorder_node.Attribute("SWType");

                        hls_status = 0;
                        XML_INFO.getHlsStsRecFromXML(unitID, (int)recorder_node.Attribute("LogicalID"), out hls_status);
                        row["HlsStatus"] = hls_status;

                        tmpRecorderDataTable.Rows.Add(row);
                    }
                    catch
                    {
                    }
                }

                //ソートのみするタイミングがないのでここでやることにした
                tmpRecorderDataTable.DefaultView.Sort = "LogicalID ASC";
                // ImportRow copies each row's values and state into RecorderDataTable, so this
                // unit's recorders end up after those of the units loaded earlier.
                foreach (DataRow row in tmpRecorderDataTable.Rows)
                {
                    RecorderDataTable.ImportRow(row);
                }
            }
        }

        /// <summary>
        /// Backup recorder counterpart of setRecorderGlobalTable. It uses BackupID as LogicalID and
        /// SWType 4, and copies the rows into BackupRecorderDataTable.
        /// </summary>
        private void setBackupRecorderGlobalTable(Int16 unitID, String unitName)
        {
            ResultDat tmpResult = XML_INFO.getStructureList((int)XMLServerInfo.TABLE_TYPE.StructureInfo_BackupRecorder, 0, unitID);
            DataTable tmpBackupRecorderDataTable = BackupRecorderDataTable.Clone();
            if (tmpResult.ErrorCode != -1)
            {
                XElement node = XElement.Parse(tmpResult.XmlData);
                IEnumerable<XElement> list = node.Descendants("BackupRecorder").Select(n => n);
                foreach (XElement brecorder_node in list)
                {
                    try
                    {
                        DataRow row = tmpBackupRecorderDataTable.NewRow();

                        row["UnitID"] = unitID;
                        row["UnitName"] = unitName;
                        row["LogicalID"] = (int)brecorder_node.Attribute("BackupID");
                        row["Model"] = (string)brecorder_node.Attribute("Model");
                        row["Title"] = (string)brecorder_node.Attribute("Title");
                        row["IPA"] = (string)brecorder_node.Attribute("IPA");
                        if (string.IsNullOrEmpty((string)brecorder_node.Attribute("Port")))
                        {
                            row["Port"] = 80;
                        }
                        else
                        {
                            row["Port"] = (int)brecorder_node.Attribute("Port");
                        }
                        row["Username"] = (string)brecorder_node.Attribute("Username");
                        row["Password"] = (string)brecorder_node.Attribute("Password");
                        row["SWtype"] = 4;
                        tmpBackupRecorderDataTable.Rows.Add(row);
                    }
                    catch
                    {
                    }
                }

                //ソートのみするタイミングがないのでここでやることにした
                tmpBackupRecorderDataTable.DefaultView.Sort = "LogicalID ASC";
                foreach (DataRow row in tmpBackupRecorderDataTable.Rows)
                {
                    BackupRecorderDataTable.ImportRow(row);
                }
            }
        }

        /// <summary>
        /// Switches the per-unit layout to the clicked unit, and clicking the unit already loaded
        /// does nothing. Otherwise the previous unit's content is removed and its handlers
        /// detached, and all three tables are cleared. The clicked unit's cameras and recorders are
        /// then loaded and attached to its header, and the header is resized. Finally
        /// onUnitTitleClicked is raised and the selection state moves to the new unit.
        /// </summary>
        private void unit_onTitleClicked(object sender, RoutedEventArgs e)
        {
            CameraUnitGroup cug = sender as CameraUnitGroup;

            if (cug != null && Now_Select_UnitID != cug.UnitID)
            {
                CameraUnitGroup tmp = new CameraUnitGroup();
                // Every ItemList child is cast to CameraUnitGroup, so this handler expects the
                // per-unit layout.
                for (int i = 0; i < ItemList.Children.Count; i++)
                {
                    if (((CameraUnitGroup)ItemList.Children[i]).UnitID == Now_Select_UnitID)
                    {
                        tmp = ItemList.Children[i] as CameraUnitGroup;
                        break;
                    }
                }
                
                if (tmp != null)
                {
                    // The previous unit is emptied and collapsed to 25, and its handlers are
                    // detached, so none of its items forward clicks or image requests any more.
                    tmp.RemoveItem();
                    tmp.Height = 25;
                    tmp.onCamItemClicked -= CameraPanel_onItemClicked;
                    tmp.onRecItemClicked -= CameraPanel_onRecItemClicked;
                    tmp.RequireGetImage -= CameraPanel_RequireGetImaged;

                    tmp.togBut.Visibility = System.Windows.Visibility.Collapsed;

                    // Clearing the tables here keeps them holding only the unit about to be
                    // loaded.
                    if (cameraDataTable.Rows.Count > 0)
                    {
                        cameraDataTable.Clear();
                    }
                    if (RecorderDataTable.Rows.Count > 0)
                    {
                        RecorderDataTable.Clear();
                    }
                    if (BackupRecorderDataTable.Rows.Count > 0)
                    {
                        BackupRecorderDataTable.Clear();
                    }

                    // A request failure (-1) skips the camera part silently; recorders are still
                    // tried below.
                    int errcod = setCameraDataTable(cug.UnitID, cug.UnitName);
                    if (errcod != -1)
                    {
                        if (cameraDataTable.Rows.Count > 0)
                        {
                            if (_iCameraTreeType == 0 || _iCameraTreeType == 2)
                            {
                                DataView CamDV = cameraDataTable.DefaultView;
                                CamDV.Sort = "CamGroupID ASC,LogicalID ASC";
                                if (_iCameraTreeType == 2)
                                {
                                    CamDV.Sort = "CamGroupID ASC,Title ASC";
                                }

                                // Builds the group list the same way as setCamGroupHome, capped at
                                // MAX_CAM_GROUP_NUM distinct IDs with the -1 bucket moved last.
                                List<int> CamGroupIDList = new List<int>();
                                foreach (DataRow row in cameraDataTable.Rows)
                                {
                                    if (CamGroupIDList.Count >= MAX_CAM_GROUP_NUM)
                                    {
                                        break;
                                    }

                                    if (CamGroupIDList.Contains((int)row["CamGroupID"]) == false)
                                    {
                                        CamGroupIDList.Add((int)row["CamGroupID"]);
                                    }
                                }

                                //GroupIDの-1のものは後ろにまわす
                                if (CamGroupIDList.Contains(-1))
                                {
                                    CamGroupIDList.Remove(-1);
                                    CamGroupIDList.Add(-1);
                                }

                                // Handlers are attached to the clicked header each time it is
                                // loaded, and the same handlers were detached from the previous
                                // header above.
                                cug.onCamItemClicked += new System.Windows.RoutedEventHandler(CameraPanel_onItemClicked);
                                cug.RequireGetImage += new EventHandler(CameraPanel_RequireGetImaged);
                                cug.addGroup(CamGroupIDList, cameraDataTable, XML_INFO.iPROSetup);
                                cug.togBut.Visibility = System.Windows.Visibility.Visible;
                            }
                            else if (_iCameraTreeType == 1)
                            {
                                DataView CamDV = cameraDataTable.DefaultView;
                                CamDV.Sort = "LogicalID ASC";

                                cug.onCamItemClicked += new System.Windows.RoutedEventHandler(CameraPanel_onItemClicked);
                                cug.RequireGetImage += new EventHandler(CameraPanel_RequireGetImaged);
                                cug.addItem(cameraDataTable, XML_INFO.iPROSetup);
                                cug.togBut.Visibility = System.Windows.Visibility.Visible;
                            }
                        }
                    }
                    // Recorders load whatever the camera result was.
                    errcod = setRecorderTable(cug.UnitID, cug.UnitName);
                    if (errcod != -1)
                    {
                        if (RecorderDataTable.Rows.Count > 0)
                        {
                            DataView RecDV = RecorderDataTable.DefaultView;
                            RecDV.Sort = "LogicalID ASC";

                            cug.onRecItemClicked += new System.Windows.RoutedEventHandler(CameraPanel_onRecItemClicked);
                            cug.addRecorder(RecorderDataTable, XML_INFO.iPROSetup);
                        }
                    }

                    // Resize runs after both cameras and recorders are attached, so the header
                    // height covers all of them.
                    cug.Resize();

                    // Raised before Now_Select_UnitID changes, so handlers that read NowSelUnitID
                    // still see the previous unit.
                    if (onUnitTitleClicked != null)
                    {
                        onUnitTitleClicked(sender,e);
                    }

                    // Nothing is framed in the newly loaded unit, so selection tracking starts
                    // over.
                    Now_Sel_LogicID = -1;
                    Now_Select_Type = -1;
                    Now_Select_UnitID = cug.UnitID;
                }
            }
        }

        /// <summary>
        /// CAM選択時にCAM項目とREC項目の検索をする
        /// </summary>
        /// <param name="camera_id"></param>
        /// <param name="recorder_id"></param>
        /// <param name="selectCam"></param>
        public void setCamItemVisibility(int camera_id, int recorder_id, short Rec_unit_id, bool bSetupFlg
            , out bool selectCam, out CameraItem camera)
        {
            // Moves the selection frame to a camera when camera_id > -1, otherwise to a recorder
            // when recorder_id > -1, and otherwise clears it. The counter c counts frame changes,
            // one for showing the new item and one for hiding the old, so the search stops at 2.
            // When nothing was framed, c starts at 1 because no old frame needs hiding. Example:
            // selecting camera 12 while camera 7 is framed hides 7 and shows 12, c reaches 2, and
            // the loops exit.
            selectCam = false;
            camera = null;
            short c = 0;

            if (bSetupFlg)  // システム設定画面からの場合、単純にクリアする
            {
                // With the tracking reset, the branches below start c at 1 and hide no old frame.
                Now_Sel_LogicID = -1;
                Now_Select_Type = -1;
                Now_Sel_UnitID = -1;
            }


            if (camera_id > -1)
            {
                // Nothing is framed yet, so showing the new camera is the only change needed.
                if (Now_Select_Type == -1)
                {
                    c++;
                }
                else if ((Now_Select_Type == 0) && (Now_Sel_LogicID == camera_id))
                {
                    // Reselecting the framed camera returns at once with selectCam true and camera
                    // still null, and no frame is touched.
                    selectCam = true;
                    return;
                }


                // Walks ItemList in either layout: unit headers holding groups, cameras and
                // recorders (per-unit), or top-level groups, cameras and recorders (global).
                for (int i = 0; i < ItemList.Children.Count; i++)
                {
                    if (ItemList.Children[i] is CameraUnitGroup)
                    {
                        CameraUnitGroup cug = ItemList.Children[i] as CameraUnitGroup;
                        for (int j = 0; j < cug.stkPanel.Children.Count; j++)
                        {
                            if (cug.stkPanel.Children[j] is CameraGroup)
                            {
                                // When the previous selection was a recorder and one change has
                                // already been counted, camera groups are passed over.
                                if ((Now_Select_Type == 1) && (c == 1))
                                {
                                    continue;
                                }
                                CameraGroup cg = cug.stkPanel.Children[j] as CameraGroup;
                                for (int k = 0; k < cg.stkPanel.Children.Count; k++)
                                {
                                    if (cg.stkPanel.Children[k] is CameraItem)
                                    {
                                        CameraItem ci = cg.stkPanel.Children[k] as CameraItem;
                                        if (ci.CameraLID == camera_id)
                                        {
                                            selectCam = true;
                                            camera = ci;
                                            // Shows the frame on the requested camera and returns
                                            // it through the out parameters.
                                            ci.FrameBorder.Visibility = System.Windows.Visibility.Visible;
                                            c++;
                                        }
                                        else if (Now_Select_Type == 0 && ci.CameraLID == Now_Sel_LogicID)
                                        {
                                            // Hides the frame of the camera that was framed
                                            // before.
                                            ci.FrameBorder.Visibility = System.Windows.Visibility.Collapsed;
                                            c++;
                                        }
                                        ci = null;

                                        // Stops scanning this group once both changes are done;
                                        // the outer loops test c again and stop too.
                                        if (c >= 2)
                                        {
                                            break;
                                        }
                                    }
                                }
                                cg = null;
                            }
                            else if (cug.stkPanel.Children[j] is CameraItem)
                            {
                                if ((Now_Select_Type == 1) && (c == 1))
                                {
                                    continue;
                                }
                                CameraItem ci = cug.stkPanel.Children[j] as CameraItem;
                                if (ci.CameraLID == camera_id)
                                {
                                    selectCam = true;
                                    camera = ci;
                                    ci.FrameBorder.Visibility = System.Windows.Visibility.Visible;
                                    c++;
                                }
                                else if (Now_Select_Type == 0 && ci.CameraLID == Now_Sel_LogicID)
                                {
                                    ci.FrameBorder.Visibility = System.Windows.Visibility.Collapsed;
                                    c++;
                                }
                                ci = null;
                            }
                            else if (cug.stkPanel.Children[j] is RecorderItem)
                            {
                                RecorderItem ri = cug.stkPanel.Children[j] as RecorderItem;
                                // Inside a unit header the old recorder is matched by DvrID alone,
                                // while the top-level branch below also compares UnitID.
                                if (ri.DvrID == Now_Sel_LogicID)
                                {
                                    ri.FrameBorder.Visibility = System.Windows.Visibility.Collapsed;
                                    c++;
                                }
                                ri = null;
                            }
                            if (c >= 2)
                            {
                                break;
                            }
                        }
                        cug = null;
                    }
                    else if (ItemList.Children[i] is CameraGroup)
                    {
                        if ((Now_Select_Type == 1) && (c == 1))
                        {
                            continue;
                        }
                        CameraGroup cg = ItemList.Children[i] as CameraGroup;
                        for (int j = 0; j < cg.stkPanel.Children.Count; j++)
                        {
                            if (cg.stkPanel.Children[j] is CameraItem)
                            {
                                CameraItem ci = cg.stkPanel.Children[j] as CameraItem;
                                if (ci.CameraLID == camera_id)
                                {
                                    selectCam = true;
                                    camera = ci;
                                    ci.FrameBorder.Visibility = System.Windows.Visibility.Visible;
                                    c++;
                                }
                                else if (Now_Select_Type == 0 && ci.CameraLID == Now_Sel_LogicID)
                                {
                                    ci.FrameBorder.Visibility = System.Windows.Visibility.Collapsed;
                                    c++;
                                }
                                ci = null;

                                if (c >= 2)
                                {
                                    break;
                                }
                            }
                        }
                        cg = null;
                    }
                    else if (ItemList.Children[i] is CameraItem)
                    {
                        if ((Now_Select_Type == 1) && (c == 1))
                        {
                            continue;
                        }
                        CameraItem ci = ItemList.Children[i] as CameraItem;
                        if (ci.CameraLID == camera_id)
                        {
                            selectCam = true;
                            camera = ci;
                            ci.FrameBorder.Visibility = System.Windows.Visibility.Visible;
                            c++;
                        }
                        else if (Now_Select_Type == 0 && ci.CameraLID == Now_Sel_LogicID)
                        {
                            ci.FrameBorder.Visibility = System.Windows.Visibility.Collapsed;
                            c++;
                        }
                        ci = null;
                    }
                    else if (ItemList.Children[i] is RecorderItem)
                    {
                        RecorderItem ri = ItemList.Children[i] as RecorderItem;

                        if (ri.DvrID == Now_Sel_LogicID && ri.UnitID == Now_Sel_UnitID)
                        {
                            ri.FrameBorder.Visibility = System.Windows.Visibility.Collapsed;
                            c++;
                        }
                        ri = null;
                    }

                    if (c >= 2)
                    {
                        break;
                    }
                }           

                // Records the camera as the framed item. Now_Sel_UnitID becomes -1, because
                // cameras are tracked by logical ID only.
                Now_Select_Type = 0;
                Now_Sel_LogicID = camera_id;
                Now_Sel_UnitID = -1;
            }
            else if (recorder_id > -1)
            {
                // Recorder branch, with the same counting as for cameras. The requested recorder
                // must match both DvrID and Rec_unit_id.
                if (Now_Select_Type == -1)
                {
                    c++;
                }
                else if ((Now_Select_Type == 1) && (Now_Sel_LogicID == recorder_id))
                {
                    // Reselecting the framed recorder returns without any change.
                    return;
                }


                for (int i = 0; i < ItemList.Children.Count; i++)
                {
                    if (ItemList.Children[i] is CameraUnitGroup)
                    {
                        CameraUnitGroup cug = ItemList.Children[i] as CameraUnitGroup;       
                        for (int j = 0; j < cug.stkPanel.Children.Count; j++)
                        {
                            if (cug.stkPanel.Children[j] is CameraGroup)
                            {
                                // Camera entries can only hold an old camera frame. Once one
                                // change has been counted they are skipped, and after the first
                                // hidden camera the group loop ends.
                                if (c >= 1)
                                {
                                    continue;
                                }
                                CameraGroup cg = cug.stkPanel.Children[j] as CameraGroup;
                                for (int k = 0; k < cg.stkPanel.Children.Count; k++)
                                {
                                    if (cg.stkPanel.Children[k] is CameraItem)
                                    {
                                        CameraItem ci = cg.stkPanel.Children[k] as CameraItem;
                                        if (Now_Select_Type == 0 && (ci.CameraLID == Now_Sel_LogicID))
                                        {
                                            ci.FrameBorder.Visibility = System.Windows.Visibility.Collapsed;
                                            c++;
                                        }
                                        ci = null;

                                        if (c >= 1)
                                        {
                                            break;
                                        }
                                    }
                                }
                                cg = null;
                            }
                            else if (cug.stkPanel.Children[j] is CameraItem)
                            {
                                if (c >= 1)
                                {
                                    continue;
                                }

                                CameraItem ci = cug.stkPanel.Children[j] as CameraItem;
                                if (Now_Select_Type == 0 && (ci.CameraLID == Now_Sel_LogicID))
                                {
                                    ci.FrameBorder.Visibility = System.Windows.Visibility.Collapsed;
                                    c++;
                                }
                                ci = null;
                            }
                            else if (cug.stkPanel.Children[j] is RecorderItem)
                            {
                                RecorderItem ri = cug.stkPanel.Children[j] as RecorderItem;
                                // Shows the frame on the requested recorder of the given unit.
                                if (ri.DvrID == recorder_id && ri.UnitID == Rec_unit_id)
                                {
                                    ri.FrameBorder.Visibility = System.Windows.Visibility.Visible;
                                    c++;
                                }
                                else if (Now_Select_Type == 1 && (ri.DvrID == Now_Sel_LogicID))
                                {
                                    ri.FrameBorder.Visibility = System.Windows.Visibility.Collapsed;
                                    c++;
                                }
                                ri = null;

                            }
                            if (c >= 2)
                            {
                                break;
                            }
                        }
                        cug = null;
                    }
                    else if (ItemList.Children[i] is CameraGroup)
                    {
                        if (c >= 1)
                        {
                            continue;
                        }
                        CameraGroup cg = ItemList.Children[i] as CameraGroup;
                        for (int j = 0; j < cg.stkPanel.Children.Count; j++)
                        {
                            if (cg.stkPanel.Children[j] is CameraItem)
                            {
                                CameraItem ci = cg.stkPanel.Children[j] as CameraItem;
                                if (Now_Select_Type == 0 && (ci.CameraLID == Now_Sel_LogicID))
                                {
                                    ci.FrameBorder.Visibility = System.Windows.Visibility.Collapsed;
                                    c++;
                                }
                                ci = null;
                                if (c >= 1)
                                {
                                    break;
                                }
                            }
                        }
                        cg = null;
                    }
                    else if (ItemList.Children[i] is CameraItem)
                    {
                        if (c >= 1)
                        {
                            continue;
                        }
                        CameraItem ci = ItemList.Children[i] as CameraItem;
                        if (Now_Select_Type == 0 && (ci.CameraLID == Now_Sel_LogicID))
                        {
                            ci.FrameBorder.Visibility = System.Windows.Visibility.Collapsed;
                            c++;
                        }
                        ci = null;
                    }
                    else if (ItemList.Children[i] is RecorderItem)
                    {
                        RecorderItem ri = ItemList.Children[i] as RecorderItem;
                        if (ri.DvrID == recorder_id && ri.UnitID == Rec_unit_id)
                        {
                            ri.FrameBorder.Visibility = System.Windows.Visibility.Visible;
                            c++;
                        }
                        // This test is not chained with else. Because of the early return above,
                        // the requested recorder and the old one are never the same entry, so at
                        // most one of the two tests matches an entry.
                        if (Now_Select_Type == 1 && (ri.DvrID == Now_Sel_LogicID) 
                            && ri.UnitID == Now_Sel_UnitID)
                        {
                            ri.FrameBorder.Visibility = System.Windows.Visibility.Collapsed;
                            c++;
                        }
                        ri = null;
                    }

                    if (c >= 2)
                    {
                        break;
                    }
                }           

                // Records the recorder and its unit as the framed item.
                Now_Select_Type = 1;
                Now_Sel_LogicID = recorder_id;
                Now_Sel_UnitID = Rec_unit_id;
            }
            else
            {
                // Neither ID was given, so the current frame, if any, is hidden and the scan stops
                // after the first change.
                if (Now_Select_Type == -1)
                {
                    // Nothing is framed, so there is nothing to clear.
                    return;
                }
                for (int i = 0; i < ItemList.Children.Count; i++)
                {
                    if (ItemList.Children[i] is CameraUnitGroup)
                    {
                        CameraUnitGroup cug = ItemList.Children[i] as CameraUnitGroup;
                        for (int j = 0; j < cug.stkPanel.Children.Count; j++)
                        {
                            if (cug.stkPanel.Children[j] is CameraGroup)
                            {
                                // A framed recorder never sits inside a camera group, so groups
                                // are skipped when a recorder is framed.
                                if (Now_Select_Type == 1)
                                {
                                    continue;
                                }
                                CameraGroup cg = cug.stkPanel.Children[j] as CameraGroup;
                                for (int k = 0; k < cg.stkPanel.Children.Count; k++)
                                {
                                    if (cg.stkPanel.Children[k] is CameraItem)
                                    {
                                        CameraItem ci = cg.stkPanel.Children[k] as CameraItem;
                                        if (Now_Select_Type == 0 && (ci.CameraLID == Now_Sel_LogicID))
                                        {
                                            ci.FrameBorder.Visibility = System.Windows.Visibility.Collapsed;
                                            c++;
                                        }
                                        ci = null;

                                        if (c >= 1)
                                        {
                                            break;
                                        }
                                    }
                                }
                                cg = null;
                            }
                            else if (cug.stkPanel.Children[j] is CameraItem)
                            {
                                if (Now_Select_Type == 1)
                                {
                                    continue;
                                }

                                CameraItem ci = cug.stkPanel.Children[j] as CameraItem;
                                if (Now_Select_Type == 0 && (ci.CameraLID == Now_Sel_LogicID))
                                {
                                    ci.FrameBorder.Visibility = System.Windows.Visibility.Collapsed;
                                    c++;
                                }
                                ci = null;
                            }
                            else if (cug.stkPanel.Children[j] is RecorderItem)
                            {
                                RecorderItem ri = cug.stkPanel.Children[j] as RecorderItem;
                                if (Now_Select_Type == 1 && (ri.DvrID == Now_Sel_LogicID))
                                {
                                    ri.FrameBorder.Visibility = System.Windows.Visibility.Collapsed;
                                    c++;
                                }
                                ri = null;

                            }
                            if (c >= 1)
                            {
                                break;
                            }
                        }
                        cug = null;
                    }
                    else if (ItemList.Children[i] is CameraGroup)
                    {
                        if (Now_Select_Type == 1)
                        {
                            continue;
                        }
                        CameraGroup cg = ItemList.Children[i] as CameraGroup;
                        for (int j = 0; j < cg.stkPanel.Children.Count; j++)
                        {
                            if (cg.stkPanel.Children[j] is CameraItem)
                            {
                                CameraItem ci = cg.stkPanel.Children[j] as CameraItem;
                                if (Now_Select_Type == 0 && (ci.CameraLID == Now_Sel_LogicID))
                                {
                                    ci.FrameBorder.Visibility = System.Windows.Visibility.Collapsed;
                                    c++;
                                }
                                ci = null;
                                if (c >= 1)
                                {
                                    break;
                                }
                            }
                        }
                        cg = null;
                    }
                    else if (ItemList.Children[i] is CameraItem)
                    {
                        if (Now_Select_Type == 1)
                        {
                            continue;
                        }
                        CameraItem ci = ItemList.Children[i] as CameraItem;
                        if (Now_Select_Type == 0 && (ci.CameraLID == Now_Sel_LogicID))
                        {
                            ci.FrameBorder.Visibility = System.Windows.Visibility.Collapsed;
                            c++;
                        }
                        ci = null;
                    }
                    else if (ItemList.Children[i] is RecorderItem)
                    {
                        RecorderItem ri = ItemList.Children[i] as RecorderItem;
                        if (Now_Select_Type == 1 && (ri.DvrID == Now_Sel_LogicID))
                        {
                            ri.FrameBorder.Visibility = System.Windows.Visibility.Collapsed;
                            c++;
                        }
                        ri = null;
                    }

                    if (c >= 1)
                    {
                        break;
                    }
                }

                // With the frame gone, tracking returns to the no-selection state.
                Now_Select_Type = -1;
                Now_Sel_LogicID = -1;
            }
        }

        /// <summary>
        /// ユーザタイプMOVIE編集用 カメラ選択解除
        /// </summary>
        public void clearCamItemVisibility()
        {
            // Hides the frame on the camera whose UnitID equals c_UnitID and whose ItemLeft
            // characters from index 2, five long, equal c_LeftItem, then forgets both keys.
            short c = 0;

            if (string.IsNullOrEmpty(c_UnitID) == false
                && string.IsNullOrEmpty(c_LeftItem) == false)
            {
                // The foreach casts every ItemList child to CameraUnitGroup, so this method
                // expects the per-unit layout.
                foreach (CameraUnitGroup cug in ItemList.Children)
                {
                    for (int j = 0; j < cug.stkPanel.Children.Count; j++)
                    {
                        object o = cug.stkPanel.Children[j];
                        if(o is CameraItem)
                        {
                            CameraItem ci = o as CameraItem;
                            // Substring(2, 5) needs ItemLeft to be at least 7 characters long, or
                            // it throws ArgumentOutOfRangeException.
                            if (ci.UnitID == c_UnitID && ci.ItemLeft.Substring(2, 5) == c_LeftItem)
                            {
                                ci.FrameBorder.Visibility = System.Windows.Visibility.Collapsed;

                                c++;
                                break;
                            }
                            ci = null;
                        }
                        else if (o is CameraGroup)
                        {
                            CameraGroup cg = o as CameraGroup;
                            for (int k = 0; k < cg.stkPanel.Children.Count; k++)
                            {
                                object o1 = cg.stkPanel.Children[k];
                                if (o1 is CameraItem)
                                {
                                    CameraItem ci = o1 as CameraItem;
                                    if (ci.UnitID == c_UnitID && ci.ItemLeft.Substring(2, 5) == c_LeftItem)
                                    {
                                        ci.FrameBorder.Visibility = System.Windows.Visibility.Collapsed;

                                        c++;
                                        // This break leaves only the inner group loop. The scan of
                                        // the current header goes on, and the outer loop stops
                                        // after this header because c is 1.
                                        break;
                                    }
                                    ci = null;
                                }
                            }
                            cg = null;
                        }
                    }

                    if (c >= 1)
                    {
                        break;
                    }
                }

                // Both keys are cleared whether or not a matching camera was found.
                c_UnitID = null;
                c_LeftItem = null;
            }
        }

        /// <summary>
        /// hlsステータスの更新（収集した全ユニット分）
        /// </summary>
        /// <param name="lUnitId"></param>
        public void UpdateHlsStatus(Int16 lUnitId)
        {
            // Refreshes the HLS status shown on each camera and recorder item of ItemList in
            // either layout, using the values stored in the tables at load time. Items of units
            // other than lUnitId are left unchanged by the Exec overloads. An exception ends the
            // walk and is logged at DEBUG level.
            try
            {
                // ユニット配下の全てのカメラ/レコーダアイテムを比較
                for (int idx = 0; idx < ItemList.Children.Count; idx++)
                {
                    if (ItemList.Children[idx] is CameraUnitGroup)
                    {
                        CameraUnitGroup cug = ItemList.Children[idx] as CameraUnitGroup;

                        for (int cugidx = 0; cugidx < cug.stkPanel.Children.Count; cugidx++)
                        {
                            if (cug.stkPanel.Children[cugidx] is CameraGroup)
                            {
                                CameraGroup cg = cug.stkPanel.Children[cugidx] as CameraGroup;

                                for (int cgidx = 0; cgidx < cg.stkPanel.Children.Count; cgidx++)
                                {
                                    if (cg.stkPanel.Children[cgidx] is CameraItem)
                                    {
                                        CameraItem ci = cg.stkPanel.Children[cgidx] as CameraItem;
                                        // The item is passed by ref only to fit the overload's
                                        // signature; the reference is never reassigned.
                                        UpdateHlsStatusExec(lUnitId, ref ci);
                                        ci = null;
                                    }
                                }
                                cg = null;
                            }
                            else if (cug.stkPanel.Children[cugidx] is CameraItem)
                            {
                                CameraItem ciCamItem = cug.stkPanel.Children[cugidx] as CameraItem;
                                UpdateHlsStatusExec(lUnitId, ref ciCamItem);
                                ciCamItem = null;

                            }
                            else if (cug.stkPanel.Children[cugidx] is RecorderItem)
                            {
                                RecorderItem riItem = cug.stkPanel.Children[cugidx] as RecorderItem;
                                UpdateHlsStatusExec(lUnitId, ref riItem);
                                riItem = null;
                            }
                        }
                        cug = null;
                    }
                    else if (ItemList.Children[idx] is CameraGroup)
                    {
                        CameraGroup cg = ItemList.Children[idx] as CameraGroup;

                        for (int cgidx = 0; cgidx < cg.stkPanel.Children.Count; cgidx++)
                        {
                            if (cg.stkPanel.Children[cgidx] is CameraItem)
                            {
                                CameraItem ci = cg.stkPanel.Children[cgidx] as CameraItem;
                                UpdateHlsStatusExec(lUnitId, ref ci);
                                ci = null;
                            }
                        }
                        cg = null;
                    }
                    else if (ItemList.Children[idx] is CameraItem)
                    {
                        CameraItem ci = ItemList.Children[idx] as CameraItem;
                        UpdateHlsStatusExec(lUnitId, ref ci);
                        ci = null;
                    }
                    else if (ItemList.Children[idx] is RecorderItem)
                    {
                        RecorderItem ri = ItemList.Children[idx] as RecorderItem;
                        UpdateHlsStatusExec(lUnitId, ref ri);
                        ri = null;
                    }
                }
            }
            catch (Exception ex)
            {
                if (onNotifyLogMessage != null)
                {
                    onNotifyLogMessage(null, new RecvArg("[CALL][CameraPanel] UpdateHlsStatus ERROR=" + ex.Message, LogLevel.DEBUG));
                }
            }
        }

        /// <summary>
        /// Camera items store their unit ID as a string, so the short is converted before the
        /// comparison; 3 becomes "3".
        /// </summary>
        private void UpdateHlsStatusExec(Int16 lUnitId, ref CameraItem lCamItem)
        {
            // unitidを比較
            if (lUnitId.ToString() != lCamItem.UnitID)
            {
                return;
            }

            // LogicalIDを比較しhls statusを取得
            int hlssts = GetHlsStsbyCamLID(lUnitId, lCamItem.CameraLID);
            // Sets the displayed status, which is 0 when the table has no row for this camera.
            lCamItem.UpdateDispHlsStatus(hlssts);
        }

        /// <summary>
        /// Looks up the stored HlsStatus of a camera with a Select filter such as "UnitID = 3 AND
        /// LogicalID = 12". Only the first matching row is read. The result is 0 when no row
        /// matches, when the value does not parse, or when Select throws.
        /// </summary>
        private int GetHlsStsbyCamLID(Int16 lUnitId, int camLID)
        {
            int ret = 0;
            try
            {
                DataRow[] drs = cameraDataTable.Select("UnitID = " + lUnitId.ToString() + " AND LogicalID = " + camLID.ToString());

                foreach (DataRow dr in drs)
                {
                    //収集はしていない。あくまでXMLから
                    int.TryParse(dr["HlsStatus"].ToString(), out ret);
                    break;
                }
            }
            catch (Exception)
            {
            }
            return ret;
        }


        private void UpdateHlsStatusExec(Int16 lUnitId, ref RecorderItem lRecItem)
        {
            // Buildでユニットの内部情報までは反映されない。
            // ユニットの内部情報を画面に反映したければReloadする。

            // unitidを比較
            if (lUnitId != lRecItem.UnitID)
            {
                return;
            }

            // LogicalIDを比較
            int hlssts = GetHlsStsbyRecLID(lUnitId, lRecItem.DvrID);
            // Recorder items keep their unit ID as a short, so it is compared directly above, and
            // DvrID serves as the logical ID for the lookup.
            lRecItem.UpdateDispHlsStatus(hlssts);
        }

        /// <summary>
        /// Recorder counterpart of GetHlsStsbyCamLID, reading RecorderDataTable, with the same
        /// fallback to 0.
        /// </summary>
        private int GetHlsStsbyRecLID(Int16 lUnitId, int recLID)
        {
            int ret = 0;
            try
            {
                DataRow[] drs = RecorderDataTable.Select("UnitID = " + lUnitId.ToString() + " AND LogicalID = " + recLID.ToString());

                foreach (DataRow dr in drs)
                {
                    //収集はしていない。あくまでXMLから
                    int.TryParse(dr["HlsStatus"].ToString(), out ret);
                    break;
                }
            }
            catch (Exception)
            {
            }
            return ret;
        }


        /// <summary>
        /// Redraws the loaded unit's header from the rows already in the tables, without fetching
        /// XML, and stores the new tree type. If no header matches Now_Select_UnitID, nothing is
        /// redrawn but the tree type is still stored. Any value other than 1 takes the grouped
        /// path. Every ItemList child is cast to CameraUnitGroup, so this expects the per-unit
        /// layout.
        /// </summary>
        internal void Rebulid(int iCameraTreeType)
        {
            CameraUnitGroup tmp = null;
            for (int i = 0; i < ItemList.Children.Count; i++)
            {
                if (((CameraUnitGroup)ItemList.Children[i]).UnitID == Now_Select_UnitID)
                {
                    tmp = ItemList.Children[i] as CameraUnitGroup;
                    break;
                }
            }
            if (tmp != null)
            {
                tmp.RemoveItem();
                
                if (iCameraTreeType == 1)
                {
                    DataView CamDV = cameraDataTable.DefaultView;
                    CamDV.Sort = "LogicalID ASC";
                    tmp.addItem(cameraDataTable, XML_INFO.iPROSetup);
                }
                else
                {
                    // The group list follows the table's row order and is capped at
                    // MAX_CAM_GROUP_NUM, as in the load paths.
                    List<int> CamGroupIDList = new List<int>();
                    foreach (DataRow row in cameraDataTable.Rows)
                    {
                        if (CamGroupIDList.Count >= MAX_CAM_GROUP_NUM)
                        {
                            break;
                        }

                        if (CamGroupIDList.Contains((int)row["CamGroupID"]) == false)
                        {
                            CamGroupIDList.Add((int)row["CamGroupID"]);
                        }
                    }

                    //GroupIDの-1のものは後ろにまわす
                    if (CamGroupIDList.Contains(-1))
                    {
                        CamGroupIDList.Remove(-1);
                        CamGroupIDList.Add(-1);
                    }

                    // The sort is set after the group list is built. For values other than 0 and
                    // 2, the view keeps whatever sort it already had.
                    DataView CamDV = cameraDataTable.DefaultView;
                    if (iCameraTreeType == 0)
                    {
                        CamDV.Sort = "CamGroupID ASC,LogicalID ASC";
                    }
                    else if (iCameraTreeType == 2)
                    {
                        CamDV.Sort = "CamGroupID ASC,Title ASC";
                    }
                    tmp.addGroup(CamGroupIDList, cameraDataTable, XML_INFO.iPROSetup);
                }
                // Recorders are re-added from RecorderDataTable as it stands, even when it is
                // empty.
                tmp.addRecorder(RecorderDataTable, XML_INFO.iPROSetup);

                // Resize runs after all the content is added, so the header height fits it.
                tmp.Resize();
            }
            _iCameraTreeType = iCameraTreeType;
        }

        /// <summary>
        /// Load for the global layout. It clears the tree and the tables and reads the unit list.
        /// It then loads every unit's cameras into cameraDataTable and every unit's recorders into
        /// RecorderDataTable, and lists groups or cameras, followed by recorders, directly in
        /// ItemList. A failed unit request or a list without the home unit leaves the panel empty,
        /// and the caller is not told. XML_INFO must be set first.
        /// </summary>
        internal void setXMLGlobal(int iCameraTreeType)
        {
            _iCameraTreeType = iCameraTreeType;
            Now_Sel_LogicID = -1;
            Now_Select_Type = -1;

            AllItemRemove();
            if (cameraDataTable.Rows.Count > 0)
            {
                cameraDataTable.Clear();
            }
            if (RecorderDataTable.Rows.Count > 0)
            {
                RecorderDataTable.Clear();
            }
            if (BackupRecorderDataTable.Rows.Count > 0)
            {
                BackupRecorderDataTable.Clear();
            }

            sHomeUnitID = XML_INFO.UnitID;

            // Unlike getUnitData, this creates no header controls; the unit list only decides
            // which units to load.
            ResultDat tmpResult = XML_INFO.getStructureList((int)XMLServerInfo.TABLE_TYPE.StructureInfo_Unit, 0, sHomeUnitID);
            if (tmpResult.ErrorCode != -1)
            {
                Dictionary<Int16, String> unit = new Dictionary<Int16, String>();

                XElement node = XElement.Parse(tmpResult.XmlData);
                IEnumerable<XElement> list = node.Descendants("Unit").Select(n => n);
                foreach (XElement unit_node in list)
                {
                    try
                    {
                        // Bad UnitID attributes are skipped and repeated IDs keep their last name,
                        // as in getUnitData.
                        unit[((Int16)unit_node.Attribute("UnitID"))] = (string)unit_node.Attribute("UnitName");
                    }
                    catch
                    {
                    }
                }
                SortedDictionary<Int16, String> sdict_unit = new SortedDictionary<short, string>(unit);
                if (sdict_unit.Keys.Contains(this.sHomeUnitID))
                {
                    // The home unit's recorders are imported first and the other units' follow in
                    // ascending ID order, so the home unit's recorders head the table.
                    setRecorderGlobalTable(this.sHomeUnitID, sdict_unit[this.sHomeUnitID]);
                    foreach (Int16 i in sdict_unit.Keys)
                    {
                        // Cameras load for every unit, the home unit included, in ascending ID
                        // order, and a failed request for one unit is ignored.
                        setCameraDataTable(i, sdict_unit[i]);
                        if (i != this.sHomeUnitID)
                        {
                            setRecorderGlobalTable(i, sdict_unit[i]);
                        }
                    }
                    
                    if (cameraDataTable.Rows.Count > 0)
                    {
                        if (iCameraTreeType == 0 || iCameraTreeType == 2)
                        {
                            // Sort for type 0, replaced by the Title ordering just below when the
                            // type is 2.
                            cameraDataTable.DefaultView.Sort = "CamGroupID ASC,LogicalID ASC";
                            if (iCameraTreeType == 2)
                            {
                                DataView CamDV = cameraDataTable.DefaultView;
                                CamDV.Sort = "CamGroupID ASC,Title ASC";
                            }

                            // Unlike the per-unit paths, this group list has no MAX_CAM_GROUP_NUM
                            // cap.
                            List<int> CamGroupIDList = new List<int>();
                            foreach (DataRow row in cameraDataTable.Rows)
                            {
                                if (CamGroupIDList.Contains((int)row["CamGroupID"]) == false)
                                {
                                    CamGroupIDList.Add((int)row["CamGroupID"]);
                                }
                            }

                            //GroupIDの-1のものは後ろにまわす
                            if (CamGroupIDList.Contains(-1))
                            {
                                CamGroupIDList.Remove(-1);
                                CamGroupIDList.Add(-1);
                            }

                            // Each group becomes a top-level CameraGroup in ItemList, filled from
                            // the sorted DefaultView.
                            AddCameraGroup(CamGroupIDList, cameraDataTable);
                        }
                        else if (iCameraTreeType == 1)
                        {
                            cameraDataTable.DefaultView.Sort = "LogicalID ASC";

                            // Flat mode adds one CameraItem per row straight to ItemList, in
                            // LogicalID order.
                            AddCameraItem(cameraDataTable.DefaultView);
                        }
                    }
                    if (RecorderDataTable.Rows.Count > 0)
                    {
                        // Recorders follow the cameras as top-level RecorderItems, in the order
                        // they were imported.
                        AddRecorderItem(RecorderDataTable.DefaultView);
                    }
                }
            }
        }

        /// <summary>
        /// Adds one top-level CameraGroup per ID in CamGroupIDList, in list order, and fills each
        /// with a CameraItem for every matching row of the table's DefaultView, so the rows appear
        /// in the view's current sort. Every group and item gets this panel's handlers, which
        /// AllItemRemove later detaches.
        /// </summary>
        private void AddCameraGroup(List<int> CamGroupIDList, DataTable CameraDataTable)
        {
            DataView CamDV = CameraDataTable.DefaultView;

            foreach (int camGrp in CamGroupIDList)
            {
                CameraGroup camgrp = new CameraGroup();
                camgrp.onToggleClicked += new System.Windows.RoutedEventHandler(cam_grp_onToggleClicked);

                if (camGrp == -1)
                {
                    camgrp.GroupName = STR_NO_GROUP_NAME;

                    ItemList.Children.Add(camgrp);

                    // RowFilter narrows the shared DefaultView to one group while keeping its
                    // sort, and it is reset at the end.
                    CamDV.RowFilter = "CamGroupID = " + camGrp.ToString();
                    for (int i = 0; i < CamDV.Count; i++)
                    {
                        CameraItem tmpCamItem = new CameraItem();
                        tmpCamItem.SetupItem(CamDV[i].Row, 1, XML_INFO.iPROSetup);
                        tmpCamItem.Clicked += new System.Windows.RoutedEventHandler(lCam_Clicked);
                        tmpCamItem.RequireGetImage += new EventHandler(lCam_RequireGetImage);
                        tmpCamItem.MonitorControlCustomizeSetting = this.MonitorControlCustomizeSetting;
                        camgrp.stkPanel.Children.Add(tmpCamItem);
                        // The toggle button becomes visible only once the group holds at least one
                        // camera.
                        camgrp.togBut.Visibility = System.Windows.Visibility.Visible;
                        tmpCamItem = null;
                    }
                    camgrp = null;
                }
                else
                {
                    CamDV.RowFilter = "CamGroupID = " + camGrp.ToString();
                    // Every ID in the list came from the table, so the filtered view has at least
                    // one row and index 0 exists. The group name is taken from that first row.
                    string camGrpName = CamDV[0]["CamGroupName"] as string;
                    if (string.IsNullOrEmpty(camGrpName) == false)
                    {
                        // Group 5 with the name " Lobby " is titled "5_Lobby", and a group with no
                        // name is titled just "5".
                        camgrp.GroupName = camGrp.ToString() + "_" + camGrpName.Trim();
                    }
                    else
                    {
                        camgrp.GroupName = camGrp.ToString();
                    }
                    ItemList.Children.Add(camgrp);
                    for (int i = 0; i < CamDV.Count; i++)
                    {
                        CameraItem tmpCamItem = new CameraItem();
                        tmpCamItem.SetupItem(CamDV[i].Row, 1, XML_INFO.iPROSetup);
                        tmpCamItem.Clicked += new System.Windows.RoutedEventHandler(lCam_Clicked);
                        tmpCamItem.RequireGetImage += new EventHandler(lCam_RequireGetImage);
                        tmpCamItem.MonitorControlCustomizeSetting = this.MonitorControlCustomizeSetting;

                        camgrp.stkPanel.Children.Add(tmpCamItem);
                        camgrp.togBut.Visibility = System.Windows.Visibility.Visible;
                        tmpCamItem = null;
                    }

                    camgrp = null;
                }
            }
            // Clearing the filter restores the full view for later sorts, lookups and
            // AddCameraItem.
            CamDV.RowFilter = null;
        }

        /// <summary>
        /// Toggle for top-level groups in the global layout. It collapses the group to 25 or grows
        /// it by the content's ActualHeight, and there is no parent header to resize.
        /// </summary>
        private void cam_grp_onToggleClicked(object sender, RoutedEventArgs e)
        {
            CameraGroup cg = sender as CameraGroup;

            if (cg != null)
            {
                if (cg.isOpened)
                {
                    cg.Height = 25;
                    cg.isOpened = false;
                }
                else
                {
                    cg.Height = cg.Height + cg.stkPanel.ActualHeight;
                    cg.isOpened = true;
                }
            }
        }

        /// <summary>
        /// Adds one CameraItem per view row in the view's order, each wired to forward clicks and
        /// image requests.
        /// </summary>
        private void AddCameraItem(DataView CamDV)
        {
            for (int i = 0; i < CamDV.Count; i++)
            {
                CameraItem tmpCamItem = new CameraItem();
                tmpCamItem.SetupItem(CamDV[i].Row, 1, XML_INFO.iPROSetup);
                tmpCamItem.Clicked += new System.Windows.RoutedEventHandler(lCam_Clicked);               

                tmpCamItem.RequireGetImage += new EventHandler(lCam_RequireGetImage);
                tmpCamItem.MonitorControlCustomizeSetting = this.MonitorControlCustomizeSetting;

                ItemList.Children.Add(tmpCamItem);
            }
        }

        /// <summary>
        /// Forwards a camera item's click with the sender and arguments the item supplied.
        /// </summary>
        private void lCam_Clicked(object sender, RoutedEventArgs e)
        {
            if (onClickCameraButton != null)
            {
                onClickCameraButton(sender, e);
            }
        }

        /// <summary>
        /// Adds one RecorderItem per view row and gives each the device image lookup table.
        /// </summary>
        private void AddRecorderItem(DataView RecDV)
        {
            for (int i = 0; i < RecDV.Count; i++)
            {
                RecorderItem tmpRecItem = new RecorderItem();
                tmpRecItem.onItemClicked += new System.Windows.RoutedEventHandler(rec_grp_onItemClicked);
                tmpRecItem.SetupItem(RecDV[i].Row, 0, XML_INFO.iPROSetup, hs_dvrImgPath);

                ItemList.Children.Add(tmpRecItem);
            }
        }

        private void rec_grp_onItemClicked(object sender, RoutedEventArgs e)
        {
            if (onClickRecTitleButton != null)
            {
                onClickRecTitleButton(sender, e);
            }
        }

        /// <summary>
        /// Redraws the global layout from the tables already loaded, without fetching XML, and
        /// stores the new tree type. Type 1 gives a flat camera list; any other value gives groups,
        /// sorted by LogicalID for 0 and by Title for 2.
        /// </summary>
        internal void RebulidGlobal(int iCameraTreeType)
        {
            AllItemRemove();

            if (iCameraTreeType == 1)
            {
                cameraDataTable.DefaultView.Sort = "LogicalID ASC";
                AddCameraItem(cameraDataTable.DefaultView);
            }
            else
            {
                List<int> CamGroupIDList = new List<int>();
                // Like setXMLGlobal, this applies no MAX_CAM_GROUP_NUM cap.
                foreach (DataRow row in cameraDataTable.Rows)
                {
                    // As in Rebulid, the sort for grouped items is set after the group list is
                    // built.
                    if (CamGroupIDList.Contains((int)row["CamGroupID"]) == false)
                    {
                        CamGroupIDList.Add((int)row["CamGroupID"]);
                    }
                }

                //GroupIDの-1のものは後ろにまわす
                if (CamGroupIDList.Contains(-1))
                {
                    CamGroupIDList.Remove(-1);
                    CamGroupIDList.Add(-1);
                }

                if (iCameraTreeType == 0)
                {
                    cameraDataTable.DefaultView.Sort = "CamGroupID ASC,LogicalID ASC";
                }
                else if (iCameraTreeType == 2)
                {
                    cameraDataTable.DefaultView.Sort = "CamGroupID ASC,Title ASC";
                }

                AddCameraGroup(CamGroupIDList, cameraDataTable);
            }

            // Recorders are always re-added after the cameras.
            AddRecorderItem(RecorderDataTable.DefaultView);
            _iCameraTreeType = iCameraTreeType;
        }

        /// <summary>
        /// Empties ItemList from the front. Unit headers are asked to remove their own content. For
        /// global-layout children, the handlers this class attached are detached first, so removed
        /// controls no longer forward events. Removing with a newly created delegate works because
        /// delegates compare equal by target and method.
        /// </summary>
        private void AllItemRemove()
        {
            while (ItemList.Children.Count > 0)
            {
                if (ItemList.Children[0] is CameraUnitGroup)
                {
                    (ItemList.Children[0] as CameraUnitGroup).RemoveItem();
                }
                else if (ItemList.Children[0] is CameraGroup)
                {
                    CameraGroup cg = ItemList.Children[0] as CameraGroup;
                    cg.onToggleClicked -= new System.Windows.RoutedEventHandler(cam_grp_onToggleClicked);

                    // The foreach casts each child of a group to CameraItem. This holds for groups
                    // built by AddCameraGroup, which adds nothing but CameraItems.
                    foreach (CameraItem ci in cg.stkPanel.Children)
                    {
                        ci.Clicked -= new RoutedEventHandler(lCam_Clicked);
                        ci.RequireGetImage -= new EventHandler(lCam_RequireGetImage);
                    }
                }
                else if (ItemList.Children[0] is CameraItem)
                {
                    (ItemList.Children[0] as CameraItem).Clicked -= new System.Windows.RoutedEventHandler(lCam_Clicked);
                    (ItemList.Children[0] as CameraItem).RequireGetImage -= new EventHandler(lCam_RequireGetImage);
                }
                else if (ItemList.Children[0] is RecorderItem)
                {
                    (ItemList.Children[0] as RecorderItem).onItemClicked -= new System.Windows.RoutedEventHandler(rec_grp_onItemClicked);
                }

                // Removal always takes index 0, so the loop ends when the collection is empty.
                ItemList.Children.RemoveAt(0);
            }
        }

        /// <summary>
        /// Managed cleanup only. It clears the image lookup and disposes the camera and recorder
        /// tables, after which GlobalCamTable and RecTable return null. With disposing false
        /// nothing happens.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                hs_dvrImgPath.Clear();
                hs_dvrImgPath = null;

                cameraDataTable.Dispose();
                cameraDataTable = null;
                RecorderDataTable.Dispose();
                RecorderDataTable = null;
            }
        }

        /// <summary>
        /// Standard dispose pattern: the cleanup runs, then finalization is suppressed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }



        /// <summary>
        /// 画像取り込み要求イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lCam_RequireGetImage(object sender, EventArgs e)
        {
            // Child image requests are re-raised through requireGetImage with the child's sender;
            // nothing happens when no handler is attached.
            if (requireGetImage != null)
            {
                requireGetImage(sender, e);
            }
        }

        /// <summary>
        /// Same forwarding for requests that arrive through a unit header in the per-unit layout.
        /// </summary>
        private void CameraPanel_RequireGetImaged(object sender, EventArgs e)
        {
            if (requireGetImage != null)
            {
                requireGetImage(sender, e);
            }
        }


        /// <summary>
        /// Customize setting given to every unit header and camera item when it is created. Set it
        /// before loading, because assigning it later does not reach children that already exist.
        /// </summary>
        public CALRIVEX.control.GUI.LPanel.ClsMonitorControlCustomizeSetting MonitorControlCustomizeSetting { get; set; }


    }


}
