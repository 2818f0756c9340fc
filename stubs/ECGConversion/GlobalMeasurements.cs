// Stand-in for the ECG toolkit's global measurements.
namespace ECGConversion.ECGGlobalMeasurements
{
    /// <summary>
    /// Gives the global measurements of an ECG
    /// </summary>
    public interface IGlobalMeasurements
    {
        /// <returns>0 when at least one measurement is there</returns>
        int getGlobalMeasurements(out GlobalMeasurements measurements);
    }

    /// <summary>
    /// The measurements of one beat; a missing value is NoValue, a missing axis NoAxisValue
    /// </summary>
    public class GlobalMeasurement
    {
        public const int NoValue = -1;

        public const int NoAxisValue = int.MinValue;

        /// <summary>
        /// Durations in ms
        /// </summary>
        public int PRint = NoValue, QRSdur = NoValue, QTdur = NoValue;

        /// <summary>
        /// Axes in degrees
        /// </summary>
        public int Paxis = NoAxisValue, QRSaxis = NoAxisValue, Taxis = NoAxisValue;
    }

    /// <summary>
    /// The measurements over the whole ECG; the intervals are those of the first beat measured
    /// </summary>
    public class GlobalMeasurements
    {
        public GlobalMeasurement[] measurment = { new GlobalMeasurement() };

        /// <summary>
        /// Heart rate in beats per minute
        /// </summary>
        public int VentRate = GlobalMeasurement.NoValue;

        /// <summary>
        /// Corrected QT in ms
        /// </summary>
        public int QTc = GlobalMeasurement.NoValue;

        public int PRint
        {
            get
            {
                return measurment[0].PRint;
            }
        }

        public int QRSdur
        {
            get
            {
                return measurment[0].QRSdur;
            }
        }

        public int QTdur
        {
            get
            {
                return measurment[0].QTdur;
            }
        }
    }
}
