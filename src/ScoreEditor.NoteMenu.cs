/*
 * Handles the note context menu and cursor drag of the score editor: deleting notes, moving them
 * to another part, transposing them, filling in chords from dialog windows, and generating
 * sustain, echo, chorus, melody and root notes. Each part's Notes list holds one slot per tick. A
 * note that spans several ticks is the same Note object stored in each of its ticks, and empty
 * ticks are null. Most loops therefore jump from note to note with ModelUtil.GetNoteEndPosition
 * instead of visiting every tick. Each handler follows the same order: SetHandled, then the
 * OnEditStarted/OnEditing guard, then changes to MainWindow.Model.Editor.Score, then UpdateViews,
 * then OnEditCompleted. Any exception goes to MainWindow.ShowExceptionDialog, and expected
 * failures are reported through ErrorCaused with a resource message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using NekoChord.Properties;

namespace NekoChord
{
	internal partial class ScoreEditor : Grid
	{
		#region Note menu features

		/// <summary>
		/// Menu entry point for deleting notes. RemoveNotes returns an error message, or null on
		/// success, and that value is passed on to OnErrorCausedIfNeed.
		/// </summary>
		void RemoveNotesClicked(object sender, RoutedEventArgs e)
		{
			try
			{
				SetHandled(e);
				string reason = RemoveNotes();
				OnErrorCausedIfNeed(reason);
			}
			catch(Exception ex)
			{
				MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
			}
		}
		/// <summary>
		/// Returns the message that explains why nothing was removed, or null once the selected
		/// notes have been cleared.
		/// </summary>
		string RemoveNotes()
		{
			// Because || short-circuits, OnEditing is only called when OnEditStarted returns
			// false. A true result from either one cancels the edit.
			if(OnEditStarted() || OnEditing())
				return Properties.Resources.OperationCanceled;

			if(!IsAnyNoteSelected())
				return Properties.Resources.NothingSelected;
			
			foreach(var part in MainWindow.Model.Editor.Score.Parts)
			{
				// Clearing every selected slot, not just a note's start tick, removes each note
				// over its whole span, because a long note is the same object in each of its
				// ticks.
				for(int i=0; i<part.Notes.Count; i++)
				{
					if(part.Notes[i] != null && part.Notes[i].Selected)
						part.Notes[i] = null;
				}
			}
			UpdateViews(UpdateViewNotes, UpdateViewSelections, UpdateViewVolumes);
			OnEditCompleted();
			return null;
		}

		/// <summary>
		/// Moves every selected note into the part named by the clicked menu item, keeping the same
		/// ticks, and overwrites whatever the target part held at those ticks.
		/// </summary>
		void PartChangeClicked(object sender, RoutedEventArgs e)
		{
			try
			{
				SetHandled(e);
				if(OnEditStarted() || OnEditing())
					return;

				if(!IsAnyNoteSelected())
				{
					if(ErrorCaused != null)
						ErrorCaused(this, new EditErrorEventArgs(){Message = Properties.Resources.NothingSelected});
					return;
				}
				for(int i=0; i<MainWindow.Model.Editor.Score.Parts.Count; i++)
				{
					// The target index comes from the menu item's Name through Part.FromID. Parts
					// equal to the target are skipped, so notes already in the target stay where
					// they are.
					var toPartId = Part.FromID((sender as MenuItem).Name);
					if(toPartId == i)
						continue;
					// All selected notes are copied into the target before the second loop clears
					// them from the source. This copy must come first, or the notes would be gone
					// before they could be copied.
					for(int t=0; t<MainWindow.Model.Editor.Score.Parts[i].Notes.Count; t++)
					{
						if(MainWindow.Model.Editor.Score.Parts[i].Notes[t] != null
						&& MainWindow.Model.Editor.Score.Parts[i].Notes[t].Selected)
							MainWindow.Model.Editor.Score.Parts[toPartId].Notes[t] = MainWindow.Model.Editor.Score.Parts[i].Notes[t];
					}
					for(int t=0; t<MainWindow.Model.Editor.Score.Parts[i].Notes.Count; t++)
					{
						var note = MainWindow.Model.Editor.Score.Parts[i].Notes[t];
						if(note != null && note.Selected)
							MainWindow.Model.Editor.Score.Parts[i].Notes[t] = null;
					}
				}
				// Once moved, the notes are deselected. The loop jumps to one past each note's
				// end, so SetSelection runs once per note at its first tick.
				foreach(var part in MainWindow.Model.Editor.Score.Parts)
				{
					for(int t=0; t<part.Notes.Count; t = ModelUtil.GetNoteEndPosition(part, t) + 1)
					{
						if(part.Notes[t] != null && part.Notes[t].Selected)
							ModelUtil.SetSelection(false, part, t);
					}
				}
			
				// Repairs note lengths only when the user setting asks for it, since moving notes
				// can leave pieces of notes that overlap.
				if(MainWindow.Model.BasicSetting.FixInvalidLengthNotes)
					ModelUtil.FixInvalidLengthNotes(MainWindow.Model);

				UpdateViews(UpdateViewNotes, UpdateViewSelections, UpdateViewCursor, UpdateViewVolumes);
				OnEditCompleted();
			}
			catch(Exception ex)
			{
				MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
			}
		}

		/// <summary>
		/// Raises the selected notes by one key step. If nothing is selected, every note in the
		/// score is selected first and then raised.
		/// </summary>
		void UpNotesClicked(object sender, RoutedEventArgs e)
		{
			try
			{
				SetHandled(e);
				if(OnEditStarted() || OnEditing())
					return;

				// The clone is taken before any automatic selection or key change. Restoring it on
				// overflow therefore also undoes the automatic selection.
				var backupScore = MainWindow.Model.Editor.Score.Clone();
				if(!IsAnyNoteSelected())
				{
					foreach(var part in MainWindow.Model.Editor.Score.Parts)
					{
						for(int t=0; t<part.Notes.Count; t = ModelUtil.GetNoteEndPosition(part, t) + 1)
						{
							if(part.Notes[t] != null)
								ModelUtil.SetSelection(true, part, t);
						}
					}
				}
				bool overflowed = false;
				foreach(var part in MainWindow.Model.Editor.Score.Parts)
				{
					// The loop header jumps to the end tick of the current note, and the t++ at
					// the bottom of the body moves one past it. Each note is therefore changed
					// once, at its first tick.
					for(int t=0; t<part.Notes.Count; t = ModelUtil.GetNoteEndPosition(part, t))
					{
						if(part.Notes[t] != null && part.Notes[t].Selected)
						{
							// Keys are kept below 108. For example, a note at key 107 would become
							// 108, which fails this check and marks the whole transpose as
							// overflowed.
							if(part.Notes[t].Key + 1 < 108)
								ModelUtil.SetKey(part.Notes[t].Key + 1, part, t);
							else
							{
								overflowed = true;
								// The break only leaves this part's loop, so other parts may still
								// be raised. That is harmless, because the backup replaces the
								// entire score afterwards.
								break;
							}
						}
						t++;
					}
				}
				// On overflow no note keeps a partial change: the score reference is swapped back
				// to the clone, and TransposeError is reported.
				if(overflowed)
				{
					MainWindow.Model.Editor.Score = backupScore;
					if(ErrorCaused != null)
						ErrorCaused(this, new EditErrorEventArgs(){Message = Properties.Resources.TransposeError});
				}

				UpdateViews(UpdateViewNotes, UpdateViewSelections, UpdateViewCursor, UpdateViewVolumes);
				OnEditCompleted();
			}
			catch(Exception ex)
			{
				MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
			}
		}
		
		/// <summary>
		/// Mirrors UpNotesClicked, lowering keys by one. The lower limit is key 0, so a selected
		/// note at key 0 makes the whole change roll back.
		/// </summary>
		void DownNotesClicked(object sender, RoutedEventArgs e)
		{
			try
			{
				SetHandled(e);
				if(OnEditStarted() || OnEditing())
					return;

				var backupScore = MainWindow.Model.Editor.Score.Clone();
				if(!IsAnyNoteSelected())
				{
					foreach(var part in MainWindow.Model.Editor.Score.Parts)
					{
						for(int t=0; t<part.Notes.Count; t = ModelUtil.GetNoteEndPosition(part, t) + 1)
						{
							if(part.Notes[t] != null)
								ModelUtil.SetSelection(true, part, t);
						}
					}
				}
				bool overflowed = false;
				foreach(var part in MainWindow.Model.Editor.Score.Parts)
				{
					for(int t=0; t<part.Notes.Count; t = ModelUtil.GetNoteEndPosition(part, t))
					{
						if(part.Notes[t] != null && part.Notes[t].Selected)
						{
							if(part.Notes[t].Key - 1 >= 0)
								ModelUtil.SetKey(part.Notes[t].Key - 1, part, t);
							else
							{
								overflowed = true;
								break;
							}
						}
						t++;
					}
				}
				if(overflowed)
				{
					MainWindow.Model.Editor.Score = backupScore;
					if(ErrorCaused != null)
						ErrorCaused(this, new EditErrorEventArgs(){Message = Properties.Resources.TransposeError});
				}

				UpdateViews(UpdateViewNotes, UpdateViewSelections, UpdateViewCursor, UpdateViewVolumes);
				OnEditCompleted();
			}
			catch(Exception ex)
			{
				MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
			}
		}

		/// <summary>
		/// Opens the chord dialog with the clicked note as the chord's upper limit. GenerateChord
		/// does the work, and OnEditCompleted runs afterwards even if the dialog was cancelled.
		/// </summary>
		void GenerateChordForUpperNoteClicked(object sender, RoutedEventArgs e)
		{
			try
			{
				SetHandled(e);
				if(OnEditStarted() || OnEditing())
					return;

				GenerateChord(sender, true);

				OnEditCompleted();
			}
			catch(Exception ex)
			{
				MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
			}
		}
		/// <summary>
		/// Fills empty parts with the other notes of a chord chosen around the clicked note,
		/// lasting exactly as long as that note. The caller is responsible for the edit guard and
		/// for OnEditCompleted.
		/// </summary>
		void GenerateChord(object sender, bool forUpper)
		{
			var loc = Location.FromID((sender as MenuItem).Name);
			// clickedKey is the key of the clicked note. It is passed to the chord window as the
			// lower or upper bound depending on forUpper, and the other bound is -1.
			var clickedKey = MainWindow.Model.Editor.Score.Parts[loc.Part].Notes[loc.Tick].Key;

			// Collects the key and color of every part that sounds at the clicked tick, so the
			// dialog can show the chord that already exists there.
			var keysAndColors = new List<KeyAndColor>();
			foreach(var part in MainWindow.Model.Editor.Score.Parts)
			{
				if(part.Notes[loc.Tick] != null)
					keysAndColors.Add(new KeyAndColor(){
					Key = part.Notes[loc.Tick].Key,
					Color = part.Color});
			}
			// forUpper decides which bound the clicked key fills. For example, with clickedKey 60
			// and forUpper true, the window receives -1 as the lower bound and 60 as the upper
			// bound.
			var chordWindow = new ChordSelectionWindow(
				keysAndColors,
				forUpper? -1: clickedKey,
				forUpper? clickedKey: -1,
				MainWindow.Model.Editor.Score.Parts[loc.Part].Instrument){
				Owner = MainWindow.Instance};
			chordWindow.ShowDialog();
			if(!chordWindow.SuccessfullyClosed)
			    return;

			// The clicked note already exists, so its key is taken out of the chosen chord before
			// any new notes are placed.
			chordWindow.ConstituentKeys.Remove(clickedKey);

			int startTick = ModelUtil.GetNoteStartPosition(
				MainWindow.Model.Editor.Score.Parts[loc.Part],
				loc.Tick);
			int endTick = ModelUtil.GetNoteEndPosition(
				MainWindow.Model.Editor.Score.Parts[loc.Part],
				loc.Tick);
			
			// A part qualifies only if every tick from startTick to endTick is empty. The clicked
			// part holds the clicked note, so it can never qualify.
			var sameDurationParts = new List<Part>();
			foreach(var part in MainWindow.Model.Editor.Score.Parts)
			{
				bool ok = true;
				for(int t=startTick; t<=endTick; t++)
				{
					if(part.Notes[t] != null)
					{
						ok = false;
						break;
					}
				}
				if(ok)
					sameDurationParts.Add(part);
			}
			// New chord parts are added until there is one free part per remaining key. The count
			// is taken before keys already sounding are removed below.
			while(sameDurationParts.Count < chordWindow.ConstituentKeys.Count)
			{
				var newPart = new Part(){
					Name = Properties.Resources.NewPart,
					Type = PartType.Chord,
					Instrument = MainWindow.Model.ToneSetting.DefaultInstrument,
					Color = PartColor.Generate()};
				MainWindow.Model.Editor.Score.Parts.Add(newPart);
				sameDurationParts.Add(newPart);
			}
			// New parts start with no ticks, so all parts are stretched to the longest length
			// before any tick inside the range is written.
			ModelUtil.CeilingPartsLengthToLongest(MainWindow.Model);

			// keys is the dialog's own list. Removing keys that another part already sounds at the
			// clicked tick means no pitch is doubled. For example, if the chosen keys are 64 and
			// 67 and another part already plays 64, only 67 gets a new note.
			var keys = chordWindow.ConstituentKeys;
			foreach(var keyAndColor in keysAndColors)
				keys.Remove(keyAndColor.Key);
			// Each remaining key gets one Note object, and it is stored in every tick of the range
			// of its own free part, so it forms a single note as long as the clicked one.
			for(int i=0; i<keys.Count; i++)
			{
				var note = new Note(keys[i], MainWindow.Model.Editor.DefaultVolume, false);
				for(int t=startTick; t<=endTick; t++)
					sameDurationParts[i].Notes[t] = note;
			}

			if(MainWindow.Model.BasicSetting.FixInvalidLengthNotes)
				ModelUtil.FixInvalidLengthNotes(MainWindow.Model);

			UpdateViews(UpdateView);
		}
		/// <summary>
		/// Same as the upper-note handler, except that the clicked note becomes the chord's lower
		/// limit.
		/// </summary>
		void GenerateChordForLowerNoteClicked(object sender, RoutedEventArgs e)
		{
			try
			{
				SetHandled(e);
				if(OnEditStarted() || OnEditing())
					return;

				GenerateChord(sender, false);

				OnEditCompleted();
			}
			catch(Exception ex)
			{
				MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
			}
		}

		/// <summary>
		/// Lets the user search for a chord that contains the notes sounding at the clicked tick,
		/// then writes the dialog's RemainedKeys into free parts over the clicked note's span.
		/// </summary>
		void SearchChordClicked(object sender, RoutedEventArgs e)
		{
			try
			{
				SetHandled(e);
				if(OnEditStarted() || OnEditing())
					return;

				var loc = Location.FromID((sender as MenuItem).Name);
				var keysAndColors = new List<KeyAndColor>();
				foreach(var part in MainWindow.Model.Editor.Score.Parts)
				{
					if(part.Notes[loc.Tick] != null)
						keysAndColors.Add(new KeyAndColor(){
						Key = part.Notes[loc.Tick].Key,
						Color = part.Color});
				}
				// Unlike GenerateChord, this dialog gets no key bounds, and RemainedKeys is placed
				// as it is, without taking out keys that are already sounding.
				var chordWindow = new ChordSearchWindow(
					keysAndColors,
					MainWindow.Model.Editor.Score.Parts[loc.Part].Instrument){
					Owner = MainWindow.Instance};
				chordWindow.ShowDialog();
				if(!chordWindow.SuccessfullyClosed)
				    return;
				
				int startTick = ModelUtil.GetNoteStartPosition(
					MainWindow.Model.Editor.Score.Parts[loc.Part],
					loc.Tick);
				int endTick = ModelUtil.GetNoteEndPosition(
					MainWindow.Model.Editor.Score.Parts[loc.Part],
					loc.Tick);
				
				var sameDurationParts = new List<Part>();
				foreach(var part in MainWindow.Model.Editor.Score.Parts)
				{
					bool ok = true;
					for(int t=startTick; t<=endTick; t++)
					{
						if(part.Notes[t] != null)
						{
							ok = false;
							break;
						}
					}
					if(ok)
						sameDurationParts.Add(part);
				}
				// Same placement steps as in GenerateChord: add parts until each key has a free
				// one, stretch all parts, then give each key one shared Note across the span.
				while(sameDurationParts.Count < chordWindow.RemainedKeys.Count)
				{
					var newPart = new Part(){
						Name = Properties.Resources.NewPart,
						Type = PartType.Chord,
						Instrument = MainWindow.Model.ToneSetting.DefaultInstrument,
						Color = PartColor.Generate()};
					MainWindow.Model.Editor.Score.Parts.Add(newPart);
					sameDurationParts.Add(newPart);
				}
				ModelUtil.CeilingPartsLengthToLongest(MainWindow.Model);

				for(int i=0; i<chordWindow.RemainedKeys.Count; i++)
				{
					var note = new Note(chordWindow.RemainedKeys[i], MainWindow.Model.Editor.DefaultVolume, false);
					for(int t=startTick; t<=endTick; t++)
						sameDurationParts[i].Notes[t] = note;
				}

				if(MainWindow.Model.BasicSetting.FixInvalidLengthNotes)
					ModelUtil.FixInvalidLengthNotes(MainWindow.Model);

				UpdateViews(UpdateView);
				OnEditCompleted();
			}
			catch(Exception ex)
			{
				MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
			}
		}
		
		void SearchTonicClicked(object sender, RoutedEventArgs e)
		{
			SearchFunctionClickedBase(sender, e, ChordFunction.Tonic);
		}
		void SearchSubdominantClicked(object sender, RoutedEventArgs e)
		{
			SearchFunctionClickedBase(sender, e, ChordFunction.SubDominant);
		}
		void SearchDominantClicked(object sender, RoutedEventArgs e)
		{
			SearchFunctionClickedBase(sender, e, ChordFunction.Dominant);
		}
		/// <summary>
		/// Shared body of the tonic, subdominant and dominant searches. The dialog works only from
		/// the chord function and the clicked part's instrument, not from the notes already
		/// sounding, and its RemainedKeys are placed like a chord search result.
		/// </summary>
		void SearchFunctionClickedBase(object sender, RoutedEventArgs e, ChordFunction function)
		{
			try
			{
				SetHandled(e);
				if(OnEditStarted() || OnEditing())
					return;

				var loc = Location.FromID((sender as MenuItem).Name);
				var chordWindow = new FunctionSearchWindow(function,
					MainWindow.Model.Editor.Score.Parts[loc.Part].Instrument){Owner = MainWindow.Instance};
				chordWindow.ShowDialog();
				if(!chordWindow.SuccessfullyClosed)
				    return;
				int startTick = ModelUtil.GetNoteStartPosition(
					MainWindow.Model.Editor.Score.Parts[loc.Part],
					loc.Tick);
				int endTick = ModelUtil.GetNoteEndPosition(
					MainWindow.Model.Editor.Score.Parts[loc.Part],
					loc.Tick);
				
				var sameDurationParts = new List<Part>();
				foreach(var p in MainWindow.Model.Editor.Score.Parts)
				{
					bool ok = true;
					for(int t=startTick; t<=endTick; t++)
					{
						if(p.Notes[t] != null)
						{
							ok = false;
							break;
						}
					}
					if(ok)
						sameDurationParts.Add(p);
				}
				while(sameDurationParts.Count < chordWindow.RemainedKeys.Count)
				{
					var newPart = new Part(){
						Name = Properties.Resources.NewPart,
						Type = PartType.Chord,
						Instrument = MainWindow.Model.ToneSetting.DefaultInstrument,
						Color = PartColor.Generate()};
					MainWindow.Model.Editor.Score.Parts.Add(newPart);
					sameDurationParts.Add(newPart);
				}
				ModelUtil.CeilingPartsLengthToLongest(MainWindow.Model);

				for(int i=0; i<chordWindow.RemainedKeys.Count; i++)
				{
					var note = new Note(chordWindow.RemainedKeys[i], MainWindow.Model.Editor.DefaultVolume, false);
					for(int t=startTick; t<=endTick; t++)
						sameDurationParts[i].Notes[t] = note;
				}

				if(MainWindow.Model.BasicSetting.FixInvalidLengthNotes)
					ModelUtil.FixInvalidLengthNotes(MainWindow.Model);

				UpdateViews(UpdateView);
				OnEditCompleted();
			}
			catch(Exception ex)
			{
				MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
			}
		}
		
		/// <summary>
		/// Splits the selected notes of one part between that part and a chosen target part, then
		/// lengthens each note until the next one in its part, so the notes take turns and each
		/// sounds on.
		/// </summary>
		void GenerateSustainClicked(object sender, RoutedEventArgs e)
		{
			try
			{
				SetHandled(e);
				if(OnEditStarted() || OnEditing())
					return;

				var selectedParts = new List<Part>();
				foreach(var part in MainWindow.Model.Editor.Score.Parts)
				{
					foreach(var note in part.Notes)
					{
						if(note != null && note.Selected)
						{
							selectedParts.Add(part);
							break;
						}
					}
				}
				// Exactly one part may contain selected notes. Zero parts, or selections spread
				// over several parts, report SelectNotesInPart.
				if(selectedParts.Count != 1)
				{
					if(ErrorCaused != null)
						ErrorCaused(this, new EditErrorEventArgs(){Message = Properties.Resources.SelectNotesInPart});
					return;
				}
				var window = new PartSelectionWindow(selectedParts.First().Type){Owner = MainWindow.Instance};
				window.ShowDialog();
				// A negative SelectedPart means the dialog closed without choosing a part, and
				// that is treated like a cancel.
				if(!window.SuccessfullyClosed || window.SelectedPart < 0)
					return;

				var sourcePart = selectedParts.First();
				var targetPart = MainWindow.Model.Editor.Score.Parts[window.SelectedPart];
				int n = 0;
				// n counts selected notes in time order. Odd counts, meaning the 2nd, 4th and so
				// on, move to the target over their whole span, and even ones stay. For example,
				// with selected notes A, B, C and D, B and D move.
				for(int t=0; t<sourcePart.Notes.Count; t = ModelUtil.GetNoteEndPosition(sourcePart, t) + 1)
				{
					if(sourcePart.Notes[t] != null && sourcePart.Notes[t].Selected)
					{
						if(n % 2 == 1)
						{
							var note = sourcePart.Notes[t];
							int end = ModelUtil.GetNoteEndPosition(sourcePart, t) + 1;
							for(int k=t; k<end; k++)
								sourcePart.Notes[k] = null;
							for(int k=t; k<end; k++)
								targetPart.Notes[k] = note;
						}
						n++;
					}
				}
				
				// last is the final tick that holds a selected note in either part, since the last
				// note may have moved. If none is found, it stays at the end of the part.
				int last = sourcePart.Notes.Count - 1;
				for(int i=sourcePart.Notes.Count - 1; i >= 0; i--)
				{
					if(sourcePart.Notes[i] != null && sourcePart.Notes[i].Selected
					|| targetPart.Notes[i] != null && targetPart.Notes[i].Selected)
					{
						last = i;
						break;
					}
				}
				// Copies each selected note forward into the empty tick after it. Because the
				// copied tick is selected too, the note keeps spreading until it reaches the next
				// note or last. For example, with A at 0-3 and C at 8-11 after B moved, A grows to
				// fill 0-7.
				for(int t=0; t<last; t++)
				{
					if(sourcePart.Notes[t] != null && sourcePart.Notes[t].Selected
					&& sourcePart.Notes[t + 1] == null)
						sourcePart.Notes[t + 1] = sourcePart.Notes[t];
				}
				for(int t=0; t<last; t++)
				{
					if(targetPart.Notes[t] != null && targetPart.Notes[t].Selected
					&& targetPart.Notes[t + 1] == null)
						targetPart.Notes[t + 1] = targetPart.Notes[t];
				}
				// Deselects everything up to last in both parts, so the spread notes no longer
				// match the selection test on a second run.
				for(int t=0; t <= last; t = ModelUtil.GetNoteEndPosition(sourcePart, t) + 1)
				{
					if(sourcePart.Notes[t] != null)
						ModelUtil.SetSelection(false, sourcePart, t);
				}
				for(int t=0; t <= last; t = ModelUtil.GetNoteEndPosition(targetPart, t) + 1)
				{
					if(targetPart.Notes[t] != null)
						ModelUtil.SetSelection(false, targetPart, t);
				}
				
				// AppendBarsIfNeed runs after the edit and before the views refresh, because the
				// target part may now hold notes near the end of the score.
				AppendBarsIfNeed();
				UpdateViews(UpdateView);
				OnEditCompleted();
			}
			catch(Exception ex)
			{
				MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
			}
		}
		
		/// <summary>
		/// Writes a softer copy of the selected notes of one part into a chosen target part,
		/// delayed by the number of ticks set in the echo dialog.
		/// </summary>
		void GenerateEchoClicked(object sender, RoutedEventArgs e)
		{
			try
			{
				SetHandled(e);
				if(OnEditStarted() || OnEditing())
					return;

				var selectedParts = new List<Part>();
				foreach(var part in MainWindow.Model.Editor.Score.Parts)
				{
					foreach(var note in part.Notes)
					{
						if(note != null && note.Selected)
						{
							selectedParts.Add(part);
							break;
						}
					}
				}
				if(selectedParts.Count != 1)
				{
					if(ErrorCaused != null)
						ErrorCaused(this, new EditErrorEventArgs(){Message = Properties.Resources.SelectNotesInPart});
					return;
				}
				var sourcePart = selectedParts.First();
				// The dialog receives the index of the source part, found by reference comparison
				// in a copy of the Parts list.
				var window = new EchoSettingWindow(
					MainWindow.Model.Editor.Score.Parts.ToList().FindIndex(p => p == sourcePart)){
					Owner = MainWindow.Instance};
				window.ShowDialog();
				if(!window.SuccessfullyClosed || window.SelectedPart < 0)
					return;

				var targetPart = MainWindow.Model.Editor.Score.Parts[window.SelectedPart];
				// last becomes the final tick that holds a selected note in the source, and no
				// echo is written beyond it.
				int last = sourcePart.Notes.Count - 1;
				for(int i=sourcePart.Notes.Count - 1; i >= 0; i--)
				{
					if(sourcePart.Notes[i] != null && sourcePart.Notes[i].Selected)
					{
						last = i;
						break;
					}
				}
				for(int t=0; t <= last; t = ModelUtil.GetNoteEndPosition(sourcePart, t) + 1)
				{
					if(sourcePart.Notes[t] != null && sourcePart.Notes[t].Selected)
					{
						// Integer halving with a floor of 1. For example, volume 5 becomes 2, and
						// volume 1 becomes 0, which is then raised to 1, so the echo is never
						// silent.
						int volume = sourcePart.Notes[t].Volume / 2;
						if(volume == 0)
							volume = 1;
						Note note = new Note(sourcePart.Notes[t].Key, volume, false);
						// Each tick of the note is shifted by Delay, and the loop stops once the
						// shifted tick would pass last. For example, a note at 4-7 with Delay 2
						// and last 7 only writes ticks 6 and 7.
						for(int end=ModelUtil.GetNoteEndPosition(sourcePart, t) + 1, k=t; k<end && k+(int)window.Delay <= last; k++)
							targetPart.Notes[k + (int) window.Delay] = note;
					}
				}
				for(int t=0; t <= last; t = ModelUtil.GetNoteEndPosition(sourcePart, t) + 1)
				{
					if(sourcePart.Notes[t] != null)
						ModelUtil.SetSelection(false, sourcePart, t);
				}
				// Here note lengths are always repaired, not only when the setting asks for it,
				// and parts are then rounded up to whole bars.
				ModelUtil.FixInvalidLengthNotes(MainWindow.Model);
				ModelUtil.CeilingPartsLengthToBarSize(MainWindow.Model);
				AppendBarsIfNeed();
				UpdateViews(UpdateView);
				OnEditCompleted();
			}
			catch(Exception ex)
			{
				MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
			}
		}

		/// <summary>
		/// Checks that one part holds the selection and opens the chorus dialog for it. This
		/// handler changes no notes itself, and after a successful close it only refreshes the
		/// views and ends the edit.
		/// </summary>
		void GenerateChorusClicked(object sender, RoutedEventArgs e)
		{
			try
			{
				SetHandled(e);
				if(OnEditStarted() || OnEditing())
					return;

				var selectedParts = new List<Part>();
				foreach(var part in MainWindow.Model.Editor.Score.Parts)
				{
					foreach(var note in part.Notes)
					{
						if(note != null && note.Selected)
						{
							selectedParts.Add(part);
							break;
						}
					}
				}
				if(selectedParts.Count != 1)
				{
					if(ErrorCaused != null)
						ErrorCaused(this, new EditErrorEventArgs(){Message = Properties.Resources.SelectNotesInPart});
					return;
				}
				var sourcePart = selectedParts.First();
				var chorusWindow = new ChorusGenerateWindow(
					MainWindow.Model.Editor.Score.Parts.ToList().FindIndex(p => p == sourcePart)){
					Owner = MainWindow.Instance};
				chorusWindow.ShowDialog();
				if(!chorusWindow.SuccessfullyClosed)
				    return;

				UpdateViews(UpdateView);
				OnEditCompleted();
			}
			catch(Exception ex)
			{
				MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
			}
		}

		/// <summary>
		/// Fills a chosen target part with one generated key per bar, placed only at ticks where a
		/// selected note of a Root type part sounds.
		/// </summary>
		void GenerateMelodyClicked(object sender, RoutedEventArgs e)
		{
			try
			{
				SetHandled(e);
				if(OnEditStarted() || OnEditing())
					return;

				// The check passes as soon as any Root type part has a selected note. The break
				// only ends the scan of that one part.
				bool ok = false;
				foreach(var part in MainWindow.Model.Editor.Score.Parts)
				{
					if(part.Type == PartType.Root)
					{
						foreach(var note in part.Notes)
						{
							if(note != null && note.Selected)
							{
								ok = true;
								break;
							}
						}
					}
				}
				if(!ok)
				{
					if(ErrorCaused != null)
						ErrorCaused(this, new EditErrorEventArgs(){Message = Properties.Resources.SelectRootNote});
					return;
				}

				var window = new PartSelectionWindow(PartType.Root){Owner = MainWindow.Instance};
				window.ShowDialog();
				if(!window.SuccessfullyClosed || window.SelectedPart < 0)
					return;
				
				int targetPart = window.SelectedPart;
				// TaskWindow runs the generation with a cancellation token. If the token is
				// cancelled after generation, the score is left unchanged, but the views are still
				// refreshed and the edit is still completed.
				new TaskWindow((taskWindow, cancelletionToken) =>
				{
					// Progress updates are sent through Dispatcher.Invoke to the editor's
					// dispatcher thread. For example, progress 0.5 shows as "50%...".
					var selectedKeysPerBar = ChordGeneration.GenerateMelodyKeysPerBar(
						targetPart,
						cancelletionToken,
						progress => Dispatcher.Invoke(() => taskWindow.Message = (progress * 100).ToString("0") + "%..."));
					if(cancelletionToken.IsCancellationRequested)
						return;
					
					Beat nowBeat = null;
					int tick = 0;
					int barIndex = 0;
					// The score is walked one bar at a time, and barIndex counts bars as an index
					// into selectedKeysPerBar. A value of -1 for a bar means no key was chosen for
					// it. nowBeat is only assigned at ticks listed in Beats, so a Beats entry is
					// expected at tick 0.
					while(tick < MainWindow.Model.Editor.Score.Parts[targetPart].Notes.Count)
					{
						if(MainWindow.Model.Editor.Score.Beats.ContainsKey(tick))
							nowBeat = MainWindow.Model.Editor.Score.Beats[tick];
						// A bar is only filled when the target part is empty at the bar's first
						// tick and the bar has a key. The note is then written only at ticks where
						// a Root type part has a selected note.
						if(MainWindow.Model.Editor.Score.Parts[targetPart].Notes[tick] == null
						&& selectedKeysPerBar[barIndex] != -1)
						{
							var note = new Note(selectedKeysPerBar[barIndex], MainWindow.Model.Editor.DefaultVolume, false);
							// Each bar uses one Note object, so the ticks filled in that bar
							// belong to the same generated note.
							for(int m=0; m<nowBeat.ToBarSizeInTick(); m++)
							{
								foreach(var part in MainWindow.Model.Editor.Score.Parts)
								{
									if(part.Type == PartType.Root && part.Notes[m + tick] != null && part.Notes[m + tick].Selected)
									{
										MainWindow.Model.Editor.Score.Parts[targetPart].Notes[m + tick] = note;
										break;
									}
								}
							}
						}
						tick += nowBeat.ToBarSizeInTick();
						barIndex++;
					}
				}, true){Owner = MainWindow.Instance}.ShowDialog();
				
				UpdateViews(UpdateView);
				OnEditCompleted();
			}
			catch(Exception ex)
			{
				MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
			}
		}
		
		/// <summary>
		/// Mirrors GenerateMelodyClicked with the two roles swapped: selected notes must be in
		/// Melody type parts, and the generated root keys are written where those notes sound.
		/// </summary>
		void GenerateRootClicked(object sender, RoutedEventArgs e)
		{
			try
			{
				SetHandled(e);
				if(OnEditStarted() || OnEditing())
					return;

				bool ok = false;
				foreach(var part in MainWindow.Model.Editor.Score.Parts)
				{
					if(part.Type == PartType.Melody)
					{
						foreach(var note in part.Notes)
						{
							if(note != null && note.Selected)
							{
								ok = true;
								break;
							}
						}
					}
				}
				if(!ok)
				{
					if(ErrorCaused != null)
						ErrorCaused(this, new EditErrorEventArgs(){Message = Properties.Resources.SelectMelodyNote});
					return;
				}

				var window = new PartSelectionWindow(PartType.Melody){Owner = MainWindow.Instance};
				window.ShowDialog();
				if(!window.SuccessfullyClosed || window.SelectedPart < 0)
					return;
				
				int targetPart = window.SelectedPart;
				// Works like the melody generation: keys come from
				// ChordGeneration.GenerateRootKeysPerBar, one per bar, and the walk through the
				// bars is the same.
				new TaskWindow((taskWindow, cancelletionToken) =>
				{
					var selectedKeysPerBar = ChordGeneration.GenerateRootKeysPerBar(
						targetPart,
						cancelletionToken,
						progress => Dispatcher.Invoke(() => taskWindow.Message = (progress * 100).ToString("0") + "%..."));
					if(cancelletionToken.IsCancellationRequested)
						return;
					
					Beat nowBeat = null;
					int tick = 0;
					int barIndex = 0;
					while(tick < MainWindow.Model.Editor.Score.Parts[targetPart].Notes.Count)
					{
						if(MainWindow.Model.Editor.Score.Beats.ContainsKey(tick))
							nowBeat = MainWindow.Model.Editor.Score.Beats[tick];
						if(MainWindow.Model.Editor.Score.Parts[targetPart].Notes[tick] == null
						&& selectedKeysPerBar[barIndex] != -1)
						{
							var note = new Note(selectedKeysPerBar[barIndex], MainWindow.Model.Editor.DefaultVolume, false);
							for(int m=0; m<nowBeat.ToBarSizeInTick(); m++)
							{
								foreach(var part in MainWindow.Model.Editor.Score.Parts)
								{
									if(part.Type == PartType.Melody && part.Notes[m + tick] != null && part.Notes[m + tick].Selected)
									{
										MainWindow.Model.Editor.Score.Parts[targetPart].Notes[m + tick] = note;
										break;
									}
								}
							}
						}
						tick += nowBeat.ToBarSizeInTick();
						barIndex++;
					}
				}, true){Owner = MainWindow.Instance}.ShowDialog();
				
				UpdateViews(UpdateView);
				OnEditCompleted();
			}
			catch(Exception ex)
			{
				MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
			}
		}
		
		/// <summary>
		/// Plays the chord at the cursor when a cursor drag starts. The method is async void, so
		/// the try block around the await is where any playback exception is caught and shown.
		/// </summary>
		async void CursorDragStarted(object sender, DragStartedEventArgs e)
		{
			try
			{
				SetHandled(e);
				// Only OnEditStarted is checked here. If it returns true, the cursor view is
				// refreshed and nothing is played.
				if(OnEditStarted())
				{
					UpdateViews(UpdateViewCursor);
					return;
				}
				// PlayChord receives all parts, the cursor position and the tempo map, so it can
				// sound every part at the cursor tick.
				await Sound.PlayChord(
					MainWindow.Model.Editor.Score.Parts,
					MainWindow.Model.Editor.Cursor,
					MainWindow.Model.Editor.Score.Tempos, true);
			}
			catch(Exception ex)
			{
				MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
			}
		}
		#endregion
	}
}
