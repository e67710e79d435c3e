/*
 * Renders notes, chords and whole scores into 16-bit mono samples and plays them through one
 * shared SoundPlayer. Init loads instruments from DLS files. Each note is built from one of two
 * sources: an additive sine synthesizer, or an instrument's sampled key wave extended by its loop.
 * Both paths normalize the note, fade out its last 2205 samples, scale it by a volume table and
 * convert it to short. Chords sum the parts at one position. A score renders each part on its own
 * task, overlaps successive notes by that fade length, then mixes the parts in eight slices and
 * caches the result until the inputs change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Media;
using System.Threading.Tasks;

namespace NekoChord
{
    public class Sound
    {
        public const double InternalSoundLengthSeconds = 10;

        /// <summary>
        /// Shared by every playback call; Play stops the player and replaces the stream, so a new
        /// sound cuts off the one before it.
        /// </summary>
        private static volatile SoundPlayer player;
        private static volatile Stream soundStream;

        /// <summary>
        /// Filled by Init. The external renderer looks instruments up here by Name, which Init
        /// makes unique.
        /// </summary>
        public static IList<Instrument> Instruments { get; private set; } = new List<Instrument>();

        /// <summary>
        /// Indexed by a note's Volume, so Volume must be 0 to 15; 0 silences the note. Because each
        /// note is normalized first, this factor alone sets its loudness before the 6553.4 scaling.
        /// </summary>
        private static readonly double[] VolumeTable = new double[] {
            0, 0.007, 0.025, 0.077, 0.142, 0.27, 0.347, 0.425, 0.565, 0.685, 0.808, 0.958, 1.165, 1.285, 1.375, 1.575
        };

        /// <param name="directory">\models 内のインストルメントを読む対象ディレクトリ</param>
        /// <returns>読み込んだDLSファイルとインストルメント数の組</returns>
        public static (int, int) Init(string directory)
        {
            // Cleared first so that calling Init again replaces the instruments instead of
            // appending to them.
            Instruments.Clear();

            int dlsCount = 0;
            int parsedDlsCount = 0;
            // Any exception in this block, such as a missing directory, is swallowed, and Init
            // returns the counts reached so far.
            try
            {
                // まずModelsのDLSを読む
                var tasks = new List<Task<Dls>>();
                // Each file ending in .dls (any case) is parsed on its own task. A parse exception
                // yields null, so the file counts in dlsCount but not in parsedDlsCount.
                foreach (string file in Directory.GetFiles(directory))
                {
                    if (file.ToLower().EndsWith(".dls")) {
                        dlsCount++;
                        tasks.Add(Task.Run(() =>
                        {
                            try { return Dls.Parse(file); }
                            catch { return null; }
                        }));
                    }
                }
                var task = Task.WhenAll(tasks);
                // Spins until every parse task is done. Results are then read in file order, so
                // instrument order follows Directory.GetFiles.
                while (!task.IsCompleted) { }

                foreach (var t in tasks)
                    if (t.Result != null) {
                        foreach (var instrument in t.Result.Instruments)
                            Instruments.Add(instrument);
                        parsedDlsCount++;
                    }
            }
            catch { }

            // 楽器名の重複を解決
            var nameTable = new Dictionary<string, int>();
            // The first instrument keeps its name and later copies get a counter suffix. For three
            // named "Piano" the result is "Piano", "Piano (1)", "Piano (2)", because the table key
            // stays the original name.
            foreach (var instrument in Instruments)
                if (nameTable.ContainsKey(instrument.Name)) {
                    nameTable[instrument.Name]++;
                    instrument.Name += " (" + nameTable[instrument.Name] + ")";
                }
                else
                    nameTable.Add(instrument.Name, 0);

            // Drops the score cache because the instrument set may have changed, so the next
            // PrepareScoreSoundSource renders again.
            previousScore = null;
            previousOvertones = null;
            previousDecays = null;
            previousWave = null;

            // Order is (parsed successfully, .dls files found); e.g. 3 files with one failing to
            // parse gives (2, 3).
            return (parsedDlsCount, dlsCount);
        }

        public static void Stop()
        {
            // Created lazily so Stop also works before anything has been played.
            if (player == null) player = new SoundPlayer();
            player.Stop();
        }

        public static async Task PlaySimpleNote(int key, int volume, NoteType length, string instrument)
        {
            var note = new Note(key, volume, false);
            var part = new Part { Instrument = instrument };
            // Adds the same Note instance once per position, (int)length times, then plays from
            // position 0 with one tempo of 120 set at position 0.
            for (int i = 0; i < (int)length; i++) part.Notes.Add(note);
            await PlayNote(part, 0, new Dictionary<int, int> { { 0, 120 } });
        }

        public static async Task PlayNote(Part part, int noteStartPosition, IDictionary<int, int> tempos, bool playAsync = true)
        {
            // Uses the global tone settings and discards the fade length, which only score mixing
            // needs.
            await Play(PrepareNoteSoundSource(
                part,
                noteStartPosition,
                MainWindow.Model.ToneSetting.OvertoneRatios,
                MainWindow.Model.ToneSetting.DecayRatios,
                tempos
            ).Item1, playAsync);
        }

        /// <returns>波形、最後の2.5msの長さ</returns>
        public static (short[], int) PrepareNoteSoundSource(
            Part part,
            int startPosition,
            IList<double> overtoneRatios,
            IList<double> decayRatios,
            IDictionary<int, int> tempos
        )
        {
            // Only an instrument name equal to that resource string uses the synthesizer; any
            // other name is looked up among the loaded instruments.
            if (part.Instrument == Properties.Resources.SolrivikInternalSoundSource)
                return PrepareNoteSoundSourceInternal(part, startPosition, overtoneRatios, decayRatios, tempos);
            return PrepareNoteSoundSourceExternal(part, startPosition, part.Instrument, tempos);
        }

        /// <returns>波形、最後の2.5msの長さ</returns>
        private static (short[], int) PrepareNoteSoundSourceExternal(
            Part part,
            int noteStartPosition,
            string instrumentName,
            IDictionary<int, int> tempos
        )
        {
            // The cutSize extra samples form a fade tail past the note's end. A null note or a
            // muted part still returns zeros of full length, so timing in a score is kept.
            int waveSize = GetWaveSizeOfNote(part, noteStartPosition, tempos, Dls.SamplingRate);
            int cutSize = 2205;
            if (part.Notes[noteStartPosition] == null || part.Mute)
                return (new short[waveSize + cutSize], cutSize);

            /// ループを考慮して書き込み
            var source = new short[waveSize + cutSize];
            // The first instrument with a matching name is used. If none matches, source stays all
            // zeros.
            foreach (var instrument in Instruments)
            {
                if (instrument.Name != instrumentName) continue;
                var wave = instrument.Keys[part.Notes[noteStartPosition].Key];
                // The sample start is copied, truncated if it is longer than the note needs.
                Array.Copy(wave.Data, source, Math.Min(wave.Data.Length, source.Length));
                int index = wave.Data.Length;
                // For loop type Continue the loop region is appended repeatedly until source is
                // full. With LoopLength 0 it runs from LoopStartIndex to the end: Data length 1000
                // and LoopStartIndex 600 repeat samples 600..999.
                while (wave.LoopType == LoopType.Continue && index < source.Length)
                {
                    // 先頭に戻る
                    if (wave.LoopLength > 0)
                        for (int i = 0; i < wave.LoopLength && index < source.Length; i++)
                            source[index++] = wave.Data[wave.LoopStartIndex + i];
                    else
                    {
                        for (int i = wave.LoopStartIndex; i < wave.Data.Length && index < source.Length; i++)
                            source[index++] = wave.Data[i];
                    }
                }
                break;
            }

            // [-1,1]に正規化
            var sound = new double[source.Length];
            // Divides by the larger absolute extreme. The int casts keep Math.Abs from overflowing
            // on short.MinValue.
            var max = Math.Max(Math.Abs((int)source.Max()), Math.Abs((int)source.Min()));
            for (int i = 0; i < source.Length; i++) sound[i] = (double)source[i] / max;

            // KeyOff付近を直線でデカイ
            var t = -1.0 / (cutSize - 1);
            for (int i = sound.Length - cutSize; i < sound.Length; i++)
                sound[i] = sound[i] * (t * (i - sound.Length + cutSize) + 1);

            // 音量を反映
            for (int i = 0; i < sound.Length; i++) sound[i] = sound[i] * VolumeTable[part.Notes[noteStartPosition].Volume];

            // 16bit化
            var output = new short[sound.Length];
            // Amplitude 1.0 maps to 6553. The largest table entry, 1.575, gives about 10321.
            for (int i = 0; i < output.Length; i++) output[i] = (short)(sound[i] * 6553.4);

            // Returns the fade length so that score rendering can overlap the next note onto this
            // tail.
            return (output, cutSize);
        }

        /// <summary>
        /// Sums the seconds over every position from the note start to its end inclusive, with each
        /// position lasting 1/192 of a half note at the tempo in effect. Tempo keys are read in
        /// dictionary order and treated as ascending.
        /// </summary>
        private static int GetWaveSizeOfNote(Part part, int noteStartPosition, IDictionary<int, int> tempos, int samplingRate)
        {
            int noteEndPosition = ModelUtil.GetNoteEndPosition(part, noteStartPosition);
            var tempoPositions = tempos.Keys.ToList();
            // startTempoIndex and endTempoIndex are the last tempo keys at or before the note
            // start and the note end, which bounds the backward search below.
            int startTempoIndex = -1;
            for (int i = 0; i < tempoPositions.Count; i++)
            {
                if (tempoPositions[i] > noteStartPosition)
                    break;
                startTempoIndex = i;
            }
            int endTempoIndex = -1;
            for (int i = 0; i < tempoPositions.Count; i++)
            {
                if (tempoPositions[i] > noteEndPosition)
                    break;
                endTempoIndex = i;
            }
            double seconds = 0;
            int currentTempo = -1;
            int nextUpdateIndex = -1;
            for (int i = noteStartPosition; i <= noteEndPosition; i++)
            {
                // The tempo is looked up again only when position i reaches the next tempo change,
                // so long notes skip the search most of the time.
                if (i >= nextUpdateIndex)
                {
                    for (int j = endTempoIndex; j >= startTempoIndex; j--)
                    {
                        if (tempoPositions[j] <= i)
                        {
                            currentTempo = tempos[tempoPositions[j]];
                            nextUpdateIndex = j + 1 < tempoPositions.Count ? tempoPositions[j + 1] : int.MaxValue;
                            break;
                        }
                    }
                }
                // At tempo 120 a half note is 1 s and a position is 1/192 s. A 96-position note
                // then lasts 0.5 s, which is 11025 samples at 22050 Hz.
                double halfNoteLength = 120.0 / currentTempo;
                double positionLength = (1.0 / 192.0) * halfNoteLength;
                seconds += positionLength;
            }
            return (int)(seconds * samplingRate);
        }

        /// <returns>波形、最後の2.5msの長さ</returns>
        private static (short[], int) PrepareNoteSoundSourceInternal(
            Part part,
            int startPosition,
            IList<double> overtoneRatios,
            IList<double> decayRatios,
            IDictionary<int, int> tempos
        )
        {
            int samplingRate = 22050; // Hz
            int waveSize = GetWaveSizeOfNote(part, startPosition, tempos, samplingRate);
            int cutSize = 2205;
            if (part.Notes[startPosition] == null || part.Mute)
                return (new short[waveSize + cutSize], cutSize);

            // The length in ms includes the fade tail. GenerateSinWave adds one sample, so the
            // array can be one sample longer than waveSize + cutSize. The amplitude passed in
            // cancels out under the normalization below.
            var sound = GenerateSingleWave(
                Frequency.Of[part.Notes[startPosition].Key],
                (short)part.Notes[startPosition].Volume,
                (waveSize + cutSize) / (double)samplingRate * 1000.0, // ミリ秒
                overtoneRatios,
                decayRatios
            );

            // [-1,1]に正規化
            var max = Math.Max(Math.Abs(sound.Max()), Math.Abs(sound.Min()));
            for (int i = 0; i < sound.Length; i++) sound[i] = sound[i] / max;

            // KeyOff付近を直線でデカイ
            var t = -1.0 / (cutSize - 1);
            for (int i = sound.Length - cutSize; i < sound.Length; i++)
                sound[i] = sound[i] * (t * (i - sound.Length + cutSize) + 1);

            // 音量を反映
            for (int i = 0; i < sound.Length; i++) sound[i] = sound[i] * VolumeTable[part.Notes[startPosition].Volume];

            // 16bit化
            var output = new short[sound.Length];
            for (int i = 0; i < output.Length; i++) output[i] = (short)(sound[i] * 6553.4);
            return (output, cutSize);
        }

        public static async Task PlayChord(IList<Part> parts, int chordStartPosition, IDictionary<int, int> tempos, bool playAsync = true)
        {
            await Play(PrepareChordSoundSource(parts, chordStartPosition, tempos), playAsync);
        }

        /// <summary>
        /// Muted parts are skipped. The mix is as long as the longest note wave, and shorter waves
        /// leave their tail entries unchanged.
        /// </summary>
        public static short[] PrepareChordSoundSource(IList<Part> parts, int chordStartPosition, IDictionary<int, int> tempos)
        {
            var waves = new List<short[]>();
            foreach (Part part in parts)
                if (!part.Mute)
                    waves.Add(PrepareNoteSoundSource(
                        part,
                        chordStartPosition,
                        MainWindow.Model.ToneSetting.OvertoneRatios,
                        MainWindow.Model.ToneSetting.DecayRatios,
                        tempos
                    ).Item1);

            // With every part muted the chord is silence.
            var compoundWave = new short[waves.Select(s => s.Length).DefaultIfEmpty(0).Max()];
            foreach (short[] wave in waves)
                for (int i = 0; i < wave.Length; i++)
                    compoundWave[i] += wave[i];

            return compoundWave;
        }

        /// <summary>
        /// A cache of the last rendered score and tone settings. It is compared with Score.Equals
        /// and element-wise ratio lists, and Init clears it.
        /// </summary>
        private static volatile Score previousScore = null;
        private static volatile IList<double> previousOvertones = null;
        private static volatile IList<double> previousDecays = null;
        private static volatile short[] previousWave = null;
        public static async Task<short[]> PrepareScoreSoundSource(Score score, IList<double> overtoneRatios, IList<double> decayRatios)
        {
            if (score.Equals(previousScore) && overtoneRatios.SequenceEqual(previousOvertones) && decayRatios.SequenceEqual(previousDecays))
                return previousWave.ToArray();

            // Part毎にTaskを作成
            var partTasks = new List<Task<short[]>>();
            foreach (Part part in score.Parts)
            {
                Part currentPart = part;
                partTasks.Add(Task.Run(() =>
                {
                    // Noteそれぞれの波形を取得
                    var notes = new List<(short[], int)>();
                    // Steps from each note's start to just past its end, so each note or null
                    // position run is rendered once.
                    for (int i = 0; i < currentPart.Notes.Count; i = ModelUtil.GetNoteEndPosition(currentPart, i) + 1)
                        notes.Add(PrepareNoteSoundSource(currentPart, i, overtoneRatios, decayRatios, score.Tempos));

                    // 1Note毎の先頭のcutSize分を削る
                    var size = 0;
                    foreach (var note in notes)
                        size += note.Item1.Length - note.Item2;
                    size += notes.Last().Item2;
                    var wave = new short[size];
                    int begin = 0;
                    foreach (var note in notes)
                    {
                        for (int i = 0; i < note.Item1.Length; i++)
                            wave[begin + i] += note.Item1[i];
                        begin += note.Item1.Length - note.Item2;
                    }
                    return wave;
                }));
            }

            await Task.WhenAll(partTasks);

            // 最大の長さをメモリ確保
            var source = new short[partTasks.Max(t => t.Result.Length)];
            // 全トラックの波形を足し合わせる処理を8分割してTaskを作成
            int devidingSize = (source.Length + 7) / 8;
            if (devidingSize == 0) devidingSize = 1;
            var tasks = new List<Task>();
            int taskStart = 0;
            for (int i = 0; i < 8; i++)
            {
                int argStart = taskStart; // ClosureだとarigStart配列が作られる
                tasks.Add(Task.Run(() =>
                {
                    for (int j = argStart; j < argStart + devidingSize && j < source.Length; j++)
                        foreach (var task in partTasks)
                            source[j] += (short)(j < task.Result.Length ? task.Result[j] : 0);
                }));
                taskStart += devidingSize;
            }

            await Task.WhenAll(tasks);

            // A clone is stored so that later edits to the caller's score object don't match the
            // cache.
            previousScore = score.Clone();
            previousOvertones = new List<double>(overtoneRatios);
            previousDecays = new List<double>(decayRatios);
            previousWave = source;

            return source.ToArray();
        }

        public static async Task Play(short[] source, bool playAsync = true)
        {
            if (player == null) player = new SoundPlayer();
            // Stops the current sound and disposes its stream before building a new one.
            player.Stop();
            player.Stream?.Dispose();
            soundStream = new MemoryStream();

            var wave = new Wave { Body = source };
            // The WAV header is built for 22050 Hz.
            wave.InitHeaderByBody(22050);
            wave.WriteTo(soundStream);

            // Rewinds so that Load reads from the header.
            soundStream.Seek(0, SeekOrigin.Begin);

            player.Stream = soundStream;
            player.Load();

            // When true, returns as soon as playback starts; otherwise awaits PlaySync on a pool
            // thread.
            if (playAsync)
                player.Play();
            else
                await Task.Run(() => player.PlaySync());
        }

        /// <summary>
        /// Adds harmonics: ratio i is the amplitude of (i+1)×frequency. The sum is divided by the
        /// sum of the ratios, then scaled by amplitude and the decay curve. Ratios [1, 0.5] at 440
        /// Hz give (sin440 + 0.5·sin880)/1.5.
        /// </summary>
        public static double[] GenerateSingleWave(
            double frequency,
            short amplitude,
            double lengthInMiliSeconds,
            IList<double> overtoneRatios,
            IList<double> decayRatios
        )
        {

            var sineWaves = new List<double[]>();
            for (int i = 0; i < overtoneRatios.Count; i++)
            {
                double overtoneFrequency = frequency * (i + 1);
                double overtoneAmplitude = overtoneRatios[i];
                var sineWave = GenerateSinWave(overtoneFrequency, overtoneAmplitude, lengthInMiliSeconds);
                if (sineWave == null) return null;

                sineWaves.Add(sineWave);
            }

            // それぞれの倍音を合成
            var waveData = new double[sineWaves.First().Length];
            var overtoneSum = overtoneRatios.Sum();
            for (int i = 0; i < waveData.Length; i++)
            {
                waveData[i] = 0;
                foreach (var sineWave in sineWaves)
                    waveData[i] += sineWave[i];

                waveData[i] /= overtoneSum;
            }

            // 音量調整
            for (int i = 0; i < waveData.Length; i++)
                waveData[i] *= amplitude;

            // 減衰曲線の倍率
            var decayCurve = CreateDecayCurve(decayRatios, waveData.Length);
            for (int i = 0; i < waveData.Length; i++)
                waveData[i] *= decayCurve[i];

            return waveData;
        }

        /// <summary>サイン波を生成</summary>
        /// <param name="frequency">周波数</param>
        /// <param name="amplitude">振幅</param>
        /// <param name="lengthInMiliSeconds">長さ</param>
        private static double[] GenerateSinWave(double frequency, double amplitude, double lengthInMiliSeconds)
        {
            double sec = lengthInMiliSeconds / 1000.0;
            // Plus one sample, so 100 ms gives 2206 samples.
            double[] wave = new double[(int)(22050 * sec + 1)]; // サンプリング周波数が 22,050 Hz (固定)

            // angFreqの算出式 (0 - 2Π)の範囲
            // a = 2Π * f / SAMPLING_FREQ
            double angFreq = 2 * Math.PI * frequency / 22050.0;

            double sinX = 0;
            for (int i = 0; i < wave.Length; ++i)
            {
                wave[i] = amplitude * Math.Sin(sinX);
                sinX += angFreq;
                // Wrapping the phase keeps the Sin argument small without changing the result.
                if (sinX > 2 * Math.PI) sinX -= 2 * Math.PI;
            }

            return wave;
        }

        /// <summary>
        /// The decay ratios are evenly spaced control points. Each of the Count−1 segments gets
        /// ceil(size/(Count−1)) linearly interpolated samples, from ratios[i] at j=0 to ratios[i+1]
        /// at the segment's last sample. The curve can be longer than size: 4 ratios and size 10
        /// give 12 entries.
        /// </summary>
        private static IList<double> CreateDecayCurve(IList<double> decayRatios, int size)
        {
            var decayCurve = new List<double>();
            // 山と谷を作って線形補完
            for (int i = 0; i < decayRatios.Count - 1; i++)
            {
                double x0 = i;
                double x1 = i + 1.0;
                double y0 = decayRatios[i];
                double k = (decayRatios[i + 1] - y0) / (x1 - x0);
                int splittedSize = (int)Math.Ceiling((double)size / (decayRatios.Count - 1));
                for (int j = 0; j < splittedSize; j++)
                    decayCurve.Add(k * (x1 - x0) / (splittedSize - 1) * j + y0);
            }

            // 立ち上がりの1%を線形でデカイ
            int cutStart = (int)(0.01 * decayCurve.Count);
            // Ramps the first 1% from 0 so that at index cutStart−1 it meets the curve's value
            // there.
            var s = decayCurve[cutStart - 1] / (cutStart - 1);
            for (int i = 0; i < cutStart; i++)
                decayCurve[i] = s * i;

            // 終わり付近の1%を線形でデカイ
            int cutEnd = (int)(0.01 * decayCurve.Count);
            // Ramps the last 1% from the value just before it down to 0 at the final entry.
            var t = -decayCurve[decayCurve.Count - cutEnd - 1] / (cutEnd - 1);
            for (int i = decayCurve.Count - cutEnd; i < decayCurve.Count; i++)
                decayCurve[i] = t * (i - (decayCurve.Count - cutEnd)) + decayCurve[decayCurve.Count - cutEnd - 1];

            return decayCurve;
        }

    }
}
