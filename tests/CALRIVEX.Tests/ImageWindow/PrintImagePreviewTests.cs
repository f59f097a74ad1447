/*
 * Checks where the print preview control places the date, the title and the image on a printed
 * page. PrintPage fetches the control's private PrintDocument by reflection and calls its
 * OnPrintPage directly with a white 850 x 1100 bitmap as the page, so no print job runs. HasInk
 * and single-pixel colour checks then test fixed regions of that bitmap. The page is laid out
 * twice, before and after hiding the date row, to show the image moving up one row.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Printing;
using System.Reflection;
using CALRIVEX.monitor.ImageWindow;
using Xunit;

namespace CALRIVEX.Tests.ImageWindow
{
    public class PrintImagePreviewTests
    {
        private const BindingFlags Instance = BindingFlags.NonPublic | BindingFlags.Instance;
        private const BindingFlags Static = BindingFlags.NonPublic | BindingFlags.Static;

        [Fact]
        public void PageHoldsDateTitleAndImageAndHiddenRowsMoveTheImageUp()
        {
            // A solid red image means any pixel sampled inside the image area must equal Red
            // exactly.
            Bitmap image = new Bitmap(400, 300);
            using (Graphics g = Graphics.FromImage(image))
            {
                g.Clear(Color.Red);
            }
            PrintImagePreviewUC uc = new PrintImagePreviewUC();
            uc.Preview(image, "2024/01/02 03:04:05", "Camera 1");

            // Frame at 10, rows of 50 (date) and 50 (title), image from (20, 120), 810 wide.
            using (Bitmap page = PrintPage(uc))
            {
                Assert.True(HasInk(page, 265, 15, 835, 55), "date");
                Assert.True(HasInk(page, 265, 65, 835, 105), "title");
                Assert.True(HasInk(page, 15, 15, 255, 55), "date caption");
                // (25, 125) sits just inside the image's top-left corner at (20, 120), and (825,
                // 720) sits near its bottom-right corner.
                Assert.Equal(Color.Red.ToArgb(), page.GetPixel(25, 125).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), page.GetPixel(825, 720).ToArgb());
                // The white pixel at y 740 together with red at y 720 fits a 400 x 300 image
                // scaled to 810 wide with its ratio kept: about 607 high, ending near y 727.
                Assert.Equal(Color.White.ToArgb(), page.GetPixel(425, 740).ToArgb());
            }

            uc.ShowDateTimeItem = false;
            using (Bitmap page = PrintPage(uc))
            {
                // With the date row hidden, everything moves up one 50-pixel row, so the image
                // starts at (20, 70) and (25, 75) falls inside it.
                Assert.Equal(Color.Red.ToArgb(), page.GetPixel(25, 75).ToArgb());
                Assert.True(HasInk(page, 265, 15, 835, 55), "title in the first row");
            }
        }

        /// <summary>Lays out the preview document's page on an 850 x 1100 bitmap (a letter page).</summary>
        private static Bitmap PrintPage(PrintImagePreviewUC uc)
        {
            PrintDocument doc = (PrintDocument)typeof(PrintImagePreviewUC).GetField("previewDocument", Instance).GetValue(uc);
            Bitmap page = new Bitmap(850, 1100);
            // Page settings need an installed printer; under Mono without one, a name is entered
            // in Mono's printer table for the time of the call.
            Type unix = typeof(PageSettings).Assembly.GetType("System.Drawing.Printing.PrintingServicesUnix");
            // The printer table and the cups flag are read before any change so that the finally
            // block can put them back. When the Unix printing type is absent, both stay null and
            // the page settings are used as they are.
            Hashtable printers = unix == null ? null : (Hashtable)unix.GetField("installed_printers", Static).GetValue(null);
            object cups = unix == null ? null : unix.GetField("cups_installed", Static).GetValue(null);
            try
            {
                PageSettings settings = new PageSettings();
                if (printers != null)
                {
                    unix.GetField("cups_installed", Static).SetValue(null, true);
                    printers["CALRIVEX.Tests"] = "CALRIVEX.Tests";
                    typeof(PrinterSettings).GetField("printer_name", Instance).SetValue(settings.PrinterSettings, "CALRIVEX.Tests");
                    typeof(PageSettings).GetField("printableArea", Instance).SetValue(settings, new RectangleF(0, 0, 850, 1100));
                }
                settings.Landscape = false;
                using (Graphics g = Graphics.FromImage(page))
                {
                    g.Clear(Color.White);
                    // Both the margin bounds and the page bounds cover the whole bitmap.
                    PrintPageEventArgs args = new PrintPageEventArgs(g, new Rectangle(0, 0, 850, 1100), new Rectangle(0, 0, 850, 1100), settings);
                    typeof(PrintDocument).GetMethod("OnPrintPage", Instance).Invoke(doc, new object[] { args });
                }
            }
            finally
            {
                // Restoring in finally keeps the fake printer and the forced flag from leaking
                // into other tests, even if a layout handler throws.
                if (printers != null)
                {
                    printers.Remove("CALRIVEX.Tests");
                    unix.GetField("cups_installed", Static).SetValue(null, cups);
                }
            }
            return page;
        }

        private static bool HasInk(Bitmap page, int left, int top, int right, int bottom)
        {
            for (int y = top; y <= bottom; y++)
            {
                for (int x = left; x <= right; x++)
                {
                    // Ink means brightness below 0.5. A white background is 1.0, and pure red
                    // (255, 0, 0) is exactly 0.5, so the red image is not counted as ink and only
                    // darker drawing such as text is.
                    if (page.GetPixel(x, y).GetBrightness() < 0.5f)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
