using System.Drawing;
using System.IO;

namespace DICOMViewLibrary
{
    /// <summary>
    /// The user tool that implements scroll functionality: a vertical drag steps through the
    /// frames and on into the next or previous file
    /// </summary>
    public class ScrollUserTool : IUserToolInterface
    {
        /// <summary>
        /// The managing image manipulator
        /// </summary>
        private ImageManipulator _ImageManipulator;
        /// <summary>
        /// Pointer height at the previous press or move; only vertical drags count
        /// </summary>
        private int _LastY;
        private bool _MouseDown;

        /// <summary>
        /// Returns the tool type
        /// </summary>
        /// <returns>The tool type</returns>
        public UserTools GetMyType()
        {
            return UserTools.Scroll;
        }

        /// <summary>
        /// Mouse down notification event
        /// </summary>
        /// <param name="MouseX">Mouse coordinate in the child plan</param>
        /// <param name="MouseY">Mouse coordinate in the child plan</param>
        public void MouseDown(int MouseX, int MouseY)
        {
            _MouseDown = true;
            _LastY = MouseY;
        }
        /// <summary>
        /// Mouse up notification event
        /// </summary>
        /// <param name="MouseX">Mouse coordinate in the child plan</param>
        /// <param name="MouseY">Mouse coordinate in the child plan</param>
        public void MouseUp(int MouseX, int MouseY)
        {
            _MouseDown = false;
        }
        /// <summary>
        /// Mouse move notification event. The tool draws the new frame itself.
        /// </summary>
        /// <param name="MouseX">Mouse coordinate in the child plan</param>
        /// <param name="MouseY">Mouse coordinate in the child plan</param>
        /// <param name="BitmapToDraw">The bitmap that should be modified</param>
        /// <returns>True if another frame is shown, false otherwise</returns>
        public bool MouseMove(int MouseX, int MouseY, ref Bitmap BitmapToDraw)
        {
            if (_MouseDown && _ImageManipulator.HasImage && MouseY != _LastY)
            {
                int totalFramesIndex = _ImageManipulator.TotalFramesIndex;

                // One frame a move: downwards to the next, upwards to the previous. False means
                // another file is current and must be loaded.
                bool sameFile = MouseY > _LastY
                    ? _ImageManipulator.NextFrame(-1, -1, true, ref BitmapToDraw)
                    : _ImageManipulator.PreviuosFrame(-1, -1, true, ref BitmapToDraw);

                if (!sameFile)
                {
                    _ImageManipulator.SetCurrentImage();
                    _ImageManipulator.ViewCurrentFile(-1, -1, true, false, null, ref BitmapToDraw, null);
                }

                _LastY = MouseY;

                return totalFramesIndex != _ImageManipulator.TotalFramesIndex;
            }

            return false;
        }

        /// <summary>
        /// Default cursor for this tool
        /// </summary>
        /// <returns>Always null</returns>
        public MemoryStream GetCursor()
        {
            return null;
        }
        /// <summary>
        /// The constructor
        /// </summary>
        /// <param name="imgMan">The managing image manipulator</param>
        public ScrollUserTool(ImageManipulator imgMan)
        {
            _ImageManipulator = imgMan;
        }
    }
}
