using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Xml.Linq;
using System.Diagnostics;
using CALRIVEX.Lib.XML;

namespace CALRIVEX.control.GUI.LPanel
{
#if false // the copy in MonitorControlPostedDragDropImage.cs (System.Drawing image) is the one its callers use
    /// <summary>
    /// One pending dropped image with its target. A value of -1 in Area, MonID or CamID means
    /// nothing is pending.
    /// </summary>
    public class MonitorControlPostedDragDropImage
    {
        public int Area = -1;
        public int MonID = -1;
        public int CamID = -1;
        public System.Windows.Media.Imaging.BitmapImage Img = null;
        
        public void CleanUp()
        {
            Img = null;
        }
    }
#endif


    /// <summary>
    /// Interaction logic for UCMonitorControl.xaml
    /// </summary>
    public partial class UCMonitorControl : UserControl
    {
        public event EventHandler OnSeparateChange;
        public event EventHandler<MonitorControlMonSelEventArgs> OnMonitorSelect;
        public event EventHandler<MonitorControlCamSelEventArgs> OnCameraSelect;
        public event EventHandler<MonitorControlAddLayoutEventArgs> RequireAddLayout;
        public event EventHandler RequireUpdateLayoutInfo;

        private int _LayoutHorizontalMaxCount = 4;
        public int LayoutHorizontalMaxCount
        {
            get
            {
                return _LayoutHorizontalMaxCount;
            }
            // The column count setter keeps the up/down box in sync. The equality check avoids
            // writing a value that is already shown. The grid rebuild is marshalled to the UI
            // thread when called from another thread, and in that case it runs asynchronously
            // after the setter returns.
            set
            {
                _LayoutHorizontalMaxCount = value;
                if (ucUpDownColumnNum.DisplayNumber != _LayoutHorizontalMaxCount)
                {
                    ucUpDownColumnNum.DisplayNumber = _LayoutHorizontalMaxCount;
                }
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        RemoveEmptyLayout();
                        UpdateLayoutColumn();
                        AddEmptyLayout();
                    }));
                }
                else
                {
                    RemoveEmptyLayout();
                    UpdateLayoutColumn();
                    AddEmptyLayout();
                }
            }
        }

        public CALRIVEX.Lib.XML.XMLServerInfo XML_INFO { get; set; }

        private ClsMonitorControlCustomizeSetting _MonitorControlCustomizeSetting = null;
        public ClsMonitorControlCustomizeSetting MonitorControlCustomizeSetting
        {
            get
            {
                return _MonitorControlCustomizeSetting;
            }
            set
            {
                _MonitorControlCustomizeSetting = value;
                UpdateFromCustomSettings();
            }
        }


        //NVS609L予約履歴用テーブル
        protected DataTable backupHistory = null;
        protected DataTable ASR500CamID = null;
        protected DataTable VISVRCamID = null;

        public DataTable GlobalCamTable { get; set; }

        
        public UCMonitorControl()
        {
            InitializeComponent();

            // The column count can be from 1 to 64 and is shown with two digits, for example "04".
            // UpdateFromCustomSettings later replaces the maximum with LayoutMaxNum.
            ucUpDownColumnNum.MaxNumber = 64;
            ucUpDownColumnNum.MinNumber = 1;
            ucUpDownColumnNum.ToStringFormat = "D2";
            ucUpDownColumnNum.DisplayNumber = LayoutHorizontalMaxCount;
            UpdateLayoutColumn();
        }

        /// <summary>
        /// Holds at most one image dropped onto a tile. UpdateCamera shows it only when area,
        /// monitor and camera all match the next camera update, then clears it.
        /// </summary>
        MonitorControlPostedDragDropImage postedImage = new MonitorControlPostedDragDropImage();

        
        /// <summary>
        /// Adds a tile from device info. Returns 0 when added, -1 when the info has no monitor
        /// entries or the tile limit is reached, and -3 when a tile with the same area and monitor
        /// ID already exists. IDs that fail to parse become -1.
        /// </summary>
        public int AddLayout(SimpleOperationWindow.MonDevInfo info,string title)
        {
            int divScreen = -1;
            if (!int.TryParse(info.DivScreen, out divScreen))
            {
                divScreen = -1;
            }
            int divPattern = -1;
            if (!int.TryParse(info.DivPattern, out divPattern))
            {
                divPattern = -1;
            }
            int areaID = -1;
            // The area comes only from the first monitor entry. When the list is empty, areaID
            // stays -1 and the method returns -1 further down.
            if (info.MonCamInfos.Count > 0 && !int.TryParse(info.MonCamInfos[0].AreaID, out areaID))
            {
                areaID = -1;
            }
            int logicalID = -1;
            int camID = -1;
            bool isAlarm = false;
            List<int> logicalIDList = new List<int>();
            List<int> camIDList = new List<int>();
            List<bool> isAlarmList = new List<bool>();
            foreach (SimpleOperationWindow.MonCamInfo monCamInfo in info.MonCamInfos)
            {
                if (!int.TryParse(monCamInfo.LogicalID, out logicalID))
                {
                    logicalID = -1;
                }
                logicalIDList.Add(logicalID);
                
                if (!int.TryParse(monCamInfo.CamLogicalID, out camID))
                {
                    camID = -1;
                }
                camIDList.Add(camID);

                if (!string.IsNullOrEmpty(monCamInfo.AlmState) && monCamInfo.AlmState == SimpleOperationWindow.MonCamInfo.AlmStateType.ALM.ToString())
                {
                    isAlarm = true;
                }
                else
                {
                    isAlarm = false;
                }
                isAlarmList.Add(isAlarm);
            }
            if (logicalIDList.Count < 1)
            {
                return -1;
            }


            MonitorControlLayoutData data = new MonitorControlLayoutData();
            data.Area = areaID;
            data.MonID = logicalIDList[0];
            data.MonNum = logicalIDList.Count;
            data.DivNum = divScreen;
            data.SelectNum = divPattern;
            data.Model = info.Model;
            data.Title = title;
            // Only real tiles (MonID >= 0) count toward LayoutMaxNum; empty placeholders never do.
            // There is no limit at all while no custom setting is set.
            if (MonitorControlCustomizeSetting != null && data.MonID >= 0)
            {
                int nowLayoutCount = 0;
                foreach (object ochild in ufgrd_Layouts.Children)
                {
                    MonitorControlLayout tmpChild2 = ochild as MonitorControlLayout;
                    if (tmpChild2 == null)
                    {
                        continue;
                    }
                    if (tmpChild2.GetLayoutData().MonID >= 0)
                    {
                        nowLayoutCount++;
                    }
                }
                if (nowLayoutCount >= MonitorControlCustomizeSetting.LayoutMaxNum)
                {
                    return -1;
                }
            }

            foreach (object ochild in ufgrd_Layouts.Children)
            {
                MonitorControlLayout tmpChild = ochild as MonitorControlLayout;
                if (tmpChild != null)
                {
                    MonitorControlLayoutData tmpData = tmpChild.GetLayoutData();
                    if (data.Area == tmpData.Area && data.MonID == tmpData.MonID)
                    {
                        return -3;
                    }
                }
            }

            MonitorControlLayout layout = new MonitorControlLayout();
            layout.RequireLayputSwap += new EventHandler<MonitorControlLayoutSwapEventArgs>(layout_RequireLayoutSwap);
            layout.RequireAddLayout += new EventHandler<MonitorControlAddLayoutEventArgs>(layout_RequireAddLayout);
            layout.OnMonitorSelect += new EventHandler<MonitorControlMonSelEventArgs>(layout_OnMonitorSelect);
            layout.OnCameraSelect += new EventHandler<MonitorControlCamSelEventArgs>(layout_OnCameraSelect);
            layout.RequireDeleteLayout += new EventHandler(layout_RequireDeleteLayout);
            layout.PostDroppedImage += new EventHandler<MonitorControlPostDroppedImageEventArgs>(layout_PostDroppedImage);

            layout.XML_INFO = XML_INFO;
            layout.MonitorControlCustomizeSetting = MonitorControlCustomizeSetting;
            layout.GlobalCamTable = GlobalCamTable;
            layout.SetRecorderHistory(backupHistory);
            layout.SetASR500CamID(ASR500CamID);
            layout.SetVISVRCamID(VISVRCamID);
            layout.SetLayoutData(data);

            // This rebuilds the child order so the new tile takes the place of the first empty
            // placeholder. Tiles before it keep their positions, and everything after it is kept
            // as it was, including any later placeholders. If there is no placeholder, the new
            // tile is appended at the end.
            List<System.Windows.UIElement> removeList = new List<UIElement>();
            bool isEmptyLayoutFound = false;
            foreach (object obj in ufgrd_Layouts.Children)
            {
                MonitorControlLayout ochild = obj as MonitorControlLayout;
                if (ochild != null)
                {
                    if (isEmptyLayoutFound)
                    {
                        removeList.Add(ochild);
                    }
                    else
                    {
                        MonitorControlLayoutData tmp = ochild.GetLayoutData();
                        if (tmp.MonID < 0)
                        {
                            // The placeholder itself is not kept: the new layout goes into its
                            // slot instead.
                            removeList.Add(layout);
                            isEmptyLayoutFound = true;
                        }
                        else
                        {
                            removeList.Add(ochild);
                        }
                    }
                }
            }
            if (isEmptyLayoutFound)
            {
                ufgrd_Layouts.Children.Clear();
                foreach (MonitorControlLayout tmp in removeList)
                {
                    ufgrd_Layouts.Children.Add(tmp);
                }
            }
            else
            {
                ufgrd_Layouts.Children.Add(layout);
            }
            
            // The order matters. Trailing placeholders are dropped first so the row padding is
            // worked out from real tiles only. Then the column count is applied, and then the last
            // row is filled up again.
            RemoveEmptyLayout();
            UpdateLayoutColumn();
            AddEmptyLayout();

            // Camera IDs and alarm flags are assigned by position after the layout data is set.
            // Items beyond the reported camera list get CamID -1 and no alarm, and surplus list
            // entries are ignored.
            List<MonitorControlItem> items = layout.Items;
            for(int i =0 ;i < items.Count;i++)
            {
                MonitorControlItemData itemData = items[i].GetItemData();
                if (i < camIDList.Count)
                {
                    itemData.CamID = camIDList[i];
                }
                else
                {
                    itemData.CamID = -1;
                }
                items[i].SetItemData(itemData);
            }
            for (int i = 0; i < items.Count; i++)
            {
                if (i < isAlarmList.Count)
                {
                    items[i].IsAlarm = isAlarmList[i];
                }
                else
                {
                    items[i].IsAlarm = false;
                }
            }

            return 0;
        }

        /// <summary>
        /// Appends a tile with no placeholder handling and no padding. A negative monitor ID makes
        /// an empty tile, which skips both the limit check and the duplicate check. Returns 0 when
        /// added and -1 when refused.
        /// </summary>
        public int AddLayout(int areaID,int monitorID)
        {
            MonitorControlLayoutData data = new MonitorControlLayoutData();
            data.Area = areaID;
            data.MonID = monitorID;

            if (MonitorControlCustomizeSetting != null && data.MonID >= 0)
            {
                int nowLayoutCount = 0;
                foreach (object ochild in ufgrd_Layouts.Children)
                {
                    MonitorControlLayout tmpChild2 = ochild as MonitorControlLayout;
                    if (tmpChild2 == null)
                    {
                        continue;
                    }
                    if (tmpChild2.GetLayoutData().MonID >= 0)
                    {
                        nowLayoutCount++;
                    }
                }
                if (nowLayoutCount >= MonitorControlCustomizeSetting.LayoutMaxNum)
                {
                    return -1;
                }
            }

            if (data.MonID >= 0)
            { //クリアの場合はダブりOK
                foreach (object ochild in ufgrd_Layouts.Children)
                {
                    MonitorControlLayout tmpChild = ochild as MonitorControlLayout;
                    if (tmpChild != null)
                    {
                        MonitorControlLayoutData tmpData = tmpChild.GetLayoutData();
                        if (data.Area == tmpData.Area && data.MonID == tmpData.MonID)
                        {
                            return -1;
                        }
                    }
                }
            }

            MonitorControlLayout layout = new MonitorControlLayout();
            layout.RequireLayputSwap += new EventHandler<MonitorControlLayoutSwapEventArgs>(layout_RequireLayoutSwap);
            layout.RequireAddLayout += new EventHandler<MonitorControlAddLayoutEventArgs>(layout_RequireAddLayout);
            layout.OnMonitorSelect += new EventHandler<MonitorControlMonSelEventArgs>(layout_OnMonitorSelect);
            layout.OnCameraSelect += new EventHandler<MonitorControlCamSelEventArgs>(layout_OnCameraSelect);
            layout.RequireDeleteLayout += new EventHandler(layout_RequireDeleteLayout);
            layout.PostDroppedImage += new EventHandler<MonitorControlPostDroppedImageEventArgs>(layout_PostDroppedImage);
            layout.XML_INFO = XML_INFO;
            layout.MonitorControlCustomizeSetting = MonitorControlCustomizeSetting;
            layout.GlobalCamTable = GlobalCamTable;
            layout.SetRecorderHistory(backupHistory);
            layout.SetASR500CamID(ASR500CamID);
            layout.SetVISVRCamID(VISVRCamID);
            ufgrd_Layouts.Children.Add(layout);
            // Here the layout data is set after the tile is in the grid, unlike the device-info
            // overload.
            layout.SetLayoutData(data);

            UpdateLayoutColumn();
            return 0;
        }

        /// <summary>
        /// Returns the number of selected tiles removed, then selects the first remaining real
        /// tile, if there is one, and re-pads the grid.
        /// </summary>
        public int RemoveLayoutSelected()
        {
            int existCount = 0;

            List<UIElement> removeList = new List<UIElement>();
            foreach (UIElement ochild in ufgrd_Layouts.Children)
            {
                MonitorControlLayout tmpChild = ochild as MonitorControlLayout;
                if (tmpChild != null)
                {
                    if (tmpChild.IsSelected)
                    {
                        removeList.Add(ochild);
                    }
                }
            }

            existCount = removeList.Count;
            foreach (UIElement elem in removeList)
            {
                ufgrd_Layouts.Children.Remove(elem);
            }

            SelectTopMonitor();
            RemoveEmptyLayout();
            UpdateLayoutColumn();
            AddEmptyLayout();
            
            return existCount;
        }
        /// <summary>
        /// The count includes placeholder tiles. The grid is left empty without padding, and event
        /// handlers on the removed tiles are not detached here.
        /// </summary>
        public int RemoveLayoutAll()
        {
            int existCount = 0;
            existCount = ufgrd_Layouts.Children.Count;
            ufgrd_Layouts.Children.Clear();
            return existCount;
        }

        /// <summary>
        /// Updates the existing tile that matches the area and first monitor ID. A null or empty
        /// monitor list returns -1. It returns 0 even when no tile matches, and in that case
        /// nothing changes.
        /// </summary>
        public int UpdateMonitorLayoutInfo(SimpleOperationWindow.MonDevInfo info, string title,bool withDispImageUpdate)
        {
            int divScreen = -1;
            if (!int.TryParse(info.DivScreen, out divScreen))
            {
                divScreen = -1;
            }
            int divPattern = -1;
            if (!int.TryParse(info.DivPattern, out divPattern))
            {
                divPattern = -1;
            }
            int areaID = -1;
            if (info.MonCamInfos != null && info.MonCamInfos.Count > 0 && !int.TryParse(info.MonCamInfos[0].AreaID, out areaID))
            {
                areaID = -1;
            }
            int logicalID = -1;
            int camID = -1;
            bool isAlarm = false;
            List<int> logicalIDList = new List<int>();
            List<int> camIDList = new List<int>();
            List<bool> isAlarmList = new List<bool>();
            if (info.MonCamInfos != null)
            {
                foreach (SimpleOperationWindow.MonCamInfo monCamInfo in info.MonCamInfos)
                {
                    if (!int.TryParse(monCamInfo.LogicalID, out logicalID))
                    {
                        logicalID = -1;
                    }
                    logicalIDList.Add(logicalID);

                    if (!int.TryParse(monCamInfo.CamLogicalID, out camID))
                    {
                        camID = -1;
                    }
                    camIDList.Add(camID);

                    if (!string.IsNullOrEmpty(monCamInfo.AlmState) && monCamInfo.AlmState == SimpleOperationWindow.MonCamInfo.AlmStateType.ALM.ToString())
                    {
                        isAlarm = true;
                    }
                    else
                    {
                        isAlarm = false;
                    }
                    isAlarmList.Add(isAlarm);
                }
            }
            if (logicalIDList.Count < 1)
            {
                return -1;
            }
            MonitorControlLayout updateLayout = null;
            foreach (object ochild in ufgrd_Layouts.Children)
            {
                MonitorControlLayout tmpChild = ochild as MonitorControlLayout;
                if (tmpChild != null)
                {
                    MonitorControlLayoutData tmpData = tmpChild.GetLayoutData();
                    if (tmpData.Area == areaID && tmpData.MonID == logicalIDList[0])
                    {
                        updateLayout = tmpChild;
                        break;
                    }
                }
            }
            if (updateLayout != null)
            {
                MonitorControlLayoutData data = updateLayout.GetLayoutData();
                data.Area = areaID;
                data.MonID = logicalIDList[0];
                data.MonNum = logicalIDList.Count;
                data.DivNum = divScreen;
                data.SelectNum = divPattern;
                data.Model = info.Model;
                data.Title = title;
                updateLayout.SetLayoutData(data);

                RemoveEmptyLayout();
                UpdateLayoutColumn();
                AddEmptyLayout();

                List<MonitorControlItem> items = updateLayout.Items;
                for (int i = 0; i < items.Count; i++)
                {
                    MonitorControlItemData itemData = items[i].GetItemData();
                    if (i < camIDList.Count)
                    {
                        itemData.CamID = camIDList[i];
                    }
                    else
                    {
                        itemData.CamID = -1;
                    }
                    items[i].SetItemData(itemData);

                    if (i < isAlarmList.Count)
                    {
                        items[i].IsAlarm = isAlarmList[i];
                    }
                    else
                    {
                        items[i].IsAlarm = false;
                    }
                   
                }
                // Images are refreshed only on request, after the camera IDs are set.
                if (withDispImageUpdate)
                {
                    updateLayout.UpdateItemsImage();
                }
            }
            return 0;
        }
        private void btn_UpdateLayout_Click(object sender, RoutedEventArgs e)
        {
            if (RequireUpdateLayoutInfo != null)
            {
                this.RequireUpdateLayoutInfo(this, new EventArgs());
            }
        }
        private void btn_DeleteRayout_Click(object sender, RoutedEventArgs e)
        {
            RemoveLayoutSelected();
        }
        /// <summary>
        /// Opens the split-pattern window for the first selected tile, at the cursor position in
        /// screen coordinates. A model containing "ASM970" selects the ASM device, and any other
        /// model selects GXD.
        /// </summary>
        private void btn_split_Click(object sender, RoutedEventArgs e)
        {
            MonitorControlLayout selectedLayout = null;
            foreach (object ochild in ufgrd_Layouts.Children)
            {
                MonitorControlLayout tmpChild = ochild as MonitorControlLayout;
                if (tmpChild != null)
                {
                    if (tmpChild.IsSelected)
                    {
                        selectedLayout = tmpChild;
                        break;
                    }
                }
            }
            if (selectedLayout != null)
            {
                MonitorStyleWindow msw = new MonitorStyleWindow();
                msw.onMonitoDivided += new RoutedEventHandler(msw_onMonitoDivided);
                // Both handlers are removed again in msw_onCloseWindow.
                msw.onCloseWindow += new EventHandler(msw_onCloseWindow);
                
                Point point = new Point();
                point = Mouse.GetPosition(this);
                //To determine mouse coordinates on the screen, call PointToScreen over the mouse position.
                point = this.PointToScreen(point);

                MonitorControlLayoutData layoutData = selectedLayout.GetLayoutData();
                string title = layoutData.Title;
                string model = layoutData.Model ?? string.Empty;
                if (model.Contains("ASM970"))
                {
                    msw.SelectMonitorID(MonDevice.ASM);
                    msw.label1.Text = Properties.Resources.msg1214 + "ASM970" + Properties.Resources.msg1215 + title + Properties.Resources.msg1216;
                }
                else
                {
                    msw.SelectMonitorID(MonDevice.GXD);
                    msw.label1.Text = Properties.Resources.msg1214 + "GXD400" + Properties.Resources.msg1215 + title + Properties.Resources.msg1216;
                }
                msw.Top = point.Y;
                msw.Left = point.X;
                msw.Show();
            }
        }

        /// <summary>
        /// A drag whose source is null comes from outside the grid and is shown as a copy. A drag
        /// from an existing tile is shown as a move. Other data formats are left unhandled.
        /// </summary>
        private void ufgrd_Layouts_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(MonitorControlLayoutDataDragInfo)))
            {
                MonitorControlLayoutDataDragInfo dropData = e.Data.GetData(typeof(MonitorControlLayoutDataDragInfo)) as MonitorControlLayoutDataDragInfo;
                if (dropData.source == null)
                {
                    e.Effects = DragDropEffects.Copy;
                }
                else
                {
                    e.Effects = DragDropEffects.Move;
                }
                e.Handled = true;
            }
        }
        /// <summary>
        /// Drops from outside only ask the owner, through RequireAddLayout, to add the monitor;
        /// nothing is added here. Drops from a tile are only traced. Reordering goes through
        /// layout_RequireLayoutSwap instead.
        /// </summary>
        private void ufgrd_Layouts_Drop(object sender, DragEventArgs e)
        {
            MonitorControlLayoutDataDragInfo dropData = e.Data.GetData(typeof(MonitorControlLayoutDataDragInfo)) as MonitorControlLayoutDataDragInfo;
            if (dropData != null)
            {
                LayoutDroped(dropData);
                e.Handled = true;
            }
        }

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
        /// The chosen split count and pattern are written to every selected tile, not just the one
        /// the window was opened for. The owner is notified first.
        /// </summary>
        private void msw_onMonitoDivided(object sender, RoutedEventArgs e)
        {
            if (OnSeparateChange != null)
            {
                this.OnSeparateChange(sender, e);
            }
            MonitorStyleWindow msw = sender as MonitorStyleWindow;
            if (msw != null)
            {
                short devide   = msw.MonitorNumber;
                short condition = msw.MonitorStyle;

                foreach (object ochild in ufgrd_Layouts.Children)
                {
                    MonitorControlLayout tmpChild = ochild as MonitorControlLayout;
                    if (tmpChild != null)
                    {
                        if (tmpChild.IsSelected)
                        {

                            MonitorControlLayoutData tmpData = tmpChild.GetLayoutData();
                            tmpData.DivNum = devide;
                            tmpData.SelectNum = condition;
                            tmpChild.SetLayoutData(tmpData);
                        }
                    }
                }
            }
        }
