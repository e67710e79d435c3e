using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace NekoChord
{
    /// <summary>
    /// Reads and writes progressions.wsg: "format", "1.0.0", a label, then one progression per
    /// line as "name,description,chord,chord,..." where each chord is its keys separated by
    /// spaces.
    /// </summary>
    public class ProgressionSettingFile
    {
        const string FileName = "progressions.wsg";

        public IList<ProgressionPrimitive> Progressions = new List<ProgressionPrimitive>();

        /// <summary>
        /// Reads from the working directory, the same place Save writes, and discards any error
        /// message.
        /// </summary>
        public static ProgressionSettingFile Load()
        {
            return LoadFrom(".", out var _);
        }

        /// <summary>
        /// A missing file counts as no error; a broken or unsupported header sets error and returns
        /// what was read so far.
        /// </summary>
        public static ProgressionSettingFile LoadFrom(string directory, out string error)
        {
            var result = new ProgressionSettingFile();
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
                    // This line is the "progressions" label that comes before the progression lines.
                    if (stream.ReadLine() == null) { error = Properties.Resources.FileBroken; return result; }
                    string line;
                    while ((line = stream.ReadLine()) != null)
                    {
                        // Lines with fewer than two fields are skipped silently, and keys that fail
                        // to parse are dropped.
                        var parameters = line.Split(',');
                        if (parameters.Length >= 2)
                        {
                            var progression = new ProgressionPrimitive { Name = parameters[0], Description = parameters[1] };
                            foreach (var chord in parameters.Skip(2))
                            {
                                var keys = chord.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                                    .Select(key => int.TryParse(key, NumberStyles.Integer, CultureInfo.InvariantCulture, out var k) ? k : (int?)null)
                                    .Where(key => key.HasValue).Select(key => key.Value).ToList();
                                progression.Chords.Add(new ProgressionChord { Keys = keys });
                            }
                            result.Progressions.Add(progression);
                        }
                    }
                }
            }

            error = null;
            return result;
        }

        public void Save()
        {
            // Overwrites progressions.wsg in the working directory, in the format LoadFrom expects.
            using (var stream = new StreamWriter(FileName))
            {
                stream.WriteLine("format");
                stream.WriteLine("1.0.0");
                stream.WriteLine("progressions");
                foreach (var progression in Progressions)
                {
                    stream.Write(progression.Name + "," + progression.Description);
                    foreach (var chord in progression.Chords)
                    {
                        stream.Write("," + string.Join(" ", chord.Keys.Select(key => key.ToString(CultureInfo.InvariantCulture))));
                    }
                    stream.WriteLine();
                }
            }
        }
    }
}
