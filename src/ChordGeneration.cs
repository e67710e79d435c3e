/*
 * Fills the empty bars of one melody or root part, bar by bar. A recurrent network loaded from a
 * model file predicts a melody-to-root frequency ratio for each empty bar, and that prediction is
 * then refined against the rest of the score. Both public entry points take the same path: they
 * read per-bar keys of the other voice and of the part being filled, run the network over 16-bar
 * windows, and then, for each generated bar, transpose a clone of the score by a sharp-minimizing
 * shift. They try up to 12 candidate keys there and keep the one with the lowest weighted
 * dissonance plus doubled parallel and hidden fifth or octave count. All state is read through
 * MainWindow.Model; the network sits in one static field loaded on first use.
 */
namespace NekoChord {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using KelpNet;
	using KelpNet.CPU;
	using System.Threading;
	using System.ComponentModel;

	public class ChordGeneration {

		/// <summary>
		/// Loaded into model by whichever generator runs first.
		/// </summary>
		private const string FileName = "model.wnn";

		/// <summary>
		/// Shared by both generators and kept after the first load; each prediction run calls
		/// ResetState first, so no recurrent state carries over from one bar's prediction to the
		/// next.
		/// </summary>
		private static FunctionStack<float> model;

		/// <summary>
		/// Returns one key per bar for referenceMelodyPart: the part's own first note where it has
		/// one, -1 where nothing could be produced, otherwise a generated key refined against the
		/// score. Returns an empty list as soon as cancellation is seen.
		/// </summary>
		public static IList<int> GenerateMelodyKeysPerBar(int referenceMelodyPart, CancellationTokenSource cancellationToken, Action<double> progressNotificationCallback = null) {

			var rootKeys = GetRootKeysPerBar();
			var referenceKeys = GetReferenceMelodyKeysPerBar(referenceMelodyPart);

			// Network output, one key per bar in the same bar order as rootKeys and referenceKeys.
			var melodyKeys = GenerateMelodyKeysPerBar(rootKeys, referenceKeys, cancellationToken);

			if (cancellationToken.IsCancellationRequested) {
				return new List<int>();
			}

			// Settings with every check forced on and no volume threshold, passed to the verifiers
			// so candidate scoring uses all checks regardless of the user's selection.
			var verificationSetting = MainWindow.Model.Clone();
			verificationSetting.VerificationSetting.CheckDissonance = true;
			verificationSetting.VerificationSetting.VerificationType = VerificationType.AllCombination;
			verificationSetting.VerificationSetting.CheckConsecutive8th = true;
			verificationSetting.VerificationSetting.CheckConsecutive5th = true;
			verificationSetting.VerificationSetting.CheckHidden8th = true;
			verificationSetting.VerificationSetting.CheckHidden5th = true;
			verificationSetting.VerificationSetting.IgnoreThresholdVolume = 0;

			// Working copy that collects each bar's chosen note, so later bars are checked against
			// notes already picked for earlier bars.
			var score = MainWindow.Model.Editor.Score.Clone();

			// Kept across iterations: a bar with no Beat entry at its start reuses the last Beat
			// seen.
			Beat bar = null;
			// Tick size of the bar before the current one, used to include that bar in the
			// parallel and hidden checks.
			int previousBarSize = -1;

			int position = 0;
			int barIndex = 0;

			while (position < MainWindow.Model.Editor.Score.Parts.First().Notes.Count()) {
				if (cancellationToken.IsCancellationRequested) {
					return new List<int>();
				}

				if (MainWindow.Model.Editor.Score.Beats.ContainsKey(position)) {
					bar = MainWindow.Model.Editor.Score.Beats[position];
				}

				// Bars with no target key, and bars that keep the reference part's own note, are
				// skipped. The bar size is still recorded so the next bar can look back over this one.
				if (melodyKeys[barIndex] == -1 || referenceKeys[barIndex] != -1) {
					previousBarSize = bar.ToBarSizeInTick();
					position += bar.ToBarSizeInTick();
					barIndex++;
					continue;
				}

				// Shift from 0 to 11 that gives the roots of this bar and the next seven the
				// fewest sharp keys; the candidates below are built in that shifted frame.
				var shiftDelta = GetShiftDeltaToKeyC(rootKeys, barIndex, 8);

				// A fresh clone each bar, so a shift is never applied on top of an earlier one,
				// while the choices already in score come along.
				var calculatedScore = score.Clone();

				// A shift that would push any note outside 0 to 107 stops refinement for this bar
				// and keeps the network's key.
				if (!TryTranspose(calculatedScore, shiftDelta)) {
					previousBarSize = bar.ToBarSizeInTick();
					position += bar.ToBarSizeInTick();
					barIndex++;
					continue;
				}


				var backets = new List<(int melodyKey, double error)>();

				var goalMelody = melodyKeys[barIndex] + shiftDelta;

				// Candidates run upward from the shifted goal through at most 12 semitones and
				// stop at 108; keys Pitch.IsSharp reports are skipped. Example: a goal of 100
				// allows only i = 0 to 7.
				for (int i = 0; i < 12; i++) {
					if (goalMelody + i >= 108) {
						break;
					}

					if (Pitch.IsSharp(goalMelody + i)) {
						continue;
					}

					// Raised by octaves until it is above every note in the bar; -1 means it would
					// pass the top key.
					var resultMelody = FindAddableMelodyPosition(goalMelody + i, calculatedScore, position, bar.ToBarSizeInTick());

					if (resultMelody < 0) {
						continue;
					}

					var note = new Note(resultMelody, MainWindow.Model.Editor.DefaultVolume, false);

					// Filling every tick of the bar overwrites the previous candidate, so each
					// candidate is judged alone in this bar.
					for (int j = 0; j < bar.ToBarSizeInTick(); j++) {
						calculatedScore.Parts[referenceMelodyPart].Notes[j + position] = note;
					}

					var targetUnits = GenerateVerificationUnits(calculatedScore, position, bar.ToBarSizeInTick());

					// Dissonance is scored over this bar's units only.
					var error = ExistsDissonance(targetUnits, verificationSetting, referenceMelodyPart, position, bar.ToBarSizeInTick(), cancellationToken);

					// The parallel and hidden checks also look back over the previous bar, so a
					// bad motion into this bar is caught.
					if (barIndex > 0) {
						// position - previousBarSize is the start of the previous bar.
						targetUnits = GenerateVerificationUnits(calculatedScore, position - previousBarSize, previousBarSize).Concat(targetUnits).ToList();
					}

					// They also look ahead over every tick from the end of this bar to the end of
					// the score; for the last bar, next equals the tick count and nothing is
					// added.
					if (position < MainWindow.Model.Editor.Score.Parts.First().Notes.Count() - 1) {
						int next = position + bar.ToBarSizeInTick();
						targetUnits = targetUnits.Concat(GenerateVerificationUnits(calculatedScore, next, MainWindow.Model.Editor.Score.Parts.First().Notes.Count - next)).ToList();
					}

					error += ExestsConsecutiveOrHiddenErrors(targetUnits, verificationSetting, referenceMelodyPart, position, cancellationToken);

					// Undo the shift, then place the key again above the notes of the unshifted
					// editor score in this bar; if that runs past the top key, the candidate is
					// dropped.
					var backed = resultMelody - shiftDelta;
					if (0 <= backed && backed < 108) {
						var backedResult = FindAddableMelodyPosition(backed, MainWindow.Model.Editor.Score, position, bar.ToBarSizeInTick());
						if (backedResult >= 0) {
							backets.Add((backedResult, error));
						}
					}
				}

				// Strict < keeps the candidate tried first among equal errors.
				var minError = double.MaxValue;
				foreach (var (melodyKey, error) in backets) {
					if (error < minError) {
						melodyKeys[barIndex] = melodyKey;
						minError = error;
					}
				}
				// Bars holding -1 were skipped above, so this always holds: the bar gets the best
				// candidate, or the network's key when no candidate survived.
				if (melodyKeys[barIndex] != -1) {
					var note = new Note(melodyKeys[barIndex], MainWindow.Model.Editor.DefaultVolume, false);
					for (int i = 0; i < bar.ToBarSizeInTick(); i++) {
						score.Parts[referenceMelodyPart].Notes[i + position] = note;
					}
				}

				previousBarSize = bar.ToBarSizeInTick();

				// Reported only for bars that reach refinement, as the bar's start tick plus one
				// over the total tick count.
				if (progressNotificationCallback != null) {
					progressNotificationCallback.Invoke((double)(position + 1) / MainWindow.Model.Editor.Score.Parts.First().Notes.Count);
				}

				position += bar.ToBarSizeInTick();
				barIndex++;
			}

			return melodyKeys;
		}

