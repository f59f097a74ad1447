namespace CALRIVEX.control.GUI.CPanel
{
    /// <summary>ResultDat.ErrorCode of XMLServerInfo.getStructureList: -1 when the list could not be read.</summary>
    public enum ERROR_CODE
    {
        CONTENT_DATA_NONE = -1,
    }
}
