using System;
using System.Globalization;

namespace DICOMViewerDAL
{
    /// <summary>
    /// One file of the image list, as the viewer describes it
    /// </summary>
    public class ImageFile
    {
        public string FilePath { get; set; } = string.Empty;
        public string SOPInstanceUID { get; set; } = string.Empty;
        public int NumberOfFrames { get; set; }
        /// <summary>
        /// Cine frame rate expressed in frames per second
        /// </summary>
        public int FrameRate { get; set; }
        /// <summary>
        /// The 0-based frame that stands for the file in its thumbnail, if the file names one
        /// </summary>
        public int? RepresentativeFrameNumber { get; set; }
        /// <summary>
        /// Does the image specify MONOCHROME1 or MONOCHROME2?
        /// </summary>
        public bool BlackAndWhite { get; set; }
        public bool IsJPEG { get; set; }
        public bool IsECG { get; set; }
        public bool IsPDF { get; set; }
        public bool IsVideo { get; set; }
        public bool IsSR { get; set; }
        public bool IsGSPS { get; set; }
        public bool IsError { get; set; }
        /// <summary>
        /// The series the file belongs to
        /// </summary>
        public Series ParentInfo { get; set; }

        /// <summary>
        /// Patient directions shown at the sides of the image, empty until parsed
        /// </summary>
        public string ImgOrientXLeft { get; set; } = string.Empty;
        public string ImgOrientXRight { get; set; } = string.Empty;
        public string ImgOrientYUp { get; set; } = string.Empty;
        public string ImgOrientYDown { get; set; } = string.Empty;

        /// <summary>
        /// Sets the patient direction of each image side from Image Orientation (Patient). The row
        /// vector points to the right side and the column vector to the bottom: "1\0\0\0\1\0"
        /// gives R on the left, L on the right, A on top and P at the bottom. A value that is not
        /// six numbers leaves the directions as they are.
        /// </summary>
        /// <param name="ImageOrientation">The six direction cosines, separated by '\'</param>
        public void ParseImageOrientation(string ImageOrientation)
        {
            string[] values = ImageOrientation.Split('\\');
            double[] cosines = new double[6];

            if (values.Length != 6)
                return;

            for (int i = 0; i < 6; i++)
                if (!double.TryParse(values[i], NumberStyles.Float, CultureInfo.InvariantCulture, out cosines[i]))
                    return;

            ImgOrientXRight = GetDirection(cosines[0], cosines[1], cosines[2]);
            ImgOrientXLeft = GetDirection(-cosines[0], -cosines[1], -cosines[2]);
            ImgOrientYDown = GetDirection(cosines[3], cosines[4], cosines[5]);
            ImgOrientYUp = GetDirection(-cosines[3], -cosines[4], -cosines[5]);
        }

        /// <summary>
        /// The patient direction a vector points to, by its largest component. Patient axes run to
        /// the left (x), to the back (y) and to the head (z).
        /// </summary>
        private static string GetDirection(double x, double y, double z)
        {
            if (Math.Abs(x) >= Math.Abs(y) && Math.Abs(x) >= Math.Abs(z))
                return x > 0 ? "L" : "R";
            if (Math.Abs(y) >= Math.Abs(z))
                return y > 0 ? "P" : "A";
            return z > 0 ? "H" : "F";
        }
    }
}
