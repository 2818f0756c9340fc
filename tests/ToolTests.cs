/*
 * Drives the interactive tools of ImageManipulator on a four-quadrant test image. Each Start
 * method selects CurrentUserTool, MouseDown on that tool begins a drag, and MouseMoveHandler
 * applies the move; it returns false before MouseDown and when a step is refused. Zoom, fit,
 * one-to-one, flips and rotations are also called directly, and DisplayParameters' static point
 * helpers are checked on their own. Grey levels come from DicomFiles.Quadrants in the order top
 * left, bottom left, top right and bottom right, with levels 500, 1500, 2500 and 3500.
 */
using System.Drawing;
using DICOMViewerDAL;
using Xunit;

namespace DICOMViewLibrary.Tests
{
    /// <summary>
    /// Window/level, LUTs, zoom, pan, scroll, cine, flip and rotate on a 128 x 128 image shown in
    /// a 256 x 256 view
    /// </summary>
    public class ToolTests
    {
        /// <summary>
        /// Frames and Extra pass straight to DicomFiles.Image; Extra holds further dump lines for
        /// the file.
        /// </summary>
        private static ImageManipulator View(out Bitmap View, int Frames = 1, string Extra = "")
        {
            return DicomFiles.View(out View, DicomFiles.Describe(DicomFiles.Image(Frames, 0, Extra), Frames));
        }

        [Fact]
        public void Contrast_DragChangesTheWindowAndResetGoesBackToTheFile()
        {
            ImageManipulator manipulator = View(out Bitmap view);
            manipulator.StartContrast();
            Assert.NotEmpty(manipulator.CurrentUserTool.GetCursor().ToArray());
            // A move before MouseDown changes nothing and returns false.
            Assert.False(manipulator.MouseMoveHandler(10, 10, ref view));

            // 4000 px left narrows the width to 1000; 1000 px down raises the centre to 3500.
            manipulator.CurrentUserTool.MouseDown(0, 0);
            // The drag changes the window one unit a pixel from the file's 5000 wide, 2500 centre:
            // 5000 - 4000 = 1000 and 2500 + 1000 = 3500.
            Assert.True(manipulator.MouseMoveHandler(-4000, 1000, ref view));
            manipulator.CurrentUserTool.MouseUp(-4000, 1000);
            Assert.Equal(new[] { 1000.0, 3500.0 }, new[] { manipulator.CurrentDisplayParameters.WindowWidth, manipulator.CurrentDisplayParameters.WindowCenter });
            // The window now spans 3000 to 4000, so the 500 and 1500 quadrants fall below it and
            // turn black, and 3500, its middle, comes out near 127.
            int[] greys = DicomFiles.Quadrants(view);
            Assert.Equal(new[] { 0, 0 }, new[] { greys[0], greys[1] });
            Assert.InRange(greys[3], 125, 130);
            // After MouseUp a move no longer counts as a drag.
            Assert.False(manipulator.MouseMoveHandler(0, 0, ref view));

            // Dragging past the limits keeps the width at 0 or more.
            manipulator.CurrentUserTool.MouseDown(0, 0);
            manipulator.MouseMoveHandler(-70000, 0, ref view);
            Assert.Equal(0, manipulator.CurrentDisplayParameters.WindowWidth);

            // The width is set directly, then SetWindow and ShowCurrentFrame apply it. The window
            // spans 2500 to 4500 around 3500, so the 500 quadrant stays black.
            manipulator.CurrentDisplayParameters.WindowWidth = 2000;
            manipulator.SetWindow();
            manipulator.ShowCurrentFrame(256, 256, true, true, ref view);
            Assert.Equal(0, DicomFiles.Quadrants(view)[0]);

            // ResetDisplayParemeters goes back to the file's window and redraws through the ref
            // bitmap.
            manipulator.ResetDisplayParemeters(ref view);
            Assert.Equal(2500, manipulator.CurrentDisplayParameters.WindowCenter);
            ViewTests.AssertLevels(DicomFiles.Quadrants(view), 500, 1500, 2500, 3500);
        }

