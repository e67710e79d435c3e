/*
 * Holds a named chord progression: a Name, a Description and an ordered list of ProgressionChord.
 * Clone copies each chord through ProgressionChord.Clone, so the copy's key lists are separate
 * from the source's. Equals compares the two strings first and then the chords pair by pair, in
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NekoChord
{
    public class ProgressionPrimitive
    {
        public string Name { get; set; }
        public string Description { get; set; }

        public IList<ProgressionChord> Chords = new List<ProgressionChord>();

        /// <summary>
        /// Replaces any existing chords with three chords of three keys each, built by
        /// Pitch.ToAbsoluteKey with 3 as the first argument.
        /// </summary>
        public void SetInitialValue()
        {
            Name = "Simple";
            Description = "M/C-M/F-M/G";
            Chords.Clear();
            Chords.Add(new ProgressionChord() { Keys = { Pitch.ToAbsoluteKey(3, 0), Pitch.ToAbsoluteKey(3, 4), Pitch.ToAbsoluteKey(3, 7) } });
            Chords.Add(new ProgressionChord() { Keys = { Pitch.ToAbsoluteKey(3, 5), Pitch.ToAbsoluteKey(3, 9), Pitch.ToAbsoluteKey(3, 12) } });
            Chords.Add(new ProgressionChord() { Keys = { Pitch.ToAbsoluteKey(3, 7), Pitch.ToAbsoluteKey(3, 11), Pitch.ToAbsoluteKey(3, 14) } });
        }

        public ProgressionPrimitive Clone()
        {
            var result = new ProgressionPrimitive
            {
                Name = Name,
                Description = Description,
            };
            result.Chords.Clear();
            foreach (var source in Chords)
            {
                result.Chords.Add(source.Clone());
            }
            return result;
        }

        public override bool Equals(object obj)
        {
            var another = obj as ProgressionPrimitive;
            if (another == null) return false;
            // String == handles null, so two null names count as equal.
            if (Name != another.Name || Description != another.Description) return false;
            if (Chords.Count != another.Chords.Count) return false;
            for (int i = 0; i < Chords.Count; i++)
            {
                if (!Chords[i].Equals(another.Chords[i])) return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            // Null Name or Description hashes as 0, as Equals accepts null values.
            int result = (Name?.GetHashCode() ?? 0) ^ (Description?.GetHashCode() ?? 0);
            // Chord hashes are XORed, so reordering the chords keeps the same hash, while Equals
            // still checks the order.
            foreach (var chord in this.Chords)
            {
                result ^= chord.GetHashCode();
            }
            return result;
        }
    }
}
