using CALRIVEX.monitor;
using Xunit;

namespace CALRIVEX.Tests.Monitor
{
    /// <summary>Screen division and pattern of a monitor window (CGI SCREEN/PATTERN, MonDivNotice, split, maximise).</summary>
    public class MonitorLayoutTests
    {
        [Fact]
        public void DivisionIdsMapToDivisionsAndUnknownIdsKeepTheCurrentOne()
        {
            Assert.Equal(DIV.DIV_4, ClsMonitorLayout.ToDiv(4, DIV.DIV_1));
            Assert.Equal(DIV.DIV_16, ClsMonitorLayout.ToDiv(16, DIV.DIV_1));
            Assert.Equal(DIV.DIV_9, ClsMonitorLayout.ToDiv(3, DIV.DIV_9));
            Assert.Equal(DIV.DIV_9, ClsMonitorLayout.ToDiv(0, DIV.DIV_9));
            Assert.Equal(DIV.DIV_4, ClsMonitorLayout.ToDiv(65536 + 9, DIV.DIV_4));
        }

        [Fact]
        public void PatternShowsItsBlockOfTilesAndTheLastBlockEndsAtTheLastTile()
        {
            Assert.Equal(new[] { 4, 5, 6, 7 }, ClsMonitorLayout.ShownViews(DIV.DIV_4, 2));
            Assert.Equal(new[] { 15 }, ClsMonitorLayout.ShownViews(DIV.DIV_1, 16));
            Assert.Equal(new[] { 7, 8, 9, 10, 11, 12, 13, 14, 15 }, ClsMonitorLayout.ShownViews(DIV.DIV_9, 2));
            Assert.Equal(16, ClsMonitorLayout.ShownViews(DIV.DIV_16, 1).Length);
            Assert.Null(ClsMonitorLayout.ShownViews(DIV.DIV_4, 0));
            Assert.Null(ClsMonitorLayout.ShownViews(DIV.DIV_4, 5));
            Assert.Null(ClsMonitorLayout.ShownViews(DIV.DIV_16, 2));
        }

        [Fact]
        public void ChangingTheDivisionKeepsTheFirstTileShown()
        {
            Assert.Equal(5, ClsMonitorLayout.PatternOf(DIV.DIV_1, 4));
            Assert.Equal(2, ClsMonitorLayout.PatternOf(DIV.DIV_4, 7));
            Assert.Equal(2, ClsMonitorLayout.PatternOf(DIV.DIV_9, 9));
            Assert.Equal(1, ClsMonitorLayout.PatternOf(DIV.DIV_16, 12));
            for (int view = 0; view < 16; view++)
            {
                foreach (DIV div in new[] { DIV.DIV_1, DIV.DIV_4, DIV.DIV_9, DIV.DIV_16 })
                {
                    Assert.Contains(view, ClsMonitorLayout.ShownViews(div, ClsMonitorLayout.PatternOf(div, view)));
                }
            }
        }

        [Fact]
        public void DivisionsAreSquareGridsIndexedForTheirSettings()
        {
            Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { ClsMonitorLayout.Columns(DIV.DIV_1), ClsMonitorLayout.Columns(DIV.DIV_4), ClsMonitorLayout.Columns(DIV.DIV_9), ClsMonitorLayout.Columns(DIV.DIV_16) });
            Assert.Equal(new[] { 0, 1, 2, 3 }, new[] { ClsMonitorLayout.DivIndex(DIV.DIV_1), ClsMonitorLayout.DivIndex(DIV.DIV_4), ClsMonitorLayout.DivIndex(DIV.DIV_9), ClsMonitorLayout.DivIndex(DIV.DIV_16) });
        }
    }
}
