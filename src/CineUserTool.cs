using System.Linq;
using System.Drawing;
using System.IO;

namespace DICOMViewLibrary
{
    /// <summary>
    /// Defines the "cine" user tool, that rules the cine function into DCOM viewer
    /// </summary>
    public class CineUserTool : IUserToolInterface
    {
        /// <summary>
        /// The managing image manipulator
        /// </summary>
        private ImageManipulator _ImageManipulator;
        /// <summary>
        /// The current cine parameters
        /// </summary>
        private CineParameters _CurrentParameters;
        /// <summary>
        /// The current cine parameters
        /// </summary>
        public CineParameters CurrentCineParameters
        {
            get
            {
                // The same instance is returned, not a copy, so changes made by callers affect
                // this tool directly.
                return _CurrentParameters;
            }
            set
            {
                // This replaces the whole parameter set, including its frame count and playing
                // state.
                _CurrentParameters = value;
            }
        }

        /// <summary>
        /// Default cursor for this tool
        /// </summary>
        /// <returns>Always null</returns>
        public MemoryStream GetCursor()
        {
            // This tool supplies no cursor of its own, so callers must accept a null stream.
            return null;
        }
        /// <summary>
        /// The constructor
        /// </summary>
        /// <param name="imgMan">The managing image manipulator</param>
        public CineUserTool(ImageManipulator imgMan)
        {
            _ImageManipulator = imgMan;
            // The frame count is read once here. If the manipulator later holds a different number
            // of frames, assign new parameters through CurrentCineParameters.
            _CurrentParameters = new CineParameters(imgMan.FramesCount);
        }

        /// <summary>
        /// Retrieves tool type
        /// </summary>
        /// <returns>The tool type</returns>
        public UserTools GetMyType()
        {
            // This value identifies the tool to its owner, which matches it against the UserTools
            // enumeration.
            return UserTools.Cine;
        }

        /// <summary>
        /// Notification sent from parent on mouse event
        /// </summary>
        /// <param name="MouseX">Mouse coordinate in parent plan</param>
        /// <param name="MouseY">Mouse coordinate in parent plan</param>
        public void MouseDown(int MouseX, int MouseY)
        {
        }
        /// <summary>
        /// Mouse up notification event
        /// </summary>
        /// <param name="MouseX">Mouse coordinate in the child plan</param>
        /// <param name="MouseY">Mouse coordinate in the child plan</param>
        public void MouseUp(int MouseX, int MouseY)
        {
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
            // Mouse input never changes the cine state or the bitmap, so this always reports that
            // there is nothing to redraw.
            return false;
        }

    }
}
