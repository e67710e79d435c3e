using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace NekoChord
{
	/// <summary>
	/// ChordSearchWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class ChordSearchWindow : Window
	{
		public bool SuccessfullyClosed = false;
		public IList<int> RemainedKeys;
		private string instrument;
		private List<int> soundingRelativeKeys;

		/// <summary>
		/// Lists every chord, rooted from 11 keys below the lowest sounding key up to it, whose
		/// keys hold the pitch class of every sounding key.
		/// </summary>
		public ChordSearchWindow(List<KeyAndColor> keysAndColors, string instrument)
		{
			InitializeComponent();
			Title = Properties.Resources.ChordSearchWindowTitle;
			this.instrument = instrument;

			ChordSelectionWindow.ShowKeys(panelKeys, keysAndColors);

			soundingRelativeKeys = keysAndColors.Select(x => Pitch.ToRelativeKey(x.Key)).Distinct().ToList();
			if (keysAndColors.Count > 0)
			{
				var lowestKey = keysAndColors.Min(x => x.Key);
				for (var root = lowestKey - 11; root <= lowestKey; root++)
				{
					if (root < 0)
						continue;
					foreach (var setting in MainWindow.Model.ChordSetting.All)
					{
						var keys = ChordSelectionWindow.BuildKeys(root, setting);
						if (keys.All(k => 0 <= k && k < Frequency.Of.Length)
							&& soundingRelativeKeys.All(r => keys.Any(k => Pitch.ToRelativeKey(k) == r)))
							list.Items.Add(new TextBlock { Text = Pitch.ToChordRootName(root) + " " + setting.Name + " : " + ChordSelectionWindow.ToKeyNames(keys), Tag = keys });
					}
				}
			}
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

		/// <summary>
		/// Keeps only the chord's keys whose pitch class is not sounding yet.
		/// </summary>
		private void OKClicked(object sender, RoutedEventArgs e)
		{
			if (!(list.SelectedItem is TextBlock item))
				return;

			RemainedKeys = ((List<int>)item.Tag).Where(k => !soundingRelativeKeys.Contains(Pitch.ToRelativeKey(k))).ToList();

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
