/*
 * Shows one layout tile that groups up to sixteen monitor items and arranges them in one of
 * several split-screen patterns, and lets the user select, delete or drag the tile onto another
 * tile. Shared settings (server info, customize settings, camera table) are held here and pushed
 * down to every item whenever they are set. SetLayoutData gives consecutive monitor IDs to the
 * items and then calls DivisionUpdate, which rebuilds nested UniformGrids and places the items of
 * the selected page. UpdateItemsImage queues the visible items and fetches one still image at a
 * time: each finished fetch raises OnGotImage, which hands a resized image to the waiting item and
 * starts the next fetch. XML_INFO must be set before image updates start, because the fetch step
 * reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using WF = System.Windows.Forms;

namespace CALRIVEX.control.GUI.LPanel
{
    public partial class MonitorControlLayout : UserControl
    {
        /// <summary>
        /// Number of items built in the constructor and the largest split pattern; SetLayoutData
        /// and DivisionUpdate both index into that fixed set.
        /// </summary>
        private const int DivNumMax = 16;

        /// <summary>
        /// Raised by a drop that comes from a different layout tile, with that tile as Source and
        /// this one as Target; the swap itself is left to the handler.
        /// </summary>
        public event EventHandler<MonitorControlLayoutSwapEventArgs> RequireLayputSwap;
        public event EventHandler<MonitorControlAddLayoutEventArgs> RequireAddLayout;
        /// <summary>
        /// OnMonitorSelect and OnCameraSelect relay the matching item events with the item as
        /// sender; OnMonitorSelect is also raised by a plain click on an unselected tile.
        /// </summary>
        public event EventHandler<MonitorControlMonSelEventArgs> OnMonitorSelect;
        public event EventHandler<MonitorControlCamSelEventArgs> OnCameraSelect;
        /// <summary>
        /// Raised from the context menu with this tile as sender, so the handler can tell which
        /// tile to delete.
        /// </summary>
        public event EventHandler RequireDeleteLayout;
        public event EventHandler<MonitorControlPostDroppedImageEventArgs> PostDroppedImage;

        /// <summary>
        /// Setting this repaints the border at once: selected uses the custom or fallback highlight
        /// colour, unselected uses white.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _IsSelected; 
            }
            set
            {
                _IsSelected = value;
                ChangeFrameColor(_IsSelected);
            }
        }
        private bool _IsSelected = false;

        /// <summary>
        /// The setter pushes the value into every item in Items. The one-shot image object gets
        /// this value only when SetupOneShotImageObj creates it.
        /// </summary>
        public CALRIVEX.Lib.XML.XMLServerInfo XML_INFO
        {
            get { return _XML_INFO; }
            set
            {
                _XML_INFO = value;
                foreach(MonitorControlItem item in this.Items)
                {
                    item.XML_INFO = value;
                }
            }
        }
        private CALRIVEX.Lib.XML.XMLServerInfo _XML_INFO;

        /// <summary>
        /// The setter pushes the value to the items and to an existing one-shot object, then
        /// reapplies border thickness and colour through UpdateFromCustomSettings, which may run on
        /// another thread.
        /// </summary>
        public ClsMonitorControlCustomizeSetting MonitorControlCustomizeSetting
        {
            get { return _MonitorControlCustomizeSetting; }
            set
            {
                _MonitorControlCustomizeSetting = value;
                foreach (MonitorControlItem item in this.Items)
                {
                    item.MonitorControlCustomizeSetting = value;
                }
                if (_OneShotImageObj != null) { _OneShotImageObj.MonitorControlCustomizeSetting = value; }
                UpdateFromCustomSettings();
            }
        }
        private ClsMonitorControlCustomizeSetting _MonitorControlCustomizeSetting;

        /// <summary>
        /// Like XML_INFO, this reaches the items on set but reaches the one-shot object only when
        /// it is created.
        /// </summary>
        public System.Data.DataTable GlobalCamTable
        {
            get { return _GlobalCamTable; }
            set
            {
                _GlobalCamTable = value;
                foreach (MonitorControlItem item in this.Items)
                {
                    item.GlobalCamTable = value;
                }
            }
        }
        private System.Data.DataTable _GlobalCamTable = null;

        /// <summary>
        /// Private copies of the tables passed to the Set... methods, kept so that a one-shot
        /// object created later can be given them in SetupOneShotImageObj.
        /// </summary>
        protected System.Data.DataTable backupHistory = null;
        protected System.Data.DataTable ASR500CamID = null;
        protected System.Data.DataTable VISVRCamID = null;

        /// <summary>
        /// Fixed set of DivNumMax items in monitor order; DivisionUpdate only re-parents them and
        /// never replaces them. Filler items it creates are not added here.
        /// </summary>
        public List<MonitorControlItem> Items = new List<MonitorControlItem>();
        /// <summary>
        /// Drag state shared by the mouse handlers: press origin, button-down flag, dragging flag
        /// and the floating preview window.
        /// </summary>
        private DragStart _DragStart = new DragStart();
        /// <summary>
        /// Private copy of the layout; SetLayoutData copies into it and GetLayoutData hands out a
        /// new instance, so callers never hold this field.
        /// </summary>
        private MonitorControlLayoutData _LayoutData = new MonitorControlLayoutData();
        /// <summary>
        /// Fallback highlight colour, used when the custom colour string is missing or cannot be
        /// parsed.
        /// </summary>
        private Color FrameColorSelected = Color.FromRgb(255, 192, 0);
        private Color FrameColorDefault = Color.FromRgb(255, 255, 255);

        /// <summary>
        /// Armed on left press and cleared on mouse leave, so a release counts as a click only when
        /// press and release both happen inside the tile.
        /// </summary>
        private bool _LeftButtonDowned = false;

        /// <summary>
        /// FIFO queue of items still waiting for a one-shot image; UpdateImageOne takes items off
        /// the front.
        /// </summary>
        private List<MonitorControlItem> _ImageUpdateTargetList = new List<MonitorControlItem>();

        private ClsOneShotCameraImage _OneShotImageObj = null;
        /// <summary>
        /// Holds the SetDispImage callback of the item whose image is being fetched; it is invoked
        /// once and reset in _OneShotImageObj_OnGotImage.
        /// </summary>
        private DelegateSetImage dlgtSetOneShotImage = null;

        /// <summary>
        /// The setting fields are still null here, so the items start with null settings and
        /// receive real values later through the property setters.
        /// </summary>
        public MonitorControlLayout()
        {
            InitializeComponent();
            for (int i = 0; i < (int)DivNumMax; i++)
            {
                MonitorControlItem item = new MonitorControlItem();
                item.OnMonitorSelect += new EventHandler<MonitorControlMonSelEventArgs>(item_OnMonitorSelect);
                item.OnCameraSelect += new EventHandler<MonitorControlCamSelEventArgs>(item_OnCameraSelect);
                item.PostDroppedImage += new EventHandler<MonitorControlPostDroppedImageEventArgs>(item_PostDroppedImage);
                item.MonitorIndex = i + 1; // モニター１からなので、プラス１をする。
                item.MonitorControlCustomizeSetting = MonitorControlCustomizeSetting;
                item.XML_INFO = XML_INFO;
                item.GlobalCamTable = GlobalCamTable;
                Items.Add(item);
            }
        }

        /// <summary>
        /// Items get monitor IDs in order, starting at MonID, for MonNum items. Example: MonID 5
        /// and MonNum 4 give items 0 to 3 the IDs 5, 6, 7 and 8, and items 4 to 15 get -1. A
        /// negative MonID resets every item to fresh data. The grid is then rebuilt for the copied
        /// DivNum and SelectNum.
        /// </summary>
        public void SetLayoutData(MonitorControlLayoutData data)
        {
            _LayoutData.CopyFrom(data);
            this.txt_LayoutTitle.Text = _LayoutData.Title;
            int cnt = _LayoutData.MonID;
            
            // Every item gets the layout's Area, including items left without a monitor.
            if (cnt >= 0)
            {
                MonitorControlItemData item_data;
                foreach (MonitorControlItem item in this.Items)
                {
                    item_data = item.GetItemData();
                    item_data.Area = _LayoutData.Area;
                    if (cnt < _LayoutData.MonID + _LayoutData.MonNum)
                    {
                        item_data.MonID = cnt;
                    }
                    else
                    {
                        item_data.MonID = -1;
                    }
                    item.SetItemData(item_data);
                    cnt++;
                }
            }
            else
            {
                foreach (MonitorControlItem item in this.Items)
                {
                    item.SetItemData(new MonitorControlItemData());
                }
            }
            DivisionUpdate();

        }

        public MonitorControlLayoutData GetLayoutData()
        {
            return new MonitorControlLayoutData(_LayoutData);
        }

        /// <summary>
        /// Starts a fetch chain: the queue is rebuilt from items visible now, and only the first
        /// request is sent here. The rest follow one by one from _OneShotImageObj_OnGotImage.
        /// </summary>
        public void UpdateItemsImage()
        {
            SetupOneShotImageObj();
            _ImageUpdateTargetList.Clear();
            foreach (MonitorControlItem item in Items)
            {
                if (item.IsVisible)
                {
                    this._ImageUpdateTargetList.Add(item);
                }
            }
            UpdateImageOne();
        }

        /// <summary>
        /// A null table clears the local copy and returns without telling the one-shot object, so
        /// that object keeps its previous table. Otherwise a copy is kept and the given table is
        /// forwarded. The next two setters follow the same rules.
        /// </summary>
        public void SetRecorderHistory(System.Data.DataTable dt)
        {
            if (dt == null) { this.backupHistory = null; return; }
            if (this.backupHistory != null) { this.backupHistory = null; }
            this.backupHistory = dt.Copy();
            if (this._OneShotImageObj != null) { this._OneShotImageObj.SetRecorderHistory(dt); }
        }
        public void SetASR500CamID(System.Data.DataTable dt)
        {
            if (dt == null) { this.ASR500CamID = null; return; }
            if (this.ASR500CamID != null) { this.ASR500CamID = null; }
            this.ASR500CamID = dt.Copy();
            if (this._OneShotImageObj != null) { this._OneShotImageObj.SetASR500CamID(dt); }
        }
        public void SetVISVRCamID(System.Data.DataTable dt)
        {
            if (dt == null) { this.VISVRCamID = null; return; }
            if (this.VISVRCamID != null) { this.VISVRCamID = null; }
            this.VISVRCamID = dt.Copy();
            if (this._OneShotImageObj != null) { this._OneShotImageObj.SetVISVRCamID(dt); }
        }

        /// <summary>
        /// Returns false while no one-shot object has been created yet.
        /// </summary>
        public bool GetOneShotImageObjProcessing()
        {
            return (_OneShotImageObj != null ? _OneShotImageObj.IsProcessing : false);
        }

        /// <summary>
        /// Counts items still queued; the item whose fetch is in progress has already been removed
        /// from the queue and is not counted.
        /// </summary>
        public int GetRestCountUpdateImage()
        {
            return this._ImageUpdateTargetList.Count();
        }

        /// <summary>
        /// A fetch already in flight still completes; its OnGotImage then finds the queue empty and
        /// starts nothing further.
        /// </summary>
        public void ClearRestCountUpdateImage()
        {
            this._ImageUpdateTargetList.Clear();
        }

        /// <summary>
        /// ウィンドウ終了時に呼ばれる関数。
        /// 終了に必要な後始末をする。メモリリークの防止目的。
        /// </summary>
        public void WindowClosing()
        {
            // The queue is emptied first so that no new fetch starts while the items are torn
            // down.
            this.ClearRestCountUpdateImage();
            foreach (MonitorControlItem item in this.Items)
            {
                item.WindowClosing();
            }
            if (this.Items != null) { this.Items.Clear(); }
            // ワンショットイメージオブジェクトの処理
            if (this._OneShotImageObj != null)
            {
                // The field is cleared through a local reference, and the handler is detached
                // before Clear, so a late image no longer reaches this tile.
                ClsOneShotCameraImage watchRef = _OneShotImageObj;
                this._OneShotImageObj = null;
                watchRef.OnGotImage -= _OneShotImageObj_OnGotImage;
                watchRef.Clear();
                watchRef = null;
            }
            // These run through the setters; Items is already empty and the one-shot object is
            // gone, so they only drop the references, and a null setting skips the border update.
            this.MonitorControlCustomizeSetting = null;
            this.XML_INFO = null;
            this.GlobalCamTable = null;

            if (this.backupHistory != null)
            {
                this.backupHistory.Dispose();
                this.backupHistory = null;
            }
            if (this.ASR500CamID != null)
            {
                this.ASR500CamID.Dispose();
                this.ASR500CamID = null;
            }
            if (this.VISVRCamID != null)
            {
                this.VISVRCamID.Dispose();
                this.VISVRCamID = null;
            }
        }

        #region レイアウトのイベント

        /// <summary>
        /// Starts a drag only while the left button is down and the press began on this tile
        /// (isButtonDown), and once CheckDistance returns true for the current point against the
        /// press origin.
        /// </summary>
        private void layout_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            if (!_DragStart.isButtonDown)
            {
                return;
            }

            Point pos = e.GetPosition(this);
            if (_DragStart.CheckDistance(pos, _DragStart.origin))
            {
                // The isDragging guard stops a second drag from starting while DoDragDrop is still
                // running.
                if (_DragStart.isDragging)
                {
                    return;
                }
                _DragStart.isDragging = true;
                
                // The payload carries this tile as source, so drop targets treat it as a move or
                // swap rather than an add.
                MonitorControlLayoutDataDragInfo dragInfo = new MonitorControlLayoutDataDragInfo();
                dragInfo.data = this._LayoutData;
                dragInfo.source = this;
                // 新規
                _DragStart.draggingWindow = new TransparentWindow();
                // The preview window shows this control's visual and is placed 10 pixels right and
                // below the cursor, using the WinForms screen cursor position.
                _DragStart.draggingWindow.SetVisualBrush(this);
                _DragStart.draggingWindow.Left = WF.Cursor.Position.X + 10;
                _DragStart.draggingWindow.Top = WF.Cursor.Position.Y + 10;
                _DragStart.draggingWindow.Show();

                try
                {
                    // DoDragDrop blocks until the drop ends. Exceptions are traced and swallowed,
                    // so the cleanup below still runs and the drag flags are reset.
                    System.Windows.DragDrop.DoDragDrop(this, (object)dragInfo, DragDropEffects.Move);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(ex.ToString());
                }
                if (_DragStart.draggingWindow != null)
                {
                    _DragStart.draggingWindow.Close();
                    _DragStart.draggingWindow = null;
                }
                
                _DragStart.isButtonDown = false;
                _DragStart.isDragging = false;
                dragInfo = null;
          
                e.Handled = true;
            }
        }

        /// <summary>
        /// Keeps the preview window next to the screen cursor, with the same 10-pixel offset, for
        /// as long as the drag loop asks whether to continue.
        /// </summary>
        private void layout_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            if (_DragStart.draggingWindow != null)
            {
                Point pt = CursorInfo.GetNowScreenPos();
                this.PointFromScreen(pt);
                _DragStart.draggingWindow.Left = pt.X + 10;
                _DragStart.draggingWindow.Top = pt.Y + 10;
            }
        }

        /// <summary>
        /// A payload without a source (a new layout) shows the copy cursor; a payload from a tile
        /// shows the move cursor. Other data types are left unhandled.
        /// </summary>
        private void layout_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(MonitorControlLayoutDataDragInfo)))
            {
                MonitorControlLayoutDataDragInfo dropData = 
                    e.Data.GetData(typeof(MonitorControlLayoutDataDragInfo)) as MonitorControlLayoutDataDragInfo;
                if (dropData.source == null)
                {
                    e.Effects = System.Windows.DragDropEffects.Copy;
                }
                else
                {
                    e.Effects = System.Windows.DragDropEffects.Move;
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Drag enter highlights the border as if selected, and drag leave restores the border to
        /// the real selection state.
        /// </summary>
        private void layout_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(MonitorControlLayoutDataDragInfo)))
            {
                this.ChangeFrameColor(true);
                e.Handled = true;
            }
        }

        private void layout_DragLeave(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(MonitorControlLayoutDataDragInfo)))
            {
                this.ChangeFrameColor(this._IsSelected);
                e.Handled = true;
            }           
        }

        /// <summary>
        /// The border goes back to the selection state before any further checks, so the drop
        /// highlight never stays on.
        /// </summary>
        private void layout_Drop(object sender, DragEventArgs e)
        {
            MonitorControlLayoutDataDragInfo dropData =
               e.Data.GetData(typeof(MonitorControlLayoutDataDragInfo)) as MonitorControlLayoutDataDragInfo;
            if (dropData != null)
            {
                this.ChangeFrameColor(this._IsSelected);
                if (dropData.source == null)
                {
                    return; // Layout追加 今回はしない。
                }
                LayoutDroped(dropData);
                e.Handled = true;
            }

        }

        private void item_OnMonitorSelect(object sender, MonitorControlMonSelEventArgs e)
        {
            if (OnMonitorSelect != null)
            {
                OnMonitorSelect(sender, e);
            }
        }

        private void item_OnCameraSelect(object sender, MonitorControlCamSelEventArgs e)
        {
            if (OnCameraSelect != null)
            {
                OnCameraSelect(sender, e);
            }
        }

        private void item_PostDroppedImage(object sender, MonitorControlPostDroppedImageEventArgs e)
        {
            if (this.PostDroppedImage != null)
            {
                PostDroppedImage(sender, e);
            }
        }
        #endregion

        #region コンテキストメニュー
        /// <summary>
        /// Context menu delete: the tile does not remove itself; it only asks the handler.
        /// </summary>
        private void layout_Delete_Click(object sender, RoutedEventArgs e)
        {
            if (RequireDeleteLayout != null)
            {
                RequireDeleteLayout(this, new EventArgs());
            }
        }
        #endregion
    
        #region マウスクリック
        /// <summary>
        /// Leaving cancels the pending click but not _DragStart.isButtonDown.
        /// </summary>
        private void layout_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_LeftButtonDowned)
            {
                _LeftButtonDowned = false;
            }
        }

        /// <summary>
        /// The origin is taken in this control's own coordinates, the same frame that
        /// layout_MouseMove measures against.
        /// </summary>
        private void layout_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _DragStart.origin = e.GetPosition(this);
            _DragStart.isButtonDown = true;
            _LeftButtonDowned = true;
        }

        /// <summary>
        /// The event is marked handled only when a click is recognised.
        /// </summary>
        private void layout_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _DragStart.isButtonDown = false;
            if (_LeftButtonDowned)
            {
                _LeftButtonDowned = false;
                e.Handled = true;
                MouseLeftButtonClick();
            }
        }
        #endregion

        #region 分割表示
        /// <summary>
        /// 表示パターン変更
        /// </summary>
        /// <param name="divNum_str">分割数</param>
        /// <param name="selectNum_str">選択グループ番号</param>
        public void DivisionChange(string divNum_str, string selectNum_str)
        {
            int divNum;
            if (!int.TryParse(divNum_str, out divNum))
            {
                return;
            }
            int selectNum;
            if (!int.TryParse(selectNum_str, out selectNum))
            {
                return;
            }

            if (_LayoutData.DivNum == divNum && _LayoutData.SelectNum == selectNum)
            {
                return; // 変更なし。
            }

            _LayoutData.DivNum = divNum;
            _LayoutData.SelectNum = selectNum;

            DivisionUpdate();
        }

        /// <summary>
        /// ユーザーコントロールの表示を更新する
        /// </summary>
        public void DivisionUpdate()
        {
            List<DivPartsInfo> uniInfoList = new List<DivPartsInfo>();
            switch (_LayoutData.DivNum)
            {
                case 1:
                    uniInfoList.Add(new DivPartsInfo(1));
                    break;
                case 4:
                    uniInfoList.Add(new DivPartsInfo(4));
                    break;
                case 9:
                    uniInfoList.Add(new DivPartsInfo(9));
                    break;
                case 16:
                    uniInfoList.Add(new DivPartsInfo(DivNumMax));
                    break;
                // Six items in a fixed 2 by 3 grid.
                case 6:
                    uniInfoList.Add(new DivPartsInfo(6, 2, 3));
                    break;
                // Four parts in an automatic 2x2 outer grid: three quadrants hold one item each,
                // and the fourth holds a 2x2 grid of four, for seven in all.
                case 7:
                    uniInfoList.Add(new DivPartsInfo(1, 0, 0));
                    uniInfoList.Add(new DivPartsInfo(1, 0, 0));
                    uniInfoList.Add(new DivPartsInfo(1, 0, 0));
                    uniInfoList.Add(new DivPartsInfo(4, 0, 0));
                    break;
                // The outer grid is set to one column below, so the parts stack from top to
                // bottom: a row of 2 over a 2 by 4 block of 8, for ten in all.
                case 10:
                    uniInfoList.Add(new DivPartsInfo(2, 1, 2));
                    uniInfoList.Add(new DivPartsInfo(8, 2, 4));
                    break;
                // A part with num 5 gets the large-plus-four layout below: one row holding a large
                // item and a 2x2 grid, stacked over a 2 by 4 block of 8, for 13 in all.
                case 13:
                    uniInfoList.Add(new DivPartsInfo(5, 1, 0));
                    uniInfoList.Add(new DivPartsInfo(8, 2, 4));
                    break;
                // The outer grid is set to one row, so a single item sits beside a column of two.
                case 3:
                    uniInfoList.Add(new DivPartsInfo(1));
                    uniInfoList.Add(new DivPartsInfo(2, 2, 1));
                    break;
                case 2:
                case 5:
                case 8:
                case 11:
                case 12:
                case 14:
                case 15:
                // Unsupported split counts return before clearing, so the previous arrangement
                // stays on screen.
                default:
                    return;
            }

            //　以前の表示を消去する
            if (ufgrd_LayoutItems.Children.Count > 0)
            {
                // Children are cleared two levels deep, down to the bottom grid of the num 5 part,
                // so that each MonitorControlItem is detached from its old panel. A WPF element
                // can have only one parent, so this must happen before the items are added again.
                foreach (UIElement uieChild in ufgrd_LayoutItems.Children)
                {
                    Panel panel = uieChild as Panel;
                    if (panel != null)
                    {
                        foreach (UIElement uieChildChild in panel.Children)
                        {
                            Panel panelChild = uieChildChild as Panel;
                            if (panelChild != null)
                            {
                                panelChild.Children.Clear();
                            }
                        }
                        panel.Children.Clear();
                    }
                }
                ufgrd_LayoutItems.Children.Clear();
            }


            // 再配置
            switch (_LayoutData.DivNum)
            {
                case 3:
                    ufgrd_LayoutItems.Rows = 1;
                    ufgrd_LayoutItems.Columns = 0;
                    break;
                case 10:
                case 13:
                    ufgrd_LayoutItems.Rows = 0;
                    ufgrd_LayoutItems.Columns = 1;
                    break;
                default:
                    ufgrd_LayoutItems.Rows = 0;
                    ufgrd_LayoutItems.Columns = 0;
                    break;
            }

            // The page start index. Example: DivNum 4 and SelectNum 2 start at Items[8] and show
            // items 8 to 11. DivNum 9 and SelectNum 1 start at 9 and run out after item 15, so two
            // empty fillers are created.
            int nowitem = _LayoutData.SelectNum * _LayoutData.DivNum;

            foreach (DivPartsInfo partsInfo in uniInfoList)
            {
                // 配置パーツ作成
                System.Windows.Controls.Primitives.UniformGrid uni = new System.Windows.Controls.Primitives.UniformGrid();
                uni.Rows = partsInfo.rows;
                uni.Columns = partsInfo.cols;
                ufgrd_LayoutItems.Children.Add(uni);

                // Special case for num 5: the first item fills one cell and the remaining four
                // share the bottom grid in the next cell.
                if (partsInfo.num == 5)
                {
                    MonitorControlItem item = null;
                    if (nowitem < Items.Count)
                    {
                        item = Items[nowitem];
                        nowitem++;
                    }
                    else
                    { // 差込なし
                        // Fillers get the current settings but are not added to Items, so monitor
                        // ID assignment, image updates and WindowClosing do not reach them.
                        item = new MonitorControlItem();
                        item.MonitorControlCustomizeSetting = MonitorControlCustomizeSetting;
                        item.XML_INFO = XML_INFO;
                        item.GlobalCamTable = GlobalCamTable;
                    }
                    uni.Children.Add(item);
                    System.Windows.Controls.Primitives.UniformGrid bottom = new System.Windows.Controls.Primitives.UniformGrid();
                    uni.Children.Add(bottom);
                    for (int c = 1; c < partsInfo.num; c++)
                    {
                        MonitorControlItem item2 = null;
                        if (nowitem < Items.Count)
                        {
                            item2 = Items[nowitem];
                            nowitem++;
                        }
                        else
                        { // 差込なし
                            item2 = new MonitorControlItem();
                            item2.MonitorControlCustomizeSetting = MonitorControlCustomizeSetting;
                            item2.XML_INFO = XML_INFO;
                            item2.GlobalCamTable = GlobalCamTable;
                        }
                        bottom.Children.Add(item2);
                    }
                }
                else
                {
                    for (int c = 0; c < partsInfo.num; c++)
                    {
                        MonitorControlItem item = null;
                        if (nowitem < Items.Count)
                        {
                            item = Items[nowitem];
                            nowitem++;
                        }
                        else
                        { // 差込なし
                            item = new MonitorControlItem();
                            item.MonitorControlCustomizeSetting = MonitorControlCustomizeSetting;
                            item.XML_INFO = XML_INFO;
                            item.GlobalCamTable = GlobalCamTable;
                        }
                        uni.Children.Add(item);
                    }
                }

            }
        }

        /// <summary>
        /// A drop of a tile onto itself is ignored. A drop from another tile asks for a swap. A
        /// payload without a source asks to add a layout for the payload's MonID.
        /// </summary>
        private void LayoutDroped(MonitorControlLayoutDataDragInfo dropData)
        {
            if (dropData != null)
            {
                if (dropData.data != null)
                {
                    // 既存のレイアウトからドラッグ
                    if (dropData.source != null)
                    {
                        if (dropData.source == this)
                        { // 自分自身には配置できない
                            return;
                        }
                        if (RequireLayputSwap != null)
                        {
                            MonitorControlLayoutSwapEventArgs e = new MonitorControlLayoutSwapEventArgs();
                            e.Source = dropData.source;
                            e.Target = this;
                            RequireLayputSwap(this, e);
                        }
                    }
                    else // 新規
                    {
                        if (this.RequireAddLayout != null)
                        {
                            MonitorControlAddLayoutEventArgs e = new MonitorControlAddLayoutEventArgs();
                            e.MonID = dropData.data.MonID;
                            RequireAddLayout(this, e);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// One part of a split pattern: num is how many items it holds, and rows and cols shape its
        /// UniformGrid, where 0 means automatic. num 5 also selects the large-plus-four
        /// arrangement.
        /// </summary>
        private struct DivPartsInfo
        {
            public int num;
            public int rows;
            public int cols;

            public DivPartsInfo(int n, int r, int c)
            {
                num = n;
                rows = r;
                cols = c;
            }
            public DivPartsInfo(int n)
            {
                num = n;
                rows = 0;
                cols = 0;
            }
        }
        #endregion

        #region ワンショット
        /// <summary>
        /// Takes items from the front of the queue until it finds one that is still visible and has
        /// a CamID greater than 0. Items that fail these checks are dropped without a fetch. Only
        /// one fetch is started per call; if the queue runs out first, the chain stops.
        /// </summary>
        private void UpdateImageOne()
        {
            while (_ImageUpdateTargetList.Count > 0)
            {
                MonitorControlItem item = _ImageUpdateTargetList[0];
                _ImageUpdateTargetList.Remove(item);

                if (item.IsVisible)
                {
                    MonitorControlItemData itemData = item.GetItemData();
                    if (itemData.CamID > 0)
                    {
                        // The item's SetDispImage is stored so that _OneShotImageObj_OnGotImage
                        // knows where to send the image.
                        dlgtSetOneShotImage += item.SetDispImage;
                        int unitid;
                        int camid;
                        if (XML_INFO.isGlobal)
                        {
                            unitid = XML_INFO.UnitID;
                            camid = itemData.CamID;
                        }
                        else
                        {
                            // Outside global mode, CamID packs unit times 100000 plus camera
                            // number. Example: 300012 gives unit 3 and camera 12.
                            unitid = itemData.CamID / 100000;
                            camid = itemData.CamID % 100000;
                        }
                        // The fetch runs on a thread-pool task so that the calling thread is not
                        // blocked; the result comes back through OnGotImage.
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            _OneShotImageObj.GetLiveImage(unitid, camid);
                        });
                        break;
                    }
                }

            }
        }

        /// <summary>
        /// ワンショットイメージオブジェクトの準備
        /// </summary>
        private void SetupOneShotImageObj()
        {
            // Created once and reused for all later fetches. The tables and settings stored so far
            // are passed in at this point.
            if (this._OneShotImageObj == null)
            {
                _OneShotImageObj = new ClsOneShotCameraImage();
                _OneShotImageObj.XML_INFO = XML_INFO;
                _OneShotImageObj.OnGotImage += new EventHandler(_OneShotImageObj_OnGotImage);
                _OneShotImageObj.GlobalCamTable = this.GlobalCamTable;
                _OneShotImageObj.SetRecorderHistory(backupHistory);
                _OneShotImageObj.SetASR500CamID(ASR500CamID);
                _OneShotImageObj.SetVISVRCamID(VISVRCamID);
                _OneShotImageObj.MonitorControlCustomizeSetting = MonitorControlCustomizeSetting;
            }
        }

        /// <summary>
        /// Completes the current fetch and starts the next. The resized bitmap is disposed as soon
        /// as the callback returns, so the receiving item can use it only during the call. A null
        /// result from ResizeImage is passed on as null.
        /// </summary>
        void _OneShotImageObj_OnGotImage(object sender, EventArgs e)
        {
            ClsOneShotCameraImage oneshot = sender as ClsOneShotCameraImage;
            if (oneshot != null)
            {
                if (dlgtSetOneShotImage != null)
                {
                    const int reseize_width = 320;
                    using (System.Drawing.Image re = ResizeImage(oneshot.GotImage, reseize_width))
                    {
                        dlgtSetOneShotImage.Invoke(re);
                        dlgtSetOneShotImage = null;
                    }
                }
                // This call runs even when no callback is waiting, so the chain keeps moving
                // through the queue.
                this.UpdateImageOne();
            }
        }

        private delegate void DelegateSetImage(System.Drawing.Image img);

        /// <summary>
        /// Keeps the aspect ratio with nearest-neighbour sampling. Example: 640x480 at width 320
        /// gives 320x240. Returns null for a null source, and traces and returns null when drawing
        /// fails, for instance when a very wide source rounds the height down to 0 (1280x2 at width
        /// 320 gives height 0).
        /// </summary>
        private System.Drawing.Image ResizeImage(System.Drawing.Image src, int width)
        {
            if (src == null) { return null; }

            try
            {
                int destWidth = width;
                int destHeight = (int)(src.Height * ((double)width / (double)src.Width));

                System.Drawing.Image destImg = new System.Drawing.Bitmap(destWidth, destHeight);

                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(destImg))
                {
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                    g.DrawImage(src, 0, 0, destWidth, destHeight);
                }
                return destImg;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.ToString());
                return null;
            }
        }

        #endregion

        #region UIのカスタマイズ
        /// <summary>
        /// 選択状態を反映して、枠の色を変えます。
        /// </summary>
        /// <param name="selection"></param>
        private void ChangeFrameColor(bool selection)
        {
            if (selection)
            {
                bdr_Layout.BorderBrush = this.GetFrameColorSelected();
            }
            else
            {
                bdr_Layout.BorderBrush = new SolidColorBrush(FrameColorDefault);
            }
        }

        /// <summary>
        /// Only acts on an unselected tile: it raises OnMonitorSelect for the first item that has a
        /// monitor (MonID 0 or more), with that item as sender. IsSelected itself is not changed
        /// here. A tile with no assigned monitor raises nothing.
        /// </summary>
        private void MouseLeftButtonClick()
        {
            if (!IsSelected)
            { // 非選択→選択
                MonitorControlItem item = null;
                MonitorControlItemData itemData = null;
                foreach (MonitorControlItem tmpItem in this.Items)
                {
                    MonitorControlItemData tmpItemData = tmpItem.GetItemData();
                    if (tmpItemData.MonID >= 0) { item = tmpItem; itemData = tmpItemData; break; }
                }
                if (item != null && itemData != null && OnMonitorSelect != null)
                {
                    OnMonitorSelect(item, new MonitorControlMonSelEventArgs(itemData.Area, itemData.MonID));
                }
            }
        }

        /// <summary>
        /// The custom colour is read as RRGGBB after any "0x" is removed, and characters after the
        /// first six are ignored. Example: "0xFF8000" gives R 255, G 128, B 0. A short or non-hex
        /// string, or a missing setting, falls back to FrameColorSelected.
        /// </summary>
        private Brush GetFrameColorSelected()
        {
            Brush retBrush = null;
            if (this.MonitorControlCustomizeSetting != null)
            {
                string str = MonitorControlCustomizeSetting.SelBdrColor_Layout;
                str = str.Replace("0x", "");
                if (str.Length >= 6)
                {
                    string strR = str.Substring(0, 2);
                    string strG = str.Substring(2, 2);
                    string strB = str.Substring(4, 2);
                    byte intB = 0;
                    byte intG = 0;
                    byte intR = 0;
                    System.Globalization.NumberStyles styles = System.Globalization.NumberStyles.HexNumber;
                    if (byte.TryParse(strR, styles, null, out intR) && byte.TryParse(strG, styles, null, out intG) && byte.TryParse(strB, styles, null, out intB))
                    {
                        retBrush = new SolidColorBrush(Color.FromRgb(intR, intG, intB));
                    }
                }
            }
            if (retBrush == null)
            {
                retBrush = new SolidColorBrush(this.FrameColorSelected);
            }
            return retBrush;
        }

        /// <summary>
        /// カスタマイズ設定を反映する。（それ以外の設定による描画更新はしない）
        /// </summary>
        private void UpdateFromCustomSettings()
        {
            // When called from a non-UI thread, such as through the setting setter, the work is
            // re-run synchronously on the dispatcher thread, because WPF border properties can
            // only be changed there.
            if (!this.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(UpdateFromCustomSettings), null);
            }
            else
            {
                if (this.MonitorControlCustomizeSetting != null)
                {
                    this.bdr_Layout.BorderThickness = new Thickness(this.MonitorControlCustomizeSetting.SelBdrThickness_Layout);

                    this.ChangeFrameColor(this._IsSelected);
                }
            }
        }
        #endregion
    }
}
