/*
 * Exercises the file formats end to end: MML text parsed into tick-indexed parts and written back,
 * the MMI score file, the four settings files, the settings files found beside the test binaries,
 * and the messages given for malformed input. Parts are compared through Runs, which turns each
 * part into a short run-length string, so one assertion covers keys, volumes, lengths and rests.
 * Tests that write settings switch the process-wide working directory and restore it in a finally
 * block, which holds only because parallel test runs are disabled for the assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace NekoChord.Tests
{
    public class FileTests
    {
        // "key/volume x length" per note, "r x length" per rest.
        private static string Runs(Part part)
        {
            var runs = new List<string>();
            for (int i = 0; i < part.Notes.Count;)
            {
                // The returned position is read as the last tick of the run starting at i, so the
                // run length is end - i + 1 and the loop resumes one tick past it; a part with no
                // slots gives an empty string.
                var end = ModelUtil.GetNoteEndPosition(part, i);
                var note = part.Notes[i];
                // A null slot is a rest; key 48 at volume 8 held for 48 ticks prints as 48/8x48.
                runs.Add((note == null ? "r" : note.Key + "/" + note.Volume) + "x" + (end - i + 1));
                i = end + 1;
            }
            return string.Join(" ", runs);
        }

        private static void Put(Part part, int start, int length, int key, int volume)
        {
            // One Note instance is assigned to every tick of the span, and the span must lie
            // inside Notes or the list indexer throws.
            var note = new Note(key, volume, false);
            for (int i = start; i < start + length; i++) part.Notes[i] = note;
        }

        private static string TempDir()
        {
            // A random subfolder of the temp path gives each test an empty directory; it is not
            // deleted afterwards.
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void MmlIsParsedIntoTickPartsAndExportedBack()
        {
            // With l8 an eighth note is 48 ticks and o4 c is key 48, so c and d last 48 ticks, the
            // dotted quarter e lasts 96 + 48 = 144 at the new volume 12, and the second part's r4
            // and c+ (key 61) total 192 ticks, padded with a 48-tick rest to the first part's 240.
            var parts = Mml.Parse("MML@t150l8o4cdv12e4.,r4>c+;", out var tempos);

            Assert.Equal(new[] { "48/8x48 50/8x48 52/12x144", "rx96 61/8x96 rx48" }, parts.Select(Runs));
            Assert.Equal(new Dictionary<int, int> { [0] = 150 }, tempos);

            // Each part takes its own tempo map and an empty one writes no tempo; the output
            // repeats the volume before every note, writes the dotted e as three tied eighths and
            // drops the trailing rest, yet parsing it gives the same runs.
            var mml = Mml.ToMml(parts, new List<IDictionary<int, int>> { tempos, new SortedDictionary<int, int>() });
            Assert.Equal("MML@t150v8c8v8d8v12e8&e8&e8,r4v8>c+4;", mml);
            Assert.Equal(parts.Select(Runs), Mml.Parse(mml, out _).Select(Runs));
        }

        [Fact]
        public void MmlSplitsRestsAtTempoChangesAndRejectsWhatItCannotWrite()
        {
            var part = Mml.Parse("MML@c4r2<c4;", out _).Single();
            // The rest covers ticks 96 to 287 and the tempo change at 192 falls inside it, so r2
            // is written as r4, t90, r4.
            var tempos = new SortedDictionary<int, int> { [0] = 120, [192] = 90 };
            Assert.Equal("MML@t120v8c4r4t90r4v8<c4;", Mml.ToMml(new[] { part }, new IDictionary<int, int>[] { tempos }));
            // A trailing rest is not written, whatever the tempo's value.
            var trailing = Mml.Parse("MML@c4r4;", out _);
            Assert.Equal("MML@t200v8c4;", Mml.ToMml(trailing, new IDictionary<int, int>[] { new SortedDictionary<int, int> { [0] = 200 } }));

            // The event form carries one part and no tempo.
            var events = Mml.Parse("MMLEVENT@v5o5a8", out var none);
            // The tempo map comes back null rather than empty; o5 a is key 69 (5 × 12 + 9) held 48
            // ticks, and the export states the octave with > instead of o5.
            Assert.Null(none);
            Assert.Equal("69/5x48", Runs(events.Single()));
            Assert.Equal("MMLEVENT@v5>a8", Mml.ToMmlEvent(events.Single()));

            // A space inside the body and an unknown prefix both raise a plain Exception, and
            // Assert.Throws matches that exact type.
            Assert.Equal("Unknown MML format", Assert.Throws<Exception>(() => Mml.Parse("MML@c4 d4;", out _)).Message);
            Assert.Equal("Unknown MML format", Assert.Throws<Exception>(() => Mml.Parse("ABC@c4;", out _)).Message);
            // A 128th note is 3 ticks, shorter than any length MML output can express.
            var tooShort = Mml.Parse("MML@c128;", out _);
            // Parsing accepts the 3-tick note; only the export fails, and with FormatException
            // rather than the plain Exception the parser raises.
            Assert.Equal("Invalid note length", Assert.Throws<FormatException>(
                () => Mml.ToMml(tooShort, new IDictionary<int, int>[] { new SortedDictionary<int, int>() })).Message);
        }

        [Fact]
        public void MmiFileKeepsNotesTemposBeatsAndMarkersThroughSaveAndLoad()
        {
            // Notes of 96, 192 and 384 ticks, a second tempo, a 3/4 beat at tick 768, and a
            // comment and part name holding ':' and '=' check that all of these come back
            // unchanged.
            var score = new Score();
            score.SetInitialValue();
            Put(score.Parts[0], 0, 96, 60, 10);
            Put(score.Parts[1], 0, 192, 64, 9);
            Put(score.Parts[2], 0, 384, 48, 10);
            score.Tempos[384] = 90;
            score.Beats[768] = new Beat { Numerator = Numerator._3, Denominator = Denominator._4 };
            score.Comments[0] = "intro: a=b";
            score.Parts[1].Name = "Pad=1";
            var file = Path.Combine(TempDir(), "song.mmi");

            new MmiFile { Score = score }.Save(file);
            var loaded = MmiFile.Load(file).Score;

            // Shorter parts return padded with rests to the longest part's 384 ticks: 96 + 288 and
            // 192 + 192.
            Assert.Equal(new[] { "60/10x96 rx288", "64/9x192 rx192", "48/10x384" }, loaded.Parts.Select(Runs));
            // Every loaded name starts with the same '/'-joined prefix that keeps Pad=1 intact,
            // followed by the part's role; the third part, saved as Root, returns as a second
            // Chord part.
            Assert.Equal(new[] { "Track/Melody/Pad=1/Root/Melody", "Track/Melody/Pad=1/Root/Chord 1", "Track/Melody/Pad=1/Root/Chord 2" },
                loaded.Parts.Select(p => p.Name));
            Assert.Equal(new[] { PartType.Melody, PartType.Chord, PartType.Chord }, loaded.Parts.Select(p => p.Type));
            Assert.All(loaded.Parts, p => Assert.Equal("Piano", p.Instrument));
            // Tick 0 holds tempo 120 and a 4/4 beat in the loaded score besides the values set
            // here.
            Assert.Equal(new Dictionary<int, int> { [0] = 120, [384] = 90 }, loaded.Tempos);
            Assert.Equal(new[] { "0:4/4", "768:3/4" },
                loaded.Beats.Select(b => b.Key + ":" + (int)b.Value.Numerator + "/" + (int)b.Value.Denominator));
            Assert.Equal(new Dictionary<int, string> { [0] = "intro: a=b" }, loaded.Comments);
        }

        [Fact]
        public void SettingsFilesAreSavedAndLoadedInTheWorkingDirectory()
        {
            // These Save and Load calls take no path and use the working directory, so it is moved
            // to a fresh folder and restored in finally even when an assertion fails.
            var previous = Environment.CurrentDirectory;
            Environment.CurrentDirectory = TempDir();
            try
            {
                new BasicSettingFile
                {
                    DlsFolder = "/sounds",
                    FixToneLength = false,
                    AdjustGeneratedChord = false,
                    AvoidConsecutiveHidden = false,
                    AllowOcturveJumpGenerate = true,
                    FavoritePreferentially = false,
                }.Save();
                var basic = BasicSettingFile.Load();
                Assert.Equal("/sounds", basic.DlsFolder);
                Assert.Equal(new[] { false, false, false, true, false }, new[] { basic.FixToneLength,
                    basic.AdjustGeneratedChord, basic.AvoidConsecutiveHidden, basic.AllowOcturveJumpGenerate, basic.FavoritePreferentially });

                var tone = new ToneSettingFile { DefaultInstrument = "Harp", Tuning = TuningMode.Hz442 };
                // Changing single entries means whole-array equality after loading shows each
                // ratio is written and read back in place.
                tone.OvertoneRatios[1] = 0.25;
                tone.DecayRatios[20] = 0.5;
                tone.Save();
                var loadedTone = ToneSettingFile.Load();
                Assert.Equal("Harp", loadedTone.DefaultInstrument);
                Assert.Equal(TuningMode.Hz442, loadedTone.Tuning);
                Assert.Equal(tone.OvertoneRatios, loadedTone.OvertoneRatios);
                Assert.Equal(tone.DecayRatios, loadedTone.DecayRatios);

                new ChordSettingFile
                {
                    AddLowerAsChord = true,
                    Chords =
                    {
                        new ChordSetting { IsFavorite = true, Name = "Major", Ratios = { 1.25, 1.2 } },
                        new ChordSetting { Name = "Fifth", Ratios = { 1.5 } },
                    },
                }.Save();
                // LoadFrom takes a folder and reports problems through error instead of throwing;
                // null means the file was read without problems.
                var chords = ChordSettingFile.LoadFrom(".", out var error);
                Assert.Null(error);
                Assert.True(chords.AddLowerAsChord);
                Assert.Equal(new[] { "True Major 1.25 1.2", "False Fifth 1.5" },
                    chords.Chords.Select(c => c.IsFavorite + " " + c.Name + " " + string.Join(" ", c.Ratios)));

                new ProgressionSettingFile
                {
                    Progressions =
                    {
                        new ProgressionPrimitive { Name = "Pop", Description = "C-G", Chords = { new ProgressionChord { Keys = { 36, 40, 43 } }, new ProgressionChord { Keys = { 43, 47, 50, 53 } } } },
                        new ProgressionPrimitive { Name = "Empty", Description = "" },
                    },
                }.Save();
                var progressions = ProgressionSettingFile.LoadFrom(".", out error);
                Assert.Null(error);
                // An entry with an empty description and no chords still loads, formatting as its
                // name followed by two spaces.
                Assert.Equal(new[] { "Pop C-G 36 40 43/43 47 50 53", "Empty  " },
                    progressions.Progressions.Select(p => p.Name + " " + p.Description + " " + string.Join("/", p.Chords.Select(c => string.Join(" ", c.Keys)))));
            }
            finally
            {
                Environment.CurrentDirectory = previous;
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task ShippedChordsAndProgressionsLoadIntoTheSettingsThatDetectionAndTheWizardUse()
        {
            // The settings files in the test output folder are read with the same LoadFrom used
            // for user folders and placed in the model that detection reads.
            Frequency.Init(440);
            var model = new AppModel();
            model.SetInitialValue();
            model.ChordSetting.All = ChordSettingFile.LoadFrom(AppContext.BaseDirectory, out var error).Chords;
            Assert.Null(error);
            model.ProgressionSetting.All = ProgressionSettingFile.LoadFrom(AppContext.BaseDirectory, out error).Progressions;
            Assert.Null(error);
            Assert.Contains("Pop", model.ProgressionSetting.All.Select(p => p.Name));
            // A progression fresh from the constructor has no name yet and still hashes.
            Assert.Contains(new ProgressionPrimitive(), new HashSet<ProgressionPrimitive> { new ProgressionPrimitive() });

            // A-C-E over the root A is the shipped minor triad.
            Put(model.Editor.Score.Parts[2], 0, 96, 45, 10);
            Put(model.Editor.Score.Parts[1], 0, 96, 48, 10);
            Put(model.Editor.Score.Parts[0], 0, 96, 52, 10);
            // Keys 45, 48 and 52 are A, C and E over a Root-part A, so the name must come from a
            // minor chord in the loaded list.
            var chord = ChordDetection.Execute(model, 0, new System.Threading.CancellationTokenSource());
            Assert.Equal("A Minor", chord.Name);
            Assert.Equal(new[] { 45, 48, 52 }, chord.Keys);

            // F3-A3-C5 is a triad out of root position: its pairs are the shipped intervals.
            Put(model.Editor.Score.Parts[2], 96, 96, 41, 10);
            Put(model.Editor.Score.Parts[1], 96, 96, 45, 10);
            Put(model.Editor.Score.Parts[0], 96, 96, 60, 10);
            // Ticks 96 to 191 hold F (41), A (45) and C (60); MainWindow.Model must point at this
            // model because the verification reads it there, and an empty result means no pair was
            // reported.
            model.VerificationSetting.CheckDissonance = true;
            MainWindow.Model = model;
            Assert.Empty(await DissonanceVerification.Execute(model, new System.Threading.CancellationTokenSource()));
        }

        [Fact]
        public void BrokenFilesAreRejectedWithTheProgramsOwnErrors()
        {
            var dir = TempDir();
            var mmi = Path.Combine(dir, "broken.mmi");
            // An MMI file holding only header lines is rejected with a plain Exception.
            File.WriteAllLines(mmi, new[] { "[mml-score]", "version=1", "title=", "author=", "time=4-4", "tempo=0T120" });
            Assert.Equal("File broken", Assert.Throws<Exception>(() => MmiFile.Load(mmi)).Message);

            File.WriteAllLines(Path.Combine(dir, "chords.wsg"), new[] { "format", "2.0.0", "addLowerAsChord", "True" });
            // Version 2.0.0 is refused before any setting is read, so AddLowerAsChord stays false
            // although the file says True.
            var chords = ChordSettingFile.LoadFrom(dir, out var error);
            Assert.Equal("Not supported version", error);
            Assert.False(chords.AddLowerAsChord);
            // A key with no value line after it is reported as a broken file.
            File.WriteAllLines(Path.Combine(dir, "chords.wsg"), new[] { "format", "1.0.0", "addLowerAsChord" });
            ChordSettingFile.LoadFrom(dir, out error);
            Assert.Equal("File broken", error);

            var dls = Path.Combine(dir, "broken.dls");
            // A RIFF header whose form type is WAVE, not a DLS collection, fails format detection.
            File.WriteAllText(dls, "RIFF\u0004\0\0\0WAVE");
            Assert.Equal("Unknown DLS format", Assert.Throws<Exception>(() => Dls.Parse(dls)).Message);

            // A bad ratio line stops reading: what came before is kept, the rest stay defaults.
            var previous = Environment.CurrentDirectory;
            Environment.CurrentDirectory = dir;
            try
            {
                // The unknown tuning name falls back to Hz440 without ending the read, since the
                // tone ratio after it is still taken.
                File.WriteAllLines("tone.wsg", new[] { "format", "1.0.1", "default", "Harp", "tuning", "Bogus", "tone", "0.9", "x" });
                var tone = ToneSettingFile.Load();
                Assert.Equal("Harp", tone.DefaultInstrument);
                Assert.Equal(TuningMode.Hz440, tone.Tuning);
                Assert.Equal(new[] { 0.9, 0.55, 0.35 }, tone.OvertoneRatios.Take(3));
                Assert.Equal(new ToneSettingFile().DecayRatios, tone.DecayRatios);
            }
            finally
            {
                Environment.CurrentDirectory = previous;
            }
        }
    }
}
