using System;

namespace CALRIVEX.Lib.Cu950
{
    /// <summary>
    /// Error event of the CU-950 link: a listener start failure or the link timeout.
    /// </summary>
    public class Cu950ErrorEventArgs : EventArgs
    {
        private ErrorType _errorType;

        public ErrorType ErrorType
        {
            get { return this._errorType; }
        }

        public Cu950ErrorEventArgs(ErrorType errorType)
        {
            this._errorType = errorType;
        }
    }
}