		/// <summary>
		/// 小節あたりの根音を絶対音階の数列で取得します。存在しない場合は負の数が入ります。
		/// </summary>
		private static IList<int> GetRootKeysPerBar() {

			var results = new List<int>();

			Beat bar = null;

			int position = 0;

			while (position < MainWindow.Model.Editor.Score.Parts.First().Notes.Count()) {

				if (MainWindow.Model.Editor.Score.Beats.ContainsKey(position)) {
					bar = MainWindow.Model.Editor.Score.Beats[position];
				}

				// Per root part, the key at the first tick in the bar that holds a selected note;
				// unselected notes are ignored.
				var bracket = new List<int>();

				foreach (var part in MainWindow.Model.Editor.Score.Parts) {
					for (int i = 0; i < bar.ToBarSizeInTick(); i++) {

						if (part.Type != PartType.Root) {
							continue;
						}

						if (part.Notes[i + position] == null) {
							continue;
						}

						if (!part.Notes[i + position].Selected) {
							continue;
						}

						bracket.Add(part.Notes[i + position].Key);
						break;
					}
				}

				if (bracket.Count == 0) {
					results.Add(-1);
				} else {
					// The lowest of those keys across parts. Example: if root parts give 43 and
					// 55, the bar's root is 43.
					results.Add(bracket.Min());
				}

				position += bar.ToBarSizeInTick();
			}

			return results;
		}

