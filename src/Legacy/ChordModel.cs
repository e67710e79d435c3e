/*
 * ChordModel stores one chord's notes in four places: single melody notes, chord roots, the
 * chord's other notes, and arpeggios that each hold their own note list. Its methods find, remove,
 * copy and compare notes by their Index across these places. The searches check Melodies, Roots
 * and Notes in that order, and the list-returning ones then check the arpeggios. Equality is
 * checked item by item and position by position, so the same notes in a different order are not
 * equal. NoteModel is the shared leaf type, and Part and Bar only hold lists of bars and notes.
 */
using System;
using System.Collections.Generic;

namespace NekoChord.Legacy
{
    /// <summary>
    /// Each list is a separate mutable collection that starts empty, and callers add to or change
    /// these public fields directly.
    /// </summary>
    internal class ChordModel
    {
        /// <summary>
        /// 単音のみ
        /// </summary>
        public IList<NoteModel> Melodies = new List<NoteModel>();

        /// <summary>
        /// 和音の根音
        /// </summary>
        public IList<NoteModel> Roots = new List<NoteModel>();

        /// <summary>
        /// 分散和音
        /// </summary>
        public IList<ArpeggioModel> Arpeggios = new List<ArpeggioModel>();

        /// <summary>
        /// 和音のうち根音以外
        /// </summary>
        public IList<NoteModel> Notes = new List<NoteModel>();

        /// <summary>
        /// MelodyとRootとNotesとArpeggioの中のNotes
        /// </summary>
        public IList<NoteModel> AllNotes
        {
            get
            {
                // A new list is built on every read, so adding to or removing from the result does
                // not change the chord, but its items are the chord's own NoteModel objects, so
                // editing one changes the chord.
                List<NoteModel> allNotes = new List<NoteModel>();

                allNotes.AddRange(Melodies);
                allNotes.AddRange(Roots);
                allNotes.AddRange(Notes);
                // Arpeggio notes come last, flattened in arpeggio order, so a chord with Melodies
                // [m] and Arpeggios [[a1, a2]] yields [m, a1, a2].
                foreach (ArpeggioModel arpeggio in Arpeggios)
                {
                    allNotes.AddRange(arpeggio.Notes);
                }

                return allNotes;
            }
        }

        /// <summary>
        /// Copies every collection in order through NoteModel.Clone and ArpeggioModel.Clone, so the
        /// copy shares no note objects with the original and can be edited on its own.
        /// </summary>
        public ChordModel Clone()
        {
            ChordModel target = new ChordModel();

            foreach (NoteModel note in this.Melodies)
            {
                target.Melodies.Add(note.Clone());
            }

            foreach (NoteModel root in this.Roots)
            {
                target.Roots.Add(root.Clone());
            }

            foreach (ArpeggioModel arpeggio in this.Arpeggios)
            {
                target.Arpeggios.Add(arpeggio.Clone());
            }

            foreach (NoteModel note in this.Notes)
            {
                target.Notes.Add(note.Clone());
            }

            return target;
        }

        /// <summary>
        /// Gathers every note whose Index matches, from all four places, and leaves the chord
        /// unchanged; it returns an empty list when nothing matches, and may return several notes
        /// when one key index is used more than once.
        /// </summary>
        public IList<NoteModel> GetNotesByIndex(int keyIndex)
        {
            List<NoteModel> targetNotes = new List<NoteModel>();

            foreach (NoteModel note in this.Melodies)
            {
                if (note.Index == keyIndex)
                {
                    targetNotes.Add(note);
                }
            }

            foreach (NoteModel note in this.Roots)
            {
                if (note.Index == keyIndex)
                {
                    targetNotes.Add(note);
                }
            }

            foreach (NoteModel note in this.Notes)
            {
                if (note.Index == keyIndex)
                {
                    targetNotes.Add(note);
                }
            }

            foreach (ArpeggioModel arpeggio in this.Arpeggios)
            {
                foreach (NoteModel note in arpeggio.Notes)
                {
                    if (note.Index == keyIndex)
                    {
                        targetNotes.Add(note);
                    }
                }
            }

            return targetNotes;
        }

        /// <summary>
        /// Returns only the first match, searched in the order Melodies, Roots, Notes, and never
        /// looks inside arpeggios; it returns null when no note has that Index.
        /// </summary>
        public NoteModel GetNoteByIndexFromMelodyRootAndNotes(int keyIndex)
        {
            foreach (NoteModel note in this.Melodies)
            {
                if (note.Index == keyIndex)
                {
                    return note;
                }
            }

            foreach (NoteModel note in this.Roots)
            {
                if (note.Index == keyIndex)
                {
                    return note;
                }
            }

            foreach (NoteModel note in this.Notes)
            {
                if (note.Index == keyIndex)
                {
                    return note;
                }
            }

            return null;
        }

