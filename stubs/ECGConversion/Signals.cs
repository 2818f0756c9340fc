// Stand-in for the ECG toolkit's signals: the leads of an ECG and the twelve-lead derivation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ECGConversion.ECGSignals
{
    /// <summary>
    /// Gives the signals of an ECG
    /// </summary>
    public interface ISignals
    {
        /// <returns>0 when the signals were given</returns>
        int getSignals(out Signals signals);
    }

    /// <summary>
    /// One lead
    /// </summary>
    public class Signal
    {
        /// <summary>
        /// The lead name, e.g. "II" or "V1"
        /// </summary>
        public string Name;

        /// <summary>
        /// µV per sample unit
        /// </summary>
        public double Sensitivity;

        public short[] Rhythm;
    }

    /// <summary>
    /// The leads of an ECG, all sampled at one rate
    /// </summary>
    public class Signals
    {
        protected readonly List<Signal> _Leads = new List<Signal>();

        public int RhythmSamplesPerSecond;

        public Signals(int samplesPerSecond, IEnumerable<Signal> leads)
        {
            RhythmSamplesPerSecond = samplesPerSecond;
            _Leads.AddRange(leads);
        }

        public int NrLeads
        {
            get
            {
                return _Leads.Count;
            }
        }

        public Signal this[int index]
        {
            get
            {
                return _Leads[index];
            }
        }

        public bool IsBuffered
        {
            get
            {
                return this is BufferedSignals;
            }
        }

        /// <summary>
        /// This object as buffered signals; null when it is not buffered
        /// </summary>
        public BufferedSignals AsBufferedSignals
        {
            get
            {
                return this as BufferedSignals;
            }
        }

        /// <summary>
        /// The lead with that name; null when absent
        /// </summary>
        internal Signal Find(string name)
        {
            return _Leads.FirstOrDefault(l => l.Name == name);
        }

        /// <summary>
        /// The sample range that holds data: from 0 to the length of the longest lead
        /// </summary>
        public void CalculateStartAndEnd(out int start, out int end)
        {
            start = 0;
            end = _Leads.Count == 0 ? 0 : _Leads.Max(l => l.Rhythm.Length);
        }

        /// <summary>
        /// Derives III, aVR, aVL and aVF from I and II (in lead I's units)
        /// </summary>
        /// <returns>The twelve leads in the usual order; null unless exactly I, II and V1..V6 are here</returns>
        public Signals CalculateTwelveLeads()
        {
            string[] independent = { "I", "II", "V1", "V2", "V3", "V4", "V5", "V6" };

            if (_Leads.Count != independent.Length || independent.Any(n => Find(n) == null))
                return null;

            Signal one = Find("I");
            Signal two = Find("II");
            double k = two.Sensitivity / one.Sensitivity;
            int n = Math.Min(one.Rhythm.Length, two.Rhythm.Length);

            Func<string, Func<double, double, double>, Signal> derive = (name, f) => new Signal
            {
                Name = name,
                Sensitivity = one.Sensitivity,
                Rhythm = Enumerable.Range(0, n).Select(i => (short)Math.Round(f(one.Rhythm[i], two.Rhythm[i] * k))).ToArray()
            };

            List<Signal> leads = new List<Signal>
            {
                one,
                two,
                derive("III", (i, ii) => ii - i),
                derive("aVR", (i, ii) => -(i + ii) / 2),
                derive("aVL", (i, ii) => i - ii / 2),
                derive("aVF", (i, ii) => ii - i / 2)
            };

            leads.AddRange(independent.Skip(2).Select(Find));
            return new Signals(RhythmSamplesPerSecond, leads);
        }
    }

    /// <summary>
    /// Signals that hold a window of a longer recording; the DICOM reader gives none
    /// </summary>
    public class BufferedSignals : Signals
    {
        /// <summary>
        /// The whole recording the window is taken from
        /// </summary>
        private readonly Signals _Recording;

        public BufferedSignals(Signals recording) : base(recording.RhythmSamplesPerSecond, Enumerable.Empty<Signal>())
        {
            _Recording = recording;
        }

        /// <summary>
        /// The first sample of the recording
        /// </summary>
        public int RealRhythmStart
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Makes the leads the samples start to end (exclusive) of the recording, cut to its length
        /// </summary>
        public void LoadSignal(int start, int end)
        {
            _Leads.Clear();

            for (int i = 0; i < _Recording.NrLeads; ++i)
            {
                Signal lead = _Recording[i];
                int from = Math.Min(start, lead.Rhythm.Length);
                int to = Math.Min(end, lead.Rhythm.Length);
                _Leads.Add(new Signal { Name = lead.Name, Sensitivity = lead.Sensitivity, Rhythm = lead.Rhythm.Skip(from).Take(to - from).ToArray() });
            }
        }
    }
}
