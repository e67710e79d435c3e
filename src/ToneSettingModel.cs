/*
 * Holds tone and display settings as scalar fields plus two lists of ratios. Clone copies the
 * lists element by element into the copy's own lists, Equals compares every scalar and then the
 * lists in order, and GetHashCode hashes only the scalars.
 */
using System.Collections.Generic;
using System.Collections;

namespace NekoChord
{
    public class ToneSettingModel
    {
        public IList<double> OvertoneRatios = new List<double>();
        public IList<double> DecayRatios = new List<double>();
        public double DisplayStartPositionDls;
        public double DisplayRangeDls;
        public string DefaultInstrument;
        public TuningMode Tuning;
        public ToneSetMode ToneSetMode;
        public double DisplayStartPositionManual;
        public double DisplayRangeManual;

        /// <summary>
        /// Assigns new lists rather than clearing the old ones, so lists handed out earlier keep
        /// their old contents. The defaults give ten overtone ratios, starting with 1 and 0.5, and
        /// twenty decay ratios, all 1.
        /// </summary>
        public void SetInitialValue()
        {
            DisplayStartPositionDls = 0.05;
            DisplayRangeDls = 15.0;
            DefaultInstrument = "Piano";
            Tuning = TuningMode.Hz440;
            ToneSetMode = ToneSetMode.All;
            OvertoneRatios = new List<double> { 1, 0.5, 0, 0, 0, 0, 0, 0, 0, 0 };
            DecayRatios = new List<double> { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 };
            DisplayStartPositionManual = 0.05;
            DisplayRangeManual = 15.0;
        }

        public ToneSettingModel Clone()
        {
            // The new instance starts with empty lists from the field initializers, which the
            // loops below fill.
            var result = new ToneSettingModel
            {
                DisplayStartPositionDls = DisplayStartPositionDls,
                DisplayRangeDls = DisplayRangeDls,
                DefaultInstrument = DefaultInstrument,
                Tuning = Tuning,
                ToneSetMode = ToneSetMode,
                DisplayStartPositionManual = DisplayStartPositionManual,
                DisplayRangeManual = DisplayRangeManual,
            };
            foreach (var x in this.OvertoneRatios)
            {
                result.OvertoneRatios.Add(x);
            }
            foreach (var x in this.DecayRatios)
            {
                result.DecayRatios.Add(x);
            }
            return result;
        }

        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(this, obj)) return true;
            var other = obj as ToneSettingModel;
            if (other == null) return false;
            // The list counts are checked before the loops, so the index loops below can use
            // other's counts without running past either list.
            if (other.DisplayStartPositionDls == DisplayStartPositionDls
                && other.DisplayRangeDls == DisplayRangeDls
                && other.DefaultInstrument == DefaultInstrument
                && other.Tuning == Tuning
                && other.ToneSetMode == ToneSetMode
                && other.OvertoneRatios.Count == OvertoneRatios.Count
                && other.DecayRatios.Count == DecayRatios.Count
                && other.DisplayStartPositionManual == DisplayStartPositionManual
                && other.DisplayRangeManual == DisplayRangeManual)
            {
                for (int i = 0; i < other.OvertoneRatios.Count; i++)
                {
                    if (other.OvertoneRatios[i] != OvertoneRatios[i]) return false;
                }
                for (int i = 0; i < other.DecayRatios.Count; i++)
                {
                    if (other.DecayRatios[i] != DecayRatios[i]) return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The ratio lists are left out, so instances that differ only in their ratios share a
        /// hash; Equals still tells them apart.
        /// </summary>
        public override int GetHashCode()
        {
            return DisplayStartPositionDls.GetHashCode()
                ^ DisplayRangeDls.GetHashCode()
                ^ DefaultInstrument.GetHashCode()
                ^ Tuning.GetHashCode()
                ^ ToneSetMode.GetHashCode()
                ^ DisplayStartPositionManual.GetHashCode()
                ^ DisplayRangeManual.GetHashCode();
        }
    }
}
