using System.Drawing;
using System.IO;

namespace DICOMViewLibrary
{
    /// <summary>
    /// The user tool that implements pan functionality: a drag moves a zoomed image in its box
    /// </summary>
    public class PanUserTool : IUserToolInterface
    {
        /// <summary>
        /// The managing image manipulator
        /// </summary>
        private ImageManipulator _ImageManipulator;
        /// <summary>
        /// Pointer position at the previous press or applied move
        /// </summary>
        private int _LastX;
        private int _LastY;
        private bool _MouseDown;

        /// <summary>
        /// Returns the tool type
        /// </summary>
        /// <returns>The tool type</returns>
        public UserTools GetMyType()
        {
            return UserTools.Pan;
        }

        /// <summary>
        /// Mouse down notification event
        /// </summary>
        /// <param name="MouseX">Mouse coordinate in the child plan</param>
        /// <param name="MouseY">Mouse coordinate in the child plan</param>
        public void MouseDown(int MouseX, int MouseY)
        {
            _MouseDown = true;
            _LastX = MouseX;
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
        /// <returns>True if the image was shifted, false otherwise</returns>
        public bool MouseMove(int MouseX, int MouseY, ref Bitmap BitmapToDraw)
        {
            if (_MouseDown && _ImageManipulator.HasImage)
            {
                int shiftX = MouseX - _LastX;
                int shiftY = MouseY - _LastY;
                DisplayParameters parameters = _ImageManipulator.CurrentDisplayParameters;

                // A shift that would move the image out of its box is refused, and the reference
                // point stays where the last applied move left it.
                if ((shiftX != 0 || shiftY != 0) && _ImageManipulator.IsShiftAllowed(parameters.ShiftX + shiftX, parameters.ShiftY + shiftY))
                {
                    parameters.ShiftX += shiftX;
                    parameters.ShiftY += shiftY;
                    _ImageManipulator.ShiftStartPoint(shiftX, shiftY);

                    _LastX = MouseX;
                    _LastY = MouseY;

                    // The caller redraws with the shift.
                    return true;
                }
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
        public PanUserTool(ImageManipulator imgMan)
        {
            _ImageManipulator = imgMan;
        }
    }
}
