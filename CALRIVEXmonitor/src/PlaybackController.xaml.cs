using System;
using System.Windows;

namespace CALRIVEX.monitor
{
    /// <summary>
    /// Buttons for the synchronised playback of the monitor windows. A button raises
    /// playbackActionHandler with its function number in getActionType; closing raises it with 99.
    /// </summary>
    public partial class PlaybackController : Window
    {
        /// <summary>Action of a closing controller.</summary>
        public const int ACTION_CLOSE = 99;

        private int actionType = -1;

        public event EventHandler playbackActionHandler;

        public PlaybackController()
        {
            InitializeComponent();
        }

        /// <summary>The function number of the last button, or 99 while the window closes.</summary>
        public int getActionType()
        {
            return actionType;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            RaiseAction((int)Enum.Parse(typeof(FrmMonitor.PlaybackControllerButtonticular), (string)((FrameworkElement)sender).Tag));
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            RaiseAction(ACTION_CLOSE);
        }

        private void RaiseAction(int action)
        {
            actionType = action;
            if (playbackActionHandler != null)
            {
                playbackActionHandler(this, EventArgs.Empty);
            }
        }
    }
}
