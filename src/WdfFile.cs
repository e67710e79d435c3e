/*
 * Reads and writes score files in a line-based text format. Each section is a label line, which is
 * only checked to exist, then a count line, then that many comma-separated records. Load picks a
 * parser from the version string on the second line. Files marked 1.0.0 and 1.0.1 are parsed
 * straight into Score. Files marked 0.9.0 and 0.10.0 are read as chord models, turned into bars by
 * Legacy.Track, rendered as an MML string by PartToMml and CalculateMmlLength, and parsed back
 * with Mml.Parse after the user picks a length in a modal dialog. Save writes the 1.0.1 layout
 * with each part's notes run-length encoded, so its output reloads through the 1.0.1 branch, and a
 * malformed or truncated record throws an Exception carrying a resource message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using NekoChord.Legacy;
using NekoChord.Properties;

namespace NekoChord {
    /// <summary>
    /// Holds one Score in Score; Load builds an instance from a file and Save writes an instance
    /// back out.
    /// </summary>
    class WdfFile {
        /// <summary>
        /// ファイルから一つの譜面を読み込みます。
        /// </summary>
        /// <param name="file">譜面ファイル。</param>
        /// <returns>楽譜オブジェクト。</returns>
        public static WdfFile Load(string file) {
            
            // The branches below fill this document in place; its Score starts from the field
            // initializer at the end of the class.
            WdfFile document = new WdfFile();
            // The reader is disposed when this block ends, also when a FileBroken exception is
            // thrown, so the bar-size adjustment after the block runs on a closed file.
            using (StreamReader stream = new StreamReader(file)) {

                // バージョン番号読み込み
                if(stream.ReadLine() == null) {
                    throw new Exception(Resources.VersionNotSpecified);
                }
                // The first line, which Save writes as 'format', only has to exist; its text is
                // never compared. The version line is matched exactly with no trimming, so a value
                // with trailing spaces falls through to UnknownVersion.
                string versionNumber = stream.ReadLine();
                if(versionNumber == null) {
                    throw new Exception(Resources.VersionNotSpecified);
                }

                // バージョン0.9.0 or 0.10.0
                if(versionNumber == "0.9.0" || versionNumber == "0.10.0") {
                    // The legacy path skips all parsing below and sets Score.Parts, Beats and
                    // Tempos itself.
                    ReadAsLegacyVersion(document, stream, versionNumber);
                }

                // バージョン1.0.0 or 1.0.1
                else if(versionNumber == "1.0.0" || versionNumber == "1.0.1") {

                    // SoundSource読み込み(v1.0.0のみ)
                    string SoundSource = "Piano";
                    // Only 1.0.0 stores a file-wide sound source, as a labelled kind line and a
                    // labelled path line. If the kind is 'Dls', the path becomes every part's
                    // instrument; any other kind selects the internal sound source, and the path
                    // is read but ignored. In 1.0.1 this block is skipped and SoundSource is never
                    // used.
                    if(versionNumber == "1.0.0") {
                        if(stream.ReadLine() == null) {
                            throw new Exception(Resources.FileBroken);
                        }
                        string externalSource = stream.ReadLine();
                        if(externalSource == null) {
                            throw new Exception(Resources.FileBroken);
                        }
                        if(externalSource != "Dls") {
                            SoundSource = Resources.SolrivikInternalSoundSource;
                        }
                        if(stream.ReadLine() == null) {
                            throw new Exception(Resources.FileBroken);
                        }
                        string soundPath = stream.ReadLine();
                        if(soundPath == null) {
                            throw new Exception(Resources.FileBroken);
                        }
                        if(externalSource == "Dls") {
                            SoundSource = soundPath;
                        }
                    }

                    // 拍子記号読み込み
                    if(stream.ReadLine() == null) {
                        throw new Exception(Resources.FileBroken);
                    }
                    // A zero or negative count reads no records; a count line that is not numeric
                    // throws FileBroken.
                    string beatCountStr = stream.ReadLine();
                    if(beatCountStr == null || !int.TryParse(beatCountStr, out int beatCount)) {
                        throw new Exception(Resources.FileBroken);
                    }
                    for(var i = 0; i < beatCount; ++i) {
                        string beatStr = stream.ReadLine();
                        if(beatStr == null) {
                            throw new Exception(Resources.FileBroken);
                        }
                        string[] beats = beatStr.Split(',');
                        if(beats.Length != 3) {
                            throw new Exception(Resources.FileBroken);
                        }
                        if(!int.TryParse(beats[0], out int pos) ||
                           !int.TryParse(beats[1], out int num) ||
                           !int.TryParse(beats[2], out int den)) {
                            throw new Exception(Resources.FileBroken);
                        }
                        // A record 'pos,num,den', e.g. '0,4,4', keys a Beat by position; the
                        // integers are cast straight to Numerator and Denominator, so any int
                        // value gets through here.
                        document.Score.Beats.Add(pos, new Beat { Numerator = (Numerator)num, Denominator = (Denominator)den });
                    }

                    // テンポ記号読み込み
                    if(stream.ReadLine() == null) {
                        throw new Exception(Resources.FileBroken);
                    }
                    string tempoCountStr = stream.ReadLine();
                    if(tempoCountStr == null || !int.TryParse(tempoCountStr, out int tempoCount)) {
                        throw new Exception(Resources.FileBroken);
                    }
                    for(var i = 0; i < tempoCount; ++i) {
                        string tempoStr = stream.ReadLine();
                        if(tempoStr == null) {
                            throw new Exception(Resources.FileBroken);
                        }
                        string[] tempos = tempoStr.Split(',');
                        if(tempos.Length != 2) {
                            throw new Exception(Resources.FileBroken);
                        }
                        if(!int.TryParse(tempos[0], out int pos) ||
                           !int.TryParse(tempos[1], out int tempo)) {
                            throw new Exception(Resources.FileBroken);
                        }
                        // A record 'pos,bpm', e.g. '0,120', adds a tempo value at that position.
                        document.Score.Tempos.Add(pos, tempo);
                    }

                    // コメント記号読み込み
                    if(versionNumber == "1.0.1") {
                        if(stream.ReadLine() == null) {
                            throw new Exception(Resources.FileBroken);
                        }
                        string commentCountStr = stream.ReadLine();
                        if(commentCountStr == null || !int.TryParse(commentCountStr, out int commentCount)) {
                            throw new Exception(Resources.FileBroken);
                        }
                        for(var i = 0; i < commentCount; ++i) {
                            string commentStr = stream.ReadLine();
                            if(commentStr == null) {
                                throw new Exception(Resources.FileBroken);
                            }
                            string[] comments = commentStr.Split(',');
                            if(comments.Length < 2) {
                                throw new Exception(Resources.FileBroken);
                            }
                            if(!int.TryParse(comments[0], out int position)) {
                                throw new Exception(Resources.FileBroken);
                            }

                            // Only the first comma separates the position; the other pieces are
                            // joined again with commas so comment text can contain them. For
                            // '8,Hello, world' the pieces are '8', 'Hello', ' world' and sentence
                            // becomes 'Hello, world'. The record '8,' gives an empty sentence.
                            string sentence = "";
                            for(int j = 1; j < comments.Length; ++j) {
                                sentence += comments[j];
                                if(j + 1 < comments.Length) {
                                    sentence += ",";
                                }
                            }

                            document.Score.Comments.Add(position, sentence);
                        }
                    }

                    // パートの読み込み
                    if(stream.ReadLine() == null) {
                        throw new Exception(Resources.FileBroken);
                    }
                    string partCountStr = stream.ReadLine();
                    if(partCountStr == null || !int.TryParse(partCountStr, out int partCount)) {
                        throw new Exception(Resources.FileBroken);
                    }
                    for(var i = 0; i < partCount; ++i) {
                        // Each part is a 'part' label followed by labelled name, type, instrument
                        // (1.0.1 only), color and notes fields, in exactly this order.
                        Part part = new Part();

                        // パート見出し
                        if(stream.ReadLine() == null) {
                            throw new Exception(Resources.FileBroken);
                        }

                        // 名称
                        if(stream.ReadLine() == null) {
                            throw new Exception(Resources.FileBroken);
                        }
                        string name = stream.ReadLine();
                        if(name == null) {
                            throw new Exception(Resources.FileBroken);
                        }
                        part.Name = name;

                        // パートの種類
                        if(stream.ReadLine() == null) {
                            throw new Exception(Resources.FileBroken);
                        }
                        string partType = stream.ReadLine();
                        // The type must parse as a PartType, which Save writes by name;
                        // Enum.TryParse also accepts a numeric string.
                        if(partType == null || !Enum.TryParse(partType, out PartType type)) {
                            throw new Exception(Resources.FileBroken);
                        }
                        part.Type = type;

                        // パートの音色種類
                        if(versionNumber == "1.0.0") {
                            // In 1.0.0 every part gets the file-wide SoundSource chosen above.
                            part.Instrument = SoundSource;
                        }
                        else {
                            if(stream.ReadLine() == null) {
                                throw new Exception(Resources.FileBroken);
                            }
                            string instrumentPath = stream.ReadLine();
                            if(instrumentPath == null) {
                                throw new Exception(Resources.FileBroken);
                            }
                            part.Instrument = instrumentPath;
                        }

                        // パートの色
                        if(stream.ReadLine() == null) {
                            throw new Exception(Resources.FileBroken);
                        }
                        string colorStr = stream.ReadLine();
                        if(colorStr == null) {
                            throw new Exception(Resources.FileBroken);
                        }
                        string[] colors = colorStr.Split(',');
                        if(colors.Length != 3) {
                            throw new Exception(Resources.FileBroken);
                        }
                        // Each color component must be 0 to 255, since byte.TryParse rejects
                        // anything outside that range.
                        if(!byte.TryParse(colors[0], out byte r) ||
                           !byte.TryParse(colors[1], out byte g) ||
                           !byte.TryParse(colors[2], out byte b)) {
                            throw new Exception(Resources.FileBroken);
                        }
                        part.Color = new Rgb { R = r, G = g, B = b };

                        // 譜面読み込み
                        if(stream.ReadLine() == null) {
                            throw new Exception(Resources.FileBroken);
                        }
                        // This count is the number of run records, not the number of positions;
                        // the expanded list is usually longer.
                        string numNotesStr = stream.ReadLine();
                        if(numNotesStr == null || !int.TryParse(numNotesStr, out int numNotes)) {
                            throw new Exception(Resources.FileBroken);
                        }
                        var noteList = new List<Note>();
                        for(var j = 0; j < numNotes; ++j) {
                            string noteStr = stream.ReadLine();
                            if(noteStr == null) {
                                throw new Exception(Resources.FileBroken);
                            }
                            string[] notes = noteStr.Split(',');
                            if(notes.Length < 2) {
                                throw new Exception(Resources.FileBroken);
                            }
                            if(!int.TryParse(notes[0], out int length)) {
                                throw new Exception(Resources.FileBroken);
                            }
                            // 'length,r' expands to length null entries, each null marking a rest
                            // position.
                            if(notes[1] == "r") {
                                for(var k = 0; k < length; ++k) {
                                    noteList.Add(null);
                                }
                            }
                            else {
                                if(notes.Length != 3) {
                                    throw new Exception(Resources.FileBroken);
                                }
                                if(!int.TryParse(notes[1], out int pitch) ||
                                   !int.TryParse(notes[2], out int volume)) {
                                    throw new Exception(Resources.FileBroken);
                                }
                                // Pitch is clamped into 0..107 rather than rejected, so -5 becomes
                                // 0 and 120 becomes 107; volume is stored unchecked.
                                if(pitch < 0) {
                                    pitch = 0;
                                }
                                if(pitch >= 108) {
                                    pitch = 107;
                                }
                                // One Note object is made per run, and that same reference is
                                // added length times; '3,60,100' puts it at three consecutive
                                // positions. Save splits positions back into runs through
                                // ModelUtil.GetNoteEndPosition.
                                var note = new Note(pitch, volume, false);
                                for(var k = 0; k < length; ++k) {
                                    noteList.Add(note);
                                }
                            }
                        }
                        part.Notes = noteList;

                        // Parts are added in file order.
                        document.Score.Parts.Add(part);
                    }

                }

                // 未知のバージョン番号
                else {
                    // Any version string other than the four above, an empty line included, is
                    // rejected here.
                    throw new Exception(Resources.UnknownVersion);
                }

            }

            // 小節長に合わせてパート長を調整
            ModelUtil.CeilingPartsLengthToBarSize(new AppModel { Editor = new EditorModel { Score = document.Score } });

            // The Score has already gone through ModelUtil.CeilingPartsLengthToBarSize, which gets
            // it through a temporary AppModel and EditorModel. Part lengths from both legacy and
            // current files are therefore rounded up to the bar size.
            return document;
        }

        /// <summary>
        /// Converts a 0.9.0 or 0.10.0 file. It reads the chord models, asks the user for a length,
        /// renders each non-empty legacy part as MML and parses that back into Parts. Names,
        /// colors, instruments, a 4/4 beat and tempo 120 at position 0 are filled in because these
        /// formats hold none of them.
        /// </summary>
        private static void ReadAsLegacyVersion(WdfFile document, StreamReader stream, string versionNumber) {
            IList<ChordModel> chords;
            if(versionNumber == "0.9.0") {
                chords = ReadAsVersion000900(stream);
            }
            else {
                chords = ReadAsVersion001000(stream);
            }

            // The dialog is modal and owned by the main window; closing it any way other than
            // successfully ends the load with OperationCanceled. Its Length is passed to
            // CalculateMmlLength as the index into that method's 16-entry table.
            VersionConvertWindow window = new VersionConvertWindow() { Owner = MainWindow.Instance };
            window.ShowDialog();
            if(!window.SuccessfullyClosed) {
                throw new Exception(Resources.OperationCanceled);
            }

            var partTypes = new List<PartType>();
            string mml = "MML@";
            // Within each track, Melody, Chord1 and Chord2 are tried in that order and given the
            // Melody, Chord and Root types. partTypes grows in step with the parts added to the
            // MML, so partTypes[i] belongs to the i-th comma-separated part.
            foreach(Legacy.Track track in Legacy.Track.ConvertFrom(chords)) {
                if(!IsEmpty(track.Melody)) {
                    mml += PartToMml(track.Melody, window.Length) + ","; partTypes.Add(PartType.Melody);
                }
                if(!IsEmpty(track.Chord1)) {
                    mml += PartToMml(track.Chord1, window.Length) + ","; partTypes.Add(PartType.Chord);
                }
                if(!IsEmpty(track.Chord2)) {
                    mml += PartToMml(track.Chord2, window.Length) + ","; partTypes.Add(PartType.Root);
                }
            }
            // The trailing comma after the last part is swapped for ';', giving the shape
            // 'MML@part1,part2;'. The tempo map returned by Mml.Parse is discarded; tempo 120 is
            // set below instead.
            mml = mml.Remove(mml.Length - 1) + ";";
            IList<Part> parts = Mml.Parse(mml, out IDictionary<int, int> _);

            // 追加情報を加味
            for(var i = 0; i < parts.Count; ++i) {
                parts[i].Name = Resources.NewPart;
                parts[i].Color = PartColor.Generate();
                parts[i].Type = partTypes[i];
                parts[i].Instrument = Resources.SolrivikInternalSoundSource;
            }

            document.Score.Parts = parts;
            document.Score.Beats.Add(0, new Beat { Numerator = Numerator._4, Denominator = Denominator._4 });
            document.Score.Tempos.Add(0, 120);
        }

        /// <summary>
        /// Layout: a label, one chord block whose result is not kept, another label, a chord count,
        /// then that many chord blocks.
        /// </summary>
        private static IList<ChordModel> ReadAsVersion000900(StreamReader stream) {
            if(stream.ReadLine() == null) {
                throw new Exception(Resources.FileBroken);
            }
            ReadChordAsVersion000900(stream);
            if(stream.ReadLine() == null) {
                throw new Exception(Resources.FileBroken);
            }
            string chordCountStr = stream.ReadLine();
            if(chordCountStr == null) {
                throw new Exception(Resources.FileBroken);
            }
            if(!int.TryParse(chordCountStr, out int chordCount)) {
                throw new Exception(Resources.FileBroken);
            }
            var chords = new List<ChordModel>();
            for(var i = 0; i < chordCount; ++i) {
                chords.Add(ReadChordAsVersion000900(stream));
            }
            return chords;
        }

        /// <summary>
        /// Reads one chord block: labelled counts of melody notes, root notes, arpeggios and chord
        /// notes, each followed by that many items. In this version each arpeggio also carries a
        /// reverse flag.
        /// </summary>
        private static ChordModel ReadChordAsVersion000900(StreamReader stream) {
            var chord = new ChordModel();

            if(stream.ReadLine() == null) {
                throw new Exception(Resources.FileBroken);
            }
            string melodyCountStr = stream.ReadLine();
            if(melodyCountStr == null) {
                throw new Exception(Resources.FileBroken);
            }
            if(!int.TryParse(melodyCountStr, out int melodyCount)) {
                throw new Exception(Resources.FileBroken);
            }
            chord.Melodies = ReadNotes(stream, melodyCount);

            if(stream.ReadLine() == null) {
                throw new Exception(Resources.FileBroken);
            }
            string rootCountStr = stream.ReadLine();
            if(rootCountStr == null) {
                throw new Exception(Resources.FileBroken);
            }
            if(!int.TryParse(rootCountStr, out int rootCount)) {
                throw new Exception(Resources.FileBroken);
            }
            chord.Roots = ReadNotes(stream, rootCount);

            if(stream.ReadLine() == null) {
                throw new Exception(Resources.FileBroken);
            }
            string arpeggioCountStr = stream.ReadLine();
            if(arpeggioCountStr == null) {
                throw new Exception(Resources.FileBroken);
            }
            if(!int.TryParse(arpeggioCountStr, out int arpeggioCount)) {
                throw new Exception(Resources.FileBroken);
            }
            for(var i = 0; i < arpeggioCount; ++i) {
                var arpeggio = new ArpeggioModel();

                if(stream.ReadLine() == null) {
                    throw new Exception(Resources.FileBroken);
                }
                string isReverseStr = stream.ReadLine();
                if(isReverseStr == null) {
                    throw new Exception(Resources.FileBroken);
                }
                // bool.TryParse accepts 'True' or 'False' in any letter case, with surrounding
                // whitespace allowed.
                if(!bool.TryParse(isReverseStr, out bool isReverse)) {
                    throw new Exception(Resources.FileBroken);
                }

                // The arpeggio's note count follows the flag directly, with no label line between
                // them.
                string arpNoteCountStr = stream.ReadLine();
                if(arpNoteCountStr == null) {
                    throw new Exception(Resources.FileBroken);
                }
                if(!int.TryParse(arpNoteCountStr, out int arpNoteCount)) {
                    throw new Exception(Resources.FileBroken);
                }
                arpeggio.Notes = ReadNotes(stream, arpNoteCount);
                // A true flag sorts the arpeggio notes by ascending Index and false sorts them by
                // descending Index; file order is not kept. For indices 44, 40, 47, true gives 40,
                // 44, 47 and false gives 47, 44, 40.
                if(isReverse) {
                    arpeggio.Notes = arpeggio.Notes.OrderBy(n => n.Index).ToList();
                }
                else {
                    arpeggio.Notes = arpeggio.Notes.OrderByDescending(n => n.Index).ToList();
                }

                chord.Arpeggios.Add(arpeggio);
            }

            if(stream.ReadLine() == null) {
                throw new Exception(Resources.FileBroken);
            }
            string noteCountStr = stream.ReadLine();
            if(noteCountStr == null) {
                throw new Exception(Resources.FileBroken);
            }
            if(!int.TryParse(noteCountStr, out int noteCount)) {
                throw new Exception(Resources.FileBroken);
            }
            chord.Notes = ReadNotes(stream, noteCount);

            return chord;
        }

        //  ファイルストリームから音符に関するデータを既定数読み込みます。
        static IList<NoteModel> ReadNotes(StreamReader stream, int count) {
            // Each note is four lines: a label, a key in 0..83, an amplitude in 0.0..15.0 and a
            // play flag. An out-of-range value throws FileBroken instead of being clamped.
            // double.TryParse uses the current culture, so the expected decimal separator depends
            // on it. A count of zero or less returns an empty list.
            var notes = new List<NoteModel>();
            for(var i = 0; i < count; ++i) {
                var note = new NoteModel();

                if(stream.ReadLine() == null) {
                    throw new Exception(Resources.FileBroken);
                }
                string keyStr = stream.ReadLine();
                if(keyStr == null) {
                    throw new Exception(Resources.FileBroken);
                }
                if(!int.TryParse(keyStr, out int key)) {
                    throw new Exception(Resources.FileBroken);
                }
                if(key < 0 || key > 83) {
                    throw new Exception(Resources.FileBroken);
                }
                note.Index = key;

                string volumeStr = stream.ReadLine();
                if(volumeStr == null) {
                    throw new Exception(Resources.FileBroken);
                }
                if(!double.TryParse(volumeStr, out double amplitude)) {
                    throw new Exception(Resources.FileBroken);
                }
                if(amplitude < 0.0 || amplitude > 15.0) {
                    throw new Exception(Resources.FileBroken);
                }
                note.Amplitude = amplitude;

                string playStr = stream.ReadLine();
                if(playStr == null) {
                    throw new Exception(Resources.FileBroken);
                }
                if(!bool.TryParse(playStr, out bool playEnabled)) {
                    throw new Exception(Resources.FileBroken);
                }
                note.PlayEnabled = playEnabled;

                notes.Add(note);
            }
            return notes;
        }

        /// <summary>
        /// Same outer layout as 0.9.0: a label, one chord block read and not kept, a label, a chord
        /// count, then the chord blocks.
        /// </summary>
        private static IList<ChordModel> ReadAsVersion001000(StreamReader stream) {
            if(stream.ReadLine() == null) {
                throw new Exception(Resources.FileBroken);
            }
            ReadChordAsVersion001000(stream);
            if(stream.ReadLine() == null) {
                throw new Exception(Resources.FileBroken);
            }
            string chordCountStr = stream.ReadLine();
            if(chordCountStr == null) {
                throw new Exception(Resources.FileBroken);
            }
            if(!int.TryParse(chordCountStr, out int chordCount)) {
                throw new Exception(Resources.FileBroken);
            }
            var chords = new List<ChordModel>();
            for(var i = 0; i < chordCount; ++i) {
                chords.Add(ReadChordAsVersion001000(stream));
            }
            return chords;
        }

        /// <summary>
        /// Like the 0.9.0 chord reader, except that arpeggios have no reverse flag, so their notes
        /// stay in file order.
        /// </summary>
        private static ChordModel ReadChordAsVersion001000(StreamReader stream) {
            var chord = new ChordModel();

            if(stream.ReadLine() == null) {
                throw new Exception(Resources.FileBroken);
            }
            string melodyCountStr = stream.ReadLine();
            if(melodyCountStr == null) {
                throw new Exception(Resources.FileBroken);
            }
            if(!int.TryParse(melodyCountStr, out int melodyCount)) {
                throw new Exception(Resources.FileBroken);
            }
            chord.Melodies = ReadNotes(stream, melodyCount);

            if(stream.ReadLine() == null) {
                throw new Exception(Resources.FileBroken);
            }
            string rootCountStr = stream.ReadLine();
            if(rootCountStr == null) {
                throw new Exception(Resources.FileBroken);
            }
            if(!int.TryParse(rootCountStr, out int rootCount)) {
                throw new Exception(Resources.FileBroken);
            }
            chord.Roots = ReadNotes(stream, rootCount);

            if(stream.ReadLine() == null) {
                throw new Exception(Resources.FileBroken);
            }
            string arpeggioCountStr = stream.ReadLine();
            if(arpeggioCountStr == null) {
                throw new Exception(Resources.FileBroken);
            }
            if(!int.TryParse(arpeggioCountStr, out int arpeggioCount)) {
                throw new Exception(Resources.FileBroken);
            }
            for(var i = 0; i < arpeggioCount; ++i) {
                var arpeggio = new ArpeggioModel();

                if(stream.ReadLine() == null) {
                    throw new Exception(Resources.FileBroken);
                }
                string arpNoteCountStr = stream.ReadLine();
                if(arpNoteCountStr == null) {
                    throw new Exception(Resources.FileBroken);
                }
                if(!int.TryParse(arpNoteCountStr, out int arpNoteCount)) {
                    throw new Exception(Resources.FileBroken);
                }
                arpeggio.Notes = ReadNotes(stream, arpNoteCount);

                chord.Arpeggios.Add(arpeggio);
            }

            if(stream.ReadLine() == null) {
                throw new Exception(Resources.FileBroken);
            }
            string noteCountStr = stream.ReadLine();
            if(noteCountStr == null) {
                throw new Exception(Resources.FileBroken);
            }
            if(!int.TryParse(noteCountStr, out int noteCount)) {
                throw new Exception(Resources.FileBroken);
            }
            chord.Notes = ReadNotes(stream, noteCount);

            return chord;
        }

        //  パートが空かどうか
        static bool IsEmpty(Legacy.Part part) {
            // A part counts as empty only if every bar has zero notes, counting notes whose
            // PlayEnabled is false; a part with no bars is empty. Empty parts produce no MML and
            // no part-type entry.
            foreach(Legacy.Bar bar in part.Bars) {
                if(bar.Notes.Count > 0) {
                    return false;
                }
            }
            return true;
        }

        //  パートをmml形式に変換します。
        static string PartToMml(Legacy.Part part, int lengthIndex) {
            // Builds one MML part. Each bar gives either its enabled notes one after another, each
            // lasting the bar length divided by the bar's total note count, or one rest covering
            // the whole bar. Length tokens and tie counts come from CalculateMmlLength.
            string mml = "";
            // These hold how many octaves the previous note sat above or below octave 4, so each
            // note first returns to octave 4 and then moves to its own octave. At most one of the
            // two is non-zero.
            int prevOctaveDifferenceFromLowerLimit = 0;
            int prevOctaveDifferenceFromHigherLimit = 0;
            for(var i = 0; i < part.Bars.Count; ++i) {
                Legacy.Bar bar = part.Bars[i];

                IEnumerable<NoteModel> playNotes = bar.Notes.Where(n => n.PlayEnabled);
                if(playNotes.Count() > 0) {
                    foreach(NoteModel note in playNotes) {
                        // The amplitude is rounded to a whole number by the '0' format; 7.6 gives
                        // 'v8'.
                        mml += "v" + note.Amplitude.ToString("0");

                        // Mml要素とは無関係
                        // 正しいオクターブに移動するためのコード
                        for(var j = 0; j < prevOctaveDifferenceFromLowerLimit; ++j) {
                            // After a note in octave 6, prevOctaveDifferenceFromLowerLimit is 2
                            // and '<<' is written here. A next note in octave 3 then adds one '<'
                            // below, which moves the output down three octaves in total.
                            mml += "<";
                        }
                        for(var j = 0; j < prevOctaveDifferenceFromHigherLimit; ++j) {
                            mml += ">";
                        }
                        for(var j = 4; j < Pitch.ToOcturve(note.Index); ++j) {
                            mml += ">";
                        }
                        for(int j = 4; j > Pitch.ToOcturve(note.Index); --j) {
                            mml += "<";
                        }
                        // The divisor is bar.Notes.Count, which includes notes with PlayEnabled
                        // false, so disabled notes shorten the enabled ones without sounding
                        // themselves. A null result ends the conversion, with the one-based bar
                        // number added to the message.
                        var lengthInfo = CalculateMmlLength(bar.Notes.Count, lengthIndex);
                        if(!lengthInfo.HasValue) {
                            throw new FormatException(Resources.FailureConvertVersion + (i + 1));
                        }
                        // A duration several units long is written as tied copies; ('4', 3) on
                        // relative key 0 gives 'c4&c4&c4'.
                        for(var j = 0; j < lengthInfo.Value.Item2; ++j) {
                            // Relative keys 0..11 map to note letters, with '+' marking a sharp;
                            // any other value throws InvalidOperationException.
                            switch(Pitch.ToRelativeKey(note.Index)) {
                                case 0:
                                    mml += "c"; break;
                                case 1:
                                    mml += "c+"; break;
                                case 2:
                                    mml += "d"; break;
                                case 3:
                                    mml += "d+"; break;
                                case 4:
                                    mml += "e"; break;
                                case 5:
                                    mml += "f"; break;
                                case 6:
                                    mml += "f+"; break;
                                case 7:
                                    mml += "g"; break;
                                case 8:
                                    mml += "g+"; break;
                                case 9:
                                    mml += "a"; break;
                                case 10:
                                    mml += "a+"; break;
                                case 11:
                                    mml += "b"; break;
                                default:
                                    throw new InvalidOperationException();
                            }
                            mml += lengthInfo.Value.Item1;
                            if(j + 1 < lengthInfo.Value.Item2) {
                                mml += "&";
                            }
                        }

                        // The octave offset is saved after the note is written, so the next note
                        // can undo it first.
                        prevOctaveDifferenceFromLowerLimit = (Pitch.ToOcturve(note.Index) - 4) > 0 ? (Pitch.ToOcturve(note.Index) - 4) : 0;
                        prevOctaveDifferenceFromHigherLimit = (4 - Pitch.ToOcturve(note.Index)) > 0 ? (4 - Pitch.ToOcturve(note.Index)) : 0;
                    }
                }
                else {
                    // A bar with no enabled notes becomes a rest lasting the full bar, worked out
                    // as for a single note.
                    var lengthInfo = CalculateMmlLength(1, lengthIndex);
                    if(!lengthInfo.HasValue) {
                        throw new FormatException(Resources.FailureConvertVersion + (i + 1));
                    }
                    for(var j = 0; j < lengthInfo.Value.Item2; ++j) {
                        mml += "r" + lengthInfo.Value.Item1;
                        if(j + 1 < lengthInfo.Value.Item2) {
                            mml += "&";
                        }
                    }
                }
            }
            return mml;
        }

        /// <summary>
        /// Returns an MML length token and the number of times to tie it, or null if the duration
        /// is not a multiple of any listed unit. The table gives the bar duration for lengthIndex
        /// 0..15 in quarter-note units (4 is a whole note, 1 a quarter), divided by the number of
        /// notes in the bar. Units are tried in the order below and the first one that divides
        /// wins. An index outside 0..15 throws IndexOutOfRangeException.
        /// </summary>
        static (string, int)? CalculateMmlLength(int numNotesInMeasure, int lengthIndex) {
            float numerator = (new float[] {
                4f, 2f, 1f, 0.5f, 0.25f, 0.125f, 0.0625f, 0.333333333333333f,
                0.166666666666666f, 0.0833333333333333f, 3f, 1.5f, 0.75f, 0.375f, 0.1875f, 0.09375f })[lengthIndex] / numNotesInMeasure;

            // 全音符
            if(Devidable(numerator, 4)) {
                // lengthIndex 0 with 2 notes gives 4 / 2 = 2. The remainder 2 % 4 is 2, so whole
                // notes fail; 2 % 2 is 0, so the result is ('2', 1). lengthIndex 10 with one note
                // gives 3, which fails 4 and 2 but divides by 1, giving ('4', 3) before the
                // dotted-half check is reached.
                return ("1", LoopNum(numerator, 4));
            }

            // 2分音符
            if(Devidable(numerator, 2)) {
                return ("2", LoopNum(numerator, 2));
            }

            // 4分音符
            if(Devidable(numerator, 1)) {
                return ("4", LoopNum(numerator, 1));
            }

            // 8分音符
            if(Devidable(numerator, 0.5f)) {
                return ("8", LoopNum(numerator, 0.5f));
            }

            // 16分音符
            if(Devidable(numerator, 0.25f)) {
                return ("16", LoopNum(numerator, 0.25f));
            }

            // 32分音符
            if(Devidable(numerator, 0.125f)) {
                return ("32", LoopNum(numerator, 0.125f));
            }

            // 64分音符
            if(Devidable(numerator, 0.0625f)) {
                return ("64", LoopNum(numerator, 0.0625f));
            }

            // 12連符
            if(Devidable(numerator, 0.333333333333333f)) {
                return ("12", LoopNum(numerator, 0.333333333333333f));
            }

            // 24連符
            if(Devidable(numerator, 0.166666666666666f)) {
                return ("24", LoopNum(numerator, 0.166666666666666f));
            }

            // 48分音符
            if(Devidable(numerator, 0.0833333333333333f)) {
                return ("48", LoopNum(numerator, 0.0833333333333333f));
            }

            // 付点2分音符
            if(Devidable(numerator, 3)) {
                return ("2.", LoopNum(numerator, 3));
            }

            // 付点4分音符
            if(Devidable(numerator, 1.5f)) {
                return ("4.", LoopNum(numerator, 1.5f));
            }

            // 付点8分音符
            if(Devidable(numerator, 0.75f)) {
                return ("8.", LoopNum(numerator, 0.75f));
            }

            // 付点16分音符
            if(Devidable(numerator, 0.375f)) {
                return ("16.", LoopNum(numerator, 0.375f));
            }

            // 付点32分音符
            if(Devidable(numerator, 0.1875f)) {
                return ("21", LoopNum(numerator, 0.1875f));
            }

            // 付点64分音符
            if(Devidable(numerator, 0.09375f)) {
                return ("42", LoopNum(numerator, 0.09375f));
            }

            return null;
        }

        //  割り切れるかどうか
        static bool Devidable(float left, float right) {
            // The float remainder is compared against 1e-05, so a value just above a multiple of
            // right still counts as divisible; a zero left always does.
            return left % right < 1e-05;
        }

        //  商（切り捨て）
        static int LoopNum(float left, float right) {
            // The floor of the quotient is the tie count; Devidable has already accepted the
            // remainder as small enough to drop.
            return (int)Math.Floor(left / right);
        }

        /// <summary>
        /// この楽譜を指定したファイル名でファイルに書き込み保存します。
        /// </summary>
        /// <param name="file">書き込むファイル名。</param>
        public void Save(string file) {
            // Writes the 1.0.1 layout that Load reads, replacing any existing file. Load checks
            // the label lines written here only for presence, not for their text.
            using (StreamWriter stream = new StreamWriter(file)) {
                stream.WriteLine("format");
                stream.WriteLine("1.0.1");

                // 拍子記号の保存
                stream.WriteLine("beats");
                stream.WriteLine(this.Score.Beats.Count);
                foreach(KeyValuePair<int, Beat> pair in this.Score.Beats) {
                    stream.WriteLine(pair.Key.ToString() + "," + ((int)pair.Value.Numerator) + "," + ((int)pair.Value.Denominator));
                }

                // テンポ記号の保存
                stream.WriteLine("tempos");
                stream.WriteLine(this.Score.Tempos.Count);
                foreach(KeyValuePair<int, int> pair in this.Score.Tempos) {
                    stream.WriteLine(pair.Key.ToString() + "," + (pair.Value.ToString()));
                }

                // コメント記号の保存
                stream.WriteLine("comments");
                stream.WriteLine(this.Score.Comments.Count);
                foreach(KeyValuePair<int, string> pair in this.Score.Comments) {
                    // Comment text is written raw after the first comma; Load's rejoin keeps any
                    // commas inside it.
                    stream.WriteLine(pair.Key.ToString() + "," + (pair.Value));
                }

                // パートの保存
                stream.WriteLine("parts");
                stream.WriteLine(this.Score.Parts.Count);
                foreach(Part part in this.Score.Parts) {
                    stream.WriteLine("part");
                    stream.WriteLine("name");
                    stream.WriteLine(part.Name);
                    stream.WriteLine("type");
                    // PartType is written by name, which Load's Enum.TryParse reads back.
                    stream.WriteLine(part.Type);
                    stream.WriteLine("instrument");
                    stream.WriteLine(part.Instrument);
                    stream.WriteLine("color");
                    stream.WriteLine(part.Color.R.ToString() + "," + part.Color.G.ToString() + "," + part.Color.B.ToString());
                    stream.WriteLine("notes");
                    // A first pass counts the runs so the count line can come before the records;
                    // each step jumps to one past ModelUtil.GetNoteEndPosition of the current
                    // position.
                    int chunkNum = 0;
                    for(var i = 0; i < part.Notes.Count; i = ModelUtil.GetNoteEndPosition(part, i) + 1) {
                        ++chunkNum;
                    }
                    stream.WriteLine(chunkNum);
                    for(var i = 0; i < part.Notes.Count;) {
                        // A second pass writes each run as 'length,r' when the run starts with
                        // null, or as 'length,key,volume' otherwise, which is the reverse of
                        // Load's expansion. Three positions that GetNoteEndPosition treats as one
                        // run of key 60 at volume 100 become '3,60,100'.
                        int length = ModelUtil.GetNoteEndPosition(part, i) - i + 1;
                        stream.Write(length.ToString() + ",");
                        if(part.Notes[i] == null) {
                            stream.Write("r");
                        }
                        else {
                            stream.Write(part.Notes[i].Key.ToString() + "," + part.Notes[i].Volume.ToString());
                        }
                        stream.WriteLine();
                        i += length;
                    }
                }

            }
        }

        /// <summary>
        /// A public field created empty with each instance; Load fills it and Save reads it.
        /// </summary>
        public Score Score = new Score();
    }
}