        [Fact]
        public void LUTs_AreListedAndTheSelectedOneDrawsTheImage()
        {
            // A LUT item template with a descriptor of 2 entries, first mapped value 2000 and 16
            // bits; {0} is its explanation and {1} its two entries.
            const string lut = "(fffe,e000) na (Item with undefined length)\n(0028,3002) US 2\\2000\\16\n(0028,3003) LO {0}\n(0028,3006) US {1}\n(fffe,e00d) na (ItemDelimitationItem)\n";
            ImageManipulator manipulator = View(out Bitmap view, 1, "(0028,3010) SQ (Sequence with undefined length)\n" +
                string.Format(lut, "Rising", "0\\65535") + string.Format(lut, "Falling", "65535\\0") + "(fffe,e0dd) na (SequenceDelimitationItem)");

            // Both LUTs are listed in file order, and a file with LUTs starts with one selected.
            Assert.Equal(new[] { "Rising", "Falling" }, manipulator.GetLUTS());
            Assert.True(manipulator.LUTSelected);

            // With the falling LUT, levels up to 2000 take its first entry and those above take
            // its last. So 500 and 1500 become white and 2500 and 3500 black.
            manipulator.SelectLUT(1);
            manipulator.ShowCurrentFrame(256, 256, true, true, ref view);
            Assert.Equal(new[] { 255, 255, 0, 0 }, DicomFiles.Quadrants(view));

            manipulator.ResetDisplayParemeters(ref view);
            // The reset returns to the rising LUT, giving the opposite pattern rather than the
            // file window's greys.
            Assert.Equal(new[] { 0, 0, 255, 255 }, DicomFiles.Quadrants(view));

            // SetWindow turns the LUT off in favour of window and level.
            manipulator.SetWindow();
            Assert.False(manipulator.LUTSelected);
        }

        [Fact]
        public void Zoom_ScalesTheImageAndFitsOrShowsItOneToOne()
        {
            ImageManipulator manipulator = View(out Bitmap view);

            // Zoom takes a percentage change of size, so +100 doubles the 128 px image to 256.
            manipulator.Zoom(100, ref view);
            Assert.Equal(new[] { 2F, 256F }, new[] { manipulator.CurrentDisplayParameters.Zoom, manipulator.CurrentScaledWidth });
            // Left of the image shown 1:1, now the bottom left quadrant at twice the size.
            ViewTests.AssertLevels(new int[] { view.GetPixel(40, 140).R }, 1500);

            // Sizes under 100 px are refused.
            manipulator.Zoom(-99, ref view);
            // -99 % would shrink 256 px to about 3, below the 100 px floor, so the zoom stays 2.
            Assert.Equal(2F, manipulator.CurrentDisplayParameters.Zoom);

            // OneToOne gives 128 px. FitToScreen then scales into the 256 px box, a relation of 2,
            // and sets the user zoom back to 1.
            manipulator.OneToOne(ref view);
            Assert.Equal(128, manipulator.CurrentScaledWidth);
            manipulator.FitToScreen(ref view);
            Assert.Equal(new[] { 2F, 1F }, new[] { manipulator.CurrentRelation, manipulator.CurrentDisplayParameters.Zoom });

            manipulator.StartZoom();
            Assert.False(manipulator.MouseMoveHandler(0, 50, ref view));
            manipulator.CurrentUserTool.MouseDown(0, 100);
            // The zoom drag takes one percent a pixel moved since the last position, with upward
            // moves enlarging. So 50 px up from y 100 enlarges the fitted 256 px by 50 %, to 384.
            Assert.True(manipulator.MouseMoveHandler(0, 50, ref view));
            Assert.Equal(384, manipulator.CurrentScaledWidth);
            // 200 px down is kept to -99 %, and that size is refused.
            Assert.False(manipulator.MouseMoveHandler(0, 250, ref view));
            Assert.Equal(384, manipulator.CurrentScaledWidth);
        }

        [Fact]
        public void Pan_DragMovesTheVisiblePartOfAZoomedImage()
        {
            ImageManipulator manipulator = View(out Bitmap view);
            manipulator.Zoom(100, ref view);
            manipulator.Zoom(100, ref view);
            // 512 px in the box: the halves meet at x 128, so x 140 is on the right.
            ViewTests.AssertLevels(new int[] { view.GetPixel(140, 60).R }, 2500);

            manipulator.StartPan();
            Assert.False(manipulator.MouseMoveHandler(120, 100, ref view));
            // A 20 px drag to the right sets ShiftX to 20 and moves the halves' meeting line to x
            // 148. That puts x 140 in the top-left 500 quadrant.
            manipulator.CurrentUserTool.MouseDown(100, 100);
            Assert.True(manipulator.MouseMoveHandler(120, 100, ref view));
            Assert.Equal(20, manipulator.CurrentDisplayParameters.ShiftX);
            ViewTests.AssertLevels(new int[] { view.GetPixel(140, 60).R }, 500);

            // A shift that takes the image out of the box is refused.
            Assert.False(manipulator.IsShiftAllowed(600, 0));
            Assert.False(manipulator.MouseMoveHandler(700, 100, ref view));
            Assert.Equal(20, manipulator.CurrentDisplayParameters.ShiftX);
        }

