/*
 * Renders one printable page that holds an image under an optional two-row header: one row shows a
 * labelled date-time string and the other a labelled title. The same page is used for the
 * on-screen preview and for the printer. Preview stores the image and texts in fields and
 * invalidates the preview control, which then asks previewDocument for a page. Print shows the
 * print dialog and prints printDocument. Both documents' PrintPage handlers call MakePrintImage,
 * so the preview and the paper layouts match. The public Show flags are read at draw time, so set
 * them before calling Preview or Print.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace CALRIVEX.monitor.ImageWindow
{
    /// <summary>
    /// PrintImagePreviewUC.cs - 列印影像預覽
    /// </summary>
    public partial class PrintImagePreviewUC : UserControl
    {
        #region Private Variables
        /// <summary>
        /// Filled by Preview and read by MakePrintImage on every page render; _img stays null until
        /// a non-null image is passed, and until then no image is drawn.
        /// </summary>
        private string _title = string.Empty;
        private Image _img = null;
        private string _datetime = null;
        #endregion

        #region Public Variables
        /// <summary>
        /// Read on each render; false collapses that header row to zero height and skips its text,
        /// which moves the image up.
        /// </summary>
        public bool ShowDateTimeItem = true;
        public bool ShowTitleItem = true;
        #endregion

        public PrintImagePreviewUC()
        {
            InitializeComponent();

            // AutoZoom scales the preview page to fit the control at any size, overriding the
            // designer's fixed zoom.
            printPreviewControl.AutoZoom = true;
            // StandardPrintController prints without the status dialog that the default controller
            // shows.
            printDocument.PrintController = new StandardPrintController();
        }

        /// <summary>
        /// 列印預覽
        /// </summary>
        /// <param name="img">預覽影像</param>
        /// <param name="dt">影像時間</param>
        public void Preview(Image img, string dt, string title)
        {
            // A null image is ignored, and the previous image, date and title stay unchanged.
            if (img == null) return;

            _img = img;
            _datetime = dt;
            _title = title;

            // Makes the preview control rebuild its pages, which raises previewDocument's
            // PrintPage and redraws with the new fields.
            printPreviewControl.InvalidatePreview();
        }

        /// <summary>
        /// 列印
        /// </summary>
        public void Print()
        {
            // The dialog is bound to printDocument, so the settings the user picks are the ones
            // used for printing.
            if (printDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // Printing happens only when the chosen printer settings are valid; failures
                    // are written to the trace output rather than shown.
                    if (printDocument.PrinterSettings.IsValid)
                        printDialog.Document.Print();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(ex.ToString());
                }
            }
        }

        #region Event
        private void previewDocument_PrintPage(object sender, PrintPageEventArgs e)
        {
            MakePrintImage(e);
        }

        private void printDocument_PrintPage(object sender, PrintPageEventArgs e)
        {
            MakePrintImage(e);
        }
        #endregion

        #region Private Method
        /// <summary>
        /// Draws onto e.Graphics an outer border inset from the printable area, the header boxes,
        /// the header text, and then the image scaled to fit below the header; any exception is
        /// traced, and whatever was already drawn stays on the page.
        /// </summary>
        private void MakePrintImage(PrintPageEventArgs e)
        {
            try
            {
                //設定列印畫面規格
                float borderInterval = 10;
                float imgInterval = 10;
                float txtLeftMargin = 10;
                float rowDateTimeHeight = 50;
                float rowTitleHeight = 50;
                float rowHeight = 0;

                float columnDivision = 250;

                int borderWidth = 1;

                if (!ShowDateTimeItem)
                {
                    rowDateTimeHeight = 0;
                }

                if (!ShowTitleItem)
                {
                    rowTitleHeight = 0;
                }

                // A copy of the control's font is used for all header text.
                Font font = (Font)this.Font.Clone();
                StringFormat centerFormat = new StringFormat();
                centerFormat.LineAlignment = StringAlignment.Center;
                Pen borderPen = new Pen(Color.Black, borderWidth);

                RectangleF pageSetupArea = e.PageSettings.PrintableArea;

                // In landscape, the printable area's width and height are exchanged while X and Y
                // stay as given.
                if (e.PageSettings.Landscape)
                {
                    pageSetupArea.X = e.PageSettings.PrintableArea.X;
                    pageSetupArea.Y = e.PageSettings.PrintableArea.Y;
                    pageSetupArea.Width = e.PageSettings.PrintableArea.Height;
                    pageSetupArea.Height = e.PageSettings.PrintableArea.Width;
                }
                // Total header height: 100 with both rows shown, 50 with one, 0 with none; the
                // image area starts below it.
                rowHeight = rowDateTimeHeight + rowTitleHeight;

                RectangleF borderSetupArea = new RectangleF(
                    pageSetupArea.X + borderInterval,
                    pageSetupArea.Y + borderInterval,
                    pageSetupArea.Width - borderInterval * 2,
                    pageSetupArea.Height - borderInterval * 2);

                e.Graphics.DrawRectangle(borderPen,
                    borderSetupArea.X,
                    borderSetupArea.Y,
                    borderSetupArea.Width,
                    borderSetupArea.Height);

                // Box around the date row, then a box enclosing both rows; when a row is hidden
                // its height is 0, so its box draws as a line.
                e.Graphics.DrawRectangle(borderPen,
                    borderSetupArea.X,
                    borderSetupArea.Y,
                    borderSetupArea.Width,
                    rowDateTimeHeight);

                e.Graphics.DrawRectangle(borderPen,
                    borderSetupArea.X,
                    borderSetupArea.Y,
                    borderSetupArea.Width,
                    rowDateTimeHeight + rowTitleHeight);

                if (ShowDateTimeItem)
                {
                    // The left cell holds the resource label, from txtLeftMargin to columnDivision
                    // (250); the right cell holds the value, from columnDivision to txtLeftMargin
                    // short of the border.
                    RectangleF dateTimeTitleSetupArea = new RectangleF(
                        borderSetupArea.X + txtLeftMargin,
                        borderSetupArea.Y,
                        columnDivision - txtLeftMargin,
                        rowDateTimeHeight);

                    RectangleF dateTimeSetupArea = new RectangleF(
                        borderSetupArea.X + columnDivision,
                        borderSetupArea.Y,
                        borderSetupArea.Width - columnDivision - txtLeftMargin,
                        rowDateTimeHeight);

                    e.Graphics.DrawString(CALRIVEX.monitor.ImageWindow.Properties.Resources.msg2118
                        , font, Brushes.Black, dateTimeTitleSetupArea, centerFormat);

                    e.Graphics.DrawString(_datetime,
                        font, Brushes.Black, dateTimeSetupArea, centerFormat);
                }

                if (ShowTitleItem)
                {
                    RectangleF titleSetupArea = new RectangleF(
                        borderSetupArea.X + txtLeftMargin,
                        borderSetupArea.Y + rowDateTimeHeight,
                        columnDivision - txtLeftMargin,
                        rowTitleHeight);

                    RectangleF contentSetupArea = new RectangleF(
                        borderSetupArea.X + columnDivision,
                        borderSetupArea.Y + rowDateTimeHeight,
                        borderSetupArea.Width - columnDivision - txtLeftMargin,
                        rowTitleHeight);

                    e.Graphics.DrawString(CALRIVEX.monitor.ImageWindow.Properties.Resources.msg2119,
                        font, Brushes.Black, titleSetupArea, centerFormat);

                    e.Graphics.DrawString(_title,
                        font, Brushes.Black, contentSetupArea, centerFormat);
                }

                if (_img != null)
                {
                    // Image area, inset by a further imgInterval on every side from the border and
                    // placed below the header.
                    RectangleF imgSetupArea = new RectangleF(
                        pageSetupArea.X + borderInterval + imgInterval,
                        pageSetupArea.Y + borderInterval + rowHeight + imgInterval,
                        pageSetupArea.Width - borderInterval * 2 - imgInterval * 2,
                        pageSetupArea.Height - borderInterval * 2 - rowHeight - imgInterval * 2);

                    float imgWidth = _img.Size.Width;
                    float imgHeight = _img.Size.Height;

                    try
                    {
                        // Scales the image to fit the area while keeping its aspect ratio: the
                        // image fills the area's width when its width/height ratio is wider than
                        // the area's, otherwise its height. For example, with an 800x600 area and
                        // a 400x100 image, 1333 < 4000, so the width is 800 and the height is
                        // 800*100/400 = 200. Ratios are compared multiplied by 1000, and the image
                        // side of each comparison uses integer arithmetic.
                        if (imgSetupArea.Width > imgSetupArea.Height)
                        {
                            if (_img.Size.Width > _img.Size.Height)
                            {
                                if ((1000f * imgSetupArea.Width / imgSetupArea.Height) < (1000 * _img.Size.Width / _img.Size.Height))
                                {
                                    imgWidth = imgSetupArea.Width;
                                    imgHeight = imgWidth * _img.Size.Height / _img.Size.Width;
                                }
                                else
                                {
                                    imgHeight = imgSetupArea.Height;
                                    imgWidth = imgHeight * _img.Size.Width / _img.Size.Height;
                                }
                            }
                            else
                            {
                                // Wide area with a square or tall image: the image is limited by
                                // height.
                                imgHeight = imgSetupArea.Height;
                                imgWidth = imgHeight * _img.Size.Width / _img.Size.Height;
                            }
                        }
                        else
                        {
                            // Tall or square area with a square or wide image: the image is
                            // limited by width.
                            if (_img.Size.Width >= _img.Size.Height)
                            {
                                imgWidth = imgSetupArea.Width;
                                imgHeight = imgWidth * _img.Size.Height / _img.Size.Width;
                            }
                            else
                            {
                                // Tall image in a tall area: height-limited when the image is
                                // relatively taller than the area, otherwise width-limited.
                                if ((1000f * imgSetupArea.Height / imgSetupArea.Width) < (1000 * _img.Size.Height / _img.Size.Width))
                                {
                                    imgHeight = imgSetupArea.Height;
                                    imgWidth = imgHeight * _img.Size.Width / _img.Size.Height;
                                }
                                else
                                {
                                    imgWidth = imgSetupArea.Width;
                                    imgHeight = imgWidth * _img.Size.Height / _img.Size.Width;
                                }
                            }
                        }

                        // Drawn from the area's top-left corner, so any unused space lies to the
                        // right or below.
                        e.Graphics.DrawImage(_img, imgSetupArea.X, imgSetupArea.Y, imgWidth, imgHeight);
                    }
                    catch (DivideByZeroException)
                    {
                        // An image side of zero that reaches an integer ratio comparison throws
                        // DivideByZeroException; the image is then stretched over the whole
                        // printable area.
                        if (_img != null)
                        {
                            RectangleF area = e.PageSettings.PrintableArea;
                            e.Graphics.DrawImage(_img, area);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.ToString());
            }
        }
        #endregion
    }
}