		/// <summary>
		/// 学習データとして、旋律パートごとに小節あたりの旋律と根音の周波数比を取得します。
		/// The ratio is the one the network is fed, melody over root. A bar that lacks either gives
		/// NaN.
		/// </summary>
		internal static IList<IList<double>> GetTrainData() {

			var parts = MainWindow.Model.Editor.Score.Parts;
			// One per-bar key list per root part, taken from each part's first note in the bar,
			// selected or not.
			var rootKeys = Enumerable.Range(0, parts.Count).Where(i => parts[i].Type == PartType.Root).Select(GetReferenceRootKeysPerBar).ToList();
			var result = new List<IList<double>>();

			for (int i = 0; i < parts.Count; i++) {
				if (parts[i].Type != PartType.Melody) {
					continue;
				}
				// The bar's root is the lowest of the root parts' first notes, as in GetRootKeysPerBar.
				result.Add(GetReferenceMelodyKeysPerBar(i).Select((melodyKey, bar) => {
					// DefaultIfEmpty(-1) gives -1 when no root part has a note in this bar, or
					// when there are no root parts at all.
					var rootKey = rootKeys.Select(keys => keys[bar]).Where(key => key >= 0).DefaultIfEmpty(-1).Min();
					return melodyKey >= 0 && rootKey >= 0 ? Frequency.Of[melodyKey] / Frequency.Of[rootKey] : double.NaN;
				}).ToList());
			}

			return result;
		}

		/// <summary>
		/// 小節あたりの参照旋律を絶対音階の数列で取得します。存在しない場合は負の数が入ります。
		/// </summary>
		private static IList<int> GetReferenceMelodyKeysPerBar(int referenceMelodyPart) {

			var result = new List<int>();

			var part = MainWindow.Model.Editor.Score.Parts[referenceMelodyPart];

			Beat bar = null;

			int position = 0;

			while (position < part.Notes.Count) {

				if (MainWindow.Model.Editor.Score.Beats.ContainsKey(position)) {
					bar = MainWindow.Model.Editor.Score.Beats[position];
				}

				// Unlike GetRootKeysPerBar, any note counts here, selected or not, and only this
				// one part is read.
				int barKey = -1;

				for (int i = 0; i < bar.ToBarSizeInTick(); i++) {
					if (part.Notes[i + position] != null) {
						barKey = part.Notes[i + position].Key;
						break;
					}
				}

				result.Add(barKey);

				position += bar.ToBarSizeInTick();
			}

			return result;
		}

