// Stand-in for the i-PRO decoder-renderer SDK (PSAPI) that the tiles and thumbnails drive; the vendor control cannot be had.
using System;

namespace CALRIVEX.Lib.ipropsapi
{
    /// <summary>Recording at the played time; times are "yyyy/MM/dd HH:mm:ss" device time.</summary>
    public class OnRecordStatusArg : EventArgs
    {
        public int recType;
        public string timeDate;
        public int isDst;
        public string nextRecTime;
        public int isDstNext;

        public OnRecordStatusArg(int recType, string timeDate, int isDst, string nextRecTime, int isDstNext)
        {
            this.recType = recType;
            this.timeDate = timeDate;
            this.isDst = isDst;
            this.nextRecTime = nextRecTime;
            this.isDstNext = isDstNext;
        }
    }
}
