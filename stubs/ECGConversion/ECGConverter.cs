// Stand-in for the ECG toolkit's converter: the registry of format readers and the format interfaces.
using System;
using System.Collections.Generic;
using ECGConversion.ECGDiagnostic;
using ECGConversion.ECGGlobalMeasurements;
using ECGConversion.ECGSignals;

namespace ECGConversion
{
    /// <summary>
    /// The registry of ECG format readers
    /// </summary>
    public class ECGConverter
    {
        private static readonly ECGConverter _Instance = new ECGConverter();

        /// <summary>
        /// The readers by format name
        /// </summary>
        private readonly Dictionary<string, IECGReader> _Readers = new Dictionary<string, IECGReader>();

        public static ECGConverter Instance
        {
            get
            {
                return _Instance;
            }
        }

        /// <summary>
        /// Registers the built-in DICOM reader; the directory is not searched
        /// </summary>
        public static void AddPlugins(string directory)
        {
            _Instance._Readers["DICOM"] = new DICOMReader();
        }

        /// <returns>The reader of the format; null when none is registered under that name</returns>
        public IECGReader getReader(string format)
        {
            IECGReader reader;
            _Readers.TryGetValue(format, out reader);
            return reader;
        }

        /// <returns>A configuration for the format's reader; null when none is registered</returns>
        public ECGConfig getConfig(string format)
        {
            return _Readers.ContainsKey(format) ? new ECGConfig() : null;
        }
    }

    /// <summary>
    /// The settings of a format reader; the DICOM reader has none
    /// </summary>
    public class ECGConfig
    {
    }

    /// <summary>
    /// Reads one ECG format
    /// </summary>
    public interface IECGReader
    {
        /// <summary>
        /// Reads the ECG in a file, starting at a byte offset; throws when the file cannot be read
        /// </summary>
        IECGFormat Read(string path, int offset, ECGConfig config);
    }

    /// <summary>
    /// An ECG read from a file
    /// </summary>
    public interface IECGFormat : IDisposable
    {
        ISignals Signals { get; }

        IDiagnostics Diagnostics { get; }

        IDemographics Demographics { get; }

        IGlobalMeasurements GlobalMeasurements { get; }
    }

    /// <summary>
    /// The patient and study details of an ECG
    /// </summary>
    public interface IDemographics
    {
        /// <summary>
        /// The physician who read the ECG; null when none is recorded
        /// </summary>
        string OverreadingPhysician { get; }
    }

    /// <summary>
    /// Signal processing helpers
    /// </summary>
    public static class ECGTool
    {
        /// <summary>
        /// Removes the baseline offset in place by subtracting the mean; the rate is not used
        /// </summary>
        public static void NormalizeSignal(short[] samples, int samplesPerSecond)
        {
            if (samples.Length == 0)
                return;

            long sum = 0;

            foreach (short s in samples)
                sum += s;

            short mean = (short)(sum / samples.Length);

            for (int i = 0; i < samples.Length; ++i)
                samples[i] -= mean;
        }
    }
}