		/// <summary>
		/// 根音リストと参照旋律リストをもとに旋律系列のリストを生成する。
		/// </summary>
		/// <returns>旋律系列(絶対音階、なしは-1)のリスト</returns>
		private static IList<int> GenerateMelodyKeysPerBar(IList<int> rootKeys, IList<int> referenceMelodyKeys, CancellationTokenSource cancellationToken) {

			// Placeholder ratio, the frequency of Pitch.ToAbsoluteKey(4, 4) over that of
			// Pitch.ToAbsoluteKey(4, 0); it is fed for bars whose ratio is unknown and is the
			// starting value of a prediction.
			float initialInput = (float)(Frequency.Of[Pitch.ToAbsoluteKey(4, 4)] / Frequency.Of[Pitch.ToAbsoluteKey(4, 0)]);
			var result = new List<int>();

			// Lazy load shared with the root generator.
			if (model == null) {
				model = new FunctionStack<float>(ModelIO<float>.Load(FileName));
			}

			var rnnInput = new List<float>();

			for (int i = 0; i < rootKeys.Count; i++) {

				if (cancellationToken.IsCancellationRequested) {
					return new List<int>();
				}

				// The input sequence restarts every 16 bars, so the prediction for bar 17 sees
				// only bars 16 and 17.
				if (i % 16 == 0) {
					rnnInput.Clear();
				}

				var rootKey = rootKeys[i];
				var rootTone = rootKey;
				var referenceMelodyKey = referenceMelodyKeys[i];

				// Known bars feed their real melody-over-root ratio; all others feed the
				// placeholder.
				if (rootKey != -1 && referenceMelodyKey != -1) {
					rnnInput.Add((float)(Frequency.Of[referenceMelodyKey] / Frequency.Of[rootTone]));
				} else {
					rnnInput.Add(initialInput);
				}

				// A key is generated only where there is a root but the part has no note.
				if (rootKey != -1 && referenceMelodyKey == -1) {
					// The whole window is replayed from a clean state; the output after the last
					// input, this bar's placeholder, is the predicted ratio.
					model.ResetState();
					float value = initialInput;
					foreach (var input in rnnInput) {
						value = model.Predict(new[] { (NdArray<float>)input })[0].Data[0];
					}

					// The target frequency is the root's frequency times the ratio; the nearest
					// key from 0 to 107 by absolute frequency difference is taken.
					var resultFreqency = Frequency.Of[rootTone] * value;
					var baseCandKey = -1;
					var baseCandError = double.MaxValue;
					for (int k = 0; k < 108; k++) {
						var freqError = Math.Abs(Frequency.Of[k] - resultFreqency);
						if (freqError < baseCandError) {
							baseCandError = freqError;
							baseCandKey = k;
						}
					}
					result.Add(baseCandKey);
					// The placeholder is replaced with the ratio actually chosen, so later bars in
					// this window are predicted from the generated melody.
					rnnInput[rnnInput.Count - 1] = baseCandKey != -1 ? (float)(Frequency.Of[baseCandKey] / Frequency.Of[rootTone]) : initialInput;
				} else if (referenceMelodyKey != -1) {
					result.Add(referenceMelodyKey);
				} else {
					result.Add(-1);
				}
			}

			return result;
		}

		/// <summary>
		/// Keyの調に同名で最も近い位置の音程を返します。
		/// </summary>
		private static int FindAddableMelodyPosition(int melody, Score score, int start, int length) {

			// Highest key in the bar across all parts; int.MinValue for an empty bar, which leaves
			// melody unchanged.
			var max = int.MinValue;

			foreach (var part in score.Parts) {
				for (int i = start; i < start + length; i++) {
					if (part.Notes[i] != null) {
						max = Math.Max(max, part.Notes[i].Key);
					}
				}
			}

			// Strictly above the top note, so a melody equal to max is raised too.
			while (melody <= max) {
				melody = Pitch.ToUpperOcturve(melody);
			}

			if (melody < 108) {
				return melody;
			} else {
				return -1;
			}
		}



