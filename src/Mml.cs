/*
 * Converts between tick-based Part note lists and MML text in two forms: "MML@" with
 * comma-separated parts ending in ';', and single-part "MMLEVENT@". A whole note is 384 ticks, and
 * each tick of a Part holds either the Note sounding then or null for silence; reading fills every
 * tick of one note with the same Note instance. Writing walks each part run by run, turns each
 * run's tick count into MML lengths with TickToNoteLength, and inserts 't' tempo commands where
 * tempo keys fall. Reading consumes the text command by command through ParsePart, which threads
 * default length, octave, volume and tempos by ref through small helper parsers. Both directions
 * start every part at octave 4.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace NekoChord
{
    class Mml
    {
        /// <summary>
        /// Each part gets its own section and starts again at octave 4, matching what ParseMml
        /// assumes. A null part still produces an empty section, so section positions keep matching
        /// part indexes. temposPerPart needs an entry for every non-null part index. Example: two
        /// parts first give "MML@&lt;a&gt;,&lt;b&gt;,"; the trailing comma is stripped and ';'
        /// appended, giving "MML@&lt;a&gt;,&lt;b&gt;;". An empty list gives "MML@;".
        /// </summary>
        public static string  ToMml(IList<Part> parts, IList<IDictionary<int, int>> temposPerPart)
        {
            // MML@先頭に付ける
            string mml = "MML@";

            for (int i = 0; i < parts.Count; i++)
            {
                // オクターブを記憶しておく
                int currentOcturve = 4;

                // 譜面⇒MMLに変換
                if (parts[i] != null)
                {
                    mml += ToMml(parts[i], temposPerPart[i], ref currentOcturve);
                }

                // ","を追加
                mml += ",";
            }

            if (mml.EndsWith(","))
            {
                mml = mml.Remove(mml.Length - 1); // 残った","を除去
            }

            // MML末尾に';'を付ける
            mml += ";";

            return mml;
        }

        /// <summary>
        /// Passes an empty tempo map, so no 't' command is written, and appends no ';';
        /// ParseMmlEvent reads this form back.
        /// </summary>
        public static string ToMmlEvent(Part part)
        {
            // オクターブを記憶しておく
            int currentOcturve = 4;

            // MMLEVENT@先頭に付ける
            return "MMLEVENT@" + ToMml(part, new SortedDictionary<int, int>(), ref currentOcturve);
        }

        /// <summary>
        /// Emits one part's commands, advancing i run by run through GetNoteEndPosition.
        /// currentOcturve is carried by ref, so each note's octave shift is relative to the
        /// previous note in this part. A tempo is written only where a run starts, and a rest that
        /// contains tempo keys is split so that each change lands on a rest boundary.
        /// </summary>
        private static string  ToMml(Part part, IDictionary<int, int> tempos, ref int currentOcturve)
        {
            string ret = "";

            // 最終位置を取得
            var pos = part.Notes.Count - 1;
            // The loop below runs while i < pos, so the run that begins at pos is never written.
            // Moving pos to where GetNoteStartPosition places the last tick therefore leaves out
            // the final run when the part ends in silence.
            if (part.Notes.Count > 0 && part.Notes.Last() == null) // もし0以上で最終位置が無音なら
            {
                // 無音前の音の最終位置を得る
                pos = ModelUtil.GetNoteStartPosition(part, part.Notes.Count - 1);
            }

            // テンポが変わる位置の最大をとる
            foreach (var tempo in tempos)
            {
                // A tempo key past the notes pushes pos out, so the loop still reaches it and
                // writes the rest that carries that change.
                pos = Math.Max(tempo.Key, pos);
            }

            // 最終位置まで走査
            for (int i = 0; i < pos;)
            {
                // 音かチェック
                if (part.Notes[i] != null)
                {
                    // もし、テンポが変わるならテンポ変更を書き出す
                    if (tempos.ContainsKey(i))
                    {
                        // Only a tempo at a note's first tick is written here; keys inside a
                        // sounding note are not looked up.
                        ret += "t" + tempos[i].ToString();
                    }

                    // 音ならMMLに変換
                    ret += NoteToMml(part, i, ModelUtil.GetNoteEndPosition(part, i), ref currentOcturve);
                }
                else // 休符
                {
                    // 休符の終わりを得る
                    int restEndPosition = ModelUtil.GetNoteEndPosition(part, i);

                    // 休符の中にテンポ変更位置が含まれるか調べる
                    var includedTempoPosition = tempos.Keys.Where(t => i < t && t <= restEndPosition).ToList();

                    // 含まれなかったら
                    if(includedTempoPosition.Count == 0)
                    {
                        // テンポが変わるならテンポ変更を書き出す
                        if (tempos.ContainsKey(i))
                        {
                            ret += "t" + tempos[i].ToString();
                        }

                        ret += NoteToMml(part, i, restEndPosition, ref currentOcturve);                                   
                    }
                    else // 含まれたら、テンポ変更可能な長さに分割
                    {
                        // テンポが変わるならテンポ変更を書き出す
                        if(tempos.ContainsKey(i))
                        {
                            // A tempo command can only stand between commands, hence the split.
                            // Example: a rest over ticks 0..191 with a tempo key at 96 is written
                            // as a rest for 0..95, then the tempo, then a rest for 96..191. A key
                            // equal to i is not in the list and is handled right here.
                            ret += "t" + tempos[i].ToString();
                        }

                        // 最初の休符
                        ret += NoteToMml(part, i, includedTempoPosition[0] - 1, ref currentOcturve);

                        // 以降の休符
                        while (includedTempoPosition.Count > 0)
                        {
                            // Each remaining key starts a piece that runs to one tick before the
                            // next key, or to restEnd for the last key. Removing the head on every
                            // pass moves on to the next key. The pieces come out in the order
                            // tempos.Keys enumerates, which is ascending when a SortedDictionary
                            // is passed.
                            if (includedTempoPosition.Count == 1)
                            {
                                ret += "t" + tempos[includedTempoPosition[0]].ToString(); // テンポ変更を書き出す
                                ret += NoteToMml(part, includedTempoPosition[0], restEndPosition, ref currentOcturve); // 休符書き出し
                                includedTempoPosition.RemoveAt(0);
                            }
                            else
                            {
                                ret += "t" + tempos[includedTempoPosition[0]].ToString(); // テンポ変更を書き出す
                                ret += NoteToMml(part, includedTempoPosition[0], includedTempoPosition[1] - 1, ref currentOcturve); // 休符書き出し
                                includedTempoPosition.RemoveAt(0);
                            }
                        }
                    }
                }

                // i を進める
                i = ModelUtil.GetNoteEndPosition(part, i) + 1;
            }

            return ret;
        }

        /// <summary>
        /// Writes ticks start..end inclusive as one rest or one note, so a 96-tick quarter is start
        /// 0, end 95. Several length pieces are joined with '&amp;' into one tie. A span of fewer
        /// than 6 ticks has no MML length and throws FormatException.
        /// </summary>
        private static string  NoteToMml(Part part, int start, int end, ref int currentOcturve)
        {
            // 長さをまずMMLに変換する
            IList<NoteLength> noteLength = TickToNoteLength(end - start + 1);
            if (noteLength.Count == 0)
            {
                throw new FormatException(Properties.Resources.InvalidNoteLength);
            }

            string ret = "";

            // A rest carries no pitch or volume and leaves currentOcturve untouched; for example,
            // 54 ticks becomes "r32.&r32.&r32.".
            if (part.Notes[start] == null) // 開始位置の音がnullなら休符に変換
            {
                for (int i = 0; i < noteLength.Count; i++)
                {
                    // 休符書き出し
                    ret += "r" + noteLength[i].Length.ToString();

                    if (noteLength[i].IsDotted)
                    {
                        ret += ".";
                    }

                    if (i + 1 < noteLength.Count)
                    {
                        ret += "&";
                    }
                }
            }
            else // 音を書きだす
            {
                // ボリューム情報の書き込み
                ret += "v" + part.Notes[start].Volume.ToString();

                // オクターブの情報の書き込み
                int octurve = Pitch.ToOcturve(part.Notes[start].Key);
                // Volume is written before every note, even when it has not changed. At most one
                // of these two loops runs: going from octave 4 to 6 writes ">>", and going from 4
                // to 3 writes "<".
                for (int i = currentOcturve; i < octurve; i++)
                {
                    ret += ">";
                }

                for (int i = currentOcturve; i > octurve; i--)
                {
                    ret += "<";
                }

                // Storing the octave here is what keeps the next note's shifts correct; rests
                // never change it.
                currentOcturve = octurve;

                // 音程の書き込み
                for (int i = 0; i < noteLength.Count; i++)
                {
                    // The switch accepts pitch classes 0..11 and names them with sharps only; any
                    // other value throws InvalidOperationException. Every tied piece repeats the
                    // pitch, so 120 ticks of c give "c16&c16&c16&c16&c16".
                    var relative = Pitch.ToRelativeKey(part.Notes[start].Key);
                    switch (relative)
                    {
                        case 0:
                            ret += "c";
                            break;
                        case 1:
                            ret += "c+";
                            break;
                        case 2:
                            ret += "d";
                            break;
                        case 3:
                            ret += "d+";
                            break;
                        case 4:
                            ret += "e";
                            break;
                        case 5:
                            ret += "f";
                            break;
                        case 6:
                            ret += "f+";
                            break;
                        case 7:
                            ret += "g";
                            break;
                        case 8:
                            ret += "g+";
                            break;
                        case 9:
                            ret += "a";
                            break;
                        case 10:
                            ret += "a+";
                            break;
                        case 11:
                            ret += "b";
                            break;
                        default:
                            throw new InvalidOperationException();
                    }

                    // 長さの書き込み
                    ret += noteLength[i].Length.ToString();

                    if (noteLength[i].IsDotted)
                    {
                        ret += ".";
                    }

                    // '&' goes only between pieces, never after the last one.
                    if (i + 1 < noteLength.Count)
                    {
                        ret += "&";
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Splits a tick count into MML lengths whose ticks add back up to it under the parser's
        /// rule: length n lasts 384/n ticks with integer division, times 1.5 (truncated) when
        /// dotted. A count of 5 or fewer gives an empty list, which NoteToMml rejects.
        /// </summary>
        private static IList<NoteLength> TickToNoteLength(int tick)
        {
            if (tick <= 5)
            {
                return new List<NoteLength>();
            }
            else if (tick == 6)
            {
                // Each count from 6 to 48 has its own entry, usually a single length n with 384/n
                // equal to the count: 6 is 64, and 7 is 54 because 384/54 is 7. When no single
                // length fits, a dotted length or two tied pieces are used; 23 becomes 32 and 34,
                // which is 12 + 11 ticks.
                return new List<NoteLength>() { new NoteLength(64, false) };
            }
            else if (tick == 7)
            {
                return new List<NoteLength>(){
                    new NoteLength(54, false)
                };
            }
            else if (tick == 8)
            {
                return new List<NoteLength>() { new NoteLength(48, false) };
            }
            else if (tick == 9)
            {
                return new List<NoteLength>(){
                    new NoteLength(42, false)
                };
            }
            else if (tick == 10)
            {
                return new List<NoteLength>() { new NoteLength(38, false) };
            }
            else if (tick == 11)
            {
                return new List<NoteLength>(){
                    new NoteLength(34, false)
                };
            }
            else if (tick == 12)
            {
                return new List<NoteLength>() { new NoteLength(32, false) };
            }
            else if (tick == 13)
            {
                return new List<NoteLength>(){
                    new NoteLength(29, false)
                };
            }
            else if (tick == 14)
            {
                return new List<NoteLength>(){
                    new NoteLength(27, false)
                };
            }
            else if (tick == 15)
            {
                return new List<NoteLength>(){
                    new NoteLength(25, false)
                };
            }
            else if (tick == 16)
            {
                return new List<NoteLength>() { new NoteLength(24, false) };
            }
            else if (tick == 17)
            {
                return new List<NoteLength>(){
                    new NoteLength(22, false)
                };
            }
            else if (tick == 18)
            {
                return new List<NoteLength>(){
                    new NoteLength(21, false)
                };
            }
            else if (tick == 19)
            {
                return new List<NoteLength>(){
                    new NoteLength(20, false)
                };
            }
            else if (tick == 20)
            {
                return new List<NoteLength>() { new NoteLength(19, false) };
            }
            else if (tick == 21)
            {
                return new List<NoteLength>(){
                    new NoteLength(18, false)
                };
            }
            else if (tick == 22)
            {
                return new List<NoteLength>(){
                    new NoteLength(17, false)
                };
            }
            else if (tick == 23)
            {
                return new List<NoteLength>(){
                    new NoteLength(32, false),
                    new NoteLength(34, false),
                };
            }
            else if (tick == 24)
            {
                return new List<NoteLength>() { new NoteLength(16, false) };
            }
            else if (tick == 25)
            {
                return new List<NoteLength>(){
                    new NoteLength(15, false),
                };
            }
            else if (tick == 26)
            {
                return new List<NoteLength>(){
                    new NoteLength(28, false),
                    new NoteLength(29, false),
                };
            }
            else if (tick == 27)
            {
                return new List<NoteLength>(){
                    new NoteLength(14, false),
                };
            }
            else if (tick == 28)
            {
                // A dotted 20 is 19 ticks times 1.5, which is 28.5 and is read back as 28.
                return new List<NoteLength>() { new NoteLength(20, true) };
            }
            else if (tick == 29)
            {
                return new List<NoteLength>(){
                    new NoteLength(13, false),
                };
            }
            else if (tick == 30)
            {
                return new List<NoteLength>(){
                    new NoteLength(19, true),
                };
            }
            else if (tick == 31)
            {
                // A dotted 18 is 21 × 1.5 = 31.5, which truncates to 31.
                return new List<NoteLength>(){
                    new NoteLength(18, true),
                };
            }
            else if (tick == 32)
            {
                return new List<NoteLength>() { new NoteLength(12, false) };
            }
            else if (tick == 33)
            {
                return new List<NoteLength>(){
                    new NoteLength(17, true),
                };
            }
            else if (tick == 34)
            {
                return new List<NoteLength>(){
                    new NoteLength(11, false),
                };
            }
            else if (tick == 35)
            {
                return new List<NoteLength>(){
                    new NoteLength(16, false),
                    new NoteLength(34, false),
                };
            }
            else if (tick == 36)
            {
                return new List<NoteLength>(){
                    new NoteLength(16, true),
                };
            }
            else if (tick == 37)
            {
                return new List<NoteLength>(){
                    new NoteLength(15, true),
                };
            }
            else if (tick == 38)
            {
                return new List<NoteLength>(){
                    new NoteLength(10, false),
                };
            }
            else if (tick == 39)
            {
                return new List<NoteLength>(){
                    new NoteLength(16, false),
                    new NoteLength(25, false),
                };
            }
            else if (tick == 40)
            {
                return new List<NoteLength>(){
                    new NoteLength(14, true),
                };
            }
            else if (tick == 41)
            {
                return new List<NoteLength>(){
                    new NoteLength(16, false),
                    new NoteLength(22, false),
                };
            }
            else if (tick == 42)
            {
                return new List<NoteLength>(){
                    new NoteLength(9, false),
                };
            }
            else if (tick == 43)
            {
                return new List<NoteLength>(){
                    new NoteLength(13, true),
                };
            }
            else if (tick == 44)
            {
                return new List<NoteLength>(){
                    new NoteLength(16, false),
                    new NoteLength(19, false),
                };
            }
            else if (tick == 45)
            {
                return new List<NoteLength>(){
                    new NoteLength(16, false),
                    new NoteLength(18, false),
                };
            }
            else if (tick == 46)
            {
                return new List<NoteLength>(){
                    new NoteLength(16, false),
                    new NoteLength(17, false),
                };
            }
            else if (tick == 47)
            {
                return new List<NoteLength>(){
                    new NoteLength(16, true),
                    new NoteLength(34, false),
                };
            }
            else if (tick == 48)
            {
                return new List<NoteLength>() { new NoteLength(8, false) };
            }
            else if (tick % 384 == 0)
            {
                // Above 48, the first divisor that fits decides, largest unit first: 768 becomes
                // "1&1", and 576 becomes three halves "2&2&2" because 576 is not a multiple of
                // 384.
                List<NoteLength> tempList = new List<NoteLength>();
                for (int i = 0; i < tick / 384; i++)
                {
                    tempList.Add(new NoteLength(1, false));
                }
                return tempList;
            }
            else if (tick % 192 == 0)
            {
                List<NoteLength> tempList = new List<NoteLength>();
                for (int i = 0; i < tick / 192; i++)
                {
                    tempList.Add(new NoteLength(2, false));
                }
                return tempList;
            }
            else if (tick % 96 == 0)
            {
                List<NoteLength> tempList = new List<NoteLength>();
                for (int i = 0; i < tick / 96; i++)
                {
                    tempList.Add(new NoteLength(4, false));
                }
                return tempList;
            }
            else if (tick % 48 == 0)
            {
                List<NoteLength> tempList = new List<NoteLength>();
                for (int i = 0; i < tick / 48; i++)
                {
                    tempList.Add(new NoteLength(8, false));
                }
                return tempList;
            }
            else if (tick % 24 == 0)
            {
                List<NoteLength> tempList = new List<NoteLength>();
                for (int i = 0; i < tick / 24; i++)
                {
                    tempList.Add(new NoteLength(16, false));
                }
                return tempList;
            }
            else if (tick % 12 == 0)
            {
                List<NoteLength> tempList = new List<NoteLength>();
                for (int i = 0; i < tick / 12; i++)
                {
                    tempList.Add(new NoteLength(32, false));
                }
                return tempList;
            }
            else if (tick % 32 == 0)
            {
                // Reached only for counts that are not multiples of 12; 160 becomes five 12ths of
                // 32 ticks each.
                List<NoteLength> tempList = new List<NoteLength>();
                for (int i = 0; i < tick / 32; i++)
                {
                    tempList.Add(new NoteLength(12, false));
                }
                return tempList;
            }
            else if (tick % 16 == 0)
            {
                List<NoteLength> tempList = new List<NoteLength>();
                for (int i = 0; i < tick / 16; i++)
                {
                    tempList.Add(new NoteLength(24, false));
                }
                return tempList;
            }
            else if (tick % 8 == 0)
            {
                List<NoteLength> tempList = new List<NoteLength>();
                for (int i = 0; i < tick / 8; i++)
                {
                    tempList.Add(new NoteLength(48, false));
                }
                return tempList;
            }
            else if (tick % 576 == 0)
            {
                List<NoteLength> tempList = new List<NoteLength>();
                for (int i = 0; i < tick / 576; i++)
                {
                    tempList.Add(new NoteLength(1, true));
                }
                return tempList;
            }
            else if (tick % 288 == 0)
            {
                List<NoteLength> tempList = new List<NoteLength>();
                for (int i = 0; i < tick / 288; i++)
                {
                    tempList.Add(new NoteLength(2, true));
                }
                return tempList;
            }
            else if (tick % 144 == 0)
            {
                List<NoteLength> tempList = new List<NoteLength>();
                for (int i = 0; i < tick / 144; i++)
                {
                    tempList.Add(new NoteLength(4, true));
                }
                return tempList;
            }
            else if (tick % 72 == 0)
            {
                List<NoteLength> tempList = new List<NoteLength>();
                for (int i = 0; i < tick / 72; i++)
                {
                    tempList.Add(new NoteLength(8, true));
                }
                return tempList;
            }
            else if (tick % 36 == 0)
            {
                List<NoteLength> tempList = new List<NoteLength>();
                for (int i = 0; i < tick / 36; i++)
                {
                    tempList.Add(new NoteLength(16, true));
                }
                return tempList;
            }
            else if (tick % 18 == 0)
            {
                // 90 is a multiple of none of the earlier divisors, so it becomes five dotted
                // 32nds of 18 ticks each.
                List<NoteLength> tempList = new List<NoteLength>();
                for (int i = 0; i < tick / 18; i++)
                {
                    tempList.Add(new NoteLength(32, true));
                }
                return tempList;
            }
            else if (tick % 9 == 0)
            {
                // 63 becomes seven dotted 64ths of 9 ticks each.
                List<NoteLength> tempList = new List<NoteLength>();
                for (int i = 0; i < tick / 9; i++)
                {
                    tempList.Add(new NoteLength(64, true));
                }
                return tempList;
            }
            else
            {
                // Otherwise one 64th (6 ticks) is peeled off, the rest is converted recursively,
                // and the 64th is appended at the end. tick - 6 is at least 43 here, so the
                // recursion always ends in a non-empty list. Example: 100 goes to 94, then to 88,
                // which is eleven 48ths, followed by two 64ths.
                var ret = TickToNoteLength(tick - 6);
                ret.Add(new NoteLength(64, false));
                return ret;
            }
        }

        /// <summary>
        /// Length is the number written after the command letter, and IsDotted adds a '.' after it.
        /// </summary>
        private class NoteLength
        {
            public int Length;
            public bool IsDotted;

            public NoteLength(int length, bool isDotted)
            {
                Length = length;
                IsDotted = isDotted;
            }
        }

        /// <summary>
        /// Picks the reader by prefix after trimming outer whitespace. MMLEVENT@ text gives a
        /// one-part list and a null tempo map. MML@ text gives one part per section plus a tempo
        /// map. Any other prefix, including a lowercase one, throws.
        /// </summary>
        public static IList<Part> Parse(string mmlOrEvent, out IDictionary<int, int> tempos)
        {
            mmlOrEvent = mmlOrEvent.Trim();

            // 前置句を判断
            if (mmlOrEvent.StartsWith("MMLEVENT@"))
            {
                tempos = null; // テンポ変更はなし

                return new List<Part>() { ParseMmlEvent(mmlOrEvent) };
            }
            else if (mmlOrEvent.StartsWith("MML@"))
            {
                return ParseMml(mmlOrEvent, out tempos);
            }
            else
            {
                throw new Exception(Properties.Resources.UnknownMmlFormat);
            }
        }

        /// <summary>
        /// Starts from the same state ParseMml gives each part: default length 96 ticks (384/4, a
        /// quarter), octave 4 and volume 8. Tempo commands are parsed into a local map that is then
        /// dropped, so they do not reach the caller.
        /// </summary>
        private static Part ParseMmlEvent(string mmlEvent)
        {
            // 先頭の識別を除去
            mmlEvent = mmlEvent.Remove(0, "MMLEVENT@".Length);

            // 初期値設定
            int defaultLength = 96;
            int currentOcturve = 4;
            int currentVolume = 8;
            SortedDictionary<int, int> tempos = new SortedDictionary<int, int>(); 
          
            // Partに変換
            return ParsePart(ref mmlEvent, ref defaultLength, ref currentOcturve, ref currentVolume, ref tempos);
        }

        /// <summary>
        /// Each comma section becomes one Part parsed from fresh defaults, so octave, volume and
        /// default length never carry over between parts. Only the first section's tempo map is
        /// returned; tempo commands in later sections are parsed but go nowhere. A map with no
        /// entry at tick 0 gets 120 there.
        /// </summary>
        private static IList<Part> ParseMml(string mml, out IDictionary<int, int> tempos)
        {
            mml = mml.Remove(0, "MML@".Length);

            List<Part> ret = new List<Part>();
            tempos = null;

            // Split always yields at least one section, so tempos is set on the first pass and is
            // non-null below. "MML@;" yields a single empty Part.
            string[] sections = mml.Split(new char[] { ',' });
            for(int i = 0; i< sections.Length; i++)
            {
                string mmlPartString = sections[i];
                if(i == (sections.Length -1))
                {
                    // Replace removes every ';' in the last section, not only the trailing one.
                    mmlPartString = mmlPartString.Replace(";", ""); // 末尾の;を除去
                }

                // 初期値設定
                int defaultLength = 96;
                int currentOcturve = 4;
                int currentVolume = 8;
                SortedDictionary<int, int> tempocurrent = new SortedDictionary<int, int>(); 

                // Partに変換
                ret.Add(ParsePart(ref mmlPartString, ref defaultLength, ref currentOcturve, ref currentVolume, ref tempocurrent));

                if(tempos == null)
                {
                    tempos = tempocurrent;
                }
            }

            // 長さを統一
            ModelUtil.CeilingPartsLengthToLongest(new AppModel() { Editor = new EditorModel() { Score = new Score() { Parts = ret } } });

            // テンポが無い場合は120を追加
            if(!tempos.ContainsKey(0))
            {
                // After this, the returned map always holds a starting tempo at tick 0.
                tempos.Add(0, 120);
            }

            return ret;
        }

        /// <summary>
        /// Consumes mml from the front until it is empty, appending one list entry per tick: a note
        /// adds Ticks copies of one Note object, and a rest adds nulls. State is passed by ref, so
        /// a tie's recursive call continues with the current octave, volume and default length and
        /// hands them back. Any character not handled, such as a space or an uppercase letter,
        /// throws.
        /// </summary>
        private static Part ParsePart(ref string mml, ref int defaultLength, ref int currentOcturve, ref int currentVolume, ref SortedDictionary<int, int> tempos)
        {
            Part ret = new Part();

            // 再起
            while (mml != "")
            {
                // < and > shift the octave without bounds; ParseKey later clamps the resulting key
                // to 0..107.
                if (mml.StartsWith("<")) // オクターブを下げる
                {
                    // オクターブを下げる
                    currentOcturve--;

                    // 残りのテキスト
                    mml = mml.Remove(0, 1);
                }
                else if (mml.StartsWith(">")) // オクターブを上げる
                {
                    // オクターブを上げる
                    currentOcturve++;

                    // 残りのテキスト
                    mml = mml.Remove(0, 1);
                }
                else if (mml.StartsWith("v")) // 音量
                {
                    currentVolume = ParseVolume(ref mml);
                }
                else if (mml.StartsWith("t")) // テンポ
                {
                    // テンポ取得
                    int tempo = ParseTempo(ref mml);

                    // 位置を記録
                    if(tempos.ContainsKey(ret.Notes.Count))
                    {
                        // A tempo is keyed by the tick where the next note will start, which is
                        // ret.Notes.Count; a second 't' at the same tick overwrites the first.
                        tempos[ret.Notes.Count] = tempo;
                    }
                    else
                    {
                        tempos.Add(ret.Notes.Count, tempo);
                    }
                }
                else if (mml.StartsWith("l")) // デフォルトトリップ
                {
                    // デフォルトトリップ取得
                    defaultLength = ParseDefaultLength(ref mml);
                }
                else if (mml.StartsWith("o")) // オクターブ
                {
                    // o sets the octave absolutely, unlike the relative < and >.
                    currentOcturve = ParseOcturve(ref mml);
                }
                else if ((mml.StartsWith("a")) ||
                        (mml.StartsWith("b")) ||
                        (mml.StartsWith("c")) ||
                        (mml.StartsWith("d")) ||
                        (mml.StartsWith("e")) ||
                        (mml.StartsWith("f")) ||
                        (mml.StartsWith("g")) ||
                        (mml.StartsWith("n"))) // 音程
                {
                    // 音程取得
                    var keyAndTicks = ParseKey(currentOcturve, defaultLength, ref mml);

                    // 現在のボリュームを取得
                    Note newNote = new Note(keyAndTicks.Key, currentVolume, false);

                    // 時間分の長さを書き込み
                    for (int i = 0; i < keyAndTicks.Ticks; i++)
                    {
                        // The same Note instance fills every tick, so "c4" at the defaults adds 96
                        // references to one Note with volume 8.
                        ret.Notes.Add(newNote);
                    }
                }
                else if (mml.StartsWith("r")) // 休符
                {
                    // 休符取得
                    int ticks = ParseRest(defaultLength, ref mml);

                    // 時間分の長さを書き込み
                    for (int i = 0; i < ticks; i++)
                    {
                        ret.Notes.Add(null);
                    }
                }
                else if (mml.StartsWith("&")) // タイ
                {
                    // A tie hands the whole remainder of the string to a recursive ParsePart.
                    // Afterwards mml is empty and the outer loop ends, and any notes written after
                    // the tie come back inside inTieNotes.
                    mml = mml.Remove(0, 1); // 除去

                    {
                        // The recursion counts tempo keys from its own tick 0, so each key is
                        // shifted by ret.Notes.Count to land on the matching tick here.
                        var tempTempo = new SortedDictionary<int, int>(); 
                        var inTieNotes = ParsePart(ref mml, ref defaultLength, ref currentOcturve, ref currentVolume, ref tempTempo).Notes;

                        // テンポ修正
                        foreach(var tempo in tempTempo)
                        {
                            var pos = tempo.Key + ret.Notes.Count;

                            if(tempos.ContainsKey(pos))
                            {
                                tempos[pos] = tempo.Value;
                            }
                            else
                            {
                                tempos.Add(pos, tempo.Value);
                            }
                        }

                        // 同じキーを探して最後を書き換える
                        var last = ret.Notes.Last();
                        // Walks back over the trailing run that IsSameNote matches with the last
                        // entry and points it at the first tied entry; the loop after this then
                        // appends all tied ticks. Example: "c4&c8" holds 96 ticks of one Note and
                        // the recursion returns 48 ticks of another; the 96 are replaced and the
                        // 48 appended, giving 144 ticks of that second Note. A '&' with no earlier
                        // entry makes Last throw, and one with nothing after it makes First throw.
                        for(int i = (ret.Notes.Count - 1); 
                            ((i >=0) && (ModelUtil.IsSameNote(ret.Notes[i], last)));
                            i--)
                        {
                            ret.Notes[i] = inTieNotes.First();
                        }

                        // 残りを足す
                        foreach (var inTieNote in inTieNotes)
                        {
                            ret.Notes.Add(inTieNote);
                        }
                    }
                }
                else
                {
                    throw new Exception(Properties.Resources.UnknownMmlFormat);
                }
            }

            return ret;
        }

        /// <summary>
        /// Skips the 'v' and reads the digits that follow, leaving the rest in mml. With no digits
        /// int.Parse throws FormatException, and too many digits throw OverflowException. The value
        /// is not range-checked.
        /// </summary>
        private static int ParseVolume(ref string mml)
        {
            string volumeString = "";

            // 除去
            mml = mml.Remove(0, 1);

            // 数字を取得
            while (true)
            {
                if ((mml.Length > 0) && char.IsDigit(mml[0]))
                {
                    volumeString += mml[0];
                    mml = mml.Remove(0, 1); // 除去
                }
                else
                {
                    break;
                }
            }

            return int.Parse(volumeString);
        }

        /// <summary>
        /// Uses the same digit scan as ParseVolume: "t150" returns 150 and leaves whatever follows
        /// the digits.
        /// </summary>
        private static int ParseTempo(ref string mml)
        {
            string tempoString = "";

            // 除去
            mml = mml.Remove(0, 1);

            // 数字を取得
            while (true)
            {
                if ((mml.Length > 0) && char.IsDigit(mml[0]))
                {
                    tempoString += mml[0];
                    mml = mml.Remove(0, 1); // 除去
                }
                else
                {
                    break;
                }
            }

            return int.Parse(tempoString);
        }

        /// <summary>
        /// Returns the default length already in ticks, dot included: "l8" gives 48 and "l8." gives
        /// 72. The digits are required here, so "l" alone throws, and "l0" throws
        /// DivideByZeroException.
        /// </summary>
        private static int ParseDefaultLength(ref string mml)
        {
            // 除去
            mml = mml.Remove(0, 1);

            string countString = "";

            // 数字を取得
            while (true)
            {
                if ((mml.Length > 0) && char.IsDigit(mml[0]))
                {
                    countString += mml[0];
                    mml = mml.Remove(0, 1); // 除去
                }
                else
                {
                    break;
                }
            }

            if (mml.Length > 0 && mml[0] == '.')
            {
                countString += mml[0];
                mml = mml.Remove(0, 1); // 除去
            }

            // 符点の判定
            double dotRate = 1.0;
            if (countString.EndsWith("."))
            {
                dotRate = 1.5;
                countString = countString.Replace(".", "");
            }

            // 時間に変換して返す
            return (int)(LengthToTicks(countString) * dotRate);
        }

        /// <summary>
        /// Integer division drops the remainder for lengths that do not divide 384: 3 gives 128 and
        /// 5 gives 76.
        /// </summary>
        private static int LengthToTicks(string length)
        {
            return 384 / int.Parse(length);
        }

        /// <summary>
        /// Sets the octave absolutely from the digits after 'o', so "o5" returns 5; with no digits
        /// int.Parse throws.
        /// </summary>
        private static int ParseOcturve(ref string mml)
        {
            string countString = "";

            // 除去
            mml = mml.Remove(0, 1);

            // 数字を取得
            while (true)
            {
                if ((mml.Length > 0) && char.IsDigit(mml[0]))
                {
                    countString += mml[0];
                    mml = mml.Remove(0, 1); // 除去
                }
                else
                {
                    break;
                }
            }

            return int.Parse(countString);
        }

        /// <summary>
        /// Key is the absolute key after clamping, and Ticks is the note's length in ticks.
        /// </summary>
        private class KeyAndTicks
        {
            public int Key;
            public int Ticks;
        }

        /// <summary>
        /// Reads a pitch, then an optional length and dot. 'n' takes an absolute key number
        /// directly. A letter with an optional + or - gives a pitch class, which
        /// Pitch.ToAbsoluteKey combines with the current octave.
        /// </summary>
        private static KeyAndTicks ParseKey(int currentOcturve, int defaultLength, ref string mml)
        {
            // {key, length, } の順に取得していく

            // key
            int key;
            if (mml.StartsWith("n"))
            {
                // 除去
                mml = mml.Remove(0, 1);

                string keyString = "";
                while (true)
                {
                    if ((mml.Length > 0) && char.IsDigit(mml[0]))
                    {
                        keyString += mml[0];
                        mml = mml.Remove(0, 1); // 除去
                    }
                    else
                    {
                        break;
                    }
                }

                // The loop above takes every digit, so an n note can never carry its own length
                // digits; it uses the default length, dotted if a '.' follows. With no digits,
                // TryParse fails and the format exception is thrown.
                if (!int.TryParse(keyString, out key))
                {
                    throw new Exception(Properties.Resources.UnknownMmlFormat);
                }
            }
            else
            {
                string pitch = "";
                // A + or - in second place makes a two-character pitch; any other second character
                // is left for the length scan below.
                if (mml.Length >= 2)
                {
                    if ((mml[1] == '+') || (mml[1] == '-'))
                    {
                        pitch = mml.Substring(0, 2);
                        mml = mml.Remove(0, 2); // 除去
                    }
                    else if (mml.Length >= 1)
                    {
                        pitch = mml.Substring(0, 1);
                        mml = mml.Remove(0, 1); // 除去
                    }
                }
                else if (mml.Length >= 1)
                {
                    pitch = mml.Substring(0, 1);
                    mml = mml.Remove(0, 1); // 除去
                }

                switch (pitch)
                {
                    case "c":
                        key = 0;
                        break;
                    case "c+":
                        key = 1;
                        break;
                    // A flat or sharp can step outside 0..11, as c- is -1 and b+ is 12; these
                    // values go to ToAbsoluteKey as they are.
                    case "c-":
                        key = -1;
                        break;
                    case "d":
                        key = 2;
                        break;
                    case "d+":
                        key = 3;
                        break;
                    case "d-":
                        key = 1;
                        break;
                    case "e":
                        key = 4;
                        break;
                    case "e+":
                        key = 5;
                        break;
                    case "e-":
                        key = 3;
                        break;
                    case "f":
                        key = 5;
                        break;
                    case "f+":
                        key = 6;
                        break;
                    case "f-":
                        key = 4;
                        break;
                    case "g":
                        key = 7;
                        break;
                    case "g+":
                        key = 8;
                        break;
                    case "g-":
                        key = 6;
                        break;
                    case "a":
                        key = 9;
                        break;
                    case "a+":
                        key = 10;
                        break;
                    case "a-":
                        key = 8;
                        break;
                    case "b":
                        key = 11;
                        break;
                    case "b+":
                        key = 12;
                        break;
                    case "b-":
                        key = 10;
                        break;
                    default:
                        throw new Exception(Properties.Resources.UnknownMmlFormat);
                }

                // 絶対キー化
                key = Pitch.ToAbsoluteKey(currentOcturve, key);
            }

            // 丸め込み
            if (key < 0) key = 0;
            // Keys are clamped to 0..107 whatever the octave, so an out-of-range octave pins the
            // pitch at an end instead of failing.
            if (key >= 108) key = 107;

            // length
            string countString = string.Empty;

            // 数字 + (.(符点))
            while (true)
            {
                if ((mml.Length > 0) && char.IsDigit(mml[0]))
                {
                    countString += mml[0];
                    mml = mml.Remove(0, 1); // 除去
                }
                else
                {
                    break;
                }
            }

            if (mml.Length > 0 && mml[0] == '.')
            {
                countString += mml[0];
                mml = mml.Remove(0, 1); // 除去
            }

            // 符点の判定
            double dotRate = 1.0;
            // The dot multiplies by 1.5 and truncates. With no digits the default length is used,
            // so "c." at a default of 96 gives 144, while "c16." gives 24 × 1.5 = 36.
            if (countString.EndsWith("."))
            {
                dotRate = 1.5;
                countString = countString.Replace(".", "");
            }

            // Keyと時間のHashを返す
            return new KeyAndTicks()
            {
                Key = key,
                // 指定の無い場合はデフォルト長
                Ticks = (int)(((countString == string.Empty) ? defaultLength : LengthToTicks(countString)) * dotRate)
            };
        }

        /// <summary>
        /// Follows the same length rule as notes: "r" alone gives the default length, "r8" 48 ticks
        /// and "r8." 72.
        /// </summary>
        private static int ParseRest(int defaultLength, ref string mml)
        {
            // 除去
            mml = mml.Remove(0, 1);

            string countString = "";

            // 数字を取得
            while (true)
            {
                if ((mml.Length > 0) && char.IsDigit(mml[0]))
                {
                    countString += mml[0];
                    mml = mml.Remove(0, 1); // 除去
                }
                else
                {
                    break;
                }
            }

            if (mml.Length > 0 && mml[0] == '.')
            {
                countString += mml[0];
                mml = mml.Remove(0, 1); // 除去
            }

            // 符点の判定
            double dotRate = 1.0;
            if (countString.EndsWith("."))
            {
                dotRate = 1.5;
                countString = countString.Replace(".", "");
            }

            // 時間に変換して返す
            return (int)(((countString == string.Empty) ? defaultLength : LengthToTicks(countString)) * dotRate);
        }
    }
}
