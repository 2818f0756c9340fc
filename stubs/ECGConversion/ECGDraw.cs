// Stand-in for the ECG toolkit's drawing: the paper grid, the lead traces and their names.
using System;
using System.Drawing;
using System.Linq;
using ECGConversion.ECGSignals;

namespace ECGConversion
{
    /// <summary>
    /// Draws signals on ECG paper; the colours, grid and resolution are shared settings
    /// </summary>
    public static class ECGDraw
    {
        /// <summary>
        /// The layouts: Regular draws one lead a row, ThreeXFour 3 rows of 4 columns, the PlusOne and
        /// PlusThree types add full-length rhythm rows, SixXTwo 6 rows of 2, Median as Regular
        /// </summary>
        public enum ECGDrawType
        {
            Regular,
            ThreeXFour,
            ThreeXFourPlusOne,
            ThreeXFourPlusThree,
            SixXTwo,
            Median
        }

        public enum GridType
        {
            None,
            OneMillimeters,
            FiveMillimeters
        }

        public static Color BackColor = Color.White;

        /// <summary>
        /// The colour of the 5 mm lines
        /// </summary>
        public static Color GraphColor = Color.FromArgb(255, 187, 187);

        /// <summary>
        /// The colour of the 1 mm lines
        /// </summary>
        public static Color GraphSecondColor = Color.FromArgb(255, 229, 229);

        public static Color SignalColor = Color.Black;

        public static Color TextColor = Color.Black;

        public static GridType DisplayGrid = GridType.OneMillimeters;

        /// <summary>
        /// Pixels per inch; a millimetre is Dpi / 25.4 pixels
        /// </summary>
        public static float DpiX = 96, DpiY = 96;

        /// <returns>The layouts the signals can fill: the multi-column ones need twelve leads</returns>
        public static ECGDrawType[] PossibleDrawTypes(Signals signals)
        {
            if (signals == null)
                return new ECGDrawType[0];

            if (signals.NrLeads == 12)
                return (ECGDrawType[])Enum.GetValues(typeof(ECGDrawType));

            return new[] { ECGDrawType.Regular, ECGDrawType.Median };
        }

        /// <summary>
        /// Fills the Graphics' visible area with paper, grid and traces; null signals draw nothing.
        /// Each column shows the time that follows the column before it.
        /// </summary>
        /// <param name="start">The first sample drawn</param>
        /// <param name="last">Not used</param>
        public static void DrawECG(Graphics g, Signals signals, ECGDrawType type, int start, float mmPerSecond, float mmPerMV, bool last)
        {
            if (signals == null)
                return;

            RectangleF area = g.VisibleClipBounds;
            float pxPerMmX = DpiX / 25.4f;
            float pxPerMmY = DpiY / 25.4f;

            using (SolidBrush back = new SolidBrush(BackColor))
                g.FillRectangle(back, area);

            if (DisplayGrid == GridType.OneMillimeters)
                DrawGrid(g, area, pxPerMmX, pxPerMmY, GraphSecondColor);

            if (DisplayGrid != GridType.None)
                DrawGrid(g, area, 5 * pxPerMmX, 5 * pxPerMmY, GraphColor);

            int rows = signals.NrLeads;
            int columns = 1;
            string[] rhythm = new string[0];

            switch (type)
            {
                case ECGDrawType.ThreeXFour:
                case ECGDrawType.ThreeXFourPlusOne:
                case ECGDrawType.ThreeXFourPlusThree:
                    rows = 3;
                    columns = 4;
                    rhythm = type == ECGDrawType.ThreeXFourPlusOne ? new[] { "II" } : type == ECGDrawType.ThreeXFourPlusThree ? new[] { "V1", "II", "V5" } : rhythm;
                    break;
                case ECGDrawType.SixXTwo:
                    rows = 6;
                    columns = 2;
                    break;
            }

            float pxPerSample = mmPerSecond * pxPerMmX / signals.RhythmSamplesPerSecond;
            float pxPerMicroVolt = mmPerMV * pxPerMmY / 1000;
            SizeF cell = new SizeF(area.Width / columns, area.Height / (rows + rhythm.Length));
            int columnSamples = (int)(cell.Width / pxPerSample);

            for (int c = 0; c < columns; ++c)
                for (int r = 0; r < rows && c * rows + r < signals.NrLeads; ++r)
                    DrawLead(g, signals[c * rows + r], new RectangleF(new PointF(area.X + c * cell.Width, area.Y + r * cell.Height), cell), start + c * columnSamples, pxPerSample, pxPerMicroVolt);

            for (int r = 0; r < rhythm.Length; ++r)
            {
                Signal lead = signals.Find(rhythm[r]);

                if (lead != null)
                    DrawLead(g, lead, new RectangleF(area.X, area.Y + (rows + r) * cell.Height, area.Width, cell.Height), start, pxPerSample, pxPerMicroVolt);
            }
        }

        /// <summary>
        /// Draws lines every step pixels across and down the area
        /// </summary>
        private static void DrawGrid(Graphics g, RectangleF area, float stepX, float stepY, Color color)
        {
            using (Pen pen = new Pen(color))
            {
                for (float x = area.Left; x < area.Right; x += stepX)
                    g.DrawLine(pen, x, area.Top, x, area.Bottom);

                for (float y = area.Top; y < area.Bottom; y += stepY)
                    g.DrawLine(pen, area.Left, y, area.Right, y);
            }
        }

        /// <summary>
        /// Draws the lead's samples from first on, as many as fit the cell, about its middle
        /// line, with its name at the top left
        /// </summary>
        private static void DrawLead(Graphics g, Signal lead, RectangleF cell, int first, float pxPerSample, float pxPerMicroVolt)
        {
            float baseline = cell.Y + cell.Height / 2;
            int count = Math.Min(lead.Rhythm.Length - first, (int)(cell.Width / pxPerSample) + 1);

            if (count > 1)
            {
                PointF[] points = Enumerable.Range(0, count).Select(i => new PointF(cell.X + i * pxPerSample, baseline - (float)(lead.Rhythm[first + i] * lead.Sensitivity) * pxPerMicroVolt)).ToArray();

                using (Pen pen = new Pen(SignalColor))
                    g.DrawLines(pen, points);
            }

            using (Font font = new Font(FontFamily.GenericSansSerif, 3 * DpiY / 25.4f, GraphicsUnit.Pixel))
            using (SolidBrush text = new SolidBrush(TextColor))
                g.DrawString(lead.Name, font, text, cell.Location);
        }
    }
}
