/*
 * Builds chord suggestions and keyboard highlights for the notes under the editor cursor. Execute
 * picks a generator by the keyboard's display mode, or an empty list when suggestions are
 * disabled. Each generator reads the cursor's keys, starts one Task.Run per eligible chord setting
 * and joins the results in setting order. GetHighlights then scans keys 107 down to 0 and marks
 * each unplayed key that would complete a suggested chord, sizing each mark from the notes at the
 * cursor. Cancellation is only checked between stages; the background tasks are not given the
 * token and run to completion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace NekoChord {
    public class ChordSuggestion {

        /// <summary>
        /// Returns null instead of a result whenever a checkpoint sees cancellation, so callers
        /// must treat null as "discard". The CancellationTokenSource is only read here, never
        /// cancelled.
        /// </summary>
        public static async Task<(IList<SuggestionResult> Chords, IList<Highlight> Highlights)?> Execute(AppModel model, CancellationTokenSource token) {
            IList<SuggestionResult> chords;
            if (model.Keyboard.DisplayMode == DisplayMode.Intersect) {
                chords = await GetIntersectionChords(model, token);

            } else if (model.Keyboard.DisplayMode == DisplayMode.Stacked) {
                chords = await GetStackedChords(model, token);

            } else if (model.Keyboard.DisplayMode == DisplayMode.Union) {
                chords = await GetUnionChords(model, token);

            } else if (model.Keyboard.DisplayMode == DisplayMode.Disable) {
                chords = new List<SuggestionResult>();

            } else {
                // A display mode other than the four handled ones throws rather than quietly
                // producing no suggestions.
                throw new InvalidOperationException();
            }

            // Generators return null when cancelled; this check keeps that null from reaching
            // GetHighlights.
            if (token.IsCancellationRequested) {
                return null;
            }
            var highlights = GetHighlights(chords, model, token);

            if (token.IsCancellationRequested) {
                return null;
            }
            return (chords, highlights);
        }

        /// <summary>
        /// Suggests whole chords that could contain every key at the cursor. It builds each
        /// setting's keys, screens them by intervals, and slides the chord across every overlapping
        /// offset. A placement is kept if it holds each known key up to octave and has at most one
        /// key left over. Every hit is then copied into other octaves.
        /// </summary>
        private static async Task<IList<SuggestionResult>> GetIntersectionChords(AppModel model, CancellationTokenSource token) {
            // 現在選択されている音に関する情報を抽出する

            // 現在表示されているすべての音について、丸一オクターヴ上を削除したキーの配列
            List<int> knownKeysInOct4 = new List<int>();
            // 1オクターヴ内に含まれる現在鳴っている音
            foreach (var key in ModelUtil.GetNotesOnCursor(model).Select(n => n.Note.Key).OrderBy(k => k)) {
                // Keys arrive ascending; the first is moved by Pitch.ToKeyInOcturve4, and each
                // later one is raised an octave at a time until it is not below the current
                // maximum, so the list stays strictly ascending with duplicates skipped.
                var inOct4 = Pitch.ToKeyInOcturve4(key);
                if (knownKeysInOct4.Count == 0) {
                    knownKeysInOct4.Add(inOct4);
                } else {
                    while (inOct4 < knownKeysInOct4.Max()) {
                        inOct4 = Pitch.ToUpperOcturve(inOct4);
                    }
                    if (!knownKeysInOct4.Contains(inOct4)) {
                        knownKeysInOct4.Add(inOct4);
                    }
                }
            }

            // No notes under the cursor gives an empty list, not null, so Execute still goes on to
            // build highlights.
            if (knownKeysInOct4.Count == 0) {
                return new List<SuggestionResult>();
            }

            if (token.IsCancellationRequested) {
                return null;
            }

            // The distinct relative keys are used only by the size filter below.
            List<int> knownRelativeKeys = new List<int>();
            foreach (var k1 in knownKeysInOct4) {
                if (!knownRelativeKeys.Contains(Pitch.ToRelativeKey(k1))) {
                    knownRelativeKeys.Add(Pitch.ToRelativeKey(k1));
                }
            }

            // 完全8度のキーはもともと無いものとする
            // 現在指定されているキーのリストに、内部表現上のキー番号が存在すればON、存在しなければOFF
            var tasks = new List<Task<List<SuggestionResult>>>();
            foreach (var setting in model.ChordSetting.All) {
                if (token.IsCancellationRequested) {
                    return null;
                }
                // A setting with n ratios yields n+1 keys, so this keeps only chords with at least
                // one key more than the number of distinct known notes.
                if (setting.Ratios.Count >= knownRelativeKeys.Count) {
                    if (setting.IsFavorite || !model.Keyboard.IsFavoriteOnly)  {
                        // The closure only reads knownKeysInOct4 and the setting and writes only
                        // to its own list, so settings can run in parallel.
                        tasks.Add(Task.Run(() => {
                            List<SuggestionResult> suggestions = new List<SuggestionResult>();
                            // Ratios are chained: each multiplies the previous frequency, not the
                            // root's. Ratios 1.25 then 1.2 give root, root*1.25, then root*1.5,
                            // and Frequency.ToKey rounds each to a key.
                            var chordKeys = new List<int> { Pitch.ToAbsoluteKey(4, 0) };
                            var prev = Frequency.Of[Pitch.ToAbsoluteKey(4, 0)];
                            foreach (var ratio in setting.Ratios) {
                                var freq = prev * ratio;
                                chordKeys.Add(Frequency.ToKey(freq));
                                prev = freq;
                            }
                            // A cheap interval check runs before the offset search. Placements are
                            // tried only when every gap between adjacent known keys has a matching
                            // chord interval.
                            if (MatchesKnownDistanceToChord(knownKeysInOct4, chordKeys)) {
                                // With known keys spanning 60..67 and chord keys spanning 48..55,
                                // start is 60-55=5 and end is 8+8+5=21. The chord's top therefore
                                // first lands on the lowest known key, and its bottom ends at 69,
                                // past the highest known key.
                                var start = knownKeysInOct4.Min() - chordKeys.Max();
                                var end = knownKeysInOct4.Max() - knownKeysInOct4.Min() + 1 + chordKeys.Max() - chordKeys.Min() + 1 + start;
                                for (int offset = start; offset <= end; offset++) {
                                    // すべてのパターン試行するためにずらして添え字を書き換える
                                    var nextChordKeys = new List<int>(chordKeys);
                                    for (int i = 0; i < nextChordKeys.Count; i++) {
                                        nextChordKeys[i] += offset;
                                    }
                                    // Each known key must appear in the shifted chord as one of
                                    // its Pitch.GetPerfect8thKeys equivalents.
                                    if (HitAllKnownKeys(knownKeysInOct4, nextChordKeys)) {
                                        // 既出の音を完全8度で調ごとに直した配列を作る（共通の音が混線していると感知できるように、元のリストはいじらない）
                                        var removed = new List<int>(nextChordKeys);
                                        foreach (var k1 in knownKeysInOct4) {
                                            foreach (var key in Pitch.GetPerfect8thKeys(k1)) {
                                                removed.Remove(key);
                                            }
                                        }
                                        // 基音ではない、かつ、既出の音を完全8度で調ごとに直した差分音でカバー出来るならば、同じ音を含んだ和音が２つ出来ることはないので採用。
                                        if (removed.Count <= 1) {
                                            suggestions.Add(new SuggestionResult() {
                                                ChordName = setting.Name,
                                                IsFavorite = setting.IsFavorite,
                                                ConstituentKeys = nextChordKeys
                                            });
                                        }
                                    }
                                }
                            }
                            return suggestions;
                        }));
                    }
                }
            }

            if (token.IsCancellationRequested) {
                return null;
            }

            // All tasks have finished before Result is read, so Result never blocks. Results are
            // joined in setting order, not completion order.
            await Task.WhenAll(tasks);
            if (token.IsCancellationRequested) {
                return null;
            }

            List<SuggestionResult> ret = new List<SuggestionResult>();
            foreach (var task in tasks) {
                ret.AddRange(task.Result);
            }

            if (token.IsCancellationRequested) {
                return null;
            }

            // Octave copies are added after the merge, so all settings' hits are expanded in one
            // pass.
            AddSuggestionsInOtherOcturve(ret, token);
            if (token.IsCancellationRequested) {
                return null;
            }

            return ret;
        }

        /// <summary>
        /// Checks that the gaps between adjacent known keys can all be found among the chord's
        /// pairwise intervals, allowing shifts of whole octaves. For example, known keys a, a+4 and
        /// a+7 give gaps 4 and 3. Chord keys b, b+4 and b+7 give pairs with distances 4, 7 and 3,
        /// so both gaps find an entry.
        /// </summary>
        private static bool MatchesKnownDistanceToChord(IList<int> knownKeys, IList<int> chordKeys) {

            List<(int distance, int[] keys)> knownDistances = new List<(int, int[])>();
            // With fewer than two known keys there are no gaps, so any chord passes.
            for (int i = 0; i < knownKeys.Count - 1; i++) {
                knownDistances.Add((knownKeys[i + 1] - knownKeys[i], new int[] { knownKeys[i + 1], knownKeys[i] }));
            }

            List<(int distance, int[] keys)> chordDistances = new List<(int, int[])>();

            // 選ぶ２音によっては、オクターヴ差が１つ分余計に出来る可能性がある
            foreach (var keyCombination in MathUtil.Combination(chordKeys, 2).Select(x => x.ToArray())) {
                {
                    var maxKey = keyCombination.Max();
                    var minKey = keyCombination.Min();
                    for (int i = -4; i <= 4; i++) {
                        chordDistances.Add((Math.Abs(maxKey - minKey + 12 * i), new int[] { maxKey, minKey }));
                    }
                }
            }

            // 両方の配列から同値のものを１つ取り出して相殺し、確かめる配列からは１つ取り除く。
            // 確認の為に必要な数がもともと多く、自分自身に適用しようとしても、自分から足りない種類の音を補うチャンスがなくて失敗すると見込まれるので、自分自身に対してのテストは行われない。
            foreach (var knownDistance in knownDistances) {
                // A candidate matches when it equals the known gap plus 12*i for some i in -4..4.
                // A gap of 4 thus matches entries of 4, 16 or 8 (from |4-12|).
                var index = chordDistances.FindIndex(c => {
                    for (int i = -4; i <= 4; i++) {
                        if (c.distance == knownDistance.distance + 12 * i) {
                            return true;
                        }
                    }
                    return false;
                });
                if (index >= 0) {
                    // Removing the matched entry stops one candidate from covering two gaps.
                    // Because each pair adds nine entries, one pair can still cover repeated gaps
                    // through different entries.
                    chordDistances.RemoveAt(index);
                } else {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True when every known key has at least one Pitch.GetPerfect8thKeys equivalent in
        /// chordKeys; an empty knownKeys list passes.
        /// </summary>
        private static bool HitAllKnownKeys(IList<int> knownKeys, IList<int> chordKeys) {
            foreach (var knownKey in knownKeys) {
                bool hit = false;
                foreach (var key in Pitch.GetPerfect8thKeys(knownKey)) {
                    if (chordKeys.Contains(key)) {
                        hit = true;
                        break;
                    }
                }
                if (!hit) {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Appends octave-shifted copies of the suggestions present on entry. Iterating a snapshot
        /// keeps the new copies from being enumerated and shifted again.
        /// </summary>
        private static void AddSuggestionsInOtherOcturve(IList<SuggestionResult> suggestions, CancellationTokenSource token) {

            foreach (var suggestion in suggestions.ToArray()) {
                if (token.IsCancellationRequested) {
                    return;
                }

                var upper = suggestion.ConstituentKeys.ToArray();
                // The whole chord moves up one octave per step while its shifted top key stays
                // below 108, inside the 0..107 range GetHighlights scans. The array is reused
                // between steps, but ToList gives each copy its own list.
                while (Pitch.ToUpperOcturve(upper.Max()) < 108) {
                    for (int i = 0; i < upper.Length; i++) {
                        upper[i] = Pitch.ToUpperOcturve(upper[i]);
                    }
                    suggestions.Add(new SuggestionResult() {
                        ChordName = suggestion.ChordName,
                        IsFavorite = suggestion.IsFavorite,
                        ConstituentKeys = upper.ToList()
                    });
                }

                var lower = suggestion.ConstituentKeys.ToArray();
                // Same downward, while the shifted lowest key stays at or above 0.
                while (Pitch.ToLowerOcturve(lower.Min()) >= 0) {
                    for (int i = 0; i < lower.Length; i++) {
                        lower[i] = Pitch.ToLowerOcturve(lower[i]);
                    }
                    suggestions.Add(new SuggestionResult() {
                        ChordName = suggestion.ChordName,
                        IsFavorite = suggestion.IsFavorite,
                        ConstituentKeys = lower.ToList()
                    });
                }
            }
        }

        /// <summary>
        /// Suggests, above the highest key at the cursor, the interval of each single-ratio setting
        /// whose ratio is above 1. The interval is offered once per octave, from that key's octave
        /// through octave 8.
        /// </summary>
        private static async Task<IList<SuggestionResult>> GetStackedChords(AppModel model, CancellationTokenSource token) {

            // 現在鳴っている音のうち最も高い音からn8va上で3度上にある音を返す
            int highestKey = -1;
            // Only the maximum is kept, so the ordering has no effect; -1 stays when there are no
            // notes.
            foreach (var key in ModelUtil.GetNotesOnCursor(model).Select(n => n.Note.Key).OrderBy(k => k)) {
                highestKey = Math.Max(key, highestKey);
            }
            if (highestKey == -1) {
                return new List<SuggestionResult>();
            }

            if (token.IsCancellationRequested) {
                return null;
            }

            // 単音の変化音度数を探す
            var tasks = new List<Task<List<SuggestionResult>>>();
            foreach (var setting in model.ChordSetting.All) {
                if (token.IsCancellationRequested) {
                    return null;
                }
                // Only single, upward intervals qualify; multi-ratio settings are ignored in this
                // mode.
                if (setting.Ratios.Count == 1 && setting.Ratios.First() > 1.0) {
                    if (setting.IsFavorite || !model.Keyboard.IsFavoriteOnly) {
                        tasks.Add(Task.Run(() => {
                            List<SuggestionResult> suggestions = new List<SuggestionResult>();
                            var key4 = Pitch.ToKeyInOcturve4(highestKey);
                            // The interval is measured in keys at the highest key's
                            // Pitch.ToKeyInOcturve4 position, then added to its relative key in
                            // every octave.
                            var diff = Frequency.ToKey(Frequency.Of[key4] * setting.Ratios.First()) - key4;
                            for (int oct = Pitch.ToOcturve(highestKey); oct < 9; oct++) {
                                int key = Pitch.ToAbsoluteKey(oct, Pitch.ToRelativeKey(highestKey) + diff);
                                suggestions.Add(new SuggestionResult() {
                                    ChordName = setting.Name,
                                    IsFavorite = setting.IsFavorite,
                                    ConstituentKeys = { highestKey, key }
                                });
                            }
                            return suggestions;
                        }));
                    }
                }
            }

            if (token.IsCancellationRequested) {
                return null;
            }

            await Task.WhenAll(tasks);
            if (token.IsCancellationRequested) {
                return null;
            }

            List<SuggestionResult> ret = new List<SuggestionResult>();
            foreach (var task in tasks) {
                ret.AddRange(task.Result);
            }

            if (token.IsCancellationRequested) {
                return null;
            }

            return ret;
        }


        /// <summary>
        /// Suggests, for every normalized key at the cursor, the interval of each single-ratio
        /// setting in all octaves from 0 through 8. Ratios of 1 or below are accepted, unlike
        /// stacked mode, and no octave copies are added afterwards.
        /// </summary>
        private static async Task<IList<SuggestionResult>> GetUnionChords(AppModel model, CancellationTokenSource token) {
            // 現在表示されているすべての音について、丸一オクターヴ上を削除したキーの配列
            List<int> knownKeysInOct4 = new List<int>();
            // 1オクターヴ内に含まれる現在鳴っている音
            foreach (var key in ModelUtil.GetNotesOnCursor(model).Select(n => n.Note.Key).OrderBy(k => k)) {
                var inOct4 = Pitch.ToKeyInOcturve4(key);
                if (knownKeysInOct4.Count == 0) {
                    knownKeysInOct4.Add(inOct4);
                } else {
                    while (inOct4 < knownKeysInOct4.Max()) {
                        inOct4 = Pitch.ToUpperOcturve(inOct4);
                    }
                    if (!knownKeysInOct4.Contains(inOct4)) {
                        knownKeysInOct4.Add(inOct4);
                    }
                }
            }

            if (knownKeysInOct4.Count == 0) {
                return new List<SuggestionResult>();
            }

            if (token.IsCancellationRequested) {
                return null;
            }

            // 単音の変化音度数を探す
            var tasks = new List<Task<List<SuggestionResult>>>();
            foreach (var setting in model.ChordSetting.All) {
                if (token.IsCancellationRequested) {
                    return null;
                }
                if (setting.Ratios.Count == 1) {
                    if (setting.IsFavorite || !model.Keyboard.IsFavoriteOnly) {
                        tasks.Add(Task.Run(() => {
                            List<SuggestionResult> suggestions = new List<SuggestionResult>();
                            // Each suggestion pairs the normalized key4, not the original cursor
                            // key, with a candidate. A setting's task yields nine suggestions per
                            // known key.
                            foreach (var key4 in knownKeysInOct4) {
                                var diff = Frequency.ToKey(Frequency.Of[key4] * setting.Ratios.First()) - key4;
                                for (int oct = 0; oct < 9; oct++) {
                                    int key = Pitch.ToAbsoluteKey(oct, Pitch.ToRelativeKey(key4) + diff);
                                    suggestions.Add(new SuggestionResult() {
                                        ChordName = setting.Name,
                                        IsFavorite = setting.IsFavorite,
                                        ConstituentKeys = { key4, key }
                                    });
                                }
                            }
                            return suggestions;
                        }));
                    }
                }
            }

            if (token.IsCancellationRequested) {
                return null;
            }

            await Task.WhenAll(tasks);
            if (token.IsCancellationRequested) {
                return null;
            }

            List<SuggestionResult> ret = new List<SuggestionResult>();
            foreach (var task in tasks) {
                ret.AddRange(task.Result);
            }

            if (token.IsCancellationRequested) {
                return null;
            }

            return ret;
        }

        /// <summary>
        /// For each key from 107 down to 0 that is not being played, looks for an unused suggestion
        /// that contains the key. The chord's relative keys must all be covered by the cursor notes
        /// plus that key. Such a key gets one highlight with the chord's name and colour. A chord
        /// is consumed by the first, highest key that completes it, so it marks at most one key.
        /// </summary>
        private static IList<Highlight> GetHighlights(IList<SuggestionResult> chords, AppModel model, CancellationTokenSource token) {
            var highlights = new List<Highlight>();

            // 用意したchordsの中から、各音を含んでいて鳴らされていない構成キーがないか調べる。
            var onCursorKeys = new List<int>();
            foreach (var note in ModelUtil.GetNotesOnCursor(model)) {
                // Keys are read back from the score at each note's part and tick rather than from
                // the returned note.
                onCursorKeys.Add(model.Editor.Score.Parts[note.Location.Part].Notes[note.Location.Tick].Key);
            }
            var checkChords = new HashSet<SuggestionResult>(chords);
            for (int key = 107; key >= 0; key--) {
                if (token.IsCancellationRequested) {
                    return null;
                }
                if (!onCursorKeys.Contains(key)) {
                    Rgb color = null;
                    string name = "";
                    foreach (var chord in checkChords.ToArray()) {
                        if (chord.ConstituentKeys.Contains(key)) {
                            // If a chord's relative keys are {a, b, c}, the cursor notes cover a
                            // and b, and the scanned key's relative key is c, the group empties
                            // and the chord qualifies.
                            var group = new HashSet<int>();
                            foreach (var k in chord.ConstituentKeys) {
                                group.Add(Pitch.ToRelativeKey(k));
                            }
                            foreach (var k in onCursorKeys) {
                                if (group.Contains(Pitch.ToRelativeKey(k))) {
                                    group.Remove(Pitch.ToRelativeKey(k));
                                }
                            }
                            if (group.Contains(Pitch.ToRelativeKey(key))) {
                                group.Remove(Pitch.ToRelativeKey(key));
                            }
                            if (group.Count == 0) {
                                // The chord is consumed even when its colour loses to one already
                                // chosen for this key.
                                checkChords.Remove(chord);
                                // お気に入りじゃない色は競合しても上書きするけど、お気に入りの色は競合してたら何もしない
                                if (color == null || ReferenceEquals(color, GlobalConst.SuggestionColor1)) {
                                    color = chord.IsFavorite ? GlobalConst.FavoriteColor : GlobalConst.SuggestionColor1;
                                    name = chord.ChordName;
                                }
                            }
                        }
                    }
                    if (color != null) {
                        int length = 0;
                        // Each branch computes an absolute end tick as GetNoteEndPosition plus 1
                        // over the parts that have a note at the cursor.
                        if (model.Keyboard.DisplayMode == DisplayMode.Intersect) {
                            // 交差音は一番効果が短い音にまで長さを制限する
                            length = int.MaxValue;
                            foreach (var part in model.Editor.Score.Parts) {
                                if (part.Notes[model.Editor.Cursor] != null) {
                                    length = Math.Min(length, ModelUtil.GetNoteEndPosition(part, model.Editor.Cursor) + 1);
                                }
                            }

                        } else if (model.Keyboard.DisplayMode == DisplayMode.Stacked) {
                            // 一番上にある（よりkeyの大きい）音にまで長さを制限する
                            Part highestPart = null;
                            var highestKey = -1;
                            foreach (var part in model.Editor.Score.Parts) {
                                if (part.Notes[model.Editor.Cursor] != null && part.Notes[model.Editor.Cursor].Key > highestKey) {
                                    highestPart = part;
                                    highestKey = part.Notes[model.Editor.Cursor].Key;
                                }
                            }
                            length = ModelUtil.GetNoteEndPosition(highestPart, model.Editor.Cursor) + 1;

                        } else if (model.Keyboard.DisplayMode == DisplayMode.Union) {
                            // 一番効果が長い音にまで長さを制限する
                            length = int.MinValue;
                            foreach (var part in model.Editor.Score.Parts) {
                                if (part.Notes[model.Editor.Cursor] != null) {
                                    length = Math.Max(length, ModelUtil.GetNoteEndPosition(part, model.Editor.Cursor) + 1);
                                }
                            }
                        }
                        // Converts the absolute end into a length from the cursor: a note ending
                        // at tick 15 with the cursor at 12 gives 16-12=4.
                        length = length - model.Editor.Cursor;
                        highlights.Add(new Highlight() {
                            Start = model.Editor.Cursor,
                            Length = length,
                            Key = key,
                            Color = color,
                            Name = name
                        });
                    }
                }
            }
            return highlights;
        }
    }
}
