/*
 * Loads a DICOM ECG recording through an ECGConversion reader plugin and draws it as a bitmap for
 * the viewer's image interface. LoadFile hands the record to the CurrentECG setter, which disposes
 * the previous record, pulls out and normalizes the signals, derives twelve leads where it can,
 * and caches the result in _CurrentSignal. GetFrameBitmap draws that cached signal using the
 * display settings (lead layout, gain, grid, colour set, anti-aliasing). SetProperty changes those
 * settings from numeric strings, and GetProperty reports them as enum names. GetProperty also
 * builds text reports of diagnostic statements and global measurements from the loaded record. The
 * window, LUT and memory members do nothing or return fixed values.
 */
using System;
using ECGConversion;
using System.Drawing;
using System.Collections.Generic;
using DICOMViewerDAL;
using System.Drawing.Drawing2D;
using System.Text;

namespace DICOMViewLibrary
{
    public class ECGImage : IBaseImage
    {
        /// <summary>
        /// Written only through the CurrentECG setter, which also disposes the record it replaces.
        /// </summary>
        IECGFormat _CurrentECG = null;
        /// <summary>
        /// Signals taken from _CurrentECG, replaced by the calculated twelve-lead set when one can
        /// be derived; this is what GetFrameBitmap draws.
        /// </summary>
        ECGConversion.ECGSignals.Signals _CurrentSignal = null;
        /// <summary>
        /// No initializer, so it starts at the enum's default member until SetProperty("Colors",
        /// ...) picks one.
        /// </summary>
        ECGColorSet _ECGColorSet;
        int _Width;
        int _Height;
        /// <summary>
        /// Display defaults used until SetProperty changes them: regular lead layout, gain 10,
        /// one-millimetre grid, anti-aliasing on.
        /// </summary>
        ECGDraw.ECGDrawType _LeadType = ECGConversion.ECGDraw.ECGDrawType.Regular;
        ECGGainType _GainType = ECGGainType.Gain10;
        ECGDraw.GridType _GridType = ECGDraw.GridType.OneMillimeters;
        bool _AntiAliasing = true;
        /// <summary>
        /// Set by LoadFile and returned by GetGSPSFilePath.
        /// </summary>
        string _ImgPath = "";

        /// <summary>
        /// Both accessors lock on this instance, so a reader never sees the record and signals
        /// halfway through being replaced.
        /// </summary>
        private IECGFormat CurrentECG
        {
            get
            {
                lock (this)
                {
                    return _CurrentECG;
                }
            }

            set
            {
                lock (this)
                {
                    // The old record is disposed only when a different object is assigned;
                    // assigning the same record again keeps it alive and runs the signal
                    // processing below a second time.
                    if (_CurrentECG != null && _CurrentECG != value)
                    {
                        _CurrentECG.Dispose();
                    }

                    if (value != null)
                    {
                        _CurrentECG = value;

                        // A nonzero return means the signals could not be read, so the new record
                        // is disposed and dropped at once.
                        if (_CurrentECG.Signals.getSignals(out _CurrentSignal) != 0)
                        {
                            _CurrentECG.Dispose();

                            _CurrentECG = null;
                        }
                        else
                        {
                            // Each lead's rhythm data is normalized at the recording's sample rate
                            // before the twelve leads are derived.
                            if (_CurrentSignal != null)
                                for (int i = 0; i < _CurrentSignal.NrLeads; ++i)
                                    ECGTool.NormalizeSignal(_CurrentSignal[i].Rhythm, _CurrentSignal.RhythmSamplesPerSecond);

                            ECGConversion.ECGSignals.Signals TwelveLead;

                            // When this returns null, the signals as read are kept.
                            TwelveLead = _CurrentSignal.CalculateTwelveLeads();

                            if (TwelveLead != null)
                                _CurrentSignal = TwelveLead;

                            if (_CurrentSignal.IsBuffered == true)
                            {
                                ECGConversion.ECGSignals.BufferedSignals bufferedSignals = _CurrentSignal.AsBufferedSignals;

                                // Buffered signals load a 60-second window from the real rhythm
                                // start; at 500 samples per second that is samples start to start
                                // + 30000.
                                bufferedSignals.LoadSignal(bufferedSignals.RealRhythmStart, bufferedSignals.RealRhythmStart + 60 * bufferedSignals.RhythmSamplesPerSecond);
                            }
                            else
                            {
                                int Start;
                                int End;

                                _CurrentSignal.CalculateStartAndEnd(out Start, out End);                                
                            }
                        }

                        ECGDraw.PossibleDrawTypes(_CurrentSignal);
                    }
                    else
                    {
                        // Assigning null disposes the current record and clears the cached signals
                        // as well.
                        if (_CurrentECG != null)
                            _CurrentECG.Dispose();

                        _CurrentECG = null;
                        _CurrentSignal = null;
                    }
                }
            }
        }

