/*
 * Opens the DICOM file named by the first argument and copies some of its elements, as text, into
 * a patient, a study and an image description. It hands that one-image list to an
 * ImageManipulator, which draws the image into a 512 x 512 bitmap. The bitmap is then written as
 * PNG to the second argument. The list must be set before LoadAdditionalInfoFromFile and
 * ViewCurrentFile are called, because both work on the images of that collection.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using DICOMCommon;
using DICOMViewerDAL;
using DICOMViewLibrary;
using rzdcxLib;

namespace DICOMViewExample
{
    /// <summary>
    /// Shows a DICOM image with its annotations as a viewer does, and saves the view as PNG
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Usage: DICOMViewExample.exe image.dcm view.png
        /// </summary>
        private static void Main(string[] args)
        {
            DCXOBJ dicomObject = new DCXOBJ();
            dicomObject.openFile(args[0]);
            string Tag(int tag) => DCXFunctions.GetElementValueAsString(dicomObject, tag, false);

            Patient patient = new Patient { PatientName = Tag(0x00100010), PatientSex = Tag(0x00100040), PatientBirthDate = Tag(0x00100030) };
            Study study = new Study { StudyInstanceUID = Tag(0x0020000D), StudyID = Tag(0x00200010), StudyDateTime = Tag(0x00080020), InstitutionName = Tag(0x00080080), PatientInfo = patient };
            // An empty frame-count element counts as one frame; any other text must parse as an
            // integer, or int.Parse throws and nothing is drawn.
            ImageFile image = new ImageFile
            {
                FilePath = args[0],
                SOPInstanceUID = Tag(0x00080018),
                NumberOfFrames = Tag(0x00280008) == "" ? 1 : int.Parse(Tag(0x00280008)),
                BlackAndWhite = Tag(0x00280004).StartsWith("MONOCHROME"),
                ParentInfo = new Series { StudyInfo = study }
            };

            // Passing true draws the annotation texts over the image; the tests build viewers with
            // false to get the image alone.
            ImageManipulator manipulator = new ImageManipulator(true);
            manipulator.SetImagesCollection(new List<ImageFile> { image });
            manipulator.LoadAdditionalInfoFromFile(dicomObject);

            Bitmap view = new Bitmap(512, 512);
            manipulator.ViewCurrentFile(view.Width, view.Height, false, false, null, ref view, null);
            view.Save(args[1], ImageFormat.Png);
        }
    }
}
