/*
 * Holds an area, monitor and camera ID with an image, where -1 marks an unset ID; CleanUp returns
 * the object to that state and disposes the image.
 */
namespace CALRIVEX.control.GUI.LPanel
{
    using System.Drawing;

    public class MonitorControlPostedDragDropImage
    {
        public int Area = -1;
        public int CamID = -1;
        public int MonID = -1;
        public System.Drawing.Image Img = null;
        public MonitorControlPostedDragDropImage()
        {
            this.Area = -1;
            this.MonID = -1;
            this.CamID = -1;
            this.Img = null;
        }
        public void CleanUp()
        {
            this.Area = -1;
            this.MonID = -1;
            this.CamID = -1;
            if (this.Img != null)
            {
                // The field is cleared before Dispose, so the object does not keep a reference to
                // a disposed image.
                System.Drawing.Image img = this.Img;
                this.Img = null;
                img.Dispose();
                img = null;
            }
        }
    }
}
