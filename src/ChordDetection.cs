/*
 * Names the chord sounding at a tick. It collects the distinct keys at that tick that reach the
 * volume threshold, then picks a root from Root parts or, when enabled, from the lowest note. The
 * keys are stacked upward from octave 4 and each ChordSetting is tried, those with the most ratios
 * first; the first match gives a Chord with a name and the matched keys. Results, including
 * misses, go into a static cache keyed by root plus keys. A cancelled token makes any stage return
 * null.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;

namespace NekoChord
{
    public class ChordDetection
    {
        /// <summary>
        /// Compares key lists element by element in order; the XOR hash ignores order, but Equals
        /// still keeps differently ordered lists apart.
        /// </summary>
        private class Comparator : IEqualityComparer<IList<int>>
        {
            public bool Equals(IList<int> x, IList<int> y)
            {
                return x.SequenceEqual(y);
            }

            public int GetHashCode(IList<int> obj)
            {
                var hash = 0;
                foreach (var i in obj)
                {
                    hash ^= i.GetHashCode();
                }
                return hash;
            }
        }

        /// <summary>
        /// Shared by all calls and holding both matches and "---" results; a lookup hit skips all
        /// matching.
        /// </summary>
        private static IDictionary<IList<int>, Chord> chache = new Dictionary<IList<int>, Chord>(new Comparator());

        public static Chord Execute(AppModel model, int tick, CancellationTokenSource token)
        {
            // Distinct keys in part order, skipping notes quieter than IgnoreThresholdVolume.
            var keys = new List<int>();
            foreach (var part in model.Editor.Score.Parts)
            {
                var note = part.Notes[tick];
                if (note != null && !keys.Contains(note.Key) && note.Volume >= model.ChordProperty.IgnoreThresholdVolume)
                {
                    keys.Add(note.Key);
                }
            }

            if (token.IsCancellationRequested)
            {
                return null;
            }

            var root = int.MaxValue;
            // Root candidates come from the notes ModelUtil.GetNotesOnCursor returns, not from
            // indexing each part at tick.
            foreach (var noteAndLocation in ModelUtil.GetNotesOnCursor(model))
            {
                if (model.Editor.Score.Parts[noteAndLocation.Location.Part].Type == PartType.Root
                    && noteAndLocation.Note.Key < root
                    && noteAndLocation.Note.Volume >= model.ChordProperty.IgnoreThresholdVolume)
                {
                    root = noteAndLocation.Note.Key;
                }
            }

            if (root == int.MaxValue && model.ChordProperty.UseLowestAsRoot)
            {
                foreach (var noteAndLocation in ModelUtil.GetNotesOnCursor(model))
                {
                    if (noteAndLocation.Note.Key < root
                        && noteAndLocation.Note.Volume >= model.ChordProperty.IgnoreThresholdVolume)
                    {
                        root = noteAndLocation.Note.Key;
                    }
                }
            }

            if (token.IsCancellationRequested)
            {
                return null;
            }

            // Without any root, no chord is named.
            if (root == int.MaxValue)
            {
                return new Chord() { Name = "---" };
            }

            // The cache key is the root followed by the keys list, which may itself contain the
            // root again.
            var cachedKeys = new List<int>() { root };
            cachedKeys.AddRange(keys);
            if (chache.ContainsKey(cachedKeys))
            {
                return chache[cachedKeys];
            }

            var rootKey4 = Pitch.ToKeyInOcturve4(root);
            // Builds a strictly rising list: each non-root key is moved into octave 4 and raised
            // an octave at a time until it lies above the previous entry, so the order of parts
            // affects the stacking.
            var keysInOctrave4 = new List<int>() { rootKey4 };
            foreach (var key in keys.Where(k => k != root))
            {
                var keyInOctrave4 = Pitch.ToKeyInOcturve4(key);
                while (keyInOctrave4 <= keysInOctrave4.Last())
                {
                    keyInOctrave4 = Pitch.ToUpperOcturve(keyInOctrave4);
                }
                keysInOctrave4.Add(keyInOctrave4);
            }

            if (token.IsCancellationRequested)
            {
                return null;
            }

            // Trying settings with more ratios first lets a fuller chord win over one whose
            // intervals are a subset of it.
            foreach (var setting in model.ChordSetting.All.OrderByDescending(s => s.Ratios.Count))
            {
                if (token.IsCancellationRequested)
                {
                    return null;
                }

                if (ChordMatches(setting, keysInOctrave4))
                {
                    // Keys starts with the root, and each ratio then adds the first unused octave
                    // equivalent of its expected key.
                    var chord = new Chord() { Name = Pitch.ToChordRootName(root) + " " + setting.Name, Keys = { root } };
                    var expectedKeysInOctrave4 = new List<int>() { rootKey4 };
                    foreach (var ratio in setting.Ratios)
                    {
                        // Each expected key comes from the previous expected key's frequency times
                        // the ratio, the same chaining ChordMatches uses.
                        expectedKeysInOctrave4.Add(Frequency.ToKey(Frequency.Of[expectedKeysInOctrave4.Last()] * ratio));
                    }

                    var remainedKeys = new List<int>(keys.Where(k => k != root));
                    foreach (var expectedKey in expectedKeysInOctrave4.Skip(1))
                    {
                        foreach (var perfect8thKey in Pitch.GetPerfect8thKeys(expectedKey))
                        {
                            if (remainedKeys.Remove(perfect8thKey))
                            {
                                chord.Keys.Add(perfect8thKey);
                                break;
                            }
                        }
                    }
                    // Once the cache holds more than 1024 entries, the entry that enumeration
                    // yields first is removed before adding.
                    if (chache.Count > 1024)
                    {
                        chache.Remove(chache.First());
                    }
                    chache.Add(cachedKeys, chord);
                    return chord;
                }
            }
            if (chache.Count > 1024)
            {
                chache.Remove(chache.First());
            }
            chache.Add(cachedKeys, new Chord() { Name = "---" });
            return new Chord() { Name = "---" };
        }

        /// <summary>
        /// Walks the ratios from the first key's frequency, applying each ratio to the previous
        /// expected frequency rather than to the root. For each expected frequency, it takes one
        /// remaining key equal to any octave equivalent of the matching key. The match fails as
        /// soon as a ratio finds no key, while leftover unmatched keys do not cause a failure.
        /// </summary>
        private static bool ChordMatches(ChordSetting setting, IList<int> sortedKeysInOct4)
        {
            var remainedKeys = new List<int>(sortedKeysInOct4.Skip(1));
            var fundamentalFrequency = Frequency.Of[sortedKeysInOct4.First()];
            foreach (var ratio in setting.Ratios)
            {
                var expectedFrequency = fundamentalFrequency * ratio;
                var match = false;
                foreach (var key in Pitch.GetPerfect8thKeys(Frequency.ToKey(expectedFrequency)))
                {
                    if (remainedKeys.Remove(key))
                    {
                        match = true;
                        break;
                    }
                }
                if (!match)
                {
                    return false;
                }
                fundamentalFrequency = expectedFrequency;
            }
            return true;
        }
    }

    public class Chord
    {
        public string Name = string.Empty;

        public IList<int> Keys = new List<int>();
    }
}