        [Fact]
        public void Scroll_DragStepsThroughFramesAndFiles()
        {
            ImageManipulator manipulator = DicomFiles.View(out Bitmap view, DicomFiles.Describe(DicomFiles.Image(2), 2), DicomFiles.Describe(DicomFiles.Image(1, 2), 1));
            manipulator.StartScroll();
            Assert.False(manipulator.MouseMoveHandler(0, 5, ref view));

            manipulator.CurrentUserTool.MouseDown(0, 0);
            // Every 5 px of drag steps one frame, first to file 0's second frame (1500), then on
            // into file 1 (2500).
            Assert.True(manipulator.MouseMoveHandler(0, 5, ref view));
            ViewTests.AssertLevels(DicomFiles.Quadrants(view), 1500);
            Assert.True(manipulator.MouseMoveHandler(0, 10, ref view));
            Assert.Equal(1, manipulator.CurrentFileIndex);
            ViewTests.AssertLevels(DicomFiles.Quadrants(view), 2500);
            Assert.False(manipulator.MouseMoveHandler(0, 20, ref view));

            Assert.True(manipulator.MouseMoveHandler(0, 15, ref view));
            Assert.Equal(0, manipulator.CurrentFileIndex);
            ViewTests.AssertLevels(DicomFiles.Quadrants(view), 500);
        }

        [Fact]
        public void Cine_TimesFramesFromTheFileRate()
        {
            ImageFile file = DicomFiles.Describe(DicomFiles.Image(2), 2);
            file.FrameRate = 25;
            ImageManipulator manipulator = DicomFiles.View(out Bitmap view, file);
            manipulator.StartCine();

            CineParameters cine = manipulator.CurrentCineParameters;
            // Copying the file's 25 fps gives 1000 / 25 = 40 ms a frame and 2 x 40 = 80 ms for the
            // two-frame loop; the interval is 36 ms.
            cine.CurrentFrameRate = manipulator.FrameRateFromCurrentFile;
            // While the cine tool runs, the property returns the same object, so setting the rate
            // on it changes the manipulator's own parameters.
            Assert.Same(cine, manipulator.CurrentCineParameters);
            Assert.Equal(new[] { 36.0, 40.0, 80.0 }, new[] { cine.CurrentFrameInterval, cine.CurrentFrameTime, cine.CurrentLoopTime });
            Assert.False(manipulator.MouseMoveHandler(0, 0, ref view));

            // A rate of 0 falls back to one frame a second, giving a 1000 ms interval and a 2000
            // ms loop.
            cine.CurrentFrameRate = 0;
            Assert.Equal(new[] { 1000.0, 2000.0 }, new[] { cine.CurrentFrameInterval, cine.CurrentLoopTime });

            Assert.True(manipulator.ResetCurrentUserTool(UserTools.Cine));
            // After the reset, every read of CurrentCineParameters gives a new object.
            Assert.NotSame(manipulator.CurrentCineParameters, manipulator.CurrentCineParameters);
        }

        [Fact]
        public void FlipAndRotate_TurnTheImage()
        {
            ImageManipulator manipulator = View(out Bitmap view);

            manipulator.FlipHorizontally(ref view);
            // FlipHorizontally swaps left and right: the top-left now shows 2500, the level that
            // was top right.
            ViewTests.AssertLevels(DicomFiles.Quadrants(view), 2500, 3500, 500, 1500);
            manipulator.FlipVertically(ref view);
            ViewTests.AssertLevels(DicomFiles.Quadrants(view), 3500, 2500, 1500, 500);
            manipulator.FlipHorizontally(ref view);
            manipulator.FlipVertically(ref view);

            // Clockwise: the bottom left comes to the top left.
            manipulator.Rotate90(ref view);
            // Clockwise, the new top left is the old bottom left (1500), the new bottom left the
            // old bottom right (3500), the new top right the old top left (500) and the new bottom
            // right the old top right (2500).
            ViewTests.AssertLevels(DicomFiles.Quadrants(view), 1500, 3500, 500, 2500);
            manipulator.RotateMinus90(ref view);
            manipulator.RotateMinus90(ref view);
            // One turn clockwise and two back give -90, which is kept as 270.
            Assert.Equal(270, manipulator.CurrentDisplayParameters.Rotate);
            ViewTests.AssertLevels(DicomFiles.Quadrants(view), 2500, 500, 3500, 1500);

            Point centre = new Point(100, 100);
            // With y growing downward, 30 px right of the centre turned by 90 becomes 30 px below
            // it, which is a clockwise turn on screen.
            Assert.Equal(new Point(100, 130), DisplayParameters.RotatePoint(new Point(130, 100), centre, 90));
            // A horizontal flip mirrors x about the centre: 2 x 100 - 30 = 170.
            Assert.Equal(new Point(170, 40), DisplayParameters.AdjustPoint(centre, new Point(30, 40), true, false, 0));
            // 180 degrees mirrors both axes: x 170 and y 2 x 100 - 40 = 160.
            Assert.Equal(new Point(170, 160), DisplayParameters.AdjustPoint(centre, new Point(30, 40), false, false, 180));
            // At 90 degrees a horizontal flip mirrors Y before the point is turned by 270.
            Assert.Equal(DisplayParameters.RotatePoint(new Point(30, 160), centre, 270), DisplayParameters.AdjustPoint(centre, new Point(30, 40), true, false, 90));
        }
    }
}