#region LayoutEvents
        /// <summary>
        /// Swaps the positions of the two tiles and rebuilds the child list. Nothing happens unless
        /// both are found. The index names are crossed, but the swap is symmetric, so the result is
        /// the same.
        /// </summary>
        private void layout_RequireLayoutSwap(object sender, MonitorControlLayoutSwapEventArgs e)
        {
            int sourceIndex = -1;
            int targetIndex = -1;
            for (int i = 0; i < ufgrd_Layouts.Children.Count; i++)
            {
                if (ufgrd_Layouts.Children[i] == e.Target)
                {
                    sourceIndex = i;
                }
                else if (ufgrd_Layouts.Children[i] == e.Source)
                {
                    targetIndex = i;
                }
            }
            if (sourceIndex >= 0 && targetIndex >= 0)
            {
                List<MonitorControlLayout> list = new List<MonitorControlLayout>();
                foreach (MonitorControlLayout obj in ufgrd_Layouts.Children)
                {
                    list.Add(obj);
                }
                MonitorControlLayout tmp = list[sourceIndex];
                list[sourceIndex] = list[targetIndex];
                list[targetIndex] = tmp;
                ufgrd_Layouts.Children.Clear();
                foreach (MonitorControlLayout obj in list)
                {
                    ufgrd_Layouts.Children.Add(obj);
                }
            }
        }
        private void layout_RequireAddLayout(object sender, MonitorControlAddLayoutEventArgs e)
        {
            if (RequireAddLayout != null)
            {
                this.RequireAddLayout(sender, e);
            }
        }
        private void layout_OnMonitorSelect(object sender, MonitorControlMonSelEventArgs e)
        {
            if (OnMonitorSelect != null)
            {
                this.OnMonitorSelect(sender, e);
            }
        }
        private void layout_OnCameraSelect(object sender, MonitorControlCamSelEventArgs e)
        {
            if (OnCameraSelect != null)
            {
                this.OnCameraSelect(sender, e);
            }
        }

        /// <summary>
        /// Selection is read before removal because the tile is gone afterwards. The first
        /// remaining real tile is selected only when the deleted tile was the selected one.
        /// </summary>
        private void layout_RequireDeleteLayout(object sender, EventArgs e)
        {
            MonitorControlLayout tmpChild = sender as MonitorControlLayout;
            if (tmpChild != null)
            {
                bool selected = tmpChild.IsSelected;
                ufgrd_Layouts.Children.Remove(tmpChild);
                if (selected)
                {
                    SelectTopMonitor();
                }
                RemoveEmptyLayout();
                UpdateLayoutColumn();
                AddEmptyLayout();
            }
        }
        private void TextBoxWithUpDownButton_DispChanged(object sender, EventArgs e)
        {
            TextBoxWithUpDownButton tmp = sender as TextBoxWithUpDownButton;
            if (tmp != null)
            {
                LayoutHorizontalMaxCount = tmp.DisplayNumber;
            }
        }

        /// <summary>
        /// Each new drop replaces any pending image, so only the latest one can be shown.
        /// </summary>
        private void layout_PostDroppedImage(object sender, MonitorControlPostDroppedImageEventArgs e)
        {
            MonitorControlItem tmp = sender as MonitorControlItem;
            if (tmp != null)
            {
                postedImage.CleanUp();
                postedImage.Area = e.AreaID;
                postedImage.MonID = e.MonID;
                postedImage.CamID = e.CamID;
                postedImage.Img = e.Img;
            }
        }
