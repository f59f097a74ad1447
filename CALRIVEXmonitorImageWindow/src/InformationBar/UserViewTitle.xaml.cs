/*
 * Shows a tile's play state, frame time and status marks on the title bar. setPlayState stores the
 * state and speed step and writes them as one text, and the constructor uses it so a new bar
 * starts as live with no step. Every other property reads or writes one named element of the bar's
 * layout directly, keeping no state of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CALRIVEX.monitor.InformationBar
{
    /// <summary>
    /// Title bar of a video tile: the play state (0 live, 1 play, 2 reverse, 3 pause, 4 forward
    /// and 5 reverse at a speed step), the frame time and the error, audio and sync marks.
    /// </summary>
    public partial class UserViewTitle : UserControl
    {
        /// <summary>
        /// Indexed by play state, so the order must match the state numbers 0 to 5.
        /// </summary>
        private static readonly string[] PlayStateMarks = { "LIVE", "\u25B6", "\u25C0", "II", "\u25B6\u25B6", "\u25C0\u25C0" };

        public UserViewTitle()
        {
            InitializeComponent();
            setPlayState(0, 0);
        }

        /// <summary>
        /// Holds the number as given, even one with no mark.
        /// </summary>
        public int PlayStatus { get; private set; }

        public int PlayStep { get; private set; }

        public void setPlayState(int state, int step)
        {
            PlayStatus = state;
            PlayStep = step;
            // A state outside 0 to 5, such as 6 or -1, shows no mark, but PlayStatus still keeps
            // it.
            string mark = (state >= 0 && state < PlayStateMarks.Length) ? PlayStateMarks[state] : string.Empty;
            // Step 0 shows the mark alone; state 4 with step 2 shows the forward mark followed by
            // " x2".
            PlayStateText.Text = (step != 0) ? mark + " x" + step : mark;
        }

        public string strTimeDate
        {
            get { return TimeDateText.Text; }
            set { TimeDateText.Text = value; }
        }

        public Visibility strTimeDate_Visible
        {
            get { return TimeDateText.Visibility; }
            set { TimeDateText.Visibility = value; }
        }

        public Brush UCTitleColor
        {
            get { return TitleGrid.Background; }
            set { TitleGrid.Background = value; }
        }

        public Brush TimeDateForeColor
        {
            get { return TimeDateText.Foreground; }
            set { TimeDateText.Foreground = value; }
        }

        public Visibility ErrorMark_Visible
        {
            get { return ErrorMark.Visibility; }
            set { ErrorMark.Visibility = value; }
        }

        public Visibility AudioRcvMark_Visible
        {
            get { return AudioRcvMark.Visibility; }
            set { AudioRcvMark.Visibility = value; }
        }

        public Visibility AudioSndMark_Visible
        {
            get { return AudioSndMark.Visibility; }
            set { AudioSndMark.Visibility = value; }
        }

        public Visibility AudioRcvErrorMark_Visible
        {
            get { return AudioRcvErrorMark.Visibility; }
            set { AudioRcvErrorMark.Visibility = value; }
        }

        public Visibility AudioSndErrorMark_Visible
        {
            get { return AudioSndErrorMark.Visibility; }
            set { AudioSndErrorMark.Visibility = value; }
        }

        public Visibility Sync_Mark_Visible
        {
            get { return SyncMark.Visibility; }
            set { SyncMark.Visibility = value; }
        }
    }
}
