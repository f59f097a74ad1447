namespace CALRIVEX.Lib.Cu950
{
    /// <summary>
    /// Error notice from the ASC970 (MPU), shown on the first LCD line for 2 s. The library queues
    /// 34816 (function not available on this screen) and 34817 (device selection failed) itself.
    /// </summary>
    public class Cu950MpuError
    {
        private int _errorCode;
        private int _requestType;

        /// <summary>
        /// 0 means no error.
        /// </summary>
        public int ErrorCode
        {
            get { return this._errorCode; }
        }

        /// <summary>
        /// Type of the request that failed: 15 tour select, 33 DVR control, 34 DVR select; -1 none.
        /// </summary>
        public int RequestType
        {
            get { return this._requestType; }
        }

        public Cu950MpuError(int errorCode, int requestType, int requestID)
        {
            this._errorCode = errorCode;
            this._requestType = requestType;
        }
    }
}