        /// <summary>
        /// Pixel size of the bitmap made by GetFrameBitmap; both start at 0, and Bitmap throws
        /// ArgumentException for a zero size, so they must be set before drawing.
        /// </summary>
        public int Width
        {
            get
            {
                return _Width;
            }

            set
            {
                _Width = value;
            }
        }

        public int Height
        {
            get
            {
                return _Height;
            }

            set
            {
                _Height = value;
            }
        }
        /// <summary>
        /// Always reports false, and the setter ignores the value.
        /// </summary>
        public bool IsLUT
        {
            get
            {
                return false;
            }

            set
            {
            }
        }
        public List<DICOMPresentationModule> DICOMPresentationModules { get; }

        public ECGImage()
        {
            // Registers converter plugins from the folder that holds this assembly; LoadFile's
            // lookup of the "DICOM" reader depends on this registration.
            ECGConverter.AddPlugins(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));
        }

        public bool IsGSPSSelected()
        {
            return false;
        }

        public string GetGSPSFilePath()
        {
            return _ImgPath;
        }

        /// <summary>
        /// Throws when no DICOM reader is registered or the file cannot be read, so the caller
        /// does not take a failed load for the recording.
        /// </summary>
        public void LoadFile(string imgPath, string SOPInstanceUID, List<DICOMViewerDAL.DICOMPresentationModule> resModule)
        {
            // The path is stored before reading, so GetGSPSFilePath returns it even if the read
            // throws.
            _ImgPath = imgPath;
            IECGReader Rdr = ECGConverter.Instance.getReader("DICOM");

            if (Rdr == null)
                throw new System.ApplicationException("No plugin");

            ECGConfig config = ECGConverter.Instance.getConfig("DICOM");

            // Goes through the CurrentECG setter, so the previous record is disposed and the new
            // signals are prepared before this returns.
            CurrentECG = Rdr.Read(imgPath, 0, config);
        }

        public void InitImage()
        { }

        public bool IsImageLoaded()
        {
            return true;
        }
        /// <summary>
        /// ECGDraw's colours are set through the type, so they are shared by every instance;
        /// GetFrameBitmap calls this before each draw so the colours match this image's set. An
        /// unmatched value leaves whatever colours were set last.
        /// </summary>
        void SetColors()
        {
            switch (_ECGColorSet)
            {
                case ECGColorSet.Red_Black:
                    ECGDraw.BackColor = Color.White;
                    ECGDraw.GraphColor = Color.FromArgb(255, 187, 187);
                    ECGDraw.GraphSecondColor = Color.FromArgb(255, 229, 229);
                    ECGDraw.SignalColor = Color.Black;
                    ECGDraw.TextColor = Color.Black;
                    break;
                case ECGColorSet.Blue_Black:
                    ECGDraw.BackColor = Color.White;
                    ECGDraw.GraphColor = Color.FromArgb(187, 187, 255);
                    ECGDraw.GraphSecondColor = Color.FromArgb(229, 229, 255);
                    ECGDraw.SignalColor = Color.Black;
                    ECGDraw.TextColor = Color.Black;
                    break;
                case ECGColorSet.Green_Black:
                    ECGDraw.BackColor = Color.White;
                    ECGDraw.GraphColor = Color.FromArgb(28, 255, 28);
                    ECGDraw.GraphSecondColor = Color.FromArgb(204, 255, 204);
                    ECGDraw.SignalColor = Color.Black;
                    ECGDraw.TextColor = Color.Black;
                    break;
                case ECGColorSet.Gray_Green:
                    ECGDraw.BackColor = Color.Black;
                    ECGDraw.GraphColor = Color.Gray;
                    ECGDraw.GraphSecondColor = Color.FromArgb(96, 96, 96);
                    ECGDraw.SignalColor = Color.Lime;
                    ECGDraw.TextColor = Color.Lime;
                    break;
            }
        }

