using System;
using System.Drawing;
using System.IO;

namespace DICOMViewLibrary
{
    /// <summary>
    /// The user tool that implements zoom functionality: a vertical drag zooms in upwards and out
    /// downwards
    /// </summary>
    public class ZoomUserTool : IUserToolInterface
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
            return UserTools.Zoom;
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
        /// Mouse move notification event
        /// </summary>
        /// <param name="MouseX">Mouse coordinate in the child plan</param>
        /// <param name="MouseY">Mouse coordinate in the child plan</param>
        /// <param name="BitmapToDraw">The bitmap that should be modified</param>
        /// <returns>True if the zoom changed, false otherwise</returns>
        public bool MouseMove(int MouseX, int MouseY, ref Bitmap BitmapToDraw)
        {
            if (_MouseDown && _ImageManipulator.HasImage)
            {
                // One screen pixel is one percent. The step is kept within -99..99, where Zoom
                // scales in proportion to it.
                int percents = Math.Max(-99, Math.Min(99, _LastY - MouseY));
                float zoom = _ImageManipulator.CurrentDisplayParameters.Zoom;

                if (percents != 0)
                    _ImageManipulator.Zoom(percents, ref BitmapToDraw);

                _LastY = MouseY;

                // Zoom refuses sizes out of its range, which leaves the zoom as it was.
                return zoom != _ImageManipulator.CurrentDisplayParameters.Zoom;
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
        public ZoomUserTool(ImageManipulator imgMan)
        {
            _ImageManipulator = imgMan;
        }
    }
}
