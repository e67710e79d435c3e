/*
 * Checks a score for dissonant note pairs and for the Consecutive8, Consecutive5, Hidden8 and
 * Hidden5 patterns between neighbouring columns of notes, and returns the findings as
 * DissonanceError records that point at note starts. Execute first consults a static cache keyed
 * by the model's verification content. On a miss it flattens the score, on a thread-pool task,
 * into VerificationUnits, each a column of simultaneous notes with one entry per part. Each check
 * enabled in VerificationSetting then runs as its own task over that same unit list. Their errors
 * are merged, de-duplicated and cached before being returned. Most loops poll the cancellation
 * token: a cancelled run makes Execute return null and the helpers return empty lists.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
namespace NekoChord
{
    /// <summary>不協和音の検出方法</summary>
    public class DissonanceVerification
    {
        /// <summary>
        /// Returns null when the token is cancelled after unit generation or after the checks
        /// finish, so callers must treat null as a cancelled run and not as a score with no errors.
        /// When no check is enabled the task list is empty, WhenAll completes at once, and an empty
        /// list is cached and returned.
        /// </summary>
        public static async Task<IList<DissonanceError>> Execute(AppModel model, System.Threading.CancellationTokenSource token)
        {
            // A hit returns the stored list itself, so callers with content-equal models share one
            // list instance and no verification runs.
            if (chache.ContainsKey(model))
                return chache[model];

            // Unit generation runs on the thread pool; on cancellation it yields an empty list,
            // which the following check turns into null.
            var units = await Task.Run(() => GenerateVerificationUnits(model, token));
            if (token.IsCancellationRequested)
                return null;

            // Each enabled check gets its own task reading the same units list; none of the checks
            // modify it.
            var tasks = new List<Task<IList<DissonanceError>>>();
            if (model.VerificationSetting.CheckDissonance)
                tasks.Add(Task.Run(() => VerifyDissonance(model, units, token)));

            if (model.VerificationSetting.CheckConsecutive8th)
                tasks.Add(Task.Run(() => VerifyConsecutive8(model, units, token)));

            if (model.VerificationSetting.CheckConsecutive5th)
                tasks.Add(Task.Run(() => VerifyConsecutive5(model, units, token)));

            if (model.VerificationSetting.CheckHidden8th)
                tasks.Add(Task.Run(() => VerifyHidden8(model, units, token)));

            if (model.VerificationSetting.CheckHidden5th)
                tasks.Add(Task.Run(() => VerifyHidden5(model, units, token)));

            // Awaiting WhenAll rethrows if any check task faulted, so a failing check aborts the
            // whole call before anything is cached.
            await Task.WhenAll(tasks);

            // Task order follows the setting order above, so in this intermediate list dissonance
            // errors come before the interval checks.
            var errors = new List<DissonanceError>();
            foreach (var task in tasks)
                errors.AddRange(task.Result);

            // Errors that are equal under DissonanceError's own equality and hash collapse to one.
            // After ToList the order is whatever the HashSet enumerates, not the check order.
            var hashsetErrors = new HashSet<DissonanceError>();
            foreach (var e in errors)
            {
                if (!hashsetErrors.Contains(e))
                    hashsetErrors.Add(e);
            }

            errors = hashsetErrors.ToList();
            // Cancellation is checked again after merging, so a run cancelled mid-check, whose
            // tasks returned empty or partial lists, is neither returned nor cached.
            if (token.IsCancellationRequested)
                return null;

            // Eviction runs before insertion: with 33 entries one is removed and the new entry
            // brings the count back to 33, so with calls made one at a time the cache stays at 33
            // entries or fewer. The removed key is whichever the dictionary enumerates first.
            if (chache.Count > 32)
                chache.Remove(chache.Keys.First());

            // The key is the object from model.Clone(), not the caller's live model. ContainsKey
            // guards Add, which would throw on a key already present.
            var key = model.Clone();
            if (!chache.ContainsKey(key))
                chache.Add(key, errors);

            return errors;
        }

        /// <summary>
        /// Shared by every Execute call in the process; volatile applies only to the reference to
        /// the dictionary, not to its contents. Keys are compared with the Comparer below.
        /// </summary>
        private static volatile IDictionary<AppModel, IList<DissonanceError>> chache = new Dictionary<AppModel, IList<DissonanceError>>(new Comparer());
        /// <summary>
        /// A lookup finds an entry only when the probe's GetHashCode equals the stored key's and
        /// VerificationContentEquals also holds, so both must agree on what counts as the same
        /// verification content.
        /// </summary>
        private class Comparer : IEqualityComparer<AppModel>
        {
            public bool Equals(AppModel x, AppModel y)
            {
                return x.VerificationContentEquals(y);
            }

            public int GetHashCode(AppModel obj)
            {
                return obj.GetHashCode();
            }
        }

        /// <summary>不協和音の検出を行う単位</summary>
        private static IList<VerificationUnit> GenerateVerificationUnits(AppModel model, System.Threading.CancellationTokenSource token)
        {
            // 検出器の単位別ごとのリストに変換
            // [part][tick]
            var parts = new List<IList<KeyAndLocation>>();
            // The first pass builds one list per part with one entry per tick: null where the
            // part's Notes entry is null, otherwise the note's Key and Volume with its part index
            // and tick. Cancellation returns an empty unit list, not null.
            for (int i = 0; i < model.Editor.Score.Parts.Count; i++)
            {
                if (token.IsCancellationRequested)
                    return new List<VerificationUnit>();

                var notes = new List<KeyAndLocation>();
                for (int j = 0; j < model.Editor.Score.Parts[i].Notes.Count; j++)
                {
                    if (token.IsCancellationRequested)
                        return new List<VerificationUnit>();

                    if (model.Editor.Score.Parts[i].Notes[j] == null)
                        notes.Add(null);
                    else
                        notes.Add(new KeyAndLocation
                        {
                            Key = model.Editor.Score.Parts[i].Notes[j].Key,
                            Volume = model.Editor.Score.Parts[i].Notes[j].Volume,
                            Location = new Location { Part = i, Tick = j },
                        });
                }
                parts.Add(notes);
            }

            // Parts are padded with nulls to the longest part so every column index is valid in
            // every list. Enumerable.Max needs at least one part. With parts of lengths 4 and 2,
            // maxCount is 4 and the shorter part gets two nulls.
            var maxCount = parts.Max(n => n.Count);
            for (int i = 0; i < parts.Count; i++)
                while (parts[i].Count < maxCount) parts[i].Add(null);

            // The second pass transposes to columns: unit i holds each part's entry at tick i in
            // part order, so an index into Notes equals the part index.
            var result = new List<VerificationUnit>();
            for (int i = 0; i < maxCount; i++)
            {
                if (token.IsCancellationRequested)
                    return new List<VerificationUnit>();

                var unit = new VerificationUnit();
                foreach (var p in parts)
                    unit.Notes.Add(p[i]);

                // A column is kept only when VerificationUnit.Equals reports it different from the
                // last kept unit. A run of equal columns therefore becomes one unit that carries
                // the first column's entries, and neighbouring units mean the next change, not the
                // next tick.
                if (result.Count == 0 || !result.Last().Equals(unit))
                    result.Add(unit);
            }
            return result;
        }

        /// <summary>不協和音の検出を行う</summary>
        private static IList<DissonanceError> VerifyDissonance(AppModel model, IList<VerificationUnit> target, System.Threading.CancellationTokenSource token)
        {
            // 検査用コードの設定
            var chord2 = new List<ChordSetting>();
            // Settings are grouped by size. A chord of n notes is described by n - 1 ratios
            // between neighbouring sorted frequencies, so one ratio means two notes and five
            // ratios mean six notes. Settings with any other ratio count fall into no group and
            // never match.
            foreach (var o in model.ChordSetting.All)
                if (o.Ratios.Count == 1)
                    chord2.Add(o);

            var chord3 = new List<ChordSetting>();
            foreach (var o in model.ChordSetting.All)
                if (o.Ratios.Count == 2)
                    chord3.Add(o);

            var chord4 = new List<ChordSetting>();
            foreach (var o in model.ChordSetting.All)
                if (o.Ratios.Count == 3)
                    chord4.Add(o);

            var chord5 = new List<ChordSetting>();
            foreach (var o in model.ChordSetting.All)
                if (o.Ratios.Count == 4)
                    chord5.Add(o);

            var chord6 = new List<ChordSetting>();
            foreach (var o in model.ChordSetting.All)
                if (o.Ratios.Count == 5)
                    chord6.Add(o);


            var taskList = new List<Task<List<DissonanceError>>>();
            // The units are split into eight contiguous slices of length units each, one task per
            // slice. The length is rounded up, so the slices cover every unit.
            int length = (target.Count + 7) / 8;
            // Zero units give length 0, which is forced to 1; each slice loop then stops at
            // target.Count and all eight tasks return empty lists. With 20 units, length is 3 and
            // the slices start at 0, 3, … 21. The seventh slice covers units 18 and 19, and the
            // eighth covers none.
            if (length == 0) length = 1;

            var start = 0;
            for (int i = 0; i < 8; i++)
            {
                // The start is copied for each iteration because the lambda runs later, after
                // start has moved on; capturing start directly would let a task read a later
                // value.
                var argStart = start;
                taskList.Add(Task.Run(() =>
                {
                    var result = new List<DissonanceError>();
                    for (int j = argStart; j < argStart + length && j < target.Count; j++)
                    {
                        if (token.IsCancellationRequested)
                            return new List<DissonanceError>();

                        // Each unit is checked on its own, and the per-unit results keep the
                        // slice's unit order.
                        result.AddRange(VerifyDissonance(model, target[j], chord2, chord3, chord4, chord5, chord6, token));
                    }
                    return result;
                }));
                start += length;
            }

            // The calling thread spins on IsCompleted until every slice task has finished instead
            // of awaiting, so task.Result below reads only completed tasks. A faulted slice makes
            // Result throw an AggregateException.
            var tasks = Task.WhenAll(taskList);
            do
            { }
            while (!tasks.IsCompleted);

            // Slices are concatenated in slice order, so the errors come out in unit order.
            var results = new List<DissonanceError>();
            foreach (var task in taskList)
                results.AddRange(task.Result);

            return results;
        }

        /// <summary>不協和音の検出を行う</summary>
        private static IList<DissonanceError> VerifyDissonance(AppModel model, VerificationUnit target, IList<ChordSetting> chord2, IList<ChordSetting> chord3, IList<ChordSetting> chord4, IList<ChordSetting> chord5, IList<ChordSetting> chord6, System.Threading.CancellationTokenSource token)
        {
            // Any type other than AllCombination uses the stacked check. The stacked check only consults the
            // two-note settings.
            switch (model.VerificationSetting.VerificationType)
            {
                case VerificationType.AllCombination:
                    return VerifyDissonanceForAllCombinations(model, target, chord2, chord3, chord4, chord5, chord6, token);
                default:
                    return VerifyDissonanceForStackedChord(model, target, chord2, token);
            }
        }

        /// <summary>指定した音を組み合わせて不協和音のチェックをする</summary>
        internal static IList<DissonanceError> VerifyDissonanceForAllCombinations(AppModel model, VerificationUnit target, IList<ChordSetting> chord2, IList<ChordSetting> chord3, IList<ChordSetting> chord4, IList<ChordSetting> chord5, IList<ChordSetting> chord6, System.Threading.CancellationTokenSource token, bool isDissonanceOtherThanFavorite = false)
        {
            var errors = new List<DissonanceError>();
            // notes is a lazy query over the unit's non-null entries and is evaluated again by
            // each Where below.
            var notes = target.Notes.Where(n => n != null);

            // Each two-element combination from Combination(2) is a pair to clear; it is reported
            // only if no step below marks it checked.
            foreach (var combi in notes.Combination(2).Select(x => x.ToArray()))
            {
                if (token.IsCancellationRequested)
                    return new List<DissonanceError>();

                var isChecked = false;

                // 考慮外の音量を調べる
                foreach (var n in combi)
                {
                    // A pair with either note below IgnoreThresholdVolume counts as cleared and is
                    // never reported.
                    if (n.Volume < model.VerificationSetting.IgnoreThresholdVolume)
                    {
                        isChecked = true;
                        break;
                    }
                }

                if (!isChecked)
                {
                    var keys2 = new List<int> { combi[0].Key, combi[1].Key };
                    // A pair that fits a two-note setting is cleared; otherwise the search tries
                    // to explain the pair as part of a larger chord.
                    if (CanBeHarmonicChord(keys2[0], keys2[1], chord2, isDissonanceOtherThanFavorite, token))
                    {
                        isChecked = true;
                    }
                    else
                    {
                        // The search is depth-first. Each candidate third note, whose raw key
                        // differs from both chosen keys, is tested, and on failure the search goes
                        // down to a fourth, fifth and sixth note before it moves to the next
                        // third. A note that differs in raw key but folds to the same octave-4 key
                        // may still be added; GetActualKeys then drops it.
                        foreach (var n3 in notes.Where(n => !keys2.Contains(n.Key)))
                        {
                            if (token.IsCancellationRequested)
                                return new List<DissonanceError>();

                            // keys3 is a copy of keys2 with the new key added, so trying another
                            // third leaves keys2 unchanged.
                            var keys3 = new List<int>(keys2) { n3.Key };
                            if (CanBeHarmonicChord(keys3[0], keys3[1], keys3[2], chord2, chord3, isDissonanceOtherThanFavorite, token))
                            {
                                isChecked = true;
                                break;
                            }

                            foreach (var n4 in notes.Where(n => !keys3.Contains(n.Key)))
                            {
                                if (token.IsCancellationRequested)
                                    return new List<DissonanceError>();

                                var keys4 = new List<int>(keys3) { n4.Key };
                                if (CanBeHarmonicChord(keys4[0], keys4[1], keys4[2], keys4[3], chord2, chord3, chord4, isDissonanceOtherThanFavorite, token))
                                {
                                    isChecked = true;
                                    break;
                                }

                                foreach (var n5 in notes.Where(n => !keys4.Contains(n.Key)))
                                {
                                    if (token.IsCancellationRequested)
                                        return new List<DissonanceError>();

                                    var keys5 = new List<int>(keys4) { n5.Key };
                                    if (CanBeHarmonicChord(keys5[0], keys5[1], keys5[2], keys5[3], keys5[4], chord2, chord3, chord4, chord5, isDissonanceOtherThanFavorite, token))
                                    {
                                        isChecked = true;
                                        break;
                                    }

                                    foreach (var n6 in notes.Where(n => !keys5.Contains(n.Key)))
                                    {
                                        if (token.IsCancellationRequested)
                                            return new List<DissonanceError>();

                                        var keys6 = new List<int>(keys5) { n6.Key };
                                        if (CanBeHarmonicChord(keys6[0], keys6[1], keys6[2], keys6[3], keys6[4], keys6[5], chord2, chord3, chord4, chord5, chord6, isDissonanceOtherThanFavorite, token))
                                        {
                                            isChecked = true;
                                            break;
                                        }
                                    }
                                    // These breaks unwind each enclosing loop once any extension
                                    // succeeds, so no more candidates are tried for this pair.
                                    if (isChecked)
                                        break;
                                }
                                if (isChecked)
                                    break;
                            }
                            if (isChecked)
                                break;
                        }
                    }
                }

                // The message names both keys through Pitch.ToName with the And and
                // IsNotConsonance resource strings; both positions are moved to the start of their
                // notes.
                if (!isChecked)
                {
                    // 不協和音
                    errors.Add(new DissonanceError
                    {
                        Note1 = ToNoteStartPosition(combi[0].Location, model),
                        Note2 = ToNoteStartPosition(combi[1].Location, model),
                        Message = Pitch.ToName(combi[0].Key) + Properties.Resources.And + Pitch.ToName(combi[1].Key) + Properties.Resources.IsNotConsonance,
                    });
                }
            }

            return errors;
        }

        /// <summary>音符の位置を当該音内の先頭に移動させる</summary>
        private static Location ToNoteStartPosition(Location location, AppModel model)
        {
            // Only the tick changes. ModelUtil.GetNoteStartPosition resolves it within the note's
            // own part, so an error found at a later tick of a held note points at where that note
            // begins.
            return new Location
            {
                Part = location.Part,
                Tick = ModelUtil.GetNoteStartPosition(model.Editor.Score.Parts[location.Part], location.Tick),
            };
        }

        /// <summary>和音として有効な音列かどうかを調べる</summary>
        private static bool CanBeHarmonicChord(int key1, int key2, IList<ChordSetting> chords2, bool isDissonanceOtherThanFavorite, System.Threading.CancellationTokenSource token)
        {
            // Both keys are folded with Pitch.ToKeyInOcturve4 before lookup and then sorted
            // ascending, so frequencies[0] is the lower one and the argument order does not
            // matter.
            var frequencies = new List<double>();
            frequencies.Add(Frequency.Of[Pitch.ToKeyInOcturve4(key1)]);
            frequencies.Add(Frequency.Of[Pitch.ToKeyInOcturve4(key2)]);
            frequencies.Sort();

            // Equal folded frequencies, such as two keys that fold to the same key, count as
            // consonant without consulting any setting.
            if (frequencies.All(f => f == frequencies.First()))
                return true;

            foreach (var chord in chords2)
            {
                if (token.IsCancellationRequested)
                    return false;

                // A setting whose ratio is above 1 is matched as high over low, and any other
                // setting as low over high. With folded frequencies of 200 and 300, a setting of
                // 1.5 matches through 300/200, and a setting stored as about 0.667 matches through
                // 200/300, each as judged by Frequency.IsSameRatio.
                if (chord.Ratios[0] > 1)
                {
                    if (!Frequency.IsSameRatio(frequencies[1] / frequencies[0], chord.Ratios[0]))
                        continue;

                    // The condition reduces to !isDissonanceOtherThanFavorite || chord.IsFavorite.
                    // With the flag off any matching setting clears the pair; with it on, only
                    // settings marked IsFavorite do.
                    if (isDissonanceOtherThanFavorite && chord.IsFavorite || !isDissonanceOtherThanFavorite)
                        return true;
                }
                else
                {
                    if (Frequency.IsSameRatio(frequencies[0] / frequencies[1], chord.Ratios[0]))
                        if (isDissonanceOtherThanFavorite && chord.IsFavorite || !isDissonanceOtherThanFavorite)
                            return true;
                }
            }
            // No matching setting, including an empty chords2, means the pair is dissonant.
            return false;
        }

        /// <summary>和音として有効な音列かどうかを調べる</summary>
        private static bool CanBeHarmonicChord(int key1, int key2, int key3, IList<ChordSetting> chords2, IList<ChordSetting> chords3, bool isDissonanceOtherThanFavorite, System.Threading.CancellationTokenSource token)
        {
            // Keys are folded and de-duplicated first. If only two distinct folded keys remain,
            // the two-note rules apply, so a three-note set with two keys that fold together is
            // judged as an interval.
            var keys = GetActualKeys(key1, key2, key3);
            if (keys.Count == 2)
                return CanBeHarmonicChord(keys[0], keys[1], chords2, isDissonanceOtherThanFavorite, token);

            var frequencies = new List<double>();
            frequencies.Add(Frequency.Of[keys[0]]);
            frequencies.Add(Frequency.Of[keys[1]]);
            frequencies.Add(Frequency.Of[keys[2]]);
            frequencies.Sort();

            if (frequencies.All(f => f == frequencies.First()))
                return true;

            // A three-note setting must match both neighbour ratios of the sorted frequencies in
            // order: Ratios[0] against middle over lowest, and Ratios[1] against highest over
            // middle. Unlike the two-note case, no form below 1 is tried.
            foreach (var chord in chords3)
            {
                if (token.IsCancellationRequested)
                    return false;

                if (Frequency.IsSameRatio(frequencies[1] / frequencies[0], chord.Ratios[0])
                    && Frequency.IsSameRatio(frequencies[2] / frequencies[1], chord.Ratios[1]))
                    if (isDissonanceOtherThanFavorite && chord.IsFavorite || !isDissonanceOtherThanFavorite)
                        return true;
            }
            return false;
        }

        /// <summary>オクターブを合わせたうえでそれらの音に変換する</summary>
        private static IList<int> GetActualKeys(params int[] keys)
        {
            // The order of first appearance is kept, and a later key that folds to a value already
            // present is dropped. If key1 and key3 fold to the same value, three inputs give two
            // entries.
            var list = new List<int>();
            foreach (var key in keys)
            {
                var k4 = Pitch.ToKeyInOcturve4(key);
                if (!list.Contains(k4))
                    list.Add(k4);
            }
            return list;
        }

        /// <summary>和音として有効な音列かどうかを調べる</summary>
        private static bool CanBeHarmonicChord(int key1, int key2, int key3, int key4, IList<ChordSetting> chords2, IList<ChordSetting> chords3, IList<ChordSetting> chords4, bool isDissonanceOtherThanFavorite, System.Threading.CancellationTokenSource token)
        {
            // The overload chosen follows the number of distinct folded keys, so each set is
            // checked against the setting group for its real size.
            var keys = GetActualKeys(key1, key2, key3, key4);
            if (keys.Count == 2)
                return CanBeHarmonicChord(keys[0], keys[1], chords2, isDissonanceOtherThanFavorite, token);
            if (keys.Count == 3)
                return CanBeHarmonicChord(keys[0], keys[1], keys[2], chords2, chords3, isDissonanceOtherThanFavorite, token);

            var frequencies = new List<double>();
            frequencies.Add(Frequency.Of[keys[0]]);
            frequencies.Add(Frequency.Of[keys[1]]);
            frequencies.Add(Frequency.Of[keys[2]]);
            frequencies.Add(Frequency.Of[keys[3]]);
            frequencies.Sort();

            if (frequencies.All(f => f == frequencies.First()))
                return true;

            // All three neighbour ratios of the four sorted frequencies must match a single
            // setting, in order.
            foreach (var chord in chords4)
            {
                if (token.IsCancellationRequested)
                    return false;

                if (Frequency.IsSameRatio(frequencies[1] / frequencies[0], chord.Ratios[0])
                    && Frequency.IsSameRatio(frequencies[2] / frequencies[1], chord.Ratios[1])
                    && Frequency.IsSameRatio(frequencies[3] / frequencies[2], chord.Ratios[2]))
                    if (isDissonanceOtherThanFavorite && chord.IsFavorite || !isDissonanceOtherThanFavorite)
                        return true;
            }

            return false;
        }

        /// <summary>和音として有効な音列かどうかを調べる</summary>
        private static bool CanBeHarmonicChord(int key1, int key2, int key3, int key4, int key5, IList<ChordSetting> chords2, IList<ChordSetting> chords3, IList<ChordSetting> chords4, IList<ChordSetting> chords5, bool isDissonanceOtherThanFavorite, System.Threading.CancellationTokenSource token)
        {
            var keys = GetActualKeys(key1, key2, key3, key4, key5);
            if (keys.Count == 2)
                return CanBeHarmonicChord(keys[0], keys[1], chords2, isDissonanceOtherThanFavorite, token);
            if (keys.Count == 3)
                return CanBeHarmonicChord(keys[0], keys[1], keys[2], chords2, chords3, isDissonanceOtherThanFavorite, token);
            if (keys.Count == 4)
                return CanBeHarmonicChord(keys[0], keys[1], keys[2], keys[3], chords2, chords3, chords4, isDissonanceOtherThanFavorite, token);

            var frequencies = new List<double>();
            frequencies.Add(Frequency.Of[keys[0]]);
            frequencies.Add(Frequency.Of[keys[1]]);
            frequencies.Add(Frequency.Of[keys[2]]);
            frequencies.Add(Frequency.Of[keys[3]]);
            frequencies.Add(Frequency.Of[keys[4]]);
            frequencies.Sort();

            // This overload and the six-key one have no all-equal shortcut. With five distinct
            // folded keys, the four neighbour ratios must match one setting's four ratios in
            // order.
            foreach (var chord in chords5)
            {
                if (token.IsCancellationRequested)
                    return false;

                if (Frequency.IsSameRatio(frequencies[1] / frequencies[0], chord.Ratios[0])
                    && Frequency.IsSameRatio(frequencies[2] / frequencies[1], chord.Ratios[1])
                    && Frequency.IsSameRatio(frequencies[3] / frequencies[2], chord.Ratios[2])
                    && Frequency.IsSameRatio(frequencies[4] / frequencies[3], chord.Ratios[3]))
                    if (isDissonanceOtherThanFavorite && chord.IsFavorite || !isDissonanceOtherThanFavorite)
                        return true;
            }
            return false;
        }

        /// <summary>
        /// Handles six keys, the largest set the combination search builds; smaller distinct folded
        /// sets are passed to the smaller overloads, as in the other overloads.
        /// </summary>
        private static bool CanBeHarmonicChord(int key1, int key2, int key3, int key4, int key5, int key6, IList<ChordSetting> chords2, IList<ChordSetting> chords3, IList<ChordSetting> chords4, IList<ChordSetting> chords5, IList<ChordSetting> chords6, bool isDissonanceOtherThanFavorite, System.Threading.CancellationTokenSource token)
        {
            var keys = GetActualKeys(key1, key2, key3, key4, key5, key6);
            if (keys.Count == 2)
                return CanBeHarmonicChord(keys[0], keys[1], chords2, isDissonanceOtherThanFavorite, token);
            if (keys.Count == 3)
                return CanBeHarmonicChord(keys[0], keys[1], keys[2], chords2, chords3, isDissonanceOtherThanFavorite, token);
            if (keys.Count == 4)
                return CanBeHarmonicChord(keys[0], keys[1], keys[2], keys[3], chords2, chords3, chords4, isDissonanceOtherThanFavorite, token);
            if (keys.Count == 5)
                return CanBeHarmonicChord(keys[0], keys[1], keys[2], keys[3], keys[4], chords2, chords3, chords4, chords5, isDissonanceOtherThanFavorite, token);

            // Reaching this point means all six keys stay distinct after folding. Folding the
            // original keys again therefore gives the same set as keys, and Sort removes any
            // dependence on their order.
            var frequencies = new List<double>();
            frequencies.Add(Frequency.Of[Pitch.ToKeyInOcturve4(key1)]);
            frequencies.Add(Frequency.Of[Pitch.ToKeyInOcturve4(key2)]);
            frequencies.Add(Frequency.Of[Pitch.ToKeyInOcturve4(key3)]);
            frequencies.Add(Frequency.Of[Pitch.ToKeyInOcturve4(key4)]);
            frequencies.Add(Frequency.Of[Pitch.ToKeyInOcturve4(key5)]);
            frequencies.Add(Frequency.Of[Pitch.ToKeyInOcturve4(key6)]);
            frequencies.Sort();

            foreach (var chord in chords6)
            {
                if (token.IsCancellationRequested)
                    return false;

                if (Frequency.IsSameRatio(frequencies[1] / frequencies[0], chord.Ratios[0])
                    && Frequency.IsSameRatio(frequencies[2] / frequencies[1], chord.Ratios[1])
                    && Frequency.IsSameRatio(frequencies[3] / frequencies[2], chord.Ratios[2])
                    && Frequency.IsSameRatio(frequencies[4] / frequencies[3], chord.Ratios[3])
                    && Frequency.IsSameRatio(frequencies[5] / frequencies[4], chord.Ratios[4]))
                    if (isDissonanceOtherThanFavorite && chord.IsFavorite || !isDissonanceOtherThanFavorite)
                        return true;
            }

            return false;
        }

        /// <summary>スタック方式で指定した音を組み合わせて不協和音のチェックをする</summary>
        private static IList<DissonanceError> VerifyDissonanceForStackedChord(AppModel model, VerificationUnit target, IList<ChordSetting> setting2, System.Threading.CancellationTokenSource token)
        {
            var errors = new List<DissonanceError>();
            // Non-null notes are sorted by raw key and only adjacent pairs are tested, so n notes
            // give n - 1 tests and fewer than two notes give none.
            var notes = target.Notes.Where(n => n != null).OrderBy(n => n.Key).ToArray();
            for (int i = 0; i < notes.Length - 1; i++)
            {
                if (token.IsCancellationRequested)
                    return new List<DissonanceError>();

                // A pair with either note under IgnoreThresholdVolume is skipped and never
                // reported.
                if (notes[i].Volume < model.VerificationSetting.IgnoreThresholdVolume
                    || notes[i + 1].Volume < model.VerificationSetting.IgnoreThresholdVolume)
                    continue;

                // Both keys are folded. When the upper note folds to the same value as the lower
                // note or below it, that value is passed through Pitch.ToUpperOcturve before the
                // ratio f2 / f1 is taken.
                var key1 = Pitch.ToKeyInOcturve4(notes[i].Key);
                var key2 = Pitch.ToKeyInOcturve4(notes[i + 1].Key);
                if (key2 <= key1)
                    key2 = Pitch.ToUpperOcturve(key2);

                var f1 = Frequency.Of[key1];
                var f2 = Frequency.Of[key2];

                var isHarmonic = false;
                // Only Ratios[0] of the two-note settings is compared, against f2 / f1, and
                // IsFavorite is not consulted here.
                foreach (var chord in setting2)
                {
                    if (Frequency.IsSameRatio(f2 / f1, chord.Ratios[0]))
                    {
                        isHarmonic = true;
                        break;
                    }
                }

                // The IsNotStackedChordOf format receives the upper note's name first, then the
                // lower note's.
                if (!isHarmonic)
                    errors.Add(new DissonanceError
                    {
                        Note1 = ToNoteStartPosition(notes[i].Location, model),
                        Note2 = ToNoteStartPosition(notes[i + 1].Location, model),
                        Message = string.Format(Properties.Resources.IsNotStackedChordOf, Pitch.ToName(notes[i + 1].Key), Pitch.ToName(notes[i].Key)),
                    });
            }
            return errors;
        }

        /// <summary>同じ音程の連続を調べる</summary>
        internal static IList<DissonanceError> VerifyConsecutive8(AppModel model, IList<VerificationUnit> target, System.Threading.CancellationTokenSource token)
        {
            // Each pair of neighbouring units, i and i + 1, is one transition; fewer than two
            // units means no iterations.
            var errors = new List<DissonanceError>();
            for (int i = 0; i < target.Count - 1; i++)
            {
                if (token.IsCancellationRequested)
                    return new List<DissonanceError>();

                foreach (var n1 in target[i].Notes.Where(n => n != null).Combination(2).Select(x => x.ToArray()))
                {
                    if (token.IsCancellationRequested)
                        return new List<DissonanceError>();

                    // A pair is skipped when its raw keys are identical, when either note is
                    // quiet, or when either part has IgnoreVerification set.
                    if (n1[0].Key == n1[1].Key)
                        continue;

                    if (n1[0].Volume < model.VerificationSetting.IgnoreThresholdVolume
                        || n1[1].Volume < model.VerificationSetting.IgnoreThresholdVolume)
                        continue;

                    if (model.Editor.Score.Parts[n1[0].Location.Part].IgnoreVerification
                        || model.Editor.Score.Parts[n1[1].Location.Part].IgnoreVerification)
                        continue;

                    // Only pairs whose raw keys differ but fold to the same octave-4 key go on.
                    var k1 = Pitch.ToKeyInOcturve4(n1[0].Key);
                    var k2 = Pitch.ToKeyInOcturve4(n1[1].Key);
                    if (k1 != k2)
                        continue;

                    // If either raw key of the pair sounds anywhere in the next unit, this pair is
                    // not checked against that unit.
                    if (IsSuspending(n1[0].Key, target[i + 1]) || IsSuspending(n1[1].Key, target[i + 1]))
                        continue;

                    foreach (var n2 in target[i + 1].Notes.Where(n => n != null).Combination(2).Select(x => x.ToArray()))
                    {
                        if (token.IsCancellationRequested)
                            return new List<DissonanceError>();

                        if (n2[0].Key == n2[1].Key)
                            continue;

                        if (n2[0].Volume < model.VerificationSetting.IgnoreThresholdVolume
                            || n2[1].Volume < model.VerificationSetting.IgnoreThresholdVolume)
                            continue;

                        if (model.Editor.Score.Parts[n2[0].Location.Part].IgnoreVerification
                            || model.Editor.Score.Parts[n2[1].Location.Part].IgnoreVerification)
                            continue;


                        var k3 = Pitch.ToKeyInOcturve4(n2[0].Key);
                        var k4 = Pitch.ToKeyInOcturve4(n2[1].Key);
                        // The next pair must also fold to a single key and must come from the same
                        // two parts, in either order. Then both pairs get an error, one with the
                        // message toward the next unit and one with the message toward the
                        // previous unit.
                        if (k3 == k4
                            && ((n1[0].Location.Part == n2[0].Location.Part
                                && n1[1].Location.Part == n2[1].Location.Part
                                ) || (n1[0].Location.Part == n2[1].Location.Part
                                    && n1[1].Location.Part == n2[0].Location.Part)))
                        {
                            errors.Add(new DissonanceError
                            {
                                Note1 = ToNoteStartPosition(n1[0].Location, model),
                                Note2 = ToNoteStartPosition(n1[1].Location, model),
                                Message = Properties.Resources.Continuous8WithNext,
                            });

                            errors.Add(new DissonanceError
                            {
                                Note1 = ToNoteStartPosition(n2[0].Location, model),
                                Note2 = ToNoteStartPosition(n2[1].Location, model),
                                Message = Properties.Resources.Continuous8WithPrevious,
                            });
                        }
                    }
                }
            }
            return errors;
        }

        /// <summary>
        /// Looks for an exact raw-key match anywhere in the unit, without regard to part, volume or
        /// the IgnoreVerification flag.
        /// </summary>
        private static bool IsSuspending(int key, VerificationUnit column)
        {
            foreach (var e in column.Notes)
                if (e != null && e.Key == key)
                    return true;

            return false;
        }

        /// <summary>5度の連続を調べる</summary>
        internal static IList<DissonanceError> VerifyConsecutive5(AppModel model, IList<VerificationUnit> target, System.Threading.CancellationTokenSource token)
        {
            var errors = new List<DissonanceError>();
            // ratio is the frequency ratio between Pitch.ToAbsoluteKey(4, 7) and
            // Pitch.ToAbsoluteKey(4, 0). It is the interval this check looks for and is computed
            // once per call.
            var ratio = Frequency.Of[Pitch.ToAbsoluteKey(4, 7)] / Frequency.Of[Pitch.ToAbsoluteKey(4, 0)];
            for (int i = 0; i < target.Count - 1; i++)
            {
                if (token.IsCancellationRequested)
                    return new List<DissonanceError>();

                foreach (var n1 in target[i].Notes.Where(n => n != null).Combination(2).Select(x => x.ToArray()))
                {
                    if (token.IsCancellationRequested)
                        return new List<DissonanceError>();

                    if (n1[0].Volume < model.VerificationSetting.IgnoreThresholdVolume
                        || n1[1].Volume < model.VerificationSetting.IgnoreThresholdVolume)
                        continue;

                    if (model.Editor.Score.Parts[n1[0].Location.Part].IgnoreVerification
                        || model.Editor.Score.Parts[n1[1].Location.Part].IgnoreVerification)
                        continue;

                    // Low and high are chosen by raw key and then folded. If the folded high lies
                    // below the folded low, it goes through Pitch.ToUpperOcturve before f2 / f1 is
                    // taken. A pair that folds to equal keys gives a ratio of 1.
                    var lowKey1 = Math.Min(n1[0].Key, n1[1].Key);
                    var highKey1 = Math.Max(n1[0].Key, n1[1].Key);
                    var lowKeyInOcturve4 = Pitch.ToKeyInOcturve4(lowKey1);
                    var highKeyInOcturve4 = Pitch.ToKeyInOcturve4(highKey1);
                    if (highKeyInOcturve4 < lowKeyInOcturve4)
                        highKeyInOcturve4 = Pitch.ToUpperOcturve(highKeyInOcturve4);

                    var f1 = Frequency.Of[lowKeyInOcturve4];
                    var f2 = Frequency.Of[highKeyInOcturve4];

                    // Only pairs at that ratio continue. Unlike VerifyConsecutive8, equal raw keys
                    // are not filtered out separately here.
                    if (!Frequency.IsSameRatio(f2 / f1, ratio))
                        continue;

                    // As in VerifyConsecutive8, if either key sounds again in the next unit, the
                    // pair is skipped.
                    if (IsSuspending(lowKey1, target[i + 1]) || IsSuspending(highKey1, target[i + 1]))
                        continue;

                    foreach (var n2 in target[i + 1].Notes.Where(n => n != null).Combination(2).Select(x => x.ToArray()))
                    {
                        if (token.IsCancellationRequested)
                            return new List<DissonanceError>();

                        if (n2[0].Volume < model.VerificationSetting.IgnoreThresholdVolume
                            || n2[1].Volume < model.VerificationSetting.IgnoreThresholdVolume)
                            continue;

                        if (model.Editor.Score.Parts[n2[0].Location.Part].IgnoreVerification
                            || model.Editor.Score.Parts[n2[1].Location.Part].IgnoreVerification)
                            continue;

                        var lowKey2 = Math.Min(n2[0].Key, n2[1].Key);
                        var highKey2 = Math.Max(n2[0].Key, n2[1].Key);
                        var lowKey2InOcturve4 = Pitch.ToKeyInOcturve4(lowKey2);
                        var highKey2InOcturve4 = Pitch.ToKeyInOcturve4(highKey2);
                        if (highKey2InOcturve4 < lowKey2InOcturve4)
                            highKey2InOcturve4 = Pitch.ToUpperOcturve(highKey2InOcturve4);

                        var f3 = Frequency.Of[lowKey2InOcturve4];
                        var f4 = Frequency.Of[highKey2InOcturve4];

                        // A match needs the same ratio and the same two parts, in either order. It
                        // adds two errors, one with the message toward the next unit and one with
                        // the message toward the previous unit.
                        if (Frequency.IsSameRatio(f4 / f3, ratio)
                            && ((n1[0].Location.Part == n2[0].Location.Part
                                && n1[1].Location.Part == n2[1].Location.Part
                                ) || (n1[0].Location.Part == n2[1].Location.Part
                                    && n1[1].Location.Part == n2[0].Location.Part)))
                        {
                            errors.Add(new DissonanceError
                            {
                                Note1 = ToNoteStartPosition(n1[0].Location, model),
                                Note2 = ToNoteStartPosition(n1[1].Location, model),
                                Message = Properties.Resources.Continuous5WithNext,
                            });

                            errors.Add(new DissonanceError
                            {
                                Note1 = ToNoteStartPosition(n2[0].Location, model),
                                Note2 = ToNoteStartPosition(n2[1].Location, model),
                                Message = Properties.Resources.Continuous5WithPrevious,
                            });
                        }
                    }
                }
            }
            return errors;
        }
        /// <summary>
        /// For each transition, looks for the two outer voices moving the same way, with a soprano
        /// leap, into keys that fold to the same value, and reports two errors for each hit.
        /// </summary>
        internal static IList<DissonanceError> VerifyHidden8(AppModel model, IList<VerificationUnit> target, System.Threading.CancellationTokenSource token)
        {
            var errors = new List<DissonanceError>();
            // ratio3rd is the frequency ratio between Pitch.ToAbsoluteKey(4, 3) and
            // Pitch.ToAbsoluteKey(4, 0); IsJumping uses it as the threshold for a leap.
            var ratio3rd = Frequency.Of[Pitch.ToAbsoluteKey(4, 3)] / Frequency.Of[Pitch.ToAbsoluteKey(4, 0)];

            for (int i = 0; i < target.Count - 1; i++)
            {
                if (token.IsCancellationRequested)
                    return new List<DissonanceError>();

                // Only the outer voices are compared: the notes with the highest and lowest keys
                // in each unit of the transition.
                var soprano1 = GetSoprano(target[i]);
                var bass1 = GetBass(target[i]);
                var soprano2 = GetSoprano(target[i + 1]);
                var bass2 = GetBass(target[i + 1]);

                // All four notes must exist, be loud enough and lie in parts without
                // IgnoreVerification. Within each unit the outer voices must differ in key, the
                // soprano must leap, and soprano and bass must both strictly rise or both strictly
                // fall. Since each unit holds one entry per part and the keys differ, soprano and
                // bass come from different parts.
                if (soprano1 != null && bass1 != null && soprano2 != null && bass2 != null
                    && soprano1.Volume >= model.VerificationSetting.IgnoreThresholdVolume
                    && bass1.Volume >= model.VerificationSetting.IgnoreThresholdVolume
                    && soprano2.Volume >= model.VerificationSetting.IgnoreThresholdVolume
                    && bass2.Volume >= model.VerificationSetting.IgnoreThresholdVolume
                    && !model.Editor.Score.Parts[soprano1.Location.Part].IgnoreVerification
                    && !model.Editor.Score.Parts[bass1.Location.Part].IgnoreVerification
                    && !model.Editor.Score.Parts[soprano2.Location.Part].IgnoreVerification
                    && !model.Editor.Score.Parts[bass2.Location.Part].IgnoreVerification
                    && soprano1.Key != bass1.Key
                    && soprano2.Key != bass2.Key
                    && IsJumping(soprano1, soprano2, ratio3rd)
                    && ((IsRising(soprano1, soprano2) && IsRising(bass1, bass2)) || (IsDowning(soprano1, soprano2) && IsDowning(bass1, bass2))))
                {
                    // Only the arrival is measured: the transition is flagged when the folded
                    // soprano and bass keys of the second unit are equal.
                    var k1 = Pitch.ToKeyInOcturve4(soprano2.Key);
                    var k2 = Pitch.ToKeyInOcturve4(bass2.Key);
                    if (k1 == k2)
                    {
                        errors.Add(new DissonanceError
                        {
                            Note1 = ToNoteStartPosition(soprano1.Location, model),
                            Note2 = ToNoteStartPosition(bass1.Location, model),
                            Message = Properties.Resources.Hidden8WithNext,
                        });

                        errors.Add(new DissonanceError
                        {
                            Note1 = ToNoteStartPosition(soprano2.Location, model),
                            Note2 = ToNoteStartPosition(bass2.Location, model),
                            Message = Properties.Resources.Hidden8WithPrevious,
                        });
                    }
                }
            }

            return errors;
        }


        /// <summary>
        /// Returns the first non-null note, in part order, whose key equals the unit's maximum, or
        /// null for a unit with no notes.
        /// </summary>
        private static KeyAndLocation GetSoprano(VerificationUnit source)
        {
            var notes = source.Notes.Where(n => n != null);
            if (notes.Any())
                return notes.First(n => n.Key == notes.Max(m => m.Key));
            else
                return null;
        }
        /// <summary>
        /// Works like GetSoprano but with the minimum key, so ties also go to the lowest part
        /// index.
        /// </summary>
        private static KeyAndLocation GetBass(VerificationUnit source)
        {
            var notes = source.Notes.Where(n => n != null);
            if (notes.Any())
                return notes.First(n => n.Key == notes.Min(m => m.Key));
            else
                return null;
        }
        /// <summary>
        /// Uses raw keys, not folded ones, and tests the ratio in both directions against ratio3rd
        /// minus a margin of 0.02. If ratio3rd were 1.2, a move whose frequency ratio in either
        /// direction exceeds 1.18 counts as a leap.
        /// </summary>
        private static bool IsJumping(KeyAndLocation prevoous, KeyAndLocation next, double ratio3rd)
        {
            return (Frequency.Of[next.Key] / Frequency.Of[prevoous.Key] > ratio3rd - 0.02
                    || Frequency.Of[prevoous.Key] / Frequency.Of[next.Key] > ratio3rd - 0.02);
        }
        /// <summary>
        /// The comparison is strict, so a repeated key is neither rising nor falling, and a voice
        /// that stays put never meets the same-direction condition.
        /// </summary>
        private static bool IsRising(KeyAndLocation previous, KeyAndLocation next)
        {
            return next.Key > previous.Key;
        }
        private static bool IsDowning(KeyAndLocation previous, KeyAndLocation next)
        {
            return next.Key < previous.Key;
        }

        /// <summary>
        /// Applies the same outer-voice conditions as VerifyHidden8, but measures the arrival
        /// interval against ratio5th, the ratio between Pitch.ToAbsoluteKey(4, 7) and
        /// Pitch.ToAbsoluteKey(4, 0).
        /// </summary>
        internal static IList<DissonanceError> VerifyHidden5(AppModel model, IList<VerificationUnit> target, System.Threading.CancellationTokenSource token)
        {
            var errors = new List<DissonanceError>();
            var ratio5th = Frequency.Of[Pitch.ToAbsoluteKey(4, 7)] / Frequency.Of[Pitch.ToAbsoluteKey(4, 0)];
            var ratio3rd = Frequency.Of[Pitch.ToAbsoluteKey(4, 3)] / Frequency.Of[Pitch.ToAbsoluteKey(4, 0)];

            for (int i = 0; i < target.Count - 1; i++)
            {
                var soprano1 = GetSoprano(target[i]);
                var bass1 = GetBass(target[i]);
                var soprano2 = GetSoprano(target[i + 1]);
                var bass2 = GetBass(target[i + 1]);

                if (soprano1 != null && bass1 != null && soprano2 != null && bass2 != null
                    && soprano1.Volume >= model.VerificationSetting.IgnoreThresholdVolume
                    && bass1.Volume >= model.VerificationSetting.IgnoreThresholdVolume
                    && soprano2.Volume >= model.VerificationSetting.IgnoreThresholdVolume
                    && bass2.Volume >= model.VerificationSetting.IgnoreThresholdVolume
                    && !model.Editor.Score.Parts[soprano1.Location.Part].IgnoreVerification
                    && !model.Editor.Score.Parts[bass1.Location.Part].IgnoreVerification
                    && !model.Editor.Score.Parts[soprano2.Location.Part].IgnoreVerification
                    && !model.Editor.Score.Parts[bass2.Location.Part].IgnoreVerification
                    && soprano1.Key != bass1.Key
                    && soprano2.Key != bass2.Key
                    && IsJumping(soprano1, soprano2, ratio3rd)
                    && ((IsRising(soprano1, soprano2) && IsRising(bass1, bass2)) || (IsDowning(soprano1, soprano2) && IsDowning(bass1, bass2))))
                {
                    // The folded soprano is raised an octave when it lies below the folded bass, so
                    // f1/f2 is at least 1.
                    var sopranoKeyInOcturve4 = Pitch.ToKeyInOcturve4(soprano2.Key);
                    var bassKeyInOcturve4 = Pitch.ToKeyInOcturve4(bass2.Key);
                    if (sopranoKeyInOcturve4 < bassKeyInOcturve4)
                        sopranoKeyInOcturve4 = Pitch.ToUpperOcturve(sopranoKeyInOcturve4);

                    var f1 = Frequency.Of[sopranoKeyInOcturve4];
                    var f2 = Frequency.Of[bassKeyInOcturve4];

                    // The continue skips only this transition; later transitions are still
                    // checked.
                    if (!Frequency.IsSameRatio(f1 / f2, ratio5th))
                        continue;

                    // Errors are added in pairs: the approaching outer voices first, then the
                    // arriving ones.
                    errors.Add(new DissonanceError
                    {
                        Note1 = ToNoteStartPosition(soprano1.Location, model),
                        Note2 = ToNoteStartPosition(bass1.Location, model),
                        Message = Properties.Resources.Hidden5WithNext,
                    });

                    errors.Add(new DissonanceError
                    {
                        Note1 = ToNoteStartPosition(soprano2.Location, model),
                        Note2 = ToNoteStartPosition(bass2.Location, model),
                        Message = Properties.Resources.Hidden5WithPrevious,
                    });
                }
            }
            return errors;
        }
    }
}
