/*
 * Holds the shared value types of the left panel: int-backed enums for camera and recorder title
 * formats, cropping mode, monitor device kind, snapshot mode, open mode and home or satellite
 * unit, plus two delegates for selection events. Every member's number is set explicitly, so
 * values stored or compared as ints keep their meaning.
 */
namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// カメラ表示名の種類
    /// </summary>
    public enum CamTitleType : int
    {
        UnitLogical = 0,
        OnlyLogical = 1,
    }

    /// <summary>
    /// クロッピングモード
    /// </summary>
    public enum CroppingModeValue : int
    {
        None = 0,
        Cropping1 = 1,
        Cropping5A = 2,
        Cropping5B = 3,
        Cropping5C = 4,
        Cropping5D = 5,
    }

    /// <summary>
    /// モニタ機器の種類
    /// </summary>
    public enum MonDevice : int
    {
        ASM = 0,
        GXD = 1,
    }

    /// <summary>
    /// レコーダ表示名の種類
    /// </summary>
    public enum RecTitleType : int
    {
        UnitLogical = 0,
        OnlyLogical = 1,
    }

    /// <summary>
    /// Handlers receive the selected logical ID as a plain int next to the sender.
    /// </summary>
    public delegate void SimpleOperationCameraSelectEventHandler(object sender, int CameraLID);

    public delegate void SimpleOperationMointorSelectEventHandler(object sender, int MonitorLID);

    /// <summary>
    /// スナップショットモード
    /// </summary>
    public enum SnapShotModeVal : int
    {
        Original = 0,
        FullWorked = 1,
        Mode2 = 2,
        Mode3 = 3,
        Mode4 = 4,
        Mode5 = 5,
        Mode6 = 6,
        Mode7 = 7,
        Mode8 = 8,
    }

    /// <summary>
    /// 表示の開き方
    /// </summary>
    public enum openmode : int
    {
        MonCamOpen = 0,
        MonitorOpen = 1,
        CameraOpen = 2,
        AreaOpen = 3,
    }

    /// <summary>
    /// 機器の種類
    /// </summary>
    internal enum unitList : int
    {
        HOME_UNIT = 0,
        SATELLITE_UNIT = 1,
    }
}