        public Bitmap GetFrameBitmap(int FrameNum)
        {
            // Qt counts how many size steps in keyPairs fit both the width and height, stopping at
            // the first step that does not fit, then adds 2. For a 1100 x 700 bitmap the first two
            // steps fit and the third (1302 wide) does not, so Qt = 2 + 2 = 4.
            int WWidth = _Width;
            int WHeight = _Height;
            Bitmap bmp = new Bitmap(WWidth, WHeight);
            int Qt = 0;

            int[,] keyPairs = new int[,]{{782,492}, 
            {1042,657},
            {1302,822},
            {1562,988},
            {1822,1153}};

            for (int i = 0; i < keyPairs.GetLength(0); ++i)
                if (keyPairs[i, 0] <= WWidth && keyPairs[i, 1] <= WHeight)
                    Qt = i + 1;
                else
                    break;

            Qt += 2;

            SetColors();
            ECGDraw.DisplayGrid = _GridType;
            // 25.4 mm per inch times Qt gives Qt pixels per millimetre, so the example above draws
            // at 101.6 DPI. Bitmaps smaller than the first step still get 2 pixels per millimetre.
            ECGDraw.DpiX = (ECGDraw.DpiY = 25.4f * Qt);
            
            Graphics g = Graphics.FromImage(bmp);
            if (_AntiAliasing)
                g.SmoothingMode = SmoothingMode.AntiAlias;

            float gain = 0;

            // Maps the gain setting to the number passed to DrawECG; an unmatched value leaves
            // gain at 0.
            switch (_GainType)
            {
                case ECGGainType.Gain40:
                    gain = 40;
                    break;
                case ECGGainType.Gain20:
                    gain = 20;
                    break;
                case ECGGainType.Gain10:
                    gain = 10;
                    break;
                case ECGGainType.Gain5:
                    gain = 5;
                    break;
            }

            // Draws _CurrentSignal as cached by the CurrentECG setter, without taking its lock.
            ECGDraw.DrawECG(g, _CurrentSignal, _LeadType, 0, 25, gain, true);
            g.Dispose();
            return bmp;
        }

        public void SetWindow(double WC, double WW)
        {
            
        }

        public void GetWindow(out double wc, out double ww)
        {
            wc = 0;
            ww = 0;
        }

        public void CleanMemory()
        {
        }

        /// <summary>
        /// Display settings come back as enum names and anti-aliasing as "TRUE" or "FALSE", while
        /// SetProperty takes numbers; any unknown name returns an empty string.
        /// </summary>
        public string GetProperty(string PropertyName)
        {
            switch (PropertyName)
            {
                case "LeadType":
                    return _LeadType.ToString();
                case "Gain":
                    return _GainType.ToString();
                case "GridType":
                    return _GridType.ToString();
                case "Colors":
                    return _ECGColorSet.ToString();
                case "AntiAliasing":
                    return _AntiAliasing ? "TRUE" : "FALSE";
                case "Diagnostics":
                    return GetDiagnostics();
                case "ECGData":
                    return GetECGData();
            }

            return "";
        }

