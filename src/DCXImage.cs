using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing.Imaging;
using System.Drawing;
using rzdcxLib;
using DICOMViewerDAL;

namespace DICOMViewLibrary
{
    /// <summary>
    /// DCX image model
    /// </summary>
    public class DCXImage : IBaseImage
    {
        /// <summary>
        /// Aquired after Load
        /// </summary>
        private rzdcxLib.DCXIMG _InitImg = null;
        /// <summary>
        /// Aquired after GetBitmap
        /// </summary>
        private System.Drawing.Bitmap bit = null;
        /// <summary>
        /// Cache key for the frame currently held in bit. LoadFile sets it to -1 so the first
        /// request always extracts.
        /// </summary>
        private int _LastExtractedFrameNum = 0;
        private System.Drawing.Imaging.BitmapData bitmapData = null;
        /// <summary>
        /// Annotation GSPS s
        /// </summary>
        private List<DICOMPresentationModule> _DICOMPresentationModules = null;
        /// <summary>
        /// Annotations GSPS belongs to this image instance UID
        /// </summary>
        private string _SOPInstanceUID = null;
        private int _ImgCount;
        private int _Width;
        private int _Height;
        private bool _IsLUT;

        /// <summary>
        /// Retrives bound GSPS s
        /// </summary>
        public List<DICOMPresentationModule> DICOMPresentationModules
        {
            get
            {
                return _DICOMPresentationModules;
            }
        }
        /// <summary>
        /// Is Bitmap Black and White?
        /// </summary>
        public bool IsBlackWhite
        {
            get
            {
                return _IsBlackWhite;
            }
            set
            {
                _IsBlackWhite = value;
            }
        }
        /// <summary>
        /// Width of the image
        /// </summary>
        public int Width
        {
            get
            {
                return _Width;
            }
            set
            {
            }
        }
        /// <summary>
        /// Height of the image
        /// </summary>
        public int Height
        {
            get
            {
                return _Height;
            }
            set
            {
            }
        }
        /// <summary>
        /// Does the image has LUTs?
        /// </summary>
        public bool IsLUT
        {
            get
            {
                return _IsLUT;
            }
            set
            {
                _IsLUT = value;
            }
        }

        /// <summary>
        /// Loads the image from file
        /// </summary>
        /// <param name="imgPath">File path</param>
        /// <param name="SOPInstanceUID">The current SOP instance unique ID</param>
        /// <param name="resModule">Associated annotation GSPS</param>
        public void LoadFile(string imgPath, string SOPInstanceUID, List<DICOMPresentationModule> resModule)
        {
            // Set to -1 so that any real frame number, including 0, misses the cache after a
            // reload.
            _LastExtractedFrameNum = -1;
            _InitImg = new DCXIMG();
            try
            {
                _InitImg.LoadFile(imgPath);
            }
            catch (Exception ex)
            {
                // On a load failure the COM object is released and a new exception is thrown. Only
                // the message is kept; the original exception type and stack are not.
                CleanMemory();
                GC.GetTotalMemory(true);
                GC.Collect();
                throw new Exception(ex.Message);
            }
            // These hold the file's size until a frame is downscaled, after which they report the
            // scaled size.
            _Width = _InitImg.width;
            _Height = _InitImg.Height;
            // True whenever the library reports VOI lookup tables, even if none is selected.
            _IsLUT = _InitImg.VOILookupTables != null;
            _DICOMPresentationModules = resModule;
            _SOPInstanceUID = SOPInstanceUID;
        }

        /// <summary>
        /// Checks if the image has GSPS bound
        /// </summary>
        /// <returns>True if image has GSPS bound to it, false otherwise</returns>
        public bool IsGSPSSelected()
        {
            return _DICOMPresentationModules != null;
        }

        /// <summary>
        /// Retrieves the path to the GSPS file that is bound to this image
        /// </summary>
        /// <returns>The path to the GSPS file</returns>
        public string GetGSPSFilePath()
        {
            // Requires at least one bound module. A null list, or an empty one, makes this throw,
            // so check IsGSPSSelected first.
            return _DICOMPresentationModules[0].FilePath;
        }

