namespace CALRIVEX.Lib.Common
{
    /// <summary>
    /// Icon shown by msgDialog.
    /// </summary>
    public enum iconSelect
    {
        Notice_Q,
    }
}
