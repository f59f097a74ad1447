using System;

namespace CALRIVEX.Lib.RemoteTransObject
{
    /// <summary>
    /// Settings shared by every cropping setup ([Cropping] of the control program's INI file). A
    /// new instance holds the defaults that a missing or bad key falls back to. Brushes are
    /// "AARRGGBB" strings; sizes are pixels.
    /// </summary>
    [Serializable]
    public class ClsCroppingCommonSettingBase
    {
        public int ResizeStyle { get; set; } = 0;
        public int ResizeHandleSize { get; set; } = 10;
        public string ResizeHandleBackground { get; set; } = "FFFFFFFF";
        public string ResizeHandleBorderBrush { get; set; } = "FF000000";
        public int ResizeHandleBorderThickness { get; set; } = 1;
        public string CropBorderBrush { get; set; } = "FFFF0000";
        public int CropBorderThickness { get; set; } = 2;
        public int WheelRate { get; set; } = 10;

        // Crop width in pixels of the source image: the first crop (as ClsCroppingInfo.defaultWidth)
        // and the range a resize may reach
        public int DefaultWidth { get; set; } = 400;
        public int MinWidth { get; set; } = 100;
        public int MaxWidth { get; set; } = 1920;

        // Width the monitor scales a snapshot to for the setup window
        public int ImageDispWidth { get; set; } = 640;

        // Seconds between snapshot refreshes of the setup window
        public int ImageUpdateInterval { get; set; } = 5;

        // 0: cropping is offered for any camera model; otherwise only for supported models
        public int IsCheckSupportModel { get; set; } = 0;

        // Aspect ratio (width:height) of the images cropping is offered for
        public int SuportResolutionWidth { get; set; } = 16;
        public int SuportResolutionHeight { get; set; } = 9;
    }
}
