/*
 * Event data for play control that carries two integers, CommandB and Speed, fixed at construction
 * and exposed through getter-only properties.
 */
using System;

namespace CALRIVEX.monitor.ImageWindow
{
    public class PlayControlArgs : EventArgs
    {
        private int _CommandB;
        private int _Speed;

        public PlayControlArgs(int CommandB, int Speed)
        {
            _CommandB = CommandB;
            _Speed = Speed;
        }

        public int CommandB
        {
            get { return _CommandB; }
        }

        public int Speed
        {
            get { return _Speed; }
        }
    }
}
