// Stand-in for the ASR-500 recorder decoder-renderer SDK (EvAPI); the vendor control cannot be had.
using System;

namespace CALRIVEX.Lib.EvApi
{
    /// <summary>Button bits (1 L, 2 R, 4 M), modifier bits (1 Shift, 2 Ctrl); X, Y are client coordinates, screen ones for the wheel.</summary>
    public class MouseArgs : EventArgs
    {
        public MouseArgs(int button, int shift, int wheel, int x, int y)
        {
            Button = button;
            Shift = shift;
            Wheel = wheel;
            X = x;
            Y = y;
        }

        public int Button { get; private set; }
        public int Shift { get; private set; }
        public int Wheel { get; private set; }
        public int X { get; private set; }
        public int Y { get; private set; }
    }
}
