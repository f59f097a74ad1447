namespace CALRIVEX.monitor.InformationBar
{
    /// <summary>Texts shown on a tile's image (OSD) through TitleOperation; ids 1-3 are the text info, screen ID and camera title.</summary>
    public class ClsInfoBar
    {
        public enum IttDispType { VE = 4 }
    }
}
