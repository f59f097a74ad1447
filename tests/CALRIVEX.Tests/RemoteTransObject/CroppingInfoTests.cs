/*
 * Checks the text forms of crop rectangles and the default rectangles CroppingInfoInitialize
 * derives from a 1920x1080 frame. The six-number string is x, y, width, height, base width, base
 * height, and the layout string names cells.
 */
using CALRIVEX.Lib.RemoteTransObject;
using Xunit;

namespace CALRIVEX.Tests.RemoteTransObject
{
    public class CroppingInfoTests
    {
        [Fact]
        public void RectangleAndLayoutStringsRoundTrip()
        {
            var info = new ClsCroppingBaseInfo();
            info.SetString("250,0,300,100,1800,1800");
            Assert.Equal("250,0,300,100,1800,1800", info.GetString());
            Assert.Equal("C0,F0", info.GetLayoutString());
            // A bad field keeps its value.
            info.SetString("10,x,30");
            Assert.Equal("10,0,30,100,1800,1800", info.GetString());

            // The layout string snaps outward to whole cells of the new base size; a bad cell
            // falls back to the first.
            var cell = new ClsCroppingBaseInfo();
            cell.SetLayoutString("C0,F0", 1800, 1800);
            // The span 250..550 from the first string widens to the whole cells 200..600, so width
            // 300 becomes 400.
            Assert.Equal("200,0,400,100,1800,1800", cell.GetString());
            cell.SetLayoutString("Z", 1800, 900);
            Assert.Equal("0,0,100,50,1800,900", cell.GetString());
        }

        [Fact]
        public void InitializeGivesThirdsLayoutsAndCentredCrops()
        {
            var info = new ClsCroppingInfo();
            info.CroppingInfoInitialize(1920, 1080);

            Assert.Equal("0,0,1280,720,1920,1080", info.Layout5A_ID0.GetString());
            Assert.Equal("1280,0,640,360,1920,1080", info.Layout5A_ID1.GetString());
            // The crops are 400x225. 760 = (1920-400)/2 and 427 = (1080-225)/2 rounded down, so
            // ID3 is centred in the frame. 280 and 157 are the same arithmetic over 960x540.
            Assert.Equal("280,157,400,225,1920,1080", info.Crop5A_ID1.GetString());
            Assert.Equal("760,427,400,225,1920,1080", info.Crop5A_ID3.GetString());
            Assert.Equal("640,0,1280,1080,1920,1080", info.Layout1_ID1.GetString());
            Assert.Null(info.Crop1_ID2);
        }
    }
}
