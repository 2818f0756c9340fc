/*
 * Checks what ImageManipulator draws and reports for plain images. It covers the file window, RGB
 * pixels, annotation texts and orientation letters, stepping through frames and files, a 2 x 2
 * grid, saved snapshots and state queries on good and broken files. Most cases get a viewer from
 * DicomFiles.View and read a grey level per quadrant. AssertLevels, also used by the other test
 * classes, turns levels into expected greys, and HasText finds annotation pixels. TextLength
 * measures an annotation line by its pixel extent in a separate 512 x 512 view.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DICOMViewerDAL;
using rzdcxLib;
using Xunit;

namespace DICOMViewLibrary.Tests
{
    /// <summary>
    /// Showing images: the file's window, annotations, frames and files, grids, snapshots and
    /// the state the viewer asks for
    /// </summary>
    public class ViewTests
    {
        /// <summary>
        /// The grey a level gets in the file window 2500/5000, to within rounding
        /// </summary>
        internal static void AssertLevels(int[] Greys, params int[] Levels)
        {
            // Each grey is checked against its level mapped linearly from 0 to 5000 onto 0 to 255,
            // with 3 greys of slack. For example, 1500 * 255 / 5000 = 76, so 73 to 79 passes.
            // Extra greys are ignored, and fewer greys than levels throws.
            for (int i = 0; i < Levels.Length; i++)
                Assert.InRange(Greys[i], Levels[i] * 255 / 5000 - 3, Levels[i] * 255 / 5000 + 3);
        }

        [Fact]
        public void ViewCurrentFile_DrawsTheImageOneToOneWithTheFileWindow()
        {
            ImageManipulator manipulator = DicomFiles.View(out Bitmap view, DicomFiles.Describe(DicomFiles.Image(2), 2));

            Assert.Equal(2500, manipulator.CurrentDisplayParameters.WindowCenter);
            Assert.Equal(5000, manipulator.CurrentDisplayParameters.WindowWidth);
            AssertLevels(DicomFiles.Quadrants(view), 500, 1500, 2500, 3500);
            // At 1:1 the 128 px image is centred at x 64 to 191 of 256, so x 40 is the black
            // background.
            Assert.Equal(Color.FromArgb(0, 0, 0), view.GetPixel(40, 128));
        }

        [Fact]
        public void ViewCurrentFile_DrawsRgbPixelsInTheirColours()
        {
            // 16 x 16 pixels, each row eight red then eight blue, written as interleaved R, G and
            // B bytes as planar configuration 0 states.
            string pixels = string.Join("\\", Enumerable.Range(0, 16 * 16).Select(i => i % 16 < 8 ? "ff\\00\\00" : "00\\00\\ff"));
            string rgb = DicomFiles.Make("(0008,0016) UI =SecondaryCaptureImageStorage\n(0028,0002) US 3\n(0028,0004) CS RGB\n(0028,0006) US 0\n" +
                "(0028,0010) US 16\n(0028,0011) US 16\n(0028,0100) US 8\n(0028,0101) US 8\n(0028,0102) US 7\n(0028,0103) US 0\n(7fe0,0010) OB " + pixels);
            ImageFile file = DicomFiles.Describe(rgb, 1);
            file.BlackAndWhite = false;

            DicomFiles.View(out Bitmap view, file);

            // Column 124 (red) and column 132 (blue) lie either side of the centre line at x 128,
            // so the channels are neither swapped nor turned into grey.
            Assert.Equal(Color.FromArgb(255, 0, 0), view.GetPixel(124, 128));
            Assert.Equal(Color.FromArgb(0, 0, 255), view.GetPixel(132, 128));
        }

        /// <summary>
        /// Whether annotation text (#A3BB65) is drawn inside a rectangle of the view
        /// </summary>
        private static bool HasText(Bitmap View, int X, int Y, int Width, int Height)
        {
            // Requires green above 100, green over red and red over blue. Greys have equal
            // channels and never pass, so only annotation colour is found.
            for (int x = X; x < X + Width; x++)
                for (int y = Y; y < Y + Height; y++)
                {
                    Color c = View.GetPixel(x, y);
                    if (c.G > 100 && c.G > c.R && c.R > c.B)
                        return true;
                }
            return false;
        }

        [Fact]
        public void Annotations_ShowStudyWindowZoomFrameAndOrientationTexts()
        {
            ImageFile file = DicomFiles.Describe(DicomFiles.Image(1, 0, "(0020,0037) DS 0\\1\\0\\0\\0\\-1"), 1);
            ImageManipulator manipulator = new ImageManipulator(true);
            manipulator.SetImagesCollection(new List<ImageFile> { file });
            DCXOBJ dicomObject = new DCXOBJ();
            dicomObject.openFile(file.FilePath);
            // Reads extra annotation data from the opened object; it follows SetImagesCollection
            // because it works on the collection's image.
            manipulator.LoadAdditionalInfoFromFile(dicomObject);
            manipulator.ShowNonDiagWarning = true;
            Bitmap view = new Bitmap(256, 256);
            manipulator.ViewCurrentFile(256, 256, false, false, null, ref view, null);

            // A sagittal image: anterior on the left, posterior on the right, head on top.
            Assert.Equal(new[] { "A", "P", "H", "F" }, new[] { file.ImgOrientXLeft, file.ImgOrientXRight, file.ImgOrientYUp, file.ImgOrientYDown });
            Assert.True(HasText(view, 0, 0, 100, 40), "patient and study");
            Assert.True(HasText(view, 156, 0, 100, 20), "institution");
            Assert.True(HasText(view, 156, 216, 100, 40), "window and zoom");
            Assert.True(HasText(view, 0, 236, 60, 20), "frame counter");
            Assert.True(HasText(view, 0, 118, 20, 20), "orientation");
            // The first reddish pixel on row 30 must be strongly red with little green, which the
            // non-diagnostic warning is and the green texts are not.
            Color warning = view.GetPixel(Enumerable.Range(0, 256).First(x => view.GetPixel(x, 30).R > 100), 30);
            Assert.True(warning.R > 100 && warning.G < 50, "warning");

            // With texts and the warning off, any redraw, here a flip, leaves the top 60 rows free
            // of annotation colour.
            manipulator.ShowTexts = false;
            manipulator.ShowNonDiagWarning = false;
            manipulator.FlipHorizontally(ref view);
            Assert.False(HasText(view, 0, 0, 256, 60));

            // Built without annotations, the rows, a new list and texts turned on draw the image alone.
            manipulator = new ImageManipulator(false);
            manipulator.Rows = 1;
            manipulator.SetImagesCollection(new List<ImageFile> { file });
            manipulator.AddImageToSequenceCollection(new List<ImageFile> { DicomFiles.Describe(DicomFiles.Image(1), 1), file });
            manipulator.ShowTexts = true;
            manipulator.ViewCurrentFile(256, 256, false, false, null, ref view, null);
            AssertLevels(DicomFiles.Quadrants(view), 500, 1500, 2500, 3500);
        }

        [Fact]
        public void Annotations_WriteThePatientAndStudyOrNameThemUnknown()
        {
            ImageFile named = DicomFiles.Describe(DicomFiles.Image(1), 1);
            // Dates are stored as yyyymmdd and drawn in the culture's short date format, so the
            // tests compare text lengths, not the text itself.
            named.ParentInfo.StudyInfo = new Study { StudyInstanceUID = "1.2", StudyID = "STUDY42", StudyDateTime = "20240131", PatientInfo = new Patient { PatientName = "Doe^John", PatientSex = "M", PatientBirthDate = "19700102" } };
            ImageFile unknown = DicomFiles.Describe(named.FilePath, 1);
            // Five numbers are fewer than an orientation needs, so no letters are set and XLeft
            // stays empty.
            unknown.ParseImageOrientation("1\\0\\0\\0\\1");

            Assert.Equal("", unknown.ImgOrientXLeft);
            // In TextLength's 512 px view, row 10 holds the patient line and row 32 the study
            // line.
            Assert.Equal(("Doe^John, M, " + new DateTime(1970, 1, 2).ToShortDateString()).Length, TextLength(named, 10));
            Assert.Equal(("STUDY42, " + new DateTime(2024, 1, 31).ToShortDateString()).Length, TextLength(named, 32));
            Assert.Equal("Unknown patient".Length, TextLength(unknown, 10));
            Assert.Equal("Unknown study".Length, TextLength(unknown, 32));
        }

        [Fact]
        public void Frames_StepThroughTheFramesAndIntoTheNextFile()
        {
            ImageFile first = DicomFiles.Describe(DicomFiles.Image(2), 2);
            ImageFile second = DicomFiles.Describe(DicomFiles.Image(1, 2), 1);
            ImageManipulator manipulator = DicomFiles.View(out Bitmap view, first, second);

            // NextFrame returns true while it stays inside the file. At the last frame it moves to
            // the next file and returns false, and SetCurrentImage and ViewCurrentFile then draw
            // that file.
            Assert.True(manipulator.NextFrame(256, 256, true, ref view));
            AssertLevels(DicomFiles.Quadrants(view), 1500);
            Assert.False(manipulator.NextFrame(256, 256, true, ref view));
            Assert.Equal(1, manipulator.CurrentFileIndex);
            manipulator.SetCurrentImage();
            manipulator.ViewCurrentFile(256, 256, true, false, null, ref view, null);
            AssertLevels(DicomFiles.Quadrants(view), 2500);
            // TotalFramesIndex counts frames across the whole list from 0, so file 1's only frame
            // is index 2.
            Assert.Equal(2, manipulator.TotalFramesIndex);

            // Stepping back from a file's first frame likewise returns false.
            Assert.False(manipulator.PreviuosFrame(256, 256, true, ref view));
            manipulator.SetCurrentImage();
            manipulator.ViewCurrentFile(256, 256, true, false, null, ref view, null);
            manipulator.GoToEnd();
            manipulator.ShowCurrentFrame(256, 256, true, true, ref view);
            AssertLevels(DicomFiles.Quadrants(view), 1500);
            Assert.Equal(2, manipulator.TotalFramesIndex);
            manipulator.GoToStart();
            manipulator.GoToFrame(1);
            Assert.Equal(new[] { 1, 2 }, new[] { manipulator.CurrentFrameIndex, manipulator.TotalFramesIndex });

            // A new list that starts elsewhere keeps the current file.
            ImageFile added = DicomFiles.Describe(DicomFiles.Image(1), 1);
            manipulator.NextFrame(256, 256, true, ref view);
            // The second file stays current, now at file index 2, and its frame index becomes 1 +
            // 2 = 3, the frames before it in the new list.
            manipulator.AddImageToSequenceCollection(new List<ImageFile> { added, first, second });
            Assert.Same(second, manipulator.ImageInfo);
            Assert.Equal(3, manipulator.TotalFilesAmount);
            Assert.Equal(3, manipulator.TotalFramesIndex);

            // The current file at the head of a new list, or missing from it, ends the search.
            Assert.True(Task.Run(() => manipulator.AddImageToSequenceCollection(new List<ImageFile> { second, added })).Wait(10000));
            // Second at the head of the list gives file and frame index 0.
            Assert.Equal(new[] { 0, 0 }, new[] { manipulator.CurrentFileIndex, manipulator.TotalFramesIndex });
            // The current file is missing from this list; only that the call returns is checked.
            Assert.True(Task.Run(() => manipulator.AddImageToSequenceCollection(new List<ImageFile> { first, added })).Wait(10000));
        }

        [Fact]
        public void Grid_ShowsConsecutiveFramesAcrossFilesInItsCells()
        {
            ImageManipulator manipulator = new ImageManipulator(true);
            manipulator.SetImagesCollection(new List<ImageFile> { DicomFiles.Describe(DicomFiles.Image(2), 2), DicomFiles.Describe(DicomFiles.Image(1, 2), 1) });
            manipulator.Columns = 2;
            manipulator.Rows = 2;
            Bitmap view = new Bitmap(512, 512);
            // Cells fill with consecutive frames: file 0's two frames on the first row, file 1's
            // frame below, and the fourth cell, with nothing left to show, stays black.
            manipulator.ViewCurrentFile(512, 512, false, false, null, ref view, null);

            AssertLevels(DicomFiles.Quadrants(view, 0, 0), 500, 1500, 2500, 3500);
            AssertLevels(DicomFiles.Quadrants(view, 1, 0), 1500, 2500, 3500, 4500);
            AssertLevels(DicomFiles.Quadrants(view, 0, 1), 2500, 3500, 4500);
            Assert.Equal(new[] { 0, 0, 0, 0 }, DicomFiles.Quadrants(view, 1, 1));
        }

        [Fact]
        public void Save_WritesTheRawFrameOrTheWholeViewWithoutTexts()
        {
            ImageManipulator manipulator = DicomFiles.View(out Bitmap view, DicomFiles.Describe(DicomFiles.Image(1), 1));
            string path = Path.GetTempFileName();

            // SaveSnapShot writes the raw 128 x 128 frame as PNG, not the 256 x 256 view.
            manipulator.SaveSnapShot(path);
            using (Bitmap frame = new Bitmap(path))
            {
                Assert.Equal(new Size(128, 128), frame.Size);
                Assert.Equal(ImageFormat.Png, frame.RawFormat);
            }

            foreach (var format in new[] { ("jpg", ImageFormat.Jpeg), ("png", ImageFormat.Png), ("bmp", ImageFormat.Bmp) })
            {
                // Writes the whole view in the named format. Pixel 250, 250 lies in the corner
                // where window and zoom text go, so little green there means no texts were saved.
                manipulator.SaveCurrentImageAsFile(path, format.Item1);
                using (Bitmap saved = new Bitmap(path))
                {
                    Assert.Equal(format.Item2, saved.RawFormat);
                    Assert.Equal(new Size(256, 256), saved.Size);
                    Assert.True(saved.GetPixel(250, 250).G < 10, "no annotation texts");
                }
            }

            // Deleting first shows that an unknown format name writes nothing.
            File.Delete(path);
            manipulator.SaveCurrentImageAsFile(path, "gif");
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void StateQueries_DescribeTheCurrentFileAndABrokenOne()
        {
            string text = Path.GetTempFileName();
            File.WriteAllText(text, "not DICOM");
            ImageFile broken = DicomFiles.Describe(text, 1);
            broken.IsError = true;
            ImageManipulator manipulator = DicomFiles.View(out Bitmap view, DicomFiles.Describe(DicomFiles.Image(1), 1), broken);

            Assert.Equal(new[] { true, false, false, false, false }, new[] { manipulator.IsCurrentImageBW, manipulator.IsCurrentImageJPEG, manipulator.IsCurrentFileVideo, manipulator.IsCurrentFilePDF, manipulator.IsErrorInFile() });
            // At 1:1 the image fits the box. Two doublings make it 512 px, larger than the 256 px
            // box, and ImageNotFit turns true.
            Assert.False(manipulator.ImageNotFit());
            manipulator.Zoom(100, ref view);
            manipulator.Zoom(100, ref view);
            Assert.True(manipulator.ImageNotFit());

            // Stepping into the broken file draws the no-image picture: the bitmap passed by ref
            // is replaced by it and takes its size.
            manipulator.NextFrame(256, 256, true, ref view);
            manipulator.SetCurrentImage();
            manipulator.ViewCurrentFile(256, 256, true, false, null, ref view, null);
            Assert.Same(broken, manipulator.ImageInfo);
            Assert.False(manipulator.HasImage);
            Assert.Equal(ImgResources.no_image.Size, view.Size);

            // After SetImagesCollection the broken file is current at index 0, so IsErrorInFile
            // reports on it.
            manipulator.SetImagesCollection(new List<ImageFile> { broken });
            Assert.True(manipulator.IsErrorInFile());
            Assert.Equal(1, manipulator.TotalFilesAmount);
        }

        /// <summary>
        /// The number of characters of the monospaced annotation text on a row at the left of a
        /// 512 x 512 view of the file
        /// </summary>
        private static int TextLength(ImageFile File, int Y)
        {
            // Draws the file alone. It then takes the rightmost column below 256 with text in a 12
            // px band around Y and divides its distance from x 5 by one Courier New 10 bold
            // character, averaged over ten W. For example, a last column at x 125 with 8 px
            // characters gives (125 - 5) / 8 = 15. Last throws if no text is found.
            ImageManipulator manipulator = new ImageManipulator(true);
            manipulator.SetImagesCollection(new List<ImageFile> { File });
            Bitmap view = new Bitmap(512, 512);
            manipulator.ViewCurrentFile(512, 512, false, false, null, ref view, null);

            using (Graphics g = Graphics.FromImage(view))
            using (Font font = new Font("Courier New", 10, FontStyle.Bold))
            {
                float charWidth = g.MeasureString("WWWWWWWWWW", font).Width / 10;
                int end = Enumerable.Range(0, 256).Last(x => HasText(view, x, Y - 6, 1, 12));
                return (int)Math.Round((end - 5) / charWidth);
            }
        }
    }
}
