/*
 * Offers every chord whose root has the requested function in C major, lets the user play one and
 * hands back its keys. The constructor fills the list with TextBlocks whose Tag holds each chord's
 * key list, and the play and OK handlers read that Tag back. The caller shows the window modally,
 * then reads SuccessfullyClosed and, if it is true, RemainedKeys.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace NekoChord
{
	/// <summary>
	/// FunctionSearchWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class FunctionSearchWindow : Window
	{
		/// <summary>
		/// True only after OK with a chord selected; the Closed handler resets it, so any other way
		/// of closing leaves it false.
		/// </summary>
		public bool SuccessfullyClosed = false;
		/// <summary>
		/// Null until OK; then a copy of all the chosen chord's keys, with none left out.
		/// </summary>
		public IList<int> RemainedKeys;
		private string instrument;

		/// <summary>
		/// Lists every chord rooted in octave 4 on a pitch class whose function in C major is
		/// the given function.
		/// </summary>
		public FunctionSearchWindow(ChordFunction function, string instrument)
		{
			InitializeComponent();
			Title = Properties.Resources.FunctionSearchWindowTitle;
			textKey.Text = Properties.Resources.KeyMustBeC;
			this.instrument = instrument;

			// All 12 pitch classes are tested, so a function may yield several roots.
			for (int relativeKey = 0; relativeKey < 12; relativeKey++)
			{
				if (ChordFunctionDetection.RootToFunction(relativeKey) != function)
					continue;
				var root = Pitch.ToAbsoluteKey(4, relativeKey);
				foreach (var setting in MainWindow.Model.ChordSetting.All)
				{
					var keys = ChordSelectionWindow.BuildKeys(root, setting);
					// BuildKeys does not clamp, so chords that run past Frequency.Of are skipped.
					if (keys.All(k => 0 <= k && k < Frequency.Of.Length))
						list.Items.Add(new TextBlock { Text = Pitch.ToChordRootName(root) + " " + setting.Name + " : " + ChordSelectionWindow.ToKeyNames(keys), Tag = keys });
				}
			}
			// With no match the list stays empty and OK does nothing.
			if (list.Items.Count > 0)
				list.SelectedIndex = 0;

			// Close() raises Closed before returning, so OKClicked must set true after Close().
			Closed += (s, e) => SuccessfullyClosed = false;
		}

		private async void TestPlayClicked(object sender, RoutedEventArgs e)
		{
			if (list.SelectedItem is TextBlock item)
				await ChordSelectionWindow.PlayKeys((List<int>)item.Tag, instrument);
		}

		private void OKClicked(object sender, RoutedEventArgs e)
		{
			if (!(list.SelectedItem is TextBlock item))
				return;

			// A copy, so the caller can change the list without touching the Tag.
			RemainedKeys = new List<int>((List<int>)item.Tag);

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
