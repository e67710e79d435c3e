/*
 * Holds one chord as an ordered list of integer keys. Clone copies the list, Equals compares the
 * keys position by position, and GetHashCode XORs them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NekoChord
{
    public class ProgressionChord
    {
        public IList<int> Keys = new List<int>();

        public void SetInitialValue()
        {
            Keys.Clear();
            Keys.Add(Pitch.ToAbsoluteKey(3, 0));
            Keys.Add(Pitch.ToAbsoluteKey(3, 4));
            Keys.Add(Pitch.ToAbsoluteKey(3, 7));
        }

        public ProgressionChord Clone()
        {
            var result = new ProgressionChord();
            result.Keys.Clear();
            foreach (var key in Keys)
            {
                result.Keys.Add(key);
            }
            return result;
        }

        public override bool Equals(object obj)
        {
            var other = obj as ProgressionChord;
            if (other == null) return false;
            if (Keys.Count != other.Keys.Count) return false;
            for (int i = 0; i < Keys.Count; i++)
            {
                if (Keys[i] != other.Keys[i]) return false;
            }
            return true;
        }

        /// <summary>
        /// XOR ignores order, so { 1, 2 } and { 2, 1 } hash alike even though Equals tells them
        /// apart; equal chords still always hash equal. A repeated key cancels out, so { 5, 5 }
        /// hashes as 17.
        /// </summary>
        public override int GetHashCode()
        {
            int result = 17;
            foreach (int key in Keys)
            {
                result ^= key.GetHashCode();
            }
            return result;
        }
    }
}
