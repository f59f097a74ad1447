namespace CALRIVEX.monitor
{
    /// <summary>Detection areas of an AVMD request.</summary>
    public delegate void MyAVMDInfoHandler(object sender, clsAVMDInfo avmdInfo);
}
