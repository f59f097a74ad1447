using System.Windows.Controls;

namespace CALRIVEX.control.GUI.IPanel
{
    /// <summary>
    /// 情報パネル: the control program's panel of the camera being operated. The host sets the
    /// camera (setCameraNumber) and the two settings; the camera control panel and its pad read
    /// them for the operation log and for the pad's resend period.
    /// </summary>
    public class UserCtrlInfoPart : UserControl
    {
        private short m_groupNumber = 0;
        private int m_cameraNumber = 0;
        private readonly TextBlock m_text = new TextBlock();

        public UserCtrlInfoPart()
        {
            this.GlobalCamNumbering = string.Empty;
            this.Content = m_text;
        }

        /// <summary>True when the camera's fisheye crop is steered with the pad.</summary>
        public bool AvailableFisheyeCropCameraControl { get; set; }

        /// <summary>"1": camera IDs are unit * 100000 + camera number (as XMLServerInfo.GlobalCamNumbering).</summary>
        public string GlobalCamNumbering { get; set; }

        /// <summary>Sets the camera shown (unit/group number and camera number; 0 = none).</summary>
        public void setCameraNumber(short group, int cam)
        {
            m_groupNumber = group;
            m_cameraNumber = cam;
            m_text.Text = cam > 0 ? group.ToString("00") + cam.ToString("00000") : string.Empty;
        }

        public void getCameraNumber(out short group, out int cam)
        {
            group = m_groupNumber;
            cam = m_cameraNumber;
        }
    }
}
