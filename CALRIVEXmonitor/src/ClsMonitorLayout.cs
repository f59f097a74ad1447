using System;

namespace CALRIVEX.monitor
{
    /// <summary>
    /// Which tiles a division and pattern show, and where. The tiles of a division are shown as
    /// a square grid; pattern p of division n shows the n tiles from view (p - 1) * n on, the last
    /// pattern ending at the last view (pattern 2 of DIV_9 shows views 7 to 15).
    /// </summary>
    public static class ClsMonitorLayout
    {
        /// <summary>Tiles of a monitor window.</summary>
        public const int ViewCount = 16;

        /// <summary>The division with the given ID, or current when the ID names none.</summary>
        public static DIV ToDiv(int divId, DIV current)
        {
            return Enum.IsDefined(typeof(DIV), (short)divId) && divId == (short)divId ? (DIV)divId : current;
        }

        /// <summary>Tiles in a row (and rows) of the division.</summary>
        public static int Columns(DIV div)
        {
            return (int)Math.Round(Math.Sqrt((int)div));
        }

        /// <summary>Index 0-3 of the division in the per-division settings (DIV1, DIV4, DIV9, DIV16).</summary>
        public static int DivIndex(DIV div)
        {
            return Columns(div) - 1;
        }

        /// <summary>Number of patterns of the division (16 for DIV_1, 1 for DIV_16).</summary>
        public static int PatternCount(DIV div)
        {
            return (ViewCount + (int)div - 1) / (int)div;
        }

        /// <summary>The views the pattern shows, in tile order; null for a pattern out of range.</summary>
        public static int[] ShownViews(DIV div, int pattern)
        {
            if (pattern < 1 || pattern > PatternCount(div))
            {
                return null;
            }
            int count = (int)div;
            int first = Math.Min((pattern - 1) * count, ViewCount - count);
            int[] views = new int[count];
            for (int i = 0; i < count; i++)
            {
                views[i] = first + i;
            }
            return views;
        }

        /// <summary>The pattern of the division that shows the view.</summary>
        public static int PatternOf(DIV div, int viewNum)
        {
            return Math.Min(viewNum / (int)div + 1, PatternCount(div));
        }
    }
}
