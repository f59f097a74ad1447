// Stand-in for the ASR-500 recorder decoder-renderer SDK (EvAPI); the vendor control cannot be had.
using System;

namespace CALRIVEX.Lib.EvApi
{
    public class ErrorArgs : EventArgs
    {
        public ErrorArgs(int errorCode, string description)
        {
            ErrorCode = errorCode;
            Description = description;
        }

        public int ErrorCode { get; private set; }
        public string Description { get; private set; }
    }
}
