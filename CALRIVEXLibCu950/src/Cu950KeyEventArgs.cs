using System;

namespace CALRIVEX.Lib.Cu950
{
    /// <summary>
    /// Key event of the CU-950 (KeyPressEX, KeyDownEX, KeyUpEX): the function and the number typed
    /// before it (0 when none), or the chosen time for DateTimeSearch.
    /// </summary>
    public class Cu950KeyEventArgs : EventArgs
    {
        private Cu950Function _function;
        private long _number;
        private DateTime _searchDateTime;

        public Cu950Function Function
        {
            get { return this._function; }
        }

        public long Number
        {
            get { return this._number; }
        }

        /// <summary>
        /// The time chosen on the date/time search screen; set only when Function is DateTimeSearch.
        /// </summary>
        public DateTime SearchDateTime
        {
            get { return this._searchDateTime; }
        }

        public Cu950KeyEventArgs(Cu950Function function, long number)
        {
            this._function = function;
            this._number = number;
        }

        public Cu950KeyEventArgs(Cu950Function function, DateTime searchDttm)
        {
            this._function = function;
            this._searchDateTime = searchDttm;
        }
    }
}
