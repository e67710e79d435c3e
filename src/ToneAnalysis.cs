/*
 * Estimates an instrument's tone from a recorded wave: how strong each harmonic is relative to the
 * fundamental, and how the fundamental's strength changes over the recording. Both public methods
 * first cut off the quiet start and end with GetActualWaveBody and split what remains into equal
 * parts. Each part then goes through GetKeynoteAndOvertonePowers, which runs an FFT, finds
 * spectrum peaks, picks the fundamental and reads the power near each multiple of it. The per-part
 * results are combined and scaled so the largest value is 1.
 */
using MathNet.Numerics.IntegralTransforms;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Numerics;

namespace NekoChord
{
    internal class ToneAnalysis
    {
        /// <summary>
        /// Returns numRatios values. Index 0 is the fundamental and index k is the (k+1)th
        /// harmonic. The values are averaged over ten slices of the trimmed wave and scaled so the
        /// largest is 1.
        /// </summary>
        public static IList<double> ExecuteForOvertones(Wave target, int numRatios)
        {
            var body = GetActualWaveBody(target.Body);
            if (body.Count == 0)
            {
                // If nothing is louder than the trim threshold, the result is a pure tone: 1 for
                // the fundamental and 0 for every harmonic.
                var result = new List<double> { 1 };
                for (int i = 1; i < numRatios; i++) result.Add(0);
                return result;
            }
            var parts = new List<short[]>();
            var partLen = body.Count / 10;
            // A new part starts at each multiple of partLen and is zero-padded if the body ends
            // inside it. For example, 1005 samples give partLen 100 and parts starting at 0, 100,
            // ..., 1000, and the last part holds only 5 real samples.
            for (int i = 0; i < body.Count; i++)
            {
                if (i == parts.Count * partLen)
                {
                    var part = new short[partLen];
                    for (int j = i; j < i + partLen && j < body.Count; j++) part[j - i] = body[j];
                    parts.Add(part);
                }
            }
            // That short eleventh part made from the remainder is dropped, so only full-length
            // parts are averaged.
            if (parts.Count > 10) parts.RemoveAt(parts.Count - 1);

            var powersList = new List<IList<double>>();
            foreach (var part in parts)
            {
                GetKeynoteAndOvertonePowers(part, target.Header.SamplingRate, numRatios, true, out double keynote, out var powers);
                powersList.Add(powers);
            }

            // Each powers list has numRatios entries, so the first one sets the length of the
            // average.
            var all = new double[powersList.First().Count];
            for (int i = 0; i < all.Length; i++)
            {
                all[i] = 0;
                foreach (var powers in powersList) all[i] += powers[i];
                all[i] /= powersList.Count;
            }

            var max = all.Max();
            for (int i = 0; i < all.Length; i++) all[i] /= max;

            return new List<double>(all);
        }

        /// <summary>
        /// Returns numRatios values that trace the fundamental's strength over consecutive equal
        /// slices of the trimmed wave, scaled so the loudest slice is 1.
        /// </summary>
        public static IList<double> ExecuteForDecays(Wave target, int numRatios)
        {
            var body = GetActualWaveBody(target.Body);
            if (body.Count == 0)
            {
                // Without audible samples the tone is treated as not decaying: every slice gets 1.
                var res = new List<double>();
                for (int i = 0; i < numRatios; i++) res.Add(1);
                return res;
            }
            var parts = new List<short[]>();
            var partLen = body.Count / numRatios;
            for (int i = 0; i < body.Count; i++)
            {
                if (i == parts.Count * partLen)
                {
                    var part = new short[partLen];
                    for (int j = i; j < i + partLen && j < body.Count; j++) part[j - i] = body[j];
                    parts.Add(part);
                }
            }
            // As in ExecuteForOvertones, a trailing part made from the remainder is dropped, which
            // leaves numRatios parts.
            if (parts.Count > numRatios) parts.RemoveAt(parts.Count - 1);

            var powers = new List<double>();
            foreach (var part in parts)
            {
                // Passing false keeps raw FFT magnitudes, so slices can be compared with each
                // other. Only the fundamental's entry is requested, and a slice with no
                // fundamental contributes 0.
                GetKeynoteAndOvertonePowers(part, target.Header.SamplingRate, 1, false, out double keynote, out var p);
                powers.Add(p[0]);
            }

            var max = powers.Max();
            for (int i = 0; i < powers.Count; i++) powers[i] /= max;
            return powers;
        }

