/*
 * Exercises ImageManipulator and EmbeddedExtractor on inputs that are not plain frames. These are
 * thumbnails of a two-frame image, the placeholder logos of PDF, video, SR, ECG and GSPS entries,
 * an encapsulated PDF, a basic text SR, and a JPEG shown beside a DICOM image in a two-column
 * grid. DICOM inputs are written by DicomFiles.Make from element dumps and opened as DCXOBJ
 * through Open. Each case builds its own manipulator and sets the collection before asking for a
 * view or a thumbnail, so no state carries over between cases.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using DICOMViewerDAL;
using Microsoft.Win32;
using rzdcxLib;
using Xunit;

namespace DICOMViewLibrary.Tests
{
    /// <summary>
    /// Thumbnails, embedded documents, structured reports and JPEG pictures
    /// </summary>
    public class DocumentTests
    {
        /// <summary>
        /// Opens each input into a fresh DCXOBJ, so the extractor calls below never share an
        /// object.
        /// </summary>
        private static DCXOBJ Open(string FilePath)
        {
            DCXOBJ dicomObject = new DCXOBJ();
            dicomObject.openFile(FilePath);
            return dicomObject;
        }

        [Fact]
        public void Thumbnails_FitTheFrameOrShowTheLogoOfTheKind()
        {
            // The second frame (0-based 1) is chosen as the thumbnail frame; its levels run 1000
            // above the first frame's, hence 1500 top left and 4500 bottom right below.
            ImageFile file = DicomFiles.Describe(DicomFiles.Image(2), 2);
            file.RepresentativeFrameNumber = 1;
            ImageManipulator manipulator = DicomFiles.View(out Bitmap view, file);
            Bitmap thumbnail = manipulator.GetThumbnailFrame(64, 32);
            Assert.Equal(new Size(64, 32), thumbnail.Size);
            // A square frame fitted into 64 x 32 is 32 px wide and centred at x 16 to 48, so x 8
            // is in a side band that the thumbnail leaves fully transparent.
            Assert.Equal(0, thumbnail.GetPixel(8, 16).A);
            ViewTests.AssertLevels(new int[] { thumbnail.GetPixel(20, 4).R, thumbnail.GetPixel(44, 28).R }, 1500, 4500);

            // Without a list the frame is drawn into the thumbnail, fitted.
            Bitmap drawn = new Bitmap(64, 64);
            new ImageManipulator(false).LoadDICOMFile(file, 0, 64, 64, true, null, ref drawn);
            // This time frame 0 is drawn, so its top-left and bottom-right quadrants give the
            // first frame's 500 and 3500.
            ViewTests.AssertLevels(new int[] { drawn.GetPixel(16, 16).R, drawn.GetPixel(48, 48).R }, 500, 3500);

            // The blank placeholder logos differ in size.
            string notAnImage = DicomFiles.Make("(0008,0016) UI =EncapsulatedPDFStorage\n");
            // Each pair sets one kind flag and names the logo expected; the last sets none and
            // expects the small no-image picture, even though every file has the encapsulated PDF
            // class, so the flags alone pick the logo.
            var kinds = new (Action<ImageFile>, Bitmap)[] { (f => f.IsPDF = true, ImgResources.PDFLogo), (f => f.IsVideo = true, ImgResources.VideoLogo),
                (f => f.IsSR = true, ImgResources.SRLogo), (f => f.IsECG = true, ImgResources.ECGLogo), (f => f.IsGSPS = true, ImgResources.GSPSLogo), (f => { }, ImgResources.no_image_small) };
            foreach (var kind in kinds)
            {
                ImageFile other = DicomFiles.Describe(notAnImage, 1);
                kind.Item1(other);
                manipulator = new ImageManipulator(false);
                manipulator.SetImagesCollection(new List<ImageFile> { other });
                Bitmap logo = new Bitmap(64, 64);
                // LoadDICOMFile replaces the bitmap passed by ref with the logo, so it is the
                // logo's size, not the 64 x 64 asked for, that is compared.
                manipulator.LoadDICOMFile(other, 0, 64, 64, true, null, ref logo);
                Assert.Equal(kind.Item2.Size, logo.Size);
                // An unreadable ECG has no image, so its thumbnail frame is the broken file's.
                Assert.Equal((other.IsECG ? ImgResources.no_image_small : kind.Item2).Size, manipulator.GetThumbnailFrame(64, 64).Size);
            }
        }

        [Fact]
        public void Embedded_PdfIsSavedWithItsExtensionAndATextReportReadAsHtml()
        {
            // Mono's registry stands in for the Windows one, where application/pdf is registered.
            Registry.ClassesRoot.CreateSubKey(@"MIME\Database\Content Type\application/pdf").SetValue("Extension", ".pdf");
            // The file read back after saving must match these bytes exactly.
            byte[] document = Encoding.ASCII.GetBytes("%PDF-1.4 a document\n%%EOF\n");
            // The bytes enter the dump as two-digit hex values joined by backslashes, with the
            // MIME type beside them.
            DCXOBJ pdf = Open(DicomFiles.Make("(0008,0016) UI =EncapsulatedPDFStorage\n(0042,0012) LO application/pdf\n(0042,0011) OB " + string.Join("\\", document.Select(b => b.ToString("x2")))));
            DCXOBJ image = Open(DicomFiles.Image(1));
            // Builds a one-item concept name sequence with the given meaning; it labels both the
            // root container and its text item.
            Func<string, string> concept = meaning => "(0040,a043) SQ (Sequence with undefined length)\n(fffe,e000) na (Item with undefined length)\n(0008,0100) SH 1\n" +
                "(0008,0102) SH 99TEST\n(0008,0104) LO " + meaning + "\n(fffe,e00d) na (ItemDelimitationItem)\n(fffe,e0dd) na (SequenceDelimitationItem)\n";
            // A basic text SR in ISO_IR 100 whose root CONTAINER holds one TEXT item. The item
            // text and the patient name carry non-ASCII letters, so both the HTML and the name
            // must be decoded through the declared character set.
            DCXOBJ report = Open(DicomFiles.Make("(0008,0005) CS ISO_IR 100\n(0008,0016) UI =BasicTextSRStorage\n(0010,0010) PN Müller\n(0008,0018) UI 1.2.3.1\n(0020,000d) UI 1.2.3.2\n(0020,000e) UI 1.2.3.3\n(0008,0060) CS SR\n(0040,a040) CS CONTAINER\n(0040,a050) CS SEPARATE\n" + concept("Findings") +
                "(0040,a730) SQ (Sequence with undefined length)\n(fffe,e000) na (Item with undefined length)\n(0040,a010) CS CONTAINS\n(0040,a040) CS TEXT\n" + concept("Finding") +
                "(0040,a160) UT Größe unverändert\n(fffe,e00d) na (ItemDelimitationItem)\n(fffe,e0dd) na (SequenceDelimitationItem)\n"));

            // The extension is looked up from the embedded document's MIME type in the registry
            // key written above; a plain image has no embedded document and gives an empty string.
            Assert.Equal(".pdf", EmbeddedExtractor.GetEmbeddedExtension(pdf));
            Assert.Equal("", EmbeddedExtractor.GetEmbeddedExtension(image));
            string saved = Path.GetTempFileName();
            EmbeddedExtractor.SaveEmbeddedFile(pdf, saved);
            Assert.Equal(document, File.ReadAllBytes(saved));

            // IsSRReport returns the rendered HTML through its out parameter; for a non-SR object
            // it returns false and sets the parameter to an empty string.
            Assert.True(EmbeddedExtractor.IsSRReport(report, out string html));
            Assert.Contains("Größe unverändert", html);
            Assert.Equal("Müller", DICOMCommon.DCXFunctions.GetElementValueAsString(report, 0x00100010, false));
            Assert.False(EmbeddedExtractor.IsSRReport(image, out html));
            Assert.Equal("", html);
        }

        [Fact]
        public void Jpeg_IsShownFittedZoomedFlippedInAGridAndAsThumbnail()
        {
            // GetTempFileName creates an empty file; the name with .jpg added is a different path,
            // which the Save below creates.
            string jpeg = Path.GetTempFileName() + ".jpg";
            using (Bitmap picture = new Bitmap(128, 128))
            {
                using (Graphics g = Graphics.FromImage(picture))
                {
                    // Red on the left half and blue on the right, so a flip shows as the colours
                    // swapping sides.
                    g.Clear(Color.Red);
                    g.FillRectangle(Brushes.Blue, 64, 0, 64, 128);
                }
                picture.Save(jpeg, ImageFormat.Jpeg);
            }
            ImageFile file = DicomFiles.Describe(jpeg, 1);
            file.IsJPEG = true;
            ImageManipulator manipulator = new ImageManipulator(true);
            // The JPEG comes first, then a one-frame DICOM image; two columns give each a 256 x
            // 256 cell of the 512 x 256 view.
            manipulator.SetImagesCollection(new List<ImageFile> { file, DicomFiles.Describe(DicomFiles.Image(1), 1) });
            manipulator.SetCurrentImage();
            manipulator.Columns = 2;
            Bitmap view = new Bitmap(512, 256);
            manipulator.ViewCurrentFile(512, 256, false, false, null, ref view, null);

            // JPEG compression shifts the colours, so red is tested with thresholds rather than
            // exact values.
            Func<int, int, bool> red = (x, y) => view.GetPixel(x, y).R > 200 && view.GetPixel(x, y).B < 50;
            Assert.True(manipulator.IsCurrentImageJPEG);
            // The 128 px picture is fitted to fill its 256 px cell, with red over x 0 to 127 and
            // blue over 128 to 255, so x 96 is red and x 160 is not.
            Assert.True(red(96, 128) && !red(160, 128));
            // Quadrants with 1 reads the second cell, which holds the DICOM image drawn with its
            // own window.
            ViewTests.AssertLevels(DicomFiles.Quadrants(view, 1), 500, 1500, 2500, 3500);

            manipulator.FlipHorizontally(ref view);
            Assert.True(!red(96, 128) && red(160, 128));
            manipulator.FitToScreen(ref view);
            // Fitting 128 px into a 256 px cell gives a relation of 2.
            Assert.Equal(2F, manipulator.CurrentRelation);
            manipulator.Zoom(-50, ref view);
            // Zoom -50 halves the fitted 256 px to 128.
            Assert.Equal(128, manipulator.CurrentScaledWidth);

            Bitmap thumbnail = manipulator.GetThumbnailFrame(32, 32);
            // The thumbnail keeps the picture's own orientation, red left and blue right, although
            // the view was flipped.
            Assert.True(thumbnail.GetPixel(8, 16).R > 200 && thumbnail.GetPixel(24, 16).B > 200);
        }
    }
}
