using System.Drawing;
using System.IO;

namespace DICOMViewLibrary
{
    /// <summary>
    /// A user tool that the image manipulator drives from the mouse events of its view
    /// </summary>
    public interface IUserToolInterface
    {
        /// <summary>
        /// Retrieves tool type
        /// </summary>
        UserTools GetMyType();
        /// <summary>
        /// Mouse down notification event
        /// </summary>
        void MouseDown(int MouseX, int MouseY);
        /// <summary>
        /// Mouse up notification event
        /// </summary>
        void MouseUp(int MouseX, int MouseY);
        /// <summary>
        /// Mouse move notification event
        /// </summary>
        /// <returns>True if the bitmap was modified, false otherwise</returns>
        bool MouseMove(int MouseX, int MouseY, ref Bitmap BitmapToDraw);
        /// <summary>
        /// Default cursor for this tool, or null
        /// </summary>
        MemoryStream GetCursor();
    }
}
