using CALRIVEX.monitor;
using Xunit;

namespace CALRIVEX.Tests.Monitor
{
    /// <summary>Screen division and pattern of a monitor window (CGI SCREEN/PATTERN, MonDivNotice, split, maximise).</summary>
    public class MonitorLayoutTests
    {
        [Fact]
        public void DivisionAndPatternChooseTheShownTiles()
        {
            // Division IDs map to divisions; an unknown ID keeps the current one.
            Assert.Equal(DIV.DIV_16, ClsMonitorLayout.ToDiv(16, DIV.DIV_1));
            Assert.Equal(DIV.DIV_9, ClsMonitorLayout.ToDiv(3, DIV.DIV_9));
            Assert.Equal(DIV.DIV_4, ClsMonitorLayout.ToDiv(65536 + 9, DIV.DIV_4));

            // A pattern shows its block of tiles, and the last block ends at the last tile.
            Assert.Equal(new[] { 4, 5, 6, 7 }, ClsMonitorLayout.ShownViews(DIV.DIV_4, 2));
            Assert.Equal(new[] { 7, 8, 9, 10, 11, 12, 13, 14, 15 }, ClsMonitorLayout.ShownViews(DIV.DIV_9, 2));
            Assert.Null(ClsMonitorLayout.ShownViews(DIV.DIV_4, 5));

            // Changing the division keeps the first tile shown.
            Assert.Equal(2, ClsMonitorLayout.PatternOf(DIV.DIV_9, 9));
            for (int view = 0; view < 16; view++)
            {
                foreach (DIV div in new[] { DIV.DIV_1, DIV.DIV_4, DIV.DIV_9, DIV.DIV_16 })
                {
                    Assert.Contains(view, ClsMonitorLayout.ShownViews(div, ClsMonitorLayout.PatternOf(div, view)));
                }
            }
        }
    }
}
