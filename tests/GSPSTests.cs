/*
 * Draws presentation-state annotations over a black two-frame image and checks which pixels
 * change. Image writes the image with a fixed SOP instance UID, and Gsps writes a presentation
 * state with one annotation item that may reference an instance and frame. Show describes the
 * image under a chosen UID, applies the state through DICOMPresentationModule and can step to the
 * second frame. Each check sees only what the state drew.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using DICOMViewerDAL;
using Xunit;

namespace DICOMViewLibrary.Tests
{
    /// <summary>
    /// Presentation state annotations drawn on a black 32 x 24, two-frame image shown 1:1
    /// </summary>
    public class GSPSTests
    {
        /// <summary>
        /// The UID written into the image file; Show can describe the file under a different UID to
        /// test matching.
        /// </summary>
        private const string Uid = "1.2.3.4.5";

        private static string Image()
        {
            // 32 columns by 24 rows, two frames of zero samples, so anything drawn differs from
            // black; 32 * 24 * 2 words fill both frames.
            return DicomFiles.Make("(0008,0016) UI =SecondaryCaptureImageStorage\n(0008,0018) UI [" + Uid + "]\n" +
                "(0028,0002) US 1\n(0028,0004) CS [MONOCHROME2]\n(0028,0008) IS [2]\n(0028,0010) US 24\n(0028,0011) US 32\n" +
                "(0028,0100) US 16\n(0028,0101) US 16\n(0028,0102) US 15\n(0028,0103) US 0\n(0028,1050) DS [100]\n(0028,1051) DS [200]\n" +
                "(7fe0,0010) OW " + string.Join("\\", Enumerable.Repeat("0000", 32 * 24 * 2)) + "\n");
        }

        /// <summary>
        /// End closes the item and its sequence together, so every Item opens a sequence of exactly
        /// one item.
        /// </summary>
        private const string Item = "(fffe,e000) na (Item with undefined length)\n", End = "(fffe,e00d) na (ItemDelimitationItem)\n(fffe,e0dd) na (SequenceDelimitationItem)\n";

        /// <summary>
        /// A presentation state of one annotation item: a reference (null for none), then objects
        /// </summary>
        private static string Gsps(string reference, string objects)
        {
            // A reference adds a referenced image sequence with the SOP class plus the caller's
            // instance and frame lines. Null leaves it out, and the annotation then applies to
            // whatever image is shown.
            string refs = reference == null ? "" : "(0008,1140) SQ (Sequence with undefined length)\n" + Item + "(0008,1150) UI =SecondaryCaptureImageStorage\n" + reference + End;
            return DicomFiles.Make("(0008,0016) UI [1.2.840.10008.5.1.4.1.1.11.1]\n(0008,0018) UI [1.2.3.4.9]\n(0070,0001) SQ (Sequence with undefined length)\n" + Item + refs + objects + End);
        }

        private static string Line(string units, string data)
        {
            // A two-point POLYLINE in the given units; the tests pass x1\y1\x2\y2, such as a
            // horizontal line at y 8.5 from x 2 to 30.
            return "(0070,0009) SQ (Sequence with undefined length)\n" + Item + "(0070,0005) CS [" + units + "]\n(0070,0021) US 2\n(0070,0022) FL " + data + "\n(0070,0023) CS [POLYLINE]\n" + End;
        }

        /// <summary>
        /// Shows frame 1 (0-based 0) or 2 of an image with the presentation state
        /// </summary>
        private static Bitmap Show(ImageManipulator man, string uid, string gsps, bool secondFrame)
        {
            // The description's UID, not the file's, is what the reference is matched against.
            var img = new ImageFile { FilePath = Image(), SOPInstanceUID = uid, NumberOfFrames = 2, BlackAndWhite = true, ParentInfo = new Series { StudyInfo = new Study { PatientInfo = new Patient() } } };
            man.SetImagesCollection(new List<ImageFile> { img });
            man.SetCurrentImage();
            Bitmap bmp = new Bitmap(32, 24);
            man.ViewCurrentFile(32, 24, false, false, new DICOMPresentationModule(gsps), ref bmp, null);
            // NextFrame moves to frame index 1 and redraws with the state still applied.
            if (secondFrame)
                man.NextFrame(32, 24, true, ref bmp);
            return bmp;
        }

        /// <summary>
        /// Is the pixel not the image's black?
        /// </summary>
        private static bool Drawn(Bitmap bmp, int x, int y)
        {
            return bmp.GetPixel(x, y).ToArgb() != Color.Black.ToArgb();
        }

        private static bool AnyDrawn(Bitmap bmp, int top)
        {
            // Scans every column from row top down to row 23; top 0 covers the whole frame and 12
            // the lower half.
            return Enumerable.Range(0, 32).Any(x => Enumerable.Range(top, 24 - top).Any(y => Drawn(bmp, x, y)));
        }

        [Fact]
        public void LineAndTextAreDrawnOnTheReferencedFrameOnly()
        {
            // References frame 2 of Uid, with a line at y 8.5 and the text Hi anchored at 2, 12 in
            // pixel units.
            string gsps = Gsps("(0008,1155) UI [" + Uid + "]\n(0008,1160) IS [2]\n", Line("PIXEL", "2\\8.5\\30\\8.5") +
                "(0070,0008) SQ (Sequence with undefined length)\n" + Item + "(0070,0004) CS [PIXEL]\n(0070,0006) ST [Hi]\n(0070,0014) FL 2\\12\n" + End);
            var man = new ImageManipulator(false);

            Bitmap first = Show(man, Uid, gsps, false);
            // Frame 1 is not the referenced frame, so nothing is drawn on it.
            Assert.False(AnyDrawn(first, 0));

            Bitmap second = Show(man, Uid, gsps, true);
            second.Save(Path.Combine(Path.GetTempPath(), "gsps-frame2.png"));
            // The line at y 8.5 marks row 8 but not row 4, and since the line lies above row 12,
            // what AnyDrawn finds from row 12 down is the text.
            Assert.True(Drawn(second, 16, 8) && !Drawn(second, 16, 4));
            Assert.True(AnyDrawn(second, 12));
            Assert.True(man.IsGSPSSelected());
            // GetGSPSFilePath gives back the path the presentation module was built from.
            Assert.Equal(gsps, man.GetGSPSFilePath());
        }

        [Fact]
        public void InstanceAndFrameReferencesSelectTheImages()
        {
            string line = Line("PIXEL", "2\\8.5\\30\\8.5");
            var man = new ImageManipulator(false);

            // A mismatched instance UID draws nothing. A matching UID with no frame list draws on
            // frame 2 too. No reference at all draws even on the mismatched UID.
            Assert.False(AnyDrawn(Show(man, "1.2.3.4.6", Gsps("(0008,1155) UI [" + Uid + "]\n", line), false), 0));
            Assert.True(Drawn(Show(man, Uid, Gsps("(0008,1155) UI [" + Uid + "]\n", line), true), 16, 8));
            Assert.True(Drawn(Show(man, "1.2.3.4.6", Gsps(null, line), false), 16, 8));
        }

        [Fact]
        public void DisplayUnitsAreFractionsOfTheImage()
        {
            // DISPLAY units scale with the image: 0.25 to 0.75 of 32 columns is x 8 to 24, and
            // 0.75 of 24 rows is y 18. So 16, 18 is drawn, and x 4 and x 28 are not.
            Bitmap bmp = Show(new ImageManipulator(false), Uid, Gsps(null, Line("DISPLAY", "0.25\\0.75\\0.75\\0.75")), false);

            Assert.True(Drawn(bmp, 16, 18) && !Drawn(bmp, 4, 18) && !Drawn(bmp, 28, 18));
        }
    }
}
