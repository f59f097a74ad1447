/*
 * Collapsible group of MonitorItem rows under a title, which can also be dragged onto a layout as
 * a monitor assignment. addItem builds each row and subscribes to its click events, and the group
 * re-raises them through its own events with the row as sender. The header button switches between
 * a collapsed 23-unit strip and the height saved before collapsing. Preview mouse handlers share
 * one DragStart record: mouse-down arms it, a far enough move starts a copy drag with a floating
 * title window, and mouse-up disarms it. During the drag, QueryContinueDrag keeps that window
 * beside the cursor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Diagnostics;

namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// monitorgroup.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MonitorGroup : UserControl
    {
        /// <summary>
        /// Collapse state: 1 means expanded and 0 means collapsed. It starts at 1, so the first
        /// header click collapses the group.
        /// </summary>
        private long m_lToggle;
        /// <summary>
        /// ActualHeight captured on collapse and put back on expand, for example 180 before
        /// collapsing, then 23, then 180 again.
        /// </summary>
        private double m_copyHeight;
        private const string btn_open_img = @"..\Resources\screen\asm970_tree_open.png";
        private const string btn_close_img = @"..\Resources\screen\asm970_tree_close.png";

        public event RoutedEventHandler onGroupClicked;
        public event MouseButtonEventHandler onGroupDClicked;
        public event RoutedEventHandler onTitleClicked;

        /// <summary>
        /// Shared by the preview mouse handlers and QueryContinueDrag: press origin, button state,
        /// dragging flag and the floating window.
        /// </summary>
        DragStart _DragStart = new DragStart();

        public MonitorGroup()
        {
            InitializeComponent();
            m_lToggle = 1;
        }

        public string TitleString
        {
            get
            {
                return TitlePanel.Text;
            }

            set
            {
                TitlePanel.Text = value;
            }
        }

        public string strDevType
        {
            get;
            set;
        }

        /// <summary>
        /// Rows are appended in call order, so the first row added is the one the drag code reads
        /// its monitor ID from.
        /// </summary>
        public void addItem(string chnlID, string logicalID, string title, string model, Visibility chnelVisible)
        {
            MonitorItem item = new MonitorItem();
            // Each row's clicks are routed through this group, so owners subscribe once here
            // instead of once per row.
            item.onItemClicked += new RoutedEventHandler(item_ItemClicked);
            item.onItemDClicked += new MouseButtonEventHandler(item_ItemDClicked);
            item.ChnlID = chnlID;
            item.LogicalID = logicalID;
            item.Title = title;
            // Lets the caller hide the physical channel number for each row.
            item.PhysicalNo.Visibility = chnelVisible;
            item.Model = model;

            this.stkPanel.Children.Add(item);
            item = null;
        }

        void item_ItemClicked(object sender, RoutedEventArgs e)
        {
            if (onGroupClicked != null)
            {
                // The sender passed on is the clicked MonitorItem, so handlers can read its
                // ChnlID, LogicalID or Model.
                onGroupClicked(sender, e);
            }
        }

        void item_ItemDClicked(object sender, MouseButtonEventArgs e)
        {
            if (onGroupDClicked != null)
            {
                onGroupDClicked(sender, e);
            }
        }

        private void btnTitlePanel_Click(object sender, RoutedEventArgs e)
        {
            if (onTitleClicked != null)
            {
                // Unlike the row events, the sender here is the group itself.
                onTitleClicked(this, e);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (m_lToggle == 1)
            {
                // The height is saved before it is fixed at 23, because ActualHeight would then
                // report the collapsed size.
                m_copyHeight = this.ActualHeight;
                this.Height = 23.0;
                btn_img.BeginInit();
                btn_img.Source = new BitmapImage(new System.Uri(btn_open_img, UriKind.RelativeOrAbsolute));
                btn_img.EndInit();
                btn_img.Visibility = Visibility.Visible;
                stkPanel.Visibility = Visibility.Collapsed;

                m_lToggle = 0;
            }
            else
            {
                stkPanel.Visibility = Visibility.Visible;
                // Restores the stored height. If the group was never collapsed this branch is not
                // reached, because the toggle starts at 1.
                this.Height = m_copyHeight;
                btn_img.BeginInit();
                btn_img.Source = new BitmapImage(new System.Uri(btn_close_img, UriKind.RelativeOrAbsolute));
                btn_img.EndInit();
                btn_img.Visibility = Visibility.Visible;

                m_lToggle = 1;
            }
        }
        
        /// <summary>
        /// Only arms a possible drag. The drag itself starts in PreviewMouseMove once the pointer
        /// has moved far enough.
        /// </summary>
        private void UserControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            _DragStart.origin = e.GetPosition(this);
            _DragStart.isButtonDown = true;
        }

        public ClsMonitorControlCustomizeSetting MonitorControlCustomizeSetting
        {
            get;
            set;
        }

        private void UserControl_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Moves without the left button held, or without a preceding mouse-down on this
            // control, are ignored.
            if (!(e.LeftButton == MouseButtonState.Pressed && _DragStart.isButtonDown))
            {
                return;
            }

            System.Windows.Point pos = e.GetPosition(this);
            if (_DragStart.CheckDistance(pos, _DragStart.origin))
            {
                // isDragging stops a second drag from starting while DoDragDrop is still running
                // for this gesture.
                if (!_DragStart.isDragging)
                {
                    _DragStart.isDragging = true;


                    // The payload starts with default values, so an empty group, or a first child
                    // that is not a MonitorItem, still drags with MonID and Area left at their
                    // defaults.
                    MonitorControlLayoutDataDragInfo dragInfo = new MonitorControlLayoutDataDragInfo();
                    dragInfo.data = new MonitorControlLayoutData();

                    if (this.stkPanel.Children.Count > 0)
                    {
                        MonitorItem item = this.stkPanel.Children[0] as MonitorItem;

                        if (item != null)
                        {
                            String MonID = item.LogicalID;
                            try
                            {
                                // A LogicalID of "12" gives MonID 12. If parsing fails, the
                                // exception is traced and Area is not set either, because it is
                                // assigned after the parse.
                                dragInfo.data.MonID = Int16.Parse(MonID);
                                dragInfo.data.Area = this.GetAreaNumber();
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine(ex.ToString());
                            }
                        }
                    }

                    _DragStart.draggingWindow = new TransparentWindow();

                    // Default width of the floating window, used when no customize setting is
                    // attached.
                    double wid = 160;
                    if(MonitorControlCustomizeSetting != null)
                    {
                        // The setting is treated as a percentage, so 80 gives an opacity of 0.8.
                        double opacity = MonitorControlCustomizeSetting.DragWndOpacity / 100.0;
                        _DragStart.draggingWindow.Opacity = opacity;
                        wid = MonitorControlCustomizeSetting.DragWndWid_MonGrp;
                    }

                    _DragStart.draggingWindow.SetString(TitleString, wid);
                    // Places the window 10 pixels right of and below the current cursor position
                    // in screen coordinates.
                    _DragStart.draggingWindow.Left = System.Windows.Forms.Cursor.Position.X + 10;
                    _DragStart.draggingWindow.Top = System.Windows.Forms.Cursor.Position.Y + 10;
                    
                    _DragStart.draggingWindow.Show();

                    try
                    {
                        // DoDragDrop blocks until the drop or cancel, so everything after it runs
                        // only once the drag has ended.
                        DragDrop.DoDragDrop(this, dragInfo, DragDropEffects.Copy);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.ToString());
                    }

                    // Closing here removes the floating window however the drag ended, including
                    // after a traced exception.
                    if (_DragStart.draggingWindow != null)
                    {
                        _DragStart.draggingWindow.Close();
                        _DragStart.draggingWindow = null;
                    }              
                    
                    // Resetting both flags lets the next press and move start a new drag.
                    _DragStart.isButtonDown = false;
                    _DragStart.isDragging = false;

                    dragInfo = null;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// The owner supplies the grid number through GetAreaNumberCall. Without it, 0 is returned.
        /// </summary>
        private int GetAreaNumber()
        {
            if (this.GetAreaNumberCall != null)
            {
                return this.GetAreaNumberCall();
            }
            else
            {
                return 0;
            }
        }

        private void UserControl_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Disarms the drag so that later moves without a new press do nothing.
            _DragStart.isButtonDown = false;
        }

        /// <summary>
        /// Raised repeatedly while DoDragDrop runs on this source, so the floating window follows
        /// the cursor at the same 10-pixel offset.
        /// </summary>
        private void UserControl_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            if (_DragStart.draggingWindow != null)
            {
                System.Windows.Point curPos = CursorInfo.GetNowScreenPos();
                System.Windows.Point aNowPointScreen = this.PointFromScreen(curPos);

                _DragStart.draggingWindow.Left = curPos.X + 10;
                _DragStart.draggingWindow.Top = curPos.Y + 10;
            }
        }

        /// <summary>
        /// 특정 모니터에 매핑된 그리드의 Number 값 리턴
        /// </summary>
        public delegate int GetAreaNumberDelegate();
        /// <summary>
        /// Assigned by the owner and called when a drag starts, to fill the payload's Area.
        /// </summary>
        public GetAreaNumberDelegate GetAreaNumberCall;
        public string monitorTitle; 
    }
}