		/// <summary>
		/// 小節あたりの根音を絶対音階の数列で取得します。存在しない場合は負の数が入ります。
		/// </summary>
		public static IList<int> GenerateRootKeysPerBar(int referenceRootPart, CancellationTokenSource cancellationToken, Action<double> progressNotificationCallback = null) {

			// Mirror of the melody generator: the melody voice (lowest selected melody note per
			// bar) drives the network, the root part is filled, and candidates go downward and
			// below the bar's notes.
			var melodyKeys = GetMelodyKeysPerBar();
			var referenceRootKeys = GetReferenceRootKeysPerBar(referenceRootPart);

			var rootKeys = GenerateRootKeysPerBar(melodyKeys, referenceRootKeys, cancellationToken);

			if (cancellationToken.IsCancellationRequested) {
				return new List<int>();
			}

			var verificationSetting = MainWindow.Model.Clone();
			verificationSetting.VerificationSetting.CheckDissonance = true;
			verificationSetting.VerificationSetting.VerificationType = VerificationType.AllCombination;
			verificationSetting.VerificationSetting.CheckConsecutive8th = true;
			verificationSetting.VerificationSetting.CheckConsecutive5th = true;
			verificationSetting.VerificationSetting.CheckHidden8th = true;
			verificationSetting.VerificationSetting.CheckHidden5th = true;
			verificationSetting.VerificationSetting.IgnoreThresholdVolume = 0;

			var score = MainWindow.Model.Editor.Score.Clone();

			Beat bar = null;
			int previousBarSize = -1;

			int position = 0;
			int barIndex = 0;

			while (position < MainWindow.Model.Editor.Score.Parts.First().Notes.Count()) {

				if (cancellationToken.IsCancellationRequested) {
					return new List<int>();
				}

				if (MainWindow.Model.Editor.Score.Beats.ContainsKey(position)) {
					bar = MainWindow.Model.Editor.Score.Beats[position];
				}

				if (rootKeys[barIndex] == -1 || referenceRootKeys[barIndex] != -1) {
					previousBarSize = bar.ToBarSizeInTick();
					position += bar.ToBarSizeInTick();
					barIndex++;
					continue;
				}

				// The shift is chosen from the melody keys of this bar and the next seven.
				var shiftDelta = GetShiftDeltaToKeyC(melodyKeys, barIndex, 8);

				var calculatedScore = score.Clone();

				if (!TryTranspose(calculatedScore, shiftDelta)) {
					previousBarSize = bar.ToBarSizeInTick();
					position += bar.ToBarSizeInTick();
					barIndex++;
					continue;
				}

				var backets = new List<(int rootKey, double error)>();

				int goalRoot = rootKeys[barIndex] + shiftDelta;

				// Candidates run downward from the goal through at most 12 semitones and stop
				// below 0. Example: a goal of 5 allows i = 0 to 5.
				for (int i = 0; i < 12; i++) {
					if (goalRoot - i < 0) {
						break;
					}

					if (Pitch.IsSharp(goalRoot - i)) {
						continue;
					}

					// Lowered by octaves until it is below every note in the bar; -1 means it
					// would fall below key 0.
					var resultRoot = FindAddableRootPosition(goalRoot - i, calculatedScore, position, bar.ToBarSizeInTick());

					if (resultRoot < 0) {
						continue;
					}

					Note note = new Note(resultRoot, MainWindow.Model.Editor.DefaultVolume, false);

					for (int j = 0; j < bar.ToBarSizeInTick(); j++) {
						calculatedScore.Parts[referenceRootPart].Notes[j + position] = note;
					}

					var targetUnits = GenerateVerificationUnits(calculatedScore, position, bar.ToBarSizeInTick());
					var error = ExistsDissonance(targetUnits, verificationSetting, referenceRootPart, position, bar.ToBarSizeInTick(), cancellationToken);

					if (barIndex > 0) {
						targetUnits = GenerateVerificationUnits(calculatedScore, position - previousBarSize, previousBarSize).Concat(targetUnits).ToList();
					}

					if (position < MainWindow.Model.Editor.Score.Parts.First().Notes.Count() - 1) {
						int next = position + bar.ToBarSizeInTick();
						targetUnits = targetUnits.Concat(GenerateVerificationUnits(calculatedScore, next, MainWindow.Model.Editor.Score.Parts.First().Notes.Count - next)).ToList();
					}

					error += ExestsConsecutiveOrHiddenErrors(targetUnits, verificationSetting, referenceRootPart, position, cancellationToken);

					var backed = resultRoot - shiftDelta;
					if (0 <= backed && backed < 108) {
						var backedResult = FindAddableRootPosition(backed, MainWindow.Model.Editor.Score, position, bar.ToBarSizeInTick());
						if (backedResult >= 0) {
							// The previous bar's entry is already final once that bar was refined;
							// for the first bar, -1 leaves the root as it is.
							var corrected = CorrectJumpingRoot(backedResult, barIndex > 0 ? rootKeys[barIndex - 1] : -1);
							backets.Add((corrected, error));
						}
					}
				}

				var minError = double.MaxValue;
				foreach (var (rootKey, error) in backets) {
					if (error < minError) {
						rootKeys[barIndex] = rootKey;
						minError = error;
					}
				}
				// Always true here, for the same reason as in the melody generator.
				if (rootKeys[barIndex] != -1) {
					var note = new Note(rootKeys[barIndex], MainWindow.Model.Editor.DefaultVolume, false);
					for (int i = 0; i < bar.ToBarSizeInTick(); i++) {
						score.Parts[referenceRootPart].Notes[i + position] = note;
					}
				}

				previousBarSize = bar.ToBarSizeInTick();

				if (progressNotificationCallback != null) {
					progressNotificationCallback.Invoke((double)(position + 1) / MainWindow.Model.Editor.Score.Parts.First().Notes.Count);
				}

				position += bar.ToBarSizeInTick();
				barIndex++;

			}

			return rootKeys;
		}

		/// <summary>
		/// 小節あたりの旋律を絶対音階の数列で取得します。存在しない場合は負の数が入ります。
		/// </summary>
		private static IList<int> GetMelodyKeysPerBar() {

			var results = new List<int>();

			Beat bar = null;

			int position = 0;

			while (position < MainWindow.Model.Editor.Score.Parts.First().Notes.Count) {

				if (MainWindow.Model.Editor.Score.Beats.ContainsKey(position)) {
					bar = MainWindow.Model.Editor.Score.Beats[position];
				}

				// Same walk as GetRootKeysPerBar but over melody parts: the bar's melody is the
				// lowest of the parts' first selected notes.
				var bracket = new List<int>();

				foreach (var part in MainWindow.Model.Editor.Score.Parts) {
					for (int i = 0; i < bar.ToBarSizeInTick(); i++) {

						if (part.Type != PartType.Melody) {
							continue;
						}

						if (part.Notes[i + position] == null) {
							continue;
						}

						if (!part.Notes[i + position].Selected) {
							continue;
						}

						bracket.Add(part.Notes[i + position].Key);
						break;
					}
				}

				if (bracket.Count == 0) {
					results.Add(-1);
				} else {
					results.Add(bracket.Min());
				}

				position += bar.ToBarSizeInTick();
			}

			return results;
		}

