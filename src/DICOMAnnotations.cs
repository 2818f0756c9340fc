using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using DICOMViewerDAL;

namespace DICOMViewLibrary
{
    /// <summary>
    /// A single text item placed inside one image tile. Its rectangle comes from AnnotationPos,
    /// AreaLine, ToRight and the tile shifts.
    /// </summary>
    public class AnnotationEntry
    {
        public string EntryName;
        /// <summary>
        /// Annotation color, A3BB65
        /// </summary>
        public Brush AnnotationBrush;
        public AnnotationPosition AnnotationPos;
        public int AreaLine;
        public bool ToRight;
        /// <summary>
        /// The displayed text
        /// </summary>
        public string AnnotationText;
        /// <summary>
        /// The rectangle that delimits the annotation
        /// </summary>
        public Rectangle AnnotationArea;

        /// <summary>
        /// LeftShift = 1 Increments LeftShift by one image width to right
        /// </summary>
        public int LeftShift;
        /// <summary>
        /// TopShift = 1 increments TopShift by one image height downwards
        /// </summary>
        public int TopShift;

        public AnnotationEntry(string pEntryName, AnnotationPosition pAnnotationPos, int pAreaLine, bool pToRight, string pAnnotationText)
        {
            EntryName = pEntryName;
            AnnotationPos = pAnnotationPos;
            AreaLine = pAreaLine;
            ToRight = pToRight;
            AnnotationText = pAnnotationText;
            // Every entry creates a brush of its own, fixed at this colour.
            AnnotationBrush = new SolidBrush(ColorTranslator.FromHtml("#A3BB65"));
        }
        /// <summary>
        /// Draws the annotation into the bitmap grapics
        /// </summary>
        /// <param name="g">The graphics to draw into</param>
        /// <param name="AnnotationFont">The annotation font</param>
        public void DrawAnnotation(Graphics g, Font AnnotationFont)
        {
            if (ToRight)
            {
                // Far alignment pushes the text against the right edge of its area.
                using (StringFormat txtFormat = new StringFormat())
                {
                    txtFormat.Alignment = StringAlignment.Far;
                    g.DrawString(AnnotationText, AnnotationFont, AnnotationBrush, AnnotationArea, txtFormat);
                }
            }
            else
            {
                g.DrawString(AnnotationText, AnnotationFont, AnnotationBrush, AnnotationArea);
            }
        }
        /// <summary>
        /// The tile is BoxWidht × BoxHeight, with its origin at (LeftShift × BoxWidht, TopShift ×
        /// BoxHeight). Corner positions stack AreaLine rows at TxtHeight + 5 px pitch. Centre
        /// positions are only 20 px wide. Any other position leaves AnnotationArea unchanged.
        /// </summary>
        public void CalculateRectangle(int BoxWidht, int BoxHeight, int TxtHeight)
        {
            switch (AnnotationPos)
            {
                case AnnotationPosition.LeftUp:
                    AnnotationArea = new Rectangle(LeftShift * BoxWidht + 5, TopShift * BoxHeight + 5 + AreaLine * (TxtHeight + 5), BoxWidht / 2 - 15, TxtHeight);
                    break;
                case AnnotationPosition.LeftCenter:
                    AnnotationArea = new Rectangle(LeftShift * BoxWidht + 5, TopShift * BoxHeight + BoxHeight / 2 - TxtHeight / 2, 20, TxtHeight);
                    break;
                case AnnotationPosition.LeftDown:
                    AnnotationArea = new Rectangle(LeftShift * BoxWidht + 5, TopShift * BoxHeight + BoxHeight - (AreaLine + 1) * (TxtHeight + 5), BoxWidht / 2 - 15, TxtHeight);
                    break;
                case AnnotationPosition.CenterUp:
                    AnnotationArea = new Rectangle(LeftShift * BoxWidht + BoxWidht / 2 - 10, TopShift * BoxHeight + 5, 20, TxtHeight);
                    break;
                case AnnotationPosition.CenterDown:
                    AnnotationArea = new Rectangle(LeftShift * BoxWidht + BoxWidht / 2 - 10, TopShift * BoxHeight + BoxHeight - TxtHeight - 5, 20, TxtHeight);
                    break;
                case AnnotationPosition.RightUp:
                    // Right-hand corner areas start 10 px right of the tile's middle, at x = 266
                    // for a 512 px tile.
                    AnnotationArea = new Rectangle(LeftShift * BoxWidht + BoxWidht / 2 + 10, TopShift * BoxHeight + 5 + AreaLine * (TxtHeight + 5), BoxWidht / 2 - 15, TxtHeight);
                    break;
                case AnnotationPosition.RightCenter:
                    AnnotationArea = new Rectangle(LeftShift * BoxWidht + BoxWidht - 25, TopShift * BoxHeight + BoxHeight / 2 - TxtHeight / 2, 20, TxtHeight);
                    break;
                case AnnotationPosition.RightDown:
                    AnnotationArea = new Rectangle(LeftShift * BoxWidht + BoxWidht / 2 + 10, TopShift * BoxHeight + BoxHeight - (AreaLine + 1) * (TxtHeight + 5), BoxWidht / 2 - 15, TxtHeight);
                    break;
            }
        }
    }
    /// <summary>
    /// Defines common annotations computing behaviors
    /// </summary>
    public class DICOMCommonAnnotations
    {
        /// <summary>
        /// The current image manipulator
        /// </summary>
        protected ImageManipulator _ImageManipulator;
        /// <summary>
        /// Font used by annotations
        /// </summary>
        protected Font _font = new Font("Courier New", 10, FontStyle.Bold);
        /// <summary>
        /// Anotation entries container
        /// </summary>
        protected List<AnnotationEntry> _Entries;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="imgMan">The image manipulator</param>
        public DICOMCommonAnnotations(ImageManipulator imgMan)
        {
            _ImageManipulator = imgMan;
            _Entries = new List<AnnotationEntry>();
        }

