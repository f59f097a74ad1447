namespace CALRIVEX.Lib.Cu950
{
    /// <summary>
    /// CU950エラー
    /// </summary>
    public enum ErrorType
    {
        /// <summary>
        /// Matches the numbering of the TcpListenerStatus port errors only by meaning, not by
        /// value; 1 and 2 there are 5 and 6.
        /// </summary>
        None = 0,

        /// <summary>
        /// ポート番号設定異常
        /// </summary>
        PortNumberError = 1,

        /// <summary>
        /// ポート番号使用中
        /// </summary>
        PortRepeatError = 2,

        /// <summary>
        /// 接続エラー
        /// </summary>
        ConnectTimeoutError = 3,
    }
}