		/// <summary>
		/// 小節あたりの参照根音を絶対音階の数列で取得します。存在しない場合は負の数が入ります。
		/// </summary>
		private static IList<int> GetReferenceRootKeysPerBar(int referenceRootPart) {

			var result = new List<int>();

			var part = MainWindow.Model.Editor.Score.Parts[referenceRootPart];

			Beat bar = null;

			int position = 0;

			while (position < part.Notes.Count) {

				if (MainWindow.Model.Editor.Score.Beats.ContainsKey(position)) {
					bar = MainWindow.Model.Editor.Score.Beats[position];
				}

				// Any note counts, selected or not; GetTrainData also uses this list for its
				// roots.
				int barKey = -1;

				for (int i = 0; i < bar.ToBarSizeInTick(); i++) {
					if (part.Notes[i + position] != null) {
						barKey = part.Notes[i + position].Key;
						break;
					}
				}

				result.Add(barKey);

				position += bar.ToBarSizeInTick();
			}

			return result;
		}

		/// <summary>
		/// 参照根音リストを基に根音系列のリストを生成する。
		/// </summary>
		/// <returns>根音系列(絶対音階、なしは-1)のリスト</returns>
		private static IList<int> GenerateRootKeysPerBar(IList<int> melodyKeys, IList<int> referenceRootKeys, CancellationTokenSource cancellationToken) {

			float initialInput = (float)(Frequency.Of[Pitch.ToAbsoluteKey(4, 4)] / Frequency.Of[Pitch.ToAbsoluteKey(4, 0)]);
			var result = new List<int>();

			if (model == null) {
				model = new FunctionStack<float>(ModelIO<float>.Load(FileName));
			}

			var rnnInput = new List<float>();

			for (int i = 0; i < melodyKeys.Count; i++) {

				if (cancellationToken.IsCancellationRequested) {
					return new List<int>();
				}

				// Same 16-bar window as the melody generator.
				if (i % 16 == 0) {
					rnnInput.Clear();
				}

				var melodyKey = melodyKeys[i];
				var referenceRootKey = referenceRootKeys[i];

				if (melodyKey != -1 && referenceRootKey != -1) {
					rnnInput.Add((float)(Frequency.Of[melodyKey] / Frequency.Of[referenceRootKey]));
				} else {
					rnnInput.Add(initialInput);
				}

				// A key is generated only where the melody is known but the root part is empty.
				if (melodyKey != -1 && referenceRootKey == -1) {
					model.ResetState();
					float value = initialInput;
					foreach (var input in rnnInput) {
						value = model.Predict(new[] { (NdArray<float>)input })[0].Data[0];
					}

					// The network's output is melody over root, so the root frequency is the
					// melody's frequency divided by it; the nearest key follows.
					var rootFrequency = Frequency.Of[melodyKey] / value;
					var baseCandKey = -1;
					var baseCandError = double.MaxValue;
					for (int k = 0; k < 108; k++) {
						var error = Math.Abs(Frequency.Of[k] - rootFrequency);
						if (error < baseCandError) {
							baseCandError = error;
							baseCandKey = k;
						}
					}
					result.Add(baseCandKey);
					// The ratio is melody over root, the same direction as the input added above.
					rnnInput[rnnInput.Count - 1] = baseCandKey != -1 ? (float)(Frequency.Of[melodyKey] / Frequency.Of[baseCandKey]) : initialInput;
				} else if (referenceRootKey != -1) {
					result.Add(referenceRootKey);
				} else {
					result.Add(-1);
				}
			}

			return result;
		}

		/// <summary>
		/// Keyの調に同名で最も近い位置の音程を返します。
		/// </summary>
		private static int FindAddableRootPosition(int root, Score score, int start, int length) {
			// Lowest key in the bar across all parts; int.MaxValue for an empty bar, which leaves
			// root unchanged.
			var min = int.MaxValue;

			foreach (var part in score.Parts) {
				for (int i = start; i < start + length; i++) {
					if (part.Notes[i] != null) {
						min = Math.Min(min, part.Notes[i].Key);
					}
				}
			}

			// Strictly below, so a root equal to the lowest note is lowered too.
			while (root >= min) {
				root = Pitch.ToLowerOcturve(root);
			}

			if (root >= 0) {
				return root;
			} else {
				return -1;
			}
		}

