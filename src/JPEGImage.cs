using System.Collections.Generic;
using System.Drawing;
using DICOMViewerDAL;

namespace DICOMViewLibrary
{
    /// <summary>
    /// A picture file (JPEG) of the image list, read through System.Drawing. The window, LUT,
    /// property and presentation-state members of IBaseImage are fixed values or do nothing here.
    /// </summary>
    public class JPEGImage : IBaseImage
    {
        /// <summary>
        /// Aquired after Load
        /// </summary>
        private Bitmap _Picture = null;
        private string _ImgPath = "";
        private int _Width;
        private int _Height;

        /// <summary>
        /// Width of the picture
        /// </summary>
        public int Width
        {
            get
            {
                return _Width;
            }
            set
            {
            }
        }
        /// <summary>
        /// Height of the picture
        /// </summary>
        public int Height
        {
            get
            {
                return _Height;
            }
            set
            {
            }
        }
        public bool IsLUT
        {
            get
            {
                return false;
            }
            set
            {
            }
        }
        public List<DICOMPresentationModule> DICOMPresentationModules { get; }

        /// <summary>
        /// Loads the picture from file. A file that is not a picture throws.
        /// </summary>
        public void LoadFile(string imgPath, string SOPInstanceUID, List<DICOMPresentationModule> resModule)
        {
            _ImgPath = imgPath;
            // The picture is copied so the file is not kept open.
            using (Image picture = Image.FromFile(imgPath))
            {
                _Picture = new Bitmap(picture);
            }
            _Width = _Picture.Width;
            _Height = _Picture.Height;
        }

        public bool IsGSPSSelected()
        {
            return false;
        }

        public string GetGSPSFilePath()
        {
            return _ImgPath;
        }

        public void InitImage()
        {
            _Picture = null;
        }

        public bool IsImageLoaded()
        {
            return _Picture != null;
        }

        /// <summary>
        /// A picture has one frame, so every frame number gives the same bitmap
        /// </summary>
        public Bitmap GetFrameBitmap(int FrameNum)
        {
            return _Picture;
        }

        public void SetWindow(double WC, double WW)
        {
        }

        public void GetWindow(out double wc, out double ww)
        {
            wc = 0;
            ww = 0;
        }

        public void CleanMemory()
        {
            if (_Picture != null)
            {
                _Picture.Dispose();
                _Picture = null;
            }
        }

        public bool SetProperty(string PropertyName, string PropertyValue)
        {
            return false;
        }

        public string GetProperty(string PropertyName)
        {
            return "";
        }

        public string[] GetLUTS()
        {
            return null;
        }

        public void SelectLUT(int LUTIndex)
        {
        }
    }
}
