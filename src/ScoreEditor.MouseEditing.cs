/*
 * Handles the score editor's mouse and panel events: comment and tempo edits, note click
 * selection, dragging the selected notes, resizing one note, and drawing a new note. Results are
 * written into MainWindow.Model.Editor.Score, and only the affected views are redrawn. Each
 * handler marks its event handled and then asks OnEditStarted or OnEditing; if either returns
 * true, the change is dropped, views are redrawn from the model and the handler returns, otherwise
 * the handler edits the model and ends with OnEditCompleted. A drag runs NoteClickStarted,
 * NoteMoveStarted, NoteMoving and NoteMoveCompleted (or NoteClicked if the note never moved), and
 * these share movingNote, movingNoteBounds and movingKeysDelta. A part's notes are a list indexed
 * by tick, where one note object repeats over every tick it lasts and null marks an empty tick, so
 * loops step with GetNoteEndPosition + 1 to visit each note once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace NekoChord
{
    partial class ScoreEditor : Grid
    {
        /// <summary>
        /// Runs before a comment edit is applied. When editing is blocked it sets e.Cancel and
        /// redraws the comments from the model, so the display shows the stored text again.
        /// </summary>
        private void CommentChanging(object sender, CommentChangingEventArgs e)
        {
            try
            {
                SetHandled(e);

                if (OnEditStarted() || OnEditing())
                {
                    e.Cancel = true;

                    UpdateViews(
                        UpdateViewComments);
                    return;
                }
            }
            catch (Exception exception)
            {
                MainWindow.ShowExceptionDialog(exception, MainWindow.Instance);
            }
        }

        /// <summary>
        /// Applies a finished comment edit. When editing is blocked, only the comment view is
        /// redrawn, so the display goes back to the stored value.
        /// </summary>
        private void CommentChanged(object sender, CommentChangedEventArgs e)
        {
            try
            {
                SetHandled(e);

                if (OnEditStarted() || OnEditing())
                {
                    UpdateViews(
                        UpdateViewComments);
                    return;
                }

                // The indexer adds a comment at e.Tick or replaces the one already stored there,
                // so each tick holds at most one comment.
                MainWindow.Model.Editor.Score.Comments[e.Tick] = e.Comment;

                OnEditCompleted();
            }
            catch (Exception exception)
            {
                MainWindow.ShowExceptionDialog(exception, MainWindow.Instance);
            }
        }

        /// <summary>
        /// Deletes the comment at e.Tick. When editing is blocked it returns without touching
        /// either the model or the views.
        /// </summary>
        private void CommentRemoved(object sender, CommentChangedEventArgs e)
        {
            try
            {
                SetHandled(e);

                if (OnEditStarted() || OnEditing())
                {
                    return;
                }

                MainWindow.Model.Editor.Score.Comments.Remove(e.Tick);

                UpdateViews(
                    UpdateViewComments);

                OnEditCompleted();
            }
            catch (Exception exception)
            {
                MainWindow.ShowExceptionDialog(exception, MainWindow.Instance);
            }
        }

        /// <summary>
        /// Tempo counterpart of CommentChanging: it cancels the pending edit and redraws the tempos
        /// from the model when editing is blocked.
        /// </summary>
        private void TempoChanging(object sender, TempoChangingEventArgs e)
        {
            try
            {
                SetHandled(e);

                if (OnEditStarted() || OnEditing())
                {
                    e.Cancel = true;

                    UpdateViews(
                        UpdateViewTempos);
                    return;
                }
            }
            catch (Exception exception)
            {
                MainWindow.ShowExceptionDialog(exception, MainWindow.Instance);
            }
        }

        /// <summary>
        /// Stores e.Tempo at e.Tick, adding a new entry or replacing an existing one. When editing
        /// is blocked, the tempo view is redrawn so it shows the stored values again.
        /// </summary>
        private void TempoChanged(object sender, TempoChangedEventArgs e)
        {
            try
            {
                SetHandled(e);

                if (OnEditStarted() || OnEditing())
                {
                    UpdateViews(
                        UpdateViewTempos);
                    return;
                }

                MainWindow.Model.Editor.Score.Tempos[e.Tick] = e.Tempo;

                OnEditCompleted();
            }
            catch (Exception exception)
            {
                MainWindow.ShowExceptionDialog(exception, MainWindow.Instance);
            }
        }

        private void TempoRemoved(object sender, TempoChangedEventArgs e)
        {
            try
            {
                SetHandled(e);

                if (OnEditStarted() || OnEditing())
                {
                    return;
                }

                MainWindow.Model.Editor.Score.Tempos.Remove(e.Tick);

                // Keeps a tempo at tick 0 after any removal. For example, removing tick 0 from
                // {0:130, 480:140} leaves {0:120, 480:140}, and removing the only tempo also gives
                // {0:120}.
                if (!MainWindow.Model.Editor.Score.Tempos.ContainsKey(0))
                {
                    MainWindow.Model.Editor.Score.Tempos.Add(0, 120);
                }

                UpdateViews(
                    UpdateViewTempos);

                OnEditCompleted();
            }
            catch (Exception exception)
            {
                MainWindow.ShowExceptionDialog(exception, MainWindow.Instance);
            }
        }

        /// <summary>
        /// Shifts every stored tempo by the same amount rather than setting one value. For example,
        /// {0:120, 960:90} with e.Tempo = -10 becomes {0:110, 960:80}; this handler does not clamp
        /// the results.
        /// </summary>
        private void AllTempoChanged(object sender, TempoChangedEventArgs e)
        {
            try
            {
                SetHandled(e);

                if (OnEditStarted() || OnEditing())
                {
                    return;
                }

                // The keys are copied with ToArray, so the loop walks a snapshot instead of the
                // live collection it writes to.
                foreach (var tick in MainWindow.Model.Editor.Score.Tempos.Keys.ToArray())
                {
                    MainWindow.Model.Editor.Score.Tempos[tick] += e.Tempo;
                }

                UpdateViews(
                    UpdateViewTempos);

                OnEditCompleted();
            }
            catch (Exception exception)
            {
                MainWindow.ShowExceptionDialog(exception, MainWindow.Instance);
            }
        }

        /// <summary>
        /// Mouse press on a note. It selects the note and, when neither Shift nor Ctrl is held,
        /// reduces the selection to that note alone. It stores the note control in movingNote and
        /// saves its original horizontal bounds in movingNoteBounds; NoteClicked and
        /// NoteMoveCompleted restore these after NoteMoveStarted narrows them. It then plays the
        /// note.
        /// </summary>
        private async void NoteClickStarted(object sender, NoteEventArgs e)
        {
            try
            {
                SetHandled(e);

                if (OnEditStarted())
                {
                    UpdateViews(
                        UpdateViewSelections);
                    return;
                }

                ResetNoteBoundsY();
                // The volume labels stay hidden while the button is down. NoteClicked,
                // NoteMoveCompleted and NoteResizeCompleted show them again.
                SetVolumeVisivility(false);

                movingNote = notes[e.Location];
                movingNoteBounds = (movingNote.MinBoundX, movingNote.MaxBoundX);

                // Pressing a note that is already selected leaves the current multi-selection
                // alone, so pressing any selected note can drag the whole group.
                if (!MainWindow.Model.Editor.Score.Parts[e.Location.Part].Notes[e.Location.Tick].Selected)
                {
                    ModelUtil.SetSelection(true, MainWindow.Model.Editor.Score.Parts[e.Location.Part], e.Location.Tick);

                    if (!Keyboard.IsKeyDown(Key.LeftShift) &&
                        !Keyboard.IsKeyDown(Key.RightShift) &&
                        !Keyboard.IsKeyDown(Key.LeftCtrl) &&
                        !Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        foreach (var part in MainWindow.Model.Editor.Score.Parts)
                        {
                            // Starting at tick 0 and jumping to each note's end + 1 lands on every
                            // note's first tick exactly once; an empty tick is its own one-tick
                            // step and is skipped by the null check.
                            for (var tick = 0; tick < part.Notes.Count; tick = ModelUtil.GetNoteEndPosition(part, tick) + 1)
                            {
                                // The comparison is by reference with the note object at the
                                // clicked tick, so every tick of the clicked note counts as the
                                // same note and stays selected.
                                if (part.Notes[tick] != MainWindow.Model.Editor.Score.Parts[e.Location.Part].Notes[e.Location.Tick] && part.Notes[tick] != null)
                                {
                                    ModelUtil.SetSelection(false, part, tick);
                                }
                            }
                        }
                    }
                }

                UpdateViews(
                    UpdateViewSelections);

                // The sound is awaited last, so the new selection is drawn before playback starts.
                await Sound.PlayNote(MainWindow.Model.Editor.Score.Parts[e.Location.Part], e.Location.Tick, MainWindow.Model.Editor.Score.Tempos, true);
            }
            catch (Exception exception)
            {
                MainWindow.ShowExceptionDialog(exception, MainWindow.Instance);
            }
        }

        /// <summary>
        /// Gives every note control the full vertical range from GetY(0) to GetY(107), the lowest
        /// and highest keys. This undoes the narrowed Y bounds that NoteMoveStarted puts on the
        /// dragged note.
        /// </summary>
        private void ResetNoteBoundsY()
        {
            foreach (var note in notes)
            {
                note.Value.MinBoundY = GetY(0);
                note.Value.MaxBoundY = GetY(107);
            }
        }

        /// <summary>
        /// Shows or hides every TextBlock named "volume" on the canvas. Hidden keeps each label's
        /// layout slot, unlike Collapsed.
        /// </summary>
        private void SetVolumeVisivility(bool visible)
        {
            foreach (var child in canvasEditor.Children)
            {
                var volumeText = child as TextBlock;

                if (volumeText != null && volumeText.Name == "volume")
                {
                    volumeText.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Mouse release when the note was not dragged. A plain click leaves only this note
        /// selected and moves ActivePart and Cursor to it. Shift extends the selection within the
        /// clicked note's part. Ctrl keeps this note selected alongside the others.
        /// </summary>
        private void NoteClicked(object sender, NoteEventArgs e)
        {
            try
            {
                SetHandled(e);

                // EditingKeys is cleared before the OnEditing check, so the keyboard highlight
                // does not linger even when the edit is rejected.
                MainWindow.Model.Keyboard.EditingKeys.Clear();

                if (OnEditing())
                {
                    return;
                }

                ResetNoteBoundsY();
                SetVolumeVisivility(true);

                // movingNote and movingNoteBounds come from NoteClickStarted, so this handler
                // relies on that press handler having run first.
                movingNote.MinBoundX = movingNoteBounds.leftBound;
                movingNote.MaxBoundX = movingNoteBounds.rightBound;

                if (!Keyboard.IsKeyDown(Key.LeftShift) &&
                    !Keyboard.IsKeyDown(Key.RightShift) &&
                    !Keyboard.IsKeyDown(Key.LeftCtrl) &&
                    !Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    foreach (var part in MainWindow.Model.Editor.Score.Parts)
                    {
                        for (var tick = 0; tick < part.Notes.Count; tick = ModelUtil.GetNoteEndPosition(part, tick) + 1)
                        {
                            if (part.Notes[tick] != MainWindow.Model.Editor.Score.Parts[e.Location.Part].Notes[e.Location.Tick] && part.Notes[tick] != null)
                            {
                                ModelUtil.SetSelection(false, part, tick);
                            }
                        }
                    }

                    MainWindow.Model.Editor.ActivePart = e.Location.Part;
                    // The cursor goes to the note's first tick, not to the tick that was clicked
                    // inside a long note.
                    MainWindow.Model.Editor.Cursor = ModelUtil.GetNoteStartPosition(MainWindow.Model.Editor.Score.Parts[e.Location.Part], e.Location.Tick);

                    UpdateViews(
                        UpdateViewControlPanel,
                        UpdateViewNoteZIndex,
                        UpdateViewSelections,
                        UpdateViewCursor);
                }
                else if (Keyboard.IsKeyDown(Key.LeftShift) ||
                    Keyboard.IsKeyDown(Key.RightShift))
                {
                    // Searches backwards from the tick just before the clicked note's start for
                    // the nearest selected note in the same part. previousPosition receives that
                    // note's start tick, or stays -1 if none is found.
                    var previousPosition = -1;

                    for (var tick = ModelUtil.GetNoteStartPosition(MainWindow.Model.Editor.Score.Parts[e.Location.Part], e.Location.Tick) - 1; tick >= 0; tick--)
                    {
                        var note = MainWindow.Model.Editor.Score.Parts[e.Location.Part].Notes[tick];

                        if (note != null && note.Selected)
                        {
                            previousPosition = ModelUtil.GetNoteStartPosition(MainWindow.Model.Editor.Score.Parts[e.Location.Part], tick);
                            break;
                        }
                    }

                    var nextPosition = -1;

                    // Searches forwards from the tick after the clicked note's end. nextPosition
                    // receives the end tick of the nearest selected note, or stays -1.
                    for (var tick = ModelUtil.GetNoteEndPosition(MainWindow.Model.Editor.Score.Parts[e.Location.Part], e.Location.Tick) + 1; tick < MainWindow.Model.Editor.Score.Parts[e.Location.Part].Notes.Count; tick++)
                    {
                        var note = MainWindow.Model.Editor.Score.Parts[e.Location.Part].Notes[tick];

                        if (note != null && note.Selected)
                        {
                            nextPosition = ModelUtil.GetNoteEndPosition(MainWindow.Model.Editor.Score.Parts[e.Location.Part], tick);
                            break;
                        }
                    }

                    // If selected notes lie on both sides, the clicked note is inside the existing
                    // range. The selection then shrinks to the clicked note alone, across all
                    // parts.
                    if (previousPosition >= 0 && nextPosition >= 0)
                    {
                        foreach (var part in MainWindow.Model.Editor.Score.Parts)
                        {
                            for (var tick = 0; tick < part.Notes.Count; tick = ModelUtil.GetNoteEndPosition(part, tick) + 1)
                            {
                                if (part.Notes[tick] != MainWindow.Model.Editor.Score.Parts[e.Location.Part].Notes[e.Location.Tick] && part.Notes[tick] != null)
                                {
                                    ModelUtil.SetSelection(false, part, tick);
                                }
                            }
                        }
                    }
                    else if (previousPosition >= 0)
                    {
                        // With only an earlier selection, every note from previousPosition up to
                        // the clicked tick is selected. For example, with a selected note at 0–3,
                        // a note at 4–7 and a click on the note at 8, ticks 4–7 become selected;
                        // tick 8 was already selected when the button went down.
                        var part = MainWindow.Model.Editor.Score.Parts[e.Location.Part];
                        var tick = previousPosition;

                        while (tick < e.Location.Tick)
                        {
                            if (part.Notes[tick] != null)
                            {
                                ModelUtil.SetSelection(true, part, tick);
                            }

                            // Steps to the tick after the current note's end, so a long note is
                            // selected once rather than once per tick.
                            tick = ModelUtil.GetNoteEndPosition(part, tick) + 1;
                        }
                    }
                    else if (nextPosition >= 0)
                    {
                        // With only a later selection, notes from the clicked tick up to, but not
                        // including, nextPosition are selected. The note that ends at nextPosition
                        // is already selected.
                        var part = MainWindow.Model.Editor.Score.Parts[e.Location.Part];
                        var tick = e.Location.Tick;

                        while (tick < nextPosition)
                        {
                            if (part.Notes[tick] != null)
                            {
                                ModelUtil.SetSelection(true, part, tick);
                            }

                            tick = ModelUtil.GetNoteEndPosition(part, tick) + 1;
                        }
                    }

                    UpdateViews(
                        UpdateViewSelections,
                        UpdateViewCursor);
                }
                else if (Keyboard.IsKeyDown(Key.LeftCtrl) ||
                    Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    // NoteClickStarted has already selected this note; other selections in any
                    // part are left as they are.
                    ModelUtil.SetSelection(true, MainWindow.Model.Editor.Score.Parts[e.Location.Part], e.Location.Tick);

                    UpdateViews(
                        UpdateViewSelections,
                        UpdateViewCursor);
                }

                OnEditCompleted();
            }
            catch (Exception exception)
            {
                MainWindow.ShowExceptionDialog(exception, MainWindow.Instance);
            }
        }

        /// <summary>
        /// Start of a drag. It measures the canvas bounding box of all selected note controls and
        /// puts the distinct keys of the selected notes into EditingKeys. It then narrows
        /// movingNote's bounds by how far the group spreads around it, so the dragged note cannot
        /// push any selected note past the allowed area. Last, it refreshes the chord suggestions.
        /// </summary>
        private async void NoteMoveStarted(object sender, NoteEventArgs e)
        {
            try
            {
                SetHandled(e);

                ResetNoteBoundsY();

                MainWindow.Model.Keyboard.EditingKeys.Clear();

                // Running total of key steps over the whole drag. NoteMoving adds to it and
                // NoteMoveCompleted applies it to the model.
                movingKeysDelta = 0;

                var minX = double.MaxValue;
                var maxX = double.MinValue;
                var minY = double.MaxValue;
                var maxY = double.MinValue;

                for (int part = 0; part < MainWindow.Model.Editor.Score.Parts.Count; part++)
                {
                    for (var tick = 0; tick < MainWindow.Model.Editor.Score.Parts[part].Notes.Count; tick = ModelUtil.GetNoteEndPosition(MainWindow.Model.Editor.Score.Parts[part], tick) + 1)
                    {
                        if (MainWindow.Model.Editor.Score.Parts[part].Notes[tick] != null && MainWindow.Model.Editor.Score.Parts[part].Notes[tick].Selected)
                        {
                            // notes maps a Location (part and start tick) to that note's control,
                            // so every selected note found by this loop has an entry.
                            var movedNote = notes[new Location { Part = part, Tick = tick }];

                            minX = Math.Min(Canvas.GetLeft(movedNote), minX);
                            maxX = Math.Max(Canvas.GetLeft(movedNote), maxX);
                            minY = Math.Min(Canvas.GetTop(movedNote), minY);
                            maxY = Math.Max(Canvas.GetTop(movedNote), maxY);

                            // A key is added only once, even when several selected notes share it.
                            if (!MainWindow.Model.Keyboard.EditingKeys.Contains(MainWindow.Model.Editor.Score.Parts[part].Notes[tick].Key))
                            {
                                MainWindow.Model.Keyboard.EditingKeys.Add(MainWindow.Model.Editor.Score.Parts[part].Notes[tick].Key);
                            }
                        }
                    }
                }

                if (OnEditStarted())
                {
                    UpdateViews(
                        UpdateViewNotes,
                        UpdateViewSelections,
                        UpdateViewVolumes);

                    // EditingKeys is cleared after the redraw, because it was filled above before
                    // the OnEditStarted check.
                    MainWindow.Model.Keyboard.EditingKeys.Clear();
                    return;
                }

                // Example: movingNote's left is 100, the leftmost selected note's left is 60 and
                // MinBoundX is 0, so MinBoundX becomes 40; when the dragged note reaches 40, the
                // leftmost note reaches 0. MaxBoundX shrinks in the same way by the distance to
                // the rightmost selected note.
                movingNote.MinBoundX += Canvas.GetLeft(movingNote) - minX;
                movingNote.MaxBoundX -= maxX - Canvas.GetLeft(movingNote);
                // The Y bounds are offset in the same way, by the distances to the topmost and
                // bottommost selected notes, so the whole group stays between GetY(0) and
                // GetY(107).
                movingNote.MinBoundY = Canvas.GetTop(movingNote) - (minY - GetY(0));
                movingNote.MaxBoundY = Canvas.GetTop(movingNote) + (GetY(107) - maxY);

                await MainWindow.Instance.UpdateChordSuggectionsWithoutSelectedNote();
            }
            catch (Exception exception)
            {
                MainWindow.ShowExceptionDialog(exception, MainWindow.Instance);
            }
        }

        /// <summary>
        /// One drag step. Every other selected note (the dragged one is excluded) is tested at its
        /// position plus e.PixsDeltaX and e.PixsDeltaY. Only if all of them fit are EditingKeys
        /// shifted by e.KeysDelta and those controls moved by the same pixel delta. This handler
        /// never repositions the dragged note's own control.
        /// </summary>
        private async void NoteMoving(object sender, NoteMoveEventArgs e)
        {
            try
            {
                SetHandled(e);

                var movable = true;

                for (int part = 0; part < MainWindow.Model.Editor.Score.Parts.Count; part++)
                {
                    for (var tick = 0; tick < MainWindow.Model.Editor.Score.Parts[part].Notes.Count; tick = ModelUtil.GetNoteEndPosition(MainWindow.Model.Editor.Score.Parts[part], tick) + 1)
                    {
                        if (MainWindow.Model.Editor.Score.Parts[part].Notes[tick] != MainWindow.Model.Editor.Score.Parts[e.Location.Part].Notes[e.Location.Tick] && MainWindow.Model.Editor.Score.Parts[part].Notes[tick] != null && MainWindow.Model.Editor.Score.Parts[part].Notes[tick].Selected)
                        {
                            var movableNote = notes[new Location { Part = part, Tick = tick }];

                            // The vertical limit is the canvas, from 0 to canvasEditor.Height. The
                            // horizontal limit is the note's own MinBoundX and MaxBoundX, checked
                            // against both its left edge and its right edge (left + Width).
                            if (!(0 <= Canvas.GetTop(movableNote) + e.PixsDeltaY &&
                                Canvas.GetTop(movableNote) + e.PixsDeltaY + movableNote.Height <= canvasEditor.Height &&
                                movableNote.MinBoundX <= Canvas.GetLeft(movableNote) + e.PixsDeltaX &&
                                Canvas.GetLeft(movableNote) + e.PixsDeltaX + movableNote.Width <= movableNote.MaxBoundX))
                            {
                                movable = false;
                                break;
                            }
                        }
                    }
                }

                if (movable)
                {
                    for (int i = 0; i < MainWindow.Model.Keyboard.EditingKeys.Count; i++)
                    {
                        // The keyboard highlight follows the group's pitch as it changes.
                        MainWindow.Model.Keyboard.EditingKeys[i] += e.KeysDelta;
                    }
                }

                if (OnEditing())
                {
                    UpdateViews(
                        UpdateViewNotes,
                        UpdateViewSelections,
                        UpdateViewVolumes);

                    MainWindow.Model.Keyboard.EditingKeys.Clear();
                    return;
                }

                // Adds this step's key change to the running total used for the preview pitch and,
                // when the drag ends, by NoteMoveCompleted.
                movingKeysDelta += e.KeysDelta;

                if (movable)
                {
                    for (int part = 0; part < MainWindow.Model.Editor.Score.Parts.Count; part++)
                    {
                        for (var tick = 0; tick < MainWindow.Model.Editor.Score.Parts[part].Notes.Count; tick = ModelUtil.GetNoteEndPosition(MainWindow.Model.Editor.Score.Parts[part], tick) + 1)
                        {
                            if (MainWindow.Model.Editor.Score.Parts[part].Notes[tick] != MainWindow.Model.Editor.Score.Parts[e.Location.Part].Notes[e.Location.Tick] && MainWindow.Model.Editor.Score.Parts[part].Notes[tick] != null && MainWindow.Model.Editor.Score.Parts[part].Notes[tick].Selected)
                            {
                                var movedNote = notes[new Location { Part = part, Tick = tick }];

                                Canvas.SetLeft(movedNote, Canvas.GetLeft(movedNote) + e.PixsDeltaX);
                                Canvas.SetTop(movedNote, Canvas.GetTop(movedNote) + e.PixsDeltaY);
                            }
                        }
                    }

                    // Plays only when the pitch changes. It uses the dragged note's stored key
                    // plus the running total; for example, key 60 after three upward steps plays
                    // 63.
                    if (e.KeysDelta != 0)
                    {
                        var draggedPart = MainWindow.Model.Editor.Score.Parts[e.Location.Part];
                        await Sound.PlaySimpleNote(draggedPart.Notes[e.Location.Tick].Key + movingKeysDelta, draggedPart.Notes[e.Location.Tick].Volume, NoteType.Whole, draggedPart.Instrument);
                    }
                }
            }
            catch (Exception exception)
            {
                MainWindow.ShowExceptionDialog(exception, MainWindow.Instance);
            }
        }

        /// <summary>
        /// End of a drag. It applies movingKeysDelta to every selected note and restores
        /// movingNote's X bounds. It then moves the selected notes of each part by e.TicksDelta in
        /// time, sets ActivePart and Cursor, tidies up the note lists, redraws the views and may
        /// append bars.
        /// </summary>
        private void NoteMoveCompleted(object sender, NoteMoveEventArgs e)
        {
            try
            {
                SetHandled(e);

                MainWindow.Model.Keyboard.EditingKeys.Clear();

                if (OnEditing())
                {
                    UpdateViews(
                        UpdateViewNotes,
                        UpdateViewSelections,
                        UpdateViewVolumes);
                    return;
                }

                ResetNoteBoundsY();
                SetVolumeVisivility(true);

                for (int part = 0; part < MainWindow.Model.Editor.Score.Parts.Count; part++)
                {
                    for (var tick = 0; tick < MainWindow.Model.Editor.Score.Parts[part].Notes.Count; tick = ModelUtil.GetNoteEndPosition(MainWindow.Model.Editor.Score.Parts[part], tick) + 1)
                    {
                        if (MainWindow.Model.Editor.Score.Parts[part].Notes[tick] != null && MainWindow.Model.Editor.Score.Parts[part].Notes[tick].Selected)
                        {
                            // Keys are changed before the time shift, so the clones made below
                            // already carry the new keys.
                            ModelUtil.SetKey(MainWindow.Model.Editor.Score.Parts[part].Notes[tick].Key + movingKeysDelta, MainWindow.Model.Editor.Score.Parts[part], tick);
                        }
                    }
                }

                movingNote.MinBoundX = movingNoteBounds.leftBound;
                movingNote.MaxBoundX = movingNoteBounds.rightBound;

                for (int part = 0; part < MainWindow.Model.Editor.Score.Parts.Count; part++)
                {
                    // This local notes is the part's cloned tick list and hides the notes control
                    // map inside this loop. Working on a clone lets the live part be cleared
                    // below.
                    var notes = MainWindow.Model.Editor.Score.Parts[part].Clone().Notes;

                    // Nulling the unselected notes leaves a list that holds only the selected
                    // notes, each still at its old ticks.
                    for (int tick = 0; tick < notes.Count; tick++)
                    {
                        if (notes[tick] != null && !notes[tick].Selected)
                        {
                            notes[tick] = null;
                        }
                    }

                    // Parts without any selected note are skipped and stay unchanged.
                    if (notes.Any(n => n != null))
                    {
                        // Inserting nulls at the front and then removing the same number from the
                        // end keeps the list length and moves every note later. For example, with
                        // length 8, a note at ticks 2–3 and TicksDelta 2, the note ends up at 4–5;
                        // anything pushed past the end is dropped.
                        if (e.TicksDelta > 0)
                        {
                            for (int i = 0; i < e.TicksDelta; i++)
                            {
                                notes.Insert(0, null);
                            }
                            for (int i = 0; i < e.TicksDelta; i++)
                            {
                                notes.RemoveAt(notes.Count - 1);
                            }
                        }
                        else
                        {
                            // For a negative delta, nulls are appended and the same number removed
                            // from the front, so notes move earlier and any pushed before tick 0
                            // are dropped.
                            for (int i = 0; i < -e.TicksDelta; i++)
                            {
                                notes.Add(null);
                            }
                            for (int i = 0; i < -e.TicksDelta; i++)
                            {
                                notes.RemoveAt(0);
                            }
                        }

                        // The selected notes are removed from their old positions first, so none
                        // remains behind after the moved copy is written.
                        for (var tick = 0; tick < MainWindow.Model.Editor.Score.Parts[part].Notes.Count; tick++)
                        {
                            if (MainWindow.Model.Editor.Score.Parts[part].Notes[tick] != null && MainWindow.Model.Editor.Score.Parts[part].Notes[tick].Selected)
                            {
                                MainWindow.Model.Editor.Score.Parts[part].Notes[tick] = null;
                            }
                        }

                        // Moved notes are written over whatever occupies the target ticks, tick by
                        // tick, so part of an unselected note there can be overwritten.
                        for (var tick = 0; tick < notes.Count; tick++)
                        {
                            if (notes[tick] != null)
                            {
                                MainWindow.Model.Editor.Score.Parts[part].Notes[tick] = notes[tick];
                            }
                        }
                    }
                }

                MainWindow.Model.Editor.ActivePart = e.Location.Part;
                // The cursor goes to the start of the dragged note at its new position,
                // e.Location.Tick + e.TicksDelta.
                MainWindow.Model.Editor.Cursor = ModelUtil.GetNoteStartPosition(MainWindow.Model.Editor.Score.Parts[e.Location.Part], e.Location.Tick + e.TicksDelta);

                // Runs once all parts are rewritten, because a partial overwrite can leave ticks
                // of one note object on both sides of another note.
                ModelUtil.SplitSeparatedSameNotes(MainWindow.Model);

                if (MainWindow.Model.BasicSetting.FixInvalidLengthNotes)
                {
                    ModelUtil.FixInvalidLengthNotes(MainWindow.Model);
                }

                UpdateViews(
                    UpdateViewControlPanel,
                    UpdateViewNotes,
                    UpdateViewSelections,
                    UpdateViewCursor,
                    UpdateViewVolumes);

                // Runs after the redraw, so the score can grow once the dropped notes are in
                // place.
                AppendBarsIfNeed();

                OnEditCompleted();
            }
            catch (Exception exception)
            {
                MainWindow.ShowExceptionDialog(exception, MainWindow.Instance);
            }
        }

        /// <summary>
        /// When ExistsFilledPart returns true, appends 32 bars and redraws every view that depends
        /// on the score's length. Called at the end of a move and of a resize.
        /// </summary>
        private void AppendBarsIfNeed()
        {
            if (ModelUtil.ExistsFilledPart(MainWindow.Model))
            {
                ModelUtil.AppendBars(32, MainWindow.Model);

                UpdateViews(
                    UpdateViewHeader,
                    UpdateViewBackground,
                    UpdateViewNotes,
                    UpdateViewSelections,
                    UpdateViewCursor,
                    UpdateViewTempos,
                    UpdateViewVolumes,
                    UpdateViewComments);
            }
        }

        /// <summary>
        /// Start of a note resize. EditingKeys holds only this note's key, and every other note in
        /// every part is deselected. The note control's z-index is raised to 2000, so it draws
        /// above its neighbours while being stretched.
        /// </summary>
        private void NoteResizeStarted(object sender, NoteEventArgs e)
        {
            try
            {
                SetHandled(e);

                MainWindow.Model.Keyboard.EditingKeys.Clear();
                MainWindow.Model.Keyboard.EditingKeys.Add(MainWindow.Model.Editor.Score.Parts[e.Location.Part].Notes[e.Location.Tick].Key);

                if (OnEditStarted())
                {
                    UpdateViews(
                        UpdateViewNotes,
                        UpdateViewSelections,
                        UpdateViewVolumes);

                    MainWindow.Model.Keyboard.EditingKeys.Clear();
                    return;
                }

                ResetNoteBoundsY();

                foreach (var part in MainWindow.Model.Editor.Score.Parts)
                {
                    for (var tick = 0; tick < part.Notes.Count; tick = ModelUtil.GetNoteEndPosition(part, tick) + 1)
                    {
                        if (part.Notes[tick] != MainWindow.Model.Editor.Score.Parts[e.Location.Part].Notes[e.Location.Tick] && part.Notes[tick] != null)
                        {
                            ModelUtil.SetSelection(false, part, tick);
                        }
                    }
                }

                Panel.SetZIndex(notes[e.Location], 2000);

                UpdateViews(
                    UpdateViewSelections);
            }
            catch (Exception exception)
            {
                MainWindow.ShowExceptionDialog(exception, MainWindow.Instance);
            }
        }

        /// <summary>
        /// Handles only a blocked edit during resizing; otherwise nothing changes in the model
        /// until NoteResizeCompleted.
        /// </summary>
        private void NoteResizing(object sender, NoteResizeEventArgs e)
        {
            try
            {
                SetHandled(e);

                if (OnEditing())
                {
                    UpdateViews(
                        UpdateViewNotes,
                        UpdateViewSelections,
                        UpdateViewVolumes);

                    MainWindow.Model.Keyboard.EditingKeys.Clear();
                    return;
                }
            }
            catch (Exception exception)
            {
                MainWindow.ShowExceptionDialog(exception, MainWindow.Instance);
            }
        }

        /// <summary>
        /// End of a resize. It compares e.TickLength with the note's current span and trims or
        /// extends the note's last ticks to match, then sets ActivePart and Cursor, redraws the
        /// views and may append bars.
        /// </summary>
        private void NoteResizeCompleted(object sender, NoteResizeEventArgs e)
        {
            try
            {
                SetHandled(e);

                MainWindow.Model.Keyboard.EditingKeys.Clear();

                if (OnEditing())
                {
                    UpdateViews(
                        UpdateViewNotes,
                        UpdateViewSelections,
                        UpdateViewVolumes);
                    return;
                }

                ResetNoteBoundsY();
                SetVolumeVisivility(true);

                var part = MainWindow.Model.Editor.Score.Parts[e.Location.Part];
                // The span is inclusive: a note at ticks 4–11 has length 11 − 4 + 1 = 8.
                var originalLength = ModelUtil.GetNoteEndPosition(part, e.Location.Tick) - ModelUtil.GetNoteStartPosition(part, e.Location.Tick) + 1;

                if (e.TickLength < originalLength)
                {
                    // Shrinking clears ticks backwards from the end. For example, a note at 4–11
                    // with TickLength 5 has 3 ticks removed (11, 10 and 9), leaving 4–8.
                    var deleteLength = originalLength - e.TickLength;

                    var deletedTick = ModelUtil.GetNoteEndPosition(part, e.Location.Tick);

                    for (var i = 0; i < deleteLength; i++)
                    {
                        part.Notes[deletedTick] = null;
                        deletedTick--;
                    }
                }
                else if (originalLength < e.TickLength)
                {
                    var note = part.Notes[e.Location.Tick];
                    // Growing writes the same note object into the ticks after its end,
                    // overwriting anything there. For example, a note at 0–3 with TickLength 6
                    // also fills ticks 4 and 5.
                    var appendLength = e.TickLength - originalLength;

                    var appendedTick = ModelUtil.GetNoteEndPosition(part, e.Location.Tick) + 1;

                    for (var i = 0; i < appendLength; i++)
                    {
                        part.Notes[appendedTick] = note;
                        appendedTick++;
                    }
                }

                if (MainWindow.Model.BasicSetting.FixInvalidLengthNotes)
                {
                    ModelUtil.FixInvalidLengthNotes(MainWindow.Model);
                }

                MainWindow.Model.Editor.ActivePart = e.Location.Part;
                // The cursor goes to the resized note's first tick.
                MainWindow.Model.Editor.Cursor = ModelUtil.GetNoteStartPosition(MainWindow.Model.Editor.Score.Parts[e.Location.Part], e.Location.Tick);

                UpdateViews(
                    UpdateViewControlPanel,
                    UpdateViewNotes,
                    UpdateViewSelections,
                    UpdateViewVolumes,
                    UpdateViewCursor);

                AppendBarsIfNeed();

                OnEditCompleted();
            }
            catch (Exception exception)
            {
                MainWindow.ShowExceptionDialog(exception, MainWindow.Instance);
            }
        }

        /// <summary>
        /// Mouse press on empty canvas, which starts drawing a new note. The Y position is snapped
        /// to the nearest row and turned into a key clamped to 0–107. A selection-coloured
        /// rectangle named "insert", one note-type width wide, is placed at the snapped column, its
        /// origin is saved in insertStartPoint for NoteInsertLengthChanged, and the key is played.
        /// </summary>
        private async void NoteInsertStarted(object sender, MouseEventArgs e)
        {
            try
            {
                SetHandled(e);

                var point = e.GetPosition(canvasEditor);

                // Example: with NoteHeight 10, Y 23 rounds to row 2, so y is 20 and key is 108 − 2
                // − 1 = 105. Rows beyond the top or bottom give keys outside the range, which are
                // clamped to 107 or 0.
                var y = NoteHeight * Math.Round(point.Y / NoteHeight, MidpointRounding.AwayFromZero);
                var key = (int)(108 - y / NoteHeight - 1);

                if (key < 0)
                {
                    key = 0;
                }
                if (key >= 108)
                {
                    key = 107;
                }

                MainWindow.Model.Keyboard.EditingKeys.Clear();
                MainWindow.Model.Keyboard.EditingKeys.Add(key);

                if (OnEditStarted())
                {
                    UpdateViews(
                        UpdateViewSelections);

                    MainWindow.Model.Keyboard.EditingKeys.Clear();
                    return;
                }

                ResetNoteBoundsY();
                SetVolumeVisivility(false);

                // The width is PixsInTick times the integer value of the current NoteType, and x
                // snaps down to a whole width. For example, with a width of 8, X 21 gives 8 × 2 =
                // 16.
                var width = PixsInTick * ((int)MainWindow.Model.Editor.NoteType);
                var x = width * Math.Truncate(point.X / width);

                var insertRect = new Rectangle()
                {
                    Fill = GradationBrush.From(GlobalConst.SelectionColor),
                    Width = width,
                    Height = NoteHeight,
                    RadiusX = 3,
                    RadiusY = double.MaxValue,
                    Name = "insert"
                };
                Canvas.SetLeft(insertRect, x);
                Canvas.SetTop(insertRect, y);
                // Z-index 2000 keeps the rectangle drawn above the existing notes.
                Panel.SetZIndex(insertRect, 2000);
                canvasEditor.Children.Add(insertRect);

                insertStartPoint = new Point(x, y);
                await Sound.PlaySimpleNote(key, MainWindow.Model.Editor.DefaultVolume, NoteType.Whole, MainWindow.Model.Editor.Score.Parts[MainWindow.Model.Editor.ActivePart].Instrument);
            }
            catch (Exception exception)
            {
                MainWindow.ShowExceptionDialog(exception, MainWindow.Instance);
            }
        }

        /// <summary>
        /// Mouse move while drawing a new note; it does nothing until NoteInsertStarted has set
        /// insertStartPoint. It re-snaps the key, moves the rectangle to the new row, plays the key
        /// when the row changes, and stretches the width in whole note-type steps.
        /// </summary>
        private async void NoteInsertLengthChanged(object sender, MouseEventArgs e)
        {
            try
            {
                if (!insertStartPoint.HasValue)
                {
                    return;
                }

                var point = e.GetPosition(canvasEditor);

                var y = NoteHeight * Math.Round(point.Y / NoteHeight, MidpointRounding.AwayFromZero);
                var key = (int)(108 - y / NoteHeight - 1);

                if (key < 0)
                {
                    key = 0;
                }
                if (key >= 108)
                {
                    key = 107;
                }

                MainWindow.Model.Keyboard.EditingKeys.Clear();
                MainWindow.Model.Keyboard.EditingKeys.Add(key);

                if (OnEditing())
                {
                    UpdateViews(
                        UpdateViewSelections);

                    MainWindow.Model.Keyboard.EditingKeys.Clear();
                    return;
                }

                Rectangle insertRect = null;

                // Finds the rectangle by the name NoteInsertStarted gave it.
                foreach (var child in canvasEditor.Children)
                {
                    insertRect = child as Rectangle;

                    if (insertRect != null && insertRect.Name == "insert")
                    {
                        break;
                    }
                }

                // The old top is compared before SetTop, so the sound plays only when the row
                // actually changes.
                if (Canvas.GetTop(insertRect) != y)
                {
                    await Sound.PlaySimpleNote(key, MainWindow.Model.Editor.DefaultVolume, NoteType.Whole, MainWindow.Model.Editor.Score.Parts[MainWindow.Model.Editor.ActivePart].Instrument);
                }
                Canvas.SetTop(insertRect, y);

                var xdelta = point.X - insertStartPoint.Value.X;

                if (xdelta > 0)
                {
                    var width = PixsInTick * ((int)MainWindow.Model.Editor.NoteType);
                    // The width rounds up to whole steps. For example, with a step of 8, xdelta 9
                    // gives 16 and xdelta 16 also gives 16.
                    insertRect.Width = width * Math.Ceiling(xdelta / width);
                }
                else
                {
                    insertRect.Width = 1; // if width is 0, the cursor cannot return to previous location
                }
            }
            catch (Exception exception)
            {
                MainWindow.ShowExceptionDialog(exception, MainWindow.Instance);
            }
        }
    }
}
