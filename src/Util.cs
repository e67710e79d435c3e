/*
 * Static helpers that edit the score held in AppModel.Editor. Each part's Notes list has one slot
 * per tick: null is an empty tick, and a note lasting several ticks is one Note reference repeated
 * in consecutive slots, so note boundaries come from reference identity in IsSameNote. Bar walks
 * start at tick 0 and step by the bar size of the most recent Beats entry, so they expect an entry
 * keyed 0. The Set helpers replace a whole run with one new Note instead of changing the old
 * object.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

namespace NekoChord
{
    public class ModelUtil
    {
        /// <summary>
        /// Returns one entry per part that has a note at the cursor tick; a part that is shorter
        /// than the cursor or empty at that tick adds nothing.
        /// </summary>
        public static IList<NoteAndLocation> GetNotesOnCursor(AppModel model)
        {
            List<NoteAndLocation> result = new List<NoteAndLocation>();
            for (int part = 0; part < model.Editor.Score.Parts.Count; part++)
            {
                if (0 <= model.Editor.Cursor && model.Editor.Cursor < model.Editor.Score.Parts[part].Notes.Count)
                {
                    var note = model.Editor.Score.Parts[part].Notes[model.Editor.Cursor];
                    if (note != null)
                    {
                        result.Add(new NoteAndLocation { Note = note, Location = new Location { Part = part, Tick = model.Editor.Cursor } });
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Pads every part with null ticks up to the longest part's length: parts of 8 and 12 ticks
        /// both end at 12.
        /// </summary>
        public static void CeilingPartsLengthToLongest(AppModel model)
        {
            int max = 0;
            foreach (var part in model.Editor.Score.Parts)
            {
                max = Math.Max(max, part.Notes.Count);
            }
            foreach (var part in model.Editor.Score.Parts)
            {
                while (part.Notes.Count < max)
                {
                    part.Notes.Add(null);
                }
            }
        }

        /// <summary>
        /// パート毎に Notes.Count の長さが異なる状態を, 各パートの Notes.Count を 小節長の倍数にそろえる. 小節長の倍数で丁度そろった場合は, 追加分を大きくして調整する.
        /// </summary>
        /// <param name="model"></param>
        public static void CeilingPartsLengthToBarSize(AppModel model)
        {
            CeilingPartsLengthToLongest(model);

            int added = 0;
            Beat beat = null;
            // Walks bar starts, and only the bar that reaches or passes the end sets added, since
            // the next step lands past the end. With 16-tick bars and 40 ticks, the bar at 32
            // gives added 8 and the parts grow to 48. With 32 ticks, the bar at 16 ends exactly at
            // 32, so added stays 0.
            for (int i = 0; i < model.Editor.Score.Parts.First().Notes.Count; i++)
            {
                if (model.Editor.Score.Beats.ContainsKey(i))
                {
                    beat = model.Editor.Score.Beats[i];
                }
                if (i + beat.ToBarSizeInTick() >= model.Editor.Score.Parts.First().Notes.Count)
                {
                    added = i + beat.ToBarSizeInTick() - model.Editor.Score.Parts.First().Notes.Count;
                }
                i += beat.ToBarSizeInTick() - 1;
            }
            foreach (var part in model.Editor.Score.Parts)
            {
                for (int i = 0; i < added; i++)
                {
                    part.Notes.Add(null);
                }
            }
        }

        /// <summary>
        /// 小節追加を実施する
        /// </summary>
        /// <param name="bars"></param>
        /// <param name="model"></param>
        public static void AppendBars(int bars, AppModel model)
        {
            // The bar size comes from the Beats entry with the last key: two bars of 16 ticks add
            // 32 null ticks to each part.
            var beat = model.Editor.Score.Beats[model.Editor.Score.Beats.Keys.Last()];
            int barSize = beat.ToBarSizeInTick();
            foreach (var part in model.Editor.Score.Parts)
            {
                for (int i = 0; i < barSize * bars; i++)
                {
                    part.Notes.Add(null);
                }
            }
        }

        /// <summary>
        /// Compares references only, so two different Note objects count as different notes even
        /// with the same key; this is what separates adjacent notes.
        /// </summary>
        public static bool IsSameNote(Note left, Note right)
        {
            if (object.ReferenceEquals(left, right)) return true;
            if (left == null && right == null) return true;
            return false;
        }

        /// <summary>
        /// 同音が連続しているNoteに対して、同じ参照のNoteが連続しないように分断する
        /// </summary>
        /// <param name="model"></param>
        public static void SplitSeparatedSameNotes(AppModel model)
        {
            // Rebuilds each part so that every run gets its own clone: [A, A, B, A] becomes [A1,
            // A1, B1, A2], where A1 and A2 are separate objects. Null runs stay null.
            foreach (var part in model.Editor.Score.Parts)
            {
                if (part.Notes.Count == 0) continue;
                var list = new List<Note>();
                var previous = part.Notes.First();
                var current = previous != null ? previous.Clone() : null;
                foreach (var note in part.Notes)
                {
                    if (IsSameNote(note, previous))
                    {
                        list.Add(current);
                    }
                    else
                    {
                        previous = note;
                        current = note != null ? note.Clone() : null;
                        list.Add(current);
                    }
                }
                part.Notes = list;
            }
        }

        /// <summary>
        /// 同音の終端が本来終了していないはずの地点にある場合に, その長さであるはずがない位置を切り捨てる
        /// </summary>
        public static void FixInvalidLengthNotes(AppModel model)
        {
            foreach (var part in model.Editor.Score.Parts)
            {
                for (int i = 0; i < part.Notes.Count; )
                {
                    // The length of the run that starts at i; stepping i by this length visits
                    // each run once, null runs included.
                    int length = GetNoteEndPosition(part, i) - i + 1;
                    bool invalid = true;
                    // A run is kept only if some NoteType value divides its start tick and some
                    // value divides its length; a run at tick 0 passes the first test for any
                    // nonzero value. A run that fails either test is set to null over its whole
                    // length.
                    foreach (int v in Enum.GetValues(typeof(NoteType)))
                    {
                        if ((i % v) == 0)
                        {
                            invalid = false;
                            break;
                        }
                    }
                    if (!invalid)
                    {
                        invalid = true;
                        foreach (int v in Enum.GetValues(typeof(NoteType)))
                        {
                            if ((length % v) == 0)
                            {
                                invalid = false;
                                break;
                            }
                        }
                    }
                    if (invalid)
                    {
                        for (int j = 0; j < length; j++)
                        {
                            part.Notes[j + i] = null;
                        }
                    }
                    i += length;
                }
            }
        }

        /// <summary>
        /// Steps back while the slots hold the same reference as the cursor slot. For [null, A, A,
        /// A, B] and cursor 2 this returns 1, and GetNoteEndPosition returns 3.
        /// </summary>
        public static int GetNoteStartPosition(Part part, int cursor)
        {
            int start = cursor;
            while (start >= 0 && IsSameNote(part.Notes[start], part.Notes[cursor]))
            {
                start--;
            }
            return start + 1;
        }

        public static int GetNoteEndPosition(Part part, int cursor)
        {
            int end = cursor;
            while (end < part.Notes.Count && IsSameNote(part.Notes[end], part.Notes[cursor]))
            {
                end++;
            }
            return end - 1;
        }

        /// <summary>
        /// Returns the first tick of the bar at the given zero-based index, or -1 when that bar
        /// would start at or past the end of the first part. With 16-tick bars, bar 2 gives 32.
        /// </summary>
        public static int BarIndexToTick(int bar, AppModel model)
        {
            Beat beat = null;
            int i = 0;
            for (int j = 0; j < model.Editor.Score.Parts.First().Notes.Count; j++)
            {
                if (model.Editor.Score.Beats.ContainsKey(j))
                {
                    beat = model.Editor.Score.Beats[j];
                }
                if (i == bar)
                {
                    return j;
                }
                j += beat.ToBarSizeInTick() - 1;
                i += 1;
            }
            return -1;
        }

        /// <summary>
        /// Keeps only the Beats entries that fall on a bar start found by the walk. With 16-tick
        /// bars, entries at 0 and 8 leave only 0; entries at or past the end of the first part are
        /// dropped too.
        /// </summary>
        public static void FixInvalidBeats(AppModel model)
        {
            var result = new SortedDictionary<int, Beat>();
            Beat beat = null;
            for (int i = 0; i < model.Editor.Score.Parts.First().Notes.Count; i++)
            {
                if (model.Editor.Score.Beats.ContainsKey(i))
                {
                    beat = model.Editor.Score.Beats[i];
                    result.Add(i, beat);
                }
                i += beat.ToBarSizeInTick() - 1;
            }
            model.Editor.Score.Beats = result;
        }

        /// <summary>
        /// Returns true when any part has a note in its last bar, sized by the Beats entry that
        /// comes last.
        /// </summary>
        public static bool ExistsFilledPart(AppModel model)
        {
            var lastBar = model.Editor.Score.Beats.Last().Value.ToBarSizeInTick();
            foreach (var part in model.Editor.Score.Parts)
            {
                for (int i = part.Notes.Count - lastBar; i < part.Notes.Count; i++)
                {
                    if (part.Notes[i] != null) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 参照渡しを避けて Key を設定する
        /// </summary>
        public static void SetKey(int key, Part dest, int tick)
        {
            // The tick must hold a note. One new Note is put in every slot of the run, so the run
            // stays a single note by reference, and the old object is not modified, so any other
            // slot still holding it keeps its values.
            var source = dest.Notes[tick];
            Note cloned = new Note(key, source.Volume, source.Selected);
            int start = GetNoteStartPosition(dest, tick);
            int end = GetNoteEndPosition(dest, tick);
            for (int i = start; i <= end; i++)
            {
                dest.Notes[i] = cloned;
            }
        }
        /// <summary>
        /// 参照渡しを避けて Volume を設定する
        /// </summary>
        public static void SetVolume(int volume, Part dest, int tick)
        {
            // Same run replacement as SetKey, changing only the volume.
            var source = dest.Notes[tick];
            var cloned = new Note(source.Key, volume, source.Selected);
            int start = GetNoteStartPosition(dest, tick);
            int end = GetNoteEndPosition(dest, tick);
            for (int i = start; i <= end; i++)
            {
                dest.Notes[i] = cloned;
            }
        }
        /// <summary>
        /// 参照渡しを避けて Selected を設定する
        /// </summary>
        public static void SetSelection(bool selected, Part dest, int tick)
        {
            // Same run replacement, changing only the selection flag.
            var source = dest.Notes[tick];
            var cloned = new Note(source.Key, source.Volume, selected);
            int start = GetNoteStartPosition(dest, tick);
            int end = GetNoteEndPosition(dest, tick);
            for (int i = start; i <= end; i++)
            {
                dest.Notes[i] = cloned;
            }
        }
    }

    /// <summary>
    /// Pairs a note with its part index and tick, as GetNotesOnCursor returns them.
    /// </summary>
    public class NoteAndLocation
    {
        public Note Note;
        public Location Location;
    }
}
