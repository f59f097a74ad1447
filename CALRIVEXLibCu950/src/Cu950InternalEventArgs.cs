using System;

namespace CALRIVEX.Lib.Cu950
{
    /// <summary>
    /// CU950イベント（内部用）
    /// </summary>
    internal class Cu950InternalEventArgs : EventArgs
    {
        /// <summary>
        /// CU950通信コマンド
        /// </summary>
        private string _message;

        /// <summary>
        /// シャトルリング_校正情報
        /// </summary>
        private long _number;

        /// <summary>
        /// シフトキー(SHIFT) 
        /// </summary>
        private KeyStatus _shift;

        /// <summary>
        /// シャトルホールドキー(SHUTTLE HOLD)
        /// </summary>
        private ShuttleHoldStatus _shuttleHold;

        /// <summary>
        /// ポート番号エラー
        /// </summary>
        private ErrorType _err;

        /// <summary>
        /// CU950通信コマンド       
        /// </summary>
        public string Message
        {
            // Message in the CU950 frame format, with STX and ETX already stripped.
            get { return this._message; }
        }

        /// <summary>
        /// シャトルリングの9イベントに入った角度
        /// </summary>
        public long Number
        {
            // Per its summary, the shuttle ring angle at which the 9th event was entered.
            get { return this._number; }
        }

        /// <summary>
        /// シフトキー(SHIFT) 
        /// </summary>
        public KeyStatus Shift
        {
            get { return this._shift; }
        }

        /// <summary>
        /// Shift and shuttle hold snapshots taken when the event was raised.
        /// </summary>
        public ShuttleHoldStatus ShuttleHold
        {
            get { return this._shuttleHold; }
        }

        /// <summary>
        /// None unless a listener start failed.
        /// </summary>
        public ErrorType Error
        {
            get { return this._err; }
        }

        /// <summary>
        /// CU950イベント（内部用）
        /// </summary>
        /// <param name="message"></param>
        /// <param name="shift"></param>
        /// <param name="shuttleHold"></param>
        public Cu950InternalEventArgs(string message, long number, KeyStatus shift, ShuttleHoldStatus shuttleHold, ErrorType err)
        {
            // All values are set only here; the event arguments cannot be changed after
            // construction.
            this._message = message;
            this._number = number;
            this._shift = shift;
            this._shuttleHold = shuttleHold;
            this._err = err;
        }
    }
}
