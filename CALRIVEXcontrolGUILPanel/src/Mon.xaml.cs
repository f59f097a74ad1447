using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// One screen of a monitor: the monitor item it stands for, the camera shown with its title,
    /// and its picture (img_Disp) with the size of the original image. A click raises OnClicked.
    /// </summary>
    public partial class Mon : UserControl
    {
        public event MouseButtonEventHandler OnClicked;

        private bool _IsSelected = false;
        private int _CameraID = 0;

        public Mon()
        {
            InitializeComponent();
        }

        public MonitorItem MonItem { get; set; }

        /// <summary>Size of the image img_Disp shows a scaled copy of.</summary>
        public int OriginalImageWidth { get; set; }
        public int OriginalImageHeight { get; set; }

        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                _IsSelected = value;
                bdr_Mon.BorderBrush = value ? Brushes.Orange : Brushes.White;
            }
        }

        public int CameraID
        {
            get { return _CameraID; }
            set { _CameraID = value; }
        }

        public string CameraTitle
        {
            get { return txt_Camera.Text; }
            set { txt_Camera.Text = value; }
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (OnClicked != null)
            {
                OnClicked(this, e);
            }
        }
    }
}
