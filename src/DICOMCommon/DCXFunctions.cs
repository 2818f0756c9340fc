using System.Runtime.InteropServices;
using rzdcxLib;

namespace DICOMCommon
{
    /// <summary>
    /// Helpers over RZDCX objects
    /// </summary>
    public static class DCXFunctions
    {
        /// <summary>
        /// Reads an element of a DICOM object as text
        /// </summary>
        /// <param name="dicomObject">The DICOM object</param>
        /// <param name="tag">The element tag, e.g. 0x00080016</param>
        /// <param name="ThrowIfAbsent">True to let the toolkit's error through when the element is absent</param>
        /// <returns>The value, or an empty string when the element is absent</returns>
        public static string GetElementValueAsString(DCXOBJ dicomObject, int tag, bool ThrowIfAbsent)
        {
            try
            {
                return dicomObject.getElementByTag(tag).Value.ToString();
            }
            catch (COMException) when (!ThrowIfAbsent)
            {
                return string.Empty;
            }
        }
    }
}
