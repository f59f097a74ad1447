namespace CALRIVEX.monitor
{
    /// <summary>AVMD request: the view and the five detection areas ("TRUE" when detected).</summary>
    public class clsAVMDInfo
    {
        public int chnl;
        public string[] det = { "", "", "", "", "" };
    }
}
