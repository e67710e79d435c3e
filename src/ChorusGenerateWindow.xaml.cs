/*
 * Builds a harmony part by copying the selected notes of one score part into another part, shifted
 * up or down by a one-ratio chord setting chosen in a list. The constructor fills the target-part
 * combo and the interval list, and OKClicked writes the shifted notes straight into the editor's
 * score. It then runs key verification on a clone of the model and rewrites any generated note
 * reported out of key with the nearest other interval. SuccessfullyClosed tells the caller whether
 * OK completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Threading;

namespace NekoChord
{
	public partial class ChorusGenerateWindow : Window
	{
		private class ListItem : TextBlock { public ChordSetting Setting; }
		public bool SuccessfullyClosed;
		private int sourcePart;
		public ChorusGenerateWindow(int sourcePartIndex)
		{
			InitializeComponent();

			sourcePart = sourcePartIndex;
			
			// Every part except the source becomes a row, and Tag keeps the part index so
			// OKClicked can map the chosen row back to the score.
			for (int i = 0; i < MainWindow.Model.Editor.Score.Parts.Count; ++i)
				if (i != sourcePartIndex)
				{
					var sp = new StackPanel() { Orientation = Orientation.Horizontal, Tag = i };
					sp.Children.Add(new Ellipse() { Width = 10, Height = 10, Fill = GradationBrush.From(MainWindow.Model.Editor.Score.Parts[i].Color) });
					sp.Children.Add(new TextBlock() { Margin = new Thickness(5, 0, 0, 0), Text = MainWindow.Model.Editor.Score.Parts[i].Name + "/" + (MainWindow.Model.Editor.Score.Parts[i].Type == PartType.Melody ? Properties.Resources.Melody : MainWindow.Model.Editor.Score.Parts[i].Type == PartType.Root ? Properties.Resources.Root : MainWindow.Model.Editor.Score.Parts[i].Type == PartType.Chord ? Properties.Resources.Chord : Properties.Resources.Chorus) });
					combo.Items.Add(sp);
				}
			if (combo.Items.Count > 0)
				combo.SelectedIndex = 0;

			// Only settings with exactly one ratio are offered, because each acts as a single
			// interval multiplier on a note's frequency.
			foreach (var x in MainWindow.Model.ChordSetting.All)
				if (x.Ratios.Count == 1)
				{
					var item = new ListItem() { Text = x.Name, Setting = x };
					list.Items.Add(item);
				}
			if (list.Items.Count > 0)
				list.SelectedIndex = 0;

			// Any close, including the title-bar button, reports failure unless a handler sets the
			// flag after calling Close().
			Closed += (s, e) => { SuccessfullyClosed = false; };
		}

		private async void OKClicked(object sender, RoutedEventArgs e)
		{
			// With no other part or no interval to choose, OK closes like Cancel.
			if (combo.SelectedItem == null || list.SelectedItem == null)
			{
				Close();
				return;
			}
			var ratio1st = (list.SelectedItem as ListItem).Setting.Ratios[0];
			// The fallback interval is the nearest other one-ratio setting; 2.0 is kept if none
			// exists. For example, with a chosen 1.25 and candidates 1.2 and 1.5, the differences
			// are 0.05 and 0.25, so 1.2 is picked.
			var ratio2nd = 2.0;
			var bestScore = double.MaxValue;

			foreach (var x in MainWindow.Model.ChordSetting.All)
				if (x.Ratios.Count == 1)
				{
					var score = Math.Abs(x.Ratios[0] - ratio1st);
					// A zero difference skips the chosen interval itself, so the fallback always
					// differs from it.
					if (score != 0 && score < bestScore)
					{
						bestScore = score;
						ratio2nd = x.Ratios[0];
					}
				}

			if (radioLower.IsChecked.GetValueOrDefault())
			{
				// Inverting moves the harmony below the source, so 1.25 becomes 0.8.
				ratio1st = 1.0 / ratio1st;
				ratio2nd = 1.0 / ratio2nd;
			}
			
			var generatedNotes = new List<Location>();
			var targetPart = (int)(combo.SelectedItem as StackPanel).Tag;
			// The index jumps past each note's last tick, so every note is handled once at its
			// start tick.
			for (int i = 0; i < MainWindow.Model.Editor.Score.Parts[sourcePart].Notes.Count; i = ModelUtil.GetNoteEndPosition(MainWindow.Model.Editor.Score.Parts[sourcePart], i) + 1)
				if (MainWindow.Model.Editor.Score.Parts[sourcePart].Notes[i] != null && MainWindow.Model.Editor.Score.Parts[sourcePart].Notes[i].Selected)
				{
					var note = new Note(Frequency.ToKey(Frequency.Of[MainWindow.Model.Editor.Score.Parts[sourcePart].Notes[i].Key] * ratio1st), MainWindow.Model.Editor.DefaultVolume, false);
					// The same Note instance fills every tick of the source note's span in the
					// target part.
					for (var j = i; j <= ModelUtil.GetNoteEndPosition(MainWindow.Model.Editor.Score.Parts[sourcePart], i); ++j)
						MainWindow.Model.Editor.Score.Parts[targetPart].Notes[j] = note;
					generatedNotes.Add(new Location() { Part = targetPart, Tick = i });
				}

			// The clone already holds the generated notes, so verification sees them with the
			// out-of-key check forced on.
			var newModel = MainWindow.Model.Clone();
			newModel.VerificationSetting.CheckOutOfKey = true;
			var errorList = await KeyVerification.Execute(newModel, new CancellationTokenSource());

			foreach (var generatedNote in generatedNotes)
				if (errorList.Any(err => err.Note.Equals(generatedNote)))
				{
					var note = new Note(Frequency.ToKey(Frequency.Of[MainWindow.Model.Editor.Score.Parts[sourcePart].Notes[generatedNote.Tick].Key] * ratio2nd), MainWindow.Model.Editor.DefaultVolume, false);
					for (var j = generatedNote.Tick; j <= ModelUtil.GetNoteEndPosition(MainWindow.Model.Editor.Score.Parts[sourcePart], generatedNote.Tick); ++j)
						MainWindow.Model.Editor.Score.Parts[targetPart].Notes[j] = note;
				}

			Close();
			// Set after Close() so the value survives the Closed handler, which resets it to
			// false.
			SuccessfullyClosed = true;
		}

		private void CancelClicked(object sender, RoutedEventArgs e)
		{
			Close();
			SuccessfullyClosed = false;
		}
	}
}
