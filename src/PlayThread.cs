using MathNet.Numerics.LinearAlgebra;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace NekoChord
{
	/// <summary>
	/// One background thread polls stagingModel; Play hands over a model and waits until the thread
	/// takes it.
	/// </summary>
	class PlayThread
	{
		public static bool IsPlaying { get; private set; }
		public static short[] Wave { get; private set; } = null;
		public static int WavePosition { get; private set; }
		public static int Cursor { get; private set; }

		public static double TotalTimeSeconds { get; private set; } // read only
		public static double CurrentTimeSeconds { get; private set; } // read only

		private static volatile AppModel stagingModel = null;
		private static volatile bool stopRequired = false;
		private static volatile bool alive = true;

		public static void Init()
		{
			new Thread(() =>
			{
				while (alive)
				{
					try
					{
						if (stagingModel != null)
						{
							var model = stagingModel;
							stagingModel = null;

							RemoveTailRests(model);
							var seconds = CalculateTickAndTimeRelation(model);

							TotalTimeSeconds = seconds.Any() ? seconds.Last() : 0;
							CurrentTimeSeconds = 0;

							LoadWaveToPlay(model, seconds);

							IsPlaying = true;
							var startedTime = DateTime.Now;

							// The wave holds 22050 samples per second, e.g. 44100 samples last 2
							// s.
							double totalSeconds = Wave.Length / 22050.0;
							// The wave starts at the editor cursor, so elapsed time plus this
							// offset gives score time.
							double ingoredTimeSecond = seconds[model.Editor.Cursor];
							while (!stopRequired && DateTime.Now < startedTime.AddSeconds(totalSeconds))
							{
								// First tick starting at or after the current score time; -1 past
								// the end ends playback.
								int predictNextCursor = seconds.FindIndex(s => s >= (DateTime.Now - startedTime).TotalSeconds + ingoredTimeSecond);

								if (predictNextCursor >= model.Editor.Score.Parts.First().Notes.Count || predictNextCursor < 0)
								{
									break;
								}

								if (predictNextCursor != Cursor)
								{
									Cursor = predictNextCursor;
									if (Cursor < seconds.Count)
									{
										CurrentTimeSeconds = seconds[Cursor];
									}
								}

								// Cursor update should not have dependency with wave position update.
								// Else there is a edge case that cursor does not updated while playing the last note,
								// because wave reaches last position shortly before the cursor is updated.

								int predictNextWavePosition = (int)(((DateTime.Now - startedTime).TotalSeconds / totalSeconds) * Wave.Length);
								if (predictNextWavePosition >= Wave.Length)
								{
									break;
								}

								WavePosition = predictNextWavePosition;

								Thread.Sleep(2);
							}

							// A Stop that came while the wave was being prepared also stops the sound
							// started after it.
							if (stopRequired)
							{
								Sound.Stop();
							}
							IsPlaying = false;
						}

						// Idle poll interval; Play may wait up to this long for pickup.
						Thread.Sleep(100);
					}
					catch (Exception ex)
					{
						// The loop survives the exception and keeps serving later Play calls.
						MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
					}
				}
			}).Start();
		}


		/// <summary>
		/// All parts end up the same length, since tick count is read from the first part. Rests up
		/// to the cursor stay, so playback can start there.
		/// </summary>
		private static void RemoveTailRests(AppModel model)
		{
			foreach (var part in model.Editor.Score.Parts)
			{
				while (part.Notes.Count > model.Editor.Cursor + 1 && part.Notes.Last() == null)
				{
					part.Notes.RemoveAt(part.Notes.Count - 1);
				}
			}
			ModelUtil.CeilingPartsLengthToLongest(model);
		}

		private static List<double> CalculateTickAndTimeRelation(AppModel model)
		{
			var seconds = new List<double>();

			double sumSeconds = 0;
			int bpm = -1;
			// One entry per tick; bpm carries over from the latest Tempos entry at or before i. At
			// 120 bpm a tick is 1/192 s.
			for (int i = 0; i < model.Editor.Score.Parts.First().Notes.Count; i++)
			{
				if (model.Editor.Score.Tempos.ContainsKey(i))
				{
					bpm = model.Editor.Score.Tempos[i];
				}

				double halfNoteSeconds = 120.0 / bpm;
				double additionSeconds = (1.0 / 192.0) * halfNoteSeconds;
				seconds.Add(sumSeconds);
				sumSeconds += additionSeconds;
			}

			// A single 0 keeps seconds.Last() and seconds[0] valid for an empty score.
			if (seconds.Count == 0)
			{
				seconds.Add(0);
			}

			return seconds;
		}

		private static void LoadWaveToPlay(AppModel model, IList<double> seconds)
		{
			var task = Sound.PrepareScoreSoundSource(model.Editor.Score, model.ToneSetting.OvertoneRatios, model.ToneSetting.DecayRatios);
			while (!task.IsCompleted)
			{ }

			// Cursor time as a sample count, e.g. 2.5 s skips 55125 samples.
			double skippedSamples = seconds[model.Editor.Cursor] * 22050;
			Wave = task.Result.Skip((int)skippedSamples).ToArray();  // play only after cursor

			var voiceTask = Sound.Play(Wave, playAsync: true); // smooth playing
			while (!voiceTask.IsCompleted)
			{ }
		}


		public static async Task Play()
		{
			if (IsPlaying)
			{
				await Stop();
			}

			Wave = null;
			WavePosition = 0;
			Cursor = MainWindow.Model.Editor.Cursor;

			stopRequired = false;
			stagingModel = MainWindow.Model.Clone();

			while (stagingModel != null)
			{
				await Task.Delay(1);
			}
		}

		/// <summary>
		/// The flag stays set, so a playback still being prepared stops as soon as it starts; Play
		/// clears it before handing over the next model.
		/// </summary>
		public static async Task Stop()
		{
			Sound.Stop();
			stopRequired = true;
			while (IsPlaying)
			{
				await Task.Delay(1);
			}
		}

		/// <summary>
		/// Stops any current playback; the thread ends at its next poll.
		/// </summary>
		public static void Dispose()
		{
			stopRequired = true;
			alive = false;
		}
	}
}
