/*
 * Class:  ImageManipulator
 * Purpose: Used to load and display a DICOM file, and being able to change 
 * the way image will be displayed
*/
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Reflection;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using rzdcxLib;
using DICOMViewerDAL;

namespace DICOMViewLibrary
{
    public class ImageManipulator
    {
        private System.Drawing.Pen _linePen = new Pen(Color.FromArgb(125, 125, 125), 1);

        #region Variables Declarations

        /// <summary>
        /// Describes the pixel format for each bitmap that creates for displaying images. It holds
        /// alpha because libgdiplus corrupts its heap when it rotates a bitmap without alpha that
        /// has been drawn into.
        /// </summary>
        public const PixelFormat imagePixelFormat = PixelFormat.Format32bppArgb;

        /// <summary>
        /// Contains a value that indicates whether a sequence of images is currently loading.
        /// </summary>
        public bool IsSequenceLoads;

        /// <summary>
        /// Represemts a current modular user tool that can affect on a displayed image.
        /// </summary>
        private IUserToolInterface _CurrentUserTool;

        /// <summary>
        /// Represents a set of parameters that can be changed by the user in order to change displayed image.
        /// </summary>
        private DisplayParameters _CurrentDisplayParameters;

        /// <summary>
        /// Represents a width of a container boxes where images will be loaded into.
        /// </summary>
        private int _boxWidth;

        /// <summary>
        /// Represents a height of a container boxes where images will be loaded into.
        /// </summary>
        private int _boxHeight;

        /// <summary>
        /// Represents a point from where displayed scaled image is beginning in picture box.
        /// </summary>
        private Point _StartPoint = new Point(0, 0);

        /// <summary>
        /// Represents a center point of displayed scaled image in picture box.
        /// </summary>
        private Point _CenterPoint = new Point(0, 0);

        /// <summary>
        /// Represents a declared image file from which needed frames will be loaded.
        /// </summary>
        private IBaseImage _ImageFromFile;

        /// <summary>
        /// Represents a declared image file from which needed frames will be loaded.
        /// </summary>
        private IBaseImage _ECGImageFromFile;

        /// <summary>
        /// a temporary scaled image, which needs for zooming, pan and annotations optimization.
        /// </summary>
        private Bitmap ScaledBitmap;

        /// <summary>
        /// Gets or sets the value of the width of the current scaled bitmap.
        /// </summary>
        private int _CurrScaledWidth;

        /// <summary>
        /// Gets or sets the value of the width of the previous scaled bitmap.
        /// </summary>
        private int _LastScaledWidth;

        /// <summary>
        /// Gets or sets the value of the height of the current scaled bitmap.
        /// </summary>
        private int _CurrScaledHeight;

        /// <summary>
        /// Contains a value that indicates whether a file was an image loaded.
        /// </summary>
        private bool _hasImage;

        /// <summary>
        /// Represents a number of frames in an image file.
        /// </summary>
        private int _framesCount;

        /// <summary>
        /// Represents a total number of frames in list of image files.
        /// </summary>
        private int _TotalFramesCount;

        /// <summary>
        /// Represents a total index of a frame, sums frames of each image file before. Number of the 1st frame of the 5th image is 5,
        /// but the 4 first frames of the 5th file are 11, 12, 13, 14, thus, _totalFramesIdx = 11 on the first frame of the second file,
        /// when _curFrameIdx = 0. When _curFileIdx = 2, _curFrameIdx = 1 and _totalFramesIdx = 14.
        /// </summary>
        private int _totalFramesIdx;

        /// <summary>
        /// Represents an index of a frame, to be displayed from the current image file.
        /// </summary>
        private int _curFrameIdx;

        /// <summary>
        /// Represents an index of image file, to be displayed.
        /// </summary>
        private int _curFileIdx;

        /// <summary>
        /// Contains a value that indicates whether image annotations are to be displayed.
        /// </summary>
        private bool _ShowTexts;

        /// <summary>
        /// Contains a value that indicates whether the warning that the image is only for information purposes is to be displayed.
        /// </summary>
        private bool _ShowNonDiagWarning;

        /// <summary>
        /// Represents a list of details about displayed image file.
        /// </summary>
        private List<ImageFile> _imgs;

        /// <summary>
        /// Represents a collection of DICOM annotations.
        /// </summary>
        private DICOMAnnotations _DICOMAnnotations;

        /// <summary>
        /// Represents a collection of additional DICOM annotations. These are for frames of next files/rows/columns.
        /// </summary>
        private List<DICOMOnePartAnnotations> _DICOMOnePartAnnotations;

        /// <summary>
        /// Represents a semiTransparent brush for displaying a warning dtring.
        /// </summary>
        private SolidBrush _semiTransBrush = new SolidBrush(Color.FromArgb(128, 255, 0, 0));

        /// <summary>
        /// Represents a black brush for erasing background.
        /// </summary>
        private SolidBrush _BlackBrush = new SolidBrush(Color.Black);

        /// <summary>
        /// Represents a font group.
        /// </summary>
        private Font _font = new Font("Verdana", 12, FontStyle.Bold);
        
        /// <summary>
        /// Represensts a relation between declared width/height and real width/height of the file.
        /// </summary>
        private float _CurrentRelation;

        /// <summary>
        /// Represents a number of columns in a box.
        /// </summary>
        private int _columns;

        /// <summary>
        /// Represents a number of rows in a box.
        /// </summary>
        private int _rows;

        /// <summary>
        /// Represensts a value, that indicates whether a LUT is selected.
        /// </summary>
        private bool _LUTSelected;

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value that indicates whether an loaded file is ECG file.
        /// </summary>
        public bool IsECG
        {
            get { return _ImageFromFile != null && _ImageFromFile is ECGImage; }
        }

        /// <summary>
        /// Gets or sets the current modular user tool.
        /// </summary>
        public IUserToolInterface CurrentUserTool
        {
            get { return _CurrentUserTool; }
            set { _CurrentUserTool = value; }
        }

        /// <summary>
        /// Gets or sets the current diaplay parameters.
        /// </summary>
        public DisplayParameters CurrentDisplayParameters
        {
            get { return _CurrentDisplayParameters; }
            set { _CurrentDisplayParameters = value; }
        }

        /// <summary>
        /// Gets the image object, that was loaded from a file.
        /// </summary>
        public IBaseImage ImageFromFile
        {
            get { return _ImageFromFile; }
        }

        public Point StartPoint
        {
            get { return _StartPoint; }
            set { _StartPoint = value; }
        }

        public Point CenterPoint
        {
            get { return _CenterPoint; }
            set { _CenterPoint = value; }
        }

        /// <summary>
        /// Gets or sets the value of the width of the current scaled bitmap.
        /// </summary>
        public int CurrentScaledWidth
        {
            get { return _CurrScaledWidth; }
            set { _CurrScaledWidth = value; }
        }

        public int LastScaledWidth
        {
            get { return _LastScaledWidth; }
            set { _LastScaledWidth = value; }
        }

        /// <summary>
        /// Gets or sets the value of the height of the current scaled bitmap.
        /// </summary>
        public int CurrentScaledHeight
        {
            get { return _CurrScaledHeight; }
            set { _CurrScaledHeight = value; }
        }

        /// <summary>
        /// Gets a value indicating whether an opened DICOM file was an image.
        /// </summary>
        public bool HasImage
        {
            get { return _hasImage; }
        }

        /// <summary>
        /// Gets or sets a value that indicates the total number of frames in the loaded image file.
        /// </summary>
        public int FramesCount
        {
            get { return _framesCount; }
        }

        public int TotalFramesCount
        {
            get { return _TotalFramesCount; }
        }

        public bool IsSequence
        {
            get { return TotalFilesAmount > 1; }
        }

