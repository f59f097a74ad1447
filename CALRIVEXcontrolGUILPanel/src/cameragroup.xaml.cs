/*
 * Header control for one camera group that shows its name in CamGroupName and carries a unit and
 * DVR identifier for its owner. A click on its button sets the button image from the isOpened flag
 * and then forwards the click through onToggleClicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// cameragroup.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CameraGroup : UserControl
    {
        /// <summary>
        /// The constructor sets this to true, and Button_Click only reads it to choose between the
        /// open and close images.
        /// </summary>
        public bool isOpened = false;
        private const string btn_open_img = @"..\Resources\screen\asm970_tree_open.png";
        private const string btn_close_img = @"..\Resources\screen\asm970_tree_close.png";

        public event RoutedEventHandler onToggleClicked;

        public CameraGroup()
        {
            InitializeComponent();
            isOpened = true;
        }

        public string GroupName
        {
            get
            {
                return CamGroupName.Text;
            }
            set
            {
                CamGroupName.Text = value;
            }
        }

        public Int16 UnitID
        {
            get;
            set;
        }

        public string DvrID
        {
            get;
            set;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (isOpened)
            {
                btn_img.BeginInit();
                // BeginInit and EndInit bracket the source change on btn_img.
                btn_img.Source = new BitmapImage(new System.Uri(btn_open_img, UriKind.RelativeOrAbsolute));
                btn_img.EndInit();
            }
            else
            {
                btn_img.BeginInit();
                btn_img.Source = new BitmapImage(new System.Uri(btn_close_img, UriKind.RelativeOrAbsolute));
                btn_img.EndInit();
            }

            // The handler is raised only if something has subscribed, and the sender is this
            // CameraGroup rather than the inner button.
            if (onToggleClicked != null)
            {
                onToggleClicked(this, e);
            }
        }
    }
}
