/*
 * A dialog that lets the user pick one part of the current score from a combo box. Parts of the
 * target type that hold a selected note are left out; parts of other types are always listed, each
 * with a colour dot and a "name/type" label. The caller reads SelectedPart, a part index, and
 * SuccessfullyClosed, which ends true only when OK closes the dialog with an item selected.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace NekoChord
{
	/// <summary>
	/// PartSelectionWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class PartSelectionWindow : Window
	{
		public bool SuccessfullyClosed = false;
		/// <summary>
		/// Stays -1 unless OK is pressed with an item chosen.
		/// </summary>
		public int SelectedPart = -1;

		public PartSelectionWindow(PartType targetType)
		{
			InitializeComponent();

			for (int i = 0; i < MainWindow.Model.Editor.Score.Parts.Count; i++)
			{
				bool containsSelection = false;

				if (MainWindow.Model.Editor.Score.Parts[i].Type == targetType)
				{
					foreach (var note in MainWindow.Model.Editor.Score.Parts[i].Notes)
					{
						if (note != null && note.Selected)
						{
							containsSelection = true;
							break;
						}
					}
				}

				if (!containsSelection)
				{
					// Tag keeps the real part index, since skipped parts make combo positions
					// differ from part indexes.
					var item = new StackPanel { Orientation = Orientation.Horizontal, Tag = i };
					item.Children.Add(new Ellipse { Width = 10, Height = 10, Fill = GradationBrush.From(MainWindow.Model.Editor.Score.Parts[i].Color) });
					// Any type other than Melody, Root or Chord is labelled as Chorus.
					item.Children.Add(new TextBlock { Margin = new Thickness(5, 0, 0, 0), Text = MainWindow.Model.Editor.Score.Parts[i].Name + "/" + (MainWindow.Model.Editor.Score.Parts[i].Type == PartType.Melody ? Properties.Resources.Melody : MainWindow.Model.Editor.Score.Parts[i].Type == PartType.Root ? Properties.Resources.Root : MainWindow.Model.Editor.Score.Parts[i].Type == PartType.Chord ? Properties.Resources.Chord : Properties.Resources.Chorus) });

					combo.Items.Add(item);
				}
			}

			if (combo.Items.Count > 0)
			{
				combo.SelectedIndex = 0;
			}

			// Every close resets the flag, so closing from the title bar reports failure.
			Closed += (s, e) => SuccessfullyClosed = false;
		}

		private void OKClicked(object sender, RoutedEventArgs e)
		{
			// With every part excluded, OK closes like Cancel.
			if (combo.SelectedItem == null)
			{
				Close();
				return;
			}
			SelectedPart = (int)(combo.SelectedItem as StackPanel).Tag;

			Close();

			// Set after Close so it overrides the reset done by the Closed handler.
			SuccessfullyClosed = true;
		}

		private void CancelClicked(object sender, RoutedEventArgs e)
		{
			Close();

			SuccessfullyClosed = false;
		}
	}
}
