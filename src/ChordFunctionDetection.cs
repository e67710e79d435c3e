/*
 * Classifies the harmonic function at the cursor from the chord root, moved into C by
 * transposeDeltaToC. It picks the root the same way chord naming does, first from Root parts and
 * then from the lowest note when UseLowestAsRoot is set. It returns null only on cancellation, and
 * Non when there are fewer than two notes or no root.
 */
using System.Threading;


namespace NekoChord
{
    public class ChordFunctionDetection
    {
        public static ChordFunction? Execute(AppModel model, int cursor, int transposeDeltaToC, CancellationTokenSource token)
        {
            var noteCount = 0;
            foreach (var part in model.Editor.Score.Parts)
            {
                if (part.Notes[cursor] != null)
                {
                    noteCount++;
                }
            }

            // The count ignores the volume threshold, so quiet notes still count toward the two
            // needed.
            if (noteCount <= 1)
            {
                return ChordFunction.Non;
            }

            var root = int.MaxValue;
            foreach (var part in model.Editor.Score.Parts)
            {
                if (part.Type == PartType.Root)
                {
                    var note = part.Notes[cursor];
                    if (note != null && note.Key < root && note.Volume >= model.ChordProperty.IgnoreThresholdVolume)
                    {
                        root = note.Key;
                    }
                }
            }

            if (token.IsCancellationRequested)
            {
                return null;
            }

            if (root == int.MaxValue && model.ChordProperty.UseLowestAsRoot)
            {
                foreach (var part in model.Editor.Score.Parts)
                {
                    var note = part.Notes[cursor];
                    if (note != null && note.Key < root && note.Volume >= model.ChordProperty.IgnoreThresholdVolume)
                    {
                        root = note.Key;
                    }
                }
            }

            if (token.IsCancellationRequested)
            {
                return null;
            }

            if (root == int.MaxValue)
            {
                return ChordFunction.Non;
            }

            // The root is shifted by transposeDeltaToC, moved into octave 4 and made relative
            // before mapping, so a root that lands on 7 gives Dominant.
            return RootToFunction(Pitch.ToRelativeKey(Pitch.ToKeyInOcturve4(root + transposeDeltaToC)));
        }

        /// <summary>
        /// Degrees 0, 4 and 9 give Tonic, 2 and 5 give SubDominant, 7 and 11 give Dominant, and
        /// every other value gives Non.
        /// </summary>
        public static ChordFunction RootToFunction(int keyInC)
        {
            switch (keyInC)
            {
                case 0:
                    return ChordFunction.Tonic;
                case 2:
                    return ChordFunction.SubDominant;
                case 4:
                    return ChordFunction.Tonic;
                case 5:
                    return ChordFunction.SubDominant;
                case 7:
                    return ChordFunction.Dominant;
                case 9:
                    return ChordFunction.Tonic;
                case 11:
                    return ChordFunction.Dominant;
                default:
                    return ChordFunction.Non;
            }
        }
    }
}
