using System.Drawing;
using System.IO;

namespace DICOMViewLibrary
{
    /// <summary>
    /// The user tool that implements contrast modify functionality
    /// </summary>
    public class ContrastUserTool : IUserToolInterface
    {
        /// <summary>
        /// The managing image manipulator
        /// </summary>
        private ImageManipulator _ImageManipulator;
        /// <summary>
        /// Pointer position at the previous press or move. Each move applies only the delta from
        /// this point.
        /// </summary>
        private int lastX;
        private int lastY;
        private bool mouseDown;

        /// <summary>
        /// Returns the tool type
        /// </summary>
        /// <returns>The tool type</returns>
        public UserTools GetMyType()
        {
            return UserTools.Contrast;
        }

        /// <summary>
        /// Mouse down notification event
        /// </summary>
        /// <param name="MouseX">Mouse coordinate in the child plan</param>
        /// <param name="MouseY">Mouse coordinate in the child plan</param>
        public void MouseDown(int MouseX, int MouseY)
        {
            // The press position is recorded so the first move measures its delta from the press
            // point, not from a stale position.
            mouseDown = true;
            lastX = MouseX;
            lastY = MouseY;
        }
        /// <summary>
        /// Mouse up notification event
        /// </summary>
        /// <param name="MouseX">Mouse coordinate in the child plan</param>
        /// <param name="MouseY">Mouse coordinate in the child plan</param>
        public void MouseUp(int MouseX, int MouseY)
        {
            mouseDown = false;
        }
        /// <summary>
        /// Mouse move notification event
        /// </summary>
        /// <param name="MouseX">Mouse coordinate in the child plan</param>
        /// <param name="MouseY">Mouse coordinate in the child plan</param>
        /// <param name="BitmapToDraw">The bitmap that should be modified</param>
        /// <returns>True if the bitmap was modified, false otherwise</returns>
        public bool MouseMove(int MouseX, int MouseY, ref Bitmap BitmapToDraw)
        {
            // Moves without a pressed button, or with no image loaded, are ignored and report that
            // there is nothing to redraw.
            if (mouseDown && _ImageManipulator.HasImage)
            {
                // One screen pixel changes the value by one unit. Dragging 10 px right and 5 px
                // down widens the window by 10 and raises the center by 5.
                _ImageManipulator.CurrentDisplayParameters.WindowWidth += MouseX - lastX;
                _ImageManipulator.CurrentDisplayParameters.WindowCenter += MouseY - lastY;
                // Width is clamped to 0..65536 and center to -65536..65536, whatever the drag
                // distance.
                if (_ImageManipulator.CurrentDisplayParameters.WindowWidth < 0)
                   _ImageManipulator.CurrentDisplayParameters.WindowWidth = 0;
                if (_ImageManipulator.CurrentDisplayParameters.WindowWidth > 65536)
                    _ImageManipulator.CurrentDisplayParameters.WindowWidth = 65536;
                if (_ImageManipulator.CurrentDisplayParameters.WindowCenter < -65536)
                    _ImageManipulator.CurrentDisplayParameters.WindowCenter = -65536;
                if (_ImageManipulator.CurrentDisplayParameters.WindowCenter > 65536)
                    _ImageManipulator.CurrentDisplayParameters.WindowCenter = 65536;

                // The reference point moves only after the deltas are applied. Otherwise the same
                // distance would be added again on every move.
                lastX = MouseX;
                lastY = MouseY;

                // True asks the caller to redraw. The bitmap itself is not touched here; only the
                // display parameters change.
                return true;

            }

            return false;
        }

        /// <summary>
        /// Default cursor for this tool
        /// </summary>
        /// <returns>Not null</returns>
        public MemoryStream GetCursor()
        {
            // A new stream is created on every call, and the caller owns it.
            MemoryStream memoryStream = new MemoryStream(ImgResources.CursorContrast);
            return memoryStream;
        }
        /// <summary>
        /// The constructor
        /// </summary>
        /// <param name="imgMan">The managing image manipulator</param>
        public ContrastUserTool(ImageManipulator imgMan)
        {
            _ImageManipulator = imgMan;
        }
    }
}
