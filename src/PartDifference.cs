/*
 * Compares an old and a current version of a part, index by index in their note lists, and returns
 * runs of change as Difference records. Both lists are padded with nulls to the same length, so
 * each index can be classed as Added, Removed, Modified, Replaced or Same. Separators are put
 * after the index where the earlier of the two notes at the current position ends. Each run
 * between separators then becomes one record, typed by its first entry; Same runs yield no record.
 */
using System.Collections.Generic;

namespace NekoChord
{
	public class PartDifference
	{
		public static IList<Difference> Extract(Part old, Part current)
		{
			// Padding below is done on these clones, not on the parts the caller passed in.
			var oldClone = old.Clone();
			var cloneOfCurrent = current.Clone();

			// Equal lengths keep the indexes aligned; an extra tail in current then reads as
			// Added, and an extra tail in old as Removed.
			while (oldClone.Notes.Count < cloneOfCurrent.Notes.Count)
			{
				oldClone.Notes.Add(null);
			}

			while (cloneOfCurrent.Notes.Count < oldClone.Notes.Count)
			{
				cloneOfCurrent.Notes.Add(null);
			}


			// A separator entry (null) closes a run, so later grouping needs one after every run,
			// including the last.
			var differences = new List<DifferenceType?>(); // null means separator

			// The first run ends at the smaller end position of the note at index 0 in either
			// part; for example, ends of 3 and 5 give a separator after index 3.
			int nextSeparatorPos = System.Math.Min
				(ModelUtil.GetNoteEndPosition(cloneOfCurrent, 0),
				ModelUtil.GetNoteEndPosition(oldClone, 0));

			for (int i = 0; i < cloneOfCurrent.Notes.Count; i++)
			{
				if (cloneOfCurrent.Notes[i] != null && oldClone.Notes[i] == null)
				{
					differences.Add(DifferenceType.Added);
				}
				else if (cloneOfCurrent.Notes[i] == null && oldClone.Notes[i] != null)
				{
					differences.Add(DifferenceType.Removed);
				}
				else if (cloneOfCurrent.Notes[i] != null && oldClone.Notes[i] != null)
				{
					var newStart = ModelUtil.GetNoteStartPosition(cloneOfCurrent, i);
					var newEnd = ModelUtil.GetNoteEndPosition(cloneOfCurrent, i);
					var oldStart = ModelUtil.GetNoteStartPosition(oldClone, i);
					var oldEnd = ModelUtil.GetNoteEndPosition(oldClone, i);

					// Different start or end means the note's span changed, which is reported as
					// Replaced and not Modified.
					if (oldStart == newStart && oldEnd == newEnd)
					{
						var keydiff = cloneOfCurrent.Notes[i].Key - oldClone.Notes[i].Key;
						var voldiff = cloneOfCurrent.Notes[i].Volume - oldClone.Notes[i].Volume;

						if (keydiff == 0 && voldiff == 0)
						{
							differences.Add(DifferenceType.Same);
						}
						else
						{
							differences.Add(DifferenceType.Modified);
						}
					}
					else
					{
						differences.Add(DifferenceType.Replaced);
					}
				}
				else
				{
					// Both null is an aligned rest and counts as unchanged.
					differences.Add(DifferenceType.Same);
				}

				if (i == nextSeparatorPos)
				{
					differences.Add(null);
					// Stays at MaxValue when i is the last index, so no further separator is
					// scheduled.
					nextSeparatorPos = int.MaxValue;

					if (i + 1 < cloneOfCurrent.Notes.Count)
					{
						// The next boundary is the earlier end of the two notes at i + 1; from the
						// example, index 4 starts the next run.
						nextSeparatorPos = ModelUtil.GetNoteEndPosition(cloneOfCurrent, i + 1);
					}

					if (i + 1 < oldClone.Notes.Count)
					{
						nextSeparatorPos = System.Math.Min(nextSeparatorPos, ModelUtil.GetNoteEndPosition(oldClone, i + 1));
					}
				}
			}

			var diffs = new List<Difference>();

			int offset = 0;

			while (differences.Count > 0)
			{
				// The whole run takes the type of its first entry, whatever the entries after it
				// were.
				var diff = differences[0].Value;

				int length = 0;

				while (differences[0] != null)
				{
					differences.RemoveAt(0);
					length++;
				}

				// Drops the separator so the next pass starts at the next run.
				differences.RemoveAt(0);

				switch (diff)
				{
					case DifferenceType.Added:
						diffs.Add
						(new Difference
						{
							Type = DifferenceType.Added,
							Start = offset,
							Length = length,
							Key = cloneOfCurrent.Notes[offset].Key,
							KeyDelta = 0,
							VolumeDelta = 0,
						}
						);
						break;
					case DifferenceType.Removed:
						diffs.Add
						(new Difference
						{
							Type = DifferenceType.Removed,
							Start = offset,
							Length = length,
							Key = oldClone.Notes[offset].Key,
							KeyDelta = 0,
							VolumeDelta = 0,
						}
						);
						break;
					case DifferenceType.Modified:
						if (cloneOfCurrent.Notes[offset] != null && oldClone.Notes[offset] != null)
						{
							diffs.Add
							(new Difference
							{
								Type = DifferenceType.Modified,
								Start = offset,
								Length = length,
								Key = cloneOfCurrent.Notes[offset].Key,
								KeyDelta = cloneOfCurrent.Notes[offset].Key - oldClone.Notes[offset].Key,
								VolumeDelta = cloneOfCurrent.Notes[offset].Volume - oldClone.Notes[offset].Volume,
							}
							);
						}
						break;
					case DifferenceType.Replaced:
						diffs.Add
						(new Difference
						{
							Type = DifferenceType.Replaced,
							Start = offset,
							Length = length,
							Key = oldClone.Notes[offset].Key,
							KeyDelta = 0,
							VolumeDelta = 0,
						}
						);
						break;
				}

				// Start of the next run equals the sum of all earlier run lengths, Same runs
				// included.
				offset += length;
			}

			return diffs;
		}
	}

	public class Difference
	{
		public DifferenceType Type;

		/// <summary>
		/// Start and Length count indexes in the padded note lists; KeyDelta and VolumeDelta are
		/// set only for Modified.
		/// </summary>
		public int Start;

		public int Length;

		public int Key;
		public int KeyDelta;
		public int VolumeDelta;
	}
}
