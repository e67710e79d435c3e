/*
 * Covers how a score's parts are grouped into export tracks, how legacy chord models become
 * per-bar parts, and how PartDifference describes the note spans that changed between two versions
 * of a part.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace NekoChord.Tests
{
    public class ScoreTests
    {
        /// <summary>
        /// Notes is a list of null slots, one per tick, so Put can assign by index.
        /// </summary>
        private static Part NewPart(string name, PartType type, string instrument, int length = 0) =>
            new Part { Name = name, Type = type, Instrument = instrument, Notes = Enumerable.Repeat<Note>(null, length).ToList() };

        private static void Put(Part part, int start, int length, int key, int volume = 10)
        {
            var note = new Note(key, volume, false);
            for (int i = start; i < start + length; i++) part.Notes[i] = note;
        }

        [Fact]
        public void ExportTracksGroupPartsOfOneInstrumentAndGiveEachTrackOneChorus()
        {
            var score = new Score();
            foreach (var (name, type, instrument) in new[]
            {
                ("c1", PartType.Chorus, "song"), ("a", PartType.Melody, "Piano"), ("b", PartType.Chord, "Piano"),
                ("f", PartType.Chord, "Flute"), ("d", PartType.Root, "Piano"), ("e", PartType.Chord, "Piano"),
                ("c2", PartType.Chorus, "song"),
            })
            {
                score.Parts.Add(NewPart(name, type, instrument));
            }

            // Piano's melody, chord and root parts fill the first track's Melody, Chord1 and
            // Chord2; the Flute chord and the leftover Piano chord each start a new track in its
            // Melody slot, and the two Chorus parts go to the first two tracks in order.
            var tracks = Track.Generate(score);

            Assert.Equal(new[] { "a b d c1", "f - - c2", "e - - -" },
                tracks.Select(t => string.Join(" ", new[] { t.Melody, t.Chord1, t.Chord2, t.Chorus }.Select(p => p?.Name ?? "-"))));
        }

        [Fact]
        public void LegacyChordsBecomeOneBarPerChordSpreadOverParallelTracks()
        {
            Legacy.NoteModel N(double frequency, bool enabled = true) => new Legacy.NoteModel { Frequency = frequency, PlayEnabled = enabled };
            var first = new Legacy.ChordModel
            {
                Melodies = { N(440), N(660) },
                Roots = { N(220) },
                Notes = { N(330), N(550, false) },
                Arpeggios =
                {
                    new Legacy.ArpeggioModel { Notes = { N(100, false) } },
                    new Legacy.ArpeggioModel { Notes = { N(262), N(392) } },
                },
            };
            var chords = new List<Legacy.ChordModel> { first, new Legacy.ChordModel { Melodies = { N(880) } }, new Legacy.ChordModel() };

            // Each legacy chord becomes one bar in every track, so three chords give three bars
            // and the empty third chord gives empty bars; disabled notes are dropped, the arpeggio
            // left empty by that is unused, and the enabled arpeggio fills the first track's
            // Chord1.
            var tracks = Legacy.Track.ConvertFrom(chords);

            string Bars(Legacy.Part part) => string.Join("|", part.Bars.Select(b => string.Join(",", b.Notes.Select(n => n.Frequency))));
            Assert.Equal(new[] { "660|880| 262,392|| 220||", "440|| 330|| ||" },
                tracks.Select(t => Bars(t.Melody) + " " + Bars(t.Chord1) + " " + Bars(t.Chord2)));
            // The caller's chords are left as they were.
            Assert.Equal(2, first.Melodies.Count);
            Assert.Equal(2, first.Notes.Count);
        }

        [Fact]
        public void PartDifferenceReportsEachChangedNoteSpan()
        {
            var old = NewPart("old", PartType.Melody, "Piano", 480);
            Put(old, 0, 96, 60);
            Put(old, 96, 96, 48);
            Put(old, 288, 192, 52);
            var current = NewPart("new", PartType.Melody, "Piano", 384);
            Put(current, 0, 96, 60);
            Put(current, 96, 96, 50, volume: 12);
            Put(current, 192, 96, 55);
            Put(current, 288, 96, 52);

            // The old part holds 60, 48, a rest and 52 for 192 ticks, 480 in all; the new one
            // raises 48 to 50 and volume 10 to 12 (deltas 2 and 2), fills the rest with 55, and
            // stops at 384, leaving 96 old ticks beyond it.
            var differences = PartDifference.Extract(old, current);

            // Same span first (not listed), then a retuned note, a new note, a shortened note
            // and, past the end of the shorter part, what remains of the old note.
            Assert.Equal(new[]
            {
                "Modified 96+96 key 50 delta 2/2",
                "Added 192+96 key 55 delta 0/0",
                "Replaced 288+96 key 52 delta 0/0",
                "Removed 384+96 key 52 delta 0/0",
            }, differences.Select(d => $"{d.Type} {d.Start}+{d.Length} key {d.Key} delta {d.KeyDelta}/{d.VolumeDelta}"));
        }
    }
}
