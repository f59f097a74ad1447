/*
 * Builds a WPF list of monitor groups from two server XML documents. setXML first makes one home
 * group per controller (CCNumber, treated as 1 when zero) from ClientMon entries. It then collects
 * distinct numeric DevIds from Monitor entries and either adds a group per DevId or, in the
 * ID-sorted mode, puts every monitor into the first group. W_MonGrp_H, HomeMonitorID and the
 * ItemList children are shared state, so the home pass must run before the DevId pass, which
 * matches each DevId's first monitor against W_MonGrp_H to decide whether it fills a home group.
 * Group clicks, double clicks and title clicks are relayed to this control's own events, and the
 * selection border, home-monitor check and channel lookups all read back the groups built here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Linq;
using CALRIVEX.control.GUI.LPanel;
using CALRIVEX.Lib.Common;
using CALRIVEX.Lib.XML;
using CALRIVEX.Lib.WriteLog;


namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// Interaction logic for MonitorPanel.xaml
    /// </summary>
    public partial class MonitorPanel : UserControl
    {
        /// <summary>
        /// Source of both XML documents; setXML and GetGroupInfo dereference it without a null
        /// check, so it must be assigned before either is called.
        /// </summary>
        public XMLServerInfo XML_INFO { get; set; }
        /// <summary>
        /// eh, ei and ej are raised only from grp_GroupClicked and grp_GroupDClicked; a double
        /// click goes to ej when the item is locked and to ei otherwise, so a subscriber gets
        /// exactly one of the two per double click.
        /// </summary>
        private RoutedEventHandler eh;                              //item以降のクリックイベントハンドラ(MonitorPanel)
        private MouseButtonEventHandler ei;                         //item以降の左ダブルクリック処理(IsLocked=false時のみ発生)ハンドラ(MonitorPanel)
        private EventHandler ej;                                    //item以降の左ダブルクリック処理(IsLocked=trueのみ発生)ハンドラ(MonitorPanel)
        public event RoutedEventHandler onClickMonitorItem          //item以降のクリックイベントフック(MonitorPanel)
        {
            add { this.eh += value; }
            remove { this.eh -= value; }
        }
        public event MouseButtonEventHandler onDClickMonitorItem    //item以降の左ダブルクリック処理(IsLocked=false時のみ発生)フック(MonitorPanel)
        {
            add { this.ei += value; }
            remove { this.ei -= value; }
        }
        public event EventHandler onReleaseEvent                    //item以降の左ダブルクリック処理(IsLocked=trueのみ発生)フック(MonitorPanel)
        {
            add { this.ej += value; }
            remove { this.ej -= value; }
        }
        /// <summary>
        /// Raised only through msw_onMonitoDivided, when a split-settings window opened from a
        /// group title reports a division.
        /// </summary>
        private EventHandler ek;//<--タイトル左クリックイベント
        public event EventHandler onSeparateEvent
        {
            add { this.ek += value; }
            remove { this.ek -= value; }
        }
        /// <summary>
        /// Receives parse errors met while groups are built, always with a null sender; the failing
        /// element or title is skipped and the build goes on, except the outer catch in
        /// analyzeXMLFromFourCtrlInfo, which stops the remaining controllers.
        /// </summary>
        private EventHandler<XmlAnalyzeArgs> el = null;
        public event EventHandler<XmlAnalyzeArgs> onXmlAnalzeException
        {
            add { this.el += value; }
            remove { this.el -= value; }
        }
        /// <summary>
        /// LogicalID whose border is currently shown; setXML clears it when it empties the list,
        /// and setMonItemBorderVisibility uses it to find the item whose border must be hidden.
        /// </summary>
        private string c_MonitorID;
        /// <summary>
        /// Loaded as a new BitmapImage for each group's split icon; the relative URI is used
        /// exactly as written.
        /// </summary>
        private const string img_path = @"..\Resources\screen\asm970_monitorsplit.png";//<--タイトル左隅の分割アイコンのパス
        /// <summary>
        /// OWN_MONITOR and GXD_MONITOR are matched as substrings of a monitor's Model, which
        /// decides the device type shown in the split window and by isHomeMonitor.
        /// </summary>
        private const string OWN_MONITOR = "ASM970";
        private const string GXD_MONITOR = "GXD";
        /// <summary>
        /// Caps the running item count for non-home groups; the check comes before a group is
        /// added, so a group goes in whole while the count is below 512: 510 items plus a group of
        /// 4 ends at 514.
        /// </summary>
        private const int MAX_MONITOR_NUM = 512;
        /// <summary>
        /// Caps monitors whose Model contains GXD_MONITOR; it is tested together with
        /// MAX_MONITOR_NUM before a group is accepted.
        /// </summary>
        private const int MAX_GXD_MONITOR_NUM = 100;
        /// <summary>
        /// Receives trace and error log lines; each logging site checks it for null first, so
        /// logging is optional.
        /// </summary>
        private EventHandler<RecvArg> em = null;
        public event EventHandler<RecvArg> onNotifyLogMessage
        {
            add { this.em += value; }
            remove { this.em -= value; }
        }

        /// <summary>
        /// One slot per controller. analyzeXMLFromFourCtrlInfo fills each slot with a hidden
        /// reference group, and analyzeXml replaces a slot with the visible home group once that
        /// group's monitors are added.
        /// </summary>
        private MonitorGroup[] W_MonGrp_H;  //ホームモニタ用
        /// <summary>
        /// Sized in mode 0 to the number of distinct DevIds; at most one group is added per DevId,
        /// so the index j stays inside it.
        /// </summary>
        private MonitorGroup[] W_MonGrp_O;  //その他モニタ用

        /// <summary>
        /// Keys are "channel_controllerNumber" strings and values are logical monitor IDs. The
        /// dictionary is filled from ClientMon data, then cleared and rebuilt from Monitor channels
        /// in mode 0; SearchHomeMonitorId reads it.
        /// </summary>
        private Dictionary<string, short> HomeMonitorID; //システム上のモニタNoを返す

        /// <summary>
        /// Zero is treated as one controller when W_MonGrp_H is sized and the home groups are
        /// built, but SearchHomeMonitorChannel loops exactly CCNumber times, so with zero it finds
        /// nothing.
        /// </summary>
        public int CCNumber = 0; //CC台数

        /// <summary>
        /// モニタ系統 全台の区分数を取得
        /// </summary>
        /// <returns>区分数</returns>
        public delegate int GetAreaNumberDelegate();
        /// <summary>
        /// Handed to every group through GetAreaNumber, which returns 0 while this is unset.
        /// </summary>
        public GetAreaNumberDelegate GetAreaNumberCall;

        

        /// <summary>
        /// モニタ情報表示クラスコンストラクタ
        /// </summary>
        public MonitorPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// XMLファイル解析
        /// </summary>
        /// <param name="area_number">エリア番号</param>
        /// <param name="iMonitorTreeType">0:HOME(CtrlInfo)，1:MonitorID</param>
        public long setXML(short area_number, int iMonitorTreeType)
        {
            // Everything below rebuilds ItemList from scratch. It returns -1 if either XML fetch
            // reports ErrorCode -1, and 0 otherwise.
            if (this.em != null)
                em(this, new RecvArg("[CALL][MonitorPanel] setXML", LogLevel.Trace));

            //表示モニター情報クリア
            int old_num = this.ItemList.Children.Count;
            // Clearing c_MonitorID with the old groups keeps setMonItemBorderVisibility from
            // looking for a previous selection that is no longer displayed.
            if (old_num != 0)
            {
                c_MonitorID = null;
                this.ItemList.Children.RemoveRange(0, old_num);
            }

            //ControlInformation-Informationタグ抽出
            ResultDat xmldat = new ResultDat();
            // The ResultDat allocated above is replaced by this call's result; an ErrorCode of -1
            // stops here before any group exists.
            xmldat = XML_INFO.getServerInfomation;
            if (xmldat.ErrorCode == -1)
            {
                if (this.em != null)
                    em(this, new RecvArg("[ERROR][MonitorPanel] The error occurred by acquiring the XML data.", LogLevel.Error));

                return -1;
            }
            string c_xmldoc = xmldat.XmlData;



            //ControlInformation-Informationデータ解析
            int arySize;
            if (CCNumber == 0)
                arySize = 1;
            else
                arySize = CCNumber;

            // Reallocated on every call, so reference groups from an earlier build are never
            // matched by the passes below.
            W_MonGrp_H = new MonitorGroup[arySize];
            // Mode 0 titles the groups HOME_MONITOR_1, HOME_MONITOR_2 and so on; mode 1 titles
            // every group MonitorStyle and hides its reference items. Any other value builds no
            // groups and leaves every slot null.
            if (iMonitorTreeType == 0)
                this.analyzeXMLFromFourCtrlInfo(c_xmldoc, area_number, "HOME_MONITOR_");
            else if (iMonitorTreeType == 1)
                this.analyzeXMLFromFourCtrlInfo(c_xmldoc, area_number, "MonitorStyle");


            c_xmldoc = null;
            //Monitor-ClientMonタグ抽出
            ResultDat xmldat2 = new ResultDat();

            // If this second fetch fails, -1 is returned but the home groups already added stay in
            // ItemList.
            xmldat2 = XML_INFO.getStructureList(3, 0, XML_INFO.UnitID);
            if (xmldat2.ErrorCode == -1)
            {
                if (this.em != null)
                    em(this, new RecvArg("[ERROR][MonitorPanel] The error occurred by acquiring the XML data.", LogLevel.Error));

                return -1;
            }
            string m_xmldoc = xmldat2.XmlData;

            //タイトルデータ
            string[] titlestr = getTitleData(m_xmldoc, area_number);

            // After sorting only numeric DevIds and possibly the msg1203 placeholder remain,
            // padded with null slots that both analyzers skip.
            string[] title_array = sortTitle(titlestr);



            //Monitor-ClientMonデータ解析
            if (iMonitorTreeType == 0)
            {
                this.W_MonGrp_O = new MonitorGroup[titlestr.Length];
                // Must follow the home pass, because analyzeXml writes into
                // ItemList.Children[count], the count-th home group added by
                // analyzeXMLFromFourCtrlInfo.
                analyzeXml(title_array, m_xmldoc, area_number);
            }
            else if (iMonitorTreeType == 1)
            {
                // This mode does not reallocate W_MonGrp_O; it gathers every item into ItemList's
                // first group instead.
                analyzeXml_IDsort(title_array, m_xmldoc, area_number);
            }

            m_xmldoc = null;
            titlestr = null;
            title_array = null;

            // Also reached when iMonitorTreeType is neither 0 nor 1.
            return 0;
        }

        /// <summary>
        /// MonitorStyleからの情報取得
        /// </summary>
        /// <param name="area">CC台ID情報(文字列)</param>
        /// <param name="lid">論理ID(文字列)</param>
        /// <param name="items"></param>
        /// <param name="devId">モニター系統名</param>
        /// <param name="title"></param>
        /// <param name="devType">機器形名</param>
        /// <returns>True:成功，False:失敗</returns>
        public bool GetGroupInfo(string area, string lid, out List<MonitorItem> items, out string devId, out string title, out string devType, out int homemonitorgroupidx)
        {
            // Finds a monitor by padded LogicalID and area, then lists every monitor that shares
            // its DevId in any area, and reports the home group title and slot if lid belongs to a
            // home group. Any exception ends in false.
            bool bRet = false;
            ResultDat xmldat = null;
            XElement docRoot = null;
            IEnumerable<XElement> elements = null;
            MonitorItem monitorItem = null;
            XmlReader reader = null;
            string strChnl, strDevid, strTitle;
            int i;
            MonitorGroup monGrp;

            items = new List<MonitorItem>();
            devId = null;
            title = null;
            devType = null;
            homemonitorgroupidx = -1;

            try
            {
                xmldat = new ResultDat();
                xmldat = XML_INFO.getStructureList(3, 0, XML_INFO.UnitID);
                if (xmldat.ErrorCode == -1)
                {
                    if (this.em != null)
                        em(this, new RecvArg("[ERROR][MonitorPanel] The error occurred by acquiring the XML data.", LogLevel.Error));
                    return bRet;
                }
                // A parse error or any later exception falls into the empty catch, so the caller
                // gets false plus whatever items were added up to that point.
                docRoot = XElement.Parse(xmldat.XmlData);

                // LogicalID 7 is compared as "0007", so lid must be four-digit padded; a Monitor
                // without LogicalID or AreaID makes the int cast throw, which ends the lookup with
                // false.
                elements = docRoot.Descendants("Monitor").Where(n => ((int)n.Attribute("LogicalID")).ToString("D4") == lid && ((int)n.Attribute("AreaID")).ToString() == area);
                // Only the first match supplies devId and devType.
                foreach (var element in elements)
                {
                    devId = (string)element.Attribute("DevId");
                    devType = (string)element.Attribute("Model");
                    break;
                }
                // When nothing matched, dev is null; an attribute Value is never null, so no items
                // are found and the method still returns true with an empty list and a null title.
                string dev = devId;
                elements = docRoot.Descendants("Monitor").Where(n => n.Attribute("DevId") != null && n.Attribute("DevId").Value.ToString() == dev);
                foreach (var element in elements)
                {
                    monitorItem = new MonitorItem();
                    // The reader walks the element's whole subtree, so a Chnl attribute on any
                    // descendant also counts, and the last one read wins.
                    reader = element.CreateReader();
                    strChnl = string.Empty;
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            while (reader.MoveToNextAttribute())
                            {
                                string xmlKey = reader.Name;
                                if (xmlKey != null)
                                {
                                    switch (xmlKey)
                                    {
                                        case "Chnl":
                                            strChnl = reader.Value;
                                            break;
                                    }
                                }
                            }
                        }
                    }
                    reader.Close();
                    reader = null;

                    monitorItem.LogicalID = ((int)element.Attribute("LogicalID")).ToString("D4");
                    // Chnl "3" becomes "03" with no offset, unlike the ClientMon channels, which
                    // are shifted up by one.
                    if (string.IsNullOrEmpty(strChnl))
                        monitorItem.ChnlID = string.Empty;
                    else
                        monitorItem.ChnlID = int.Parse(strChnl).ToString("00");
                    monitorItem.Model = (string)element.Attribute("Model");

                    strDevid = element.Attribute("DevId").Value.ToString();
                    // DevId "12" with Title " Lobby " gives "12_Lobby"; a blank Title falls back
                    // to "DevId_Model", then to DevId alone. A missing Title attribute makes Trim
                    // throw, so the method returns false.
                    if (strDevid != "No NAME" && !strDevid.Equals(Properties.Resources.msg1203))
                    {
                        strTitle = (string)element.Attribute("Title");
                        strTitle = strTitle.Trim();
                        if (!string.IsNullOrEmpty(strTitle))
                            monitorItem.Title = strDevid + "_" + strTitle;
                        else
                            if (!string.IsNullOrEmpty(monitorItem.Model))
                                monitorItem.Title = strDevid + "_" + monitorItem.Model;
                            else
                                monitorItem.Title = strDevid;
                    }
                    else
                        monitorItem.Title = strDevid;

                    // Only the first item sets title. If lid appears in a W_MonGrp_H group, that
                    // group's TitleString replaces it and homemonitorgroupidx records the slot;
                    // otherwise the index stays -1.
                    if (string.IsNullOrEmpty(title))
                    {
                        title = monitorItem.Title;
                        for (i = 0; i < W_MonGrp_H.Length; i++)
                        {
                            monGrp = W_MonGrp_H[i];
                            if (monGrp != null)
                            {
                                foreach (MonitorItem item in monGrp.stkPanel.Children)
                                {
                                    if (lid == item.LogicalID)
                                    {
                                        title = monGrp.TitleString;
                                        homemonitorgroupidx = i;
                                        break;
                                    }
                                }
                                // title differs from the item title only after a match replaced
                                // it, so this stops the scan at the first home group containing
                                // lid.
                                if (title != monitorItem.Title)
                                    break;
                            }
                        }
                    }

                    items.Add(monitorItem);

                }
                docRoot = null;
                elements = null;
                bRet = true;
            }
            catch
            {
            }

            return bRet;
        }

        /// <summary>
        /// Builds one pair of groups per controller: a visible group added to ItemList, and a
        /// hidden reference group in W_MonGrp_H that holds the ClientMon monitors of that
        /// controller in the given area. It also fills HomeMonitorID from those monitors.
        /// </summary>
        private void analyzeXMLFromFourCtrlInfo(string c_xmldoc, short area_number, string strGroupTitle)
        {
            if (this.em != null)
                em(this, new RecvArg("[CALL][MonitorPanel] analyzeXMLFromFourCtrlInfo", LogLevel.Trace));

            // Created fresh here, so HomeMonitorID exists only after setXML has reached this
            // point.
            this.HomeMonitorID = new Dictionary<string, short>();

            int CCCount;

            if (CCNumber == 0)
                CCCount = 1;
            else
                CCCount = CCNumber;

            for (int i = 0; i < CCCount; i++)
            {
                int Number = i + 1;
                // The document is reparsed on each pass; the query selects ClientMon entries whose
                // ClientIndex equals the 1-based controller number and whose parent's AreaID
                // equals area_number.
                XElement docRoot = XElement.Parse(c_xmldoc);

                MonitorGroup grp = new MonitorGroup();
                // grp is the visible group, still empty when it is added to ItemList;
                // grp_ControlInfo is never shown and exists only as the reference stored in
                // W_MonGrp_H.
                MonitorGroup grp_ControlInfo = new MonitorGroup();

                grp.onGroupClicked += new RoutedEventHandler(grp_GroupClicked);
                grp.onGroupDClicked += new MouseButtonEventHandler(grp_GroupDClicked);
                grp.onTitleClicked += new RoutedEventHandler(grp_onTitleClicked);

                grp.GetAreaNumberCall = GetAreaNumber;
                grp.MonitorControlCustomizeSetting = this.MonitorControlCustomizeSetting;



                grp.imgarea.BeginInit();
                grp.imgarea.Source = new BitmapImage(new Uri(img_path, UriKind.RelativeOrAbsolute));
                grp.imgarea.EndInit();
                // MonitorStyle mode gives every controller the same title; otherwise controller 2
                // gets HOME_MONITOR_2.
                if (strGroupTitle.Equals("MonitorStyle"))
                {
                    grp.TitleString = strGroupTitle;
                }
                else
                {
                    grp.TitleString = strGroupTitle + Number.ToString();
                }

                try
                {
                    // A missing or non-numeric ClientIndex or AreaID throws when Count() runs the
                    // query; the outer catch below handles it and ends the loop.
                    IEnumerable<XElement> elements = docRoot.Descendants("ClientMon").Where(n => int.Parse(n.Attribute("ClientIndex").Value) == Number && short.Parse(n.Parent.Attribute("AreaID").Value) == area_number);
                    ControllerItemInfo[] itemAry = new ControllerItemInfo[elements.Count()];
                    int itemArySize = 0;
                    foreach (var element in elements)
                    {
                        try
                        {
                            string strChnl = (string)element.Attribute("Chnl");
                            itemAry[itemArySize] = new ControllerItemInfo();
                            itemAry[itemArySize].C_LogicalID = ((int)element.Attribute("LogicalID")).ToString("D4");
                            // The displayed channel is one more than the XML value: Chnl "0"
                            // becomes "01".
                            itemAry[itemArySize].C_Chnl = (int.Parse(strChnl) + 1).ToString("00");
                            itemAry[itemArySize].C_Model = (string)element.Attribute("Model");
                            itemArySize = itemArySize + 1;
                            // The key uses the raw Chnl text, so Chnl "0" on controller 1 stores
                            // "0_1"; a repeated key keeps the last LogicalID.
                            HomeMonitorID[((string)element.Attribute("Chnl") + "_" + Number.ToString())] =
                                (short)(int)element.Attribute("LogicalID");
                        }
                        catch
                        {
                            // A bad element is reported and skipped; itemArySize is not advanced
                            // for it, so its slot is reused or trimmed.
                            if (this.el != null)
                            {
                                string errMes = "";
                                errMes = "[ERROR][MonitorPanel] XML Parse Error occurred in the middle of the analysis processing.";
                                this.el(null, new XmlAnalyzeArgs(errMes));
                            }
                        }
                    }
                    if (itemArySize != 0)
                    {
                        // Resize drops the trailing null slots left by skipped elements, which
                        // Sort would otherwise have to compare; ordering comes from
                        // ControllerItemInfo's own comparison.
                        Array.Resize(ref itemAry, itemArySize);
                        Array.Sort(itemAry);
                        foreach (ControllerItemInfo d in itemAry)
                        {
                            if (strGroupTitle.Equals("MonitorStyle"))
                                grp_ControlInfo.addItem(d.C_Chnl, d.C_LogicalID, strGroupTitle, d.C_Model, System.Windows.Visibility.Hidden);
                            else
                                grp_ControlInfo.addItem(d.C_Chnl, d.C_LogicalID, strGroupTitle, d.C_Model, System.Windows.Visibility.Visible);
                        }
                    }
                    //Top Of Monitor
                    W_MonGrp_H[i] = grp_ControlInfo;
                    // ItemList child i and W_MonGrp_H[i] now describe the same controller: the
                    // first is empty and visible, the second holds the reference items that
                    // analyzeXml matches against.
                    this.ItemList.Children.Add(grp);

                    grp = null;
                    itemAry = null;
                    docRoot = null;
                }
                catch
                {
                    if (this.el != null)
                    {
                        string errMes = "";
                        errMes = "[ERROR][MonitorPanel] XML Parse Error occurred in the middle of the analysis processing.";
                        this.el(null, new XmlAnalyzeArgs(errMes));
                    }
                    // Controllers after the failing one get no group, and their W_MonGrp_H slots
                    // stay null.
                    break;
                }
            }
        }

        /// <summary>
        /// タイトルテキストの解析と分類
        /// </summary>
        /// <param name="xmldoc">解析対象XMLデータ</param>
        /// <returns>タイトルの種類</returns>
        private string[] getTitleData(string xmldoc, short area_number)
        {
            if (this.em != null)
                em(this, new RecvArg("[CALL][MonitorPanel] getTitleData", LogLevel.Trace));

            int i = 0;
            // Collects the DevId of every Monitor in document order, with null where the attribute
            // is missing; Uniq then removes repeats.
            XElement docRoot = XElement.Parse(xmldoc);
            IEnumerable<XElement> elements = docRoot.Descendants("Monitor").Select(n => n);
            int monitorCount = elements.Count();
            string[] titleAry = new string[monitorCount];

            foreach (var element in elements)
            {
                titleAry[i] = (string)element.Attribute("DevId");
                i++;
            }

            string[] ret = Uniq(titleAry);
            titleAry = null;
            docRoot = null;
            elements = null;

            return ret;
        }

        /// <summary>
        /// 要素数が単一の配列数を返す
        /// </summary>
        /// <param name="array">入力配列</param>
        /// <returns>要素数が単一の配列数を返す</returns>
        private string[] Uniq(object[] array)
        {
            if (this.em != null)
                em(this, new RecvArg("[CALL][MonitorPanel] Uniq", LogLevel.Trace));

            // A linear Contains keeps the first-seen order; null counts as one value, so several
            // missing DevIds yield a single null.
            List<string> newArray = new List<string>();
            foreach (string value in array)
            {
                if (!newArray.Contains(value))
                {
                    newArray.Add(value);
                }
            }
            return newArray.ToArray();
        }

        /// <summary>
        /// DevId Data(string) sort
        /// </summary>
        /// <param name="srcTitle">In String be unsorted</param>
        /// <returns>Out string be sorted</returns>
        private string[] sortTitle(string[] srcTitle)
        {
            if (this.em != null)
                em(this, new RecvArg(string.Format("[CALL][MonitorPanel] sortTitle"), LogLevel.Trace));

            // The output has the same length as the input. Example: ["12","3",null,"A"] gives
            // ["3","12",null,msg1203]; "A" is dropped because it is not numeric, and the unused
            // middle slot stays null.
            string[] strRet = new string[srcTitle.Length];
            int i = 0;
            List<string> tempSList = new List<string>();
            int len = 0;
            bool exitflg = false;
            foreach (string title in srcTitle)
            {
                if (!string.IsNullOrEmpty(title))
                {
                    int tempInt = 0;
                    // DevIds that do not parse as Int32 are left out here and never get a group in
                    // either mode.
                    if (Int32.TryParse(title, out tempInt))
                    {
                        tempSList.Add(title);
                        len++;
                    }
                }
                else
                {
                    exitflg = true;
                }
            }
            // The sort is numeric, so "3" comes before "12". Each DevId keeps its original text,
            // so "007" comes back as "007".
            tempSList = tempSList.OrderBy(s => Int32.Parse(s)).ToList();

            for (i = 0; i < len; i++)
            {
                strRet[i] = tempSList[i];
            }
            //空文字は終端へ
            if (exitflg)
            {
                // The placeholder always lands in the last slot; an empty title takes up one input
                // slot, so the numeric titles never reach it.
                strRet[srcTitle.Length - 1] = Properties.Resources.msg1203;
            }
            return strRet;
        }

        /// <summary>
        /// XMLファイル解析
        /// </summary>
        /// <param name="title_ar">タイトル文字列</param>
        /// <param name="m_xmldoc">解析対象XMLファイル</param>
        /// <param name="area_number">エリア番号</param>
        private void analyzeXml(string[] title_ar, string m_xmldoc, short area_number)
        {
            // For each title, gathers that DevId's Monitor elements in the area and builds item
            // records. The records are then merged into a home group or added as a new group,
            // while i counts items added to non-home groups.
            if (this.em != null)
                em(this, new RecvArg("[CALL][MonitorPanel] analyzeXml", LogLevel.Trace));

            XElement docRoot = XElement.Parse(m_xmldoc);
            int i = 0;
            int j = 0;
            int gxd_monitor_num = 0;
            int count = 0;
            // Only keys rebuilt below from Monitor channels remain in this mode; entries made from
            // ClientMon data are discarded.
            HomeMonitorID.Clear();
            foreach (string title_s in title_ar)
            {

                // A group and its handlers are created even for titles that end up skipped; only
                // groups passed to ItemList.Children.Add are shown.
                MonitorGroup grp = new MonitorGroup();
                grp.onGroupClicked += new RoutedEventHandler(grp_GroupClicked);
                grp.onGroupDClicked += new MouseButtonEventHandler(grp_GroupDClicked);
                grp.GetAreaNumberCall = GetAreaNumber;
                grp.MonitorControlCustomizeSetting = this.MonitorControlCustomizeSetting;

                IEnumerable<XElement> elements;
                string strtitle = title_s;
                if (strtitle == null)
                    continue;
                // The msg1203 title selects monitors with no DevId; such groups get no split icon
                // and no title-click handler, so their title never opens the split window.
                if (strtitle.Equals(Properties.Resources.msg1203))
                {
                    try
                    {
                        // ToList runs the query inside this try, so a non-numeric AreaID is caught
                        // here instead of escaping from Count() below.
                        elements = docRoot.Descendants("Monitor").Where(n => String.IsNullOrEmpty((string)n.Attribute("DevId")) && short.Parse(n.Attribute("AreaID").Value) == area_number).ToList();
                    }
                    catch
                    {
                        if (this.el != null)
                        {
                            string errMes = "";
                            errMes = "[ERROR][MonitorPanel] XML Parse Error occurred in the middle of the analysis processing.";
                            this.el(null, new XmlAnalyzeArgs(errMes));
                        }
                        continue;
                    }
                }
                else
                {

                    grp.imgarea.BeginInit();
                    grp.imgarea.Source = new BitmapImage(new Uri(img_path, UriKind.RelativeOrAbsolute));
                    grp.imgarea.EndInit();
                    grp.onTitleClicked += new RoutedEventHandler(grp_onTitleClicked);

                    try
                    {
                        elements = docRoot.Descendants("Monitor").Where(n => (string)n.Attribute("DevId") == title_s && short.Parse(n.Attribute("AreaID").Value) == area_number).ToList();
                    }
                    catch
                    {
                        if (this.el != null)
                        {
                            string errMes = "";
                            errMes = "[ERROR][MonitorPanel] XML Parse Error occurred in the middle of the analysis processing.";
                            this.el(null, new XmlAnalyzeArgs(errMes));
                        }
                        continue;
                    }
                }
                MonitorItemInfo[] itemAry = new MonitorItemInfo[elements.Count()];
                int itemArySize = 0;
                foreach (var element in elements)
                {
                    try
                    {
                        // As in GetGroupInfo, the last Chnl attribute read anywhere in the
                        // element's subtree wins.
                        XmlReader reader = element.CreateReader();
                        string strChnl = string.Empty;
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                while (reader.MoveToNextAttribute())
                                {
                                    string xmlKey = reader.Name;
                                    if (xmlKey != null)
                                    {
                                        switch (xmlKey)
                                        {
                                            case "Chnl":
                                                strChnl = reader.Value;
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                        reader.Close();
                        reader = null;

                        itemAry[itemArySize] = new MonitorItemInfo();
                        itemAry[itemArySize].M_LogicalID = ((int)element.Attribute("LogicalID")).ToString("D4");
                        if (string.IsNullOrEmpty(strChnl))
                            itemAry[itemArySize].M_Chnl = string.Empty;
                        else
                            itemAry[itemArySize].M_Chnl = int.Parse(strChnl).ToString("00");
                        itemAry[itemArySize].M_AreaID = (string)element.Attribute("AreaID");
                        itemAry[itemArySize].M_SWType = (string)element.Attribute("SWType");
                        itemAry[itemArySize].M_Model = (string)element.Attribute("Model");
                        itemAry[itemArySize].M_DevId = (string)element.Attribute("DevId");
                        // TitleString is overwritten for each element, so a group ends up showing
                        // the combined title of its last readable item.
                        if (strtitle != "No NAME" && !strtitle.Equals(Properties.Resources.msg1203))
                        {
                            string tmp = (string)element.Attribute("Title");
                            tmp = tmp.Trim();
                            if (!string.IsNullOrEmpty(tmp))
                                itemAry[itemArySize].M_Title = strtitle + "_" + tmp;
                            else
                                if (!string.IsNullOrEmpty(itemAry[itemArySize].M_Model))
                                    itemAry[itemArySize].M_Title = strtitle + "_" + itemAry[itemArySize].M_Model;
                                else
                                    itemAry[itemArySize].M_Title = strtitle;
                            grp.TitleString = itemAry[itemArySize].M_Title;
                        }
                        else
                        {
                            itemAry[itemArySize].M_Title = strtitle;
                            grp.TitleString = strtitle;
                        }

                        itemArySize = itemArySize + 1;
                    }
                    catch
                    {
                        // The failing element is reported and skipped; a missing Title attribute
                        // lands here because Trim throws.
                        if (this.el != null)
                        {
                            string errMes = "";
                            errMes = "[ERROR][MonitorPanel] XML Parse Error occurred in the middle of the analysis processing.";
                            this.el(null, new XmlAnalyzeArgs(errMes));
                        }
                    }
                }
                if (itemArySize != 0)
                {
                    Array.Resize(ref itemAry, itemArySize);
                    // Placeholder and "No NAME" groups keep document order; the others use
                    // MonitorItemInfo's own comparison.
                    if (strtitle != "No NAME" && !strtitle.Equals(Properties.Resources.msg1203))
                    {
                        Array.Sort(itemAry);
                    }

                    //ChannelNoからホームモニタ配列に格納するインデックスを求める
                    int hmchNo = 0;
                    int arySize;
                    if (CCNumber == 0)
                        arySize = 1;
                    else
                        arySize = CCNumber;

                    if (itemAry[0].M_Model == "WV-ASM970 VP")
                    {
                        for (int k = 0; k < arySize; k++)
                        {
                            if (W_MonGrp_H.Length > k && W_MonGrp_H[k] != null && W_MonGrp_H[k].stkPanel != null && W_MonGrp_H[k].stkPanel.Children.Count > 0 && itemAry[0].M_LogicalID == ((MonitorItem)W_MonGrp_H[k].stkPanel.Children[0]).LogicalID)
                            {
                                hmchNo = k;
                                break;
                            }
                        }
                    }

                    //ホームモニタ
                    if (W_MonGrp_H[hmchNo].stkPanel.Children.Count != 0)
                    {
                        if (itemAry[0].M_LogicalID == ((MonitorItem)W_MonGrp_H[hmchNo].stkPanel.Children[0]).LogicalID)
                        {
                            foreach (MonitorItemInfo d in itemAry)
                            {
                                // holdCount is the 1-based order in which home DevIds are met, not
                                // the slot hmchNo: the second home DevId gets HOME_MONITOR_2 and
                                // fills ItemList child 1.
                                int holdCount = count + 1;
                                d.M_Title = "HOME_MONITOR_" + holdCount.ToString();
                                ((MonitorGroup)(this.ItemList.Children[count])).addItem(d.M_Chnl, d.M_LogicalID, d.M_Title, d.M_Model, System.Windows.Visibility.Visible);
                                // One is subtracted from the displayed channel: M_Chnl "03" in the
                                // first home group stores key "2_1". An empty M_Chnl makes
                                // int.Parse throw, and nothing in this method catches it.
                                int ctrNum = int.Parse(d.M_Chnl) - 1;
                                HomeMonitorID[(ctrNum.ToString() + "_" + holdCount.ToString())] = short.Parse(d.M_LogicalID);
                            }

                            //ホームモニタは特殊なので特別に配列に格納(通常　.Children[i] は格納できない)
                            W_MonGrp_H[hmchNo] = (MonitorGroup)(this.ItemList.Children[count]);

                            // count advances only for home DevIds, so it always points at the next
                            // home group not yet filled.
                            count++;
                        }
                        //Model名なしを除く
                        else if (String.IsNullOrEmpty(itemAry[0].M_Model))
                        {
                            if (i < MAX_MONITOR_NUM)
                            {
                                foreach (MonitorItemInfo d in itemAry)
                                {
                                    grp.addItem(d.M_Chnl, d.M_LogicalID, d.M_Title, d.M_Model, System.Windows.Visibility.Visible);
                                    i++;
                                }
                                this.ItemList.Children.Add(grp);
                                W_MonGrp_O[j] = grp;
                                j++;
                            }
                        }
                        //GXD400の制限
                        else if (itemAry[0].M_Model.Contains(GXD_MONITOR))
                        {
                            // In this branch gxd_monitor_num rises once per group added.
                            if ((gxd_monitor_num < MAX_GXD_MONITOR_NUM) && (i < MAX_MONITOR_NUM))
                            {
                                foreach (MonitorItemInfo d in itemAry)
                                {
                                    grp.addItem(d.M_Chnl, d.M_LogicalID, d.M_Title, d.M_Model, System.Windows.Visibility.Visible);
                                    i++;
                                }
                                this.ItemList.Children.Add(grp);
                                W_MonGrp_O[j] = grp;
                                j++;
                                gxd_monitor_num++;
                            }
                        }
                        else
                        {
                            if (i < MAX_MONITOR_NUM)
                            {
                                foreach (MonitorItemInfo d in itemAry)
                                {
                                    grp.addItem(d.M_Chnl, d.M_LogicalID, d.M_Title, d.M_Model, System.Windows.Visibility.Visible);
                                    i++;
                                }
                                this.ItemList.Children.Add(grp);
                                W_MonGrp_O[j] = grp;
                                j++;
                            }
                        }
                    }
                    else
                    {
                        //Model名なしを除く
                        if (String.IsNullOrEmpty(itemAry[0].M_Model))
                        {
                            // Reached when the reference group in slot hmchNo has no items, so no
                            // DevId can be treated as a home monitor and every group goes through
                            // the caps.
                            if (i < MAX_MONITOR_NUM)
                            {
                                foreach (MonitorItemInfo d in itemAry)
                                {
                                    grp.addItem(d.M_Chnl, d.M_LogicalID, d.M_Title, d.M_Model, System.Windows.Visibility.Visible);
                                    i++;
                                }
                                this.ItemList.Children.Add(grp);
                                W_MonGrp_O[j] = grp;
                                j++;
                            }
                        }
                        //GXD400の制限
                        else if (itemAry[0].M_Model.Contains(GXD_MONITOR))
                        {
                            // In this branch gxd_monitor_num rises once per item rather than once
                            // per group.
                            if ((gxd_monitor_num < MAX_GXD_MONITOR_NUM) && (i < MAX_MONITOR_NUM))
                            {
                                foreach (MonitorItemInfo d in itemAry)
                                {
                                    grp.addItem(d.M_Chnl, d.M_LogicalID, d.M_Title, d.M_Model, System.Windows.Visibility.Visible);
                                    gxd_monitor_num++;
                                    i++;
                                }
                                this.ItemList.Children.Add(grp);
                                W_MonGrp_O[j] = grp;
                                j++;
                            }
                        }
                        else
                        {
                            if (i < MAX_MONITOR_NUM)
                            {
                                foreach (MonitorItemInfo d in itemAry)
                                {
                                    grp.addItem(d.M_Chnl, d.M_LogicalID, d.M_Title, d.M_Model, System.Windows.Visibility.Visible);
                                    i++;
                                }
                                this.ItemList.Children.Add(grp);
                                W_MonGrp_O[j] = grp;
                                j++;
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Gathers the items of every title into SortList, sorts them as one list and puts them
        /// hidden into ItemList's first group, then collapses every other group. Home monitors get
        /// HOME_MONITOR_n titles and bypass both caps.
        /// </summary>
        private void analyzeXml_IDsort(string[] title_ar, string m_xmldoc, short area_number)
        {
            if (this.em != null)
                em(this, new RecvArg("[CALL][MonitorPanel] analyzeXml", LogLevel.Trace));

            XElement docRoot = XElement.Parse(m_xmldoc);
            int monitor_num = 0;
            int gxd_monitor_num = 0;
            int MonitorGroup_Count = 0;
            bool firstflag = true;
            List<MonitorItemInfo_IDsort> SortList = new List<MonitorItemInfo_IDsort>();

            foreach (string title_s in title_ar)
            {
                //ChNum check
                string strtitle = title_s;
                if (strtitle == null)
                    continue;
                // With CCNumber 2 and no home matches, the first two titles are checked against
                // slots 0 and 1; on the third the count reaches 2, resets and clears firstflag,
                // and from then on every title is checked against slot 0. CCNumber 0 resets to
                // slot 0 at once.
                if (MonitorGroup_Count == CCNumber || !firstflag)
                {
                    MonitorGroup_Count = 0;
                    firstflag = false;
                }

                IEnumerable<XElement> elements;
                if (strtitle.Equals(Properties.Resources.msg1203))
                {
                    try
                    {
                        // ToList keeps AreaID parse errors inside this try, as in analyzeXml.
                        elements = docRoot.Descendants("Monitor").Where(n => String.IsNullOrEmpty((string)n.Attribute("DevId")) && short.Parse(n.Attribute("AreaID").Value) == area_number).ToList();
                    }
                    catch
                    {
                        if (this.el != null)
                        {
                            string errMes = "";
                            errMes = "[ERROR][MonitorPanel] XML Parse Error occurred in the middle of the analysis processing.";
                            this.el(null, new XmlAnalyzeArgs(errMes));
                        }
                        continue;
                    }
                }
                else
                {
                    try
                    {
                        elements = docRoot.Descendants("Monitor").Where(n => (string)n.Attribute("DevId") == title_s && short.Parse(n.Attribute("AreaID").Value) == area_number).ToList();
                    }
                    catch
                    {
                        if (this.el != null)
                        {
                            string errMes = "";
                            errMes = "[ERROR][MonitorPanel] XML Parse Error occurred in the middle of the analysis processing.";
                            this.el(null, new XmlAnalyzeArgs(errMes));
                        }
                        continue;
                    }
                }
                MonitorItemInfo_IDsort[] itemAry = new MonitorItemInfo_IDsort[elements.Count()];
                int itemArySize = 0;
                foreach (var element in elements)
                {
                    try
                    {
                        XmlReader reader = element.CreateReader();
                        string strChnl = string.Empty;
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                while (reader.MoveToNextAttribute())
                                {
                                    string xmlKey = reader.Name;
                                    if (xmlKey != null)
                                    {
                                        switch (xmlKey)
                                        {
                                            case "Chnl":
                                                strChnl = reader.Value;
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                        reader.Close();
                        reader = null;

                        itemAry[itemArySize] = new MonitorItemInfo_IDsort();
                        itemAry[itemArySize].M_LogicalID = ((int)element.Attribute("LogicalID")).ToString("D4");
                        if (string.IsNullOrEmpty(strChnl))
                            itemAry[itemArySize].M_Chnl = string.Empty;
                        else
                            itemAry[itemArySize].M_Chnl = int.Parse(strChnl).ToString("00");
                        itemAry[itemArySize].M_AreaID = (string)element.Attribute("AreaID");
                        itemAry[itemArySize].M_SWType = (string)element.Attribute("SWType");
                        itemAry[itemArySize].M_Model = (string)element.Attribute("Model");
                        itemAry[itemArySize].M_DevId = (string)element.Attribute("DevId");
                        // Same title rule as analyzeXml, but no group TitleString is set, since
                        // items are not placed into per-DevId groups in this mode.
                        if (strtitle != "No NAME" && !strtitle.Equals(Properties.Resources.msg1203))
                        {
                            string tmp = (string)element.Attribute("Title");
                            tmp = tmp.Trim();
                            if (!string.IsNullOrEmpty(tmp))
                                itemAry[itemArySize].M_Title = strtitle + "_" + tmp;
                            else
                                if (!string.IsNullOrEmpty(itemAry[itemArySize].M_Model))
                                    itemAry[itemArySize].M_Title = strtitle + "_" + itemAry[itemArySize].M_Model;
                                else
                                    itemAry[itemArySize].M_Title = strtitle;
                        }
                        else
                        {
                            itemAry[itemArySize].M_Title = strtitle;
                        }

                        itemArySize = itemArySize + 1;
                    }
                    catch
                    {
                        if (this.el != null)
                        {
                            string errMes = "";
                            errMes = "[ERROR][MonitorPanel] XML Parse Error occurred in the middle of the analysis processing.";
                            this.el(null, new XmlAnalyzeArgs(errMes));
                        }
                    }
                }
                if (itemArySize != 0)
                {
                    Array.Resize(ref itemAry, itemArySize);
                    if (strtitle != "No NAME" && !strtitle.Equals(Properties.Resources.msg1203))
                    {
                        // Placeholder and "No NAME" titles keep document order; the others use
                        // MonitorItemInfo_IDsort's own comparison.
                        Array.Sort(itemAry);
                    }

                    //Determination Of Own Monitor
                    if (W_MonGrp_H[MonitorGroup_Count].stkPanel.Children.Count != 0 && itemAry[0].M_LogicalID == ((MonitorItem)W_MonGrp_H[MonitorGroup_Count].stkPanel.Children[0]).LogicalID)
                    {
                        foreach (MonitorItemInfo_IDsort d in itemAry)
                        {
                            int holdCount = MonitorGroup_Count + 1;
                            d.M_Title = "HOME_MONITOR_" + holdCount.ToString();
                            SortList.Add(d);
                        }
                        continue;
                    }

                }

                //Model名なしを除く
                if (itemArySize != 0)
                {
                    if (String.IsNullOrEmpty(itemAry[0].M_Model))
                    {
                        // In this path both counters rise once per item, and the caps are tested
                        // before each title's items are added.
                        if (monitor_num < MAX_MONITOR_NUM)
                        {
                            foreach (MonitorItemInfo_IDsort d in itemAry)
                            {
                                SortList.Add(d);
                                monitor_num++;
                            }
                        }
                    }
                    //GXD400の制限
                    else if (itemAry[0].M_Model.Contains(GXD_MONITOR))
                    {
                        if ((gxd_monitor_num < MAX_GXD_MONITOR_NUM) && (monitor_num < MAX_MONITOR_NUM))
                        {
                            foreach (MonitorItemInfo_IDsort d in itemAry)
                            {
                                SortList.Add(d);
                                gxd_monitor_num++;
                                monitor_num++;
                            }
                        }
                    }
                    else
                    {
                        if (monitor_num < MAX_MONITOR_NUM)
                        {
                            foreach (MonitorItemInfo_IDsort d in itemAry)
                            {

                                SortList.Add(d);
                                monitor_num++;
                            }

                        }
                    }
                }
                MonitorGroup_Count++;
            }
            // Every item, home ones included, is sorted by MonitorItemInfo_IDsort's own comparison
            // and added to ItemList child 0, the first group built by analyzeXMLFromFourCtrlInfo,
            // which is titled MonitorStyle in this mode.
            MonitorItemInfo_IDsort[] SortArrayItems = SortList.ToArray();
            Array.Sort(SortArrayItems);
            foreach (MonitorItemInfo_IDsort d in SortArrayItems)
            {
                ((MonitorGroup)(this.ItemList.Children[0])).addItem(d.M_Chnl, d.M_LogicalID, d.M_Title, d.M_Model, System.Windows.Visibility.Hidden);
            }
            //Firstonly Visibility
            for (int i = 0; i < this.ItemList.Children.Count; i++)
            {
                // Only the first group stays visible; Collapsed also removes the other groups from
                // layout, unlike Hidden.
                if (i == 0)
                    continue;
                this.ItemList.Children[i].Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 機場モニタのマウスクリックイベント
        /// </summary>
        /// <param name="sender">センダーオブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void grp_GroupClicked(object sender, RoutedEventArgs e)
        {
            // The sender and arguments from the group are passed on unchanged.
            if (this.eh != null)
            {
                this.eh(sender, e);
            }
        }

        /// <summary>
        /// 機場モニタのマウス左ダブルクリックイベント
        /// </summary>
        /// <param name="sender">センダーオブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void grp_GroupDClicked(object sender, MouseButtonEventArgs e)
        {
            // The group is expected to report the double-clicked MonitorItem as sender; any other
            // sender type makes this cast throw.
            if (((MonitorItem)sender).IsLocked)
            {
                if (this.ej != null)
                {
                    this.ej(sender, e);
                }
            }
            else
            {
                if (this.ei != null)
                {
                    this.ei(sender, e);
                }
            }
        }

        // monitorgroupのタイトル(テキストボックス)のマウス左クリックイベント
        /// <summary>
        /// Title Mouse Left Click event
        /// </summary>
        /// <param name="sender">オブジェクト送信元</param>
        /// <param name="e">イベント情報</param>
        private void grp_onTitleClicked(object sender, RoutedEventArgs e)
        {
            // The window opens only while the split icon is visible, which
            // setMonItemBorderVisibility turns on for the group holding the current selection, so
            // clicking any other title does nothing.
            MonitorGroup monitorGroup = sender as MonitorGroup;
            if ((monitorGroup != null) && (monitorGroup.imgarea.IsVisible == true))
            {
                MonitorStyleWindow style_window = new MonitorStyleWindow();
                style_window.onMonitoDivided += new RoutedEventHandler(msw_onMonitoDivided);
                style_window.onCloseWindow += new EventHandler(msw_onCloseWindow);
                // The window is placed at the cursor, converted from this control's coordinates to
                // screen coordinates.
                Point pos = new Point();
                pos = Mouse.GetPosition(this);
                pos = PointToScreen(pos);

                String strMonitorTitle = monitorGroup.monitorTitle;
                String strDevice = monitorGroup.strDevType;
                // A null strDevType, or one without OWN_MONITOR, selects the GXD device type.
                if (strDevice != null && strDevice.Contains(OWN_MONITOR))
                {
                    style_window.SelectMonitorID(MonDevice.ASM);
                    style_window.label1.Text = Properties.Resources.msg1214 + OWN_MONITOR + Properties.Resources.msg1215 + strMonitorTitle + Properties.Resources.msg1216;
                }
                else
                {
                    style_window.SelectMonitorID(MonDevice.GXD);
                    style_window.label1.Text = Properties.Resources.msg1214 + "GXD400" + Properties.Resources.msg1215 + strMonitorTitle + Properties.Resources.msg1216;
                }
                style_window.Top = pos.Y;
                style_window.Left = pos.X;

                // Show is modeless, so each qualifying click opens a new window with its own
                // handler pair; the pair is removed in msw_onCloseWindow.
                style_window.Show();
            }
        }

        /// <summary>
        /// 分割設定ウインドウ閉じるイベント
        /// </summary>
        /// <param name="sender">センダーオブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void msw_onCloseWindow(object sender, EventArgs e)
        {
            MonitorStyleWindow msw = sender as MonitorStyleWindow;
            if (msw != null)
            {
                //閉じられたときはここでイベントハンドラをデタッチする
                msw.onMonitoDivided -= new RoutedEventHandler(msw_onMonitoDivided);
                msw.onCloseWindow -= new EventHandler(msw_onCloseWindow);
                msw = null;
            }
            e = null;
        }

        /// <summary>
        /// 分割設定ボタン押下イベント
        /// </summary>
        /// <param name="sender">センダーオブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void msw_onMonitoDivided(object sender, RoutedEventArgs e)
        {
            // Relayed to onSeparateEvent with the split window as sender.
            if (this.ek != null)
            {
                this.ek(sender, e);
            }
        }

        /// <summary>
        /// MonitorControlCustomizeSettingAccessor
        /// </summary>
        public ClsMonitorControlCustomizeSetting MonitorControlCustomizeSetting { get; set; }

        /// <summary>
        /// モニタボーダー設定
        /// </summary>
        /// <param name="l_LogicalID"></param>
        /// <param name="bSetupFlg"></param>
        public void setMonItemBorderVisibility(string l_LogicalID, bool bSetupFlg)
        {
            // cmp_count 2 stands for one border to show and one to hide. In setup mode there is no
            // previous selection to hide, so proc_count starts at 1 and finding the new item alone
            // ends the scan.
            short proc_count = 0, cmp_count = 2;
            bool bGroupTitle = false, bSetGroupTitle = false;
            if (bSetupFlg == true)
            {
                c_MonitorID = null;
                proc_count = 1;
            }

            // Selecting the already bordered ID changes nothing.
            if (l_LogicalID != c_MonitorID)
            {
                // Example without setup: the old ID "0005" sits in group A and the new ID "0012"
                // in group B; A hides its border (count 1), B shows the new one (count 2), and the
                // scan stops after B.
                foreach (MonitorGroup g in this.ItemList.Children)
                {
                    foreach (MonitorItem m in g.stkPanel.Children)
                    {
                        //monitorgroupに現在選択しているモニタの情報をグループタイトルに格納
                        if (m.LogicalID == l_LogicalID)
                        {
                            //重複チェック
                            if (m.Title != Properties.Resources.msg1203)
                            {
                                // An item titled with the msg1203 placeholder still gets its
                                // border but does not turn on the split icon.
                                bGroupTitle = true;
                            }
                            m.FrameBorder.Visibility = System.Windows.Visibility.Visible;
                            g.monitorTitle = m.Title;
                            g.strDevType = m.Model;
                            proc_count++;
                        }

                        if (m.LogicalID == c_MonitorID)
                        {
                            //重複チェック
                            if (m.Title != Properties.Resources.msg1203)
                            {
                                bSetGroupTitle = true;
                            }
                            m.FrameBorder.Visibility = System.Windows.Visibility.Hidden;
                            proc_count++;
                        }

                    }

                    //phase2 start
                    //分割アイコンの表示
                    if (bGroupTitle == true)
                    {
                        // When the same group held both the old and the new selection, the hide
                        // flag is cleared so the icon stays visible.
                        g.imgarea.Visibility = System.Windows.Visibility.Visible;
                        bGroupTitle = false;
                        if (bSetGroupTitle == true)
                        {
                            bSetGroupTitle = false;
                        }
                    }
                    else if (bSetGroupTitle == true)
                    {
                        // The split icon of the group that held the previous selection is hidden,
                        // which also disables its title click.
                        g.imgarea.Visibility = System.Windows.Visibility.Hidden;
                        bSetGroupTitle = false;
                    }
                    //phase2 end

                    if (proc_count >= cmp_count)
                    {
                        // The count is checked only after a whole group has been scanned, so every
                        // item in that group is processed first.
                        break;
                    }
                }
                // Updated even when the ID was not found in any group.
                c_MonitorID = l_LogicalID;
            }
        }

        /// <summary>
        /// 選択したモニタが自システムのモニタか検索する
        /// </summary>
        /// <param name="l_LogicalID"></param>
        /// <returns></returns>
        public bool isHomeMonitor(string l_LogicalID, ref string msg)
        {
            // The first item with a matching LogicalID decides the result; if none matches, false
            // is returned and msg is left untouched.
            foreach (MonitorGroup g in this.ItemList.Children)
            {
                foreach (MonitorItem m in g.stkPanel.Children)
                {
                    if (m.LogicalID == l_LogicalID)
                    {
                        // A monitor with no model yields false with msg set to null.
                        if (m.Model == null)
                        {
                            msg = null;
                            return false;
                        }
                        else if (m.Model.Contains("GXD400"))
                        {
                            // A model containing the GXD literal yields false with a message
                            // naming that device.
                            msg = Properties.Resources.msg1214 + "GXD400" + Properties.Resources.msg1215 + m.Title + Properties.Resources.msg1216;
                            return false;
                        }
                        else
                        {
                            // Any other non-null model counts as this system's monitor.
                            msg = Properties.Resources.msg1214 + OWN_MONITOR + Properties.Resources.msg1215 + m.Title + Properties.Resources.msg1216;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// HOMEモニタ番号探索メソッド
        /// </summary>
        /// <param name="chNo">CC台No</param>
        /// <param name="monWinNum">モニタ表示要求があったモニタNo</param>
        /// <returns>見つかったら指定CC台の論理モニタID</returns>
        internal short SearchHomeMonitorId(int chNo, int monWinNum)
        {
            // chNo 2 with monWinNum 1 looks up "2_1" and returns -1 when that key is absent.
            // HomeMonitorID is null until setXML has run, so calling this earlier throws.
            short retNum = -1;
            string strkey = chNo.ToString() + "_" + monWinNum.ToString();

            if (HomeMonitorID.ContainsKey(strkey))
            {
                retNum = HomeMonitorID[strkey];
            }

            return retNum;
        }

        /// <summary>
        /// Returns the channel number of the home item whose LogicalID matches, or -1 if none does.
        /// A match in a later slot overwrites an earlier one, and an unparsable ChnlID gives 0
        /// because TryParse writes 0 on failure.
        /// </summary>
        internal int SearchHomeMonitorChannel(string logicalID)
        {
            int RetNum = -1;
            int i = 0;

            // The closure reads the loop variable i; this works because Dispatcher.Invoke blocks
            // until the action has run, so i has not yet advanced.
            Action SearchHomeAction = new Action(delegate()
            {
                Trace.WriteLine(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fffff") + " SearchHomeAction");
                if (W_MonGrp_H[i].stkPanel.Children.Count != 0)
                {
                    foreach (MonitorItem m in W_MonGrp_H[i].stkPanel.Children)
                    {
                        if (m.LogicalID == logicalID)
                        {
                            int.TryParse(m.ChnlID, out RetNum);
                            break;
                        }
                    }
                }
            });

            // Loops CCNumber times, not the one-slot minimum used when building, so CCNumber 0
            // always returns -1.
            for (i = 0; i < CCNumber; i++)
            {
                if (W_MonGrp_H[i] != null)
                {
                    // On the UI thread the children are read directly; from other threads the same
                    // search is marshalled, since WPF element collections belong to the UI thread.
                    if (Dispatcher.CheckAccess() == true)
                    {
                        if (W_MonGrp_H[i].stkPanel.Children.Count != 0)
                        {
                            foreach (MonitorItem m in W_MonGrp_H[i].stkPanel.Children)
                            {
                                if (m.LogicalID == logicalID)
                                {
                                    int.TryParse(m.ChnlID, out RetNum);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, SearchHomeAction);
                    }
                }
            }

            return RetNum;
        }
        /// <summary>
        /// Each group receives this method, so a GetAreaNumberCall assigned after the groups are
        /// built is still picked up.
        /// </summary>
        private int GetAreaNumber()
        {
            if (this.GetAreaNumberCall != null)
                return this.GetAreaNumberCall();
            else
                return 0;
        }
    }
}
