/*
 * A plain holder for one camera's settings, connection details and latest recording and motion
 * status, kept as public fields with no methods.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;

[Serializable()]
public class CameraInformation
{
    public int ID;
    public string Name;
    
    /// <summary>
    /// Time values are kept as strings, so this class enforces no date format or parsing.
    /// </summary>
    public string LastReceived;
    public string LastWrite;
    public bool Disabled;
    public int FrameWidth;
    public int FrameHeight;
    public int FrameRate;
    public string FourCC;
    public int NetworkBandwidth;
    public bool rtMotionActive;
    public string rtMotionTime;
    public int LastMotionFileID;
    public string LastMotionStart;
    public int LastMotionFrame;
    public string LastMotionEnd;
    public int LastMotionEndFrame;

    // Camera information properties
    public bool IsPTZ;
    public bool Active;
    public string Description;
    public string IPAddress;
    public bool Live;
    public bool Playback;
    /// <summary>
    /// Stored apart from IsPTZ; nothing here keeps the two flags in step.
    /// </summary>
    public bool ptz;
    public string UserName;
    public string Password;
    public int HTTPPort;
    public int RTSPPort;    
    public int RTPPort;
    public int RTCPPort;

    public int cameraNumber;
}
