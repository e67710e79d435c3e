/*
 * Checks Pitch's key arithmetic, where a key is octave × 12 + pitch class: octave −1 pitch 9 gives
 * −3, key 93 folds to 57 in octave 4, and key 50's octave copies run from 2 to 98.
 */
using System.Linq;
using Xunit;

namespace NekoChord.Tests
{
    public class PitchTests
    {
        [Fact]
        public void KeyArithmeticFollowsOctaveTimesTwelvePlusPitchClass()
        {
            Assert.Equal(48, Pitch.ToAbsoluteKey(4, 0));
            Assert.Equal(-3, Pitch.ToAbsoluteKey(-1, 9));
            Assert.Equal(57, Pitch.ToKeyInOcturve4(93));
            Assert.Equal(new[] { 2, 14, 26, 38, 50, 62, 74, 86, 98 }, Pitch.GetPerfect8thKeys(50).ToArray());
            Assert.True(Pitch.IsSharp(109));
            Assert.False(Pitch.IsSharp(Pitch.ToAbsoluteKey(1, Pitch.DiatonicToChromatic(3))));
            Assert.Equal("A#", Pitch.ToName(46));
        }
    }
}
