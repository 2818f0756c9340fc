using System.Collections.Generic;
using System.Drawing;
using DICOMViewerDAL;

namespace DICOMViewLibrary
{
    /// <summary>
    /// An image that the image manipulator loads from a file and draws frame by frame
    /// </summary>
    public interface IBaseImage
    {
        /// <summary>
        /// Width of the image
        /// </summary>
        int Width { get; set; }
        /// <summary>
        /// Height of the image
        /// </summary>
        int Height { get; set; }
        /// <summary>
        /// Does the image has LUTs?
        /// </summary>
        bool IsLUT { get; set; }
        /// <summary>
        /// Retrives bound GSPS s
        /// </summary>
        List<DICOMPresentationModule> DICOMPresentationModules { get; }

        /// <summary>
        /// Loads the image from file
        /// </summary>
        /// <param name="imgPath">File path</param>
        /// <param name="SOPInstanceUID">The current SOP instance unique ID</param>
        /// <param name="resModule">Associated annotation GSPS</param>
        void LoadFile(string imgPath, string SOPInstanceUID, List<DICOMPresentationModule> resModule);
        /// <summary>
        /// Checks if the image has GSPS bound
        /// </summary>
        bool IsGSPSSelected();
        /// <summary>
        /// Retrieves the path to the GSPS file that is bound to this image
        /// </summary>
        string GetGSPSFilePath();
        /// <summary>
        /// Lets the loaded image go
        /// </summary>
        void InitImage();
        /// <summary>
        /// Checks if the image has been successfully loaded
        /// </summary>
        bool IsImageLoaded();
        /// <summary>
        /// Retrieves the bitmap of a frame
        /// </summary>
        /// <param name="FrameNum">The 0-based frame number</param>
        Bitmap GetFrameBitmap(int FrameNum);
        /// <summary>
        /// Modified the values of window center and window width of image
        /// </summary>
        void SetWindow(double WC, double WW);
        /// <summary>
        /// Retrieves the values of window center and window width of image
        /// </summary>
        void GetWindow(out double wc, out double ww);
        /// <summary>
        /// Releases what the image holds
        /// </summary>
        void CleanMemory();
        /// <summary>
        /// Sets a named property of the image
        /// </summary>
        /// <returns>True if the property changed</returns>
        bool SetProperty(string PropertyName, string PropertyValue);
        /// <summary>
        /// Gets a named property of the image
        /// </summary>
        string GetProperty(string PropertyName);
        /// <summary>
        /// Retrieves the VOI LUTs
        /// </summary>
        string[] GetLUTS();
        /// <summary>
        /// Selects the VOI LUT to be used
        /// </summary>
        void SelectLUT(int LUTIndex);
    }
}
