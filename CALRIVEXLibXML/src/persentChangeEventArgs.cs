/*
 * Passes one integer percentage to handlers of progress events; nothing checks its range.
 */
using System;

namespace CALRIVEX.Lib.XML
{
    /// <summary>
    /// ダウンロードの進捗（％）
    /// </summary>
    public class persentChangeEventArgs : EventArgs
    {
        public int persent { get; set; }
    }
}