        /// <summary>
        /// Takes every note with the given Index out of all four places and returns the removed
        /// notes in search order.
        /// </summary>
        public IList<NoteModel> RemoveNotesByIndex(int keyIndex)
        {
            List<NoteModel> targetNotes = new List<NoteModel>();

            for (int i = 0; i < this.Melodies.Count; i++)
            {
                if (this.Melodies[i].Index == keyIndex)
                {
                    targetNotes.Add(this.Melodies[i]);

                    // Stepping i back after RemoveAt makes the loop look at the item that moved
                    // into slot i; with Indexes [3, 3, 5] and keyIndex 3, both 3s are removed,
                    // whereas a plain i++ would skip the second one.
                    this.Melodies.RemoveAt(i--);
                }
            }

            for (int i = 0; i < this.Roots.Count; i++)
            {
                if (this.Roots[i].Index == keyIndex)
                {
                    targetNotes.Add(this.Roots[i]);

                    this.Roots.RemoveAt(i--);
                }
            }

            for (int i = 0; i < this.Notes.Count; i++)
            {
                if (this.Notes[i].Index == keyIndex)
                {
                    targetNotes.Add(this.Notes[i]);

                    this.Notes.RemoveAt(i--);
                }
            }

            for (int i = 0; i < this.Arpeggios.Count; i++)
            {
                for (int j = 0; j < this.Arpeggios[i].Notes.Count; j++)
                {
                    if (this.Arpeggios[i].Notes[j].Index == keyIndex)
                    {
                        targetNotes.Add(this.Arpeggios[i].Notes[j]);

                        this.Arpeggios[i].Notes.RemoveAt(j--);
                    }
                }

                // This runs for every arpeggio, not only those that lost a note, so an arpeggio
                // that was already empty before the call is also removed, and i is stepped back
                // for the same reason as above.
                if (this.Arpeggios[i].Notes.Count == 0)
                {
                    this.Arpeggios.RemoveAt(i--);
                }
            }

            return targetNotes;
        }

        /// <summary>
        /// Removes only the first matching note from Melodies, Roots or Notes, in that order, and
        /// returns it. Later duplicates and arpeggio notes stay in place, and the result is null
        /// when nothing matched.
        /// </summary>
        public NoteModel RemoveNotesByIndexFromMelodyRootAndNotes(int keyIndex)
        {
            for (int i = 0; i < this.Melodies.Count; i++)
            {
                if (this.Melodies[i].Index == keyIndex)
                {
                    NoteModel retValue = this.Melodies[i];
                    this.Melodies.RemoveAt(i);
                    return retValue;
                }
            }

            for (int i = 0; i < this.Roots.Count; i++)
            {
                if (this.Roots[i].Index == keyIndex)
                {
                    NoteModel retValue = this.Roots[i];
                    this.Roots.RemoveAt(i);
                    return retValue;
                }
            }

            for (int i = 0; i < this.Notes.Count; i++)
            {
                if (this.Notes[i].Index == keyIndex)
                {
                    NoteModel retValue = this.Notes[i];
                    this.Notes.RemoveAt(i);
                    return retValue;
                }
            }

            return null;
        }

        /// <summary>
        /// Empties the existing lists instead of replacing them, so any code holding a reference to
        /// one of these lists sees it become empty.
        /// </summary>
        public void Clear()
        {
            this.Melodies.Clear();
            this.Roots.Clear();
            this.Notes.Clear();
            this.Arpeggios.Clear();
        }

        public override bool Equals(object obj)
        {
            // Any object that is not a ChordModel, null included, is unequal.
            ChordModel target = obj as ChordModel;
            if (target == null) return false;

            if (this.Melodies.Count != target.Melodies.Count) return false;
            for (int i = 0; i < this.Melodies.Count; i++)
            {
                if (!this.Melodies[i].Equals(target.Melodies[i])) return false;
            }

            if (this.Roots.Count != target.Roots.Count) return false;
            for (int i = 0; i < this.Roots.Count; i++)
            {
                if (!this.Roots[i].Equals(target.Roots[i])) return false;
            }

            if (this.Arpeggios.Count != target.Arpeggios.Count) return false;
            // Arpeggios are compared through their note lists directly, with the same item-by-item
            // rule as ArpeggioModel.Equals.
            for (int i = 0; i < this.Arpeggios.Count; i++)
            {
                if (this.Arpeggios[i].Notes.Count != target.Arpeggios[i].Notes.Count) return false;

                for (int j = 0; j < this.Arpeggios[i].Notes.Count; j++)
                {
                    if (!this.Arpeggios[i].Notes[j].Equals(target.Arpeggios[i].Notes[j])) return false;
                }
            }

            if (this.Notes.Count != target.Notes.Count) return false;
            for (int i = 0; i < this.Notes.Count; i++)
            {
                if (!this.Notes[i].Equals(target.Notes[i])) return false;
            }

            return true;
        }

