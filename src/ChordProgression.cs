using System.Collections.Generic;

namespace NekoChord
{
    /// <summary>
    /// Chord progression data.
    /// </summary>
    public class ChordProgression
    {
        /// <summary>
        /// Gets or sets the format of song.
        /// </summary>
        public SongFormat Format;
        /// <summary>
        /// Sets the format of this chord progression based on the rule of ポピュラー.
        /// </summary>
        public void SetInitialValueForPopular()
        {
            Format = SongFormat.Popular;
            // A new Beat object is assigned rather than the old one changed, so code holding the
            // previous Beat keeps its old values.
            Beat = new Beat() { Numerator = Numerator._4, Denominator = Denominator._4 };
            // Clearing first makes each preset replace the parts rather than append to them, so
            // calling one again still yields the same part list.
            Parts.Clear();
            ProgressionPart a = new ProgressionPart();
            // SetInitialValue names the part "A", so the rename to Verse has to come after it or
            // the name would be overwritten.
            a.SetInitialValue();
            a.Name = Properties.Resources.Verse;
            Parts.Add(a);
            // Only the first part gets a starting primitive; the later parts begin with no
            // primitives and a max length of 16.
            Parts.Add(new ProgressionPart() { Name = Properties.Resources.PreChorus, MaxLength = 16 });
            Parts.Add(new ProgressionPart() { Name = Properties.Resources.Sabi, MaxLength = 16 });
        }
        /// <summary>
        /// Sets the format of this chord progression based on the rule of 1パート.
        /// </summary>
        public void SetInitialValueForOnePart()
        {
            Format = SongFormat.OnePart;
            Beat = new Beat() { Numerator = Numerator._4, Denominator = Denominator._4 };
            Parts.Clear();
            ProgressionPart a = new ProgressionPart();
            a.SetInitialValue();
            Parts.Add(a);
        }
        /// <summary>
        /// Sets the format of this chord progression based on the rule of 2パート.
        /// </summary>
        public void SetInitialValueForTwoPart()
        {
            Format = SongFormat.TwoPart;
            Beat = new Beat() { Numerator = Numerator._4, Denominator = Denominator._4 };
            Parts.Clear();
            ProgressionPart a = new ProgressionPart();
            a.SetInitialValue();
            Parts.Add(a);
            ProgressionPart b = new ProgressionPart() { Name = "B", MaxLength = 16 };
            Parts.Add(b);
        }
        /// <summary>
        /// Sets the format of this chord progression based on the rule of 3パート.
        /// </summary>
        public void SetInitialValueForThreePart()
        {
            Format = SongFormat.ThreePart;
            Beat = new Beat() { Numerator = Numerator._4, Denominator = Denominator._4 };
            Parts.Clear();
            ProgressionPart a = new ProgressionPart();
            a.SetInitialValue();
            Parts.Add(a);
            // This preset builds the same two parts, A and B, as the two-part one; only Format
            // tells them apart.
            ProgressionPart b = new ProgressionPart() { Name = "B", MaxLength = 16 };
            Parts.Add(b);
        }
        /// <summary>
        /// Sets the format of this chord progression based on the rule of ロンド.
        /// </summary>
        public void SetInitialValueForRondo()
        {
            Format = SongFormat.Rondo;
            Beat = new Beat() { Numerator = Numerator._4, Denominator = Denominator._4 };
            Parts.Clear();
            ProgressionPart a = new ProgressionPart();
            a.SetInitialValue();
            Parts.Add(a);
            ProgressionPart b = new ProgressionPart() { Name = "B", MaxLength = 16 };
            Parts.Add(b);
            ProgressionPart c = new ProgressionPart() { Name = "C", MaxLength = 16 };
            Parts.Add(c);
        }

        /// <summary>
        /// Gets or sets the beat.
        /// </summary>
        public Beat Beat = new Beat();
        /// <summary>
        /// Gets the collection of parts.
        /// </summary>
        public IList<ProgressionPart> Parts = new List<ProgressionPart>();
    }
}
