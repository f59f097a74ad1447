namespace CALRIVEX.Lib.Common
{
    /// <summary>
    /// Health status of a device as kept in the HlsStatus column; 0 is the normal state (the
    /// recorder tree shows 0 in white, as the camera tree shows Permit).
    /// </summary>
    public enum HlsStatus
    {
        Permit = 0,
    }
}
