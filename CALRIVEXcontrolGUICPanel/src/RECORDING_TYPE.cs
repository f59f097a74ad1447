namespace CALRIVEX.control.GUI.CPanel
{
    /// <summary>RecType of a recorder history row: 0 recorded on the main recorder, otherwise on the backup.</summary>
    public enum RECORDING_TYPE
    {
        RECORDING = 0,
    }
}
