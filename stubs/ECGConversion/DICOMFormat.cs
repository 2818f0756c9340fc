// Stand-in for the ECG toolkit's DICOM format plugin: a 12-lead ECG read through the rzdcxLib stand-in.
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using ECGConversion.ECGDiagnostic;
using ECGConversion.ECGGlobalMeasurements;
using ECGConversion.ECGSignals;
using rzdcxLib;

namespace ECGConversion
{
    /// <summary>
    /// Reads DICOM waveform files
    /// </summary>
    internal class DICOMReader : IECGReader
    {
        /// <summary>
        /// Reads the whole file; the offset and config are not used
        /// </summary>
        public IECGFormat Read(string path, int offset, ECGConfig config)
        {
            DCXOBJ obj = new DCXOBJ();
            obj.openFile(path);
            return new DICOMFormat(obj);
        }
    }

    /// <summary>
    /// A DICOM 12-lead ECG, read whole when it is made
    /// </summary>
    internal class DICOMFormat : IECGFormat, ISignals, IDiagnostics, IDemographics, IGlobalMeasurements
    {
        private readonly Signals _Signals;

        private readonly string[] _Statements;

        private readonly GlobalMeasurements _Measurements = new GlobalMeasurements();

        /// <summary>
        /// Whether any measurement was found
        /// </summary>
        private bool _Measured;

        public string OverreadingPhysician { get; private set; }

        public ISignals Signals
        {
            get
            {
                return this;
            }
        }

        public IDiagnostics Diagnostics
        {
            get
            {
                return this;
            }
        }

        public IDemographics Demographics
        {
            get
            {
                return this;
            }
        }

        public IGlobalMeasurements GlobalMeasurements
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Reads the first waveform; throws when the file has none
        /// </summary>
        public DICOMFormat(DCXOBJ obj)
        {
            DCXOBJ wave = Items(obj, 0x5400_0100)[0];
            int channels = int.Parse(Text(wave, 0x003A_0005));
            int samples = int.Parse(Text(wave, 0x003A_0010));
            double rate = double.Parse(Text(wave, 0x003A_001A), CultureInfo.InvariantCulture);
            DCXOBJ[] definitions = Items(wave, 0x003A_0200);
            byte[] data = (byte[])wave.getElementByTag(0x5400_1010).ValueArray;

            // Samples are interleaved by channel, 16 bits little endian each.
            _Signals = new Signals((int)Math.Round(rate), Enumerable.Range(0, channels).Select(c => new Signal
            {
                Name = LeadName(Text(Items(definitions[c], 0x003A_0208)[0], 0x0008_0104)),
                Sensitivity = double.Parse(Text(definitions[c], 0x003A_0210), CultureInfo.InvariantCulture),
                Rhythm = Enumerable.Range(0, samples).Select(s => (short)(data[2 * (s * channels + c)] | data[2 * (s * channels + c) + 1] << 8)).ToArray()
            }));

            OverreadingPhysician = (string)Optional(obj, 0x0008_1060);

            DCXOBJ[] annotations = (DCXOBJ[])Optional(obj, 0x0040_B020) ?? new DCXOBJ[0];
            _Statements = annotations.Select(a => (string)Optional(a, 0x0070_0006)).Where(t => t != null).ToArray();

            foreach (DCXOBJ a in annotations.Where(a => Optional(a, 0x0040_A30A) != null))
                Measure(Text(Items(a, 0x0040_A043)[0], 0x0008_0104), (int)Math.Round(double.Parse(Text(a, 0x0040_A30A), CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Puts a numeric annotation in its measurement; other concepts are ignored
        /// </summary>
        private void Measure(string concept, int value)
        {
            GlobalMeasurement m = _Measurements.measurment[0];

            switch (concept)
            {
                case "Heart Rate": _Measurements.VentRate = value; break;
                case "PR Interval": m.PRint = value; break;
                case "QRS Duration": m.QRSdur = value; break;
                case "QT Interval": m.QTdur = value; break;
                case "QTc Interval": _Measurements.QTc = value; break;
                case "P Axis": m.Paxis = value; break;
                case "QRS Axis": m.QRSaxis = value; break;
                case "T Axis": m.Taxis = value; break;
                default: return;
            }

            _Measured = true;
        }

        /// <summary>
        /// The name without a "Lead " prefix, so "Lead II" gives "II"
        /// </summary>
        private static string LeadName(string meaning)
        {
            return meaning.StartsWith("Lead ") ? meaning.Substring(5) : meaning;
        }

        private static string Text(DCXOBJ obj, int tag)
        {
            return (string)obj.getElementByTag(tag).Value;
        }

        private static DCXOBJ[] Items(DCXOBJ obj, int tag)
        {
            return (DCXOBJ[])obj.getElementByTag(tag).Value;
        }

        /// <summary>
        /// The element's value; null when it is absent
        /// </summary>
        private static object Optional(DCXOBJ obj, int tag)
        {
            try
            {
                return obj.getElementByTag(tag).Value;
            }
            catch (COMException)
            {
                return null;
            }
        }

        public int getSignals(out Signals signals)
        {
            signals = _Signals;
            return 0;
        }

        public int getDiagnosticStatements(out Statements statements)
        {
            statements = new Statements { statement = _Statements };
            return _Statements.Length > 0 ? 0 : 1;
        }

        public int getGlobalMeasurements(out GlobalMeasurements measurements)
        {
            measurements = _Measurements;
            return _Measured ? 0 : 1;
        }

        /// <summary>
        /// Nothing is held open: the file was read whole
        /// </summary>
        public void Dispose()
        {
        }
    }
}