        /// <summary>
        /// Builds one line per diagnostic statement, each ending in CRLF. If the last statement is
        /// not already a "confirmed by", "interpreted by" or "reviewed by" line, it adds a
        /// signature line using the overreading physician, or an unconfirmed-interpretation notice
        /// when none is recorded. Any exception is swallowed, so a missing record returns an empty
        /// string. An empty statement array throws on the last-element lookup, so no signature line
        /// is added.
        /// </summary>
        private string GetDiagnostics()
        {
            StringBuilder sb = new StringBuilder();

            try
            {
                ECGConversion.ECGDiagnostic.Statements Diags;

                if (_CurrentECG.Diagnostics != null)
                {
                    if (_CurrentECG.Diagnostics.getDiagnosticStatements(out Diags) == 0)
                    {
                        if (Diags.statement != null)
                        {
                            foreach (string st in Diags.statement)
                            {
                                sb.Append(st);
                                sb.Append("\r\n");
                            }

                            string LastStatement = Diags.statement[Diags.statement.Length - 1];

                            if (LastStatement != null && LastStatement.StartsWith("confirmed by", StringComparison.InvariantCultureIgnoreCase) == false &&
                                LastStatement.StartsWith("interpreted by", StringComparison.InvariantCultureIgnoreCase) == false &&
                                LastStatement.StartsWith("reviewed by", StringComparison.InvariantCultureIgnoreCase) == false)
                            {

                                if (_CurrentECG.Demographics.OverreadingPhysician != null && _CurrentECG.Demographics.OverreadingPhysician.Length != 0)
                                {
                                    // The prefix follows the flags in order: confirmed first, then
                                    // interpreted, and "Reviewed by" when neither is set.
                                    if (Diags.confirmed)
                                        sb.Append("Confirmed by ");
                                    else
                                        if (Diags.interpreted)
                                            sb.Append("Interpreted by ");
                                        else
                                            sb.Append("Reviewed by ");

                                    sb.Append(_CurrentECG.Demographics.OverreadingPhysician);
                                }
                                else
                                {
                                    sb.Append("UNCONFIRMED AUTOMATED INTERPRETATION");
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            return sb.ToString();
        }

        /// <summary>
        /// Formats the global measurements as lines separated by "\n", or returns an empty string
        /// when there is no record, no measurements or no first measurement entry, or when any
        /// exception is thrown.
        /// </summary>
        private string GetECGData()
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                ECGConversion.ECGGlobalMeasurements.GlobalMeasurements meas;

                if (_CurrentECG.GlobalMeasurements != null)
                    if (_CurrentECG.GlobalMeasurements.getGlobalMeasurements(out meas) == 0)
                        if (meas != null)
                            if (meas.measurment != null && meas.measurment.Length > 0 && meas.measurment[0] != null)
                            {
                                // A NoValue sentinel is printed as 0. The rate and QTc come from
                                // the global block, and the PR, QRS and QT values from the first
                                // measurement entry.
                                int VentRate = meas.VentRate != ECGConversion.ECGGlobalMeasurements.GlobalMeasurement.NoValue ? meas.VentRate : 0;

                                int PRint = meas.PRint != ECGConversion.ECGGlobalMeasurements.GlobalMeasurement.NoValue ? meas.measurment[0].PRint : 0;

                                int QRSdur = meas.QRSdur != ECGConversion.ECGGlobalMeasurements.GlobalMeasurement.NoValue ? meas.measurment[0].QRSdur : 0;

                                int QTdur = meas.QTdur != ECGConversion.ECGGlobalMeasurements.GlobalMeasurement.NoValue ? meas.measurment[0].QTdur : 0;

                                int QTc = meas.QTc != ECGConversion.ECGGlobalMeasurements.GlobalMeasurement.NoValue ? meas.QTc : 0;

                                sb.Append("Vent rate:  ");
                                PrintValue(sb, VentRate, 3);
                                sb.Append(" BPM");

                                sb.Append("\nPR int:     ");
                                PrintValue(sb, PRint, 3);
                                sb.Append(" ms");

                                sb.Append("\nQRS dur:    ");
                                PrintValue(sb, QRSdur, 3);
                                sb.Append(" ms");

                                sb.Append("\nQT\\QTc:     ");
                                PrintValue(sb, QTdur, 3);
                                sb.Append('/');
                                PrintValue(sb, QTc, 3);
                                sb.Append(" ms");

                                sb.Append("\nP-R-T axes: ");
                                // An axis equal to NoAxisValue is printed as "999".
                                sb.Append(meas.measurment[0].Paxis != ECGConversion.ECGGlobalMeasurements.GlobalMeasurement.NoAxisValue ? meas.measurment[0].Paxis.ToString() : "999");
                                sb.Append(' ');
                                sb.Append(meas.measurment[0].QRSaxis != ECGConversion.ECGGlobalMeasurements.GlobalMeasurement.NoAxisValue ? meas.measurment[0].QRSaxis.ToString() : "999");
                                sb.Append(' ');
                                sb.Append(meas.measurment[0].Taxis != ECGConversion.ECGGlobalMeasurements.GlobalMeasurement.NoAxisValue ? meas.measurment[0].Taxis.ToString() : "999");
                            }
            }
            catch { }
            return sb.ToString();
        }

        /// <summary>
        /// Appends val and pads it with spaces to at least len characters, without cutting longer
        /// numbers. With len 3, 72 becomes "72 " and 1234 stays "1234", so a rate of 72 reads "Vent
        /// rate:  72  BPM".
        /// </summary>
        static void PrintValue(StringBuilder sb, int val, int len)
        {
            int Start = sb.Length;

            sb.Append(val.ToString());

            if (sb.Length - Start < len)
                sb.Append(' ', len - (sb.Length - Start));
        }

        /// <summary>
        /// Returns true when the new value differs from what GetProperty reports. Numeric values
        /// never equal the enum names, so "Gain" = "1" always counts as a change (to Gain20).
        /// Anti-aliasing compares its upper-cased text, so "true" returns false when it is already
        /// on. A non-numeric value for the numeric settings makes Convert.ToInt32 throw
        /// FormatException. An unknown name returns true for any non-empty value but changes
        /// nothing.
        /// </summary>
        public bool SetProperty(string PropertyName, string PropertyValue)
        {
            if (GetProperty(PropertyName) != PropertyValue.ToUpper())
            {
                switch (PropertyName)
                {
                    case "LeadType":
                        SetLeadType(Convert.ToInt32(PropertyValue));
                        break;
                    case "Gain":
                        SetGainType(Convert.ToInt32(PropertyValue));
                        break;
                    case "GridType":
                        SetGridType(Convert.ToInt32(PropertyValue));
                        break;
                    case "Colors":
                        SetColors(Convert.ToInt32(PropertyValue));
                        break;
                    case "AntiAliasing":
                        _AntiAliasing = PropertyValue.ToUpper() == "TRUE";
                        break;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Index 0 to 3 picks a colour set; any other index leaves the current set unchanged.
        /// SetGainType, SetGridType and SetLeadType follow the same pattern with their own ranges.
        /// </summary>
        void SetColors(int Clrs)
        {
            switch (Clrs)
            {
                case 0:
                    _ECGColorSet = ECGColorSet.Red_Black;
                    break;
                case 1:
                    _ECGColorSet = ECGColorSet.Blue_Black;
                    break;
                case 2:
                    _ECGColorSet = ECGColorSet.Green_Black;
                    break;
                case 3:
                    _ECGColorSet = ECGColorSet.Gray_Green;
                    break;
            }
        }

        /// <summary>
        /// 0 to 3 pick gain 40, 20, 10 and 5.
        /// </summary>
        void SetGainType(int GType)
        {
            switch (GType)
            {
                case 0:
                    _GainType = ECGGainType.Gain40;
                    break;
                case 1:
                    _GainType = ECGGainType.Gain20;
                    break;
                case 2:
                    _GainType = ECGGainType.Gain10;
                    break;
                case 3:
                    _GainType = ECGGainType.Gain5;
                    break;
            }
        }

        /// <summary>
        /// 0 to 2 pick no grid, a one-millimetre grid and a five-millimetre grid.
        /// </summary>
        void SetGridType(int GType)
        {
            switch (GType)
            {
                case 0:
                    _GridType = ECGDraw.GridType.None;
                    break;
                case 1:
                    _GridType = ECGDraw.GridType.OneMillimeters;
                    break;
                case 2:
                    _GridType = ECGDraw.GridType.FiveMillimeters;
                    break;
            }
        }

        /// <summary>
        /// 0 to 5 pick the lead layouts in the order listed.
        /// </summary>
        void SetLeadType(int LType)
        {
            switch (LType)
            {
                case 0:
                    _LeadType = ECGDraw.ECGDrawType.Regular;
                    break;
                case 1:
                    _LeadType = ECGDraw.ECGDrawType.ThreeXFour;
                    break;
                case 2:
                    _LeadType = ECGDraw.ECGDrawType.ThreeXFourPlusOne;
                    break;
                case 3:
                    _LeadType = ECGDraw.ECGDrawType.ThreeXFourPlusThree;
                    break;
                case 4:
                    _LeadType = ECGDraw.ECGDrawType.SixXTwo;
                    break;
                case 5:
                    _LeadType = ECGDraw.ECGDrawType.Median;
                    break;
            }
        }

        public string[] GetLUTS()
        {
            return null;
        }

        public void SelectLUT(int LUTIndex)
        {
        }
    }
}
