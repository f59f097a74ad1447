using System.Windows;

namespace CALRIVEX.monitor.ImageWindow
{
    /// <summary>
    /// Shown while a tile tracks a face (UserView.StartFaceTrack); Cancel stops the tracking
    /// through FaceTrackCancel and closes the window.
    /// </summary>
    public partial class FaceDetectWindow : Window
    {
        public FaceTrackCancelDelegate FaceTrackCancel;

        public FaceDetectWindow()
        {
            InitializeComponent();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            if (FaceTrackCancel != null)
            {
                FaceTrackCancel();
            }
            Close();
        }
    }
}