		/// <summary>
		/// Tries each upward shift from 0 to 11 and counts keys in keys[start, start+length) that
		/// Pitch.IsSharp reports after shifting, ignoring -1 entries and indices past the end.
		/// Strict &lt; keeps the smallest shift among ties: counts 3, 0, 0 for shifts 0, 1, 2 give
		/// 1. With no usable keys every count is 0 and the result is 0.
		/// </summary>
		private static int GetShiftDeltaToKeyC(IList<int> keys, int start, int length) {
			var minSharpCount = int.MaxValue;
			var bestShift = 0;
			for (int j = 0; j < 12; j++) {
				var sharpCount = 0;
				for (int i = start; i < start + length; i++) {
					if (i < keys.Count && keys[i] != -1) {
						if (Pitch.IsSharp(keys[i] + j)) {
							sharpCount++;
						}
					}
				}
				if (sharpCount < minSharpCount) {
					minSharpCount = sharpCount;
					bestShift = j;
				}
			}
			return bestShift;
		}

		/// <summary>
		/// Shifts every note in place, jumping from each note's start tick to the tick after its
		/// end. Returns false on the first key outside 0 to 107, leaving the score partly shifted;
		/// both callers pass a clone they then discard.
		/// </summary>
		private static bool TryTranspose(Score score, int delta) {

			foreach (var part in score.Parts) {
				for (int tick = 0; tick < part.Notes.Count; tick = ModelUtil.GetNoteEndPosition(part, tick) + 1) {

					if (part.Notes[tick] == null) {
						continue;
					}

					ModelUtil.SetKey(part.Notes[tick].Key + delta, part, tick);

					if (part.Notes[tick].Key < 0 || 108 <= part.Notes[tick].Key) {
						return false;
					}
				}
			}

			return true;

		}

		/// <summary>
		/// Turns a tick window into vertical sonorities: one unit per tick, with one entry per part
		/// in part order and null where a part is silent. A unit equal to the one before it is
		/// dropped. Each note's tick is then moved to its note's start, which can lie before
		/// startPosition for a note begun earlier.
		/// </summary>
		private static IList<VerificationUnit> GenerateVerificationUnits(Score score, int startPosition, int length) {
			// 全パート分
			var partUnits = new List<IList<KeyAndLocation>>();
			for (int i = 0; i < score.Parts.Count; i++) {
				var part = score.Parts[i];
				var unitNotes = new List<KeyAndLocation>();
				for (int j = startPosition; j < startPosition + length; j++) {
					if (part.Notes[j] == null) {
						unitNotes.Add(null);
						continue;
					} else {
						unitNotes.Add(new KeyAndLocation { Key = part.Notes[j].Key, Location = new Location { Part = i, Tick = j } });
					}
				}
				partUnits.Add(unitNotes);
			}

			// リストの長さを揃える
			var maxLength = partUnits.Max(n => n.Count);
			for (int i = 0; i < partUnits.Count; i++) {
				while (partUnits[i].Count < maxLength) {
					partUnits[i].Add(null);
				}
			}

			// 音程組み合わせ
			var results = new List<VerificationUnit>();
			for (int i = 0; i < maxLength; i++) {
				var unit = new VerificationUnit();
				foreach (var partUnit in partUnits) {
					unit.Notes.Add(partUnit[i]);
				}

				// 連続する同一の組み合わせを除去
				if (!results.Any() || !results.Last().Equals(unit)) {
					results.Add(unit);
				}
			}

			// ノートの開始位置のTickに変換
			foreach (var unit in results) {
				foreach (var note in unit.Notes) {
					if (note != null) {
						note.Location.Tick = ModelUtil.GetNoteStartPosition(score.Parts[note.Location.Part], note.Location.Tick);
					}
				}
			}

			return results;
		}

