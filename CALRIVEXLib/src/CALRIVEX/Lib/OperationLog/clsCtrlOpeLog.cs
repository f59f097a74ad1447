/*
 * Each nested static class stands for one screen and forwards its Write to clsOpeLog.Write. It
 * passes a fixed screen name, the enum member's name as the operation, the camera ID's decimal
 * text as the target and an empty detail. The enums carry no numeric meaning here; only member
 * names reach the file.
 */
namespace CALRIVEX.Lib.OperationLog
{
    /// <summary>
    /// Operation log of the control program: the camera tree and the camera control panel write
    /// one line per operation, with the camera ID as target. The program sets the five fields
    /// (Init) and the folder (SetOpeLogFolderPath) as it does for the monitors.
    /// </summary>
    public class clsCtrlOpeLog : clsOpeLog
    {
        public static class CamTree
        {
            public static class CamPanel
            {
                public enum OpeType
                {
                    OpenWindow,
                    OpenPage,
                }

                /// <summary>
                /// The flag is written as 1 when true and 0 when false; a camera ID of 7 becomes
                /// the target text 7, and a negative ID keeps its minus sign.
                /// </summary>
                public static void Write(OpeType type, int camId, bool flag)
                {
                    clsOpeLog.Write("CamTree.CamPanel", type.ToString(), camId.ToString(), flag, "");
                }
            }
        }

        public static class CamCtl
        {
            public static class CamCtlPanel
            {
                /// <summary>
                /// ToString writes each member name verbatim into the operation column, so renaming
                /// or respelling a member changes the logged text.
                /// </summary>
                public enum OpeType
                {
                    MozicPanelOperate,
                    OPE_Camera_Zoom,
                    OPE_Camera_FocusPulse,
                    OPE_Camera_BrightnessPulse,
                    OPE_Camera_Aux1On,
                    OPE_Camera_Aux1Off,
                    OPE_Camera_Aux2On,
                    OPE_Camera_Aux2Off,
                    OPE_Camera_Aux3On,
                    OPE_Camera_Aux3Off,
                    OPE_Camera_AutoPanStart,
                    OPE_Camera_AutoTiltStart,
                    OPE_Camera_AutoZoomStart,
                    OPE_Camera_AutoFocusStart,
                    OPE_Camera_AutoIrisStart,
                    OPE_Camera_AutoShutterStart,
                    OPE_Camera_AutioSuperStart,
                    OPE_Camera_PatrolStart,
                    OPE_Camera_PresetSetZero,
                    OPE_Camera_PresetEntry,
                    OPE_Camera_PresetDelete,
                    OPE_Camera_WiperOn,
                    OPE_Camera_DefrosterOn,
                    OPE_Camera_BWOn,
                    OPE_Camera_SubCam1,
                    OPE_Camera_SubCam2,
                    OPE_Camera_FogCompOn,
                    OPE_Camera_FogCompOff,
                    OPE_Camera_FogCompReset,
                    OPE_Camera_FogCompLevelChange,
                    OPE_Camera_BFAuto,
                    OPE_Camera_BFSelect,
                    OPE_Camera_BFReset,
                    OPE_Camera_Dynamic_On,
                }

                public static void Write(OpeType type, int camId, bool flag)
                {
                    // For example Write(OpeType.OPE_Camera_Zoom, 12, true) produces the fields
                    // CamCtl.CamCtlPanel, OPE_Camera_Zoom, 12, 1 and an empty detail, after the
                    // time and the five Init fields.
                    clsOpeLog.Write("CamCtl.CamCtlPanel", type.ToString(), camId.ToString(), flag, "");
                }
            }
        }
    }
}
