// Stand-in for the ASR-500 recorder decoder-renderer SDK (EvAPI); the vendor control cannot be had.
using System;

namespace CALRIVEX.Lib.EvApi
{
    /// <summary>Recording at the played time; times are "yyyy/MM/dd HH:mm:ss".</summary>
    public class RecordStatus : EventArgs
    {
        public RecordStatus(long recType, string recTime, long isDst, string nextRecTime, long isDstNext)
        {
            RecType = recType;
            RecTime = recTime;
            IsDst = isDst;
            NextRecTime = nextRecTime;
            IsDstNext = isDstNext;
        }

        public long RecType { get; private set; }
        public string RecTime { get; private set; }
        public long IsDst { get; private set; }
        public string NextRecTime { get; private set; }
        public long IsDstNext { get; private set; }
    }
}
