using System;

namespace CALRIVEX.Lib.Common
{
    /// <summary>
    /// Reports an error met while analysing a configuration XML.
    /// </summary>
    public class XmlAnalyzeArgs : EventArgs
    {
        public string Message { get; private set; }

        public XmlAnalyzeArgs(string msg)
        {
            Message = msg;
        }
    }
}
