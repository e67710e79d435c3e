using System;
using System.Linq;
using System.Threading;
using Xunit;

namespace NekoChord.Tests
{
    public class GenerationTests
    {
        private static AppModel NewModel()
        {
            Frequency.Init(440);
            var model = new AppModel();
            model.SetInitialValue();
            MainWindow.Model = model;
            return model;
        }

        // Parts of a fresh score: 0 Melody, 1 Chord, 2 Root; a 4/4 bar is 384 ticks.
        private static void Put(AppModel model, int part, int bar, int key, bool selected = false)
        {
            var note = new Note(key, 10, selected);
            for (int i = bar * 384; i < bar * 384 + 384; i++) model.Editor.Score.Parts[part].Notes[i] = note;
        }

        [Fact]
        public void MelodyIsGeneratedOnlyForBarsWithASelectedRootAndNoMelody()
        {
            var model = NewModel();
            Put(model, 2, 0, 36, selected: true);
            Put(model, 0, 0, 52);
            Put(model, 2, 1, 41, selected: true);
            Put(model, 2, 2, 43);

            var keys = ChordGeneration.GenerateMelodyKeysPerBar(0, new CancellationTokenSource());

            Assert.Equal(32, keys.Count);
            Assert.Equal(52, keys[0]);
            // The placeholder network turns the ratios E/C then E/C (neutral) into about 1.6 over F,
            // C#; from there upward the first key off the sharps that adds no error is F.
            Assert.Equal(53, keys[1]);
            Assert.All(keys.Skip(2), key => Assert.Equal(-1, key));
        }

        [Fact]
        public void TrainDataIsTheMelodyToRootRatioOfEachBar()
        {
            var model = NewModel();
            Put(model, 0, 0, 55);
            Put(model, 2, 0, 48);
            Put(model, 0, 1, 64);
            Put(model, 2, 2, 45);

            var data = ChordGeneration.GetTrainData().Single();

            Assert.Equal(32, data.Count);
            Assert.Equal(Frequency.Of[55] / Frequency.Of[48], data[0], 12);
            Assert.True(double.IsNaN(data[1]) && double.IsNaN(data[2]));
        }
    }
}