		/// <summary>
		/// 参照パートを含む不協和を、小節の開始側は5、終了側は1となるよう
		/// 位置に応じて線形に重み付けして評価する
		/// </summary>
		private static double ExistsDissonance(IList<VerificationUnit> verificationUnits, AppModel setting, int referencePart, int startPosition, int length, CancellationTokenSource cancellationToken) {
			double judge = 0;
			// Dissonance is counted only when AdjustToHarmonic is on; otherwise every candidate
			// scores 0 here.
			if (MainWindow.Model.BasicSetting.AdjustToHarmonic) {
				var errors = new List<DissonanceError>();
				// Chord settings are grouped by ratio count, 1 to 5, as the verifier takes them.
				var single = new List<ChordSetting>();
				foreach (var chord in MainWindow.Model.ChordSetting.All) {
					if (chord.Ratios.Count == 1) {
						single.Add(chord);
					}
				}
				var doubleChords = new List<ChordSetting>();
				foreach (var chord in MainWindow.Model.ChordSetting.All) {
					if (chord.Ratios.Count == 2) {
						doubleChords.Add(chord);
					}
				}
				var threeChords = new List<ChordSetting>();
				foreach (var chord in MainWindow.Model.ChordSetting.All) {
					if (chord.Ratios.Count == 3) {
						threeChords.Add(chord);
					}
				}
				var fourChords = new List<ChordSetting>();
				foreach (var chord in MainWindow.Model.ChordSetting.All) {
					if (chord.Ratios.Count == 4) {
						fourChords.Add(chord);
					}
				}
				var fiveChords = new List<ChordSetting>();
				foreach (var chord in MainWindow.Model.ChordSetting.All) {
					if (chord.Ratios.Count == 5) {
						fiveChords.Add(chord);
					}
				}
				foreach (var verificationUnit in verificationUnits) {
					errors.AddRange(DissonanceVerification.VerifyDissonanceForAllCombinations(setting,
							verificationUnit, single, doubleChords, threeChords, fourChords,
							fiveChords, cancellationToken, MainWindow.Model.BasicSetting.FavoritePreferentially));
				}

				// Only errors that touch the reference part count, each weighted by the other
				// note's start tick. Example: with length 8, a note at start + 4 gives 3; a note
				// begun 2 ticks before the bar gives 6.
				foreach (var error in errors) {
					if (error.Note1.Part == referencePart) {
						judge += Weight(error.Note2.Tick, startPosition, length);
					} else if (error.Note2.Part == referencePart) {
						judge += Weight(error.Note1.Tick, startPosition, length);
					}
				}
			}
			return judge;
		}

		/// <summary>
		/// Linear, 5 at start and 1 at start + length. Example: length 16, position start + 12
		/// gives -4/16*12 + 5 = 2.
		/// </summary>
		private static double Weight(int position, int start, int length) {
			return -4d / length * (position - start) + 5;
		}

		/// <summary>
		/// Counts the parallel or hidden fifths and octaves in which the reference note starts at
		/// startPosition, at 2 points each. Returns 0 unless AvoidConsecutiveHidden is on.
		/// </summary>
		private static double ExestsConsecutiveOrHiddenErrors(IList<VerificationUnit> verificationUnits, AppModel setting, int referencePart, int startPosition, CancellationTokenSource cancellationToken) {

			int error = 0;

			if (MainWindow.Model.BasicSetting.AvoidConsecutiveHidden) {
				foreach (var e in DissonanceVerification.VerifyConsecutive8(setting, verificationUnits, cancellationToken)
					.Union(DissonanceVerification.VerifyConsecutive5(setting, verificationUnits, cancellationToken)
					.Union(DissonanceVerification.VerifyHidden8(setting, verificationUnits, cancellationToken)
					.Union(DissonanceVerification.VerifyHidden5(setting, verificationUnits, cancellationToken))))) {

					// Units carry note-start ticks, so the reference note counts when it begins at
					// the bar start.
					if ((e.Note1.Part == referencePart && e.Note1.Tick == startPosition) ||
						  (e.Note2.Part == referencePart && e.Note2.Tick == startPosition)) {
						error++;
					}
				}
			}

			// Each counted error adds 2 to the candidate's score.
			return error * 2.0;
		}

		/// <summary>
		/// Keeps a root within maxInterval of the previous bar's root by moving it whole octaves;
		/// with no previous root (-1) nothing changes. AllowOcturveJump widens the limit from 12 to
		/// 24. After the move, a result below 0 is raised back, and one at 108 or above is lowered
		/// back.
		/// </summary>
		private static int CorrectJumpingRoot(int root, int previousRoot) {
			if (previousRoot == -1) {
				previousRoot = root;
			}

			int maxInterval = MainWindow.Model.BasicSetting.AllowOcturveJump ? 24 : 12;

			if (root > previousRoot + maxInterval) {
				while (root > previousRoot + maxInterval) {
					root = Pitch.ToLowerOcturve(root);
				}
				while (root < 0) {
					root = Pitch.ToUpperOcturve(root);
				}
				return root;
			}

			if (root < previousRoot - maxInterval) {
				while (root < previousRoot - maxInterval) {
					root = Pitch.ToUpperOcturve(root);
				}
				while (root >= 108) {
					root = Pitch.ToLowerOcturve(root);
				}
				return root;
			}

			return root;
		}
	}
}
