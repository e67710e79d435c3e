/*
 * Holds plain data for instruments and looping waveforms, and reads and writes a line-based chord
 * settings file in the working directory. LoadFrom checks the fixed header lines in order and
 * returns as soon as a check fails, passing back the error text and whatever settings were read so
 * far. Save writes the same layout back so LoadFrom can read it, but always to the current
 * directory, whatever directory was given to LoadFrom.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace NekoChord
{
    public class Instrument
    {
        public string Name;
        public Waveform[] Keys;
    }

    public class Waveform
    {
        public short[] Data;

        public LoopType LoopType;

        public int LoopStartIndex;

        public int LoopLength;
    }

    public class ChordSettingFile
    {
        const string FileName = "chords.wsg";
        public bool AddLowerAsChord = false;

        public static ChordSettingFile Load()
        {
            // The error text is thrown away, so a broken or unsupported file silently yields the
            // settings read before the failure.
            return LoadFrom(".", out var _);
        }

        public static ChordSettingFile LoadFrom(string directory, out string error)
        {
            var result = new ChordSettingFile();
            var path = Path.Combine(directory, FileName);
            if (File.Exists(path))
            {
                using (var stream = new StreamReader(path))
                {
                    string format = stream.ReadLine();
                    if (format == null) { error = Properties.Resources.FileBroken; return result; }
                    if (format != "format") { error = Properties.Resources.NotSupportedVersion; return result; }
                    string version = stream.ReadLine();
                    if (version == null) { error = Properties.Resources.FileBroken; return result; }
                    if (version != "1.0.0") { error = Properties.Resources.NotSupportedVersion; return result; }
                    // This line is a label line. Its text is not checked; only its presence is.
                    if (stream.ReadLine() == null) { error = Properties.Resources.FileBroken; return result; }
                    string chord = stream.ReadLine();
                    if (chord == null) { error = Properties.Resources.FileBroken; return result; }
                    // When parsing fails, TryParse leaves the flag false. The check ignores case,
                    // so the "True"/"False" that Save writes reads back correctly.
                    bool.TryParse(chord, out result.AddLowerAsChord);
                    // This skips the second label line before the chord entries begin.
                    if (stream.ReadLine() == null) { error = Properties.Resources.FileBroken; return result; }
                    while ((chord = stream.ReadLine()) != null)
                    {
                        // Each entry has the form status,name,ratio,... For example,
                        // "Favorite,Major,1,1.25,1.5" gives a favorite named Major with three
                        // ratios.
                        var parameters = chord.Split(',');
                        // Lines with fewer than two fields, including blank lines, are skipped.
                        if (parameters.Length >= 2)
                        {
                            var chordSetting = new ChordSetting
                            {
                                IsFavorite = parameters[0] == "Favorite",
                                Name = parameters[1],
                            };
                            for (int i = 2; i < parameters.Length; i++)
                            {
                                double ratio;
                                // Fields that do not parse as numbers are dropped without an
                                // error, so "Other,X,1,abc,2" keeps the ratios 1 and 2.
                                if (double.TryParse(parameters[i], NumberStyles.Float, CultureInfo.InvariantCulture, out ratio))
                                {
                                    chordSetting.Ratios.Add(ratio);
                                }
                            }
                            result.Chords.Add(chordSetting);
                        }
                    }
                }
            }

            // A missing file is not an error: it gives the defaults, with no chords.
            error = null;
            return result;
        }

        public void Save()
        {
            using (var stream = new StreamWriter(FileName))
            {
                stream.WriteLine("format");
                stream.WriteLine("1.0.0");
                stream.WriteLine("addLowerAsChord");
                stream.WriteLine(AddLowerAsChord);
                stream.WriteLine("chords");
                foreach (var chord in Chords)
                {
                    // Any status other than "Favorite" is written back as "Other".
                    stream.Write((chord.IsFavorite ? "Favorite" : "Other") + "," + chord.Name);
                    foreach (var ratio in chord.Ratios)
                    {
                        stream.Write("," + ratio.ToString(CultureInfo.InvariantCulture));
                    }
                    stream.WriteLine();
                }
            }
        }

        public IList<ChordSetting> Chords = new List<ChordSetting>();
    }
}
