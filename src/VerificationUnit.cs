/*
 * Groups notes into a unit that Equals compares index by index: the counts must match, and at each
 * index both notes are null or both are non-null and equal by value.
 */
using System.Collections.Generic;

namespace NekoChord
{
  internal class VerificationUnit
  {
    public IList<KeyAndLocation> Notes = new List<KeyAndLocation>();

    public bool Equals(VerificationUnit target)
    {
      if (this == target)
        return true;

      // 数の比較
      if (this.Notes.Count != target.Notes.Count)
        return false;

      // Keyの比較
      for (int i = 0; i < this.Notes.Count; i++)
      {
        // Two nulls at the same index count as equal.
        if (this.Notes[i] == null && target.Notes[i] != null ||
            this.Notes[i] != null && target.Notes[i] == null ||
            this.Notes[i] != null && target.Notes[i] != null && !this.Notes[i].Equals(target.Notes[i]))
          return false;
      }
      return true;
    }
  }

}
