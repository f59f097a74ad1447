/*
 * Lists the faces of a tracking. Each thumbnail's bytes become an image 120 pixels high, with its
 * score below it to two decimals. The score and rectangle collections run in parallel with
 * thumbnails by index, so the list's selected index picks one entry from each. OK passes that
 * entry and the mode given at construction to UCSetFaceImageCall, then closes the window.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace CALRIVEX.monitor.ImageWindow
{
    /// <summary>
    /// The faces found by a face tracking, each with its score. OK (or a double click) hands the
    /// chosen face, with the tracking's operation number and its rectangle, to UCSetFaceImageCall.
    /// </summary>
    public partial class ThumbnailListWindow : Window
    {
        /// <summary>
        /// The six collections are indexed together with the list items. scores and each pos
        /// collection need at least thumbnails.Count entries, or indexing throws.
        /// </summary>
        private readonly Collection<byte[]> thumbnails;
        private readonly Collection<int> posX;
        private readonly Collection<int> posY;
        private readonly Collection<int> posW;
        private readonly Collection<int> posH;
        /// <summary>
        /// Handed on unchanged as the opeNo argument of UCSetFaceImageCall.
        /// </summary>
        private readonly int mode;

        public event UCSetFaceImageCallDelegate UCSetFaceImageCall;

        public ThumbnailListWindow(Collection<byte[]> thumbnails, Collection<float> scores, Collection<int> posX, Collection<int> posY,
            Collection<int> posW, Collection<int> posH, bool isFaceReg, int mode)
        {
            InitializeComponent();
            this.thumbnails = thumbnails;
            this.posX = posX;
            this.posY = posY;
            this.posW = posW;
            this.posH = posH;
            this.mode = mode;

            for (int i = 0; i < thumbnails.Count; i++)
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                // OnLoad decodes the whole stream during EndInit, so the image no longer depends
                // on the MemoryStream afterwards.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(thumbnails[i]);
                image.EndInit();

                StackPanel item = new StackPanel();
                item.Children.Add(new Image { Source = image, Height = 120 });
                // Two decimals in the invariant culture, for example 0.8734 shows as "0.87".
                item.Children.Add(new TextBlock { Text = scores[i].ToString("0.00", CultureInfo.InvariantCulture), HorizontalAlignment = HorizontalAlignment.Center });
                ThumbnailList.Items.Add(item);
            }
            // Preselects the first face so OK works without a click. An empty list leaves
            // SelectedIndex at -1.
            if (thumbnails.Count > 0)
            {
                ThumbnailList.SelectedIndex = 0;
            }
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            int i = ThumbnailList.SelectedIndex;
            // -1 means nothing is selected, for example in an empty list. Nothing is raised and
            // the window stays open.
            if (i < 0)
            {
                return;
            }
            if (UCSetFaceImageCall != null)
            {
                // The window closes whatever bool the handler returns.
                UCSetFaceImageCall(thumbnails[i], mode, posX[i], posY[i], posW[i], posH[i]);
            }
            Close();
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            // Closes without raising UCSetFaceImageCall.
            Close();
        }
    }
}