#endregion

#region LocalFunctions

        /// <summary>
        /// Rows = 0 lets UniformGrid derive the row count from the number of children and the
        /// column count.
        /// </summary>
        private void UpdateLayoutColumn()
        {
            ufgrd_Layouts.Columns = LayoutHorizontalMaxCount;
            ufgrd_Layouts.Rows = 0;
        }

        /// <summary>
        /// Removes only the trailing run of empty tiles. A non-empty tile resets the list, so
        /// placeholders between real tiles stay. For example, [M, E, M, E, E] becomes [M, E, M].
        /// </summary>
        private void RemoveEmptyLayout()
        {
            List<MonitorControlLayout> removeList = new List<MonitorControlLayout>();
            foreach (object obj in ufgrd_Layouts.Children)
            {
                MonitorControlLayout ochild = obj as MonitorControlLayout;
                if (ochild != null)
                {
                    MonitorControlLayoutData tmp = ochild.GetLayoutData();
                    if (tmp.MonID < 0)
                    {
                        removeList.Add(ochild);
                    }
                    else
                    {
                        removeList.Clear();
                    }
                }
            }
            foreach (MonitorControlLayout tmp in removeList)
            {
                ufgrd_Layouts.Children.Remove(tmp);
            }
        }
        
        /// <summary>
        /// Pads the last row with empty tiles so the grid is always a whole number of rows. For
        /// example, with 5 tiles and 4 columns, 5 % 4 = 1, so 3 are added, giving 8. A full row
        /// adds nothing.
        /// </summary>
        private void AddEmptyLayout()
        {
            // Guards against the modulo by zero below.
            if (ufgrd_Layouts.Columns == 0)
            {
                return; 
            }

            // Placeholders take the area of the first real tile, or 0 when there is none.
            int areaID = 0;
            foreach (object obj in ufgrd_Layouts.Children)
            {
                MonitorControlLayout ochild = obj as MonitorControlLayout;
                if (ochild != null)
                {
                    MonitorControlLayoutData tmp = ochild.GetLayoutData();
                    if (tmp.MonID >= 0)
                    {
                        areaID = tmp.Area;
                        break;
                    }
                }
            }

            if (ufgrd_Layouts.Children.Count % ufgrd_Layouts.Columns > 0)
            {
                int need = ufgrd_Layouts.Columns - ufgrd_Layouts.Children.Count % ufgrd_Layouts.Columns;
                for (int i = 0; i < need; i++)
                {
                    // Padding tiles are wired only for swap, add, delete and dropped-image events;
                    // monitor and camera selection events are not connected.
                    MonitorControlLayout layout = new MonitorControlLayout();
                    layout.RequireLayputSwap += new EventHandler<MonitorControlLayoutSwapEventArgs>(layout_RequireLayoutSwap);
                    layout.RequireAddLayout += new EventHandler<MonitorControlAddLayoutEventArgs>(layout_RequireAddLayout);
                    layout.RequireDeleteLayout += new EventHandler(layout_RequireDeleteLayout);
                    layout.PostDroppedImage += new EventHandler<MonitorControlPostDroppedImageEventArgs>(layout_PostDroppedImage);
                    layout.MonitorControlCustomizeSetting = MonitorControlCustomizeSetting;
                    layout.GlobalCamTable = GlobalCamTable;
                    MonitorControlLayoutData tmpData = layout.GetLayoutData();
                    tmpData.Area = areaID;
                    layout.SetLayoutData(tmpData);
                    ufgrd_Layouts.Children.Add(layout);
                }
            }
        }

        private void LayoutDroped(MonitorControlLayoutDataDragInfo dropData)
        {
            if (dropData != null && dropData.data != null)
            {
                if (dropData.source != null)
                {
                    Trace.WriteLine("UCMonitorControl.LayoutDroped  No action.");
                }
                else
                {
                    if (this.RequireAddLayout != null)
                    {
                        MonitorControlAddLayoutEventArgs e = new MonitorControlAddLayoutEventArgs();
                        e.MonID = dropData.data.MonID;
                        e.AreaID = dropData.data.Area;
                        this.RequireAddLayout(this, e);
                    }
                }
            }
        }

        /// <summary>
        /// Raises OnMonitorSelect for the first tile with MonID &gt;= 0. Nothing is raised when
        /// every tile is empty.
        /// </summary>
        private void SelectTopMonitor()
        {
            foreach (object ochild in ufgrd_Layouts.Children)
            {
                MonitorControlLayout tmpChild = ochild as MonitorControlLayout;
                if (tmpChild != null)
                {
                    MonitorControlLayoutData tmpData = tmpChild.GetLayoutData();
                    if (tmpData.MonID >= 0)
                    {
                        MonitorControlMonSelEventArgs args = new MonitorControlMonSelEventArgs(tmpData.Area, tmpData.MonID);
                        layout_OnMonitorSelect(this, args);
                        break;
                    }
                }
            }
        }