        /// <summary>
        /// Draws annotations into given graphics
        /// </summary>
        /// <param name="g">Graphics to be modified</param>
        public void DrawAnnotations(Graphics g)
        {
            // The quality settings are applied to the caller's Graphics and stay in effect after
            // drawing.
            g.SmoothingMode = SmoothingMode.HighQuality;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;

            foreach (AnnotationEntry Annot in _Entries)
            {
                Annot.DrawAnnotation(g, _font);
            }
        }

        /// <summary>
        /// Calculates for each annotation the containing rectangle
        /// </summary>
        /// <param name="BlackAndWhite">Does the image specify MONOCHROME1 o MONOCHROME2?</param>
        /// <param name="g">Graphics for the font size measurement</param>
        /// <param name="ImgWidth">Image width</param>
        /// <param name="ImgHeight">Image height</param>
        public void CalculateRectangles(bool BlackAndWhite, Graphics g, int ImgWidth, int ImgHeight)
        {
            int TxtHeight = 20;

            //Determine the text height
            TxtHeight = (int)g.MeasureString("WWW", _font).Height;

            foreach (AnnotationEntry Annot in _Entries)
            {
                Annot.CalculateRectangle(ImgWidth, ImgHeight, TxtHeight);
            }
        }
        /// <summary>
        /// Useful tool for searching annotatio by name
        /// </summary>
        /// <param name="NameToFind">The annotation name</param>
        /// <returns>The AnnotationEntry or nothing if search fails</returns>
        protected AnnotationEntry FindByName(string NameToFind)
        {
            foreach (AnnotationEntry Annot in _Entries)
            {
                // Returns the first match. Each load gives every entry a unique name.
                if (Annot.EntryName == NameToFind)
                    return Annot;
            }
            return null;
        }
    }
    /// <summary>
    /// Defines methods and structures that manages displayed annotation. For the moment supports only series displayer
    /// </summary>
    public class DICOMAnnotations : DICOMCommonAnnotations
    {
        /// <summary>
        /// Additional constructor
        /// </summary>
        /// <param name="imgMan">The image manipulator</param>
        public DICOMAnnotations(ImageManipulator imgMan)
            : base(imgMan)
        {
        }

        /// <summary>
        /// Loads the annotations into the annotation list
        /// </summary>
        /// <param name="img">The image for which DICOM annotations are displayed</param>
        public void LoadAnnotations(ImageFile img)