        /// <summary>
        /// Same checks as Equals but through NoteModel.EqualsOtherThanSelections, so two chords
        /// that differ only in which notes are selected in the editor count as equal.
        /// </summary>
        public bool EqualsOtherThanSelections(ChordModel target)
        {
            if (target == null) return false;

            if (this.Melodies.Count != target.Melodies.Count) return false;
            for (int i = 0; i < this.Melodies.Count; i++)
            {
                if (!this.Melodies[i].EqualsOtherThanSelections(target.Melodies[i])) return false;
            }

            if (this.Roots.Count != target.Roots.Count) return false;
            for (int i = 0; i < this.Roots.Count; i++)
            {
                if (!this.Roots[i].EqualsOtherThanSelections(target.Roots[i])) return false;
            }

            if (this.Arpeggios.Count != target.Arpeggios.Count) return false;
            for (int i = 0; i < this.Arpeggios.Count; i++)
            {
                if (this.Arpeggios[i].Notes.Count != target.Arpeggios[i].Notes.Count) return false;

                for (int j = 0; j < this.Arpeggios[i].Notes.Count; j++)
                {
                    if (!this.Arpeggios[i].Notes[j].EqualsOtherThanSelections(target.Arpeggios[i].Notes[j])) return false;
                }
            }

            if (this.Notes.Count != target.Notes.Count) return false;
            for (int i = 0; i < this.Notes.Count; i++)
            {
                if (!this.Notes[i].EqualsOtherThanSelections(target.Notes[i])) return false;
            }

            return true;
        }

        /// <summary>
        /// Every chord gets the same hash, which keeps equal chords hashing equal however their
        /// notes change, but puts all chords in one bucket of a hash-based collection.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }
    }

    /// <summary>
    /// An arpeggio is an ordered note list, and its Clone and Equals follow the same deep-copy and
    /// position-by-position rules as ChordModel.
    /// </summary>
    internal class ArpeggioModel
    {
        public IList<NoteModel> Notes = new List<NoteModel>();

        public ArpeggioModel Clone()
        {
            var ret = new ArpeggioModel();
            foreach (var n in this.Notes)
            {
                ret.Notes.Add(n.Clone());
            }
            return ret;
        }

        public override bool Equals(object obj)
        {
            ArpeggioModel target = obj as ArpeggioModel;
            if (target == null) return false;

            if (this.Notes.Count != target.Notes.Count) return false;
            for (int i = 0; i < this.Notes.Count; i++)
            {
                if (!this.Notes[i].Equals(target.Notes[i])) return false;
            }

            return true;
        }

        /// <summary>
        /// The constant hash matches Equals for every instance, in the same way as
        /// ChordModel.GetHashCode.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }
    }

    internal class NoteModel
    {
        // KeyIndex => -1以上の整数が割り当てられます。音が生成されていない時は-1とします
        public int Index = -1;

        public double Frequency = 0;  // Hz
        public double Amplitude = 0;  // -1～+1
        public bool PlayEnabled = true;

        /// <summary>
        /// Editor上で選択状態かどうか
        /// </summary>
        public bool Selected = false;

        /// <summary>
        /// Copies all five fields, so the clone is equal to the original under Equals, selection
        /// state included.
        /// </summary>
        public NoteModel Clone()
        {
            return new NoteModel()
            {
                Frequency = this.Frequency,
                Index = this.Index,
                Amplitude = this.Amplitude,
                PlayEnabled = this.PlayEnabled,
                Selected = this.Selected
            };
        }

        public override bool Equals(object obj)
        {
            NoteModel target = obj as NoteModel;
            if (target == null) return false;

            // Doubles are compared with exact ==, so two frequencies or amplitudes that differ
            // only by rounding make the notes unequal.
            return this.Frequency == target.Frequency
                && this.Index == target.Index
                && this.Amplitude == target.Amplitude
                && this.PlayEnabled == target.PlayEnabled
                && this.Selected == target.Selected;
        }

        /// <summary>
        /// Equal notes always share an Index, so hashing by Index alone stays consistent with
        /// Equals; notes that differ only in frequency, amplitude or flags share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Index.GetHashCode();
        }

        /// <summary>
        /// Compares the same fields as Equals except Selected, and is the note-level check behind
        /// ChordModel.EqualsOtherThanSelections.
        /// </summary>
        public bool EqualsOtherThanSelections(NoteModel target)
        {
            return this.Frequency == target.Frequency
                && this.Index == target.Index
                && this.Amplitude == target.Amplitude
                && this.PlayEnabled == target.PlayEnabled;
        }
    }

    /// <summary>
    /// Holds an ordered list of bars and has no behavior of its own.
    /// </summary>
    internal class Part
    {
        public IList<Bar> Bars = new List<Bar>();
    }

    /// <summary>
    /// Holds a flat ordered list of notes, with no roots, melodies or arpeggios kept apart.
    /// </summary>
    internal class Bar
    {
        public IList<NoteModel> Notes = new List<NoteModel>();
    }
}
