using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// Half-transparent preview that follows the cursor while a monitor group, layout, tile or
    /// camera is dragged: a picture of the dragged element, its caption or its camera image.
    /// </summary>
    public partial class TransparentWindow : Window
    {
        public TransparentWindow()
        {
            InitializeComponent();
        }

        /// <summary>Shows a live picture of the dragged element at its size.</summary>
        public void SetVisualBrush(Visual visual)
        {
            rect_Visual.Fill = new VisualBrush(visual);
            FrameworkElement fe = visual as FrameworkElement;
            if (fe != null)
            {
                rect_Visual.Width = fe.ActualWidth;
                rect_Visual.Height = fe.ActualHeight;
            }
            rect_Visual.Visibility = Visibility.Visible;
        }

        /// <summary>Shows a caption in a box width wide.</summary>
        public void SetString(string text, double width)
        {
            txt_Drag.Text = text;
            txt_Drag.Width = width;
            txt_Drag.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows the image above the caption, width wide (NaN: at the image's own width). A null
        /// image leaves the caption alone.
        /// </summary>
        public void SetImage(System.Drawing.Image image, double width)
        {
            if (image == null)
            {
                return;
            }
            using (MemoryStream stream = new MemoryStream())
            {
                image.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp);
                stream.Seek(0, SeekOrigin.Begin);
                img_Drag.Source = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
            img_Drag.Width = double.IsNaN(width) ? image.Width : width;
            img_Drag.Visibility = Visibility.Visible;
            txt_Drag.VerticalAlignment = VerticalAlignment.Top;
        }
    }
}
