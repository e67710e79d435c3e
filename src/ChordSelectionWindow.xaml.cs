using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace NekoChord
{
	/// <summary>
	/// ChordSelectionWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class ChordSelectionWindow : Window
	{
		public bool SuccessfullyClosed = false;
		public List<int> ConstituentKeys;
		private string instrument;

		/// <summary>
		/// Lists every chord setting built on the bound key: with lowerBoundKey the chord's lowest
		/// key is that key, with upperBoundKey its highest. The unused bound is -1.
		/// </summary>
		public ChordSelectionWindow(List<KeyAndColor> keysAndColors, int lowerBoundKey, int upperBoundKey, string instrument)
		{
			InitializeComponent();
			Title = Properties.Resources.ChordSelectionWindowTitle;
			this.instrument = instrument;

			ShowKeys(panelKeys, keysAndColors);

			var boundKey = lowerBoundKey >= 0 ? lowerBoundKey : upperBoundKey;
			foreach (var setting in MainWindow.Model.ChordSetting.All)
			{
				var keys = BuildKeys(boundKey, setting);
				var shift = boundKey - (lowerBoundKey >= 0 ? keys.Min() : keys.Max());
				keys = keys.Select(k => k + shift).ToList();
				// Chords that leave the key range are not offered.
				if (keys.All(k => 0 <= k && k < Frequency.Of.Length))
					list.Items.Add(new TextBlock { Text = setting.Name + " : " + ToKeyNames(keys), Tag = keys });
			}
			if (list.Items.Count > 0)
				list.SelectedIndex = 0;

			// Close() raises Closed before returning, so OKClicked must set true after Close().
			Closed += (s, e) => SuccessfullyClosed = false;
		}

		/// <summary>
		/// Chains the ratios upward from rootKey as ChordSuggestion does: each key is rounded from
		/// the previous unrounded frequency times the ratio. The chord is built in octave 4 and then
		/// moved to rootKey, so keys are never clamped to the key range; callers must check it.
		/// </summary>
		internal static List<int> BuildKeys(int rootKey, ChordSetting setting)
		{
			var rootKey4 = Pitch.ToKeyInOcturve4(rootKey);
			var keys = new List<int> { rootKey4 };
			var prev = Frequency.Of[rootKey4];
			foreach (var ratio in setting.Ratios)
			{
				var freq = prev * ratio;
				keys.Add(Frequency.ToKey(freq));
				prev = freq;
			}
			return keys.Select(k => k + rootKey - rootKey4).ToList();
		}

		/// <summary>
		/// Plays the keys together for a whole note at tempo 120, one part per key.
		/// </summary>
		internal static async Task PlayKeys(IList<int> keys, string instrument)
		{
			try
			{
				var parts = new List<Part>();
				foreach (var key in keys)
				{
					var note = new Note(key, MainWindow.Model.Editor.DefaultVolume, false);
					var part = new Part { Instrument = instrument };
					for (int i = 0; i < (int)NoteType.Whole; i++)
						part.Notes.Add(note);
					parts.Add(part);
				}
				await Sound.PlayChord(parts, 0, new Dictionary<int, int> { { 0, 120 } });
			}
			catch (Exception ex)
			{
				MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
			}
		}

		/// <summary>キー名とオクターブを並べた表示名 (例: C4 E4 G4)</summary>
		internal static string ToKeyNames(IEnumerable<int> keys)
		{
			return string.Join(" ", keys.Select(k => Pitch.ToName(k) + Pitch.ToOcturve(k)));
		}

		/// <summary>鳴っているキーを低い順に、パートの色で表示する</summary>
		internal static void ShowKeys(Panel panel, IEnumerable<KeyAndColor> keysAndColors)
		{
			foreach (var keyAndColor in keysAndColors.OrderBy(x => x.Key))
				panel.Children.Add(new TextBlock { Margin = new Thickness(0, 0, 5, 0), Text = ToKeyNames(new[] { keyAndColor.Key }), Foreground = GradationBrush.From(keyAndColor.Color) });
		}

		private async void TestPlayClicked(object sender, RoutedEventArgs e)
		{
			if (list.SelectedItem is TextBlock item)
				await PlayKeys((List<int>)item.Tag, instrument);
		}

		private void OKClicked(object sender, RoutedEventArgs e)
		{
			if (!(list.SelectedItem is TextBlock item))
				return;

			ConstituentKeys = new List<int>((List<int>)item.Tag);

			Close();

			SuccessfullyClosed = true;
		}

		private void CancelClicked(object sender, RoutedEventArgs e)
		{
			Close();

			SuccessfullyClosed = false;
		}
	}
}
