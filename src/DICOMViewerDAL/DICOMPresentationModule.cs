using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using rzdcxLib;

namespace DICOMViewerDAL
{
    /// <summary>
    /// One Grayscale Softcopy Presentation State file, whose graphic annotations are drawn on the
    /// images it references
    /// </summary>
    public class DICOMPresentationModule
    {
        /// <summary>
        /// The items of the Graphic Annotation Sequence (0070,0001), empty when the file has none
        /// </summary>
        private DCXOBJ[] _Annotations;

        /// <summary>
        /// The presentation state file
        /// </summary>
        public string FilePath { get; private set; }

        /// <summary>
        /// Reads the presentation state
        /// </summary>
        /// <param name="filePath">The presentation state file</param>
        public DICOMPresentationModule(string filePath)
        {
            FilePath = filePath;
            DCXOBJ obj = new DCXOBJ();
            obj.openFile(filePath);
            _Annotations = Get<DCXOBJ[]>(obj, 0x00700001) ?? new DCXOBJ[0];
        }

        /// <summary>
        /// Draws the annotations that apply to an image frame
        /// </summary>
        /// <param name="bitmap">The frame bitmap</param>
        /// <param name="SOPInstanceUID">The image SOP instance UID</param>
        /// <param name="FrameNumber">The 1-based frame number</param>
        public void DrawOnBitmap(Bitmap bitmap, string SOPInstanceUID, int FrameNumber)
        {
            using (Graphics g = Graphics.FromImage(bitmap))
            using (Pen pen = new Pen(Color.Yellow, 2))
            using (Brush brush = new SolidBrush(Color.Yellow))
            using (Font font = new Font(FontFamily.GenericSansSerif, 12, GraphicsUnit.Pixel))
            {
                // DICOM puts 0,0 at the corner of the top-left pixel, GDI+ at its centre.
                g.TranslateTransform(-0.5f, -0.5f);

                foreach (DCXOBJ annotation in _Annotations.Where(a => AppliesTo(a, SOPInstanceUID, FrameNumber)))
                {
                    foreach (DCXOBJ graphic in Get<DCXOBJ[]>(annotation, 0x00700009) ?? new DCXOBJ[0])
                    {
                        PointF[] p = GetPoints(graphic, 0x00700022, 0x00700005, bitmap);
                        bool filled = Get<string>(graphic, 0x00700024) == "Y";

                        switch (Get<string>(graphic, 0x00700023))
                        {
                            case "POINT":
                                g.FillEllipse(brush, p[0].X - 1.5f, p[0].Y - 1.5f, 3, 3);
                                break;
                            case "POLYLINE":
                                if (filled)
                                    g.FillPolygon(brush, p);
                                else
                                    g.DrawLines(pen, p);
                                break;
                            case "INTERPOLATED":
                                if (filled)
                                    g.FillClosedCurve(brush, p);
                                else
                                    g.DrawCurve(pen, p);
                                break;
                            case "CIRCLE":
                                float r = Distance(p[0], p[1]);
                                RectangleF circle = new RectangleF(p[0].X - r, p[0].Y - r, 2 * r, 2 * r);
                                if (filled)
                                    g.FillEllipse(brush, circle);
                                else
                                    g.DrawEllipse(pen, circle);
                                break;
                            case "ELLIPSE":
                                // Centred on the major axis and turned to its direction
                                float a = Distance(p[0], p[1]) / 2, b = Distance(p[2], p[3]) / 2;
                                GraphicsState state = g.Save();
                                g.TranslateTransform((p[0].X + p[1].X) / 2, (p[0].Y + p[1].Y) / 2);
                                g.RotateTransform((float)(Math.Atan2(p[1].Y - p[0].Y, p[1].X - p[0].X) * 180 / Math.PI));
                                if (filled)
                                    g.FillEllipse(brush, -a, -b, 2 * a, 2 * b);
                                else
                                    g.DrawEllipse(pen, -a, -b, 2 * a, 2 * b);
                                g.Restore(state);
                                break;
                        }
                    }

                    foreach (DCXOBJ text in Get<DCXOBJ[]>(annotation, 0x00700008) ?? new DCXOBJ[0])
                    {
                        string value = Get<string>(text, 0x00700006) ?? string.Empty;
                        PointF[] box = GetPoints(text, 0x00700010, 0x00700003, bitmap).Concat(GetPoints(text, 0x00700011, 0x00700003, bitmap)).ToArray();

                        if (box.Length == 2)
                            g.DrawString(value, font, brush, RectangleF.FromLTRB(box[0].X, box[0].Y, box[1].X, box[1].Y));
                        else
                            g.DrawString(value, font, brush, GetPoints(text, 0x00700014, 0x00700004, bitmap)[0]);
                    }
                }
            }
        }

        /// <summary>
        /// Does an annotation item apply to the image frame? An item without a Referenced Image
        /// Sequence applies to every image, and a reference without frame numbers to every frame.
        /// </summary>
        private static bool AppliesTo(DCXOBJ annotation, string SOPInstanceUID, int FrameNumber)
        {
            DCXOBJ[] references = Get<DCXOBJ[]>(annotation, 0x00081140);

            if (references == null)
                return true;

            foreach (DCXOBJ reference in references)
            {
                if (Get<string>(reference, 0x00081155) != SOPInstanceUID)
                    continue;

                string frames = Get<string>(reference, 0x00081160);
                if (string.IsNullOrEmpty(frames) || frames.Split('\\').Any(f => int.Parse(f.Trim()) == FrameNumber))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Reads column/row pairs as bitmap points: PIXEL units are image pixels, DISPLAY units
        /// fractions of the bitmap
        /// </summary>
        /// <returns>The points; none when the element is absent</returns>
        private static PointF[] GetPoints(DCXOBJ obj, int dataTag, int unitsTag, Bitmap bitmap)
        {
            string data = Get<string>(obj, dataTag);

            if (string.IsNullOrEmpty(data))
                return new PointF[0];

            float[] v = data.Split('\\').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            bool display = Get<string>(obj, unitsTag) == "DISPLAY";

            return Enumerable.Range(0, v.Length / 2)
                .Select(i => display ? new PointF(v[2 * i] * bitmap.Width, v[2 * i + 1] * bitmap.Height) : new PointF(v[2 * i], v[2 * i + 1]))
                .ToArray();
        }

        private static float Distance(PointF p1, PointF p2)
        {
            return (float)Math.Sqrt((p2.X - p1.X) * (p2.X - p1.X) + (p2.Y - p1.Y) * (p2.Y - p1.Y));
        }

        /// <summary>
        /// An element's value: its text as string, a sequence's items as DCXOBJ[]; null when absent
        /// </summary>
        private static T Get<T>(DCXOBJ obj, int tag) where T : class
        {
            try
            {
                return obj.getElementByTag(tag).Value as T;
            }
            catch (COMException)
            {
                return null;
            }
        }
    }
}