        /// <summary>
        /// Gives the fundamental frequency of one slice (NaN if none is found) and the powers at
        /// the fundamental and its next maxOvertoneNumber-1 harmonics. When isPowerRatio is true,
        /// the spectrum and the powers are each scaled to a maximum of 1.
        /// </summary>
        private static void GetKeynoteAndOvertonePowers(short[] wave, int samplingRate, int maxOvertoneNumber, bool isPowerRatio, out double keynote, out IList<double> powers)
        {
            // size ends as the largest power of two below wave.Length, with a minimum of 2. For
            // example, 100 samples give 64, and the samples beyond size are not transformed.
            var size = 2;
            while (size * 2 < wave.Length) size *= 2;
            var complexWave = new Complex[size];
            for (int i = 0; i < complexWave.Length; i++) complexWave[i] = new Complex(wave[i], 0);
            // The transform works in place, and without scaling the magnitudes grow with size.
            Fourier.Forward(complexWave, FourierOptions.NoScaling);
            var fftResult = complexWave;
            var spectrums = FftResultToSpectrums(fftResult, samplingRate);
            if (isPowerRatio) RegulateSpectrums(spectrums);
            var spectrumPeaks = ExtractSpectrumPeaks(spectrums);
            keynote = spectrumPeaks.Count > 0 ? FindKeynote(spectrumPeaks) : double.NaN;
            if (!double.IsNaN(keynote))
            {
                powers = ExtractOvertonePowers(spectrums, keynote, maxOvertoneNumber);
                if (isPowerRatio) RegulatePowers(powers);
            }
            else
            {
                // When no fundamental is found every power is 0, which keeps the list at
                // maxOvertoneNumber entries for the callers.
                powers = new double[maxOvertoneNumber].ToList();
            }
        }

        /// <summary>
        /// Keeps the first half of the bins, below the Nyquist frequency, and pairs each magnitude
        /// with the frequency i * samplingRate / N. For 44100 Hz and N = 4096 the step is about
        /// 10.77 Hz.
        /// </summary>
        private static IList<(double Freq, double Power)> FftResultToSpectrums(Complex[] fftResult, double samplingRate)
        {
            var spectrums = new List<(double, double)>();
            var samplingPeriod = 1 / samplingRate;
            var freqInterval = 1 / (fftResult.Length * samplingPeriod);
            for (int i = 0; i < fftResult.Length / 2; i++)
            {
                var freq = freqInterval * i;
                spectrums.Add((freq, fftResult[i].Magnitude));
            }
            return spectrums;
        }

        private static void RegulateSpectrums(IList<(double Freq, double Power)> spectrums)
        {
            var maxPower = spectrums.Max(s => s.Power);
            for (int i = 0; i < spectrums.Count; i++) spectrums[i] = (spectrums[i].Freq, spectrums[i].Power / maxPower);
        }

        /// <summary>
        /// A peak is the point where the slope turns from rising to falling. The state starts as
        /// rising, so a spectrum that falls from the first bin records that bin as a peak.
        /// </summary>
        private static IList<(double Freq, double Power)> ExtractSpectrumPeaks(IList<(double Freq, double Power)> spectrums)
        {
            var peaks = new List<(double Freq, double Power)>();
            bool isIncrement = true;
            for (int i = 0; i < spectrums.Count - 1; i++)
            {
                var inclination = (spectrums[i + 1].Power - spectrums[i].Power) / (spectrums[i + 1].Freq - spectrums[i].Freq);
                if (isIncrement && inclination < 0)
                {
                    isIncrement = false;
                    peaks.Add((spectrums[i].Freq, spectrums[i].Power));
                }
                else if (!isIncrement && inclination > 0)
                {
                    isIncrement = true;
                }
            }
            if (!peaks.Any()) return peaks;
            var maxPower = peaks.Max(p => p.Power);
            // Peaks under 1% of the strongest are removed. i is stepped back after each removal so
            // the element that shifts into place is not skipped.
            for (int i = 0; i < peaks.Count; i++) if (peaks[i].Power < maxPower * 0.01) peaks.RemoveAt(i--);
            return peaks; // oredered by Freq asc (because 0 <= Freq)
        }

