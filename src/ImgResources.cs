using System.Drawing;
using System.IO;
using System.Reflection;

namespace DICOMViewLibrary
{
    /// <summary>
    /// The pictures and cursors embedded in the library (files under Resources). Each picture
    /// property returns a new bitmap, so callers may draw into what they get.
    /// </summary>
    public static class ImgResources
    {
        public static byte[] CursorContrast
        {
            get
            {
                using (Stream stream = GetStream("CursorContrast.cur"))
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    stream.CopyTo(memoryStream);
                    return memoryStream.ToArray();
                }
            }
        }

        public static Bitmap ECGLogo
        {
            get { return GetBitmap("ECGLogo.png"); }
        }

        public static Bitmap PDFLogo
        {
            get { return GetBitmap("PDFLogo.png"); }
        }

        public static Bitmap PDFLarge
        {
            get { return GetBitmap("PDFLarge.png"); }
        }

        public static Bitmap VideoLogo
        {
            get { return GetBitmap("VideoLogo.png"); }
        }

        public static Bitmap SRLogo
        {
            get { return GetBitmap("SRLogo.png"); }
        }

        public static Bitmap GSPSLogo
        {
            get { return GetBitmap("GSPSLogo.png"); }
        }

        public static Bitmap no_image
        {
            get { return GetBitmap("no_image.png"); }
        }

        public static Bitmap no_image_small
        {
            get { return GetBitmap("no_image_small.png"); }
        }

        private static Stream GetStream(string FileName)
        {
            return Assembly.GetExecutingAssembly().GetManifestResourceStream("DICOMViewLibrary.Resources." + FileName);
        }

        /// <summary>
        /// Copies the picture, so the bitmap does not depend on the resource stream
        /// </summary>
        private static Bitmap GetBitmap(string FileName)
        {
            using (Stream stream = GetStream(FileName))
            using (Bitmap picture = new Bitmap(stream))
            {
                return new Bitmap(picture);
            }
        }
    }
}
