/*
 * Splits a sequence of chords, one chord per bar, into parallel tracks that each hold Melody,
 * Chord1 and Chord2 parts. ConvertFrom clones the input, then for each bar pads every track with
 * empty bars and hands out the bar's enabled notes: melodies to Melody, roots to Chord2, arpeggios
 * and then remaining notes to Chord1. Each note or arpeggio goes to the first track whose part is
 * still empty at that bar, and a new track is added when none is free, so the track count grows to
 * the most entries any part needs in one bar. Notes are taken highest frequency first, so higher
 * notes land on lower track indexes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NekoChord {
	namespace Legacy {
		class Track
        {
            #region 公開メソッド

            /// <summary>
            /// Chordの列をTrackの列に変換します。
            /// Version [1, 3]と互換を取るための関数で、Version 4以降は利用しないでください。
            /// </summary>
            /// <param name="chordSequence"></param>
            /// <returns></returns>
            public static IList<Track> ConvertFrom(IList<ChordModel> chordSequence)
            {
                #region FOR SURE

                // The Move helpers remove notes from the chord's lists, so they work on these
                // clones rather than on the caller's chords.
                var clone = new List<ChordModel>();
                foreach (var chord in chordSequence)
                {
                    clone.Add(chord.Clone());
                }

                #endregion

                var result = new List<Track>();

                for (int barIndex = 0; barIndex < clone.Count; barIndex++)
                {
                    // Pads every existing track to barIndex + 1 bars, so the Bars[barIndex]
                    // lookups below stay in range and a bar that adds nothing still gets an empty
                    // Bar in each track.
                    AddRequiredEmptyBars(barIndex, result);

                    var chord = clone[barIndex];

					MoveMelodyFromChordToTrack(chord, barIndex, result);
					MoveRootFromChordToTrack(chord, barIndex, result);
                    // Arpeggios run before the other notes, so they claim the free Chord1 slots at
                    // this bar first and single notes go to later tracks.
                    MoveArpeggiosFromChordToTrack(chord, barIndex, result);
                    MoveOtherNotesFromChordToTrack(chord, barIndex, result);
                }

                return result;
            }

			private static void MoveMelodyFromChordToTrack(ChordModel chord, int barIndex, IList<Track> tracks)
			{
				NoteModel note;
				// Removing until the list is empty visits notes in falling frequency; disabled
				// notes are removed too but never placed.
				while ((note = TryRemoveHighestNote(chord.Melodies)) != null)
				{
					if (note.PlayEnabled)
					{
						// 納得のいくTrackが見つかるまでこの処理を繰り返す。
						var trackFound = false;
						while (!trackFound)
						{
							// 既存のTrackの中から探す。
							foreach (var track in tracks)
							{
								if (track.Melody.Bars[barIndex].Notes.Count == 0)
								{
									track.Melody.Bars[barIndex].Notes.Add(note);
									trackFound = true;
									break;
								}
							}
							if (trackFound) break;

							// 新しくTrackを追加し、必要な数だけBarを追加する。
							tracks.Add(new Track());
							// The new track starts with empty parts, and padding gives it bars 0
							// to barIndex, so the retried search finds it free; e.g. a track first
							// needed at bar 1 gets an empty bar 0 in each part.
							AddRequiredEmptyBars(barIndex, tracks);
						}
					}
				}
			}

			private static void MoveRootFromChordToTrack(ChordModel chord, int barIndex, IList<Track> tracks)
			{
				NoteModel note;
				while ((note = TryRemoveHighestNote(chord.Roots)) != null)
				{
					if (note.PlayEnabled)
					{
						// 納得のいくTrackが見つかるまでこの処理を繰り返す。
						var trackFound = false;
						while (!trackFound)
						{
							// 既存のTrackの中から探す。
							foreach (var track in tracks)
							{
								// Roots are placed in Chord2, a separate part from the Chord1
								// slots filled by arpeggios and other notes.
								if (track.Chord2.Bars[barIndex].Notes.Count == 0)
								{
									track.Chord2.Bars[barIndex].Notes.Add(note);
									trackFound = true;
									break;
								}
							}
							if (trackFound) break;

							// 新しくTrackを追加し、必要な数だけBarを追加する。
							tracks.Add(new Track());
							AddRequiredEmptyBars(barIndex, tracks);
						}
					}
				}
			}

			private static NoteModel TryRemoveHighestNote(IList<NoteModel> notes)
			{
				if (notes.Count == 0) return null;
				var highestFrequency = notes.Max(n => n.Frequency);
				// When several notes share the highest frequency, the earliest in list order is
				// taken.
				var highestNote = notes.First(n => n.Frequency == highestFrequency);
				notes.Remove(highestNote);
				return highestNote;
			}

			private static void MoveArpeggiosFromChordToTrack(ChordModel chord, int barIndex, IList<Track> tracks)
			{
				if (chord.Arpeggios.Count == 0) return; // バグがあったので念の為early-returnしておく。
				// Arpeggios are ordered by their highest enabled frequency; -1 stands in for
				// disabled notes, so an arpeggio with none enabled sorts last.
				var arpeggios = chord.Arpeggios.OrderByDescending(a => a.Notes.Max(n => n.PlayEnabled ? n.Frequency : -1));

				foreach (var arpeggio in arpeggios)
				{
					// Only enabled notes are kept, and an arpeggio left with none is skipped.
					var notes = arpeggio.Notes.Where(n => n.PlayEnabled).ToList();

					if (notes.Count > 0)
					{
						// 納得のいくTrackが見つかるまでこの処理を繰り返す。
						var trackFound = false;
						while (!trackFound)
						{
							// 既存のTrackの中から探す。
							foreach (var track in tracks)
							{
								if (track.Chord1.Bars[barIndex].Notes.Count == 0)
								{
									// The whole filtered list becomes the bar's notes, so one
									// arpeggio fills one track's Chord1 bar.
									track.Chord1.Bars[barIndex].Notes = notes;
									trackFound = true;
									break;
								}
							}
							if (trackFound) break;

							// 新しくTrackを追加し、必要な数だけBarを追加する。
							tracks.Add(new Track());
							AddRequiredEmptyBars(barIndex, tracks);
						}
					}
				}
			}

			private static void MoveOtherNotesFromChordToTrack(ChordModel chord, int barIndex, IList<Track> tracks)
			{
				NoteModel note;
				while ((note = TryRemoveHighestNote(chord.Notes)) != null)
				{
					if (note.PlayEnabled)
					{
						// 納得のいくTrackが見つかるまでこの処理を繰り返す。
						var trackFound = false;
						while (!trackFound)
						{
							// 既存のTrackの中から探す。
							foreach (var track in tracks)
							{
								// A Chord1 slot already holding an arpeggio has a nonzero count
								// and is passed over.
								if (track.Chord1.Bars[barIndex].Notes.Count == 0)
								{
									track.Chord1.Bars[barIndex].Notes.Add(note);
									trackFound = true;
									break;
								}
							}
							if (trackFound) break;

							// 新しくTrackを追加し、必要な数だけBarを追加する。
							tracks.Add(new Track());
							AddRequiredEmptyBars(barIndex, tracks);
						}
					}
				}
			}

			/// <summary>
			/// Grows every part of every track to at least barIndex + 1 bars; e.g. with barIndex 2
			/// a track holding 1 bar gets new bars at 1 and 2, while longer parts are left as they
			/// are.
			/// </summary>
			private static void AddRequiredEmptyBars(int barIndex, IList<Track> target)
			{
				for (var i = 0; i < target.Count; i++)
				{
					while (target[i].Melody.Bars.Count <= barIndex) target[i].Melody.Bars.Add(new Bar());
					while (target[i].Chord1.Bars.Count <= barIndex) target[i].Chord1.Bars.Add(new Bar());
					while (target[i].Chord2.Bars.Count <= barIndex) target[i].Chord2.Bars.Add(new Bar());
				}
			}

			#endregion

			#region クラス変数・プロパティー

			/// <summary>
			/// Parts start with no bars; AddRequiredEmptyBars adds them.
			/// </summary>
			public Part Melody = new Part();
            public Part Chord1 = new Part();
            public Part Chord2 = new Part();

			#endregion
		}
    }
}
