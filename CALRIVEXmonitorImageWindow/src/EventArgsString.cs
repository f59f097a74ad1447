/*
 * Event data that carries one string, set once by the constructor and read back through
 * StringParam.
 */
using System;

namespace CALRIVEX.monitor.ImageWindow
{
    public class EventArgsString : EventArgs
    {
        private string _StringParam;

        public EventArgsString(string param)
        {
            _StringParam = param;
        }

        public string StringParam
        {
            get { return _StringParam; }
        }
    }
}
