using CALRIVEX.Lib.XML;

namespace CALRIVEX.control.GUI.CPanel
{
    /// <summary>List numbers for XMLServerInfo.getStructureList (VideoChnl elements are in the recorder list).</summary>
    public enum DATA_TYPE
    {
        UNIT = (int)XMLServerInfo.TABLE_TYPE.StructureInfo_Unit,
        CAMERA = (int)XMLServerInfo.TABLE_TYPE.StructureInfo_Camera,
        VIDEO_CHNL = (int)XMLServerInfo.TABLE_TYPE.StructureInfo_Recorder,
    }
}
