/*
 * Groups a score's parts into tracks in score order. Each track holds at most one melody, two
 * chord parts and one chorus part.
 */
using System.Collections.Generic;
using System.Linq;

namespace NekoChord
{
    internal class Track
    {
        public Part Melody;
        public Part Chord1;
        public Part Chord2;
        public Part Chorus;

        /// <summary>
        /// A chorus part fills the first track without a chorus. Any other part goes to the first
        /// track, in list order, that either has no melody or has a same-instrument melody and a
        /// free chord slot, filling Melody, then Chord1, then Chord2. A part that fits nowhere
        /// starts a new track as its melody.
        /// </summary>
        public static IList<Track> Generate(Score score)
        {
            var tracks = new List<Track>();
            foreach (var part in score.Parts)
            {
                if (part.Type == PartType.Chorus)
                {
                    Track target = null;
                    foreach (var track in tracks) if (track.Chorus == null) { target = track; break; }
                    if (target == null)
                    {
                        tracks.Add(new Track());
                        target = tracks.Last();
                    }
                    target.Chorus = part;
                }
                else
                {
                    bool isFind = false;
                    foreach (var track in tracks)
                    {
                        // A track can be missing a melody only if it was created for a chorus
                        // part.
                        if (track.Melody == null)
                        {
                            track.Melody = part;
                            isFind = true;
                            break;
                        }
                        else if (track.Chord1 == null && track.Melody.Instrument == part.Instrument)
                        {
                            track.Chord1 = part;
                            isFind = true;
                            break;
                        }
                        else if (track.Chord2 == null && track.Melody.Instrument == part.Instrument)
                        {
                            track.Chord2 = part;
                            isFind = true;
                            break;
                        }
                    }
                    if (!isFind) tracks.Add(new Track { Melody = part });
                }
            }
            return tracks;
        }
    }
}