        /// <summary>
        /// Gets or sets the index of the frame that is currently displayed.
        /// </summary>
        public int TotalFramesIndex
        {
            get { return _totalFramesIdx; }
            set { _totalFramesIdx = value; }
        }

        /// <summary>
        /// Gets or sets the index of the frame that is currently displayed.
        /// </summary>
        public int CurrentFrameIndex
        {
            get { return _curFrameIdx; }
            set { _curFrameIdx = value; }
        }

        /// <summary>
        /// Gets the index of the current file.
        /// </summary>
        public int CurrentFileIndex
        {
            get { return _curFileIdx; }
        }

        /// <summary>
        /// Gets the total number of files.
        /// </summary>
        public int TotalFilesAmount
        {
            get
            {
                if (_imgs != null)
                    return _imgs.Count;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to display DICOM image attributes.
        /// </summary>
        public bool ShowTexts
        {
            get { return _ShowTexts; }
            set { _ShowTexts = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to display the warning that the image is only for information purposes.
        /// </summary>
        public bool ShowNonDiagWarning
        {
            get { return _ShowNonDiagWarning; }
            set { _ShowNonDiagWarning = value; }
        }

        /// <summary>
        /// Gets the current file information.
        /// </summary>
        public ImageFile ImageInfo
        {
            // Returns null when no files are loaded.
            get { if(_imgs != null && _imgs.Count > 0) return _imgs[_curFileIdx]; else return null; }
        }

        /// <summary>
        /// Gets the file index to be displayed.
        /// </summary>
        public string CurrentImagePath
        {
            get { if (_imgs != null && _imgs.Count > 0) return _imgs[_curFileIdx].FilePath; else return ""; }
        }

        public int FrameRateFromCurrentFile
        {
            // With no files, the frame rate is 1.
            get { if (_imgs != null && _imgs.Count > 0) return _imgs[_curFileIdx].FrameRate; else return 1; }
        }

        /// <summary>
        /// Gets the current object with CINE mode details.
        /// </summary>
        public CineParameters CurrentCineParameters
        {
            get
            {
                if (_CurrentUserTool != null && _CurrentUserTool.GetMyType() == UserTools.Cine)
                {
                    return (_CurrentUserTool as CineUserTool).CurrentCineParameters;
                }

                // Outside cine mode a new object is returned each time, so changes to it are not
                // kept.
                return new CineParameters(_framesCount);
            }
        }

        /// <summary>
        /// Gets a value that indicates whether the file, that being currently shown, is black and white.
        /// </summary>
        public bool IsCurrentImageBW
        {
            get
            {
                if (_imgs != null && _imgs.Count > 0)
                    return _imgs[_curFileIdx].BlackAndWhite;
                else 
                    return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the file format, that being currently shown, is JPEG.
        /// </summary>
        public bool IsCurrentImageJPEG
        {
            get { if (_imgs != null && _imgs.Count > 0) return _imgs[_curFileIdx].IsJPEG; else return false; }
        }

        /// <summary>
        /// Gets a value indicating whether the file, that being currently shown, is a video.
        /// </summary>
        public bool IsCurrentFileVideo
        {
            get { if (_imgs != null && _imgs.Count > 0) return _imgs[_curFileIdx].IsVideo; else return false; }
        }

        /// <summary>
        /// Gets a value indicating whether the file, that being currently shown, is a PDF.
        /// </summary>
        public bool IsCurrentFilePDF
        {
            get { if (_imgs != null && _imgs.Count > 0) return _imgs[_curFileIdx].IsPDF; else return false; }
        }

        /// <summary>
        /// Gets a value indicating a relation of the real width of the file to the displayed width, ets a value indicating a relation of the real height of the file to the displayed height.
        /// </summary>
        public float CurrentRelation
        {
            get { return _CurrentRelation; }
        }

        /// <summary>
        /// Gets or sets the number of columns in a box.
        /// </summary>
        public int Columns
        {
            get { return _columns; }
            set { _columns = value; }
        }

        /// <summary>
        /// Gets or sets the number of rows in a box.
        /// </summary>
        public int Rows
        {
            get { return _rows; }
            set 
            { 
                _rows = value;
                // Changing the row count rebuilds the per-cell annotation parts, when there are
                // annotations and a file list to build them from.
                if (_DICOMAnnotations != null && _imgs != null && _imgs.Count > 0)
                {
                    BuildDICOMOnePartAnnotations();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether a LUT is selected.
        /// </summary>
        public bool LUTSelected
        {
            get { return _LUTSelected; }
            set { _LUTSelected = value; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of ImageManipulator class.
        /// </summary>
        /// <param name="ShowAnnotations">Indicates whether image annotations are to be displayed.</param>
        public ImageManipulator(bool ShowAnnotations)
        {
            try
            {
                // A failure here leaves _ECGImageFromFile null.
                _ECGImageFromFile = new ECGImage();
            }
            catch (Exception ex)
            {
            }

            _CurrentDisplayParameters = new DisplayParameters();
            _ShowTexts = ShowAnnotations;

            // The annotation objects exist only when annotations were asked for at construction.
            if (ShowAnnotations)
            {
                _DICOMAnnotations = new DICOMAnnotations(this);
                _DICOMOnePartAnnotations = new List<DICOMOnePartAnnotations>();
            }

            _columns = 1;
            _rows = 1;
        }

        #endregion

        #region Methods

        /// <summary>
        /// There is one annotation part per grid cell, built in the same row-major order that
        /// DrawImageAndAnnotations paints. It needs annotations enabled and a non-empty file list.
        /// </summary>
        private void BuildDICOMOnePartAnnotations()
        {
            _DICOMOnePartAnnotations.Clear();
            DICOMOnePartAnnotations curOPA = null;

            for (int j = 0; j < _rows; j++)
            {
                for (int i = 0; i < _columns; i++)
                {
                    curOPA = new DICOMOnePartAnnotations(this);
                    curOPA.LoadAnnotations(_TotalFramesCount, _curFileIdx, _curFrameIdx, _imgs[_curFileIdx]);
                    curOPA.SetShifts(i, j);
                    _DICOMOnePartAnnotations.Add(curOPA);
                }
            }
        }

        private Bitmap GetFrameBitmapByIndex(int fileIdx, int frameIdx)
        {
            // Frames of other files are loaded fresh on every call and without presentation
            // modules.
            if (_curFileIdx == fileIdx)
            {
                return _ImageFromFile.GetFrameBitmap(frameIdx);
            }
            else
            {
                IBaseImage ImageFromFile = null;

                if (_imgs[fileIdx].IsJPEG)
                {
                    ImageFromFile = new JPEGImage();
                }
                else
                {
                    ImageFromFile = new DCXImage();
                    (ImageFromFile as DCXImage).IsBlackWhite = _imgs[fileIdx].BlackAndWhite;
                }

                ImageFromFile.LoadFile(_imgs[fileIdx].FilePath, _imgs[fileIdx].SOPInstanceUID, null);
                return ImageFromFile.GetFrameBitmap(frameIdx);
            }
        }

        // create bitmap of current frame from image object
        public Bitmap GetCurrentFrameBitmap()
        {
            return _ImageFromFile.GetFrameBitmap(_curFrameIdx);
        }
        
        // create thumbnail in required sizes
        public Bitmap GetThumbnailFrame(int ThumbWidth, int ThumbHeight)
        {
            // Thumbnails always describe the first file of the list, not the current one.
            if (_imgs == null || _imgs.Count == 0)
            {
                return null;
            }

            if (_hasImage)
            {
                if(_imgs[0].IsECG)
                {
                    return ImgResources.ECGLogo;
                }
                else
                {
                    // The frame is fitted inside the thumbnail with its aspect ratio kept and
                    // centred. For example, a 100 x 100 thumbnail and a 400 x 200 image give ratio
                    // 0.25, so the frame is drawn 100 x 50 at y 25.
                    Bitmap bmp = new Bitmap(ThumbWidth, ThumbHeight);

                    int frmIdx = 0;
                    // The representative frame is used when the first file names one. Otherwise
                    // frame 0 is used.
                    if (_imgs[0].RepresentativeFrameNumber != null)
                    {
                        frmIdx = _imgs[0].RepresentativeFrameNumber.Value;
                    }

                    Bitmap tempBitmap = _ImageFromFile.GetFrameBitmap(frmIdx);

                    if (tempBitmap == null)
                    {
                        return ImgResources.no_image_small;
                    }

                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        float realWRatio = (float)ThumbWidth / (float)_ImageFromFile.Width;
                        float hRatio = (float)ThumbHeight / (float)_ImageFromFile.Height;

                        float ratio = Math.Min(realWRatio, hRatio);
                        float wRect = tempBitmap.Width * ratio;
                        float hRect = tempBitmap.Height * ratio;
                        g.DrawImage(tempBitmap, new RectangleF((ThumbWidth - wRect) / 2, (ThumbHeight - hRect) / 2, wRect, hRect), new Rectangle(0, 0, tempBitmap.Width, tempBitmap.Height), GraphicsUnit.Pixel);
                    }

                    return bmp;
                }
            }
            else if (_imgs[0].IsPDF)
            {
                return ImgResources.PDFLogo;
            }
            else if (_imgs[0].IsVideo)
            {
                return ImgResources.VideoLogo;
            }
            else if (_imgs[0].IsSR)
            {
                return ImgResources.SRLogo;
            }
            else if (_imgs[0].IsGSPS)
            {
                return ImgResources.GSPSLogo;
            }
            else
            {
                return ImgResources.no_image_small;
            }
        }

        /// <summary>
        /// when loading a series thumbnails are taken, when ViewALL is selected, need to reset this list,
        /// to be able to iterate on all items
        /// </summary>
        public void SetImagesCollection(List<ImageFile> imgs)
        {
            // The previous list is cleared in place, so any other holder of that list sees it
            // empty.
            if (_imgs != null)
            {
                _imgs.Clear();
            }

            _imgs = imgs;
            _curFileIdx = 0;
            _curFrameIdx = 0;
            _totalFramesIdx = 0;
        }

        public void AddImageToSequenceCollection(List<ImageFile> imgs)
        {
            if (_imgs != null && _imgs.Count > 0 && imgs != null && imgs.Count > 0)
            {
                string selectedFilePath = "";

                // if we switched to another study
                if (_imgs[0].FilePath != imgs[0].FilePath)
                {
                    // get current file (the one we are here)
                    selectedFilePath = _imgs[_curFileIdx].FilePath;
                }

                _imgs = imgs;

                // refresh annotations file count
                if (_DICOMOnePartAnnotations != null)
                {
                    foreach (DICOMOnePartAnnotations oPA in _DICOMOnePartAnnotations)
                    {
                        // Annotation parts show the file count, so they get the size of the new list.
                        oPA.SetFilesCount(_imgs.Count);
                    }
                }

                if (selectedFilePath != "")
                {
                    // move to the current file
                    _curFileIdx = 0;
                    _curFrameIdx = 0;
                    _framesCount = _imgs[0].NumberOfFrames;
                    _totalFramesIdx = 0;

                    // adjust frames count
                    string path = _imgs[0].FilePath;
                    // The indices are stepped the way NextFrame steps them, until the selected
                    // file's path is reached, or the last file when the list does not hold it.
                    // Within a file only the frame and total indices rise. Crossing to a file
                    // raises the total index once and starts at that file's first frame.
                    while (path != selectedFilePath && _curFileIdx < _imgs.Count - 1)
                    {
                        // if file is ended, go to next file
                        if (_curFrameIdx < _framesCount - 1)
                        {
                            _curFrameIdx++;
                            _totalFramesIdx++;
                        }
                        else if (_curFileIdx < _imgs.Count - 1)
                        {
                            _curFileIdx++;
                            _totalFramesIdx++;
                            _curFrameIdx = 0;
                            _framesCount = _imgs[_curFileIdx].NumberOfFrames;
                            path = _imgs[_curFileIdx].FilePath;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// sets the current image (the image is set after load file)
        /// </summary>
        public bool SetCurrentImage()
        {
            if (_imgs != null && _imgs.Count > 0)
            {
                // Only the frame index resets here. The total index is left as the caller's
                // stepping set it.
                _framesCount = _imgs[_curFileIdx].NumberOfFrames;
                _curFrameIdx = 0;

                if (_CurrentUserTool != null && _CurrentUserTool.GetMyType() == UserTools.Cine)
                {
                    (_CurrentUserTool as CineUserTool).CurrentCineParameters.CurrentCineAction = CineAction.Next;
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        public void InitImage()
        {
            if (_ImageFromFile != null)
            {
                _ImageFromFile.InitImage();
            }
            if (_imgs != null)
            {
                _imgs.Clear();
            }
        }

        public void SaveSnapShot(String FileName)
        {
            // This saves the raw frame as PNG, without zoom, flips, rotation or annotations.
            _ImageFromFile.GetFrameBitmap(_curFrameIdx).Save(FileName, ImageFormat.Png);
        }

        public void SaveCurrentImageAsFile(String FileName, string Ext)
        {
            // The output covers the whole grid. Annotations are turned off for the export and then
            // restored.
            Bitmap newBmp = new Bitmap(_boxWidth * _columns, _boxHeight * _rows);
            bool curShowTexts = _ShowTexts;
            _ShowTexts = false;

            DrawImageAndAnnotations(_curFrameIdx, false, true, ref newBmp);
            _ShowTexts = curShowTexts;

            // An extension other than jpg, png or bmp saves nothing.
            switch (Ext)
            {
                case "jpg":
                    {
                        newBmp.Save(FileName, ImageFormat.Jpeg);
                        break;
                    }
                case "png":
                    {
                        newBmp.Save(FileName, ImageFormat.Png);
                        break;
                    }
                case "bmp":
                    {
                        newBmp.Save(FileName, ImageFormat.Bmp);
                        break;
                    }
            }

            newBmp.Dispose();
        }

        /// <summary>
        /// loads image from DICOM file. used by both thumbnails and image display functions
        /// if that will be a thumbnail, should be set to true
        /// </summary>
        public void LoadDICOMFile(ImageFile imgInfo, int FrameNo, int BoxWidht, int BoxHeight, bool Thumbnail, DICOMPresentationModule dpm, ref Bitmap BitmapToDraw)
        {
            try
            {
                // The previous image's memory and the scaled bitmap are released before the image
                // object is replaced.
                CleanMemory();

                if (imgInfo.IsJPEG)
                {
                    _ImageFromFile = new JPEGImage();
                }
                else if (imgInfo.IsECG)
                {
                    // ECG files reuse the single ECG object created in the constructor, and it
                    // gets the current box size.
                    _ImageFromFile = _ECGImageFromFile;
                }
                else
                {
                    _ImageFromFile = new DCXImage();
                    (ImageFromFile as DCXImage).IsBlackWhite = imgInfo.BlackAndWhite;
                }

                try
                {
                    _ImageFromFile.LoadFile(imgInfo.FilePath, imgInfo.SOPInstanceUID, dpm == null ? null : new List<DICOMPresentationModule>(){dpm});
                }
                catch (Exception ex)
                {
                    // When the load fails, an empty DCX object takes its place, so later calls
                    // still have an image object.
                    _ImageFromFile = new DCXImage();
                }

                if (BoxWidht != -1 && BoxHeight != -1)
                {
                    _boxWidth = BoxWidht / _columns;
                    _boxHeight = BoxHeight / _rows;
                    _ECGImageFromFile.Width = _boxWidth;
                    _ECGImageFromFile.Height = _boxHeight;
                }

                ScaleToFit(Thumbnail);

                if (!_hasImage)
                {
                    if (Thumbnail)
                    {
                        if (imgInfo.IsPDF)
                        {
                            BitmapToDraw = ImgResources.PDFLogo;
                        }
                        else if(imgInfo.IsVideo)
                        {
                            BitmapToDraw = ImgResources.VideoLogo;
                        }
                        else if (imgInfo.IsSR)
                        {
                            BitmapToDraw = ImgResources.SRLogo;
                        }
                        else if (imgInfo.IsECG)
                        {
                            BitmapToDraw = ImgResources.ECGLogo;
                        }
                        else if(imgInfo.IsGSPS)
                        {
                            BitmapToDraw = ImgResources.GSPSLogo;
                            // The GSPS thumbnail returns here, which skips the thumbnail block and
                            // its memory cleanup below.
                            return;
                        }
                        else
                        {
                            BitmapToDraw = ImgResources.no_image_small;
                        }
                    }
                    else if (_imgs.Count > 0 && _imgs[0].IsPDF)
                    {
                        BitmapToDraw = ImgResources.PDFLarge;
                    }
                    else
                    {
                        BitmapToDraw = ImgResources.no_image;
                    }
                }

                // draw thumbnail
                if (Thumbnail)
                {
                    // With a file list present, a thumbnail is painted only for ECG or GSPS logos.
                    // Frames are drawn into it only when there is no list.
                    if (_imgs != null)
                    {
                        if (_imgs.Count > 0 && _imgs[0].IsECG)
                        {
                            BitmapToDraw = ImgResources.ECGLogo;
                        }
                        else if (_imgs.Count > 0 && _imgs[0].IsGSPS)
                        {
                            BitmapToDraw = ImgResources.GSPSLogo;
                        }
                    }
                    else
                    {
                        DrawImageAndAnnotations(_curFrameIdx, false, true, ref BitmapToDraw);
                    }

                    // Thumbnails do not keep their scaled bitmap after drawing.
                    CleanMemory();
                }
            }
            catch (Exception ex)
            {
                _hasImage = false;

                if (Thumbnail)
                {
                    if (imgInfo.IsPDF)
                    {
                        BitmapToDraw = ImgResources.PDFLogo;
                    }
                    else if (imgInfo.IsVideo)
                    {
                        BitmapToDraw = ImgResources.VideoLogo;
                    }
                    else if (imgInfo.IsSR)
                    {
                        BitmapToDraw = ImgResources.SRLogo;
                    }
                    else
                    {
                        BitmapToDraw = ImgResources.no_image_small;
                    }
                }
                else if (_imgs.Count > 0 && _imgs[0].IsPDF)
                {
                    BitmapToDraw = ImgResources.PDFLarge;
                }
                else
                {
                    BitmapToDraw = ImgResources.no_image;
                }
            }
        }

        public void ViewCurrentFile(int BoxWidht, int BoxHeight, bool SetWindow, bool Thumbnail, DICOMPresentationModule dpm, ref Bitmap BitmapToDraw, UpdateImageByConfig _UpdateImageByConfig)
        {
            if (_imgs.Count > 0)
            {
                // set to load and scale from this file
                LoadDICOMFile(_imgs[_curFileIdx], _curFrameIdx, BoxWidht, BoxHeight, Thumbnail, dpm, ref BitmapToDraw);

                if (!Thumbnail)
                {
                    // apply contrast if we have to
                    if (SetWindow)
                    {
                        this.SetWindow();
                    }
                    else
                    {
                        LoadInitialContrast();
                    }

                    _TotalFramesCount = 0;
                    // The total frame count over all files bounds the annotation loop in
                    // DrawImageAndAnnotations.
                    for(int i = _imgs.Count - 1; i >= 0; i--)
                    {
                        _TotalFramesCount += _imgs[i].NumberOfFrames;
                    }


                    // prepare the annotations if needed
                    if (_DICOMAnnotations != null)
                    {
                        _DICOMAnnotations.LoadAnnotations(_imgs[_curFileIdx]);
                        BuildDICOMOnePartAnnotations();
                    }

                    // The config callback runs before drawing so that its changes appear in the
                    // first paint.
                    if (_UpdateImageByConfig != null)
                    {
                        _UpdateImageByConfig();
                    }

                    DrawImageAndAnnotations(_curFrameIdx, true, true, ref BitmapToDraw);
                }
            }
        }

        public void ShowCurrentFrame(int BoxWidht, int BoxHeight, bool FromResize, bool NeedToDraw, ref Bitmap BitmapToDraw)
        {
            // allocate the new boxes sizes
            if (BoxWidht != -1 && BoxHeight != -1)
            {
                // The full area is split evenly by integer division. For example, width 1000 with
                // 3 columns gives 333 px boxes, and the last pixel is unused. A value of -1 keeps
                // the previous box sizes.
                _boxWidth = BoxWidht / _columns;
                _boxHeight = BoxHeight / _rows;
                _ECGImageFromFile.Width = _boxWidth;
                _ECGImageFromFile.Height = _boxHeight;
            }

            // if box was allocated, draw the image
            if (BoxWidht > 0 && BoxHeight > 0)
            {
                // scale the image to fit the box
                if ((FromResize && !_CurrentDisplayParameters.OneToOne))
                {
                    ScaleToFit(false);
                }


                // draw the image
                if (!_hasImage)
                {
                    if (_imgs != null && _imgs.Count > 0 && _imgs[0].IsPDF)
                    {
                        BitmapToDraw = ImgResources.PDFLarge;
                    }
                    else
                    {
                        BitmapToDraw = ImgResources.no_image;
                    }
                }
            }

            if (_hasImage)
            {
                // The window is reapplied on every frame unless a LUT is active, so contrast
                // changes carry over between frames.
                if (!_LUTSelected)
                {
                    this.SetWindow();
                }

                // prepate the annotations if needed
                if (_DICOMAnnotations != null)
                {
                    // Each annotation part gets the total index of its own cell: the current one,
                    // then the next one, and so on.
                    int i = 0;
                    foreach (DICOMOnePartAnnotations oPA in _DICOMOnePartAnnotations)
                    {
                        oPA.SetCurrentImage(_totalFramesIdx + i, 1, IsSequenceLoads);
                        i++;
                    }

                    _DICOMAnnotations.UpdateManipulatorValues();
                }

                if (NeedToDraw)
                {
                    DrawImageAndAnnotations(_curFrameIdx, false, FromResize, ref BitmapToDraw);
                }
            }
        }

        public bool PreviuosFrame(int BoxWidht, int BoxHeight, bool NeedTodraw, ref Bitmap BitmapToDraw)
        {
            if (_imgs != null)
            {
                if (_curFrameIdx > 0)
                {
                    if (_hasImage)
                    {
                        // Both indices move together, so the total index stays the running frame
                        // count across all files.
                        _curFrameIdx--;
                        _totalFramesIdx--;

                        ShowCurrentFrame(BoxWidht, BoxHeight, true, NeedTodraw, ref BitmapToDraw);
                    }
                }
                else if (_curFileIdx > 0)
                {
                    // Crossing into the previous file only moves the file and total indices and
                    // returns false. The caller must then load that file.
                    _curFileIdx--;
                    _totalFramesIdx--;
                    return false;
                }

                // True also covers staying put at the first frame of the first file, and having no
                // image.
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool NextFrame(int BoxWidht, int BoxHeight, bool NeedTodraw, ref Bitmap BitmapToDraw)
        {
            if (_imgs != null)
            {
                if (_curFrameIdx < (_framesCount - 1))
                {
                    if (_hasImage)
                    {
                        _curFrameIdx++;
                        _totalFramesIdx++;

                        ShowCurrentFrame(BoxWidht, BoxHeight, true, NeedTodraw, ref BitmapToDraw);
                    }
                }
                else if (_curFileIdx < (_imgs.Count - 1))
                {
                    // Returning false tells the caller that the next file must be loaded. The
                    // frame index is reset by SetCurrentImage.
                    _curFileIdx++;
                    _totalFramesIdx++;
                    return false;
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        public void GoToStart()
        {
            // The total index drops by the frames being skipped. For example, total 14 at frame 3
            // becomes total 11 at frame 0.
            _totalFramesIdx -= _curFrameIdx;
            _curFrameIdx = 0;
        }

        public void GoToEnd()
        { 
            // For example, FramesCount 10, frame 3 and total 20 give frame 9 and total 26.
            _totalFramesIdx += this.FramesCount - _curFrameIdx - 1;
            _curFrameIdx = this.FramesCount - 1;
        }

        public void GoToFrame(int FrameNo)
        {
            // The total index moves by FrameNo, so it matches the new frame only when called at
            // frame 0, for example right after GoToStart.
            _totalFramesIdx += FrameNo;
            _curFrameIdx = FrameNo;
        }

        public void LoadAdditionalInfoFromFile(DCXOBJ dicomObject)
        {
            // The orientation is parsed only once per file, when it is still empty. Tag 0x00200037
            // is the standard DICOM Image Orientation (Patient) element, and COM errors while
            // reading it are ignored.
            if (_imgs != null && _imgs.Count > 0 && _imgs[_curFileIdx].ImgOrientXLeft == "")
            {
                try
                {
                    DCXELM imageOrientationPatient = dicomObject.getElementByTag(0x00200037);

                    if (imageOrientationPatient != null && imageOrientationPatient.Value != null)
                    {
                        _imgs[_curFileIdx].ParseImageOrientation(imageOrientationPatient.Value.ToString());
                    }
                }
                catch (COMException ex)
                {
                }
            }
        }

        public bool ImageNotFit()
        {
            if (_hasImage)
            {
                // ScaledBitmap must exist whenever _hasImage is true.
                if (ScaledBitmap.Width > _boxWidth || ScaledBitmap.Height > _boxHeight)
                {
                    return true;
                }
            }
            return false;
        }

        public bool MouseMoveHandler(int MouseX, int MouseY, ref Bitmap BitmapToDraw)
        {
            if (_CurrentUserTool != null)
            {
                if (_CurrentUserTool.MouseMove(MouseX, MouseY, ref BitmapToDraw))
                {
                    // The contrast tool changes only the display parameters, so the new window
                    // must be pushed to the image before drawing.
                    if (_CurrentUserTool is ContrastUserTool)
                    {
                        this.SetWindow();
                    }
                    // The scroll tool does not redraw here. Only contrast and pan force the scaled
                    // image to be rebuilt.
                    if (!(_CurrentUserTool is ScrollUserTool))
                    {
                        DrawImageAndAnnotations(_curFrameIdx, false, (_CurrentUserTool is ContrastUserTool || _CurrentUserTool is PanUserTool), ref BitmapToDraw);
                    }

                    // True means the tool reported a change.
                    return true;
                }
            }

            return false;
        }

        public void FitToScreen(ref Bitmap BitmapToDraw)
        {
            if (_hasImage)
            {
                _CurrentDisplayParameters.ShiftX = 0;
                _CurrentDisplayParameters.ShiftY = 0;
                _CurrentDisplayParameters.Zoom = 1;
                _CurrentDisplayParameters.FittedToScreen = true;
                _CurrentDisplayParameters.OneToOne = false;
                ScaleToFit(false);

                if (!_hasImage)
                {
                    if (_imgs != null && _imgs.Count > 0 && _imgs[0].IsPDF)
                    {
                        BitmapToDraw = ImgResources.PDFLarge;
                    }
                    else
                    {
                        BitmapToDraw = ImgResources.no_image;
                    }
                }

                // Zeroing the recorded sizes forces the size check in DrawImageAndAnnotations to
                // fail, so the fitted image is always repainted.
                _CurrScaledWidth = 0;
                _CurrScaledHeight = 0;

                DrawImageAndAnnotations(_curFrameIdx, false, false, ref BitmapToDraw);
            }
        }

        public void OneToOne(ref Bitmap BitmapToDraw)
        {
            if (_hasImage)
            {
                _CurrentDisplayParameters.ShiftX = 0;
                _CurrentDisplayParameters.ShiftY = 0;
                CalculateRelation();
                _CurrentDisplayParameters.Zoom = 1.0F;
                _CurrentDisplayParameters.FittedToScreen = false;
                _CurrentDisplayParameters.OneToOne = true;
                // One-to-one draws at the declared file size. ResetVariousSizeValues runs after
                // the draw to record that size.
                _CurrentRelation = 1.0F;

                SetScaledSize(_ImageFromFile.Width, _ImageFromFile.Height);
                DrawImageAndAnnotations(_curFrameIdx, false, true, ref BitmapToDraw);
                ResetVariousSizeValues();
            }
        }

        private void ResetVariousSizeValues(bool ResetScaled = true)
        {
            if (ResetScaled)
            {
                // Recording the real ScaledBitmap size makes the size check in
                // DrawImageAndAnnotations pass until the next resize.
                _CurrScaledWidth = ScaledBitmap.Width;
                _CurrScaledHeight = ScaledBitmap.Height;
                _LastScaledWidth = ScaledBitmap.Width;
            }
            // The scaled image is centred in the box and then moved by the shift. For example, box
            // 500, scaled 300 and ShiftX 10 give StartPoint.X 110. CenterPoint is half the scaled
            // size plus the shift, and it does not include the box offset.
            _StartPoint.X = (_boxWidth - CurrentScaledWidth) / 2 + _CurrentDisplayParameters.ShiftX;
            _StartPoint.Y = (_boxHeight - CurrentScaledHeight) / 2 + _CurrentDisplayParameters.ShiftY;
            _CenterPoint.X = (CurrentScaledWidth / 2) + _CurrentDisplayParameters.ShiftX;
            _CenterPoint.Y = (CurrentScaledHeight / 2) + _CurrentDisplayParameters.ShiftY;
        }

        /// <summary>
        /// selects a current user tool to contrast
        /// </summary>
        public void StartContrast()
        {
            _CurrentUserTool = new ContrastUserTool(this);
        }

        /// <summary>
        /// sets the current user tool to be null if it was the requested one to reset
        /// </summary>
        /// <param name="toReset">the required tool to reset</param>
        /// <returns>true if the tool was the required one, or false if it was another tool</returns>
        public bool ResetCurrentUserTool(UserTools toReset)
        {
            if (_CurrentUserTool != null && _CurrentUserTool.GetMyType() == toReset)
            {
                _CurrentUserTool = null;

                return true;
            }

            return false;
        }

        /// <summary>
        /// selects a current user tool to zoom
        /// </summary>
        public void StartZoom()
        {
            _CurrentUserTool = new ZoomUserTool(this);
        }

        /// <summary>
        /// selects a current user tool to pan
        /// </summary>
        public void StartPan()
        {
            _CurrentUserTool = new PanUserTool(this);
        }

        /// <summary>
        /// selects a current user tool to cine
        /// </summary>
        public void StartCine()
        {
            _CurrentUserTool = new CineUserTool(this);
        }

        /// <summary>
        /// selects a current user tool to scroll
        /// </summary>
        public void StartScroll()
        {
            _CurrentUserTool = new ScrollUserTool(this);
        }

        public void ShiftStartPoint(int ShiftX, int ShiftY)
        {
            _StartPoint.X += ShiftX;
            _StartPoint.Y += ShiftY;
            _CenterPoint.X += ShiftX;
            _CenterPoint.Y += ShiftY;
        }

        public void Zoom(int Percents, ref Bitmap BitmapToDraw)
        {
            if (_hasImage)
            {

                _CurrentDisplayParameters.FittedToScreen = false;
                _CurrentDisplayParameters.OneToOne = false;
                float tempzoom;
                int tempshiftX = 0;
                int tempshiftY = 0;

                // A Percents value below 100 in magnitude scales zoom and shift by (100 +
                // Percents) / 100. Exactly 100 doubles them, and any other value (-100 or less, or
                // above 100) halves them. For example, Zoom 1.5, ShiftX 50 and Percents 20 give
                // Zoom 1.8 and ShiftX 60.
                if (Math.Abs(Percents) < 100)
                {
                    tempzoom = (100 + Percents) * _CurrentDisplayParameters.Zoom / 100;
                    tempshiftX = (int)((float)(100 + Percents) * _CurrentDisplayParameters.ShiftX / 100);
                    tempshiftY = (int)((float)(100 + Percents) * _CurrentDisplayParameters.ShiftY / 100);

                }
                else if (Percents == 100)
                {
                    tempzoom = _CurrentDisplayParameters.Zoom * 2;
                    tempshiftX = _CurrentDisplayParameters.ShiftX * 2;
                    tempshiftY = _CurrentDisplayParameters.ShiftY * 2;
                }
                else
                {
                    tempzoom = _CurrentDisplayParameters.Zoom /2;
                    tempshiftX = _CurrentDisplayParameters.ShiftX / 2;
                    tempshiftY = _CurrentDisplayParameters.ShiftY / 2;
                }


                int newWidth = (int)(_ImageFromFile.Width * _CurrentRelation * tempzoom);
                int newHeight = (int)(_ImageFromFile.Height * _CurrentRelation * tempzoom);

                //prohibit to zoom bad images
                if (newWidth < 100 || newHeight < 100 || newWidth > 6000 || newHeight > 6000)
                {
                    return;
                }

                // The display parameters change only after SetScaledSize succeeds. A failed
                // allocation leaves zoom and shift as they were.
                try
                {
                    SetScaledSize(newWidth, newHeight);
                    _CurrentDisplayParameters.ShiftX = tempshiftX;
                    _CurrentDisplayParameters.ShiftY = tempshiftY;

                    _CurrentDisplayParameters.Zoom = tempzoom;


                    DrawImageAndAnnotations(_curFrameIdx, false, false, ref BitmapToDraw);
                    ResetVariousSizeValues();
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// flip current image horizontally
        /// </summary>
        public void FlipHorizontally(ref Bitmap BitmapToDraw)
        {
            CurrentDisplayParameters.FlipHorizontally = !CurrentDisplayParameters.FlipHorizontally;
            DrawImageAndAnnotations(_curFrameIdx, false, true, ref BitmapToDraw);
        }

        /// <summary>
        /// flip current image verticallly
        /// </summary>
        public void FlipVertically(ref Bitmap BitmapToDraw)
        {
            CurrentDisplayParameters.FlipVertically = !CurrentDisplayParameters.FlipVertically;
            DrawImageAndAnnotations(_curFrameIdx, false, true, ref BitmapToDraw);
        }

        /// <summary>
        /// rotate the current image 90 degrees clockwise
        /// </summary>
        public void Rotate90(ref Bitmap BitmapToDraw)
        {
            // Rotate is kept in 0, 90, 180 and 270, which are the only values the drawing switch
            // handles.
            CurrentDisplayParameters.Rotate += 90;

            if (CurrentDisplayParameters.Rotate >= 360)
            {
                CurrentDisplayParameters.Rotate -= 360;
            }

            // reallocate the scaled bitmap
            SetScaledSize(-1, -1, true);

            DrawImageAndAnnotations(_curFrameIdx, false, true, ref BitmapToDraw);
            ResetVariousSizeValues();
        }

        /// <summary>
        /// rotate the current image 90 degrees counter clockwise
        /// </summary>
        public void RotateMinus90(ref Bitmap BitmapToDraw)
        {
            // Adding 270 and wrapping at 360 is the same as turning 90 degrees the other way.
            // Rotate stays one of 0, 90, 180 and 270.
            CurrentDisplayParameters.Rotate += 270;

            if (CurrentDisplayParameters.Rotate >= 360)
            {
                CurrentDisplayParameters.Rotate -= 360;
            }

            // reallocate the scaled bitmap
            SetScaledSize(-1, -1, false, true);

            DrawImageAndAnnotations(_curFrameIdx, false, true, ref BitmapToDraw);
            ResetVariousSizeValues();
        }

        /// <summary>
        /// reload the display parameters with prior values for original image properties
        /// </summary>
        public void ResetDisplayParemeters(ref Bitmap BitmapToDraw)
        {
            // backup some values
            double InitialWindowCenter = CurrentDisplayParameters.InitialWindowCenter;
            double InitialWindowWidth = CurrentDisplayParameters.InitialWindowWidth;

            // reload display parameters
            _CurrentDisplayParameters = new DisplayParameters();

            // set values from backup
            CurrentDisplayParameters.InitialWindowCenter = InitialWindowCenter;
            CurrentDisplayParameters.InitialWindowWidth = InitialWindowWidth;
            CurrentDisplayParameters.WindowCenter = InitialWindowCenter;
            CurrentDisplayParameters.WindowWidth = InitialWindowWidth;

            // For LUT images, LUT 0 is selected. This sets _LUTSelected, so ShowCurrentFrame below
            // does not overwrite it with the window values.
            if (_ImageFromFile.IsLUT)
            {
                SelectLUT(0);
            }

            ShowCurrentFrame(_boxWidth, _boxHeight, true, true, ref BitmapToDraw);
        }

        /// <summary>
        /// set the window width and window center on the file object
        /// </summary>
        public void SetWindow()
        {
            _ImageFromFile.SetWindow(CurrentDisplayParameters.WindowCenter, CurrentDisplayParameters.WindowWidth);
            // Applying a window and selecting a LUT are exclusive. Each one sets _LUTSelected to
            // match what was applied last.
            _LUTSelected = false;
        }

        /// <summary>
        /// select a LUT
        /// </summary>
        public void SelectLUT(int LUTIndex)
        {
            _ImageFromFile.SelectLUT(LUTIndex);
            _LUTSelected = true;
        }

        public bool IsGSPSSelected()
        {
            if(_ImageFromFile != null)
            {
                return _ImageFromFile.IsGSPSSelected();
            }
            else
            {
                return false;
            }
        }

        public string GetGSPSFilePath()
        {
            if (_ImageFromFile != null)
            {
                return _ImageFromFile.GetGSPSFilePath();
            }
            else
            {
                return CurrentImagePath;
            }
        }

        public bool IsShiftAllowed(int newShiftX, int newShiftY)
        {
            // viewRect is the visible box-sized window into the scaled bitmap after the proposed
            // shift. imgRect is the scaled bitmap inset by a tenth of the box on each side. A
            // shift is allowed while the two still overlap. For example, box 500 x 400 and scaled
            // 1000 x 800 give imgRect (50, 40, 900, 720).
            Rectangle viewRect = new Rectangle((ScaledBitmap.Width - _boxWidth) / 2 - newShiftX, (ScaledBitmap.Height - _boxHeight) / 2 - newShiftY, _boxWidth, _boxHeight);
            Rectangle imgRect = new Rectangle(_boxWidth / 10, _boxHeight / 10, ScaledBitmap.Width - _boxWidth / 5, ScaledBitmap.Height - _boxHeight / 5);

            if (!imgRect.IntersectsWith(viewRect))
            {
                return false;
            }

            return true;
        }

        private void CleanMemory()
        {
            if (_ImageFromFile != null)
            {                
                _ImageFromFile.CleanMemory();
            }

            if (ScaledBitmap != null)
            {
                ScaledBitmap.Dispose();
                ScaledBitmap = null;
            }
        }

        private float CalculateRelation()
        {
            if (_ImageFromFile.IsImageLoaded())
            {
                return CalculateRelation(_boxWidth, _boxHeight, _ImageFromFile.Width, _ImageFromFile.Height);
            }

            // When no image is loaded, the relation is 1, so the scaled size equals the declared
            // size.
            return 1;
        }

        private float CalculateRelation(float NewWidth, float NewHeight, float OldWidth, float OldHeight)
        {
            float relation = 1.0F;

            // Taking the smaller of the two ratios keeps the aspect ratio and fits both sides. For
            // example, box 800 x 600 and image 1600 x 900 give min(0.5, 0.667) = 0.5.
            float relW = NewWidth / OldWidth;
            relation = NewHeight / OldHeight;

            return Math.Min(relW, relation);
        }

        private void SetScaledSize(int scaledWidth, int scaledHeight, bool Rotate90 = false, bool RotateMinus90 = false)
        {
            // allocate new size only if sizes was defined
            if (scaledWidth != -1 && scaledHeight != -1)
            {
                // The previous bitmap is released once its replacement exists.
                Bitmap oldBitmap = ScaledBitmap;

                // Bitmaps above 2,560,000 pixels (1600 x 1600) are shrunk to fit a 1600 x 1600
                // square with the aspect ratio kept. For example, 4000 x 2000 gives relation
                // min(0.4, 0.8) = 0.4, so the bitmap is 1600 x 800. ScaledBitmap can therefore be
                // smaller than the size that was asked for.
                if(scaledWidth * scaledHeight > 2560000)
                {
                    float relation = CalculateRelation(1600, 1600, scaledWidth, scaledHeight);

                    ScaledBitmap = new Bitmap((int)(scaledWidth * relation), (int)(scaledHeight * relation), imagePixelFormat);
                }
                else
                {
                    ScaledBitmap = new Bitmap(scaledWidth, scaledHeight, imagePixelFormat);
                }

                if (oldBitmap != null)
                {
                    oldBitmap.Dispose();
                }
            }

            // With -1, -1 no new bitmap is made, and the existing ScaledBitmap is rotated in
            // place. This swaps its width and height, so ScaledBitmap must already exist.
            if (Rotate90)
            {
                ScaledBitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
            }

            if (RotateMinus90)
            {
                ScaledBitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
            }
        }

        private void ScaleToFit(bool Thumbnail)
        {
            try
            {
                // Outside thumbnails and fit-to-screen, the relation ends as min(relation, 1) when
                // OneToOne is set, and as exactly 1 otherwise. Fit-to-screen and thumbnails keep
                // the full box relation. For example, box 512 and image 1024 give 0.5 when fitted.
                _CurrentRelation = CalculateRelation();

                if (!Thumbnail && !CurrentDisplayParameters.FittedToScreen)
                {
                    if (_CurrentRelation > 1)
                        _CurrentRelation = 1;

                    if (!CurrentDisplayParameters.OneToOne && _CurrentRelation != 1)
                        _CurrentRelation = 1;
                }

                SetScaledSize((int)(_ImageFromFile.Width * _CurrentRelation * _CurrentDisplayParameters.Zoom), (int)(_ImageFromFile.Height * _CurrentRelation * _CurrentDisplayParameters.Zoom));
                ResetVariousSizeValues();
                // This is the only place that sets _hasImage to true. Any failure in sizing marks
                // the file as having no image.
                _hasImage = true;
            }
            catch (Exception ex)
            {
                _hasImage = false;
            }
        }

        /// <summary>
        /// Responsible to draw the image loaded plus the scaling (with fit to screen) plus the zoom, and center it on the picture box
        /// also the image flipping or rotating is being done here
        /// </summary>
        private void DrawImageAndAnnotations(int FrameNo, bool ReturnNoImage, bool ReloadScaledImage, ref Bitmap BitmapToDraw)
        {
            // jeneral bitmap exists
            if (_hasImage && ScaledBitmap != null)
            {
                try
                {
                    // in case that this size dont fit the bitmap, we are creating a new one
                    if ((ScaledBitmap.Width != _CurrScaledWidth || ScaledBitmap.Height != _CurrScaledHeight) || ReloadScaledImage)
                    {
                        Bitmap tempBitmap = null;
                        Bitmap frameBitmap = null;
                        int curFileIdx = _curFileIdx;

                        using(Graphics graph = Graphics.FromImage(BitmapToDraw))
                        {
                            for (int j = 0; j < _rows; j++)
                            {
                                for (int i = 0; i < _columns; i++)
                                {
                                    // Each grid cell, in row-major order, shows the frame that
                                    // follows the previous cell's frame. It runs on through the
                                    // next files. A cell is drawn only while a file and a frame
                                    // remain. A file with NumberOfFrames 0 passes this test and
                                    // fills exactly one cell.
                                    if (_imgs == null ||( curFileIdx < _imgs.Count && (FrameNo < _imgs[curFileIdx].NumberOfFrames || _imgs[curFileIdx].NumberOfFrames == 0)))
                                    {
                                        frameBitmap = GetFrameBitmapByIndex(curFileIdx, FrameNo);

                                        if (frameBitmap == null)
                                        {
                                            if (_imgs != null && _imgs.Count > 0 && _imgs[0].IsPDF)
                                            {
                                                tempBitmap = ImgResources.PDFLarge;
                                            }
                                            else
                                            {
                                                tempBitmap = ImgResources.no_image;
                                            }

                                            _hasImage = false;
                                        }
                                        else
                                        {
                                            // The frame is copied into a new bitmap, and the flips
                                            // and rotation below act on this copy, not on
                                            // frameBitmap. It is cloned, not drawn: libgdiplus
                                            // does not flip a bitmap that has been drawn into.
                                            tempBitmap = frameBitmap.Clone(new Rectangle(0, 0, frameBitmap.Width, frameBitmap.Height), imagePixelFormat);

                                            // Flips are applied before the rotation, so a flipped
                                            // image rotates as it appears on screen.
                                            if (CurrentDisplayParameters.FlipHorizontally)
                                            {
                                                tempBitmap.RotateFlip(RotateFlipType.RotateNoneFlipX);
                                            }

                                            if (CurrentDisplayParameters.FlipVertically)
                                            {
                                                // Rotate180FlipX gives the same result as a plain
                                                // vertical flip (RotateNoneFlipY).
                                                tempBitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
                                            }

                                            if (CurrentDisplayParameters.Rotate > 0)
                                            {
                                                switch (CurrentDisplayParameters.Rotate)
                                                {
                                                    case 90:
                                                        tempBitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                                        break;
                                                    case 180:
                                                        tempBitmap.RotateFlip(RotateFlipType.Rotate180FlipNone);
                                                        break;
                                                    case 270:
                                                        tempBitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                                        break;
                                                }
                                            }
                                        }

                                        using (Graphics g = Graphics.FromImage(ScaledBitmap))
                                        {
                                            g.DrawImage(tempBitmap, new Rectangle(0, 0, ScaledBitmap.Width, ScaledBitmap.Height), new Rectangle(0, 0, tempBitmap.Width, tempBitmap.Height), GraphicsUnit.Pixel);
                                        }

                                        // The copy or placeholder is released once drawn, and so is a
                                        // frame loaded from another file or drawn anew by an ECG. A
                                        // DICOM or JPEG frame of the current file stays, since its
                                        // image object keeps it for the next call.
                                        tempBitmap.Dispose();
                                        if (frameBitmap != null && (curFileIdx != _curFileIdx || IsECG))
                                        {
                                            frameBitmap.Dispose();
                                        }
                                    }

                                    // Every cell is cleared to black first, so cells past the last
                                    // frame stay black.
                                    graph.FillRectangle(_BlackBrush, i * _boxWidth, j * _boxHeight, _boxWidth, _boxHeight);

                                    if (_imgs == null || (curFileIdx < _imgs.Count && (FrameNo < _imgs[curFileIdx].NumberOfFrames || _imgs[curFileIdx].NumberOfFrames == 0)))
                                    {
                                        if (ImageNotFit())
                                        {
                                            // When the scaled image is larger than the box, a
                                            // box-sized window is cut from its centre and moved
                                            // against the shift. For example, scaled width 1000,
                                            // box 500 and ShiftX 50 give a source X of 200.
                                            Rectangle viewRect = new Rectangle((ScaledBitmap.Width - _boxWidth) / 2 - _CurrentDisplayParameters.ShiftX, (ScaledBitmap.Height - _boxHeight) / 2 - _CurrentDisplayParameters.ShiftY, _boxWidth, _boxHeight);
                                            graph.DrawImage(ScaledBitmap, i * _boxWidth, j * _boxHeight, viewRect, GraphicsUnit.Pixel);
 
                                        }
                                        else
                                        {
                                            // An image that fits inside the box is always centred,
                                            // so any pan shift is dropped here.
                                            _CurrentDisplayParameters.ShiftX = 0;
                                            _CurrentDisplayParameters.ShiftY = 0;
                                            graph.DrawImage(ScaledBitmap, i * _boxWidth + (_boxWidth - ScaledBitmap.Width) / 2, j * _boxHeight + (_boxHeight - ScaledBitmap.Height) / 2, new Rectangle(0, 0, ScaledBitmap.Width, ScaledBitmap.Height), GraphicsUnit.Pixel);
                                        }
                                    }

                                    if (_imgs != null && curFileIdx < _imgs.Count)
                                    {
                                        if (FrameNo + 1 < _imgs[curFileIdx].NumberOfFrames)
                                        {
                                            FrameNo++;
                                        }
                                        else
                                        {
                                            FrameNo = 0;
                                            curFileIdx++;
                                        }
                                    }
                                }
                            }

                            // reset
                            if (!_CurrentDisplayParameters.FittedToScreen)
                            {
                                // Only the start and centre points are recomputed here. The
                                // recorded scaled sizes stay as they are, so the size check above
                                // compares against them on the next call.
                                ResetVariousSizeValues(false);
                            }

                            if (_rows > 0 || _columns > 0)
                            {
                                // Divider lines are drawn only on the inner borders between cells.
                                for (int i = 1; i < _rows; i++)
                                    graph.DrawLine(_linePen, 0, i * _boxHeight, BitmapToDraw.Width, i * _boxHeight);
                                for (int i = 1; i < _columns; i++)
                                    graph.DrawLine(_linePen, i * _boxWidth, 0, i * _boxWidth, BitmapToDraw.Height);
                            }

                            // if annotations to be displayed, and were made at construction
                            if (!IsECG && _ShowTexts && _DICOMAnnotations != null && _curFileIdx < _imgs.Count)
                            {
                                // adjust the annotations manipulator properties
                                _DICOMAnnotations.UpdateManipulatorValues();

                                // calculate the annotations texts to be displayed
                                _DICOMAnnotations.CalculateRectangles(_imgs[_curFileIdx].BlackAndWhite, graph, BitmapToDraw.Width, BitmapToDraw.Height);

                                // draw the annotations onto the image
                                _DICOMAnnotations.DrawAnnotations(graph);

                                int i = 0;
                                foreach (DICOMOnePartAnnotations oPA in _DICOMOnePartAnnotations)
                                {
                                    oPA.SetCurrentImage(_totalFramesIdx + i, 1, IsSequenceLoads);

                                    oPA.CalculateRectangles(_imgs[_curFileIdx].BlackAndWhite, graph, BitmapToDraw.Width / Columns, BitmapToDraw.Height / Rows);

                                    // draw the annotations onto the image
                                    oPA.DrawAnnotations(graph);

                                    i++;
                                    // Annotation parts stop once the running total index reaches
                                    // the total frame count. For example, with 10 frames, index 8
                                    // and a 2 x 2 grid, only the cells for frames 8 and 9 get
                                    // annotations.
                                    if(_totalFramesIdx + i >= _TotalFramesCount)
                                    {
                                        break;
                                    }
                                }
                            }

                            // The warning is drawn last so it sits on top of the image and the
                            // annotations.
                            if (_ShowNonDiagWarning) // draw warning that the images are no meant for diagnostic purpuses
                            {
                                RectangleF stringRect = new System.Drawing.Rectangle(0, 20, BitmapToDraw.Width, BitmapToDraw.Height);
                                using (StringFormat strFormat = new StringFormat())
                                {
                                    strFormat.Alignment = StringAlignment.Center;

                                    graph.DrawString("Images are for Information Only", _font, _semiTransBrush, stringRect, strFormat);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while drawing replaces the whole output with the no_image
                    // picture.
                    BitmapToDraw = ImgResources.no_image;
                }
            }
            else
            {
                if (ReturnNoImage)
                {
                    if (_imgs != null && _imgs.Count > 0 && _imgs[0].IsPDF)
                    {
                        BitmapToDraw = ImgResources.PDFLarge;
                    }
                    else
                    {
                        BitmapToDraw = ImgResources.no_image;
                    }
                }
            }
        }

        /// <summary>
        /// we are loading the image window LUT values, after file was loaded
        /// this should be occur only after the first file was loaded
        /// </summary>
        private void LoadInitialContrast()
        {
            if (_hasImage)
            {
                double WindowWidth = 0;
                double WindowCenter = 0;

                // get the contrast values from the image object
                _ImageFromFile.GetWindow(out WindowCenter, out WindowWidth);

                if (_ImageFromFile.IsLUT)
                {
                    _LUTSelected = true;
                }

                // set the values on the display parameters object
                CurrentDisplayParameters.WindowCenter = WindowCenter;
                CurrentDisplayParameters.WindowWidth = WindowWidth;

                // backup the values
                CurrentDisplayParameters.InitialWindowCenter = WindowCenter;
                CurrentDisplayParameters.InitialWindowWidth = WindowWidth;

            }
        }

        /// <summary>
        /// Sets value in DICOM file
        /// </summary>
        /// <param name="PropertyName">Property name. Can be "WindowWidth" | "WindowCenter" | "pixmin" | "pixmax" | "InvertVOI" | "FrameNo"</param>
        /// <param name="PropertyValue">Property value. if PropertyName is "InvertVOI" use "true" | "false"</param>
        public bool SetPropertyInImage(string PropertyName, string PropertyValue)
        {
            return _ImageFromFile.SetProperty(PropertyName, PropertyValue);
        }

        /// <summary>
        /// Gets property value 
        /// </summary>
        /// <param name="PropertyName">Parameter name. Can be "pixmin" |"pixmax" | "InvertVOI"</param>
        /// <returns></returns>
        public string GetPropertyInImage(string PropertyName)
        { 
            return _ImageFromFile.GetProperty(PropertyName);
        }

        /// <summary>
        /// Gets LUT list
        /// </summary>
        /// <returns></returns>
        public string[] GetLUTS()
        { 
          return _ImageFromFile.GetLUTS();
        }

        public bool IsErrorInFile()
        {
            if(this._imgs != null && this._imgs.Count > 0)
            {
                return this._imgs[0].IsError;
            }

            return false;
        }
        #endregion
    }
}
