namespace CALRIVEX.Lib.RemoteTransObject
{
    /// <summary>
    /// Display patterns of a monitor window: which channel a single view shows (CH01 = "1B" ...
    /// CH15 = "1P"; 0 is "1A") and which quarter of a four-way view is shown ("4B" to "4D"; 0 is "4A").
    /// </summary>
    public class MonPanel
    {
        public enum View1pnCmd : short
        {
            CH01 = 1, CH02, CH03, CH04, CH05, CH06, CH07, CH08, CH09, CH10, CH11, CH12, CH13, CH14, CH15,
        }

        public enum View4pnCmd : short
        {
            Second = 1,
            Third = 2,
            Fourth = 3,
        }
    }
}
