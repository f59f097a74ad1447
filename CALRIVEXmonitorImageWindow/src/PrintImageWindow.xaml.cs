/*
 * WPF window that hosts the print preview user control and prints from it. Callers set the Preview
 * fields and Show flags before the window loads, because Window_Loaded passes the Preview fields
 * to the control only once.
 */
using System;

using System.Drawing;

namespace CALRIVEX.monitor.ImageWindow
{
    /// <summary>
    /// PrintImageWindow.xaml - 列印影像預覽
    /// </summary>
    public partial class PrintImageWindow : System.Windows.Window
    {
        public Image PreviewImage = null;
        public string PreviewImageDateTime = null;
        public string PreviewImageTitle = null;

        /// <summary>
        /// One control per window; the Show properties forward to it, so they take effect on its
        /// next render.
        /// </summary>
        PrintImagePreviewUC previewUC = new PrintImagePreviewUC();

        public bool ShowDateTimeItem {
            set { previewUC.ShowDateTimeItem = value; }
            get { return previewUC.ShowDateTimeItem; }
        }

        public bool ShowTitleItem {
            set { previewUC.ShowTitleItem = value; }
            get { return previewUC.ShowTitleItem; }
        }

        public PrintImageWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The control is attached to PreviewArea when the window loads; no preview is
            // requested when PreviewImage is null.
            this.PreviewArea.Child = previewUC;

            if (PreviewImage != null)
                previewUC.Preview(PreviewImage, PreviewImageDateTime, PreviewImageTitle);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // The control is detached from PreviewArea before PreviewArea is disposed.
            this.PreviewArea.Child = null;
            this.PreviewArea.Dispose();
        }

        private void buttonPrint_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            previewUC.Print();
        }
    }
}
