/*
 * Holds the application-wide options with their defaults and stores them in a text file in the
 * working directory as pairs of a label line followed by a value line. Load starts from the
 * defaults and reads the pairs in a fixed order. It returns what it has so far as soon as a line
 * is missing, so a short or absent file keeps the remaining defaults. Save writes the same pairs
 * in the same order under the version string "1.0.1".
 */
using System.IO;

namespace NekoChord
{
    public class BasicSettingFile
    {
        /// <summary>
        /// A relative path, so it is resolved against the current working directory.
        /// </summary>
        private const string FileName = @"basic.wsg";

        /// <summary>
        /// Replaced on load only when the file's version line is exactly "1.0.1".
        /// </summary>
        public string DlsFolder = @"C:\Nexon\Mabinogi\mp3";

        public bool FixToneLength = true;

        public bool AdjustGeneratedChord = true;

        public bool AvoidConsecutiveHidden = true;

        public bool AllowOcturveJumpGenerate = false;

        public bool FavoritePreferentially = true;

        public static BasicSettingFile Load()
        {
            var setting = new BasicSettingFile();
            if (File.Exists(FileName))
            {
                using (var reader = new StreamReader(FileName))
                {
                    // Label lines are read and discarded; only whether they exist matters.
                    if (reader.ReadLine() == null)
                    {
                        return setting;
                    }
                    var ver = reader.ReadLine();
                    if (ver == null)
                    {
                        return setting;
                    }
                    // Only a "1.0.1" file is read as having the folder pair; with any other
                    // version the next pair is taken as fixToneLength.
                    if (ver == "1.0.1")
                    {
                        if (reader.ReadLine() == null)
                        {
                            return setting;
                        }
                        var dlsFolder = reader.ReadLine();
                        if (dlsFolder == null)
                        {
                            return setting;
                        }
                        setting.DlsFolder = dlsFolder;
                    }

                    if (reader.ReadLine() == null)
                    {
                        return setting;
                    }
                    var isFix = reader.ReadLine();
                    if (isFix == null)
                    {
                        return setting;
                    }
                    // bool.TryParse sets the field to false when the text does not parse, so an
                    // unreadable value turns the option off instead of keeping its default; the
                    // same applies to each option below.
                    bool.TryParse(isFix, out setting.FixToneLength);

                    if (reader.ReadLine() == null)
                    {
                        return setting;
                    }
                    var isAdjust = reader.ReadLine();
                    if (isAdjust == null)
                    {
                        return setting;
                    }
                    bool.TryParse(isAdjust, out setting.AdjustGeneratedChord);

                    if (reader.ReadLine() == null)
                    {
                        return setting;
                    }
                    var isAvoid = reader.ReadLine();
                    if (isAvoid == null)
                    {
                        return setting;
                    }
                    bool.TryParse(isAvoid, out setting.AvoidConsecutiveHidden);

                    if (reader.ReadLine() == null)
                    {
                        return setting;
                    }
                    var isOcturveJump = reader.ReadLine();
                    if (isOcturveJump == null)
                    {
                        return setting;
                    }
                    bool.TryParse(isOcturveJump, out setting.AllowOcturveJumpGenerate);

                    if (reader.ReadLine() == null)
                    {
                        return setting;
                    }
                    var isFavorite = reader.ReadLine();
                    if (isFavorite == null)
                    {
                        return setting;
                    }
                    bool.TryParse(isFavorite, out setting.FavoritePreferentially);
                }
            }
            return setting;
        }

        public void Save()
        {
            // StreamWriter replaces any existing file.
            using (var writer = new StreamWriter(FileName))
            {
                writer.WriteLine("format");
                writer.WriteLine("1.0.1");

                writer.WriteLine("dlsFolder");
                writer.WriteLine(DlsFolder);

                writer.WriteLine("fixToneLength");
                // WriteLine(bool) writes "True" or "False", which bool.TryParse reads back without
                // regard to case.
                writer.WriteLine(FixToneLength);

                writer.WriteLine("adjustGeneratedChord");
                writer.WriteLine(AdjustGeneratedChord);

                writer.WriteLine("avoidConsecutiveHidden");
                writer.WriteLine(AvoidConsecutiveHidden);

                writer.WriteLine("allowOcturveJumpGenerate");
                writer.WriteLine(AllowOcturveJumpGenerate);

                writer.WriteLine("favoritePreferentially");
                writer.WriteLine(FavoritePreferentially);
            }
        }
    }
}
