using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using DICOMViewerDAL;

namespace DICOMViewLibrary.Tests
{
    /// <summary>
    /// Makes the test input: DICOM files written by dcmtk's dump2dcm from dump text
    /// </summary>
    internal static class DicomFiles
    {
        /// <summary>
        /// Writes a DICOM file from dump text, one "(gggg,eeee) VR value" line per element, in
        /// ISO-8859-1 (ISO_IR 100), since dump2dcm copies the value bytes as they are
        /// </summary>
        /// <returns>The path of the new file</returns>
        public static string Make(string Dump)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            File.WriteAllText(path + ".dump", Dump, Encoding.GetEncoding("ISO-8859-1"));

            ProcessStartInfo info = new ProcessStartInfo("dump2dcm", "+l 1000000 +te \"" + path + ".dump\" \"" + path + ".dcm\"");
            info.UseShellExecute = false;
            using (Process process = Process.Start(info))
                process.WaitForExit();

            return path + ".dcm";
        }

        /// <summary>
        /// A 128 x 128 MONOCHROME2 image of 16-bit pixels with the file window 2500/5000. Frame f
        /// has the levels (Start + f) * 1000 + 500 (top left), + 1000 (bottom left), + 2000 (top
        /// right) and + 3000 (bottom right).
        /// </summary>
        public static string Image(int Frames, int Start = 0, string Extra = "")
        {
            StringBuilder pixels = new StringBuilder();
            for (int f = 0; f < Frames; f++)
                for (int y = 0; y < 128; y++)
                    for (int x = 0; x < 128; x++)
                        pixels.AppendFormat("{0:x4}\\", (Start + f) * 1000 + 500 + (x < 64 ? 0 : 2000) + (y < 64 ? 0 : 1000));

            return Make("(0008,0016) UI =SecondaryCaptureImageStorage\n(0028,0002) US 1\n(0028,0004) CS MONOCHROME2\n" +
                "(0028,0008) IS " + Frames + "\n(0028,0010) US 128\n(0028,0011) US 128\n(0028,0100) US 16\n(0028,0101) US 16\n" +
                "(0028,0102) US 15\n(0028,0103) US 0\n(0028,1050) DS 2500\n(0028,1051) DS 5000\n" + Extra + "\n" +
                "(7fe0,0010) OW " + pixels.ToString().TrimEnd('\\') + "\n");
        }

        /// <summary>
        /// Describes a file of the image list as a viewer does
        /// </summary>
        public static ImageFile Describe(string FilePath, int Frames)
        {
            return new ImageFile { FilePath = FilePath, NumberOfFrames = Frames, BlackAndWhite = true, ParentInfo = new Series { StudyInfo = new Study { PatientInfo = new Patient() } } };
        }

        /// <summary>
        /// Shows the first file in a 256 x 256 view, with annotations, as a viewer does
        /// </summary>
        public static ImageManipulator View(out Bitmap View, params ImageFile[] Files)
        {
            ImageManipulator manipulator = new ImageManipulator(true);
            manipulator.SetImagesCollection(new List<ImageFile>(Files));
            manipulator.SetCurrentImage();
            View = new Bitmap(256, 256);
            manipulator.ViewCurrentFile(256, 256, false, false, null, ref View, null);
            return manipulator;
        }

        /// <summary>
        /// The grey levels at the centres of the quadrants of a 128 x 128 image drawn 1:1 in the
        /// middle of a 256 x 256 cell: top left, bottom left, top right, bottom right
        /// </summary>
        public static int[] Quadrants(Bitmap View, int CellX = 0, int CellY = 0)
        {
            int x = CellX * 256, y = CellY * 256;
            return new int[] { View.GetPixel(x + 96, y + 96).R, View.GetPixel(x + 96, y + 160).R, View.GetPixel(x + 160, y + 96).R, View.GetPixel(x + 160, y + 160).R };
        }
    }
}
