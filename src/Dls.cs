/*
 * Reads a DLS sound-bank file from disk and turns it into instruments, each with 108 key slots
 * that hold a waveform resampled to 22050 Hz and tuned for that slot. Parse checks the RIFF
 * header, then ParseBody walks the top-level items to collect the instrument list (a name plus key
 * ranges that point into the wave pool) and the wave pool (name, sample rate, loop points and
 * samples). The Parse helpers read forward through the shared stream, while the Look helpers peek
 * at a header and rewind it so the caller can choose a parser by id. Each instrument is then built
 * on its own task: keys are matched to regions, the recorded note is derived from the wave's name
 * by GetKey, and TransformWaveLength resamples twice, once to the fixed rate and once by frequency
 * ratio. Empty keys are filled by transposing a neighbouring filled key, and instruments without
 * any usable wave are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using NekoChord.Properties;

namespace NekoChord
{
    // Downloadable Sound
    public class Dls
    {
        /// <summary>
        /// Offset added to the 0-based key slot index before it is compared with a region's key
        /// range, so slot 0 is looked up as region key 12 and slot 107 as region key 119.
        /// </summary>
        const int KeyDistanceSolrivikToDls = 12;

        /// <summary>
        /// Output sample rate for every waveform. Each wave is first resampled by 22050 divided by
        /// its own rate, so a 44100 Hz wave gets ratio 0.5 and ends up with half as many samples,
        /// while an 11025 Hz wave gets ratio 2 and twice as many.
        /// </summary>
        public const int SamplingRate = 22050;

        /// <summary>
        /// After Parse returns this holds only the instruments that got at least one waveform, in
        /// the order the file listed them, with the dropped ones removed rather than left as null.
        /// </summary>
        public Instrument[] Instruments;

        /// <summary>
        /// Builds the whole collection synchronously from the file path. Any structural problem in
        /// the file surfaces as an Exception carrying Resources.UnknownDlsFormat, and so does a
        /// wave name that GetKey can match to a pattern but not parse. The path string itself is
        /// also consulted later, for the per-file tuning cases.
        /// </summary>
        public static Dls Parse(string file)
        {
            var dls = new Dls();
            // The StreamReader is used only for its BaseStream; all reads are raw bytes and no
            // text is ever decoded through the reader. Because the wait for the instrument tasks
            // happens inside this using block, the file stays open until every task has finished.
            using (var reader = new StreamReader(file))
            {
                // Must run first: it consumes the 12-byte RIFF header, so ParseBody starts on the
                // first item inside the DLS form.
                ParseHeader(reader.BaseStream);
                // Yields the instrument descriptions in file order and the wave pool in the order
                // its wave lists appear; a region's number is used directly as an index into that
                // pool.
                ParseBody(reader.BaseStream, out var instruments, out var wavePool);

                // One slot per parsed instrument, so each task writes only its own index and no
                // locking is needed; a task that rejects its instrument stores null there, and
                // those nulls are removed after the wait.
                dls.Instruments = new Instrument[instruments.Length];
                var tasks = new List<Task>();
                // One task is started per instrument; the tasks share the instruments and wavePool
                // arrays only for reading.
                for (int i = 0; i < instruments.Length; i++)
                {
                    // A C# for loop shares one variable across iterations, so capturing i directly
                    // would let a task read whatever value i had when it ran, possibly
                    // instruments.Length; copying it into nth gives each lambda its own index.
                    var nth = i;
                    tasks.Add(Task.Run(() =>
                    {
                        // Keys starts all null; a slot stays null until a region covers it, and
                        // the fill pass below replaces every remaining null.
                        dls.Instruments[nth] = new Instrument()
                        {
                            Name = instruments[nth].instrumentName,
                            Keys = new Waveform[108],
                        };
                        // k is the slot index that the final waveform is stored under; it is never
                        // changed by the tuning cases further down, which alter only the target
                        // frequency.
                        for (int k = 0; k < 108; k++)
                        {
                            // -1 marks that no region covers this slot; the index check below then
                            // skips it, leaving Keys[k] null for the fill pass.
                            var number = -1;
                            // Regions are scanned in file order and the first whose inclusive
                            // range contains k + 12 wins, so where ranges overlap the later
                            // regions are never used for that slot. Example: a region spanning
                            // keys 36 to 47 supplies slots 24 through 35.
                            foreach (var region in instruments[nth].regions)
                            {
                                if (region.start <= k + KeyDistanceSolrivikToDls && k + KeyDistanceSolrivikToDls <= region.end)
                                {
                                    number = region.number;
                                    break;
                                }
                            }
                            // The region's wave index must fall inside the pool; an index past the
                            // end leaves this slot empty instead of failing the file.
                            if (0 <= number && number < wavePool.Length)
                            {
                                // The tone (fine tune) value from the wave sample chunk is
                                // discarded here; tuning comes only from the note in the wave's
                                // name.
                                var (waveName, sampleRate, loopType, loopStartPoint, loopLength, _, wave) = wavePool[number];
                                // Ratio used by the first resampling; it is also reused below to
                                // rescale the loop points, which are stored in source samples.
                                var ratio = (double)SamplingRate / sampleRate;
                                // This first pass normalises the sample rate only; pitch is still
                                // the recorded pitch at this point.
                                var waveL = TransformWaveLength(wave, ratio);
                                // The recorded note is taken from the wave's INFO name, not from
                                // the region or the wave sample chunk; GetKey returns -1 when no
                                // known naming pattern matches.
                                var trueKey = GetKey(waveName);
                                // One unrecognised wave name rejects the whole instrument: the
                                // slot is nulled and the key loop ends, and the null check after
                                // the loop then returns before the empty-key and fill passes.
                                if (trueKey < 0)
                                {
                                    dls.Instruments[nth] = null;
                                    break;
                                }
                                // trueKey must index Frequency.Of; a parsed key outside that table
                                // leaves this slot empty rather than throwing.
                                if (0 <= trueKey && trueKey < Frequency.Of.Length)
                                {
                                    // key starts as the slot itself and is moved by whole octaves
                                    // in the cases below. The file tests use Contains on the full
                                    // path, so "01." or "03." anywhere in it, including a folder
                                    // name, selects those cases, and the instrument tests compare
                                    // the INAM name exactly.
                                    var key = k;
                                    // 特殊処理
                                    /* 音律01 */
                                    if (file.Contains("01.") && dls.Instruments[nth].Name == "Lute" && Pitch.ToOcturve(key) >= 4)
                                    {
                                        // For "01." files an instrument named Lute at
                                        // Pitch.ToOcturve(key) of 4 or more is tuned with a key
                                        // one octave lower, via Pitch.ToLowerOcturve.
                                        key = Pitch.ToLowerOcturve(key);
                                    }
                                    /* 音律03 */
                                    if (file.Contains("03."))
                                    {
                                        // In "03." files Lute and Ukulele share this case. The
                                        // octave is read once before any change, so the test that
                                        // follows still sees the original octave, while the
                                        // relative key is read after the possible lowering.
                                        if (dls.Instruments[nth].Name == "Lute" || dls.Instruments[nth].Name == "Ukulele")
                                        {
                                            var octurve = Pitch.ToOcturve(key);
                                            if (octurve >= 4)
                                            {
                                                key = Pitch.ToLowerOcturve(key);
                                            }
                                            // Taken from the key after the possible lowering
                                            // above, so the two tests below combine the original
                                            // octave with the new relative key.
                                            var relatieKey = Pitch.ToRelativeKey(key);
                                            // An octave of 4 or more with relative key 4 was just
                                            // lowered and is raised again here with
                                            // Pitch.ToUpperOcturve; an octave-3 key with relative
                                            // key 5 to 11 was not lowered above and is lowered
                                            // here instead. The branches are exclusive, so each
                                            // key changes at most once in this step.
                                            if (octurve >= 4 && relatieKey == 4)
                                            {
                                                key = Pitch.ToUpperOcturve(key);
                                            }
                                            else if (octurve == 3 && (5 <= relatieKey && relatieKey <= 11))
                                            {
                                                key = Pitch.ToLowerOcturve(key);
                                            }
                                        }
                                    }
                                    // For "03." files every Mandolin key is tuned one octave
                                    // lower, with no octave or note condition.
                                    if (file.Contains("03.") && dls.Instruments[nth].Name == "Mandolin")
                                    {
                                        key = Pitch.ToLowerOcturve(key);
                                    }
                                    // Applies in every file: a Harp key whose relative key is 4 is
                                    // tuned an octave higher.
                                    if (dls.Instruments[nth].Name == "Harp" && Pitch.ToRelativeKey(key) == 4)
                                    {
                                        key = Pitch.ToUpperOcturve(key);
                                    }
                                    // Applies in every file: Chime keys with relative key 9, 10 or
                                    // 11 are tuned an octave higher; other keys are left alone.
                                    if (dls.Instruments[nth].Name == "Chime")
                                    {
                                        var relatieKey = Pitch.ToRelativeKey(key);
                                        if (9 <= relatieKey && relatieKey <= 11)
                                        {
                                            key = Pitch.ToUpperOcturve(key);
                                        }
                                    }
                                    // In "03." files a Flute key with relative key 4 at octave 2
                                    // or above is raised an octave; the octave is read from key as
                                    // already adjusted above.
                                    if (file.Contains("03.") && dls.Instruments[nth].Name == "Flute" && Pitch.ToRelativeKey(key) == 4 && Pitch.ToOcturve(key) >= 2)
                                    {
                                        key = Pitch.ToUpperOcturve(key);
                                    }
                                    // freqTo is the frequency the sample was recorded at; the
                                    // resample ratio below divides it by the frequency of the
                                    // (possibly shifted) target key.
                                    var freqTo = Frequency.Of[trueKey];
                                    // The three thresholds are not exclusive, so the deductions
                                    // add up: a key at or above Pitch.ToAbsoluteKey(6, 11) loses
                                    // 28 + 25 + 8 = 61 from freqTo, one between (6, 9) and (6, 11)
                                    // loses 53, and one from (5, 7) up to (6, 9) loses 28. The
                                    // tests compare the adjusted key, not the slot k.
                                    if (file.Contains("01.") && dls.Instruments[nth].Name == "Flute")
                                    {
                                        if (key >= Pitch.ToAbsoluteKey(5, 7))
                                        {
                                            freqTo -= 28;
                                        }
                                        if (key >= Pitch.ToAbsoluteKey(6, 9))
                                        {
                                            freqTo -= 25;
                                        }
                                        if (key >= Pitch.ToAbsoluteKey(6, 11))
                                        {
                                            freqTo -= 8;
                                        }
                                    }
                                    // Target frequency of the adjusted key, which now stands in
                                    // for slot k.
                                    var freq = Frequency.Of[key];
                                    // A target above the recorded note gives a ratio below 1, so
                                    // the wave gets shorter and, played at the fixed rate, sounds
                                    // higher. Example: recorded at 440 and targeted at 880 gives
                                    // 0.5, halving the sample count.
                                    var ratioF = freqTo / freq;
                                    // The second pass works on the already rate-normalised wave.
                                    // Each call also applies TransformWaveLength's smoothing
                                    // filter, so a stored key waveform has been filtered twice.
                                    var waveF = TransformWaveLength(waveL, ratioF);
                                    // Loop type 0 maps to Continue and any other value, including
                                    // the -1 from a wave with no loop record, maps to Release.
                                    // Loop points are multiplied by both ratios because both
                                    // passes stretch the time axis, and the int cast truncates: a
                                    // start of 1000 with ratios 0.5 and 0.5 becomes 250, and 999
                                    // with the same ratios becomes 249.
                                    dls.Instruments[nth].Keys[k] = new Waveform
                                    {
                                        Data = waveF,
                                        LoopType = loopType == 0 ? LoopType.Continue : LoopType.Release,
                                        LoopStartIndex = (int)(loopStartPoint * ratio * ratioF),
                                        LoopLength = (int)(loopLength * ratio * ratioF),
                                    };
                                }
                            }
                        }
                        // Reached after the key loop; a null here means an unrecognised wave name
                        // rejected the instrument, and the task ends without filling.
                        if (dls.Instruments[nth] == null)
                        {
                            return;
                        }
                        // 空白チェック
                        if (!dls.Instruments[nth].Keys.Any(w => w != null))
                        {
                            // No region covered any of the 108 slots, so the instrument is
                            // rejected. This check also guarantees at least one filled key, which
                            // the fill pass below depends on to always find a source.
                            dls.Instruments[nth] = null;
                            return;
                        }
                        // 音がない鍵盤に近い音から移調して補完
                        for (int k = 0; k < 108; k++)
                        {
                            // The downward search below finds the slot filled in the previous
                            // iteration, so a run of empty keys is filled as a chain, each
                            // transposed from its neighbour. Only empty slots below the lowest
                            // original key search upward, and only the first of them: once slot 0
                            // is filled, slot 1 finds slot 0 below it.
                            if (dls.Instruments[nth].Keys[k] == null)
                            {
                                // Index -1 with a null waveform means no source has been found
                                // yet.
                                var kw = (-1, (Waveform)null);
                                for (int i = k - 1; i >= 0; i--)
                                {
                                    if (dls.Instruments[nth].Keys[i] != null)
                                    {
                                        kw = (i, dls.Instruments[nth].Keys[i]);
                                        break;
                                    }
                                }
                                // Only slots with nothing filled below them get here. The earlier
                                // any-key check ensures the upward search then finds a filled
                                // slot.
                                if (kw.Item1 < 0)
                                {
                                    for (int i = k + 1; i < 108; i++)
                                    {
                                        if (dls.Instruments[nth].Keys[i] != null)
                                        {
                                            kw = (i, dls.Instruments[nth].Keys[i]);
                                            break;
                                        }
                                    }
                                }
                                // Both lookups use slot numbers directly as indexes into
                                // Frequency.Of, unlike the first pass, which used the adjusted
                                // key.
                                var freqFrom = Frequency.Of[kw.Item1];
                                var freqTo = Frequency.Of[k];
                                // Same direction as in the first pass: a source below the target
                                // gives a ratio under 1 and a shorter wave. Example: a 220 source
                                // copied to a 440 slot gives 0.5.
                                var ratioF = freqFrom / freqTo;
                                var waveF = Dls.TransformWaveLength(kw.Item2.Data, ratioF);
                                // The source is already at 22050 Hz, so the loop points are scaled
                                // by the frequency ratio alone, and the loop type is copied from
                                // the source.
                                dls.Instruments[nth].Keys[k] = new Waveform()
                                {
                                    Data = waveF,
                                    LoopType = kw.Item2.LoopType,
                                    LoopStartIndex = (int)(kw.Item2.LoopStartIndex * ratioF),
                                    LoopLength = (int)(kw.Item2.LoopLength * ratioF),
                                };
                            }
                        }
                    }));
                }
                // Parse blocks the calling thread here until every instrument task is done, so the
                // returned object is complete and the file is still open while the tasks run.
                var task = Task.WhenAll(tasks);
                while (!task.IsCompleted) { }
                // A step that failed fails the whole file, not just a half-built instrument.
                task.GetAwaiter().GetResult();
                // 音がない楽器を取り除く
                var validInstruments = new List<Instrument>();
                // Rebuilds the array without the nulls left by rejected instruments, keeping file
                // order, so callers never see null entries.
                foreach (var inst in dls.Instruments)
                {
                    if (inst != null)
                    {
                        validInstruments.Add(inst);
                    }
                }
                dls.Instruments = validInstruments.ToArray();
            }
            // Instruments can be an empty array if every instrument was rejected; Parse does not
            // treat that as an error.
            return dls;
        }

        /// <summary>
        /// Maps a wave's name to a key number by testing naming patterns in a fixed order; the
        /// first pattern that matches decides, so moving a branch can change results for names that
        /// several patterns accept. Each branch pulls an octave digit and a note out of the name,
        /// turns the note into a semitone offset, and passes both to Pitch.ToAbsoluteKey with a
        /// branch-specific octave shift. A matched name that cannot be parsed throws; a name that
        /// matches nothing returns -1, which makes Parse reject the instrument.
        /// </summary>
        private static int GetKey(string name)
        {
            // Piano
            if (Regex.IsMatch(name, @"Piano_[0-9][A-G](_|#_)Renew"))
            {
                // The pattern "_.+_" is greedy and runs from the first underscore to the last, so
                // "Piano_4C#_Renew" yields "_4C#_" and then "4C#": octave 4 and semitone 1. An
                // extra underscore earlier in the name would widen the match so that the first
                // character is no longer the digit, and the parse would throw.
                var noteName = Regex.Match(name, "_.+_").Value.Replace("_", "");
                if (int.TryParse(noteName.Substring(0, 1), out var octurve))
                {
                    int relativeKey;
                    switch (noteName.Substring(1))
                    {
                        case "C":
                            relativeKey = 0;
                            break;
                        case "C#":
                            relativeKey = 1;
                            break;
                        case "D":
                            relativeKey = 2;
                            break;
                        case "D#":
                            relativeKey = 3;
                            break;
                        case "E":
                            relativeKey = 4;
                            break;
                        case "F":
                            relativeKey = 5;
                            break;
                        case "F#":
                            relativeKey = 6;
                            break;
                        case "G":
                            relativeKey = 7;
                            break;
                        case "G#":
                            relativeKey = 8;
                            break;
                        case "A":
                            relativeKey = 9;
                            break;
                        case "A#":
                            relativeKey = 10;
                            break;
                        case "B":
                            relativeKey = 11;
                            break;
                        default:
                            throw new Exception(Resources.UnknownDlsFormat);
                    }
                    // Piano names are used with their written octave unchanged.
                    return Pitch.ToAbsoluteKey(octurve, relativeKey);
                }
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // リラ
            if (Regex.IsMatch(name, @"lyra_[0-9][A-G]_Renew"))
            {
                // Same greedy extraction as the piano branch; the pattern allows only naturals, so
                // the note is a single letter.
                var noteName = Regex.Match(name, "_.+_").Value.Replace("_", "");
                if (int.TryParse(noteName.Substring(0, 1), out var octurve))
                {
                    int relativeKey;
                    switch (noteName.Substring(1))
                    {
                        case "C":
                            relativeKey = 0;
                            break;
                        case "D":
                            relativeKey = 2;
                            break;
                        case "E":
                            relativeKey = 4;
                            break;
                        case "F":
                            relativeKey = 5;
                            break;
                        case "G":
                            relativeKey = 7;
                            break;
                        case "A":
                            // A and B get negative offsets here, so they are counted below the C
                            // of the same octave digit; with the octave shift below,
                            // "lyra_4A_Renew" becomes Pitch.ToAbsoluteKey(3, -3).
                            relativeKey = -3;
                            break;
                        case "B":
                            relativeKey = -1;
                            break;
                        default:
                            throw new Exception(Resources.UnknownDlsFormat);
                    }
                    // Lyra names are shifted down one octave from the written digit.
                    return Pitch.ToAbsoluteKey(octurve - 1, relativeKey);
                }
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // リュート
            if (Regex.IsMatch(name, @"lute_[a-g][0-9]"))
            {
                // Everything after the first underscore is kept, so "lute_c3" gives "c3": letter
                // first, octave after. Any trailing text after the digit makes the octave parse
                // fail and the branch throw.
                var noteName = Regex.Match(name, @"_.+").Value.Replace("_", "");
                if (int.TryParse(noteName.Substring(1), out var octurve))
                {
                    int relativeKey;
                    switch (noteName.Substring(0, 1))
                    {
                        case "c":
                            relativeKey = 0;
                            break;
                        case "d":
                            relativeKey = 2;
                            break;
                        case "e":
                            relativeKey = 4;
                            break;
                        case "f":
                            relativeKey = 5;
                            break;
                        case "g":
                            relativeKey = 7;
                            break;
                        case "a":
                            relativeKey = 9;
                            break;
                        case "b":
                            relativeKey = 11;
                            break;
                        default:
                            throw new Exception(Resources.UnknownDlsFormat);
                    }
                    // This lowercase lute naming is shifted up one octave, so "lute_c3" becomes
                    // Pitch.ToAbsoluteKey(4, 0).
                    return Pitch.ToAbsoluteKey(octurve + 1, relativeKey);
                }
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // チェロ
            if (Regex.IsMatch(name, @"Cello_vt_[0-9][A-G](_|#_)Renew"))
            {
                // The extraction pattern includes the octave digit and the separator, so
                // "Cello_vt_3G#_Renew" yields "_3G#_" and then "3G#"; this stays exact even if
                // other underscores appear elsewhere in the name.
                var noteName = Regex.Match(name, @"_[0-9][A-G](_|#_)").Value.Replace("_", "");
                if (int.TryParse(noteName.Substring(0, 1), out var octurve))
                {
                    int relativeKey;
                    switch (noteName.Substring(1))
                    {
                        case "C":
                            relativeKey = 0;
                            break;
                        case "C#":
                            relativeKey = 1;
                            break;
                        case "D":
                            relativeKey = 2;
                            break;
                        case "D#":
                            relativeKey = 3;
                            break;
                        case "E":
                            relativeKey = 4;
                            break;
                        case "F":
                            relativeKey = 5;
                            break;
                        case "F#":
                            relativeKey = 6;
                            break;
                        case "G":
                            relativeKey = 7;
                            break;
                        case "G#":
                            relativeKey = 8;
                            break;
                        case "A":
                            relativeKey = 9;
                            break;
                        case "A#":
                            relativeKey = 10;
                            break;
                        case "B":
                            relativeKey = 11;
                            break;
                        default:
                            throw new Exception(Resources.UnknownDlsFormat);
                    }
                    // Cello vt names are shifted down one octave.
                    return Pitch.ToAbsoluteKey(octurve - 1, relativeKey);
                }
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // フルート
            if (Regex.IsMatch(name, @"FLUTE[1-9][0-9]A"))
            {
                // Takes the first two-digit run starting at 1 to 9 in the name, so "FLUTE60A"
                // yields 60. That number is passed as the second argument with -1 as the first,
                // unlike the other branches, which pass a semitone of 0 to 11.
                if (int.TryParse(Regex.Match(name, @"[1-9][0-9]").Value.Substring(0, 2), out var octurve))
                {
                    return Pitch.ToAbsoluteKey(-1, octurve);
                }
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // オーボエ
            if (Regex.IsMatch(name, @"Oboe[cC][0-9]"))
            {
                // Takes the first digit anywhere in the name as the octave and always uses
                // semitone 0, so any digit placed before the "Oboe" part would be read instead.
                if (int.TryParse(Regex.Match(name, @"[0-9]").Value, out var octurve))
                {
                    return Pitch.ToAbsoluteKey(octurve, 0);
                }
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // バイオリン
            if (Regex.IsMatch(name, @"[0-9]+_Viollin_long_[0-9][A-G](#|)"))
            {
                // Regex.Match returns the first "_digit letter" run, so "12_Viollin_long_4C#"
                // yields "_4C#" and then "4C#"; the leading number is not matched because it is
                // followed by an underscore, not a letter.
                var noteName = Regex.Match(name, @"_[0-9][A-G](#|)").Value.Replace("_", "");
                if (int.TryParse(noteName.Substring(0, 1), out var octurve))
                {
                    int relativeKey;
                    switch (noteName.Substring(1))
                    {
                        case "C":
                            relativeKey = 0;
                            break;
                        case "C#":
                            relativeKey = 1;
                            break;
                        case "D":
                            relativeKey = 2;
                            break;
                        case "D#":
                            relativeKey = 3;
                            break;
                        case "E":
                            relativeKey = 4;
                            break;
                        case "F":
                            relativeKey = 5;
                            break;
                        case "F#":
                            relativeKey = 6;
                            break;
                        case "G":
                            relativeKey = 7;
                            break;
                        case "G#":
                            relativeKey = 8;
                            break;
                        case "A":
                            relativeKey = 9;
                            break;
                        case "A#":
                            relativeKey = 10;
                            break;
                        case "B":
                            relativeKey = 11;
                            break;
                        default:
                            throw new Exception(Resources.UnknownDlsFormat);
                    }
                    // Long violin names are shifted down one octave.
                    return Pitch.ToAbsoluteKey(octurve - 1, relativeKey);
                }
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // バイオリンvt
            if (Regex.IsMatch(name, @"Viollin_vt_[0-9][A-G](_|#_)Renew"))
            {
                // Same extraction as the cello vt branch: "Viollin_vt_5A_Renew" yields "5A",
                // octave 5, semitone 9, and the result uses octave 4.
                var noteName = Regex.Match(name, @"_[0-9][A-G](_|#_)").Value.Replace("_", "");
                if (int.TryParse(noteName.Substring(0, 1), out var octurve))
                {
                    int relativeKey;
                    switch (noteName.Substring(1))
                    {
                        case "C":
                            relativeKey = 0;
                            break;
                        case "C#":
                            relativeKey = 1;
                            break;
                        case "D":
                            relativeKey = 2;
                            break;
                        case "D#":
                            relativeKey = 3;
                            break;
                        case "E":
                            relativeKey = 4;
                            break;
                        case "F":
                            relativeKey = 5;
                            break;
                        case "F#":
                            relativeKey = 6;
                            break;
                        case "G":
                            relativeKey = 7;
                            break;
                        case "G#":
                            relativeKey = 8;
                            break;
                        case "A":
                            relativeKey = 9;
                            break;
                        case "A#":
                            relativeKey = 10;
                            break;
                        case "B":
                            relativeKey = 11;
                            break;
                        default:
                            throw new Exception(Resources.UnknownDlsFormat);
                    }
                    return Pitch.ToAbsoluteKey(octurve - 1, relativeKey);
                }
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // イギリス
            if (Regex.IsMatch(name, @"Pipe_c[0-9]"))
            {
                // The first digit in the name is the octave and the semitone is always 0, so
                // "Pipe_c4" becomes Pitch.ToAbsoluteKey(4, 0).
                if (int.TryParse(Regex.Match(name, "[0-9]").Value.Substring(0, 1), out var octurve))
                {
                    return Pitch.ToAbsoluteKey(octurve, 0);
                }
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // tsugaru
            if (Regex.IsMatch(name, @"GT_[0-9]+_[A-G][0-9].*_Renew"))
            {
                // Here the letter comes before the digit: "GT_3_D4_Renew" matches "_D4", giving
                // letter D and octave 4. The leading number is skipped because it follows "GT_"
                // rather than a letter.
                var noteName = Regex.Match(name, @"_[A-G][0-9]").Value.Replace("_", "");
                if (int.TryParse(noteName.Substring(1, 1), out var octurve))
                {
                    int relativeKey;
                    switch (noteName.Substring(0, 1))
                    {
                        case "C":
                            relativeKey = 0;
                            break;
                        case "D":
                            relativeKey = 2;
                            break;
                        case "E":
                            relativeKey = 4;
                            break;
                        case "F":
                            relativeKey = 5;
                            break;
                        case "G":
                            relativeKey = 7;
                            break;
                        case "A":
                            relativeKey = 9;
                            break;
                        case "B":
                            relativeKey = 11;
                            break;
                        default:
                            throw new Exception(Resources.UnknownDlsFormat);
                    }
                    // A name containing "-V" is shifted up three octaves, and any other name down
                    // one, so "GT_3_D4-V_Renew" uses octave 7 and "GT_3_D4_Renew" uses octave 3.
                    if (name.Contains("-V"))
                    {
                        return Pitch.ToAbsoluteKey(octurve + 3, relativeKey);
                    }
                    else
                    {
                        return Pitch.ToAbsoluteKey(octurve - 1, relativeKey);
                    }
                }
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // ピッコロ
            if (Regex.IsMatch(name, @"Piccolo_c[0-9]"))
            {
                // Same scheme as the pipe branch: the first digit is the octave and the semitone
                // is always 0.
                if (int.TryParse(Regex.Match(name, @"[0-9]").Value.Substring(0, 1), out var octurve))
                {
                    return Pitch.ToAbsoluteKey(octurve, 0);
                }
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // チューバ
            if (Regex.IsMatch(name, @"[0-9]+_tuba_[a-g]"))
            {
                // The leading number is the only value used; the note letter after "tuba_" is
                // matched but not read.
                if (int.TryParse(Regex.Match(name, "[0-9]+").Value, out var octurve))
                {
                    // The number is converted through Pitch.DiatonicToChromatic after subtracting
                    // 1, and the octave argument is fixed at 1, so "3_tuba_e" becomes
                    // Pitch.ToAbsoluteKey(1, Pitch.DiatonicToChromatic(2)).
                    return Pitch.ToAbsoluteKey(1, Pitch.DiatonicToChromatic(octurve - 1));
                }
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // マンドリン
            if (Regex.IsMatch(name, "Mandolin_([a-g]|[A-G])[0-9]"))
            {
                // Upper-casing lets both "Mandolin_c4" and "Mandolin_C4" match "[A-G][0-9]";
                // letters inside "MANDOLIN" are never followed by a digit, so the match lands on
                // the note. Because this branch runs first, the later Mandolin _Renew branch
                // receives only sharp notes, which this pattern cannot match.
                var noteName = Regex.Match(name.ToUpper(), "[A-G][0-9]").Value;
                if (int.TryParse(noteName.Substring(1, 1), out var octurve))
                {
                    int relativeKey;
                    switch (noteName.Substring(0, 1))
                    {
                        case "C":
                            relativeKey = 0;
                            break;
                        case "D":
                            relativeKey = 2;
                            break;
                        case "E":
                            relativeKey = 4;
                            break;
                        case "F":
                            relativeKey = 5;
                            break;
                        case "G":
                            relativeKey = 7;
                            break;
                        case "A":
                            relativeKey = 9;
                            break;
                        case "B":
                            relativeKey = 11;
                            break;
                        default:
                            throw new Exception(Resources.UnknownDlsFormat);
                    }
                    return Pitch.ToAbsoluteKey(octurve, relativeKey);
                }
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // チャイム
            if (Regex.IsMatch(name, @"(e|E)[0-9]_Renew"))
            {
                // This pattern needs only an e or E, a digit and "_Renew", and it is tested before
                // the Flute, Lute, Ukulele and Harp _Renew branches, so a name such as
                // "Lute_E4_Renew" is decided here. The octave is the first digit in the whole name
                // and the semitone is always 4, so that name becomes Pitch.ToAbsoluteKey(5, 4),
                // whereas the Lute branch would pass octave 4.
                if (int.TryParse(Regex.Match(name, @"[0-9]").Value, out var octurve))
                {
                    return Pitch.ToAbsoluteKey(octurve + 1, 4);
                }
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // chime
            if (Regex.IsMatch(name, "chime_[0-9][A-G]_Renew"))
            {
                // The digit comes before the letter: "chime_4G_Renew" gives "4G", octave 4 and
                // semitone 7, and the result uses octave 3.
                var noteName = Regex.Match(name, "[0-9][A-G]").Value;
                if (int.TryParse(noteName.Substring(0, 1), out var octurve))
                {
                    int relativeKey;
                    switch (noteName.Substring(1, 1))
                    {
                        case "C":
                            relativeKey = 0;
                            break;
                        case "D":
                            relativeKey = 2;
                            break;
                        case "E":
                            relativeKey = 4;
                            break;
                        case "F":
                            relativeKey = 5;
                            break;
                        case "G":
                            relativeKey = 7;
                            break;
                        case "A":
                            relativeKey = 9;
                            break;
                        case "B":
                            relativeKey = 11;
                            break;
                        default:
                            throw new Exception(Resources.UnknownDlsFormat);
                    }
                    return Pitch.ToAbsoluteKey(octurve - 1, relativeKey);
                }
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // へ長調_w
            if (Regex.IsMatch(name, @"S_WOMAN_[A-G](|#)[0-9]_.*"))
            {
                // Letter, optional sharp, then digit: "S_WOMAN_F#4_x" gives "F#4". The octave is
                // the last character and the note is everything before it, which works for one-
                // and two-character notes alike.
                var noteName = Regex.Match(name, @"[A-G](|#)[0-9]").Value;
                if (int.TryParse(noteName.Substring(noteName.Length - 1, 1), out var octurve))
                {
                    int relativeKey;
                    switch (noteName.Substring(0, noteName.Length - 1))
                    {
                        case "C":
                            relativeKey = 0;
                            break;
                        case "C#":
                            relativeKey = 1;
                            break;
                        case "D":
                            relativeKey = 2;
                            break;
                        case "D#":
                            relativeKey = 3;
                            break;
                        case "E":
                            relativeKey = 4;
                            break;
                        case "F":
                            relativeKey = 5;
                            break;
                        case "F#":
                            relativeKey = 6;
                            break;
                        case "G":
                            relativeKey = 7;
                            break;
                        case "G#":
                            relativeKey = 8;
                            break;
                        case "A":
                            relativeKey = 9;
                            break;
                        case "A#":
                            relativeKey = 10;
                            break;
                        case "B":
                            relativeKey = 11;
                            break;
                        default:
                            throw new Exception(Resources.UnknownDlsFormat);
                    }
                    // S_WOMAN names are shifted down one octave.
                    return Pitch.ToAbsoluteKey(octurve - 1, relativeKey);
                }
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // へ長調_m
            if (Regex.IsMatch(name, @"S_MAN_[A-G](|#)[0-9]_.*"))
            {
                // Tested after the S_WOMAN branch. "S_MAN_" is not a substring of "S_WOMAN_", so
                // the two never compete.
                var noteName = Regex.Match(name, @"[A-G](|#)[0-9]").Value;
                if (int.TryParse(noteName.Substring(noteName.Length - 1, 1), out var octurve))
                {
                    int relativeKey;
                    switch (noteName.Substring(0, noteName.Length - 1))
                    {
                        case "C":
                            relativeKey = 0;
                            break;
                        case "C#":
                            relativeKey = 1;
                            break;
                        case "D":
                            relativeKey = 2;
                            break;
                        case "D#":
                            relativeKey = 3;
                            break;
                        case "E":
                            relativeKey = 4;
                            break;
                        case "F":
                            relativeKey = 5;
                            break;
                        case "F#":
                            relativeKey = 6;
                            break;
                        case "G":
                            relativeKey = 7;
                            break;
                        case "G#":
                            relativeKey = 8;
                            break;
                        case "A":
                            relativeKey = 9;
                            break;
                        case "A#":
                            relativeKey = 10;
                            break;
                        case "B":
                            relativeKey = 11;
                            break;
                        default:
                            throw new Exception(Resources.UnknownDlsFormat);
                    }
                    // S_MAN names are shifted down one octave.
                    return Pitch.ToAbsoluteKey(octurve - 1, relativeKey);
                }
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // ハ長調_w(Van
            if (Regex.IsMatch(name, @"J_WOMAN_[A-G](|#)[0-9]"))
            {
                // Unlike the S_ patterns, nothing is required after the digit, so "J_WOMAN_C4"
                // with no suffix matches.
                var noteName = Regex.Match(name, @"[A-G](|#)[0-9]").Value;
                if (int.TryParse(noteName.Substring(noteName.Length - 1, 1), out var octurve))
                {
                    int relativeKey;
                    switch (noteName.Substring(0, noteName.Length - 1))
                    {
                        case "C":
                            relativeKey = 0;
                            break;
                        case "C#":
                            relativeKey = 1;
                            break;
                        case "D":
                            relativeKey = 2;
                            break;
                        case "D#":
                            relativeKey = 3;
                            break;
                        case "E":
                            relativeKey = 4;
                            break;
                        case "F":
                            relativeKey = 5;
                            break;
                        case "F#":
                            relativeKey = 6;
                            break;
                        case "G":
                            relativeKey = 7;
                            break;
                        case "G#":
                            relativeKey = 8;
                            break;
                        case "A":
                            relativeKey = 9;
                            break;
                        case "A#":
                            relativeKey = 10;
                            break;
                        case "B":
                            relativeKey = 11;
                            break;
                        default:
                            throw new Exception(Resources.UnknownDlsFormat);
                    }
                    // J_WOMAN names are shifted down one octave.
                    return Pitch.ToAbsoluteKey(octurve - 1, relativeKey);
                }
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // ハ長調_m(Van
            if (Regex.IsMatch(name, @"J_MAN_[A-G](|#)[0-9]"))
            {
                // Same parse as J_WOMAN; the two cannot both match one name, because "J_MAN_" is
                // not a substring of "J_WOMAN_".
                var noteName = Regex.Match(name, @"[A-G](|#)[0-9]").Value;
                if (int.TryParse(noteName.Substring(noteName.Length - 1, 1), out var octurve))
                {
                    int relativeKey;
                    switch (noteName.Substring(0, noteName.Length - 1))
                    {
                        case "C":
                            relativeKey = 0;
                            break;
                        case "C#":
                            relativeKey = 1;
                            break;
                        case "D":
                            relativeKey = 2;
                            break;
                        case "D#":
                            relativeKey = 3;
                            break;
                        case "E":
                            relativeKey = 4;
                            break;
                        case "F":
                            relativeKey = 5;
                            break;
                        case "F#":
                            relativeKey = 6;
                            break;
                        case "G":
                            relativeKey = 7;
                            break;
                        case "G#":
                            relativeKey = 8;
                            break;
                        case "A":
                            relativeKey = 9;
                            break;
                        case "A#":
                            relativeKey = 10;
                            break;
                        case "B":
                            relativeKey = 11;
                            break;
                        default:
                            throw new Exception(Resources.UnknownDlsFormat);
                    }
                    // J_MAN names are shifted down one octave.
                    return Pitch.ToAbsoluteKey(octurve - 1, relativeKey);
                }
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // へ長調_w(new
            if (Regex.IsMatch(name, @"WOMAN_[A-G][0-9](|#)_.+"))
            {
                // Here the sharp follows the digit, "C4#", and the note is taken as the second
                // underscore-separated part, so the name must begin with the WOMAN segment.
                // "WOMAN_C4#_x" gives "C4#"; a prefix such as "X_WOMAN_..." would hand "WOMAN" to
                // the parse below and throw.
                var noteName = name.Split('_')[1];
                if (int.TryParse(noteName.Substring(1, 1), out var octurve))
                {
                    int relativeKey;
                    // Removing the digit at index 1 leaves the letter plus an optional sharp, so
                    // "C4#" becomes "C#" with octave 4.
                    switch (noteName.Remove(1, 1))
                    {
                        case "C":
                            relativeKey = 0;
                            break;
                        case "C#":
                            relativeKey = 1;
                            break;
                        case "D":
                            relativeKey = 2;
                            break;
                        case "D#":
                            relativeKey = 3;
                            break;
                        case "E":
                            relativeKey = 4;
                            break;
                        case "F":
                            relativeKey = 5;
                            break;
                        case "F#":
                            relativeKey = 6;
                            break;
                        case "G":
                            relativeKey = 7;
                            break;
                        case "G#":
                            relativeKey = 8;
                            break;
                        case "A":
                            relativeKey = 9;
                            break;
                        case "A#":
                            relativeKey = 10;
                            break;
                        case "B":
                            relativeKey = 11;
                            break;
                        default:
                            throw new Exception(Resources.UnknownDlsFormat);
                    }
                    // This naming is used at its written octave. The branch must stay before the
                    // MAN one below, since "MAN_[A-G]..." also matches inside any "WOMAN_..."
                    // name.
                    return Pitch.ToAbsoluteKey(octurve, relativeKey);
                }
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // へ長調_m(new
            if (Regex.IsMatch(name, @"MAN_[A-G][0-9](|#)_.+"))
            {
                // Same split-based parse as the WOMAN branch, with the same requirement that MAN
                // be the first segment.
                var noteName = name.Split('_')[1];
                if (int.TryParse(noteName.Substring(1, 1), out var octurve))
                {
                    int relativeKey;
                    switch (noteName.Remove(1, 1))
                    {
                        case "C":
                            relativeKey = 0;
                            break;
                        case "C#":
                            relativeKey = 1;
                            break;
                        case "D":
                            relativeKey = 2;
                            break;
                        case "D#":
                            relativeKey = 3;
                            break;
                        case "E":
                            relativeKey = 4;
                            break;
                        case "F":
                            relativeKey = 5;
                            break;
                        case "F#":
                            relativeKey = 6;
                            break;
                        case "G":
                            relativeKey = 7;
                            break;
                        case "G#":
                            relativeKey = 8;
                            break;
                        case "A":
                            relativeKey = 9;
                            break;
                        case "A#":
                            relativeKey = 10;
                            break;
                        case "B":
                            relativeKey = 11;
                            break;
                        default:
                            throw new Exception(Resources.UnknownDlsFormat);
                    }
                    // This naming is shifted up one octave, unlike the WOMAN form, which keeps its
                    // octave.
                    return Pitch.ToAbsoluteKey(octurve + 1, relativeKey);
                }
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // フルート
            if (Regex.IsMatch(name, @"Flute_[A-G](|#)[0-9]_Renew"))
            {
                // Plain "Flute_C#5_Renew" style names are parsed letter, optional sharp, digit and
                // used at their written octave; a natural E here is caught earlier by the chime
                // test.
                var noteName = Regex.Match(name, @"[A-G](|#)[0-9]").Value;
                if (int.TryParse(noteName.Substring(noteName.Length - 1, 1), out var octurve))
                {
                    int relativeKey;
                    switch (noteName.Substring(0, noteName.Length - 1))
                    {
                        case "C":
                            relativeKey = 0;
                            break;
                        case "C#":
                            relativeKey = 1;
                            break;
                        case "D":
                            relativeKey = 2;
                            break;
                        case "D#":
                            relativeKey = 3;
                            break;
                        case "E":
                            relativeKey = 4;
                            break;
                        case "F":
                            relativeKey = 5;
                            break;
                        case "F#":
                            relativeKey = 6;
                            break;
                        case "G":
                            relativeKey = 7;
                            break;
                        case "G#":
                            relativeKey = 8;
                            break;
                        case "A":
                            relativeKey = 9;
                            break;
                        case "A#":
                            relativeKey = 10;
                            break;
                        case "B":
                            relativeKey = 11;
                            break;
                        default:
                            throw new Exception(Resources.UnknownDlsFormat);
                    }
                    return Pitch.ToAbsoluteKey(octurve, relativeKey);
                }
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // リュート
            if (Regex.IsMatch(name, @"Lute_[A-G](|#)[0-9]_Renew"))
            {
                // Same parse as the Flute _Renew branch with the written octave kept; natural E
                // notes are caught earlier by the chime test.
                var noteName = Regex.Match(name, @"[A-G](|#)[0-9]").Value;
                if (int.TryParse(noteName.Substring(noteName.Length - 1, 1), out var octurve))
                {
                    int relativeKey;
                    switch (noteName.Substring(0, noteName.Length - 1))
                    {
                        case "C":
                            relativeKey = 0;
                            break;
                        case "C#":
                            relativeKey = 1;
                            break;
                        case "D":
                            relativeKey = 2;
                            break;
                        case "D#":
                            relativeKey = 3;
                            break;
                        case "E":
                            relativeKey = 4;
                            break;
                        case "F":
                            relativeKey = 5;
                            break;
                        case "F#":
                            relativeKey = 6;
                            break;
                        case "G":
                            relativeKey = 7;
                            break;
                        case "G#":
                            relativeKey = 8;
                            break;
                        case "A":
                            relativeKey = 9;
                            break;
                        case "A#":
                            relativeKey = 10;
                            break;
                        case "B":
                            relativeKey = 11;
                            break;
                        default:
                            throw new Exception(Resources.UnknownDlsFormat);
                    }
                    return Pitch.ToAbsoluteKey(octurve, relativeKey);
                }
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // ウクレレ
            if (Regex.IsMatch(name, @"Ukulele_[A-G](|#)[0-9]_Renew"))
            {
                // Same parse with the written octave kept; natural E notes are caught earlier by
                // the chime test.
                var noteName = Regex.Match(name, @"[A-G](|#)[0-9]").Value;
                if (int.TryParse(noteName.Substring(noteName.Length - 1, 1), out var octurve))
                {
                    int relativeKey;
                    switch (noteName.Substring(0, noteName.Length - 1))
                    {
                        case "C":
                            relativeKey = 0;
                            break;
                        case "C#":
                            relativeKey = 1;
                            break;
                        case "D":
                            relativeKey = 2;
                            break;
                        case "D#":
                            relativeKey = 3;
                            break;
                        case "E":
                            relativeKey = 4;
                            break;
                        case "F":
                            relativeKey = 5;
                            break;
                        case "F#":
                            relativeKey = 6;
                            break;
                        case "G":
                            relativeKey = 7;
                            break;
                        case "G#":
                            relativeKey = 8;
                            break;
                        case "A":
                            relativeKey = 9;
                            break;
                        case "A#":
                            relativeKey = 10;
                            break;
                        case "B":
                            relativeKey = 11;
                            break;
                        default:
                            throw new Exception(Resources.UnknownDlsFormat);
                    }
                    return Pitch.ToAbsoluteKey(octurve, relativeKey);
                }
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // androidハーモニカ
            if (Regex.IsMatch(name, @"Whistle_[A-G](|#)[0-9]"))
            {
                // No suffix is required, so "Whistle_A4" matches. "Whistle_Nonvt_A4" does not,
                // because the character after "Whistle_" must be a note letter and N is not one.
                var noteName = Regex.Match(name, @"[A-G](|#)[0-9]").Value;
                if (int.TryParse(noteName.Substring(noteName.Length - 1, 1), out var octurve))
                {
                    int relativeKey;
                    switch (noteName.Substring(0, noteName.Length - 1))
                    {
                        case "C":
                            relativeKey = 0;
                            break;
                        case "C#":
                            relativeKey = 1;
                            break;
                        case "D":
                            relativeKey = 2;
                            break;
                        case "D#":
                            relativeKey = 3;
                            break;
                        case "E":
                            relativeKey = 4;
                            break;
                        case "F":
                            relativeKey = 5;
                            break;
                        case "F#":
                            relativeKey = 6;
                            break;
                        case "G":
                            relativeKey = 7;
                            break;
                        case "G#":
                            relativeKey = 8;
                            break;
                        case "A":
                            relativeKey = 9;
                            break;
                        case "A#":
                            relativeKey = 10;
                            break;
                        case "B":
                            relativeKey = 11;
                            break;
                        default:
                            throw new Exception(Resources.UnknownDlsFormat);
                    }
                    return Pitch.ToAbsoluteKey(octurve, relativeKey);
                }
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // マンドリン
            if (Regex.IsMatch(name, @"Mandolin_[A-G](|#)[0-9]_Renew"))
            {
                // Only names with a sharp reach this branch, because the earlier Mandolin branch
                // matches every natural "Mandolin_" note followed by a digit.
                var noteName = Regex.Match(name, @"[A-G](|#)[0-9]").Value;
                if (int.TryParse(noteName.Substring(noteName.Length - 1, 1), out var octurve))
                {
                    int relativeKey;
                    switch (noteName.Substring(0, noteName.Length - 1))
                    {
                        case "C":
                            relativeKey = 0;
                            break;
                        case "C#":
                            relativeKey = 1;
                            break;
                        case "D":
                            relativeKey = 2;
                            break;
                        case "D#":
                            relativeKey = 3;
                            break;
                        case "E":
                            relativeKey = 4;
                            break;
                        case "F":
                            relativeKey = 5;
                            break;
                        case "F#":
                            relativeKey = 6;
                            break;
                        case "G":
                            relativeKey = 7;
                            break;
                        case "G#":
                            relativeKey = 8;
                            break;
                        case "A":
                            relativeKey = 9;
                            break;
                        case "A#":
                            relativeKey = 10;
                            break;
                        case "B":
                            relativeKey = 11;
                            break;
                        default:
                            throw new Exception(Resources.UnknownDlsFormat);
                    }
                    return Pitch.ToAbsoluteKey(octurve, relativeKey);
                }
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // ハープ
            if (Regex.IsMatch(name, @"Harp_[A-G](|#)[0-9]_Renew"))
            {
                // Same parse with the written octave kept; natural E notes are caught earlier by
                // the chime test.
                var noteName = Regex.Match(name, @"[A-G](|#)[0-9]").Value;
                if (int.TryParse(noteName.Substring(noteName.Length - 1, 1), out var octurve))
                {
                    int relativeKey;
                    switch (noteName.Substring(0, noteName.Length - 1))
                    {
                        case "C":
                            relativeKey = 0;
                            break;
                        case "C#":
                            relativeKey = 1;
                            break;
                        case "D":
                            relativeKey = 2;
                            break;
                        case "D#":
                            relativeKey = 3;
                            break;
                        case "E":
                            relativeKey = 4;
                            break;
                        case "F":
                            relativeKey = 5;
                            break;
                        case "F#":
                            relativeKey = 6;
                            break;
                        case "G":
                            relativeKey = 7;
                            break;
                        case "G#":
                            relativeKey = 8;
                            break;
                        case "A":
                            relativeKey = 9;
                            break;
                        case "A#":
                            relativeKey = 10;
                            break;
                        case "B":
                            relativeKey = 11;
                            break;
                        default:
                            throw new Exception(Resources.UnknownDlsFormat);
                    }
                    return Pitch.ToAbsoluteKey(octurve, relativeKey);
                }
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // ハーモニカ
            if (Regex.IsMatch(name, @"Whistle_Nonvt_[A-G](|#)[0-9]"))
            {
                // Reached only by names the plain Whistle pattern rejected; the first letter-digit
                // match skips "Whistle" and "Nonvt", since none of their letters is followed by a
                // digit.
                var noteName = Regex.Match(name, @"[A-G](|#)[0-9]").Value;
                if (int.TryParse(noteName.Substring(noteName.Length - 1, 1), out var octurve))
                {
                    int relativeKey;
                    switch (noteName.Substring(0, noteName.Length - 1))
                    {
                        case "C":
                            relativeKey = 0;
                            break;
                        case "C#":
                            relativeKey = 1;
                            break;
                        case "D":
                            relativeKey = 2;
                            break;
                        case "D#":
                            relativeKey = 3;
                            break;
                        case "E":
                            relativeKey = 4;
                            break;
                        case "F":
                            relativeKey = 5;
                            break;
                        case "F#":
                            relativeKey = 6;
                            break;
                        case "G":
                            relativeKey = 7;
                            break;
                        case "G#":
                            relativeKey = 8;
                            break;
                        case "A":
                            relativeKey = 9;
                            break;
                        case "A#":
                            relativeKey = 10;
                            break;
                        case "B":
                            relativeKey = 11;
                            break;
                        default:
                            throw new Exception(Resources.UnknownDlsFormat);
                    }
                    return Pitch.ToAbsoluteKey(octurve, relativeKey);
                }
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // フルート
            if (Regex.IsMatch(name, @"Flute_Nonvt_[A-G](|#)[0-9]"))
            {
                // Same parse as the Whistle Nonvt branch, with the written octave kept.
                var noteName = Regex.Match(name, @"[A-G](|#)[0-9]").Value;
                if (int.TryParse(noteName.Substring(noteName.Length - 1, 1), out var octurve))
                {
                    int relativeKey;
                    switch (noteName.Substring(0, noteName.Length - 1))
                    {
                        case "C":
                            relativeKey = 0;
                            break;
                        case "C#":
                            relativeKey = 1;
                            break;
                        case "D":
                            relativeKey = 2;
                            break;
                        case "D#":
                            relativeKey = 3;
                            break;
                        case "E":
                            relativeKey = 4;
                            break;
                        case "F":
                            relativeKey = 5;
                            break;
                        case "F#":
                            relativeKey = 6;
                            break;
                        case "G":
                            relativeKey = 7;
                            break;
                        case "G#":
                            relativeKey = 8;
                            break;
                        case "A":
                            relativeKey = 9;
                            break;
                        case "A#":
                            relativeKey = 10;
                            break;
                        case "B":
                            relativeKey = 11;
                            break;
                        default:
                            throw new Exception(Resources.UnknownDlsFormat);
                    }
                    return Pitch.ToAbsoluteKey(octurve, relativeKey);
                }
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // チェロ
            if (Regex.IsMatch(name, @"[0-9]+_Cello_Marcato_[0-9][A-G](|#)"))
            {
                // The leading number is skipped because it is followed by an underscore, so
                // "3_Cello_Marcato_4C#" gives "4C#": the digit first, then the note read from
                // index 1 to the end.
                var noteName = Regex.Match(name, @"[0-9][A-G](|#)").Value;
                if (int.TryParse(noteName.Substring(0, 1), out var octurve))
                {
                    int relativeKey;
                    switch (noteName.Substring(1, noteName.Length - 1))
                    {
                        case "C":
                            relativeKey = 0;
                            break;
                        case "C#":
                            relativeKey = 1;
                            break;
                        case "D":
                            relativeKey = 2;
                            break;
                        case "D#":
                            relativeKey = 3;
                            break;
                        case "E":
                            relativeKey = 4;
                            break;
                        case "F":
                            relativeKey = 5;
                            break;
                        case "F#":
                            relativeKey = 6;
                            break;
                        case "G":
                            relativeKey = 7;
                            break;
                        case "G#":
                            relativeKey = 8;
                            break;
                        case "A":
                            relativeKey = 9;
                            break;
                        case "A#":
                            relativeKey = 10;
                            break;
                        case "B":
                            relativeKey = 11;
                            break;
                        default:
                            throw new Exception(Resources.UnknownDlsFormat);
                    }
                    // Marcato cello names keep their written octave, unlike the cello vt branch,
                    // which shifts down one.
                    return Pitch.ToAbsoluteKey(octurve, relativeKey);
                }
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // No pattern matched. Parse treats -1 as a reason to reject the whole instrument, not
            // just this region.
            return -1;
        }

        /// <summary>
        /// Resamples by scattering each source sample to the nearest output index, fills the gaps
        /// by straight-line interpolation, then runs a one-pole low-pass filter. The output length
        /// is wave.Length times ratio, truncated, and an empty input gives an empty output.
        /// </summary>
        private static short[] TransformWaveLength(short[] wave, double ratio)
        {
            // 一旦空白にする
            var waveL = new short?[(int)(wave.Length * ratio)];
            // With ratio above 1 some output slots get no sample; with ratio below 1 several
            // source samples land on one slot and the later one overwrites. Example: 4 samples at
            // ratio 0.5 give 2 slots, slot 0 ends up with wave[1] and slot 1 with wave[3].
            for (int i = 0; i < wave.Length; i++)
            {
                // Truncation maps source sample 0 to slot 0, so slot 0 is always filled whenever
                // the output is not empty, and an interior gap always has a filled neighbour
                // before it.
                var index = (int)(i * ratio);
                if (index < waveL.Length)
                {
                    waveL[index] = wave[i];
                }
            }
            // 空白点を直線補間する
            for (int i = 0; i < waveL.Length; i++)
            {
                // Example: 4 samples at ratio 1.5 give 6 slots; samples go to slots 0, 1, 3 and 4,
                // so slot 2 is interpolated halfway between slots 1 and 3, and slot 5 is handled
                // by the trailing-gap rule below.
                if (!waveL[i].HasValue)
                {
                    int preIndex = 0, nextIndex;
                    short preValue = 0, nextValue;
                    for (int i2 = i - 1; i2 >= 0; i2--)
                    {
                        if (waveL[i2].HasValue)
                        {
                            preIndex = i2;
                            preValue = waveL[i2].Value;
                            break;
                        }
                    }
                    // When no filled slot follows, the far end is treated as a zero sample at the
                    // last index, so a trailing gap ramps down toward 0 and the last slot itself
                    // becomes exactly 0.
                    nextIndex = waveL.Length - 1;
                    nextValue = 0;
                    for (int i2 = i + 1; i2 < waveL.Length; i2++)
                    {
                        if (waveL[i2].HasValue)
                        {
                            nextIndex = i2;
                            nextValue = waveL[i2].Value;
                            break;
                        }
                    }
                    // 一次関数を作る
                    var a = (double)(nextValue - preValue) / (nextIndex - preIndex);
                    // The line passes through (preIndex, preValue) and (nextIndex, nextValue). The
                    // two indexes always differ, because preIndex is below i and nextIndex is at
                    // or above it, so the division above never uses a zero width.
                    var b = -preIndex * a + preValue;
                    waveL[i] = (short)(a * i + b);
                }
            }
            // マンドリン対策
            var waveM = new short[waveL.Length];
            // Filter state starts at 0, so the first output is 0.8 of the first sample: a constant
            // 1000 comes out as 800, 960, 992, and so on toward 1000.
            var refV = 0.0;
            for (int i = 0; i < waveM.Length; i++)
            {
                // Each output is a weighted mix of the input and the previous output whose weights
                // sum to 1, so it stays within the short range; the cast below truncates toward
                // zero.
                var v = waveL[i].Value * 0.8 + refV * 0.2;
                waveM[i] = (short)v;
                refV = v;
            }
            return waveM;
        }

        /// <summary>
        /// Expects the 12-byte RIFF preamble: the "RIFF" tag, a 4-byte size that is read but not
        /// checked, and the form type "DLS ". A short read or a different tag throws.
        /// </summary>
        private static void ParseHeader(Stream stream)
        {
            var riff = new byte[4];
            var size = new byte[4];
            var dls = new byte[4];
            if (stream.Read(riff, 0, riff.Length) != riff.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (Encoding.ASCII.GetString(riff) != "RIFF")
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(size, 0, size.Length) != size.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(dls, 0, dls.Length) != dls.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (Encoding.ASCII.GetString(dls) != "DLS ")
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
        }

        /// <summary>
        /// Scans top-level items until the collection header count, the instrument list and the
        /// wave pool have all been read, then stops without reading the rest of the file. When no
        /// header can be read at all, the loop ends early and the outputs can still be null.
        /// </summary>
        private static void ParseBody(Stream stream, out (string instrumentName, (int start, int end, int number)[] regions)[] instruments, out (string waveName, int sampleRate, int loopType, int loopStartPoint, int loopLength, int tone, short[] wave)[] wavePool)
        {
            int? instrumentCount;
            instrumentCount = null;
            instruments = null;
            wavePool = null;
            // Each iteration consumes exactly one item, either by parsing it or by skipping it, so
            // the stream advances on every pass.
            while (!instrumentCount.HasValue || instruments == null || wavePool == null)
            {
                // The LIST check comes first because a LIST header also looks like a plain chunk
                // header; testing for chunks first would skip lists as opaque data.
                var listH = LookListSummary(stream);
                if (listH == null)
                {
                    var chunkH = LookChunkSummary(stream);
                    if (chunkH == null)
                    {
                        break;
                    }
                    switch (chunkH.Value.id)
                    {
                        case "colh":
                            instrumentCount = ParseCollectionHeaderChunk(stream);
                            break;
                        default:
                            IgnoreChunk(stream, chunkH.Value.size);
                            break;
                    }
                }
                else
                {
                    switch (listH.Value.type)
                    {
                        case "lins":
                            // The instrument count comes from colh, so colh must appear before
                            // lins in the file; the reverse order throws.
                            if (!instrumentCount.HasValue)
                            {
                                throw new Exception(Resources.UnknownDlsFormat);
                            }
                            instruments = ParseListOfInstruments(stream, instrumentCount.Value);
                            break;
                        case "wvpl":
                            wavePool = ParseWavePool(stream);
                            break;
                        default:
                            IgnoreChunk(stream, listH.Value.size);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the "colh" id, a size that is not used, and the 4-byte instrument count, which is
        /// assumed to be the chunk's whole body.
        /// </summary>
        private static int ParseCollectionHeaderChunk(Stream stream)
        {
            var colh = new byte[4];
            var size = new byte[4];
            var cInstruments = new byte[4];
            if (stream.Read(colh, 0, colh.Length) != colh.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(size, 0, size.Length) != size.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(cInstruments, 0, cInstruments.Length) != cInstruments.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // The count is unsigned in the file; a value above int.MaxValue becomes negative after
            // this cast, and ParseListOfInstruments then rejects it.
            return (int)BitConverter.ToUInt32(cInstruments, 0);
        }

        /// <summary>
        /// Reads the lins list header and then exactly the number of instrument lists given by
        /// colh, without using the list's own size to stop.
        /// </summary>
        private static (string instrumentName, (int start, int end, int number)[] regions)[] ParseListOfInstruments(Stream stream, int cInstruments)
        {
            var list = new byte[4];
            var size = new byte[4];
            var lins = new byte[4];
            if (stream.Read(list, 0, list.Length) != list.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (Encoding.ASCII.GetString(list) != "LIST")
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(size, 0, size.Length) != size.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(lins, 0, lins.Length) != lins.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (Encoding.ASCII.GetString(lins) != "lins")
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // 各楽器リストは少なくとも LIST + サイズ + "ins " の12バイトを持つ
            if (cInstruments < 0 || cInstruments > (stream.Length - stream.Position) / 12)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // With the bound checked above, each claimed instrument needs 12 bytes of what
            // remains, so 120 bytes left allow a count of at most 10 before this array is
            // allocated.
            var instruments = new (string instrumentName, (int start, int end, int number)[] regions)[cInstruments];
            for (int i = 0; i < cInstruments; i++)
            {
                instruments[i] = ParseInstrumentList(stream);
            }
            return instruments;
        }

        /// <summary>
        /// Reads one "ins " list and dispatches on its sub-items until the list's declared end. An
        /// insh chunk must come before the region list, and both an INFO name and a region list are
        /// required or the call throws.
        /// </summary>
        private static (string instrumentName, (int start, int end, int number)[] regions) ParseInstrumentList(Stream stream)
        {
            var pos0 = stream.Position;
            var listH = new byte[4];
            var size = new byte[4];
            var ins = new byte[4];

            if (stream.Read(listH, 0, listH.Length) != listH.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (Encoding.ASCII.GetString(listH) != "LIST")
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(size, 0, size.Length) != size.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(ins, 0, ins.Length) != ins.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (Encoding.ASCII.GetString(ins) != "ins ")
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // The size counts the bytes after the size field, including the 4-byte "ins " tag.
            // Example: a list starting at byte 100 with size 200 ends at byte 308, the bound used
            // by the loop below.
            var sizeIns = BitConverter.ToUInt32(size, 0);
            // 設定しておく
            int? cRegions;
            cRegions = null;
            (int start, int end, int number)[] regions = null;
            string name = null;
            // Items are consumed whole, so the loop ends on the list's end; an item that runs past
            // that end is still read completely.
            while (stream.Position < pos0 + "LIST".Length + 4 + sizeIns)
            {
                var listH2 = LookListSummary(stream);
                if (listH2 == null)
                {
                    var chunkH = LookChunkSummary(stream);
                    if (chunkH == null)
                    {
                        // Inside an instrument an unreadable header is an error, unlike at the top
                        // level, where it just ends the scan.
                        throw new Exception(Resources.UnknownDlsFormat);
                    }
                    switch (chunkH.Value.id)
                    {
                        case "insh":
                            cRegions = ParseInstrumentHeaderChunk(stream);
                            break;
                        default:
                            IgnoreChunk(stream, chunkH.Value.size);
                            break;
                    }
                }
                else
                {
                    switch (listH2.Value.type)
                    {
                        case "lrgn":
                            // The region count comes from insh, so a region list before the header
                            // throws.
                            if (!cRegions.HasValue)
                            {
                                throw new Exception(Resources.UnknownDlsFormat);
                            }
                            regions = ParseListOfRegions(stream, cRegions.Value);
                            break;
                        case "INFO":
                            name = ParseListOfInformations(stream);
                            break;
                        default:
                            IgnoreChunk(stream, listH2.Value.size);
                            break;
                    }
                }
            }
            // Instruments with no INAM text or no region list are rejected with an exception,
            // which fails the whole file rather than skipping the instrument.
            if (name == null || regions == null)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            return (name, regions);
        }

        /// <summary>
        /// Peeks at a 12-byte LIST header and always rewinds to the start before returning. Null
        /// means fewer than 12 bytes remain or the id is not "LIST"; otherwise it returns the list
        /// type and the size, which excludes the 8-byte id-and-size header.
        /// </summary>
        private static (string type, uint size)? LookListSummary(Stream stream)
        {
            var pos0 = stream.Position;
            var listH = new byte[4];
            var size = new byte[4];
            var type = new byte[4];
            if (stream.Read(listH, 0, listH.Length) != listH.Length)
            {
                stream.Position = pos0;
                return null;
            }
            if (stream.Read(size, 0, size.Length) != size.Length)
            {
                stream.Position = pos0;
                return null;
            }
            if (stream.Read(type, 0, type.Length) != type.Length)
            {
                stream.Position = pos0;
                return null;
            }
            // Rewinding before the id check means even a non-LIST result leaves the stream where
            // it was, so the caller can try it as a chunk.
            stream.Position = pos0;
            if (Encoding.ASCII.GetString(listH) != "LIST")
            {
                return null;
            }
            var sizeI = BitConverter.ToUInt32(size, 0);
            return (Encoding.ASCII.GetString(type), sizeI);
        }

        /// <summary>
        /// Reads the 20-byte insh chunk (id, size, region count and two further 4-byte fields) and
        /// returns only the region count, cast from unsigned.
        /// </summary>
        private static int ParseInstrumentHeaderChunk(Stream stream)
        {
            var insh = new byte[4];
            var size = new byte[4];
            var cRegions = new byte[4];
            var uInstrument = new byte[4];
            var locInstrument = new byte[4];
            if (stream.Read(insh, 0, insh.Length) != insh.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(size, 0, size.Length) != size.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(cRegions, 0, cRegions.Length) != cRegions.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(uInstrument, 0, uInstrument.Length) != uInstrument.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(locInstrument, 0, locInstrument.Length) != locInstrument.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            uint iCRegions = BitConverter.ToUInt32(cRegions, 0);
            uint iUInstrument = BitConverter.ToUInt32(uInstrument, 0);
            uint iLocInstrument = BitConverter.ToUInt32(locInstrument, 0);
            // A count above int.MaxValue turns negative here and is rejected by the range check in
            // ParseListOfRegions.
            return (int)iCRegions;
        }

        /// <summary>
        /// Reads the lrgn list header and then exactly the given number of region lists, with the
        /// same 12-bytes-per-entry bound as the instrument list.
        /// </summary>
        private static (int start, int end, int number)[] ParseListOfRegions(Stream stream, int cRegions)
        {
            var listH = new byte[4];
            var size = new byte[4];
            var lrgn = new byte[4];
            if (stream.Read(listH, 0, listH.Length) != listH.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (Encoding.ASCII.GetString(listH) != "LIST")
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(size, 0, size.Length) != size.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(lrgn, 0, lrgn.Length) != lrgn.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (Encoding.ASCII.GetString(lrgn) != "lrgn")
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // 各リージョンは少なくとも LIST + サイズ + "rgn " の12バイトを持つ
            if (cRegions < 0 || cRegions > (stream.Length - stream.Position) / 12)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // The bound above keeps the count within what the remaining bytes could hold before
            // this array is allocated.
            var regions = new (int start, int end, int number)[cRegions];
            for (int i = 0; i < cRegions; i++)
            {
                regions[i] = ParseRegion(stream);
            }
            return regions;
        }

        /// <summary>
        /// Reads one region list, accepting both "rgn " and "rgn2" types, and returns its key range
        /// with its wave index; a region without both rgnh and wlnk throws.
        /// </summary>
        private static (int start, int end, int number) ParseRegion(Stream stream)
        {
            var pos0 = stream.Position;
            var listH = new byte[4];
            var size = new byte[4];
            var rgn = new byte[4];
            if (stream.Read(listH, 0, listH.Length) != listH.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (Encoding.ASCII.GetString(listH) != "LIST")
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(size, 0, size.Length) != size.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(rgn, 0, rgn.Length) != rgn.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }

            var r = Encoding.ASCII.GetString(rgn);
            if (r != "rgn " && r != "rgn2")
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            var sizeR = BitConverter.ToUInt32(size, 0);
            (int start, int end)? key;
            key = null;
            int? number;
            number = null;
            // Bounded by the region list's own size, measured from its start, the same way as in
            // ParseInstrumentList.
            while (stream.Position < pos0 + "LIST".Length + 4 + sizeR)
            {
                var chunkH = LookChunkSummary(stream);
                if (chunkH == null)
                {
                    throw new Exception(Resources.UnknownDlsFormat);
                }
                switch (chunkH.Value.id)
                {
                    case "rgnh":
                        key = ParseRegionHeaderChunk(stream);
                        break;
                    case "wlnk":
                        number = ParseWaveLinkChunk(stream);
                        break;
                    default:
                        IgnoreChunk(stream, chunkH.Value.size);
                        break;
                }
            }
            if (key == null || number == null)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            return (key.Value.start, key.Value.end, number.Value);
        }

        /// <summary>
        /// Reads the 22 bytes of a rgnh chunk (header, key range, velocity range and three 2-byte
        /// fields) and returns the key range.
        /// </summary>
        private static (int start, int end) ParseRegionHeaderChunk(Stream stream)
        {
            var rgnh = new byte[4];
            var size = new byte[4];
            var rangeKey = new byte[4];
            var rangeVelocity = new byte[4];
            var fusOptions = new byte[2];
            var usKeyGroup = new byte[2];
            var usLayer = new byte[2];
            if (stream.Read(rgnh, 0, rgnh.Length) != rgnh.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(size, 0, size.Length) != size.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(rangeKey, 0, rangeKey.Length) != rangeKey.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(rangeVelocity, 0, rangeVelocity.Length) != rangeVelocity.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(fusOptions, 0, fusOptions.Length) != fusOptions.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(usKeyGroup, 0, usKeyGroup.Length) != usKeyGroup.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(usLayer, 0, usLayer.Length) != usLayer.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // Low and high key are the two 16-bit halves of the key-range field, decoded by
            // BitConverter in the host's byte order, which matches the file's little-endian order
            // on little-endian machines. Parse treats both ends as inclusive.
            ushort uiLowKey = BitConverter.ToUInt16(rangeKey, 0);
            ushort uiHighKey = BitConverter.ToUInt16(rangeKey, 2);
            ushort uiLowVel = BitConverter.ToUInt16(rangeVelocity, 0);
            ushort uiHighVel = BitConverter.ToUInt16(rangeVelocity, 2);
            ushort usFusOptions = BitConverter.ToUInt16(fusOptions, 0);
            ushort usUsKeyGroup = BitConverter.ToUInt16(usKeyGroup, 0);
            ushort usUsLayer = BitConverter.ToUInt16(usLayer, 0);
            return (uiLowKey, uiHighKey);
        }

        /// <summary>
        /// Reads a wsmp chunk header and its fixed fields, then its loop records. If the id is not
        /// "wsmp" it rewinds and returns null.
        /// </summary>
        private static (int loopType, int loopStart, int loopLength, int fineTune)? ParseWaveSampleChunk(Stream stream)
        {
            var pos0 = stream.Position;
            var wsmp = new byte[4];
            var size = new byte[4];
            var cbSize = new byte[4];
            var usUnityNote = new byte[2];
            var sFineTune = new byte[2];
            var lAttenuation = new byte[4];
            var fusOptions = new byte[4];
            var cSampleLoopsBytes = new byte[4];
            if (stream.Read(wsmp, 0, wsmp.Length) != wsmp.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (Encoding.ASCII.GetString(wsmp) != "wsmp")
            {
                stream.Position = pos0;
                return null;
            }
            if (stream.Read(size, 0, size.Length) != size.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(cbSize, 0, cbSize.Length) != cbSize.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(usUnityNote, 0, usUnityNote.Length) != usUnityNote.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(sFineTune, 0, sFineTune.Length) != sFineTune.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(lAttenuation, 0, lAttenuation.Length) != lAttenuation.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(fusOptions, 0, fusOptions.Length) != fusOptions.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(cSampleLoopsBytes, 0, cSampleLoopsBytes.Length) != cSampleLoopsBytes.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            ushort iUsUnityNote = BitConverter.ToUInt16(usUnityNote, 0);
            short iSFineTune = BitConverter.ToInt16(sFineTune, 0);
            int iLAttenuation = BitConverter.ToInt32(lAttenuation, 0);
            uint iFusOptions = BitConverter.ToUInt32(fusOptions, 0);
            uint iCSampleLoopsBytes = BitConverter.ToUInt32(cSampleLoopsBytes, 0);
            // Defaults to (-1, -1, -1) when there are no loop records; Parse then maps the -1 loop
            // type to Release.
            var loop = (-1, -1, -1);
            // Every loop record is read so the stream moves past all of them, but each overwrites
            // the last, so with two records only the second is returned.
            for (int i = 0; i < iCSampleLoopsBytes; i++)
            {
                loop = ParseSampleLoop(stream);
            }
            return (loop.Item1, loop.Item2, loop.Item3, iSFineTune);
        }

        /// <summary>
        /// Reads one 16-byte loop record: its own size field, then type, start and length. The size
        /// field is read but not used to skip extra bytes.
        /// </summary>
        private static (int type, int start, int length) ParseSampleLoop(Stream stream)
        {
            var loopSize = new byte[4];
            var stagetype = new byte[4];
            var start = new byte[4];
            var lLength = new byte[4];
            if (stream.Read(loopSize, 0, loopSize.Length) != loopSize.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(stagetype, 0, stagetype.Length) != stagetype.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(start, 0, start.Length) != start.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(lLength, 0, lLength.Length) != lLength.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }

            uint iSize = BitConverter.ToUInt32(loopSize, 0);
            uint iStageType = BitConverter.ToUInt32(stagetype, 0);
            uint ulStart = BitConverter.ToUInt32(start, 0);
            uint ulLength = BitConverter.ToUInt32(lLength, 0);
            // Start and length are sample offsets in the wave's original rate; Parse rescales them
            // by its resampling ratios.
            return ((int)iStageType, (int)ulStart, (int)ulLength);
        }

        /// <summary>
        /// Reads the 20-byte wlnk chunk and returns its last 4-byte field.
        /// </summary>
        private static int ParseWaveLinkChunk(Stream stream)
        {
            var wlnk = new byte[4];
            var size = new byte[4];
            var fusOptions0 = new byte[2];
            var usPhaseGroup0 = new byte[2];
            var ulChannel0 = new byte[4];
            var ulChannel1 = new byte[4];
            if (stream.Read(wlnk, 0, wlnk.Length) != wlnk.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(size, 0, size.Length) != size.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(fusOptions0, 0, fusOptions0.Length) != fusOptions0.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(usPhaseGroup0, 0, usPhaseGroup0.Length) != usPhaseGroup0.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(ulChannel0, 0, ulChannel0.Length) != ulChannel0.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(ulChannel1, 0, ulChannel1.Length) != ulChannel1.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            ushort usFusOptions0 = BitConverter.ToUInt16(fusOptions0, 0);
            ushort usPhaseGroup00 = BitConverter.ToUInt16(usPhaseGroup0, 0);
            uint ulChannel00 = BitConverter.ToUInt32(ulChannel0, 0);
            uint ulTableIndex = BitConverter.ToUInt32(ulChannel1, 0);
            // That value becomes a region's number, which Parse uses directly as a position in the
            // wave pool array, built in the order the wave lists appear.
            return (int)ulTableIndex;
        }

        /// <summary>
        /// Reads an INFO list and returns the text of its INAM entry, or null when there is none. A
        /// header that is short or not LIST/INFO rewinds the stream to where it began and returns
        /// null.
        /// </summary>
        private static string ParseListOfInformations(Stream stream)
        {
            var pos0 = stream.Position;
            var list = new byte[4];
            if (stream.Read(list, 0, list.Length) != list.Length)
            {
                stream.Position = pos0;
                return null;
            }
            if (Encoding.ASCII.GetString(list) != "LIST")
            {
                stream.Position = pos0;
                return null;
            }
            var size = new byte[4];
            if (stream.Read(size, 0, size.Length) != size.Length)
            {
                stream.Position = pos0;
                return null;
            }
            // posI is just after the size field, so posI plus the size is the list's end, since
            // the size covers the "INFO" tag and the entries.
            var posI = stream.Position;
            uint ulBytes = BitConverter.ToUInt32(size, 0);
            var info = new byte[4];
            if (stream.Read(info, 0, info.Length) != info.Length)
            {
                stream.Position = pos0;
                return null;
            }
            if (Encoding.ASCII.GetString(info) != "INFO")
            {
                stream.Position = pos0;
                return null;
            }
            string name = null;
            // The + 1 stops the loop once one byte or fewer remains before the end, so a single
            // pad byte left at the end is not read as an entry.
            while (stream.Position + 1 < posI + ulBytes)
            {
                var optional = ParseInfoTextChunk(stream);
                // An entry with an unsupported id leaves the stream at its start and ends this
                // loop, so the calling loop resumes there and deals with the rest as ordinary
                // items.
                if (optional == null)
                {
                    break;
                }
                switch (optional.Value.ckID)
                {
                    case "INAM":
                        name = optional.Value.lChars;
                        break;
                    default:
                        break;
                }
            }
            return name;
        }

        /// <summary>
        /// Reads one INFO text entry: a 4-character id, then text up to the first zero byte, then
        /// an optional zero pad byte. The declared size is not used; the text length comes from the
        /// terminator.
        /// </summary>
        private static (string ckID, string lChars)? ParseInfoTextChunk(Stream stream)
        {
            var pos0 = stream.Position;
            var idList = new List<byte>();
            int x;
            // Bytes are gathered until at least 8 have been read and the last two are zero, which
            // holds once the id and a size below 65536 are in; the last 4 bytes, the size, are
            // then dropped. Example: "INAM" followed by size 6 stops after 8 bytes and leaves
            // "INAM".
            while ((x = stream.ReadByte()) >= 0)
            {
                idList.Add((byte)x);
                if (idList.Count >= 8 && idList[idList.Count - 1] == 0 && idList[idList.Count - 2] == 0)
                {
                    idList.RemoveRange(idList.Count - 4, 4);
                    break;
                }
            }
            // If the size's upper bytes are not both zero, reading goes on to a later pair of
            // zeros, the id grows longer than 4 characters, and the list check below rejects it.
            var id = Encoding.ASCII.GetString(idList.ToArray());
            var SupportedchunkList = new string[] { "IARL", "IART", "ICMS", "ICMT",
                                                    "ICOP", "ICRD", "IENG", "IGNR", "IKEY", "IMED", "INAM",
                                                    "IPRD", "ISBJ", "ISFT", "ISRC", "ISRF", "ITCH"};
            // Only the ids listed above are accepted; anything else rewinds to the entry's start
            // and returns null, which ends ParseListOfInformations' loop.
            if (!SupportedchunkList.Contains(id))
            {
                stream.Position = pos0;
                return null;
            }
            var charList = new List<byte>();
            // Text runs until the first zero byte, which is dropped. Example: "Lute" followed by 0
            // gives "Lute".
            while ((x = stream.ReadByte()) >= 0)
            {
                charList.Add((byte)x);
                if (charList.Count >= 1 && charList[charList.Count - 1] == 0)
                {
                    charList.RemoveRange(charList.Count - 1, 1);
                    break;
                }
            }
            // Decoded as ASCII, so a byte above 127 becomes '?' in the name, and Parse's exact
            // name comparisons would then not match.
            var lChars = Encoding.ASCII.GetString(charList.ToArray());
            // padding byte
            if (stream.ReadByte() != 0)
            {
                // A nonzero byte is the start of the next entry, not padding, so the stream steps
                // back one. Example: after "Lute\0" with an odd size 5 the pad 0 is consumed;
                // after an even-length text the next id's first letter is seen and given back.
                stream.Position--;
            }
            return (id, lChars);
        }

        /// <summary>
        /// Reads the wvpl list and collects every "wave" list inside it, in file order, up to the
        /// list's declared end; that order defines the indexes that regions refer to.
        /// </summary>
        private static (string waveName, int sampleRate, int loopType, int loopStartPoint, int loopLength, int tone, short[] wave)[] ParseWavePool(Stream stream)
        {
            var pos0 = stream.Position;
            var list = new byte[4];
            var size = new byte[4];
            var wvpl = new byte[4];
            if (stream.Read(list, 0, list.Length) != list.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (Encoding.ASCII.GetString(list) != "LIST")
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(size, 0, size.Length) != size.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(wvpl, 0, wvpl.Length) != wvpl.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (Encoding.ASCII.GetString(wvpl) != "wvpl")
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            var sizeW = BitConverter.ToUInt32(size, 0);
            var waves = new List<(string waveName, int sampleRate, int loopType, int loopStartPoint, int loopLength, int tone, short[] wave)>();
            // Bounded by the pool's size, measured from the start of the LIST header, like the
            // instrument and region lists.
            while (stream.Position < pos0 + "LIST".Length + 4 + sizeW)
            {
                var listH = LookListSummary(stream);
                if (listH == null)
                {
                    var chunkH = LookChunkSummary(stream);
                    if (chunkH == null)
                    {
                        throw new Exception(Resources.UnknownDlsFormat);
                    }
                    switch (chunkH.Value.id)
                    {
                        case "DATE":
                            // A chunk with the id "DATE" is skipped with one extra byte beyond its
                            // size.
                            IgnoreChunk(stream, chunkH.Value.size, 1);
                            break;
                        default:
                            IgnoreChunk(stream, chunkH.Value.size);
                            break;
                    }
                }
                else
                {
                    switch (listH.Value.type)
                    {
                        case "wave":
                            // A wave list that cannot be parsed fails the whole file here instead
                            // of being left out, so later pool indexes are never shifted.
                            var wave = ParseWaveList(stream);
                            if (wave == null)
                            {
                                throw new Exception(Resources.UnknownDlsFormat);
                            }
                            waves.Add(wave.Value);
                            break;
                        default:
                            IgnoreChunk(stream, listH.Value.size);
                            break;
                    }
                }
            }
            return waves.ToArray();
        }

        /// <summary>
        /// Reads one wave list, looping until it has a name, a format, a wave sample chunk and
        /// sample data, in whatever order they appear. It does not use the list's size, so chunks
        /// after the last needed one are left for ParseWavePool's loop to skip.
        /// </summary>
        private static (string waveName, int sampleRate, int loopType, int loopStartPoint, int loopLength, int tone, short[] wave)? ParseWaveList(Stream stream)
        {
            var pos0 = stream.Position;
            var listH = new byte[4];
            var size = new byte[4];
            var wave = new byte[4];
            if (stream.Read(listH, 0, listH.Length) != listH.Length)
            {
                stream.Position = pos0;
                return null;
            }
            if (Encoding.ASCII.GetString(listH) != "LIST")
            {
                stream.Position = pos0;
                return null;
            }
            if (stream.Read(size, 0, size.Length) != size.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(wave, 0, wave.Length) != wave.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (Encoding.ASCII.GetString(wave) != "wave")
            {
                stream.Position = pos0;
                return null;
            }
            string waveName = null;
            (ushort bitsPerSample, ushort cChannels, uint ulSampleRate)? format;
            format = null;
            (int loopType, int loopStart, int loopLength, int fineTune)? waveSample;
            waveSample = null;
            short[] wv0 = null;
            // If no header can be read before all four parts are found, the method returns null,
            // and ParseWavePool turns that into an exception.
            while (waveName == null || format == null || waveSample == null || wv0 == null)
            {
                var listH2 = LookListSummary(stream);
                if (listH2 == null)
                {
                    var chunkH = LookChunkSummary(stream);
                    if (chunkH == null)
                    {
                        return null;
                    }
                    switch (chunkH.Value.id)
                    {
                        case "fmt ":
                            format = ParseFormatChunk(stream);
                            break;
                        case "wsmp":
                            waveSample = ParseWaveSampleChunk(stream);
                            break;
                        case "data":
                            // Sample decoding needs the bit depth and channel count, so fmt must
                            // come before data in the wave list.
                            if (!format.HasValue)
                            {
                                throw new Exception(Resources.UnknownDlsFormat);
                            }
                            // The samples come back as 16-bit mono values, whatever the source
                            // depth or channel count.
                            wv0 = ParseDataChunk(stream, format.Value.bitsPerSample, format.Value.cChannels);
                            break;
                        default:
                            IgnoreChunk(stream, chunkH.Value.size);
                            break;
                    }
                }
                else
                {
                    switch (listH2.Value.type)
                    {
                        case "INFO":
                            waveName = ParseListOfInformations(stream);
                            break;
                        case "adtl":
                            // An "adtl" list is skipped with one extra byte beyond its size, the
                            // same way as the DATE chunk in the pool.
                            IgnoreChunk(stream, listH2.Value.size, 1);
                            break;
                        default:
                            IgnoreChunk(stream, listH2.Value.size);
                            break;
                    }
                }
            }
            // The sample rate is cast from unsigned; the loop fields and fine tune come straight
            // from the wave sample chunk.
            return (waveName, (int)format.Value.ulSampleRate, waveSample.Value.loopType, waveSample.Value.loopStart, waveSample.Value.loopLength, waveSample.Value.fineTune, wv0);
        }

        /// <summary>
        /// Peeks at an 8-byte chunk header and always rewinds, returning the id and size, or null
        /// when fewer than 8 bytes remain or the id fails the character test below.
        /// </summary>
        private static (string id, uint size)? LookChunkSummary(Stream stream)
        {
            var pos0 = stream.Position;
            var header = new byte[4 + 4];
            if (stream.Read(header, 0, header.Length) != header.Length)
            {
                stream.Position = pos0;
                return null;
            }
            stream.Position = pos0;
            var type = Encoding.ASCII.GetString(header, 0, 4);
            var size = BitConverter.ToUInt32(header, 4);
            // The pattern is not anchored, so one letter, digit or space anywhere in the 4-byte id
            // passes. Example: four zero bytes give null, while an id with two letters and two
            // zeros passes.
            if (!Regex.IsMatch(type, "([a-z]|[A-Z]|[0-9]|( ))+"))
            {
                return null;
            }
            return (type, size);
        }

        /// <summary>
        /// Skips a whole chunk or list: its 8-byte header, the declared size and an optional extra
        /// offset, all read from the chunk's start.
        /// </summary>
        private static void IgnoreChunk(Stream stream, uint size, int offset = 0)
        {
            // Computed as a long, so a size near uint.MaxValue plus the header does not overflow;
            // the result must fit in the bytes left or the call throws. A negative result is only
            // possible with a negative offset.
            var length = 4L + 4 + size + offset;
            if (length < 0 || length > stream.Length - stream.Position)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // The skipped bytes are read into a buffer of the full length, so skipping a large
            // chunk allocates that much memory at once.
            var buff = new byte[length];
            if (stream.Read(buff, 0, buff.Length) != buff.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
        }

        /// <summary>
        /// Reads a fmt chunk as 26 bytes: the header plus an 18-byte format block that ends with a
        /// 2-byte extra-size field. Only bits per sample, channel count and sample rate are
        /// returned.
        /// </summary>
        private static (ushort bitsPerSample, ushort cChannels, uint ulSampleRate) ParseFormatChunk(Stream stream)
        {
            var fmt = new byte[4];
            var size = new byte[4];
            var usFormat = new byte[2];
            var cChannels = new byte[2];
            var ulSampleRate = new byte[4];
            var ulBytesPerSec = new byte[4];
            var usBlockAlign = new byte[2];
            var usBitsPerSample = new byte[2];
            var cbSize = new byte[2];
            // Each field is checked for a short read, so a file that ends inside the format block
            // throws instead of returning partial values.
            if (stream.Read(fmt, 0, fmt.Length) != fmt.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(size, 0, size.Length) != size.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(usFormat, 0, usFormat.Length) != usFormat.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(cChannels, 0, cChannels.Length) != cChannels.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(ulSampleRate, 0, ulSampleRate.Length) != ulSampleRate.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(ulBytesPerSec, 0, ulBytesPerSec.Length) != ulBytesPerSec.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(usBlockAlign, 0, usBlockAlign.Length) != usBlockAlign.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(usBitsPerSample, 0, usBitsPerSample.Length) != usBitsPerSample.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(cbSize, 0, cbSize.Length) != cbSize.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            ushort iUsFormat = BitConverter.ToUInt16(usFormat, 0);
            ushort iCChannels = BitConverter.ToUInt16(cChannels, 0);
            uint iUlSampleRate = BitConverter.ToUInt32(ulSampleRate, 0);
            uint iUlBytesPerSec = BitConverter.ToUInt32(ulBytesPerSec, 0);
            ushort iUsBlockAlign = BitConverter.ToUInt16(usBlockAlign, 0);
            ushort iUsBitsPerSample = BitConverter.ToUInt16(usBitsPerSample, 0);
            // Neither the format tag nor the block alignment is checked; ParseDataChunk works only
            // from the bit depth and channel count.
            return (iUsBitsPerSample, iCChannels, iUlSampleRate);
        }

        /// <summary>
        /// Reads a data chunk and converts it to 16-bit mono samples. The declared size must fit in
        /// the remaining stream, or the method throws before allocating.
        /// </summary>
        private static short[] ParseDataChunk(Stream stream, ushort bitPerSample, ushort channels)
        {
            var data = new byte[4];
            var size = new byte[4];
            if (stream.Read(data, 0, data.Length) != data.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            if (stream.Read(size, 0, size.Length) != size.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            // Read as signed, so a size with the top bit set comes out negative and is rejected by
            // the check below.
            var sampleSize = BitConverter.ToInt32(size, 0);
            if (sampleSize < 0 || sampleSize > stream.Length - stream.Position)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            var samples = new byte[sampleSize];
            if (stream.Read(samples, 0, samples.Length) != samples.Length)
            {
                throw new Exception(Resources.UnknownDlsFormat);
            }
            var result = new List<short>();
            // The stride is bytes per sample times channels, so 16-bit stereo steps 4 bytes per
            // frame and 1000 data bytes give 250 samples. Two channels keep only the first of each
            // frame.
            var xByte = bitPerSample == 8 ? 1 : 2;
            var yByte = channels == 2 ? 2 : 1;
            int i = 0;
            while (i < samples.Length)
            {
                if (bitPerSample == 8)
                {
                    // 8-bit samples are unsigned around 128: byte 0 becomes -32768, 128 becomes 0
                    // and 255 becomes 32512.
                    result.Add((short)((samples[i] - 128) << 8));
                }
                else
                {
                    result.Add(BitConverter.ToInt16(samples, i));
                }
                // Each step covers one frame; other channels in a two-channel frame are skipped,
                // not mixed.
                i += (xByte * yByte);
            }
            return result.ToArray();
        }
    }
}
