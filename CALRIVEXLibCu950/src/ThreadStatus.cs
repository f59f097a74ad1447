namespace CALRIVEX.Lib.Cu950
{
    /// <summary>
    /// Enum values are implicit: Outside is 0 and Inside is 1, so reordering the members changes
    /// them.
    /// </summary>
    public enum ThreadStatus
    {
        /// <summary>
        /// 別スレッドに依存しないスレッド
        /// </summary>
        Outside,

        /// <summary>
        /// 別スレッドに依存したスレッド
        /// </summary>
        Inside,
    }
}