        {
            // Every load rebuilds the entries from scratch, releasing the old entries' brushes.
            // UpdateManipulatorValues finds the Window and Zoom entries by these names.
            foreach (AnnotationEntry Annot in _Entries)
            {
                Annot.AnnotationBrush.Dispose();
            }
            _Entries.Clear();
            string Txt;
            Patient CurrentPatient = img.ParentInfo.GetMyInfo().StudyInfo.PatientInfo;
            if (CurrentPatient.PatientName == string.Empty)
            {
                Txt = "Unknown patient";
            }
            else
            {
                Txt = CurrentPatient.PatientName + ", " + CurrentPatient.PatientSex;
                try
                {
                    // The birth date must be exactly yyyyMMdd. On any parse failure the date is
                    // left out rather than shown raw. It is displayed in the current culture's
                    // short date format.
                    DateTime BirthTime = DateTime.ParseExact(CurrentPatient.PatientBirthDate, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                    Txt = Txt + ", " + BirthTime.ToShortDateString();
                }
                catch (Exception)
                {
                }
            }

            _Entries.Add(new AnnotationEntry("Patient", AnnotationPosition.LeftUp, 0, false, Txt));
            Study CurrentStudy = img.ParentInfo.GetMyInfo().StudyInfo;
            // The emptiness test uses the study instance UID, but the text shown is StudyID.
            if (CurrentStudy.StudyInstanceUID == string.Empty)
            {
                Txt = "Unknown study";
            }
            else
            {
                Txt = CurrentStudy.StudyID;
                try
                {
                    // Parsed with exactly yyyyMMdd, so a value that also carries a time fails to
                    // parse and no date is shown.
                    DateTime StudyTime = DateTime.ParseExact(CurrentStudy.StudyDateTime, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                    Txt = Txt + ", " + StudyTime.ToShortDateString();
                }
                catch (Exception)
                {
                }
            }
            _Entries.Add(new AnnotationEntry("Study", AnnotationPosition.LeftUp, 1, false, Txt));
            if (CurrentStudy.InstitutionName == string.Empty)
            {
                Txt = "Unknown institution";
            }
            else
            {
                Txt = CurrentStudy.InstitutionName;
            }
            _Entries.Add(new AnnotationEntry("Institution", AnnotationPosition.RightUp, 0, true, Txt));
            _Entries.Add(new AnnotationEntry("Window", AnnotationPosition.RightDown, 1, true, "WC: " + _ImageManipulator.CurrentDisplayParameters.WindowCenter.ToString() + ", WW: " + _ImageManipulator.CurrentDisplayParameters.WindowWidth.ToString()));
            _Entries.Add(new AnnotationEntry("Zoom", AnnotationPosition.RightDown, 0, true, "Zoom: " + GetZoomInPercents()));
        }

        /// <summary>
        /// Updates the displayed annotations
        /// </summary>
        public void UpdateManipulatorValues()
        {
            // Only the texts change here. Rectangles stay as last computed until
            // CalculateRectangles is called again.
            AnnotationEntry EntryToUpdate = FindByName("Window");
            if (EntryToUpdate != null)
            {
                EntryToUpdate.AnnotationText = "WC: " + _ImageManipulator.CurrentDisplayParameters.WindowCenter.ToString() + ", WW: " + _ImageManipulator.CurrentDisplayParameters.WindowWidth.ToString();
            }
            EntryToUpdate = FindByName("Zoom");
            if (EntryToUpdate != null)
            {
                EntryToUpdate.AnnotationText = "Zoom: " + GetZoomInPercents();
            }

        }

        /// <summary>
        /// Helper for zoom percents
        /// </summary>
        /// <returns>The zoom in percents</returns>
        private string GetZoomInPercents()
        {
            // The value is truncated, not rounded. CurrentRelation 0.5 with Zoom 1.5 shows "75%".
            return ((int)(_ImageManipulator.CurrentRelation * _ImageManipulator.CurrentDisplayParameters.Zoom * 100)).ToString() + "%";
        }
    }

    /// <summary>
    /// Defines methods and structures that manages displayed annotation
    /// </summary>
    public class DICOMOnePartAnnotations : DICOMCommonAnnotations
    {
        private int _framesCount;
        private int _filesCount;
        /// <summary>
        /// Additional constructor
        /// </summary>
        /// <param name="imgMan">The image manipulator</param>
        public DICOMOnePartAnnotations(ImageManipulator imgMan) : base(imgMan) { }

        /// <summary>
        /// Applies only to the entries that exist now. LoadAnnotations creates new entries with
        /// zero shifts, so call this after loading and before CalculateRectangles.
        /// </summary>
        public void SetShifts(int leftShift, int topShift)
        {
            foreach (AnnotationEntry Annot in _Entries)
            {
                Annot.LeftShift = leftShift;
                Annot.TopShift = topShift;
            }
        }

        /// <summary>
        /// Loads the annotations into the annotation list
        /// </summary>
        /// <param name="NumOfFiles">Number of files attached to the same study instance</param>
        /// <param name="ImageIdx">The current image index</param>
        /// <param name="FrmIdx">The number of frames in the current loop</param>
        /// <param name="img">The image for which DICOM annotations are displayed</param>
        public void LoadAnnotations(int NumOfFiles, int ImageIdx, int FrmIdx, ImageFile img)
        {
            _filesCount = NumOfFiles;
            _framesCount = img.NumberOfFrames;

            foreach (AnnotationEntry Annot in _Entries)
            {
                Annot.AnnotationBrush.Dispose();
            }
            _Entries.Clear();

            // The counter starts as if the series layout were 1, until SetCurrentImage supplies
            // the real layout.
            _Entries.Add(new AnnotationEntry("Image", AnnotationPosition.LeftDown, 0, false, BuildFrameCounterText(ImageIdx, 1, _ImageManipulator.IsSequenceLoads)));
            // Orientation texts come straight from the image. Their centre or side areas are only
            // 20 px wide.
            _Entries.Add(new AnnotationEntry("OrientationXLeft", AnnotationPosition.LeftCenter, 0, false, img.ImgOrientXLeft));
            _Entries.Add(new AnnotationEntry("OrientationXRight", AnnotationPosition.RightCenter, 0, true, img.ImgOrientXRight));
            _Entries.Add(new AnnotationEntry("OrientationYUp", AnnotationPosition.CenterUp, 0, false, img.ImgOrientYUp));
            _Entries.Add(new AnnotationEntry("OrientationYDown", AnnotationPosition.CenterDown, 0, false, img.ImgOrientYDown));
        }

        /// <summary>
        /// Modified the displayed annotation for the current image
        /// </summary>
        /// <param name="ImageIdx">The current image index</param>
        /// <param name="SeriesLayout">Series Layout</param>
        /// <param name="IsSequenceLoads">Sequence loads or not</param>
        public void SetCurrentImage(int ImageIdx, int SeriesLayout, bool IsSequenceLoads)
        {
            // Only the text is replaced; the entry keeps its shifts and rectangle.
            AnnotationEntry EntryToUpdate = FindByName("Image");
            if (EntryToUpdate != null)
                EntryToUpdate.AnnotationText = BuildFrameCounterText(ImageIdx, SeriesLayout, IsSequenceLoads);

        }

        /// <summary>
        /// Sets new number of displayed files into study
        /// </summary>
        /// <param name="FCount">New number of images</param>
        public void SetFilesCount(int FCount)
        {
            // Takes effect at the next counter rebuild; the current text is not refreshed.
            _filesCount = FCount;
        }

        /// <summary>
        /// Helper routine that build the frame counter text
        /// </summary>
        /// <param name="CurIdx">The current image index</param>
        /// <param name="SeriesLayout">Series Layout</param>
        /// <param name="IsSequenceLoads">Sequence loads or not</param>
        /// <returns>The frames counter test that should be displayed</returns>
        private string BuildFrameCounterText(int CurIdx, int SeriesLayout, bool IsSequenceLoads)
        {
            // With 120 files, layout 1 and index 4 the result is "  5/120". With layout 4 and
            // index 118 it is "119 - 120/120". A single file gets no "/1", and sequence loads show
            // only the file count.
            if (!IsSequenceLoads)
            {
                string Txt = "";
                if (SeriesLayout == 1)
                {
                    Txt = PadFrameNumber((CurIdx + 1).ToString());
                }
                else
                {
                    int first = CurIdx + 1;
                    int last = CurIdx + SeriesLayout;
                    // The range end is capped at the file count, so the last page of a layout
                    // never shows numbers beyond it.
                    if (last > _filesCount)
                        last = _filesCount;
                    Txt = PadFrameNumber(first.ToString()) + " - " + PadFrameNumber(last.ToString());
                }
                return Txt + (_filesCount > 1 ? "/" + _filesCount.ToString() : "");
            }
            else
            {
                return _filesCount.ToString();
            }

        }

        /// <summary>
        /// Helper routine for padding frames numbers
        /// </summary>
        /// <param name="originalFrameString">The original frame number</param>
        /// <returns>The original frame number string padded to the same length as total frames count</returns>
        private string PadFrameNumber(string originalFrameString)
        {
            // Left-pads with spaces to the digit count of _filesCount, so "5" becomes "  5" for
            // 120 files. Combined with the monospaced font, this keeps the counter from shifting
            // as it advances.
            if (originalFrameString.Length < _filesCount.ToString().Length)
            {
                int diff = _filesCount.ToString().Length - originalFrameString.Length;
                for (int i = 1; i <= diff; i++)
                {
                    originalFrameString = " " + originalFrameString;
                }
            }
            return originalFrameString;
        }
    }

}
