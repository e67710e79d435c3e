/*
 * Reads a RIFF WAVE file into one 16-bit sample per frame and writes samples back out as 16-bit
 * mono WAVE. ReadFrom scans chunks in file order until it has seen both a format chunk and a data
 * chunk, decoding 16-bit or 8-bit data and keeping only the first channel of each frame. WriteTo
 * recomputes every size and format field from Body, taking only the chunk IDs, format ID and
 * sampling rate from Header, so callers can replace Body without touching the header.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.IO;

namespace NekoChord
{
    /// <summary>Wave format class</summary>
    class Wave
    {
        /// <summary>
        /// Mirrors the canonical 44-byte header in file order; PlayTimeMsec is not stored in the
        /// file.
        /// </summary>
        public struct FileHeader
        {
            public string RiffHeader;
            public int FileSize;
            public string WaveHeader;
            public string FormatChunk;
            public int FormatChunkSize;
            public short FormatID;
            public short Channel;
            public int SamplingRate;
            public int BytePerSec;
            public short BlockSize;
            public short BitPerSample;
            public string DataChunk;
            public int DataChunkSize;

            public int PlayTimeMsec;
        }
        public FileHeader Header;
        /// <summary>
        /// After ReadFrom, holds one sample per frame; extra channels are dropped.
        /// </summary>
        public Int16[] Body { get; set; } = new Int16[0];


        public Wave()
        {
            // Defaults to 22050 Hz, 16-bit mono over an empty body, so WriteTo on a fresh instance
            // emits a 44-byte header with no samples.
            InitHeaderByBody(22050);
        }

        public void InitHeaderByBody(int samplingRate)
        {
            Header.RiffHeader = "RIFF";
            Header.FileSize = Body.Length + 36;
            Header.WaveHeader = "WAVE";
            Header.FormatChunk = "fmt ";
            Header.FormatChunkSize = 16;
            Header.FormatID = 1; // 非圧縮
            Header.Channel = 1;
            Header.SamplingRate = samplingRate;
            // Bytes per second are two per sample for one 16-bit channel, so 22050 Hz gives 44100.
            Header.BytePerSec = samplingRate * 2; // chanel1 bit16
            Header.BlockSize = 2;
            Header.BitPerSample = 16;
            Header.DataChunk = "data";
            Header.DataChunkSize = Body.Length * 2;
            Header.PlayTimeMsec = 0;
        }

        /// <summary>Read wave file data from file</summary>
        public static Wave ReadFrom(string filePath)
        {
            // Starting from the default header means a data chunk met before any fmt chunk is
            // decoded as 16-bit mono.
            var w = new Wave();
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var br = new BinaryReader(fs);
                w.Header.RiffHeader = Encoding.ASCII.GetString(br.ReadBytes(4));
                w.Header.FileSize = BitConverter.ToInt32(br.ReadBytes(4), 0);
                w.Header.WaveHeader = Encoding.ASCII.GetString(br.ReadBytes(4));

                bool foundFmt = false;
                bool foundData = false;
                // A file lacking either chunk runs the reader off the end, where short byte arrays
                // make BitConverter throw.
                while (!foundFmt || !foundData)
                {
                    var chunk = Encoding.ASCII.GetString(br.ReadBytes(4));
                    // Chunk IDs are matched case-insensitively.
                    if (chunk.ToLower() == "fmt ")
                    {
                        w.Header.FormatChunk = chunk;
                        w.Header.FormatChunkSize = BitConverter.ToInt32(br.ReadBytes(4), 0);
                        w.Header.FormatID = BitConverter.ToInt16(br.ReadBytes(2), 0);
                        w.Header.Channel = BitConverter.ToInt16(br.ReadBytes(2), 0);
                        w.Header.SamplingRate = BitConverter.ToInt32(br.ReadBytes(4), 0);
                        w.Header.BytePerSec = BitConverter.ToInt32(br.ReadBytes(4), 0);
                        w.Header.BlockSize = BitConverter.ToInt16(br.ReadBytes(2), 0);
                        w.Header.BitPerSample = BitConverter.ToInt16(br.ReadBytes(2), 0);
                        // Extension bytes past the 16 read above are skipped.
                        if (w.Header.FormatChunkSize > 16) br.ReadBytes(w.Header.FormatChunkSize - 16);
                        foundFmt = true;
                    }
                    else if (chunk.ToLower() == "data")
                    {
                        w.Header.DataChunk = chunk;
                        w.Header.DataChunkSize = BitConverter.ToInt32(br.ReadBytes(4), 0);
                        // Integer division: 16-bit stereo gives 4 bytes per frame and 8-bit mono
                        // gives 1; a depth below 8 bits gives 0 and is rejected.
                        var frameSize = w.Header.BitPerSample / 8 * w.Header.Channel;
                        if (w.Header.DataChunkSize < 0 || frameSize <= 0)
                        {
                            throw new InvalidDataException("Invalid wave data chunk.");
                        }
                        // Clamped to the bytes left, so a truncated file yields fewer samples: a
                        // declared size of 1000 with 600 bytes left and 4-byte frames gives 150
                        // samples.
                        var dataSize = (int)Math.Min(w.Header.DataChunkSize, fs.Length - fs.Position);
                        w.Body = new short[dataSize / frameSize];
                        // Any depth other than 16 or 8 leaves Body sized but filled with zeros.
                        if (w.Header.BitPerSample == 16)
                        {
                            int count = 0;
                            var buf = br.ReadBytes(dataSize);
                            // The step skips the remaining channels of each frame, and the i + 1
                            // check keeps a trailing odd byte from being read as a sample.
                            for (int i = 0; i + 1 < buf.Length && count < w.Body.Length; i += 2 * w.Header.Channel)
                            {
                                w.Body[count] = BitConverter.ToInt16(buf, i);
                                count++;
                            }
                        }
                        else if (w.Header.BitPerSample == 8)
                        {
                            int count = 0;
                            var buf = br.ReadBytes(dataSize);
                            for (int i = 0; i < buf.Length && count < w.Body.Length; i += w.Header.Channel)
                            {
                                // 8-bit samples are stored unsigned around 128, so they are centered
                                // and scaled to 16 bits.
                                w.Body[count] = (short)((buf[i] - 128) << 8);
                                count++;
                            }
                        }
                        // Body.Length counts frames, so 44100 frames at 22050 Hz gives 2000 ms.
                        w.Header.PlayTimeMsec = (int)((double)w.Body.Length / w.Header.SamplingRate * 1000);

                        foundData = true;
                    }
                    else
                    {
                        var skipSize = BitConverter.ToInt32(br.ReadBytes(4), 0);
                        if (0 < skipSize)
                        {
                            // Unknown chunks are skipped by their declared size, clamped to what
                            // remains; a zero or negative size skips nothing.
                            br.ReadBytes((int)Math.Min(skipSize, fs.Length - fs.Position));
                        }
                    }
                }
            }
            return w;
        }

        /// <summary>Writre to file</summary>
        public void WriteTo(Stream stream)
        {
            // Each sample becomes two little-endian bytes, so the output is always 16-bit mono
            // whatever header was read, and the format chunk says so.
            var dataBuf = new byte[this.Body.Length * 2];
            for (var i = 0; i < this.Body.Length; i++)
            {
                var data = BitConverter.GetBytes(this.Body[i]);
                for (var j = 0; j < data.Length; j++)
                {
                    dataBuf[i * 2 + j] = data[j];
                }
            }

            WriteString(stream, this.Header.RiffHeader); // "RIFF"
            // RIFF size is the data length plus the 36 header bytes after this field: 100 samples
            // give 200 + 36 = 236.
            WriteUint(stream, 4, (uint)(dataBuf.Length + 36)); // File Size
            WriteString(stream, this.Header.WaveHeader); // "WAVE"
            WriteString(stream, this.Header.FormatChunk); // "fmt "
            WriteUint(stream, 4, 16); // FormatChunkSize
            WriteUint(stream, 2, (uint)this.Header.FormatID); // Format ID
            WriteUint(stream, 2, 1); // Channel
            WriteUint(stream, 4, (uint)this.Header.SamplingRate); // SamplingRate
            WriteUint(stream, 4, (uint)this.Header.SamplingRate * 2); // Byte Per Sec ( chanel1 bit16 = sampling rate * 2 )
            WriteUint(stream, 2, 2); // Block Size
            WriteUint(stream, 2, 16); // Bit Per Sample
            WriteString(stream, this.Header.DataChunk); // "data"
            WriteUint(stream, 4, (uint)dataBuf.Length); // Data Chunk Size

            // Samples follow the header directly; no padding or further chunks are written.
            stream.Write(dataBuf, 0, dataBuf.Length);
        }

        /// <summary>
        /// 文字列をASCIIで書きだす
        /// </summary>
        private static void WriteString(Stream stream, string s)
        {
            // Every character is written as one byte, so each chunk ID must be four characters for
            // the layout to hold.
            var buf = System.Text.Encoding.ASCII.GetBytes(s);
            stream.Write(buf, 0, buf.Length);
        }

        /// <summary>
        /// バイナリにして書き出す
        /// </summary>
        private static void WriteUint(Stream stream, int length, uint value)
        {
            var buf = BitConverter.GetBytes(value);
            // Writes the first length bytes of the uint's encoding; on a little-endian platform
            // these are the low-order bytes, so length 2 with value 16 writes 0x10 0x00.
            stream.Write(buf, 0, length);
        }
    }

}
