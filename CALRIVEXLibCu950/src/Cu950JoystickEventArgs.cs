using System;

namespace CALRIVEX.Lib.Cu950
{
    /// <summary>
    /// Joystick event of the CU-950: signed pan and tilt speeds, zoom from -4 to 4, and the raw
    /// direction letter of the message.
    /// </summary>
    public class Cu950JoystickEventArgs : EventArgs
    {
        private int _pan;
        private int _tilt;
        private int _zoom;
        private string _direction;

        public int Pan
        {
            get { return this._pan; }
        }

        public int Tilt
        {
            get { return this._tilt; }
        }

        public int Zoom
        {
            get { return this._zoom; }
        }

        public string Direction
        {
            get { return this._direction; }
        }

        public Cu950JoystickEventArgs(int pan, int tilt, int zoom, string direct)
        {
            this._pan = pan;
            this._tilt = tilt;
            this._zoom = zoom;
            this._direction = direct;
        }
    }
}