#endregion

        /// <summary>
        /// Marks every item that matches the area and monitor as selected and clears all others. A
        /// tile is selected if any of its items match. Returns true if at least one matched.
        /// Unparsable IDs are traced and return false after no change.
        /// </summary>
        public bool UpdateMonitorSelection(string AreaID, string MonitorLogicalID)
        {
            bool ret = false;
            try
            {
                int areaID = int.Parse(AreaID);
                int chNo = int.Parse(MonitorLogicalID);
                foreach (object obj1 in ufgrd_Layouts.Children)
                {
                    MonitorControlLayout layout = obj1 as MonitorControlLayout;
                    if (layout != null)
                    {
                        bool layoutIsSelected = false;
                        foreach (MonitorControlItem item in layout.Items)
                        {
                            MonitorControlItemData itemData = item.GetItemData();
                            if (itemData.Area == areaID && itemData.MonID == chNo)
                            {
                                item.IsSelected = true;
                                layoutIsSelected = true;
                                ret = true;
                            }
                            else
                            {
                                item.IsSelected = false;
                            }
                        }
                        if (layoutIsSelected)
                        {
                            layout.IsSelected = true;
                        }
                        else
                        {
                            layout.IsSelected = false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
            }
            return ret;
        }

        /// <summary>
        /// Sets the camera on the first matching item only and returns true. The pending dropped
        /// image is applied only when it was meant for exactly this camera. On no match, or on a
        /// parse failure, the pending image is discarded.
        /// </summary>
        public bool UpdateCamera(string AreaID, string MonitorLogicalID, string CameraLogicalID)
        {
            try
            {
                int areaID = int.Parse(AreaID);
                int chNo = int.Parse(MonitorLogicalID);
                int camNo = int.Parse(CameraLogicalID);
                foreach (object obj1 in ufgrd_Layouts.Children)
                {
                    MonitorControlLayout layout = obj1 as MonitorControlLayout;
                    if (layout != null)
                    {
                        foreach (MonitorControlItem item in layout.Items)
                        {
                            MonitorControlItemData itemData = item.GetItemData();
                            if (itemData.Area == areaID && itemData.MonID == chNo)
                            {
                                itemData.CamID = camNo;
                                item.SetItemData(itemData);
                                if ((postedImage.Area == areaID) && (postedImage.MonID == chNo) && (postedImage.CamID == camNo))
                                {
                                    item.SetDispImage(postedImage.Img);
                                    postedImage.CleanUp();
                                }
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
            }
            postedImage.CleanUp();
            return false;
        }
        
        /// <summary>
        /// Returns the first selected tile in grid order, or null.
        /// </summary>
        public MonitorControlLayout GetSelectedLayout()
        {
            MonitorControlLayout retLayout = null;
            try
            {
                foreach (UIElement uie in ufgrd_Layouts.Children)
                {
                    MonitorControlLayout mcl = uie as MonitorControlLayout;
                    if (mcl != null && mcl.IsSelected)
                    {
                        retLayout = mcl;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
                retLayout = null;
            }

            return retLayout;
        }
        
        /// <summary>
        /// Includes placeholder tiles, whose MonID is negative, in grid order.
        /// </summary>
        public List<MonitorControlLayoutData> GetLayoutDataList()
        {
            List<MonitorControlLayoutData> retList = new List<MonitorControlLayoutData>();
            foreach (UIElement obj in ufgrd_Layouts.Children)
            {
                MonitorControlLayout tmpChild = obj as MonitorControlLayout;
                if (tmpChild != null)
                {
                    retList.Add(tmpChild.GetLayoutData());
                }
            }
            return retList;
        }

        /// <summary>
        /// Distinct areas in grid order. Placeholder tiles add their area too, which is 0 when the
        /// grid has no real tile.
        /// </summary>
        public List<int> GetLayoutAreaList()
        {
            List<int> retList = new List<int>();
            foreach (UIElement obj in ufgrd_Layouts.Children)
            {
                MonitorControlLayout tmpChild = obj as MonitorControlLayout;
                if (tmpChild != null)
                {
                    int tmp = tmpChild.GetLayoutData().Area;
                    if (!retList.Contains(tmp))
                    {
                        retList.Add(tmp);
                    }
                }
            }
            return retList;
        }

        //NVS609L 履歴情報セット(履歴テーブル)
        public void SetRecorderHistory(DataTable dt)
        {
            if (dt == null)
                {
                    backupHistory = null;
                    return;
                }

            if (backupHistory != null)
            {
                backupHistory = null;
            }
            backupHistory = dt.Copy();
            
            foreach (UIElement obj in ufgrd_Layouts.Children)
            {
                MonitorControlLayout tmpChild = obj as MonitorControlLayout;
                if (tmpChild != null)
                {
                    tmpChild.SetRecorderHistory(dt);
                }
            }
        }
        /// <summary>
        /// Same pattern as SetRecorderHistory: a copy is kept for new tiles, the table passed in
        /// goes to existing tiles, and null clears only the stored copy.
        /// </summary>
        public void SetASR500CamID(DataTable dt)
        {
            if (dt == null)
            {
                ASR500CamID = null;
                return;
            }

            if (ASR500CamID != null)
            {
                ASR500CamID = null;
            }
            ASR500CamID = dt.Copy();

            foreach (UIElement obj in ufgrd_Layouts.Children)
            {
                MonitorControlLayout tmpChild = obj as MonitorControlLayout;
                if (tmpChild != null)
                {
                    tmpChild.SetASR500CamID(dt);
                }
            }
        }
        //VISVR対応
        public void SetVISVRCamID(DataTable dt)
        {
            if (dt == null)
            {
                VISVRCamID = null;
                return;
            }

            if (VISVRCamID != null)
            {
                VISVRCamID = null;
            }
            VISVRCamID = dt.Copy();

            foreach (UIElement obj in ufgrd_Layouts.Children)
            {
                MonitorControlLayout tmpChild = obj as MonitorControlLayout;
                if (tmpChild != null)
                {
                    tmpChild.SetVISVRCamID(dt);
                }
            }
        }

        /// <summary>
        /// Each tile is closed and detached from this control's handlers before the grid is
        /// cleared, so the removed tiles no longer call back here.
        /// </summary>
        public void WindowClosing()
        {
            if (ufgrd_Layouts != null && ufgrd_Layouts.Children != null)
            {
                foreach (object ochild in ufgrd_Layouts.Children)
                {
                    MonitorControlLayout tmpChild = ochild as MonitorControlLayout;
                    if (tmpChild != null)
                    {
                        tmpChild.WindowClosing();

                        tmpChild.RequireLayputSwap -= new EventHandler<MonitorControlLayoutSwapEventArgs>(layout_RequireLayoutSwap);
                        tmpChild.RequireAddLayout -= new EventHandler<MonitorControlAddLayoutEventArgs>(layout_RequireAddLayout);
                        tmpChild.OnMonitorSelect -= new EventHandler<MonitorControlMonSelEventArgs>(layout_OnMonitorSelect);
                        tmpChild.OnCameraSelect -= new EventHandler<MonitorControlCamSelEventArgs>(layout_OnCameraSelect);
                        tmpChild.RequireDeleteLayout -= new EventHandler(layout_RequireDeleteLayout);
                        tmpChild.PostDroppedImage -= new EventHandler<MonitorControlPostDroppedImageEventArgs>(layout_PostDroppedImage);
                    }
                }
                  
            }
            ufgrd_Layouts.Children.Clear();
        }
                
        private void UpdateFromCustomSettings()
        {
            //UI threadに対応
            if (!this.CheckAccess())
            {
                // Invoke is synchronous, so callers on other threads wait until the settings are
                // applied.
                this.Dispatcher.Invoke(new Action(UpdateFromCustomSettings));
                return;
            }

            if (MonitorControlCustomizeSetting != null)
            {
                if (ucUpDownColumnNum != null)
                {
                    // The column maximum follows the tile limit, so there can never be more
                    // columns than the tiles allowed.
                    ucUpDownColumnNum.MaxNumber = MonitorControlCustomizeSetting.LayoutMaxNum;
                    // The current value is assigned again after the maximum changes.
                    ucUpDownColumnNum.DisplayNumber = ucUpDownColumnNum.DisplayNumber;
                }
            }
        }
    }
}
