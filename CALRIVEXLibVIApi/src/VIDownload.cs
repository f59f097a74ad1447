/*
 * Subclasses the library's time-range clip downloader, forwarding all constructor arguments
 * unchanged and adding a check for listed video files.
 */
using System;
using Videoinsight.LIB; 
public class VIDownload : TimeRangeClipWebClientNonActiveX
{
    public VIDownload(System.Int32 camID, System.String UserName, System.String Password, System.Int64 UID, System.String IPAddress, System.Int32 Port, System.DateTime sTime, System.DateTime eTime, System.String DstFullFileName, bool bForceJPG = false, bool bTimeStampWaterMark = false)
        : base(camID, UserName, Password, UID, IPAddress, Port, sTime, eTime, DstFullFileName, bForceJPG, bTimeStampWaterMark)
    {
    }
    /// <summary>
    /// True only when the inherited m_VideoFileList has at least one entry.
    /// </summary>
    public bool IsFiles()
    {
        return (m_VideoFileList.Count > 0);
    }
}
