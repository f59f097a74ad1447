/*
 * Results of the transport's listen and connect calls: stopped, listening, newly or already
 * connected, or a port error.
 */
namespace CALRIVEX.Lib.Cu950
{
    internal enum TcpListenerStatus : byte
    {
        Closed = 0,

        /// <summary>
        /// リスナー開始
        /// </summary>
        ListenStart = 1,

        Listen = 2,

        EstablishedStart = 3,

        Established = 4,

        // ポート番号設定異常
        PortNumberError = 5,

        // ポート番号使用中
        PortRepeatError = 6,
    }
}
