/*
 * A small always-on-top tool window moves the fisheye crop of one tile. Each button runs its
 * action on the tile through FCropPanTilt or FCropZoom, then raises Moved so a listener can read
 * the new crop and pass it back to ShowPosition for the label.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CALRIVEX.monitor.ImageWindow;

namespace CALRIVEX.monitor
{
    /// <summary>
    /// Pan, tilt and zoom of the crop of a fisheye tile. Each button moves the crop and raises
    /// Moved; ShowPosition shows where the crop lies (percent of the picture).
    /// </summary>
    public class FisheyeControl : Form
    {
        private const int PAN_TILT_STEP = 32;
        private const int ZOOM_MIN = 10;
        private const int ZOOM_MAX = 80;

        private readonly Label position = new Label();
        /// <summary>
        /// The zoom level is kept only in this window, starting at ZOOM_MIN; zooms set on the tile
        /// elsewhere through FCropZoom are not read back.
        /// </summary>
        private int zoomValue = ZOOM_MIN;

        public event EventHandler Moved;

        /// <summary>The tile the window works on.</summary>
        public UserView View { get; private set; }

        public FisheyeControl(UserView view)
        {
            View = view;
            Text = "Fisheye";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ClientSize = new Size(180, 120);
            TopMost = true;
            AddButton("Up", 60, 0, delegate { View.FCropPanTilt(0, PAN_TILT_STEP); });
            AddButton("Left", 0, 30, delegate { View.FCropPanTilt(-PAN_TILT_STEP, 0); });
            AddButton("Right", 120, 30, delegate { View.FCropPanTilt(PAN_TILT_STEP, 0); });
            AddButton("Down", 60, 60, delegate { View.FCropPanTilt(0, -PAN_TILT_STEP); });
            // Zoom + doubles the level and caps it at ZOOM_MAX (10, 20, 40, 80, 80); Zoom - halves
            // it and stops at ZOOM_MIN (80, 40, 20, 10, then 5 is raised back to 10).
            AddButton("Zoom +", 0, 60, delegate { zoomValue = Math.Min(zoomValue * 2, ZOOM_MAX); View.FCropZoom(zoomValue); });
            AddButton("Zoom -", 120, 60, delegate { zoomValue = Math.Max(zoomValue / 2, ZOOM_MIN); View.FCropZoom(zoomValue); });
            position.Bounds = new Rectangle(0, 95, 180, 20);
            Controls.Add(position);
        }

        public void ShowPosition(int x, int y, int width, int height)
        {
            position.Text = "X " + x + "%  Y " + y + "%  " + width + "x" + height + "%";
        }

        private void AddButton(string text, int x, int y, Action action)
        {
            Button button = new Button();
            button.Text = text;
            button.Bounds = new Rectangle(x, y, 60, 30);
            button.Click += delegate
            {
                action();
                // Moved is raised only after the action has run, so handlers see the crop already
                // moved.
                if (Moved != null)
                {
                    Moved(this, EventArgs.Empty);
                }
            };
            Controls.Add(button);
        }
    }
}