        /// <summary>
        /// Cleans the rzBuffer that is employed to Bitmap geenration
        /// </summary>
        public void InitImage()
        {
            // Drops the reference without calling ReleaseComObject, unlike CleanMemory.
            // IsImageLoaded then returns false.
            _InitImg = null;
        }

        /// <summary>
        /// Checks if the image has been successfully loaded
        /// </summary>
        /// <returns>True if the image is loaded, false otherwise</returns>
        public bool IsImageLoaded()
        {
            return _InitImg != null;
        }

        /// <summary>
        /// Retrieves the bitmap that has the same DICOM ImageNumber as the given FrameNum
        /// </summary>
        /// <param name="FrameNum">The DICOM image number</param>
        /// <returns>The bitmap or nothing, if any error occurs</returns>
        public Bitmap GetFrameBitmap(int FrameNum)
        {
            // A repeated request returns the same Bitmap instance. Disposing it would also
            // invalidate the cached frame.
            if (FrameNum != _LastExtractedFrameNum)
            {
                try
                {
                    bit = new Bitmap((int)_InitImg.width, (int)_InitImg.Height, PixelFormat.Format24bppRgb);

                    // The locked buffer is 24 bpp, so the library must write Stride × Height bytes
                    // at Scan0. The whole address is passed, so this holds in a 64-bit process too.
                    bitmapData = bit.LockBits(new Rectangle(0, 0, (int)_InitImg.width, (int)_InitImg.Height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                    _InitImg.GetBitmap(FrameNum, (bitmapData.Stride * bitmapData.Height), bitmapData.Scan0);
                    bit.UnlockBits(bitmapData);

                    // Presentation modules are drawn from the last to the first, so the first
                    // module in the list ends up on top.
                    _LastExtractedFrameNum = FrameNum;
                    //Now apply the annotations from GSPS
                    if (_DICOMPresentationModules != null)
                        if (_DICOMPresentationModules.Count > 0)
                            for (int i = _DICOMPresentationModules.Count - 1; i >= 0; i--)
                                _DICOMPresentationModules[i].DrawOnBitmap(bit, _SOPInstanceUID, FrameNum + 1);
                    // Dicom frame numbers start from 1, need to convert
                    //Scale Bitmap to screen size
                    if (!_IsBlackWhite && (bit.Width * bit.Height > 2560000))
                    {
                        // Colour frames above 2,560,000 pixels (1600 × 1600) are shrunk to fit
                        // inside 1600 × 1600, keeping their aspect ratio. A 4000 × 3000 frame gets
                        // min(0.4, 0.533) = 0.4 and becomes 1600 × 1200. Monochrome frames are
                        // never scaled.
                        float mRelation = CalculateRelation(1600, 1600, bit.Width, bit.Height);
                        Bitmap resBit = new Bitmap((int)(bit.Width * mRelation), (int)(bit.Height * mRelation), PixelFormat.Format24bppRgb);
                        using (Graphics g = Graphics.FromImage(resBit))
                        {
                            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                            // The scale transform maps the full-size source rectangle onto the
                            // smaller target bitmap.
                            g.ScaleTransform(mRelation, mRelation);
                            g.DrawImage(bit, new Rectangle(0, 0, bit.Width, bit.Height), new Rectangle(0, 0, bit.Width, bit.Height), GraphicsUnit.Pixel);
                        }
                        // The original frame is disposed only after it has been copied. From here
                        // on, Width and Height report the scaled size.
                        bit.Dispose();
                        bit = resBit;
                        _Width = bit.Width;
                        _Height = bit.Height;
                    }

                    // Every fifth extracted frame forces a full collection, so memory held by
                    // discarded bitmaps is reclaimed.
                    _ImgCount += 1;
                    if (_ImgCount == 5)
                    {
                        GC.GetTotalMemory(true);
                        GC.Collect();
                        _ImgCount = 0;
                    }
                    return bit;

                }
                catch (Exception)
                {
                    // Any failure gives null, including a call made after CleanMemory has cleared
                    // the image. The bitmap held, locked or half drawn, is released, and no frame
                    // stays cached.
                    if (bit != null)
                    {
                        bit.Dispose();
                        bit = null;
                    }
                    _LastExtractedFrameNum = -1;
                    return null;

                }
            }
            else
                return bit;
        }
        /// <summary>
        /// Computes the height and width relation
        /// </summary>
        /// <param name="NewWidth">The width of target canvas</param>
        /// <param name="NewHeight">The height of target canvas</param>
        /// <param name="OldWidth">The width of source canvas</param>
        /// <param name="OldHeight">The height of source canvas</param>
        /// <returns>The relation between the target height and width a the source height and width</returns>
        private float CalculateRelation(float NewWidth, float NewHeight, float OldWidth, float OldHeight)
        {
            // The smaller of the two ratios makes both dimensions fit inside the target.
            float relation = 1;

            float relW = NewWidth / OldWidth;
            relation = NewHeight / OldHeight;

            return Math.Min(relW, relation);
        }

        /// <summary>
        /// Modified the values of window center and window width of image
        /// </summary>
        /// <param name="WC">Window center</param>
        /// <param name="WW">Window width</param>
        public void SetWindow(double WC, double WW)
        {
            if (_InitImg != null)
                _InitImg.SetWindow(WC, WW);
            // The cache is invalidated so the last frame is extracted again with the new window.
            // The returned bitmap is discarded; only bit is refreshed.
            int tempLastFrame = _LastExtractedFrameNum;
            _LastExtractedFrameNum = -1;
            GetFrameBitmap(tempLastFrame);

        }
        /// <summary>
        /// Retrieves the values of window center and window width of image
        /// </summary>
        /// <param name="wc">Window center</param>
        /// <param name="ww">Window width</param>
        public void GetWindow(out double wc, out double ww)
        {
            // The out values must be assigned before they are passed by ref. This throws if no
            // image is loaded.
            ww = 0;
            wc = 0;
            _InitImg.GetWindow(ref wc, ref ww);
        }
        /// <summary>
        /// Releases COM object
        /// </summary>
        public void CleanMemory()
        {
            if (_InitImg != null)
            {
                // Releases a COM wrapper immediately rather than waiting for finalization; an
                // object that is not COM is only dropped. Setting the field to null makes
                // repeated calls do nothing.
                if (System.Runtime.InteropServices.Marshal.IsComObject(_InitImg))
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(_InitImg);
                _InitImg = null;
            }
        }

        /// <summary>
        /// No supported
        /// </summary>
        public bool SetProperty(string PropertyName, string PropertyValue)
        {
            return false;
        }
        /// <summary>
        /// No supported
        /// </summary>
        public string GetProperty(string PropertyName)
        {
            return "";
        }
        /// <summary>
        /// Retrieves the VOI LUTs
        /// </summary>
        /// <returns>The LUTs or nothing</returns>
        public string[] GetLUTS()
        {
            if (_InitImg != null)
            {
                if (_InitImg.VOILookupTables != null)
                {
                    // The cast assumes the library returns its table names as a string array.
                    return (string[])_InitImg.VOILookupTables;
                }
                else
                    return null;
            }
            return null;
        }

        /// <summary>
        /// Selects the VOI LUT to be used
        /// </summary>
        /// <param name="LUTIndex">The index of the LUT to be selected</param>
        public void SelectLUT(int LUTIndex)
        {
            if (_InitImg != null)
            {
                if (_InitImg.VOILookupTables != null)
                {
                    // The index is passed through without a range check. It is ignored when the
                    // image has no VOI tables. The cache is invalidated so the next request
                    // extracts the frame with the selected table.
                    _InitImg.VOI_LUT = LUTIndex;
                    _LastExtractedFrameNum = -1;
                }
            }
        }



        /// <summary>
        /// Defaults to true, so frames are never downscaled unless a caller sets this to false.
        /// </summary>
        private bool _IsBlackWhite = true;
    }
}
