// Stand-in for the RZDCX toolkit's DCXIMG: a DICOM image rendered by dcmtk's dcmj2pnm.
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace rzdcxLib
{
    /// <summary>
    /// A DICOM image, its VOI windows and LUTs, rendered frame by frame
    /// </summary>
    public class DCXIMG
    {
        private const int RowsTag = 0x00280010;
        private const int ColumnsTag = 0x00280011;
        private const int BitsAllocatedTag = 0x00280100;
        private const int PixelRepresentationTag = 0x00280103;
        private const int WindowCenterTag = 0x00281050;
        private const int WindowWidthTag = 0x00281051;
        private const int RescaleInterceptTag = 0x00281052;
        private const int RescaleSlopeTag = 0x00281053;
        private const int VOILUTSequenceTag = 0x00283010;
        private const int LUTExplanationTag = 0x00283003;
        private const int PixelDataTag = 0x7FE00010;

        private DCXOBJ _Object;
        /// <summary>
        /// The window last set, applied until a LUT is selected
        /// </summary>
        private double? _WindowCenter;
        private double _WindowWidth;
        /// <summary>
        /// The 0-based VOI LUT last selected, or -1, applied until a window is set
        /// </summary>
        private int _LUTIndex = -1;

        /// <summary>
        /// Reads the image
        /// </summary>
        /// <param name="fileName">The DICOM file; one without pixel data throws</param>
        public void LoadFile(string fileName)
        {
            DCXOBJ dicomObject = new DCXOBJ();
            dicomObject.openFile(fileName);
            dicomObject.getElementByTag(PixelDataTag);
            _Object = dicomObject;
        }

        public int width
        {
            get { return (int)GetNumber(ColumnsTag, 0); }
        }

        public int Height
        {
            get { return (int)GetNumber(RowsTag, 0); }
        }

        /// <summary>
        /// The explanations of the VOI LUT Sequence items as string[], or null when it is absent
        /// </summary>
        public object VOILookupTables
        {
            get
            {
                try
                {
                    DCXOBJ[] items = (DCXOBJ[])_Object.getElementByTag(VOILUTSequenceTag).Value;
                    return items.Select(item => GetText(item, LUTExplanationTag)).ToArray();
                }
                catch (COMException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Selects a VOI LUT by its 0-based index
        /// </summary>
        public int VOI_LUT
        {
            get { return _LUTIndex; }
            set { _LUTIndex = value; }
        }

        public void SetWindow(double center, double width)
        {
            _WindowCenter = center;
            _WindowWidth = width;
            _LUTIndex = -1;
        }

        /// <summary>
        /// The window last set, else the file's first window, else one over the pixel range
        /// </summary>
        public void GetWindow(ref double center, ref double width)
        {
            if (_WindowCenter.HasValue)
            {
                center = _WindowCenter.Value;
                width = _WindowWidth;
            }
            else if (GetText(_Object, WindowCenterTag) != "")
            {
                center = GetNumber(WindowCenterTag, 0);
                width = GetNumber(WindowWidthTag, 0);
            }
            else
            {
                byte[] pixels = (byte[])_Object.getElementByTag(PixelDataTag).ValueArray;
                bool signed = GetNumber(PixelRepresentationTag, 0) == 1;
                int[] values = GetNumber(BitsAllocatedTag, 8) == 16
                    ? Enumerable.Range(0, pixels.Length / 2).Select(i => signed ? (int)BitConverter.ToInt16(pixels, i * 2) : BitConverter.ToUInt16(pixels, i * 2)).ToArray()
                    : pixels.Select(value => (int)value).ToArray();
                double slope = GetNumber(RescaleSlopeTag, 1);
                double intercept = GetNumber(RescaleInterceptTag, 0);
                double min = values.Min() * slope + intercept;
                double max = values.Max() * slope + intercept;
                center = (min + max) / 2;
                width = max - min;
            }
        }

        /// <summary>
        /// Renders a frame with the selected LUT or window into 24-bit BGR rows
        /// </summary>
        /// <param name="frame">The 0-based frame</param>
        /// <param name="bufferSize">The buffer size: its stride times the image height</param>
        /// <param name="buffer">The address of the first row</param>
        public void GetBitmap(int frame, int bufferSize, IntPtr buffer)
        {
            string voi;
            if (_LUTIndex >= 0)
                voi = "+Wl " + (_LUTIndex + 1);
            else if (_WindowCenter.HasValue)
                voi = string.Format(CultureInfo.InvariantCulture, "+Ww {0} {1}", _WindowCenter, Math.Max(_WindowWidth, 1));
            else if (GetText(_Object, WindowCenterTag) != "")
                voi = "+Wi 1";
            else
                voi = "+Wm";

            // A 24-bit BMP holds its rows bottom up, each padded to four bytes as the buffer's are.
            byte[] bmp = Dcmtk.Run("dcmj2pnm", "+obt +F " + (frame + 1) + " " + voi, _Object.FilePath);
            int offset = BitConverter.ToInt32(bmp, 10);
            int rows = BitConverter.ToInt32(bmp, 22);
            int rowSize = (BitConverter.ToInt32(bmp, 18) * 3 + 3) / 4 * 4;
            int stride = bufferSize / rows;

            for (int row = 0; row < rows; row++)
                Marshal.Copy(bmp, offset + (rows - 1 - row) * rowSize, IntPtr.Add(buffer, row * stride), Math.Min(rowSize, stride));
        }

        private double GetNumber(int tag, double absent)
        {
            string text = GetText(_Object, tag).Split('\\')[0];
            return text == "" ? absent : double.Parse(text, CultureInfo.InvariantCulture);
        }

        private static string GetText(DCXOBJ dicomObject, int tag)
        {
            try
            {
                return (string)dicomObject.getElementByTag(tag).Value;
            }
            catch (COMException)
            {
                return "";
            }
        }
    }
}
