using System;

namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// Rules of when the cropping setup is offered ([Cropping] IsCheckSupportModel and
    /// SuportResolutionWidth/Height).
    /// </summary>
    public static class ClsCroppingFunc
    {
        /// <summary>
        /// Devices whose pictures come through a recorder or video-management server SDK; the
        /// camera tree also offers no web page for them.
        /// </summary>
        private static readonly string[] NotSupportModels = { "ASR500", "VideoInsight" };

        /// <summary>
        /// With isCheckSupportModel 0 any camera model may be cropped; otherwise a named camera
        /// that is not reached through a recorder SDK.
        /// </summary>
        public static bool IsSupportCroppingCamModel(string model, int isCheckSupportModel)
        {
            if (isCheckSupportModel == 0)
            {
                return true;
            }
            if (string.IsNullOrEmpty(model))
            {
                return false;
            }
            foreach (string s in NotSupportModels)
            {
                if (model.Contains(s))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True when w x h has the aspect ratio supW:supH, within one pixel of height (a scaled
        /// snapshot rounds its height). A ratio with a part of 0 or less allows any size.
        /// </summary>
        public static bool IsSupportCroppingResolution(int w, int h, int supW, int supH)
        {
            if (supW <= 0 || supH <= 0)
            {
                return true;
            }
            if (w <= 0 || h <= 0)
            {
                return false;
            }
            return Math.Abs((double)w * supH / supW - h) <= 1.0;
        }
    }
}
