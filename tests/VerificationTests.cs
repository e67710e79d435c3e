using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace NekoChord.Tests
{
    public class VerificationTests
    {
        private static AppModel NewModel()
        {
            Frequency.Init(440);
            var model = new AppModel();
            model.SetInitialValue();
            model.ChordSetting.All = new[]
            {
                new ChordSetting { Name = "Fifth", Ratios = { 1.5 } },
                new ChordSetting { Name = "Major third", Ratios = { 1.25 } },
                new ChordSetting { Name = "Minor third", Ratios = { 1.2 } },
            };
            MainWindow.Model = model;
            return model;
        }

        // Parts of a fresh score: 0 Melody, 1 Chord, 2 Root.
        private static void Put(AppModel model, int part, int start, int length, int key, int volume = 10)
        {
            var note = new Note(key, volume, false);
            for (int i = start; i < start + length; i++) model.Editor.Score.Parts[part].Notes[i] = note;
        }

        private static async Task<string[]> Verify(AppModel model)
        {
            var errors = await DissonanceVerification.Execute(model, new CancellationTokenSource());
            return errors.Select(e => $"{e.Note1.Part}:{e.Note1.Tick}-{e.Note2.Part}:{e.Note2.Tick} {e.Message}")
                .OrderBy(s => s).ToArray();
        }

        [Fact]
        public async Task FlagsADissonanceAndConsecutiveFifths()
        {
            var model = NewModel();
            model.VerificationSetting.CheckDissonance = true;
            model.VerificationSetting.CheckConsecutive5th = true;
            // C-G, then D-A (parallel fifths), then C-C# (a semitone).
            Put(model, 0, 0, 96, 55);
            Put(model, 2, 0, 96, 48);
            Put(model, 0, 96, 96, 57);
            Put(model, 2, 96, 96, 50);
            Put(model, 0, 192, 96, 49);
            Put(model, 2, 192, 96, 48);

            Assert.Equal(new[]
            {
                "0:0-2:0 Consecutive fifths with the next chord",
                "0:192-2:192 C# and C is not consonant.",
                "0:96-2:96 Consecutive fifths with the previous chord",
            }, await Verify(model));
        }

        [Fact]
        public async Task DissonanceRulesAcceptPairsInsideListedChordsSkipQuietNotesAndStackOnlyNeighbours()
        {
            // Without a fifth setting, C-G alone is dissonant but inside C-E-G it is explained
            // by the major triad; the quiet B against C is skipped.
            var model = NewModel();
            model.ChordSetting.All = new[]
            {
                new ChordSetting { Name = "Major third", Ratios = { 1.25 } },
                new ChordSetting { Name = "Minor third", Ratios = { 1.2 } },
                new ChordSetting { Name = "Major", Ratios = { 1.25, 1.2 } },
            };
            model.VerificationSetting.CheckDissonance = true;
            Put(model, 0, 0, 96, 55);
            Put(model, 1, 0, 96, 52);
            Put(model, 2, 0, 96, 48);
            Put(model, 0, 96, 96, 55);
            Put(model, 2, 96, 96, 48);
            Put(model, 0, 192, 96, 59, volume: 2);
            Put(model, 2, 192, 96, 48);
            Assert.Equal(new[] { "0:96-2:96 G and C is not consonant." }, await Verify(model));

            // The stacked check only compares neighbours: C-E is fine, E-A# is not.
            model = NewModel();
            model.VerificationSetting.CheckDissonance = true;
            model.VerificationSetting.VerificationType = VerificationType.StackedChoed;
            Put(model, 0, 0, 96, 58);
            Put(model, 1, 0, 96, 52);
            Put(model, 2, 0, 96, 48);
            Assert.Equal(new[] { "1:0-0:0 A# is not stacked on E." }, await Verify(model));

            // Each sounding tick is a unit: twelve units over eight tasks, and the semitone in the
            // eleventh is still checked.
            model = NewModel();
            model.VerificationSetting.CheckDissonance = true;
            Put(model, 0, 0, 10, 60);
            Put(model, 0, 10, 1, 49);
            Put(model, 2, 10, 1, 48);
            Assert.Equal(new[] { "0:10-2:10 C# and C is not consonant." }, await Verify(model));
        }

        [Fact]
        public async Task ConsecutiveChecksSkipHeldNotesAndIgnoredPartsButCatchHiddenOctaves()
        {
            // Octaves C-C then D-D in the same two parts are consecutive octaves.
            var model = NewModel();
            model.VerificationSetting.CheckConsecutive8th = true;
            Put(model, 0, 0, 96, 60);
            Put(model, 2, 0, 96, 48);
            Put(model, 0, 96, 96, 62);
            Put(model, 2, 96, 96, 50);
            Assert.Equal(2, (await Verify(model)).Length);

            // The same motion is not reported when one of the parts is excluded from checks.
            model.Editor.Score.Parts[2].IgnoreVerification = true;
            Assert.Empty(await Verify(model));

            // A held upper C over a bass leaping from F to F is two fifths, but not consecutive
            // ones, because the C does not move.
            model = NewModel();
            model.VerificationSetting.CheckConsecutive5th = true;
            Put(model, 0, 0, 192, 60);
            Put(model, 2, 0, 96, 41);
            Put(model, 2, 96, 96, 53);
            Assert.Empty(await Verify(model));

            // Outer voices leaping up together into an octave: E-G then C-C.
            model = NewModel();
            model.VerificationSetting.CheckHidden8th = true;
            Put(model, 0, 0, 96, 55);
            Put(model, 2, 0, 96, 40);
            Put(model, 0, 96, 96, 60);
            Put(model, 2, 96, 96, 48);
            Assert.Equal(new[]
            {
                "0:0-2:0 Hidden octaves with the next chord",
                "0:96-2:96 Hidden octaves with the previous chord",
            }, await Verify(model));
        }

        [Fact]
        public async Task OutOfKeyMarksEachNoteOffTheCMajorScaleAtItsFirstTick()
        {
            var model = NewModel();
            Put(model, 0, 0, 96, 61);
            Put(model, 0, 96, 96, 62);
            Put(model, 0, 192, 96, 62);
            Put(model, 1, 96, 192, 66);
            Assert.Empty(await KeyVerification.Execute(model, new CancellationTokenSource()));

            model.VerificationSetting.CheckOutOfKey = true;
            var errors = await KeyVerification.Execute(model, new CancellationTokenSource());
            Assert.Equal(new[] { "0:0 Out of key", "1:96 Out of key" }, errors.Select(e => $"{e.Note.Part}:{e.Note.Tick} {e.Message}"));

            var cancelled = new CancellationTokenSource();
            cancelled.Cancel();
            Assert.Null(await KeyVerification.Execute(model, cancelled));
        }
    }
}
