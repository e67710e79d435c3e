/*
 * Holds the default instrument, the tuning mode and the overtone and decay ratios, and reads or
 * writes them as the line-based text file tone.wsg in the current directory. Save writes a label
 * line before each value or group of values, and Load reads the same sequence and skips the
 * labels, so both must keep the same order.
 */
using System.Collections.Generic;
using System.IO;

namespace NekoChord
{
    internal class ToneSettingFile
    {
        public string DefaultInstrument = "Piano";
        public TuningMode Tuning;
        /// <summary>
        /// These defaults also set how many ratios Load reads: ten overtone values with the
        /// fundamental first, and 21 decay values.
        /// </summary>
        public IList<double> OvertoneRatios = new List<double> { 1, 0.55, 0.35, 0.2, 0.1, 0.05, 0, 0.02, 0.01, 0.005 };
        public IList<double> DecayRatios = new List<double> { 0.50, 1, 0.95, 0.90, 0.80, 0.70, 0.60, 0.50, 0.45, 0.43, 0.40, 0.37, 0.35, 0.32, 0.30, 0.27, 0.25, 0.20, 0.10, 0.05, 0.01 };
        private const string FileName = "tone.wsg";

        public static ToneSettingFile Load()
        {
            var current = new ToneSettingFile();
            // A missing line or an unparsable ratio stops reading. The values read so far are kept
            // and the rest stay at their defaults.
            if (File.Exists(FileName))
            {
                using (var sr = new StreamReader(FileName))
                {
                    if (sr.ReadLine() == null) return current;
                    var version = sr.ReadLine();
                    if (version == null) return current;
                    // Version 1.0.0 files have two extra lines before the instrument label, and
                    // these are skipped.
                    if (version == "1.0.0")
                    {
                        if (sr.ReadLine() == null) return current;
                        if (sr.ReadLine() == null) return current;
                    }
                    if (sr.ReadLine() == null) return current;
                    var instrument = sr.ReadLine();
                    if (instrument == null) return current;
                    current.DefaultInstrument = instrument;
                    if (sr.ReadLine() == null) return current;
                    var tuning = sr.ReadLine();
                    if (tuning == null) return current;
                    // If the parse fails, TryParse sets Tuning to the enum's default value.
                    System.Enum.TryParse(tuning, out current.Tuning);
                    if (sr.ReadLine() == null) return current;
                    for (int i = 0; i < current.OvertoneRatios.Count; i++) if (!ReadValueAndSetRatio(sr, i, current.OvertoneRatios)) return current;
                    if (sr.ReadLine() == null) return current;
                    for (int i = 0; i < current.DecayRatios.Count; i++) if (!ReadValueAndSetRatio(sr, i, current.DecayRatios)) break;
                }
            }
            return current;
        }

        /// <summary>
        /// Reads one line into ratios[nth]. It returns false at end of file or when the line does
        /// not parse as a double in the current culture.
        /// </summary>
        private static bool ReadValueAndSetRatio(StreamReader src, int nth, IList<double> ratios)
        {
            var ratioStr = src.ReadLine();
            if (ratioStr == null) return false;
            if (double.TryParse(ratioStr, out double value))
            {
                ratios[nth] = value;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Writes format version 1.0.1, which has no extra lines, and formats numbers in the
        /// current culture, so the output matches what Load parses.
        /// </summary>
        public void Save()
        {
            using (var sw = new StreamWriter(FileName))
            {
                sw.WriteLine("format");
                sw.WriteLine("1.0.1");
                sw.WriteLine("default");
                sw.WriteLine(DefaultInstrument);
                sw.WriteLine("tuning");
                sw.WriteLine(Tuning);
                sw.WriteLine("tone");
                foreach (var r in OvertoneRatios) sw.WriteLine(r);
                sw.WriteLine("decay");
                foreach (var r in DecayRatios) sw.WriteLine(r);
            }
        }
    }
}