        /// <summary>
        /// Picks the lowest-frequency peak stronger than 60% of the strongest one, so a strong
        /// fundamental wins over a louder harmonic. Returns NaN if no peak passes, which happens
        /// when every peak power is 0.
        /// </summary>
        private static double FindKeynote(IList<(double Freq, double Power)> spectrumPeaks)
        {
            double keynote = double.NaN;
            var maxPower = spectrumPeaks.Max(p => p.Power);
            foreach (var peak in spectrumPeaks) if (peak.Power > 0.6 * maxPower)
                {
                    keynote = peak.Freq;
                    break;
                }
            return keynote;
        }
        /// <summary>
        /// Walks the spectrum once. After reaching keynote * ratio, it moves forward to the first
        /// bin where the power stops rising and records that bin's power. If keynote * (ratio + 1)
        /// comes first, it records 0 instead. It returns once maxOvertoneNumber powers are
        /// recorded, and pads with zeros if the spectrum ends early.
        /// </summary>
        private static IList<double> ExtractOvertonePowers(IList<(double, double)> spectrums, double keynote, int maxOvertoneNumber)
        {
            var overtonePowers = new List<double>();
            int ratio = 1;
            for (int i = 0; i < spectrums.Count; i++) if (spectrums[i].Item1 >= keynote * ratio)
                {
                    for (int j = i; j < spectrums.Count - 1; j++)
                    {
                        // Writing j back into i makes the outer loop resume after the bin just
                        // examined, instead of rescanning.
                        i = j;
                        if (spectrums[j].Item1 >= keynote * (ratio + 1))
                        {
                            overtonePowers.Add(0.0);
                            if (ratio < maxOvertoneNumber) ratio++;
                            else return overtonePowers;
                            break;
                        }
                        else
                        {
                            var incl = (spectrums[j + 1].Item2 - spectrums[j].Item2) / (spectrums[j + 1].Item1 - spectrums[j].Item1);
                            if (incl <= 0.0)
                            {
                                overtonePowers.Add(spectrums[j].Item2);
                                if (ratio < maxOvertoneNumber) ratio++;
                                else return overtonePowers;
                                break;
                            }
                        }
                    }
                }
            while (overtonePowers.Count() < maxOvertoneNumber) overtonePowers.Add(0.0);
            return overtonePowers;
        }

        private static void RegulatePowers(IList<double> powers)
        {
            var max = powers.Max();
            for (int i = 0; i < powers.Count; i++) powers[i] /= max;
        }
        /// <summary>
        /// Drops leading and trailing samples whose magnitude is at most 2% of the peak magnitude,
        /// and returns the inclusive slice between the first and last louder samples. A silent wave
        /// leaves from and to at -1, which gives an empty list.
        /// </summary>
        private static IList<short> GetActualWaveBody(short[] body)
        {
            // The double keeps the division below from being integer division, and the int casts
            // keep Math.Abs from overflowing on short.MinValue.
            double maxAbs = Math.Max(Math.Abs((int)body.Max()), Math.Abs((int)body.Min()));
            int from = -1;
            for (int i = 0; i < body.Length; i++) if (Math.Abs((int)body[i]) / maxAbs > 0.02) { from = i; break; }
            int to = -1;
            for (int i = body.Length - 1; i >= 0; i--) if (Math.Abs((int)body[i]) / maxAbs > 0.02) { to = i; break; }
            if (0 <= from && from < body.Length && 0 <= to && to < body.Length && from <= to) return body.Skip(from).Take(to - from + 1).ToList();
            else return new List<short>();
        }
    }
}
