/*
 * Builds DLS and WAV files byte by byte in the temp directory, reads them back through Dls.Parse
 * and Wave.ReadFrom, and checks the samples, headers and loops that come out. The small helpers
 * turn integers into bytes and wrap them in RIFF chunks and lists, which nest into instruments,
 * wave lists and a whole DLS collection. Synthesized tones are written, reread and measured by
 * ToneAnalysis for overtones and decays. The loudness test sets the static MainWindow.Model before
 * calling Loudness.Calculate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace NekoChord.Tests
{
    public class SoundTests
    {
        // A frequency on an exact FFT bin (40 of 2048 at 22050 Hz), so spectra do not leak.
        private const double Tone = 22050.0 * 40 / 2048;

        private static byte[] Cat(params byte[][] parts) => parts.SelectMany(p => p).ToArray();

        /// <summary>
        /// Each value is cast to ushort, so 0xFFFF gives the bytes FF FF, which read back as the
        /// short -1; BitConverter uses machine byte order, which is little-endian on the usual
        /// platforms, as RIFF expects.
        /// </summary>
        private static byte[] U16(params int[] values) => values.SelectMany(v => BitConverter.GetBytes((ushort)v)).ToArray();

        private static byte[] U32(params int[] values) => values.SelectMany(v => BitConverter.GetBytes(v)).ToArray();

        // A RIFF chunk, padded to an even length.
        private static byte[] Chunk(string id, params byte[][] body)
        {
            var data = Cat(body);
            // The size field counts only the body, and an odd body gets one zero pad byte:
            // "Piano_4C_Renew\0" is 15 bytes, so 1 pad byte follows.
            return Cat(Encoding.ASCII.GetBytes(id), U32(data.Length), data, new byte[data.Length % 2]);
        }

        /// <summary>
        /// The list type's four characters open the body and are counted in the LIST size.
        /// </summary>
        private static byte[] List(string type, params byte[][] body) => Chunk("LIST", Encoding.ASCII.GetBytes(type), Cat(body));

        private static byte[] Info(string name) => List("INFO", Chunk("INAM", Encoding.ASCII.GetBytes(name + "\0")));

        /// <summary>
        /// The wave argument is the last field of wlnk; the tests pair 0, 1 and 2 with the wave
        /// lists in the order they are written.
        /// </summary>
        private static byte[] Instrument(string name, int lowKey, int highKey, int wave) =>
            List("ins ", Info(name), Chunk("insh", U32(1, 0, 0)),
                List("lrgn", List("rgn ", Chunk("rgnh", U16(lowKey, highKey, 0, 127, 0, 0, 0)), Chunk("wlnk", U16(0, 0), U32(1, wave)))));

        private static byte[] WaveList(string name, short[] samples, int loopStart, int loopLength) =>
            WaveList(name, 16, samples.SelectMany(BitConverter.GetBytes).ToArray(), loopStart, loopLength);

        /// <summary>
        /// Block align and byte rate follow from bits: 8 bits gives 1 and 44100, while 16 bits
        /// gives 2 and 88200. The loop start and length go into the wsmp chunk.
        /// </summary>
        private static byte[] WaveList(string name, int bits, byte[] data, int loopStart, int loopLength) =>
            List("wave", Info(name),
                Chunk("fmt ", U16(1, 1), U32(44100, 44100 * bits / 8), U16(bits / 8, bits, 0)),
                Chunk("wsmp", U32(20), U16(60, 0), U32(0, 0, 1), U32(16, 0, loopStart, loopLength)),
                Chunk("data", data));

        /// <summary>
        /// The RIFF size field is written as 0, and the file stays in the temp directory.
        /// </summary>
        private static string DlsFile(int count, byte[] instruments, byte[] waves)
        {
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".dls");
            File.WriteAllBytes(file, Cat(Encoding.ASCII.GetBytes("RIFF"), U32(0), Encoding.ASCII.GetBytes("DLS "),
                Chunk("colh", U32(count)), List("lins", instruments), List("wvpl", waves)));
            return file;
        }

        [Fact]
        public void DlsInstrumentIsResampledAndRetunedOntoEveryKey()
        {
            Frequency.Init(440);
            var samples = Enumerable.Repeat((short)1000, 64).ToArray();
            // DLS keys 48..72 are the program's keys 36..60; "Mystery" names no known pitch.
            var file = DlsFile(3, Cat(Instrument("Piano", 48, 72, 0), Instrument("Strings", 0, 127, 1), Instrument("Organ", 48, 72, 2)),
                Cat(WaveList("Piano_4C_Renew", samples, 16, 32), WaveList("Mystery", samples, 0, 0),
                    // 8-bit samples are unsigned: 132 is 4 steps above the centre, 1024 in 16 bits.
                    WaveList("Piano_4C_Renew", 8, Enumerable.Repeat((byte)132, 64).ToArray(), 16, 32)));

            var instruments = Dls.Parse(file).Instruments;

            // The expected value matches the 8-bit Organ wave, 132 read as 1024 and smoothed twice
            // to 655.36, rather than the Strings instrument's Mystery wave.
            Assert.Equal(1024 * 0.8 * 0.8, instruments[1].Keys[48].Data[0], 1.0);
            var piano = instruments[0];
            Assert.Equal("Piano", piano.Name);
            Assert.All(piano.Keys, Assert.NotNull);
            // Key 48 is the sample's own pitch: halved from 44100 Hz to 22050 Hz, loop points
            // halved with it, and smoothed once per transform (1000 * 0.8 * 0.8).
            var own = piano.Keys[48];
            Assert.Equal(32, own.Data.Length);
            Assert.Equal(640, own.Data[0]);
            Assert.Equal((8, 16, LoopType.Continue), (own.LoopStartIndex, own.LoopLength, own.LoopType));
            // An octave lower the same sample is stretched to twice the length.
            Assert.InRange(piano.Keys[36].Data.Length, 63, 64);
            // Key 36 is twelve keys below 48, so the loop start of 8 doubles to about 16, with one
            // sample allowed for rounding.
            Assert.InRange(piano.Keys[36].LoopStartIndex, 15, 16);

            // A sample whose name cannot be read fails the file, not just its instrument.
            file = DlsFile(1, Instrument("Piano", 48, 72, 0), WaveList("Piano_4C_Renew_2", samples, 16, 32));
            // Assert.Throws needs the exact type, so a subclass of Exception would fail this
            // assertion.
            Assert.Equal("Unknown DLS format", Assert.Throws<Exception>(() => Dls.Parse(file)).Message);
        }

        [Fact]
        public void SynthesizedToneSurvivesAWaveFileAndItsOvertonesAndDecayAreMeasured()
        {
            Frequency.Init(440);
            // The weights 1, 0.5 and 0.25 are what the overtone analysis must report, and 1500
            // reappears as PlayTimeMsec after the round trip.
            var synthesized = Sound.GenerateSingleWave(Tone, 10000, 1500, new[] { 1, 0.5, 0.25 }, new double[] { 1, 1 });
            var wave = new Wave { Body = synthesized.Select(x => (short)x).ToArray() };
            wave.InitHeaderByBody(22050);
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".wav");
            using (var stream = File.Create(file)) wave.WriteTo(stream);

            var read = Wave.ReadFrom(file);

            // A 44-byte header plus 2 bytes per 16-bit mono sample, with no extra chunks.
            Assert.Equal(44 + wave.Body.Length * 2, new FileInfo(file).Length);
            Assert.Equal((22050, 1, 16, 1500), (read.Header.SamplingRate, read.Header.Channel, read.Header.BitPerSample, read.Header.PlayTimeMsec));
            Assert.Equal(wave.Body, read.Body);
            var overtones = ToneAnalysis.ExecuteForOvertones(read, 4);
            // The fourth overtone is 0 because only three weights were given, and rounding to two
            // places absorbs small numeric error.
            Assert.Equal(new[] { 1, 0.5, 0.25, 0 }, overtones.Select(r => Math.Round(r, 2)));

            // The second half at half the amplitude decays to 0.5.
            for (int i = read.Body.Length / 2; i < read.Body.Length; i++) read.Body[i] /= 2;
            var decays = ToneAnalysis.ExecuteForDecays(read, 2);
            // The first window is the reference, so it is exactly 1.
            Assert.Equal(1, decays[0]);
            Assert.InRange(decays[1], 0.49, 0.52);
            // A recording clipped down to short.MinValue is still measured.
            var clipped = new Wave { Body = read.Body.Select(x => (short)Math.Clamp(x * 8, short.MinValue, short.MaxValue)).ToArray() };
            // Multiplying by 8 before clamping drives the peaks to the short limits.
            Assert.Equal(1, ToneAnalysis.ExecuteForDecays(clipped, 2)[0]);
        }

        [Fact]
        public void WaveReadingKeepsTheFirstChannelAndAnalysisFallsBackOnSilence()
        {
            // Stereo 16-bit with an unknown chunk before an 18-byte fmt and a data size past the
            // end of file.
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".wav");
            // The fmt body is 18 bytes because of the trailing zero field. The frames are (1, -1),
            // (2, -2) and (3, -3), and the declared size of 100 is more than the 12 bytes present.
            File.WriteAllBytes(file, Cat(Encoding.ASCII.GetBytes("RIFF"), U32(0), Encoding.ASCII.GetBytes("WAVE"),
                Chunk("LIST", Encoding.ASCII.GetBytes("info")),
                Chunk("fmt ", U16(1, 2), U32(8000, 32000), U16(4, 16, 0)),
                Encoding.ASCII.GetBytes("data"), U32(100), U16(1, 0xFFFF, 2, 0xFFFE, 3, 0xFFFD)));

            var read = Wave.ReadFrom(file);

            // Only the left value of each frame is kept.
            Assert.Equal(new short[] { 1, 2, 3 }, read.Body);
            Assert.Equal(2, read.Header.Channel);
            // Written back, it is the mono 16-bit wave it was read as.
            using (var stream = File.Create(file)) read.WriteTo(stream);
            read = Wave.ReadFrom(file);
            // The header still says 2 channels before writing, but the rewritten file declares 1.
            Assert.Equal((1, 16, 8000), (read.Header.Channel, read.Header.BitPerSample, read.Header.SamplingRate));
            Assert.Equal(new short[] { 1, 2, 3 }, read.Body);

            // 8-bit samples are unsigned around 128.
            File.WriteAllBytes(file, Cat(Encoding.ASCII.GetBytes("RIFF"), U32(0), Encoding.ASCII.GetBytes("WAVE"),
                Chunk("fmt ", U16(1, 1), U32(8000, 8000), U16(1, 8)), Chunk("data", new byte[] { 128, 255, 0 })));
            // Each byte becomes (b - 128) * 256: 128 gives 0, 255 gives 32512 and 0 gives -32768.
            Assert.Equal(new short[] { 0, 32512, -32768 }, Wave.ReadFrom(file).Body);

            var silence = new Wave { Body = new short[1000] };
            // With no signal, the fundamental is reported as 1 and the overtones as 0, and every
            // decay is 1.
            Assert.Equal(new double[] { 1, 0, 0 }, ToneAnalysis.ExecuteForOvertones(silence, 3));
            Assert.Equal(new double[] { 1, 1, 1 }, ToneAnalysis.ExecuteForDecays(silence, 3));
        }

        [Fact]
        public async System.Threading.Tasks.Task LoudnessOfTheChordAtTheCursorIsZeroWhenEveryPartIsMuted()
        {
            Frequency.Init(440);
            var model = new AppModel();
            model.SetInitialValue();
            // Loudness.Calculate takes no model argument, so the model is set on the static
            // MainWindow.Model first.
            MainWindow.Model = model;
            var part = model.Editor.Score.Parts[0];
            part.Instrument = NekoChord.Properties.Resources.SolrivikInternalSoundSource;
            var note = new Note(60, 10, false);
            // One note object fills ticks 0 to 95 of the first part.
            for (int i = 0; i < 96; i++) part.Notes[i] = note;
            Assert.True(await Loudness.Calculate(new System.Threading.CancellationTokenSource()) > 0);

            // Every part is muted, not just the one holding the note.
            foreach (var p in model.Editor.Score.Parts) p.Mute = true;
            Assert.Equal(0, await Loudness.Calculate(new System.Threading.CancellationTokenSource()));
        }
    }
}
