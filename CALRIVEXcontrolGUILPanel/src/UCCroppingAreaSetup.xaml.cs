/*
 * Shows the selected camera's crop areas over a scaled monitor picture and lets the operator edit
 * them. The host sets MonitorLID, CameraIPA and CameraCH, calls UpdateImage, and passes the
 * returned picture to SetImage. SetMonCropping then picks the stored or a freshly initialized
 * setting into _info, but only once mon_Cropping reports the original image size. The mouse
 * handlers share _info and the _drag fields: press, move and release edit one rectangle in place.
 * Release, the wheel and the mode buttons then call Store, which writes the section and raises
 * OnNotifyCroppingSetting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CALRIVEX.Lib.RemoteTransObject;

namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// Cropping setup of the camera on the selected monitor. It asks for the monitor's picture
    /// (OnRequireImage), shows it with the crop areas of the camera's setting ("IP channel" section
    /// of ClsCroppingSettings) and lets the operator choose the crop mode and move (drag) and size
    /// (corner handle, mouse wheel) the areas. Each change is stored in CroppingInfos, saved
    /// through ClsCroppingSettings and reported with OnNotifyCroppingSetting. Areas are kept in
    /// pixels of the original image (mon_Cropping.OriginalImageWidth/Height).
    /// </summary>
    public partial class UCCroppingAreaSetup : UserControl
    {
        /// <summary>
        /// Only UpdateImage raises this; the requested picture comes back through SetImage, which
        /// resizes the view and redraws.
        /// </summary>
        public event EventHandler<RequireImageEventArgs> OnRequireImage;
        /// <summary>
        /// Raised after each save with the monitor, the section key and the whole dictionary, not
        /// just the changed area.
        /// </summary>
        public event EventHandler<CroppingSettingEventArgs> OnNotifyCroppingSetting;

        /// <summary>
        /// Stays null until CroppingInfos is first read, which loads it from the settings file.
        /// </summary>
        private Dictionary<string, ClsCroppingInfo> _CroppingInfos = null;
        private ClsCroppingCommonSettingBase _CroppingCommonInfo = new ClsCroppingCommonSettingBase();

        /// <summary>Setting of the shown camera; new (not yet stored) when _isNewInfo.</summary>
        private ClsCroppingInfo _info = null;
        /// <summary>
        /// True while _info has been initialized here but is not yet in CroppingInfos; the next
        /// Store then adds it and saves the whole section.
        /// </summary>
        private bool _isNewInfo = false;

        // Area being moved or sized: its ID (0: none), the press point and its rectangle then.
        private int _dragID = 0;
        /// <summary>
        /// True when the press was on a sizing handle, false when it was on an area's body.
        /// </summary>
        private bool _resizing = false;
        private Point _dragStart;
        /// <summary>
        /// Copy of the rectangle at the press. Each move applies the total offset from _dragStart
        /// to this copy, so truncation to whole pixels does not build up over many moves.
        /// </summary>
        private ClsCroppingBaseInfo _dragOrigin = null;

        public UCCroppingAreaSetup()
        {
            InitializeComponent();
            // Before any setting is shown, _info is null, so ShowMode leaves every mode button
            // disabled and unchecked.
            SizeImage();
            ShowMode();
        }

        public string MonitorLID { get; set; }
        public string CameraIPA { get; set; }
        public string CameraCH { get; set; }

        /// <summary>Cropping settings by camera section; read from the settings file when not given.</summary>
        public Dictionary<string, ClsCroppingInfo> CroppingInfos
        {
            get
            {
                if (_CroppingInfos == null)
                {
                    ClsCroppingSettings settings = new ClsCroppingSettings();
                    settings.Load();
                    _CroppingInfos = settings.Infos;
                }
                return _CroppingInfos;
            }
            set { _CroppingInfos = value; }
        }

        public ClsCroppingCommonSettingBase CroppingCommonInfo
        {
            get { return _CroppingCommonInfo; }
            set
            {
                // A null value falls back to defaults, so later reads of its fields need no
                // checks; display width and colours may change, so the view is resized and
                // redrawn.
                _CroppingCommonInfo = value ?? new ClsCroppingCommonSettingBase();
                SizeImage();
                DrawCrops();
            }
        }

        private string SectionKey
        {
            get
            {
                // Without both parts there is no section: SetMonCropping leaves _info null and
                // Store does nothing. For example, IPA "camA" and CH "2" give the key "camA 2".
                if (string.IsNullOrEmpty(CameraIPA) || string.IsNullOrEmpty(CameraCH))
                {
                    return null;
                }
                return CameraIPA + " " + CameraCH;
            }
        }

        /// <summary>Asks for the original picture of the selected monitor.</summary>
        public void UpdateImage()
        {
            if (!string.IsNullOrEmpty(MonitorLID) && OnRequireImage != null)
            {
                OnRequireImage(this, new RequireImageEventArgs(MonitorLID, (int)SnapShotModeVal.Original));
            }
        }

        /// <summary>Shows the picture (encoded image bytes).</summary>
        public void SetImage(byte[] img)
        {
            if (img == null)
            {
                return;
            }
            BitmapImage bmp = new BitmapImage();
            using (MemoryStream stream = new MemoryStream(img))
            {
                bmp.BeginInit();
                // OnLoad reads the whole stream during EndInit, so the stream can be disposed when
                // the using block ends; Freeze then makes the bitmap read-only.
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.StreamSource = stream;
                bmp.EndInit();
            }
            bmp.Freeze();
            mon_Cropping.img_Disp.Source = bmp;
            SizeImage();
            DrawCrops();
        }

        /// <summary>
        /// Shows the setting of camera CameraIPA/CameraCH. A camera without a setting, or whose
        /// setting was made for another image size, gets the initial areas (stored on its first
        /// change, keeping the crop mode of an older setting).
        /// </summary>
        public void SetMonCropping()
        {
            // Clears the previous camera's setting and any drag in progress, so a stale area ID
            // cannot reach the new setting.
            _info = null;
            _isNewInfo = false;
            _dragID = 0;
            int w = mon_Cropping.OriginalImageWidth;
            int h = mon_Cropping.OriginalImageHeight;
            string key = SectionKey;
            // Without a known image size no area can be placed; _info stays null, so the mode
            // buttons are disabled and nothing is drawn.
            if (key != null && w > 0 && h > 0)
            {
                ClsCroppingInfo stored;
                CroppingInfos.TryGetValue(key, out stored);
                if (stored != null && IsComplete(stored, w, h))
                {
                    _info = stored;
                }
                else
                {
                    _info = new ClsCroppingInfo();
                    _info.defaultWidth = _CroppingCommonInfo.DefaultWidth;
                    _info.CroppingInfoInitialize(w, h);
                    if (stored != null)
                    {
                        _info.CropFlag = stored.CropFlag;
                        _info.CropMode = stored.CropMode;
                    }
                    // Not added to CroppingInfos here; Store adds it on the first change.
                    _isNewInfo = true;
                }
            }
            ShowMode();
            DrawCrops();
        }

        private static bool IsComplete(ClsCroppingInfo info, int w, int h)
        {
            // Checks 21 areas: five for each of modes 1 to 4 and one for mode 5. Each must exist
            // and be based on the current size, so a setting made for 1920x1080 fails against a
            // 1280x720 image.
            for (int mode = 1; mode <= 5; mode++)
            {
                for (int id = 1; id <= CropCount(mode); id++)
                {
                    ClsCroppingBaseInfo crop = GetCrop(info, mode, id);
                    if (crop == null || crop.BaseWidth != w || crop.BaseHeight != h)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        #region crop areas

        /// <summary>Names of the crop modes (ClsCroppingInfo.CropModeType 1..5) in the property names.</summary>
        private static string ModeName(int mode)
        {
            switch (mode)
            {
                case 1: return "5A";
                case 2: return "5B";
                case 3: return "5C";
                case 4: return "5D";
                // Any value other than 1 to 4 maps to the single-area name.
                default: return "1";
            }
        }

        private static int CropCount(int mode)
        {
            // Only Crop1 has a single area; every other mode has IDs 1 to 5.
            return mode == (int)ClsCroppingInfo.CropModeType.Crop1 ? 1 : 5;
        }

        private static ClsCroppingBaseInfo GetCrop(ClsCroppingInfo info, int mode, int id)
        {
            // Reads a property by its built name; for example, mode 2 and id 3 read "Crop5B_ID3".
            // The mode and id must name an existing property.
            return (ClsCroppingBaseInfo)typeof(ClsCroppingInfo).GetProperty("Crop" + ModeName(mode) + "_ID" + id).GetValue(info, null);
        }

        private double Scale
        {
            get
            {
                int w = mon_Cropping.OriginalImageWidth;
                // Display pixels per original pixel; for example, a 640-wide view of a 1920-wide
                // image gives 1/3. At 0, drawing, moving and wheel sizing do nothing.
                return (w > 0 && !double.IsNaN(mon_Cropping.img_Disp.Width)) ? mon_Cropping.img_Disp.Width / w : 0;
            }
        }

        /// <summary>
        /// The picture is shown ImageDispWidth wide at the original image's aspect ratio (before one
        /// is known, at the supported one).
        /// </summary>
        private void SizeImage()
        {
            double width = _CroppingCommonInfo.ImageDispWidth;
            int w = mon_Cropping.OriginalImageWidth;
            int h = mon_Cropping.OriginalImageHeight;
            // A display width of zero or less leaves the current sizes untouched.
            if (width <= 0)
            {
                return;
            }
            mon_Cropping.img_Disp.Width = width;
            if (w > 0 && h > 0)
            {
                // For example, a width of 640 with a 1920x1080 original gives a height of 360.
                mon_Cropping.img_Disp.Height = width * h / w;
            }
            else if (_CroppingCommonInfo.SuportResolutionWidth > 0 && _CroppingCommonInfo.SuportResolutionHeight > 0)
            {
                mon_Cropping.img_Disp.Height = width * _CroppingCommonInfo.SuportResolutionHeight / _CroppingCommonInfo.SuportResolutionWidth;
            }
            // The canvas covers the picture exactly, so canvas coordinates divided by Scale are
            // original pixels.
            cnv_Crop.Width = mon_Cropping.img_Disp.Width;
            cnv_Crop.Height = mon_Cropping.img_Disp.Height;
        }

        private void ShowMode()
        {
            // Mode 0 stands for cropping off; the button whose Tag is 0 is checked then.
            int mode = (_info == null || !_info.CropFlag) ? 0 : _info.CropMode;
            foreach (object child in stk_Mode.Children)
            {
                RadioButton rdo = child as RadioButton;
                if (rdo != null)
                {
                    rdo.IsEnabled = _info != null;
                    rdo.IsChecked = _info != null && Convert.ToInt32(rdo.Tag) == mode;
                }
            }
        }

        /// <summary>Draws the areas of the crop mode in use, each with its number and a sizing handle.</summary>
        private void DrawCrops()
        {
            cnv_Crop.Children.Clear();
            double scale = Scale;
            // The canvas is cleared first, so turning cropping off or losing the scale also
            // removes the old areas.
            if (_info == null || !_info.CropFlag || scale <= 0)
            {
                return;
            }
            Brush cropBrush = new SolidColorBrush(ClsCroppingCommonSettings.StringToColor(_CroppingCommonInfo.CropBorderBrush));
            Brush handleFill = new SolidColorBrush(ClsCroppingCommonSettings.StringToColor(_CroppingCommonInfo.ResizeHandleBackground));
            Brush handleBorder = new SolidColorBrush(ClsCroppingCommonSettings.StringToColor(_CroppingCommonInfo.ResizeHandleBorderBrush));
            double handle = _CroppingCommonInfo.ResizeHandleSize;
            for (int id = 1; id <= CropCount(_info.CropMode); id++)
            {
                ClsCroppingBaseInfo crop = GetCrop(_info, _info.CropMode, id);
                if (crop == null)
                {
                    continue;
                }
                Border area = new Border();
                area.BorderBrush = cropBrush;
                area.BorderThickness = new Thickness(_CroppingCommonInfo.CropBorderThickness);
                // The faint fill makes the whole inside of the area hit-testable; with no
                // background, only the border would take the press.
                area.Background = new SolidColorBrush(Color.FromArgb(0x20, 0xFF, 0xFF, 0xFF));
                area.Width = crop.Width * scale;
                area.Height = crop.Height * scale;
                area.Child = new TextBlock { Text = id.ToString(), Foreground = cropBrush, Margin = new Thickness(2) };
                // StartDrag reads this Tag as the area ID.
                area.Tag = id;
                area.Cursor = Cursors.SizeAll;
                area.MouseLeftButtonDown += Area_MouseLeftButtonDown;
                Canvas.SetLeft(area, crop.X * scale);
                Canvas.SetTop(area, crop.Y * scale);
                cnv_Crop.Children.Add(area);

                Border sizer = new Border();
                sizer.Width = handle;
                sizer.Height = handle;
                sizer.Background = handleFill;
                sizer.BorderBrush = handleBorder;
                sizer.BorderThickness = new Thickness(_CroppingCommonInfo.ResizeHandleBorderThickness);
                sizer.Tag = id;
                sizer.Cursor = Cursors.SizeNWSE;
                sizer.MouseLeftButtonDown += Handle_MouseLeftButtonDown;
                // Centres the handle on the area's bottom-right corner.
                Canvas.SetLeft(sizer, (crop.X + crop.Width) * scale - handle / 2);
                Canvas.SetTop(sizer, (crop.Y + crop.Height) * scale - handle / 2);
                cnv_Crop.Children.Add(sizer);
            }
        }

        /// <summary>
        /// Sets the width of an area keeping its aspect ratio (ratio = height / width), within
        /// MinWidth..MaxWidth and the image.
        /// </summary>
        private void ResizeCrop(ClsCroppingBaseInfo crop, double width, double ratio)
        {
            // Example: with MinWidth 100 and MaxWidth 800, a width of 900 becomes 800. At X 1500
            // on a 1920-wide base, it drops to 420. With ratio 0.5625 and Y 900 on a 1080-high
            // base, it drops to 180 / 0.5625 = 320, giving a 320x180 area.
            double w = Math.Max(_CroppingCommonInfo.MinWidth, Math.Min(_CroppingCommonInfo.MaxWidth, width));
            w = Math.Min(w, crop.BaseWidth - crop.X);
            if (ratio > 0)
            {
                w = Math.Min(w, (crop.BaseHeight - crop.Y) / ratio);
            }
            // A result below one pixel leaves the area as it was.
            if (w < 1)
            {
                return;
            }
            crop.Width = (int)w;
            crop.Height = (int)(w * ratio);
        }

        private void StartDrag(object sender, MouseButtonEventArgs e, bool resizing)
        {
            // The sender is an area or handle drawn by DrawCrops, which draws only when _info is
            // set, so _info is not null here.
            _dragID = (int)((FrameworkElement)sender).Tag;
            _resizing = resizing;
            _dragStart = e.GetPosition(cnv_Crop);
            ClsCroppingBaseInfo crop = GetCrop(_info, _info.CropMode, _dragID);
            _dragOrigin = new ClsCroppingBaseInfo { X = crop.X, Y = crop.Y, Width = crop.Width, Height = crop.Height };
            // The canvas takes the capture because DrawCrops replaces the area elements on every
            // move; the move and release must still arrive when the cursor leaves the area.
            cnv_Crop.CaptureMouse();
            // Marked handled so containing elements do not process the press again.
            e.Handled = true;
        }

        private void Area_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            StartDrag(sender, e, false);
        }

        private void Handle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            StartDrag(sender, e, true);
        }

        private void cnv_Crop_MouseMove(object sender, MouseEventArgs e)
        {
            if (_dragID == 0 || _info == null || Scale <= 0)
            {
                return;
            }
            Point pos = e.GetPosition(cnv_Crop);
            // The offset is converted to original-image pixels, the unit the areas are stored in.
            double dx = (pos.X - _dragStart.X) / Scale;
            double dy = (pos.Y - _dragStart.Y) / Scale;
            ClsCroppingBaseInfo crop = GetCrop(_info, _info.CropMode, _dragID);
            if (_resizing)
            {
                // The ratio comes from the rectangle at the press, so the aspect ratio stays fixed
                // for the whole drag.
                ResizeCrop(crop, _dragOrigin.Width + dx, (double)_dragOrigin.Height / _dragOrigin.Width);
            }
            else
            {
                // Clamps the area inside the image: X stays within 0 to BaseWidth - Width, and Y
                // likewise.
                crop.X = (int)Math.Max(0, Math.Min(crop.BaseWidth - crop.Width, _dragOrigin.X + dx));
                crop.Y = (int)Math.Max(0, Math.Min(crop.BaseHeight - crop.Height, _dragOrigin.Y + dy));
            }
            // Each move only redraws; saving waits for the button release.
            DrawCrops();
        }

        private void cnv_Crop_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_dragID == 0)
            {
                return;
            }
            // The ID is kept before _dragID is cleared, which ends the drag for
            // cnv_Crop_MouseMove.
            int id = _dragID;
            _dragID = 0;
            cnv_Crop.ReleaseMouseCapture();
            // Stores once per drag, for the moved or resized area only.
            StoreCrop(id);
        }

        /// <summary>The wheel sizes the area under the cursor by WheelRate pixels a notch.</summary>
        private void cnv_Crop_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The wheel is ignored while a drag is in progress.
            if (_info == null || !_info.CropFlag || _dragID != 0 || Scale <= 0)
            {
                return;
            }
            Point pos = e.GetPosition(cnv_Crop);
            double x = pos.X / Scale;
            double y = pos.Y / Scale;
            for (int id = 1; id <= CropCount(_info.CropMode); id++)
            {
                ClsCroppingBaseInfo crop = GetCrop(_info, _info.CropMode, id);
                // When areas overlap, the lowest ID containing the cursor is sized.
                if (crop != null && x >= crop.X && x < crop.X + crop.Width && y >= crop.Y && y < crop.Y + crop.Height)
                {
                    // Math.Sign gives one WheelRate step per event whatever the delta; for
                    // example, width 400, WheelRate 10 and a negative delta give 390.
                    ResizeCrop(crop, crop.Width + Math.Sign(e.Delta) * _CroppingCommonInfo.WheelRate, (double)crop.Height / crop.Width);
                    DrawCrops();
                    StoreCrop(id);
                    e.Handled = true;
                    break;
                }
            }
        }

        private void CropMode_Click(object sender, RoutedEventArgs e)
        {
            if (_info == null)
            {
                return;
            }
            int mode = Convert.ToInt32(((FrameworkElement)sender).Tag);
            // Tag 0 only turns cropping off; CropMode keeps the last mode, so turning it back on
            // shows that mode's areas again.
            _info.CropFlag = mode != 0;
            if (mode != 0)
            {
                _info.CropMode = mode;
            }
            Store(ClsCroppingSettings.SaveTargetType.Ohter);
            DrawCrops();
        }

        #endregion

        private void StoreCrop(int id)
        {
            // The enum member name is built like the property name; for example, mode 1 and id 4
            // give "Crop5A_ID4". Enum.Parse throws if no such member exists.
            Store((ClsCroppingSettings.SaveTargetType)Enum.Parse(typeof(ClsCroppingSettings.SaveTargetType), "Crop" + ModeName(_info.CropMode) + "_ID" + id));
        }

        /// <summary>
        /// Puts the shown setting in CroppingInfos, saves its section (all of it the first time)
        /// and reports the change.
        /// </summary>
        private void Store(ClsCroppingSettings.SaveTargetType target)
        {
            string key = SectionKey;
            if (_info == null || key == null)
            {
                return;
            }
            Dictionary<string, ClsCroppingInfo> infos = CroppingInfos;
            ClsCroppingInfo stored;
            // The whole section is saved when the setting is new, missing from the dictionary, or
            // held there as a different object.
            if (_isNewInfo || !infos.TryGetValue(key, out stored) || stored != _info)
            {
                infos[key] = _info;
                _isNewInfo = false;
                target = ClsCroppingSettings.SaveTargetType.All;
            }
            ClsCroppingSettings settings = new ClsCroppingSettings();
            settings.Infos = infos;
            settings.Save(CameraIPA, CameraCH, target);
            if (OnNotifyCroppingSetting != null)
            {
                // Reported only after the save has run.
                OnNotifyCroppingSetting(this, new CroppingSettingEventArgs(MonitorLID, key, infos));
            }
        }
    }
}
