namespace CALRIVEX.Lib.OperationLog
{
    /// <summary>
    /// Operation log of the monitor program. The controlling process passes the five fields
    /// (Init) and the folder (SetOpeLogFolderPath); each popup-menu action writes one line.
    /// </summary>
    public class clsMonOpeLog : clsOpeLog
    {
        public static class Mon
        {
            public static class Menu
            {
                public enum OpeType
                {
                    fd_type_equalize,
                    fd_type_quad,
                    fd_type_1,
                    fd_type_2,
                    fd_stream_1,
                    fd_stream_2,
                    fd_audio_send_on,
                    fd_audio_send_out,
                    fd_zoom,
                    fd_display,
                    fd_display_cancel,
                    fd_operation_entire,
                    fd_operation_close,
                    fd_operation_playback_controller,
                }

                public static void Write(OpeType type, bool flag, string detail = "")
                {
                    clsOpeLog.Write("Mon.Menu", type.ToString(), "", flag, detail);
                }
            }
        }
    }
}
