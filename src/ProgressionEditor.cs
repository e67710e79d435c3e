/*
 * A grid holding a vertical stack with one ProgressionPartEditor per part of Model. UpdateView
 * matches the editor count to the part count, then hands each editor its part and refreshes it.
 */
using System;
using System.Linq;
using System.Windows.Controls;

namespace NekoChord
{
	public class ProgressionEditor : Grid
	{
		public ChordProgression Model;

		StackPanel panel;

		public ProgressionEditor()
		{
			InitLayout();

			Model = new ChordProgression();
			UpdateView();
		}

		private void InitLayout()
		{
			panel = new StackPanel { Orientation = Orientation.Vertical };

			RowDefinitions.Add(new RowDefinition { Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
			SetRow(panel, 0);
			this.Children.Add(panel);
		}


		public void UpdateView()
		{
			while (panel.Children.Count < Model.Parts.Count)
			{
				panel.Children.Add(new ProgressionPartEditor());
			}
			while (panel.Children.Count > Model.Parts.Count)
			{
				// Removing from the front is harmless, because the loop below reassigns every
				// remaining editor by index.
				panel.Children.RemoveAt(0);
			}

			for (int i = 0; i < Model.Parts.Count; i++)
			{
				(panel.Children[i] as ProgressionPartEditor).Model = Model.Parts[i];
				(panel.Children[i] as ProgressionPartEditor).UpdateView();
			}
		}
	}
}
