/*
 * Builds a list of area buttons from the structure XML of the current unit and tracks which one is
 * selected. setXML removes the buttons it made last time, parses every Area element into
 * AreaItemInfo records, sorts them by numeric ID and adds one AreaItem per valid record,
 * remembering the buttons in W_AreaItem for the next removal. A click on any button resets all
 * borders and is forwarded through onClickArea. Selection is changed from outside through
 * selectAreaItem, releaseNotSelectedItem and focusSet, which share the current area ID in c_AreaID
 * and compare it with each button's two-digit ID text. AreaReBuildItem either rebuilds or clears
 * the list, depending on whether the given unit matches the last one built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using CALRIVEX.Lib.XML;
using System.Xml;
using System.Xml.Linq;
using CALRIVEX.Lib.Common;
using CALRIVEX.Lib.WriteLog;

namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// Interaction logic for AreaPanel.xaml
    /// </summary>
    public partial class AreaPanel : UserControl
    {
        /// <summary>
        /// Names longer than 100 characters are cut to their first 9 characters plus an ellipsis; a
        /// name of exactly 100 characters is shown whole.
        /// </summary>
        const int MAX_AREA_NAM_LEN = 100;
        const int SUB_AREA_NAM_LEN = 9;
        /// <summary>
        /// Raised by selectAreaItem with the matched button as sender, and only when that button
        /// carries a MapID.
        /// </summary>
        public event EventHandler<RecvArg> AreaMapChange;
        public event RoutedEventHandler onClickArea;
        public event EventHandler<XmlAnalyzeArgs> onXmlAnalzeException;
        public event EventHandler<RecvArg> onNotifyLogMessage;
        //Variable 
        private long c_AreaID = 0;
        /// <summary>
        /// Buttons added by the last setXML, kept so a rebuild or AreaReBuildItem removes exactly
        /// those from AreaItemList; slots past the number of valid areas stay null.
        /// </summary>
        private AreaItem[] W_AreaItem = null;
        /// <summary>
        /// Unit ID used by the last setXML; it starts at 0, so AreaReBuildItem rebuilds for unit 0
        /// even before any build has run.
        /// </summary>
        private int m_LocalUnitID = 0;

        public AreaPanel()
        {
            InitializeComponent();
        }

        #region Properties

        //XML 物件
        public XMLServerInfo XML_INFO
        {
            get;
            set;
        }

        //紀錄是誰跨 MAP 呼叫的
        public string AreaChangeRight { get; set; }   //M001 Builder 區建構時 呼叫者

        #endregion

        /// <summary>
        /// 建構:AreaItem  讀入 XML檔，將檔案內的資料轉成一個個 Area Button
        /// </summary>
        public long setXML()
        {
            if (onNotifyLogMessage != null)
                onNotifyLogMessage(this, new RecvArg("[CALL][AreaPanel] setXML", LogLevel.DEBUG));

            // Old buttons are removed before the new data is fetched, so a failed fetch below
            // leaves the list empty rather than showing stale areas.
            if (this.W_AreaItem != null)
            {
                foreach (AreaItem W_Area in W_AreaItem)
                {
                    this.AreaItemList.Children.Remove(W_Area);
                }
            }
            
            //M003 發生錯誤時直接跳出method
            m_LocalUnitID = XML_INFO.UnitID;

            Int32 distMapID;
            AreaItem newArea;

            //M002 週邊目錄區建構
            ResultDat resultDat_Area = new ResultDat();
            // XML_INFO must already be assigned; the unit ID taken from it is also what
            // AreaReBuildItem later compares against.
            resultDat_Area = XML_INFO.getStructureList(1, 0, XML_INFO.UnitID);

            // An ErrorCode of -1 ends the build with -1 and no buttons; any other code is treated
            // as success and its XmlData is parsed, with parse exceptions passing to the caller.
            if (resultDat_Area.ErrorCode == -1)
            {
                if (onNotifyLogMessage != null)
                    onNotifyLogMessage(this, new RecvArg("[ERROR][AreaPanel] The error occurred by acquiring the XML data.", LogLevel.ERROR));

                return -1;
            }

            XElement AreaXmlTree = XElement.Parse(resultDat_Area.XmlData);

            //讀取 XML Node : Area
            IEnumerable<XElement> areas =
               from el in AreaXmlTree.Descendants("Area")
               select el;

            // The array is sized to every Area element, but infoNum only advances on a successful
            // parse, so a failed element leaves its slot half-filled and later slots empty; only
            // the parsed slots with an AreaID reach the sort and display loop below.
            AreaItemInfo[] ItemInfo = new AreaItemInfo[areas.Count()];

            //分析祖先 xml 檔的資料至 itemInfo
            int infoNum = 0;
            foreach (XElement area in areas)
            {
                // Each pass puts a new record into the current slot; after a failed element
                // infoNum stays put, so the next element overwrites that same slot.
                ItemInfo[infoNum] = new AreaItemInfo();

                try
                {
                    //讀取 Xml
                    XmlReader areaReader = area.CreateReader();

                    //預設區域連結 MAP 失效
                    ItemInfo[infoNum].A_MapID = -1;

                    // The reader walks the Area element and everything nested in it, so a matching
                    // attribute on a child element overwrites the value read from the Area element
                    // itself.
                    while (areaReader.Read())
                    {
                        if (areaReader.NodeType == XmlNodeType.Element)
                        {
                            //讀取 attribute
                            while (areaReader.MoveToNextAttribute())
                            {
                                switch (areaReader.Name)
                                {
                                    //當讀取到要"AreaID"項目時，將項目名稱保留
                                    case "AreaID":
                                        // A non-numeric value throws here and lands in the catch,
                                        // dropping the whole element; an AreaID of 7 is stored as
                                        // "07", matching the D2 format the Int16 overloads compare
                                        // with.
                                        Int32 formatTemp = Int32.Parse(areaReader.Value); //M004 AreaID 統一以兩碼 Format
                                        ItemInfo[infoNum].A_AreaID = formatTemp.ToString("00");
                                        break;

                                    //當讀取到"AreaName"項目時，將項目名稱保留
                                    case "AreaName":
                                        ItemInfo[infoNum].A_AreaName = areaReader.Value;
                                        break;

                                    //當讀取到"MapID"項目時，將項目內容保留
                                    case "MapID":
                                        distMapID = Int32.Parse(areaReader.Value);
                                        ItemInfo[infoNum].A_MapID = distMapID;
                                        break;
                                }
                            }
                        }
                    }
                    //關閉Reader
                    areaReader.Close();

                    //起始下一資料的項次
                    infoNum++;
                }
                catch 
                {
                    //XML 檔讀取發生錯誤
                    if (onXmlAnalzeException != null)
                    {
                        // The sender is null and parsing carries on with the next element, so one
                        // bad Area only removes that area from the list.
                        string ErrorMessage = "[ERROR][AreaPanel] XML Parse Error occurred in the middle of the analysis processing.";
                        onXmlAnalzeException(null, new XmlAnalyzeArgs(ErrorMessage));
                    }
                }
            }

            W_AreaItem = new AreaItem[areas.Count()];
            int W_Count = 0;

            ItemInfo = ItemInfo.Take(infoNum).Where(i => i.A_AreaID != null).ToArray();
            // Sorting uses AreaItemInfo.CompareTo on the numeric IDs, so "12", "03", "07" are
            // shown as 03, 07, 12.
            Array.Sort(ItemInfo);

            //從遠端取回的 xml 檔解析成 userPanel 看到的畫面
            foreach (AreaItemInfo itemInfo in ItemInfo)
            {
                //確認區域 ID 大小為 2碼 的正確性，才呈現 Button
                int checker;
                // IDs outside 0 to 64 get no button; a negative ID such as -5 was formatted as
                // "-05", parses back to -5 and is skipped.
                if (Int32.TryParse(itemInfo.A_AreaID, out checker) && checker >= 0 && checker <= 64)
                {
                    newArea = new AreaItem();
                    // The panel subscribes to every button, so each click first passes through
                    // ai_ItemClicked.
                    newArea.ItemClicked += new RoutedEventHandler(this.ai_ItemClicked);
                    newArea.ID = itemInfo.A_AreaID;
                    
                    //M007 Area Title 過濾左右端空白字元
                    itemInfo.A_AreaName = itemInfo.A_AreaName.Trim();

                    //若 Title(Area Name) 的長度超過 MAX_AREA_NAM_LEN
                    if (itemInfo.A_AreaName.Length > MAX_AREA_NAM_LEN)
                    {
                        // Example: a 120-character name becomes its first 9 characters followed by
                        // "... ".
                        newArea.Title = itemInfo.A_AreaName.Substring(0, SUB_AREA_NAM_LEN) + "... ";
                    }
                    else
                    {
                        newArea.Title = itemInfo.A_AreaName;
                    }
                    newArea.MapID = itemInfo.A_MapID;
                    this.AreaItemList.Children.Add(newArea);
                    // W_Count counts only the buttons actually added, keeping W_AreaItem in the
                    // same order as AreaItemList.
                    W_AreaItem[W_Count] = newArea;
                    W_Count++;
                }
            }

            AreaXmlTree = null;
            areas = null;

            // 0 is returned even when some elements failed to parse; those failures are reported
            // only through onXmlAnalzeException.
            return 0;
        }

        //處理區域右下角顯示
        private void ai_ItemClicked(object sender, RoutedEventArgs e)
        {
            //把點選以外的都設成傳入顏色
            foreach (AreaItem item in this.AreaItemList.Children)
            {
                // Every child is cast to AreaItem, so AreaItemList must hold only AreaItem
                // controls; the clicked button is reset as well, and this handler highlights none
                // of them.
                this.setBorderBrushColor(item.FrameBorder, "BackgroundBrush");
            }
            
            // The clicked AreaItem is forwarded unchanged as sender, which is what the
            // object-typed releaseNotSelectedItem and focusSet overloads cast back to AreaItem.
            if (onClickArea != null)
            {
                //呼叫外部 onClickArea
                onClickArea(sender, e);
            }
        }
        
        /*
         * <summary>
         *    @Method_Name : setBorderBrushColor
         *    @Description_Text : 改變 Border 的顏色
         * </summary>
         * <param="destBorder">AreaButton外框的 Border</param>
         * <param="color">顏色</param>
         */
        private void setBorderBrushColor(Border destBorder, string color)
        {
            if (onNotifyLogMessage != null)
                onNotifyLogMessage(this, new RecvArg("[CALL][AreaPanel] setBorderBrushColor", LogLevel.DEBUG));

            Brush r = null;
            try
            {
                // FindResource throws when the key is not found anywhere in the resource lookup,
                // which is what sends control into the fallback below.
                r = this.FindResource(color) as Brush;
            }
            catch (ResourceReferenceKeyNotFoundException)
            {
                Color color_p = new Color();
                ColorConverter converter = new ColorConverter();
                SolidColorBrush T_Brush = new SolidColorBrush();

                // Only these two keys get a fallback brush; any other key leaves r null and the
                // border keeps its current brush.
                if (color.Equals("BackgroundBrush"))
                {
                    color_p = (Color)converter.ConvertFrom("#FF323232");
                    T_Brush.Color = color_p;
                    r = T_Brush;
                }
                else if (color.Equals("SelectBrush"))
                {
                    color_p = (Color)converter.ConvertFrom("#FFFF7C00");
                    T_Brush.Color = color_p;
                    r = T_Brush;
                }
                converter = null;
                T_Brush = null;
            }

            if (r != null)
            {
                destBorder.BorderBrush = r;
                r = null;
            }
        }

        /// <summary>
        ///  呼叫方式 : UserControl
        /// 　  輸入 : AreaID 欲選取的區域ID
        /// 　  輸出 : long
        /// 　  改變使用者點選區域 Button 的外觀 ; 
        /// </summary>
        public long selectAreaItem(long AreaID)
        {
            if (onNotifyLogMessage != null)
                onNotifyLogMessage(this, new RecvArg("[CALL][AreaPanel] selectAreaItem", LogLevel.DEBUG));

            long ret = 0;
            //判斷是否有找到 
            bool findSelectItem = false;
            int MapID = -1;
            AreaItem tempAreaItem = new AreaItem();
               
            foreach (AreaItem item in this.AreaItemList.Children)
            {
                // IDs are compared as numbers, so AreaID 7 matches the text "07"; other buttons
                // keep their border and flag, and if several buttons share the ID the last one
                // supplies MapID and the event sender.
                if (Int32.Parse(item.ID) == AreaID)
                {   //M008
                    this.setBorderBrushColor(item.FrameBorder, "SelectBrush");
                    MapID = item.MapID;
                    item.isItemSelected = true;
                    findSelectItem = true;
                    tempAreaItem = item;
                }
            }
            if (findSelectItem)
            {
                //區域的 ID 給予全域變數
                c_AreaID = AreaID;

                //MapID 是否有設任何值
                if (MapID != -1 && AreaMapChange != null)
                {
                    AreaMapChange(tempAreaItem, new RecvArg(new EventArgs(), "MapChange"));
                }
                ret = 0;
            }
            else
            {
                // With no match, c_AreaID keeps its old value and -1 is returned.
                if (onNotifyLogMessage != null)
                    onNotifyLogMessage(this, new RecvArg("[ERROR][AreaPanel] Corresponding area ID doesn't exist.", LogLevel.ERROR));

                ret = -1;
            }
            return ret;
        }

        /// <summary>
        ///  呼叫方式 : UserControl
        /// 　  取消未點選區域按鈕的 isSelected 屬性值和存取區域ID
        /// </summary>
        public void releaseNotSelectedItem(object sender)
        {
            if (onNotifyLogMessage != null)
                onNotifyLogMessage(this, new RecvArg("[CALL][AreaPanel] releaseNotSelectedItem", LogLevel.DEBUG));

            //存取區域ID
            c_AreaID = Int32.Parse(((AreaItem)sender).ID);
            //取消未點選區域按鈕的 isSelected 屬性值
            foreach (AreaItem item in this.AreaItemList.Children)
            {
                // IDs are compared as text; the sender's own flag is left untouched while every
                // other button is cleared, and no border is changed here.
                if (!item.ID.Equals(((AreaItem)sender).ID))
                {
                    item.isItemSelected = false;
                }
            }
        }

        public void releaseNotSelectedItem(Int16 AreaID)
        {
            if (onNotifyLogMessage != null)
                onNotifyLogMessage(this, new RecvArg("[CALL][AreaPanel] releaseNotSelectedItem", LogLevel.DEBUG));
            //存取區域ID
            c_AreaID = AreaID;
            //取消未點選區域按鈕的 isSelected 屬性值
            foreach (AreaItem item in this.AreaItemList.Children)
            {
                // D2 formats 7 as "07", matching the "00" format setXML gives each ID, so the
                // string comparison lines up with the built buttons.
                if (!item.ID.Equals(AreaID.ToString("D2")))
                {
                    item.isItemSelected = false;
                }
            }
        }

        /// <summary>
        ///  呼叫方式 : UserControl
        /// 　  改變使用者點選區域 Button 的外觀 ; 
        /// </summary>
        public void focusSet(object sender,int selectButton)
        {
            if (onNotifyLogMessage != null)
                onNotifyLogMessage(this, new RecvArg("[CALL][AreaPanel] focusSet", LogLevel.DEBUG));
            
            // A nonzero selectButton restores the highlight to the button for c_AreaID and resets
            // the sender's button when it is a different one; zero highlights the sender's button
            // without clearing any other.
            if (selectButton != 0)
            {
                foreach (AreaItem item in this.AreaItemList.Children)
                {
                    if (Int32.Parse(item.ID) == this.c_AreaID)
                    {
                        this.setBorderBrushColor(item.FrameBorder, "SelectBrush");
                        item.isItemSelected = true;
                    }
                    else if (item.ID.Equals(((AreaItem)sender).ID))
                    {
                        this.setBorderBrushColor(item.FrameBorder, "BackgroundBrush");
                        item.isItemSelected = false;
                    }
                }
            }
            else
            {
                foreach (AreaItem item in this.AreaItemList.Children)
                {
                    if (item.ID.Equals(((AreaItem)sender).ID))
                    {
                        this.setBorderBrushColor(item.FrameBorder, "SelectBrush");
                        item.isItemSelected = true;
                    }
                }
            }
        }

        /// <summary>
        ///  呼叫方式 : UserControl
        /// 　  改變使用者點選區域 Button 的外觀 ; 
        /// </summary>
        public void focusSet(Int16 AreaID,int selectButton)
        {
            if (onNotifyLogMessage != null)
                onNotifyLogMessage(this, new RecvArg("[CALL][AreaPanel] focusSet", LogLevel.DEBUG));

            // Works like the object overload, with the button named by AreaID (formatted "D2") in
            // place of the sender's button.
            if (selectButton != 0)
            {
                foreach (AreaItem item in this.AreaItemList.Children)
                {
                    if (Int32.Parse(item.ID) == this.c_AreaID)
                    {
                        this.setBorderBrushColor(item.FrameBorder, "SelectBrush");
                        item.isItemSelected = true;
                    }
                    else if (item.ID.Equals(AreaID.ToString("D2")))
                    {
                        this.setBorderBrushColor(item.FrameBorder, "BackgroundBrush");
                        item.isItemSelected = false;
                    }
                }
            }
            else
            {
                foreach (AreaItem item in this.AreaItemList.Children)
                {
                    if (item.ID.Equals(AreaID.ToString("D2")))
                    {
                        this.setBorderBrushColor(item.FrameBorder, "SelectBrush");
                        item.isItemSelected = true;
                    }
                }
            }
        }

        public void AreaReBuildItem(Int32 UnitID)
        {
            // A different unit only removes the current buttons and leaves m_LocalUnitID
            // unchanged, so returning to the last built unit runs setXML again.
            if (this.m_LocalUnitID != UnitID)
            {
                //如果 Container 下有 Children 的基光區域 Button 清除
                if ((this.AreaItemList.Children != null) && (this.W_AreaItem != null))
                {
                    foreach (AreaItem W_Area in W_AreaItem)
                    {
                        this.AreaItemList.Children.Remove(W_Area);
                    }
                }
                //關閉狀態不用塞入Button
            }
            else
            {
                // This reruns the full fetch and parse, and the return code of setXML is ignored
                // here.
                setXML();
            }
        }

    }

    public class AreaItemInfo : IComparable
    {
        public String A_AreaID { get; set; }
        public String A_AreaName { get; set; }
        public Int32 A_MapID { get; set; }

        /// <summary>
        /// Returns the difference of the parsed IDs: "12" against "03" gives 9, placing 03 first.
        /// Both IDs must be numeric and obj must be an AreaItemInfo, which holds for the filtered
        /// records setXML sorts.
        /// </summary>
        public Int32 CompareTo(object obj)
        {
            return Int32.Parse(this.A_AreaID) - Int32.Parse(((AreaItemInfo)obj).A_AreaID);
        }
    }
}
