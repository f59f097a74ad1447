// Stand-in for the face detection and tracking engine; the vendor engine cannot be had.
using System;
using System.Drawing;

namespace Lib_FaceTracking
{
    /// <summary>A picture handed to or returned by the engine.</summary>
    public class CMCTImageContainerAsm : IDisposable
    {
        private int _width;
        private int _height;
        private Image _image;

        public int GetWidth()
        {
            return _width;
        }

        public int GetHeight()
        {
            return _height;
        }

        /// <summary>The picture, or null when the engine gave none.</summary>
        public Image GetData()
        {
            return _image;
        }

        public void Dispose()
        {
            if (_image != null) _image.Dispose();
            _image = null;
        }

        internal void SetSize(int width, int height)
        {
            _width = width;
            _height = height;
        }
    }
}
