/*
 * Builds a synthetic eight-channel ECG file, draws it with ImageManipulator at 800 x 600 and
 * measures traces and grid lines in the bitmap. View writes the waveform, in which every lead
 * carries a pulse of its Amplitudes height. Redraw changes one display property and draws again
 * into a fresh bitmap. AssertPeak and Tinted read back trace heights and grid lines. Properties
 * set with a number through SetPropertyInImage read back through GetPropertyInImage as names.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DICOMViewerDAL;
using Xunit;

namespace DICOMViewLibrary.Tests
{
    /// <summary>
    /// ECGs as a viewer shows them: I, II, V1..V6, 10 s at 250 Hz, a 40 ms pulse each second, V6 1 mV
    /// off its baseline.
    /// At 800x600 a mm is 3 px: Gain10 draws 30 px a mV.
    /// </summary>
    public class ECGTests
    {
        /// <summary>
        /// The pulse heights in mV
        /// </summary>
        private static readonly double[] Amplitudes = { 0.2, 0.6, -0.3, -0.1, 0.1, 0.3, 0.5, 0.4 };

        private static string Sq(string tag, params string[] items)
        {
            // Writes an undefined-length sequence in dump text: each item is wrapped in item and
            // item-delimitation lines and the whole is closed by a sequence delimiter, so no items
            // gives an empty sequence.
            return "(" + tag + ") SQ (Sequence with undefined length)\n" + string.Concat(items.Select(i => "(fffe,e000) na (Item with undefined length)\n"
                + i + "(fffe,e00d) na (ItemDelimitationItem)\n")) + "(fffe,e0dd) na (SequenceDelimitationItem)\n";
        }

        private static string Measure(string concept, int value)
        {
            // A numeric measurement, meaning the concept name sequence with the meaning in
            // brackets, followed by the decimal value.
            return Sq("0040,a043", "(0008,0104) LO [" + concept + "]\n") + "(0040,a30a) DS " + value + "\n";
        }

        private static ImageManipulator View(out Bitmap bmp, string header = "")
        {
            // Channel 1 (II) is stored at 5 and the others at 2.5 µV a count, and this is written
            // as each channel's sensitivity. The samples divide by it, so every lead still draws
            // at its Amplitudes height. For example, V1's -0.3 mV is -300 / 2.5 = -120 counts.
            Func<int, double> sensitivity = c => c == 1 ? 5 : 2.5;
            // Samples are interleaved by channel (i % 8 is the channel, i / 8 the sample number).
            // Samples 120 to 129 of every 250, that is 40 ms each second, carry the pulse, and V6
            // adds 400 counts throughout. The cast through short to ushort writes negative values
            // as their 16-bit two's complement in hex.
            string samples = string.Join("\\", Enumerable.Range(0, 2500 * 8).Select(i => ((ushort)(short)((i % 8 == 7 ? 400 : 0)
                + (i / 8 % 250 / 10 == 12 ? Amplitudes[i % 8] * 1000 / sensitivity(i % 8) : 0))).ToString("x")));
            // Eight channels of 2500 samples at 250 Hz, stored as 16-bit signed (SS), with each
            // channel's lead label and sensitivity in its channel definition item; header puts
            // extra elements ahead of the waveform.
            string path = DicomFiles.Make("(0008,0016) UI =TwelveLeadECGWaveformStorage\n" + header + Sq("5400,0100",
                "(003a,0005) US 8\n(003a,0010) UL 2500\n(003a,001a) DS 250\n" + Sq("003a,0200", Enumerable.Range(0, 8).Select(c =>
                    Sq("003a,0208", "(0008,0104) LO [Lead " + "I II V1 V2 V3 V4 V5 V6".Split()[c] + "]\n") + "(003a,0210) DS " + sensitivity(c) + "\n").ToArray())
                + "(5400,1004) US 16\n(5400,1006) CS SS\n(5400,1010) OW " + samples + "\n"));

            // IsECG is set on the description rather than read from the file.
            var img = new ImageFile { FilePath = path, IsECG = true, NumberOfFrames = 1, ParentInfo = new Series { StudyInfo = new Study { PatientInfo = new Patient() } } };
            var man = new ImageManipulator(true);
            man.SetImagesCollection(new List<ImageFile> { img });
            bmp = new Bitmap(800, 600);
            man.ViewCurrentFile(800, 600, false, false, null, ref bmp, null);
            return man;
        }

        private static Bitmap Redraw(ImageManipulator man, string property, string value)
        {
            // The property is changed first, and the redraw goes into a fresh bitmap, so no pixel
            // from the previous drawing survives into the comparison.
            man.SetPropertyInImage(property, value);
            Bitmap bmp = new Bitmap(800, 600);
            man.ShowCurrentFrame(800, 600, true, true, ref bmp);
            return bmp;
        }

        /// <summary>
        /// Checks (within 2 px) the trace's farthest reach above (below: negative) the row's middle
        /// within 8 px of x; antialiased lines count where at least about half black
        /// </summary>
        private static void AssertPeak(Bitmap bmp, int x, int top, int height, int expected)
        {
            // Collects every dark pixel in the 17 columns centred on x over the row's height and
            // turns each into its distance above the row's middle, negative below. It then keeps
            // the one with the largest magnitude. For example, row 1 spans y 50 to 99 with middle
            // 75, so a dark pixel at y 57 gives 18. First throws if no pixel is dark.
            int peak = Enumerable.Range(x - 8, 17).SelectMany(px => Enumerable.Range(top, height).Where(y => bmp.GetPixel(px, y).GetBrightness() < 0.5))
                .Select(y => top + height / 2 - y).OrderByDescending(Math.Abs).First();
            Assert.InRange(peak, expected - 2, expected + 2);
        }

        private static bool Tinted(Bitmap bmp, int x0, int x1, int y)
        {
            // Any pixel that is not opaque white (ARGB -1) from x0 to x1 inclusive on row y
            // counts.
            return Enumerable.Range(x0, x1 - x0 + 1).Any(x => bmp.GetPixel(x, y).ToArgb() != -1);
        }

        [Fact]
        public void DrawsTheTwelveLeadsOneARowOnTheGrid()
        {
            ImageManipulator man = View(out Bitmap bmp);

            // III, aVR, aVL and aVF derived from I and II
            int[] expected = { 6, 18, 12, -12, -3, 15, -9, -3, 3, 9, 15, 12 };
            // Rows are 50 px and 30 px a mV. III = II - I = 0.4 mV gives 12, aVR = -(I + II) / 2
            // gives -12, aVL = I - II / 2 gives -3 and aVF = II - I / 2 gives 15. V6 gives 12, not
            // 42, so its 1 mV offset does not shift the trace.
            for (int r = 0; r < 12; ++r)
                AssertPeak(bmp, 39, r * 50, 50, expected[r]);

            // White paper; a 1 mm line at x = 63
            Assert.False(Tinted(bmp, 61, 61, 40));
            // Two columns are allowed because the antialiased line may land on x 62 or 63.
            Assert.True(Tinted(bmp, 62, 63, 40));

            // An unreadable file shows no image, not the recording before it.
            string broken = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(broken, "not DICOM");
            ImageFile unreadable = DicomFiles.Describe(broken, 1);
            unreadable.IsECG = true;
            man.SetImagesCollection(new List<ImageFile> { unreadable });
            man.ViewCurrentFile(800, 600, false, false, null, ref bmp, null);
            Assert.False(man.HasImage);
        }

        [Fact]
        public void LeadTypeLaysOutColumnsAndRhythmRows()
        {
            ImageManipulator man = View(out Bitmap bmp);
            // LeadType 3 reads back as ThreeXFourPlusThree, meaning three rows of four columns
            // plus three rhythm rows.
            bmp = Redraw(man, "LeadType", "3");

            // 6 rows of 100 px; columns of 200 px 666 samples apart: aVR aVL aVF, then V4 V5 V6
            Assert.Equal("ThreeXFourPlusThree", man.GetPropertyInImage("LeadType"));
            // Column 1 starts at sample 666 at x 200. Its first pulse, sample 870, is 204 samples
            // in, about 61 px at 200 px per 666 samples, so near x 261, inside the window around
            // 263. aVR's -0.4 mV gives -12.
            AssertPeak(bmp, 263, 0, 100, -12);
            // Column 3 starts at sample 1998. The pulse at 2120 is 122 samples in, about 37 px,
            // near x 637, and V4's 0.3 mV gives 9.
            AssertPeak(bmp, 638, 0, 100, 9);
            // Rows 3 and 4 are rhythm strips: -9 px is V1's -0.3 mV and 18 px is II's 0.6 mV,
            // still 30 px a mV.
            AssertPeak(bmp, 712, 300, 100, -9);
            AssertPeak(bmp, 712, 400, 100, 18);
        }

        [Fact]
        public void GainScalesTheTraces()
        {
            ImageManipulator man = View(out Bitmap bmp);
            // Gain 3 reads back as Gain5, and II's 0.6 mV falls from 18 px to 9, half the Gain10
            // scale.
            bmp = Redraw(man, "Gain", "3");

            Assert.Equal("Gain5", man.GetPropertyInImage("Gain"));
            AssertPeak(bmp, 39, 50, 50, 9);
        }

        [Fact]
        public void GridTypeDropsTheFineLinesOrAll()
        {
            ImageManipulator man = View(out Bitmap bmp);

            // 5 mm line at x = 60, 1 mm line at x = 63
            bmp = Redraw(man, "GridType", "2");
            // The 58 to 60 range allows for antialiasing of the 5 mm line, and 61 to 64 covers
            // where the 1 mm line was drawn.
            Assert.True(Tinted(bmp, 58, 60, 40));
            Assert.False(Tinted(bmp, 61, 64, 40));

            bmp = Redraw(man, "GridType", "0");
            Assert.Equal("None", man.GetPropertyInImage("GridType"));
            Assert.False(Tinted(bmp, 58, 64, 40));
        }

        [Fact]
        public void ColorsDrawLimeOnBlack()
        {
            ImageManipulator man = View(out Bitmap bmp);
            // Colors 3 paints the paper black. Column 200 lies in row 1, whose baseline is at y
            // 75, so y 70 to 80 crosses the trace, and green exceeding red by more than 100 marks
            // lime.
            bmp = Redraw(man, "Colors", "3");

            Assert.Equal("Gray_Green", man.GetPropertyInImage("Colors"));
            Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(61, 40).ToArgb());
            Assert.Contains(Enumerable.Range(70, 11), y => bmp.GetPixel(200, y).G - bmp.GetPixel(200, y).R > 100);
        }

        [Fact]
        public void WithoutAntiAliasingOnlyThePlainColoursAreDrawn()
        {
            ImageManipulator man = View(out Bitmap bmp);
            // Counts distinct colours in a 20 x 20 patch; antialiasing blends line edges into many
            // shades.
            Func<Bitmap, int> colours = b => Enumerable.Range(30, 20).SelectMany(x => Enumerable.Range(10, 20).Select(y => b.GetPixel(x, y))).Distinct().Count();
            Assert.True(colours(bmp) > 4);

            // Paper, two grid colours and the trace
            bmp = Redraw(man, "AntiAliasing", "false");
            Assert.Equal("FALSE", man.GetPropertyInImage("AntiAliasing"));
            Assert.Equal(4, colours(bmp));
        }

        [Fact]
        public void DiagnosticsEndWithTheReaderOrAnUnconfirmedNotice()
        {
            // Two text statements surround a measurement item; only the text statements reach
            // Diagnostics, joined by CRLF.
            string statements = Sq("0040,b020", "(0070,0006) ST [Sinus rhythm]\n", Measure("Heart Rate", 72), "(0070,0006) ST [Normal ECG]\n");

            // With the reader element (0008,1060) the last line names the reader; without it that
            // line carries the unconfirmed notice.
            ImageManipulator man = View(out Bitmap bmp, "(0008,1060) PN [Smith^John]\n" + statements);
            Assert.Equal("Sinus rhythm\r\nNormal ECG\r\nReviewed by Smith^John", man.GetPropertyInImage("Diagnostics"));

            man = View(out bmp, statements);
            Assert.Equal("Sinus rhythm\r\nNormal ECG\r\nUNCONFIRMED AUTOMATED INTERPRETATION", man.GetPropertyInImage("Diagnostics"));
        }

        [Fact]
        public void ECGDataGivesTheMeasurementsAndZeroOr999WhereAbsent()
        {
            // Each measurement given fills its slot. The missing PR and QRS durations print 0,
            // while the missing P and T axes print 999, and QT and QTc share one line as 380/410.
            ImageManipulator man = View(out Bitmap bmp, Sq("0040,b020", Measure("Heart Rate", 72), Measure("QT Interval", 380), Measure("QTc Interval", 410), Measure("QRS Axis", -30)));

            Assert.Equal("Vent rate:  72  BPM\nPR int:     0   ms\nQRS dur:    0   ms\nQT\\QTc:     380/410 ms\nP-R-T axes: 999 -30 999", man.GetPropertyInImage("ECGData"));
        }
    }
}
