using System;
using System.Drawing;
using DICOMViewerDAL;

namespace DICOMViewLibrary
{
    /// <summary>
    /// Display parameters
    /// </summary>
    public class DisplayParameters
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public DisplayParameters()
        {
            WindowCenter = 0;
            WindowWidth = 0;
            // Defaults are a 1:1 zoom, no shift, no flip or rotation, and a 0/0 window.
            Zoom = 1F;
            ShiftX = 0;
            ShiftY = 0;
            FittedToScreen = false;
            OneToOne = false;

            InitialWindowCenter = 0;
            InitialWindowWidth = 0;
            FlipHorizontally = false;
            FlipVertically = false;
            Rotate = 0;
        }

        /// <summary>
        /// The window center, expressed in pixel intensity
        /// </summary>
        public double WindowCenter;
        /// <summary>
        /// The window width, expressed in pixel intensity
        /// </summary>
        public double WindowWidth;
        /// <summary>
        /// The zoom ratio
        /// </summary>
        public float Zoom;
        /// <summary>
        /// The pixels that cannot be seen into the display canvas on X axis
        /// </summary>
        public int ShiftX;
        /// <summary>
        /// The pixels that cannot be seen into the display canvas on Y axis
        /// </summary>
        public int ShiftY;
        /// <summary>
        /// Indicates if the bitmap is already fitted to the display canvas size
        /// </summary>
        public bool FittedToScreen;
        /// <summary>
        /// Indicates if the image and window device has the same pixel resolution
        /// </summary>
        public bool OneToOne;

        /// <summary>
        /// The original window center, expressed in pixel intensity
        /// </summary>
        public double InitialWindowCenter;
        /// <summary>
        /// The original window width, expressed in pixel intensity
        /// </summary>
        public double InitialWindowWidth;

        public bool FlipHorizontally;
        public bool FlipVertically;
        /// <summary>
        /// Angle in degrees. AdjustPoint handles only 0, 90, 180 and 270; any other value returns
        /// the point unchanged.
        /// </summary>
        public int Rotate;

        /// <summary>
        /// A flip mirrors a coordinate through the centre, x' = 2cx - x. With centre (100,100),
        /// flipping (30,40) horizontally gives (170,40).
        /// </summary>
        public static Point AdjustPoint(Point centerPoint, Point pointToRotate, bool FlipHorizontally, bool FlipVertically, int Rotate)
        {
            Point newPoint = pointToRotate;
            if (FlipHorizontally)
                if ((Rotate == 0) || (Rotate == 180))
                    newPoint.X = pointToRotate.X + ((centerPoint.X - pointToRotate.X) * 2);
            if (FlipVertically)
                if ((Rotate == 0) || (Rotate == 180))
                    newPoint.Y = pointToRotate.Y + ((centerPoint.Y - pointToRotate.Y) * 2);
            // At 90 and 270 the axes are swapped, so a horizontal flip mirrors Y and a vertical
            // flip mirrors X. Rotation is then by Rotate + 180: 270 for 90, and 450 (that is, 90)
            // for 270.
            switch (Rotate)
            {
            case 0:
                break;
            case 90:
            case 270:
                if (FlipHorizontally)
                    newPoint.Y = pointToRotate.Y + ((centerPoint.Y - pointToRotate.Y) * 2);
                if (FlipVertically)
                    newPoint.X = pointToRotate.X + ((centerPoint.X - pointToRotate.X) * 2);
                newPoint = RotatePoint(newPoint, centerPoint, Rotate + 180);
                break;
         
            case 180: 
                // At 180 the flip results computed above are rotated half a turn about the centre.
                newPoint = RotatePoint(newPoint, centerPoint, Rotate); 
                break;
           }
            return newPoint;
        }
        /// <summary>
        /// Standard rotation about centerPoint. With screen Y pointing down, a positive angle turns
        /// clockwise: (130,100) at 90 degrees about (100,100) gives (100,130). Results are
        /// rounded to the nearest pixel, since the sine and cosine are not exact.
        /// </summary>
        public static Point RotatePoint(Point pointToRotate, Point centerPoint, double angleInDegrees)
        {
            double angleInRadians = angleInDegrees * (Math.PI / 180);
            double cosTheta = Math.Cos(angleInRadians);
            double sinTheta = Math.Sin(angleInRadians);
            return new Point
            {
                X = (int)Math.Round
                    (cosTheta * (pointToRotate.X - centerPoint.X) -
                    sinTheta * (pointToRotate.Y - centerPoint.Y) + centerPoint.X),
                Y = (int)Math.Round
                    (sinTheta * (pointToRotate.X - centerPoint.X) +
                    cosTheta * (pointToRotate.Y - centerPoint.Y) + centerPoint.Y)
            };
        }
        
    }
}
