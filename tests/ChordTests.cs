using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

// The linked logic reads MainWindow.Model and keeps static caches, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NekoChord.Tests
{
    public class ChordTests
    {
        private static AppModel NewModel(params ChordSetting[] chords)
        {
            Frequency.Init(440);
            var model = new AppModel();
            model.SetInitialValue();
            model.ChordSetting.All = chords;
            MainWindow.Model = model;
            return model;
        }

        private static ChordSetting Chord(string name, bool favorite, params double[] ratios) =>
            new ChordSetting { Name = name, IsFavorite = favorite, Ratios = ratios.ToList() };

        // Parts of a fresh score: 0 Melody, 1 Chord, 2 Root.
        private static void Put(AppModel model, int part, int start, int length, int key, int volume = 10)
        {
            var note = new Note(key, volume, false);
            for (int i = start; i < start + length; i++) model.Editor.Score.Parts[part].Notes[i] = note;
        }

        private static CancellationTokenSource Cancelled()
        {
            var token = new CancellationTokenSource();
            token.Cancel();
            return token;
        }

        [Fact]
        public void DetectionNamesTheChordUnderTheCursorFromTheRootPart()
        {
            var model = NewModel(Chord("Fifth", false, 1.5), Chord("Major", false, 1.25, 1.2));
            Put(model, 0, 0, 96, 55);
            Put(model, 1, 0, 96, 52);
            Put(model, 2, 0, 96, 48);

            var chord = ChordDetection.Execute(model, 0, new CancellationTokenSource());

            Assert.Equal("C Major", chord.Name);
            Assert.Equal(new[] { 48, 52, 55 }, chord.Keys);
        }

        [Fact]
        public void DetectionFallsBackToLowestAudibleNoteAndReportsNoMatch()
        {
            // No Root-part note: the lowest note (A) is the root, and only the fifth fits.
            var model = NewModel(Chord("Fifth", false, 1.5), Chord("Major", false, 1.25, 1.2));
            Put(model, 0, 0, 96, 64);
            Put(model, 1, 0, 96, 57);
            var chord = ChordDetection.Execute(model, 0, new CancellationTokenSource());
            Assert.Equal("A Fifth", chord.Name);
            Assert.Equal(new[] { 57, 64 }, chord.Keys);

            // A Root-part note under the volume threshold is ignored, so D (not the quiet B) is
            // the root of D-F#-A.
            model = NewModel(Chord("Fifth", false, 1.5), Chord("Major", false, 1.25, 1.2));
            Put(model, 0, 0, 96, 69);
            Put(model, 1, 0, 96, 50);
            var extra = new Part();
            extra.SetInitialValue();
            model.Editor.Score.Parts.Add(extra);
            Put(model, 3, 0, 96, 54);
            Put(model, 2, 0, 96, 47, volume: 2);
            chord = ChordDetection.Execute(model, 0, new CancellationTokenSource());
            Assert.Equal("D Major", chord.Name);
            Assert.Equal(new[] { 50, 54, 69 }, chord.Keys);

            // Two notes a semitone apart match nothing.
            model = NewModel(Chord("Fifth", false, 1.5));
            Put(model, 0, 0, 96, 61);
            Put(model, 2, 0, 96, 60);
            Assert.Equal("---", ChordDetection.Execute(model, 0, new CancellationTokenSource()).Name);

            Assert.Null(ChordDetection.Execute(model, 0, Cancelled()));

            // Without the fallback and with no Root-part note there is no root, hence no chord.
            model = NewModel(Chord("Fifth", false, 1.5));
            model.ChordProperty.UseLowestAsRoot = false;
            Put(model, 0, 0, 96, 62);
            Put(model, 1, 0, 96, 50);
            Assert.Equal("---", ChordDetection.Execute(model, 0, new CancellationTokenSource()).Name);
            Assert.Equal(ChordFunction.Non, ChordFunctionDetection.Execute(model, 0, 1, new CancellationTokenSource()));
        }

        [Fact]
        public void FunctionIsReadFromTheRootAfterTransposingToC()
        {
            // In G major (7 semitones above C), a chord on D is the dominant.
            var model = NewModel();
            Put(model, 0, 0, 96, 66);
            Put(model, 2, 0, 96, 50);

            Assert.Equal(ChordFunction.Dominant, ChordFunctionDetection.Execute(model, 0, -7, new CancellationTokenSource()));
        }

        [Fact]
        public void FunctionNeedsTwoNotesAndFallsBackToLowestAudibleNote()
        {
            var model = NewModel();
            Put(model, 2, 0, 96, 48);
            Assert.Equal(ChordFunction.Non, ChordFunctionDetection.Execute(model, 0, 0, new CancellationTokenSource()));

            // The quiet Root-part C is skipped; the lowest audible note F makes it subdominant.
            Put(model, 2, 0, 96, 40, volume: 1);
            Put(model, 1, 0, 96, 53);
            Put(model, 0, 0, 96, 57);
            Assert.Equal(ChordFunction.SubDominant, ChordFunctionDetection.Execute(model, 0, 0, new CancellationTokenSource()));
            // Transposed so that the root is a chromatic step: no function.
            Assert.Equal(ChordFunction.Non, ChordFunctionDetection.Execute(model, 0, 1, new CancellationTokenSource()));
            Assert.Null(ChordFunctionDetection.Execute(model, 0, 0, Cancelled()));
        }

        [Fact]
        public async System.Threading.Tasks.Task SuggestionHighlightsTheMissingKeysInEachDisplayMode()
        {
            var expected = new Dictionary<DisplayMode, int[]>
            {
                // Fifths on C around the sounding C: both the G above and the F below.
                [DisplayMode.Intersect] = new[] { 103, 91, 89, 79, 77, 67, 65, 55, 53, 43, 41, 31, 29, 19, 17, 7, 5 },
                // Only fifths stacked above the highest note, from its octave upward.
                [DisplayMode.Stacked] = new[] { 103, 91, 79, 67, 55 },
                // A fifth above the sounding pitch class in every octave.
                [DisplayMode.Union] = new[] { 103, 91, 79, 67, 55, 43, 31, 19, 7 },
                [DisplayMode.Disable] = new int[0],
            };
            foreach (var mode in expected.Keys)
            {
                var model = NewModel(Chord("Fifth", false, 1.5), Chord("Major", false, 1.25, 1.2));
                model.Keyboard.DisplayMode = mode;
                Put(model, 0, 0, 144, 48);
                Put(model, 1, 0, 96, 36);
                Put(model, 2, 0, 192, 24);

                var result = (await ChordSuggestion.Execute(model, new CancellationTokenSource())).Value;

                Assert.Equal(expected[mode], result.Highlights.Select(h => h.Key));
                Assert.All(result.Highlights, h =>
                {
                    Assert.Equal("Fifth", h.Name);
                    Assert.Same(GlobalConst.SuggestionColor1, h.Color);
                    Assert.Equal(0, h.Start);
                    // Intersect ends with the shortest note, Stacked with the highest, Union with
                    // the longest.
                    Assert.Equal(mode == DisplayMode.Intersect ? 96 : mode == DisplayMode.Stacked ? 144 : 192, h.Length);
                });
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task SuggestionPrefersFavouritesAndCompletesChordsFromKnownNotes()
        {
            // A favourite chord takes the highlight colour from a plain chord listed before it
            // that completes on the same key.
            var model = NewModel(Chord("P5", false, 1.5), Chord("Fifth", true, 1.5));
            model.Keyboard.DisplayMode = DisplayMode.Union;
            Put(model, 0, 0, 96, 48);
            var result = (await ChordSuggestion.Execute(model, new CancellationTokenSource())).Value;
            Assert.Equal(18, result.Chords.Count);
            Assert.Equal(9, result.Highlights.Count);
            Assert.All(result.Highlights, h => Assert.Same(GlobalConst.FavoriteColor, h.Color));

            model.Keyboard.IsFavoriteOnly = true;
            result = (await ChordSuggestion.Execute(model, new CancellationTokenSource())).Value;
            Assert.Equal(9, result.Chords.Count);
            Assert.All(result.Chords, c => Assert.Equal("Fifth", c.ChordName));

            // With C and E sounding, intersection keeps only chords that have at least as many
            // intervals as known pitch classes, and the triad's missing G gets highlighted.
            model = NewModel(Chord("Fifth", false, 1.5), Chord("Major", false, 1.25, 1.2));
            Put(model, 0, 0, 96, 52);
            Put(model, 2, 0, 96, 48);
            result = (await ChordSuggestion.Execute(model, new CancellationTokenSource())).Value;
            Assert.Equal(new[] { 48, 52, 55 }, result.Chords.First().ConstituentKeys);
            Assert.All(result.Chords, c => Assert.Equal("Major", c.ChordName));
            Assert.Equal(new[] { 103, 91, 79, 67, 55, 43, 31, 19, 7 }, result.Highlights.Select(h => h.Key));

            Assert.Null(await ChordSuggestion.Execute(model, Cancelled()));
        }
    }
}
