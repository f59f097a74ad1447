namespace CALRIVEX.control.GUI.CPanel
{
    /// <summary>
    /// A camera of the panel's camera list: the text "UUCCCCC title" (Content), the logical ID
    /// (Tag) and the connection of the device it is recorded on. Read on the preset worker threads.
    /// </summary>
    public class CamListItem
    {
        public object Content { get; set; }
        public object Tag { get; set; }
        public string IPA { get; set; }
        public string Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Chnl { get; set; }
        public int DeviceType { get; set; }
        public int UnitID { get; set; }
        public int CameraNo { get; set; }
    }
}
