using System;

namespace CALRIVEX.monitor.ImageWindow
{
    /// <summary>
    /// The text and vertical position of one line of on-screen overlay text.
    /// </summary>
    class OSDInfo
    {
        /// <summary>
        /// String with time box position
        /// </summary>
        public int yPos { get; set; }
        /// <summary>
        /// Time information character string
        /// </summary>
        public string text { get; set; }
    }
}
