/*
 * Shows one monitor tile in a WPF panel: a camera number, a tooltip looked up from a camera table,
 * an image, and a border whose color follows drag hover, alarm and selection state. A left press
 * followed by a release inside the tile raises OnMonitorSelect. Moving far enough with the button
 * held starts a blocking drag that carries this tile's item data and a floating preview window. A
 * drop from another tile swaps cameras and images between the two tiles and raises OnCameraSelect
 * for each; a drop without a source tile assigns its camera here and either shows its image or
 * passes it on through PostDroppedImage.
 */
namespace CALRIVEX.control.GUI.LPanel
{
    using CALRIVEX.Lib.Common;
    using CALRIVEX.Lib.XML;
    using System;
    using System.Data;
    using System.Diagnostics;
    using System.Drawing.Imaging;
    using System.Globalization;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    public partial class MonitorControlItem : UserControl
    {
        /// <summary>
        /// Fallback border colors, used when no customize setting is set or its hex string cannot
        /// be parsed; alarmed is red and default is white.
        /// </summary>
        private Color _FrameColorAlarmed = Color.FromRgb((byte) 0xff, (byte) 0, (byte) 0);
        private Color _FrameColorDefault = Color.FromRgb((byte) 0xff, (byte) 0xff, (byte) 0xff);
        private Color _FrameColorSelected = Color.FromRgb((byte) 0, (byte) 0xb0, (byte) 80);
        /// <summary>
        /// Alarm outranks selection when ChangeFrameColor picks the border brush.
        /// </summary>
        private bool _IsAlarm;
        private bool _IsSelected;
        private ClsMonitorControlCustomizeSetting _MonitorControlCustomizeSetting;
        /// <summary>
        /// The tile's own area, monitor and camera IDs; SetItemData copies into it and GetItemData
        /// hands out a new object, but a drag passes this instance itself as the drag data.
        /// </summary>
        private MonitorControlItemData _ItemData= new MonitorControlItemData();
        /// <summary>
        /// Drag state: press origin, whether the button is armed, whether a drag is running, and
        /// the floating preview window.
        /// </summary>
        private DragStart _DragStart= new DragStart();
        /// <summary>
        /// Set on left press and cleared on mouse leave, so a release counts as a click only when
        /// the pointer stayed inside the tile.
        /// </summary>
        private bool _LeftButtonDowned= false;
        private int _MonitorIndex;

        /// <summary>
        /// Raised with an area, a monitor ID and a camera ID whenever a drop assigns a camera to a
        /// monitor; a swap between two tiles can raise it twice.
        /// </summary>
        public event EventHandler<MonitorControlCamSelEventArgs> OnCameraSelect;

        public event EventHandler<MonitorControlMonSelEventArgs> OnMonitorSelect;

        public event EventHandler<MonitorControlPostDroppedImageEventArgs> PostDroppedImage;

        public MonitorControlItem()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Picks the border brush by priority: a transient drag hover wins, then alarm, then
        /// selection, then the default color. The state setters and drag handlers all route through
        /// here, so the border follows the current flags.
        /// </summary>
        private void ChangeFrameColor(bool transient = false)
        {
            if (transient)
            {
                this.bdr.BorderBrush = this.GetFrameColorSelected();
            }
            else if (this._IsAlarm)
            {
                this.bdr.BorderBrush = this.GetFrameColorAlarmed();
            }
            else if (this._IsSelected)
            {
                this.bdr.BorderBrush = this.GetFrameColorSelected();
            }
            else
            {
                this.bdr.BorderBrush = new SolidColorBrush(this._FrameColorDefault);
            }
        }

        /// <summary>
        /// Parses AlmBdrColor_Item as RRGGBB hex after removing any "0x", e.g. "0xFF8000" gives FF,
        /// 80, 00 and RGB(255,128,0); characters past the sixth are ignored. A null setting, a
        /// string shorter than six characters or any pair that fails to parse falls back to
        /// _FrameColorAlarmed.
        /// </summary>
        private Brush GetFrameColorAlarmed()
        {
            Brush d = null;
            if (this.MonitorControlCustomizeSetting != null)
            {
                string fromHex = this.MonitorControlCustomizeSetting.AlmBdrColor_Item;
                fromHex = fromHex.Replace("0x", "");
                if (fromHex.Length >= 6)
                {
                    string s = fromHex.Substring(0, 2);
                    string str2 = fromHex.Substring(2, 2);
                    string str3 = fromHex.Substring(4, 2);
                    byte result = 0;
                    byte num2 = 0;
                    byte num3 = 0;
                    NumberStyles hexNumber = NumberStyles.HexNumber;
                    if (((byte.TryParse(s, hexNumber, null, out result) && byte.TryParse(str2, hexNumber, null, out num2)) && byte.TryParse(str3, hexNumber, null, out num3)))
                    {
                        d = new SolidColorBrush(Color.FromRgb(result, num2, num3));
                    }
                }
            }
            if (d == null)
            {
                d = new SolidColorBrush(this._FrameColorAlarmed);
            }
            return d;
        }

        /// <summary>
        /// Same parsing as GetFrameColorAlarmed, applied to SelBdrColor_Item with
        /// _FrameColorSelected as the fallback; this brush also colors the transient drag-hover
        /// border.
        /// </summary>
        private Brush GetFrameColorSelected()
        {
            Brush d = null;
            if (this.MonitorControlCustomizeSetting != null)
            {
                string fromHex = this.MonitorControlCustomizeSetting.SelBdrColor_Item;
                fromHex = fromHex.Replace("0x", "");
                if (fromHex.Length >= 6)
                {
                    string s = fromHex.Substring(0, 2);
                    string str2 = fromHex.Substring(2, 2);
                    string str3 = fromHex.Substring(4, 2);
                    byte result = 0;
                    byte num2 = 0;
                    byte num3 = 0;
                    NumberStyles hexNumber = NumberStyles.HexNumber;
                    if (((byte.TryParse(s, hexNumber, null, out result) && byte.TryParse(str2, hexNumber, null, out num2)) && byte.TryParse(str3, hexNumber, null, out num3)))
                    {
                        d = new SolidColorBrush(Color.FromRgb(result, num2, num3));
                    }
                }
            }
            if (d == null)
            {
                d = new SolidColorBrush(this._FrameColorSelected);
            }
            return d;
        }

        /// <summary>
        /// Returns an object built by the MonitorControlItemData constructor from the internal
        /// instance, not the instance itself.
        /// </summary>
        public MonitorControlItemData GetItemData()
        {
            return new MonitorControlItemData(this._ItemData);
        }

        /// <summary>
        /// Only drags carrying MonitorControlItemDataDragInfo are answered; the hover highlight
        /// uses the selection color, and DragLeave restores the color from the flags.
        /// </summary>
        private void item_DragEnter(object sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(MonitorControlItemDataDragInfo)))
            {
                this.ChangeFrameColor(true);
                e.Handled = true;
            }
        }

        private void item_DragLeave(object sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(MonitorControlItemDataDragInfo)))
            {
                this.ChangeFrameColor(false);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Advertising Move for this payload type marks the tile as a valid drop target.
        /// </summary>
        private void item_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(MonitorControlItemDataDragInfo)))
            {
                e.Effects = DragDropEffects.Move;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Restores the border before handing the payload to ItemDroped, so the hover highlight
        /// does not remain after the drop.
        /// </summary>
        private void item_Drop(object sender, System.Windows.DragEventArgs e)
        {
            MonitorControlItemDataDragInfo data = e.Data.GetData(typeof(MonitorControlItemDataDragInfo)) as MonitorControlItemDataDragInfo;
            if (data != null)
            {
                this.ChangeFrameColor(false);
                this.ItemDroped(data);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Leaving the tile cancels the pending click, but not the drag arming in _DragStart.
        /// </summary>
        private void item_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this._LeftButtonDowned)
            {
                this._LeftButtonDowned = false;
            }
        }

        /// <summary>
        /// Records the press origin for the drag-distance check and arms both a drag and a click.
        /// </summary>
        private void item_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this._DragStart.origin = e.GetPosition(this);
            this._DragStart.isButtonDown = true;
            this._LeftButtonDowned = true;
        }

        /// <summary>
        /// A release always disarms the drag; it counts as a click only if the press began here and
        /// the pointer never left.
        /// </summary>
        private void item_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this._DragStart.isButtonDown = false;
            if (this._LeftButtonDowned)
            {
                this._LeftButtonDowned = false;
                e.Handled = true;
                this.MouseLeftButtonClick();
            }
        }

        private void item_MouseMove(object sender, MouseEventArgs e)
        {
            // Nothing happens unless the button is still held and the press began on this tile.
            if ((e.LeftButton != MouseButtonState.Pressed) || !this._DragStart.isButtonDown)
            {
                return;
            }

            Point point = e.GetPosition(this);
            // Once CheckDistance accepts the movement from the press origin, the drag starts;
            // isDragging guards against starting a second drag while one is running.
            if (this._DragStart.CheckDistance(point, this._DragStart.origin))
            {
                if (this._DragStart.isDragging)
                {
                    return;
                }
                this._DragStart.isDragging = true;
                // The payload carries this tile's own _ItemData instance and the tile itself,
                // which ItemDroped uses to recognise a tile-to-tile swap.
                MonitorControlItemDataDragInfo data = new MonitorControlItemDataDragInfo {
                    data = this._ItemData,
                    source = this
                };
                // A transparent window painted with this tile appears 10 pixels right of and below
                // the cursor; item_QueryContinueDrag keeps moving it during the drag.
                this._DragStart.draggingWindow = new TransparentWindow();
                this._DragStart.draggingWindow.SetVisualBrush(this);
                this._DragStart.draggingWindow.Left = System.Windows.Forms.Cursor.Position.X + 10;
                this._DragStart.draggingWindow.Top = System.Windows.Forms.Cursor.Position.Y + 10;
                this._DragStart.draggingWindow.Show();
                try
                {
                    // DoDragDrop blocks until the drop finishes or is cancelled, so the code below
                    // is cleanup after the drag ends; exceptions are only traced so that cleanup
                    // still runs.
                    DragDrop.DoDragDrop(this, data, DragDropEffects.Move);
                }
                catch (Exception exception)
                {
                    Trace.WriteLine(exception.ToString());
                }
                if (this._DragStart.draggingWindow != null)
                {
                    this._DragStart.draggingWindow.Close();
                    this._DragStart.draggingWindow = null;
                }
                // Resetting both flags lets the next press start a fresh drag.
                this._DragStart.isButtonDown = false;
                this._DragStart.isDragging = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Runs repeatedly while the drag is in progress, moving the preview window to the current
        /// screen cursor position plus the same 10-pixel offset.
        /// </summary>
        private void item_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            if (this._DragStart.draggingWindow != null)
            {
                Point nowScreenPos = CursorInfo.GetNowScreenPos();
                base.PointFromScreen(nowScreenPos);
                this._DragStart.draggingWindow.Left = nowScreenPos.X + 10.0;
                this._DragStart.draggingWindow.Top = nowScreenPos.Y + 10.0;
            }
        }

        /// <summary>
        /// Handles two payload kinds. With a source tile, the source's monitor is asked to show
        /// this tile's camera and this monitor the source's camera, then the two displayed images
        /// are exchanged. Without a source, the dropped camera is assigned to this monitor, and any
        /// dropped image is shown or passed on first.
        /// </summary>
        private void ItemDroped(MonitorControlItemDataDragInfo dropData)
        {
            if (dropData != null && dropData.data != null)
            {
                if (dropData.source != null)
                {
                    // Ignore drop onto self.
                    if (dropData.source == this)
                    {
                        return;
                    }

                    MonitorControlItemData srcData = dropData.source.GetItemData();

                    // Negative IDs mark an unassigned area, monitor or camera, so each half of the
                    // swap is raised only when its three IDs are set.
                    if (srcData.Area >= 0 && srcData.MonID >= 0 && this._ItemData.CamID >= 0)
                    {
                        if (this.OnCameraSelect != null)
                        {
                            this.OnCameraSelect(this, new MonitorControlCamSelEventArgs(srcData.Area, srcData.MonID, this._ItemData.CamID));
                        }
                    }

                    if (this._ItemData.Area >= 0 && this._ItemData.MonID >= 0 && dropData.data.CamID >= 0)
                    {
                        if (this.OnCameraSelect != null)
                        {
                            this.OnCameraSelect(this, new MonitorControlCamSelEventArgs(this._ItemData.Area, this._ItemData.MonID, dropData.data.CamID));
                        }
                    }

                    // Both images are captured and cleared before reassigning, so a tile whose
                    // partner had no image ends up empty; e.g. if only this tile had an image, it
                    // moves to the source tile and this one is left blank.
                    ImageSource source = this.img.Source;
                    ImageSource source2 = dropData.source.img.Source;
                    this.img.Source = null;
                    dropData.source.img.Source = null;
                    if (source != null)
                    {
                        dropData.source.img.Source = source;
                    }
                    if (source2 != null)
                    {
                        this.img.Source = source2;
                    }
                    return;
                }

                // An external drop is ignored entirely, including its image, unless this monitor's
                // area and ID and the dropped camera are all non-negative.
                if (this._ItemData.Area >= 0 && this._ItemData.MonID >= 0 && dropData.data.CamID >= 0)
                {
                    if (dropData.img != null)
                    {
                        // If the camera is already shown here, the image is displayed and
                        // disposed, since SetDispImage decodes it into its own bitmap; otherwise
                        // it goes to PostDroppedImage subscribers and is not disposed here.
                        if (this._ItemData.CamID == dropData.data.CamID)
                        {
                            this.SetDispImage(dropData.img);
                            if (dropData.img != null)
                            {
                                dropData.img.Dispose();
                                dropData.img = null;
                            }
                        }
                        else
                        {
                            if (this.PostDroppedImage != null)
                            {
                                this.PostDroppedImage(this, new MonitorControlPostDroppedImageEventArgs(this._ItemData.Area, this._ItemData.MonID, dropData.data.CamID, dropData.img));
                            }
                        }
                        // Clearing the payload reference leaves the image with whoever received
                        // it.
                        dropData.img = null;
                    }

                    if (this.OnCameraSelect != null)
                    {
                        this.OnCameraSelect(this, new MonitorControlCamSelEventArgs(this._ItemData.Area, this._ItemData.MonID, dropData.data.CamID));
                    }
                }
            }
        }

        /// <summary>
        /// Clicking an already selected tile raises nothing; otherwise subscribers get this tile's
        /// area and monitor ID. The tile does not set IsSelected itself.
        /// </summary>
        private void MouseLeftButtonClick()
        {
            if (!this._IsSelected && (this.OnMonitorSelect != null))
            {
                this.OnMonitorSelect(this, new MonitorControlMonSelEventArgs(this._ItemData.Area, this._ItemData.MonID));
            }
        }

        /// <summary>
        /// Stretch is Fill when MonitorFitMode is on and Uniform when off, and stays unchanged
        /// without a setting; a null image clears the display. The image is encoded as BMP into a
        /// memory stream and decoded with OnLoad caching, so the stream can be disposed at once and
        /// the caller still owns the passed image.
        /// </summary>
        public void SetDispImage(System.Drawing.Image image)
        {
            if (this.MonitorControlCustomizeSetting != null)
            {
                if (this.MonitorControlCustomizeSetting.MonitorFitMode)
                {
                    this.img.Stretch = System.Windows.Media.Stretch.Fill;
                }
                else
                {
                    this.img.Stretch = System.Windows.Media.Stretch.Uniform;
                }
            }

            if (image == null)
            {
                this.img.Source = null;
                return;
            }
            using (Stream stream = new MemoryStream())
            {
                if (image != null)
                {
                    image.Save(stream, ImageFormat.Bmp);
                    stream.Seek(0L, SeekOrigin.Begin);

                    this.img.Source = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                }
            }
        }

        /// <summary>
        /// Releases the tile's references; clearing MonitorControlCustomizeSetting goes through its
        /// setter, whose UpdateFromCustomSettings call does nothing for null.
        /// </summary>
        public void WindowClosing()
        {
            this.img.Source = null;
            this.MonitorControlCustomizeSetting = null;
            this.XML_INFO = null;
            this.GlobalCamTable = null;
        }

        /// <summary>
        /// Copies the given data into the tile's own instance, then refreshes the text and tooltip.
        /// </summary>
        public void SetItemData(MonitorControlItemData data)
        {
            this._ItemData.CopyFrom(data);
            this.UpdateItem();
        }

        /// <summary>
        /// Builds the tooltip as the 7-digit zero-padded CamID plus the trimmed Title and Model
        /// from the camera table, e.g. CamID 123 with title "Gate" and model "X1" gives "0000123
        /// Gate X1". The row is found by LogicalID, which is CamID for a global server and CamID
        /// modulo 0x186a0 otherwise; without XML_INFO the lookup uses -1.
        /// </summary>
        private void setToolTip()
        {
            int id = -1;
            if (this.XML_INFO != null)
            {
                if (this.XML_INFO.isGlobal)
                {
                    id = this._ItemData.CamID;
                }
                else
                {
                    id = this._ItemData.CamID % 0x186a0;
                }
            }
            // A negative CamID means no camera, so the tooltip is removed.
            if (this._ItemData.CamID < 0)
            {
                base.ToolTip = null;
            }
            else
            {
                string str = null;
                string str2 = null;
                if (this.GlobalCamTable != null)
                {
                    DataView defaultView = this.GlobalCamTable.DefaultView;
                    // The filter is set on the table's shared DefaultView and reset to null
                    // afterwards, so other users of that view are not left filtered.
                    defaultView.RowFilter = "LogicalID=" + id.ToString();
                    if (defaultView.Count > 0)
                    {
                        str = defaultView[0]["Title"] as string;
                        if (!string.IsNullOrEmpty(str))
                        {
                            str = str.Trim();
                        }
                        str2 = defaultView[0]["Model"] as string;
                        if (!string.IsNullOrEmpty(str2))
                        {
                            str2 = str2.Trim();
                        }
                    }
                    defaultView.RowFilter = null;
                }
                if (!string.IsNullOrEmpty(str))
                {
                    base.ToolTip = this._ItemData.CamID.ToString("D7") + " " + str;
                }
                else
                {
                    base.ToolTip = this._ItemData.CamID.ToString("D7");
                }
                if (!string.IsNullOrEmpty(str2))
                {
                    base.ToolTip = this.ToolTip + " " + str2;
                }
            }
        }

        /// <summary>
        /// The setting's setter may run on any thread; off the UI thread this method re-invokes
        /// itself synchronously through the dispatcher before touching the border.
        /// </summary>
        private void UpdateFromCustomSettings()
        {
            if (!this.CheckAccess())
            {
                base.Dispatcher.Invoke(new Action(this.UpdateFromCustomSettings), null);
            }
            else if (this.MonitorControlCustomizeSetting != null)
            {
                this.bdr.BorderThickness = new Thickness((double)this.MonitorControlCustomizeSetting.SelBdrThickness_Item);
                this.ChangeFrameColor(false);
            }
        }

        /// <summary>
        /// A negative CamID shows as empty text; otherwise the plain number without the tooltip's
        /// zero padding.
        /// </summary>
        private void UpdateItem()
        {
            if (this._ItemData.CamID < 0)
            {
                this.txt.Text = string.Empty;
            }
            else
            {
                this.txt.Text = this._ItemData.CamID.ToString();
            }
            this.setToolTip();
        }

        /// <summary>
        /// Assigning a setting applies its border thickness and colors at once.
        /// </summary>
        public ClsMonitorControlCustomizeSetting MonitorControlCustomizeSetting
        {
            get
            {
                return this._MonitorControlCustomizeSetting;
            }
            set
            {
                this._MonitorControlCustomizeSetting = value;
                this.UpdateFromCustomSettings();
            }
        }

        public int MonitorIndex
        {
            get
            {
                return this._MonitorIndex;
            }
            set
            {
                this._MonitorIndex = value;
            }
        }

        public System.Data.DataTable GlobalCamTable { get; set; }

        /// <summary>
        /// Each setter recolors the border immediately; the alarm color takes precedence over the
        /// selection color.
        /// </summary>
        public bool IsAlarm
        {
            get
            {
                return this._IsAlarm;
            }
            set
            {
                this._IsAlarm = value;
                this.ChangeFrameColor(false);
            }
        }

        public bool IsSelected
        {
            get
            {
                return this._IsSelected;
            }
            set
            {
                this._IsSelected = value;
                this.ChangeFrameColor(false);
            }
        }

        public CALRIVEX.Lib.XML.XMLServerInfo XML_INFO { get; set; }

    }
}
