/*
 * Handles the score editor's mouse and context-menu actions that insert a note, select notes by
 * dragging or from the menu, change a note's volume, and copy, cut or paste notes through the
 * clipboard as MML text. Most handlers mark the event handled and stop when OnEditStarted or
 * OnEditing returns true. They then change MainWindow.Model, redraw the affected views through
 * UpdateViews and finish with OnEditCompleted, while exceptions go to
 * MainWindow.ShowExceptionDialog. The drag handlers share the insertStartPoint and
 * selectionStartPoint fields and the canvas rectangles named "insert" and "selection". Move and
 * end handlers act only while the matching point is set, and the end handlers clear it. The
 * clipboard helpers return null on success or a message that OnErrorCausedIfNeed turns into an
 * ErrorCaused event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Runtime.InteropServices;

namespace NekoChord
{
    /// <summary>
    /// 曲エディターのウィンドウデータです。
    /// </summary>
    partial class ScoreEditor : Grid
    {
        /// <summary>
        /// ノートの挿入を確定する時に実行されます。
        /// ノートを挿入します。
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントのデータ</param>
        private void NoteInsertCompleted(object sender, MouseEventArgs e)
        {
            // Finishes the insert gesture. It takes the pitch from the mouse Y and the start and
            // length from the "insert" rectangle snapped to the current NoteType. It then writes
            // the note, deselects everything, normalizes the score and moves the cursor to the new
            // note.
            try
            {
                this.SetHandled(e);

                // Without a recorded insert start point no insert gesture is in progress, so the
                // release is ignored.
                if (!this.insertStartPoint.HasValue)
                {
                    return;
                }

                // The editing keys are cleared before the OnEditing check, so they are cleared
                // even when the insert is then abandoned.
                MainWindow.Model.Keyboard.EditingKeys.Clear(); 
                
                // When OnEditing returns true, only the selection view is redrawn, and the insert
                // rectangle and insertStartPoint are left in place.
                if (this.OnEditing())
                {
                    this.UpdateViews(this.UpdateViewSelections);
                    return;
                }
                
                this.ResetNoteBoundsY();
                this.SetVolumeVisivility(true);

                // ノート挿入用の領域を探す。
                Rectangle rect = null;
                // Looks for the canvas Rectangle named "insert" that the insert gesture drew,
                // stopping at the first one found.
                foreach (var child in this.canvasEditor.Children)
                {
                    rect = child as Rectangle;
                    if (rect != null)
                    {
                        if (rect.Name == "insert")
                        {
                            break;
                        }
                    }
                }

                // マウスの位置（y軸）から音程を割り出し destToneが新たなノートに当たる。
                var destPoint = e.GetPosition(this.canvasEditor);
                // Snaps the mouse Y to the nearest row boundary, rounding halves away from zero.
                // With a NoteHeight of 10 and a Y of 237, 23.7 rounds to 24 and y becomes 240.
                var y = NoteHeight * Math.Round(destPoint.Y / NoteHeight, MidpointRounding.AwayFromZero);
                // Rows count down from the top, so the tone is 108 minus the row index minus one;
                // continuing the example, 108 - 24 - 1 gives 83.
                var destTone = (int)(108 - y / NoteHeight - 1);

                // A Y below the lowest row gives a negative tone, which is raised to 0.
                if (destTone < 0)
                {
                    destTone = 0;
                }

                // A Y above the canvas top gives a row index of -1 or less and a tone of 108 or
                // more, which is capped at 107, so tones stay within 0 to 107.
                if (destTone >= 108)
                {
                    destTone = 107;
                }

                // Rectangleとして表したノートの位置から、ノート挿入位置とノート長さを割り出す。
                var destStartPos = (int)Math.Round((Canvas.GetLeft(rect) / PixsInTick) / (int)MainWindow.Model.Editor.NoteType, MidpointRounding.AwayFromZero) * (int)MainWindow.Model.Editor.NoteType;
                // Like the start just above, the length is the rectangle size in ticks snapped to
                // a multiple of NoteType. With PixsInTick 2 and NoteType 4, a Left of 50 is 25
                // ticks, 6.25 steps, rounded to 6, so the start is 24. A Width of 30 is 15 ticks,
                // 3.75 steps, rounded to 4, so the length is 16. A width under half a step rounds
                // to 0 and nothing is written.
                var destNoteLength = (int)Math.Round((rect.Width / PixsInTick) / (int)MainWindow.Model.Editor.NoteType, MidpointRounding.AwayFromZero) * (int)MainWindow.Model.Editor.NoteType;

                // 新しいノートを生成し、この要素に挿入する。
                var note = new Note(destTone, MainWindow.Model.Editor.DefaultVolume, false);

                // The same Note object is stored in every tick slot from the start through start +
                // length - 1, so a length of 16 at 24 fills slots 24 to 39 of the active part,
                // overwriting whatever was there.
                for (int i = 0; i < destNoteLength; i++)
                {
                    MainWindow.Model.Editor.Score.Parts[MainWindow.Model.Editor.ActivePart].Notes[destStartPos + i] = note;
                }

                // 全ノートの選択を解除する。
                foreach (var part in MainWindow.Model.Editor.Score.Parts)
                {
                    // The step jumps to one past the end position ModelUtil reports for slot i, so
                    // a multi-tick note is visited at its first slot instead of at every tick.
                    for (int i = 0; i < part.Notes.Count; i = ModelUtil.GetNoteEndPosition(part, i) + 1)
                    {
                        if (part.Notes[i] != null)
                        {
                            ModelUtil.SetSelection(false, part, i);
                        }
                    }
                }

                // The score is normalized after the write and the deselection.
                // SplitSeparatedSameNotes runs unconditionally, and FixInvalidLengthNotes runs
                // only when the basic setting enables it.
                ModelUtil.SplitSeparatedSameNotes(MainWindow.Model);
                if (MainWindow.Model.BasicSetting.FixInvalidLengthNotes)
                {
                    ModelUtil.FixInvalidLengthNotes(MainWindow.Model);
                }

                // The cursor moves to the new note's start tick, which is also where PasteNotes
                // begins writing.
                MainWindow.Model.Editor.Cursor = destStartPos;

                // 挿入用のノートを挿入を確定
                this.canvasEditor.Children.Remove(rect);
                // Clearing the start point ends the gesture, so later releases are ignored by the
                // HasValue check at the top.
                this.insertStartPoint = null;

                // Notes, selections, volumes and the cursor all changed, so all four views are
                // refreshed before AppendBarsIfNeed and OnEditCompleted.
                this.UpdateViews(UpdateViewNotes, this.UpdateViewSelections, this.UpdateViewVolumes, this.UpdateViewCursor);
                this.AppendBarsIfNeed();
                this.OnEditCompleted();
                return;
            }
            catch (Exception ex)
            {
                // Any failure is shown in a dialog owned by the main window instead of propagating
                // out of the event handler.
                MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
            }
        }

        /// <summary>
        /// 範囲選択を開始します。
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントのデータ</param>
        private void RangeSelectionStarted(object sender, MouseButtonEventArgs e)
        {
            // Begins a drag selection. When OnEditStarted returns true nothing changes. Otherwise
            // the previous selection rectangle is removed, and the press position becomes the
            // anchor that RangeSelectionMoved reads.
            try
            {
                this.SetHandled(e);

                if (this.OnEditStarted())
                {
                    return;
                }
                // The anchor is cleared before the old rectangle is searched, so a failure in the
                // steps below leaves no half-started drag for RangeSelectionMoved to act on.
                this.selectionStartPoint = null;

                // 前回の範囲選択を初期化する。
                Rectangle rect = null;
                // The handlers here remove the selection rectangle before adding another, so the
                // first Rectangle named "selection" is the one to drop.
                foreach (var child in this.canvasEditor.Children)
                {
                    var childRect = child as Rectangle;
                    if (childRect != null &&
                        childRect.Name == "selection")
                    {
                        rect = childRect;
                        break;
                    }
                }

                if (rect != null)
                {
                    this.canvasEditor.Children.Remove(rect);
                }

                // The anchor is kept in canvas coordinates so it can be compared with later
                // GetPosition results and with note centers on the same canvas.
                this.selectionStartPoint = e.GetPosition(this.canvasEditor);
                return;
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
            }
        }

        /// <summary>
        /// 選択範囲を更新し、範囲内のノートを選択します。
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントのデータ</param>
        private void RangeSelectionMoved(object sender, MouseEventArgs e)
        {
            // Redraws the dashed selection rectangle between the anchor and the current mouse
            // position, and reselects exactly the notes whose centers fall inside it.
            try
            {
                this.SetHandled(e);

                // Mouse moves without an anchor, such as plain hovering, do nothing.
                if (!this.selectionStartPoint.HasValue)
                {
                    return;
                }

                if (this.OnEditing())
                {    
                    return;
                }

                // 前回の範囲選択を初期化する。
                Rectangle rect = null;
                // The rectangle from the previous move is removed and a fresh one added below, so
                // one selection rectangle exists on the canvas at a time.
                foreach (var child in this.canvasEditor.Children)
                {
                    var childRect = child as Rectangle;
                    if (childRect != null &&
                        childRect.Name == "selection")
                    {
                        rect = childRect;
                        break;
                    }
                }

                if (rect != null)
                {
                    this.canvasEditor.Children.Remove(rect);
                }

                // 全ノートの選択を解除する。
                foreach (var part in MainWindow.Model.Editor.Score.Parts)
                {
                    // Every note in every part is deselected first, so the selection matches what
                    // the current rectangle covers, and dragging back off a note drops it again.
                    for (int i = 0; i < part.Notes.Count; i = ModelUtil.GetNoteEndPosition(part, i) + 1)
                    {
                        if (part.Notes[i] != null)
                        {
                            ModelUtil.SetSelection(false, part, i);
                        }
                    }
                }

                var endPoint = e.GetPosition(this.canvasEditor);
                // Min and Abs make the rectangle valid for any drag direction. An anchor of (100,
                // 50) and a mouse at (40, 80) give origin (40, 50), width 60 and height 30.
                var origin = new Point(
                    Math.Min(this.selectionStartPoint.Value.X, endPoint.X),
                    Math.Min(this.selectionStartPoint.Value.Y, endPoint.Y));
                var width = Math.Abs(endPoint.X - this.selectionStartPoint.Value.X);
                var height = Math.Abs(endPoint.Y - this.selectionStartPoint.Value.Y);

                // 新しく範囲選択を表す線を描画する。
                rect = new Rectangle
                {
                    Stroke = GradationBrush.From(GlobalConst.SelectionColor),
                    StrokeThickness = 1.5,
                    StrokeDashArray = { 2, 2 },
                    Width = width,
                    Height = height,
                    Name = "selection"
                };
                // Releasing the right button over the rectangle ends the selection through
                // RangeSelectionEnded.
                rect.MouseRightButtonUp += this.RangeSelectionEnded;
                Canvas.SetTop(rect, origin.Y);
                Canvas.SetLeft(rect, origin.X);
                // A z-index of 4000 draws the rectangle above canvas children with a lower
                // z-index.
                Panel.SetZIndex(rect, 4000);
                this.canvasEditor.Children.Add(rect);

                // 選択範囲内に入っているノートを選択する。
                foreach (var pair in this.notes)
                {
                    // Inclusion uses the note's center with inclusive bounds, so a note counts
                    // once its center lies on or inside the rectangle, even if its ends stick out.
                    var center = this.GetCenterOfNote(pair.Key);
                    if (origin.X <= center.Value.X &&
                        center.Value.X <= origin.X + width &&
                        origin.Y <= center.Value.Y &&
                        center.Value.Y <= origin.Y + height)
                    {
                        // pair.Key carries the part index and tick that identify the note in the
                        // model.
                        ModelUtil.SetSelection(true, MainWindow.Model.Editor.Score.Parts[pair.Key.Part], pair.Key.Tick);
                    }
                }
                this.UpdateViews(this.UpdateViewSelections);
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
            }
        }

        /// <summary>
        /// 範囲選択を終了します。
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントのデータ</param>
        private void RangeSelectionEnded(object sender, MouseButtonEventArgs e)
        {
            // Ends the drag. It clears the anchor so later moves are ignored and removes the
            // selection rectangle, leaving the notes it covered selected.
            try
            {
                if (this.OnEditing())
                {
                    return;
                }

                this.selectionStartPoint = null;

                Rectangle rect = null;
                foreach (var child in this.canvasEditor.Children)
                {
                    var childRect = child as Rectangle;
                    if (childRect != null &&
                        childRect.Name == "selection")
                    {
                        rect = childRect;
                        break;
                    }
                }

                if (rect != null)
                {
                    this.canvasEditor.Children.Remove(rect);
                }

                // Only the view is refreshed, because the selection was already written to the
                // model during the moves.
                this.UpdateViews(this.UpdateViewSelections);
                this.OnEditCompleted();
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
            }
        }

        /// <summary>
        /// マウスの右ボタンによるメニューが開かれる直前に実行されます。
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントのデータ</param>
        private void NoteContextMenuOpening(object sender, RoutedEventArgs e)
        {
            // Rebuilds the context menu of the right-clicked EditorNote each time it opens, so the
            // volume slider and the part list reflect the current model.
            try
            {
                // Listeners can cancel the edit through the event arguments, and then the menu does
                // not open.
                var eventArgs = new EditorEventArgs();
                if (this.EditStarted != null)
                {
                    this.EditStarted(this, eventArgs);
                }
                if (eventArgs.Cancel)
                {
                    e.Handled = true;
                    return;
                }

                // The sender is the EditorNote whose menu is opening. Its Location gives the part
                // and tick used to read the volume and to name the items below.
                var editNote = sender as EditorNote;
                var menu = editNote.ContextMenu;
                // Clearing drops the items built on the previous opening, which would otherwise be
                // duplicated.
                menu.Items.Clear();

                var volumeLabel = new TextBlock()
                {
                    Text = Properties.Resources.Volume,
                    Margin = new Thickness(0, 0, 5, 0)
                };
                // Shows the current volume as a number next to the slider; NoteVolumeChanged
                // updates this text through the slider's Tag.
                var volumeValue = new TextBlock()
                {
                    Text =
                        MainWindow.Model.Editor.Score.Parts[editNote.Location.Part].Notes[editNote.Location.Tick].Volume.
                        ToString()
                };
                // The slider covers volumes 0 to 15 in steps of 1. Its Name carries the note's
                // location as Location.ToID text and its Tag the value label, so NoteVolumeChanged
                // needs no other state to find either.
                var volumeTrackbar = new Slider()
                {
                    Minimum = 0,
                    Maximum = 15,
                    TickFrequency = 1,
                    IsSnapToTickEnabled = true,
                    Value = MainWindow.Model.Editor.Score.Parts[editNote.Location.Part].Notes[editNote.Location.Tick].Volume,
                    Width = 150,
                    Margin = new Thickness(0, 0, 5, 0),
                    Name = editNote.Location.ToID(),
                    Tag = volumeValue
                };
                volumeTrackbar.ValueChanged += this.NoteVolumeChanged;
                var volumePanel = new StackPanel() { Orientation = Orientation.Horizontal };
                volumePanel.Children.Add(volumeLabel);
                volumePanel.Children.Add(volumeTrackbar);
                volumePanel.Children.Add(volumeValue);
                menu.Items.Add(volumePanel);
                menu.Items.Add(new Separator());

                // Items that act on the clicked note carry its Location.ToID text in Name, which
                // their click handlers decode with Location.FromID. Whole-selection items such as
                // this one carry none.
                var selectAll = new MenuItem()
                {
                    Header = Properties.Resources.SelectAll,
                };
                selectAll.Click += this.SelectAllNotesClicked;
                selectAll.Icon = new Image()
                {
                    Source = new BitmapImage(new Uri("Resources/all.png", UriKind.Relative))
                };
                menu.Items.Add(selectAll);

                var selectPart = new MenuItem()
                {
                    Header = Properties.Resources.SelectPart,
                    Name = editNote.Location.ToID()
                };
                selectPart.Click += this.SelectPartClicked;
                selectPart.Icon = new Image()
                {
                    Source = new BitmapImage(new Uri("Resources/selectPart.png", UriKind.Relative))
                };
                menu.Items.Add(selectPart);

                var selectBefore = new MenuItem()
                {
                    Header = Properties.Resources.SelectBefore,
                    Name = editNote.Location.ToID()
                };
                selectBefore.Click += this.SelectBeforeClicked;
                selectBefore.Icon = new Image()
                {
                    Source = new BitmapImage(new Uri("Resources/selectBefore.png", UriKind.Relative))
                };
                menu.Items.Add(selectBefore);

                var selectAfter = new MenuItem()
                {
                    Header = Properties.Resources.SelectAfter,
                    Name = editNote.Location.ToID()
                };
                selectAfter.Click += this.SelectAfterClicked;
                selectAfter.Icon = new Image()
                {
                    Source = new BitmapImage(new Uri("Resources/selectAfter.png", UriKind.Relative))
                };
                menu.Items.Add(selectAfter);

                var deselectAll = new MenuItem()
                    {
                        Header = Properties.Resources.DeselectAll
                    };
                deselectAll.Click += this.DeselectAllNotesClicked;
                deselectAll.Icon = new Image()
                {
                    Source = new BitmapImage(new Uri("Resources/deselect.png", UriKind.Relative))
                };
                menu.Items.Add(deselectAll);
                menu.Items.Add(new Separator());

                var copy = new MenuItem()
                    {
                        Header = Properties.Resources.CopyNote
                    };
                copy.Click += this.CopyNotesClicked;
                copy.Icon = new Image()
                {
                    Source = new BitmapImage(new Uri("Resources/copy.png", UriKind.Relative))
                };
                menu.Items.Add(copy);

                var cut = new MenuItem()
                    {
                        Header = Properties.Resources.CutNote
                    };
                cut.Click += this.CutNotesClicked;
                cut.Icon = new Image()
                {
                    Source = new BitmapImage(new Uri("Resources/cut.png", UriKind.Relative))
                };
                menu.Items.Add(cut);

                var paste = new MenuItem()
                    {
                        Header = Properties.Resources.PasteNote
                    };
                paste.Click += this.PasteNoteClicked;
                paste.Icon = new Image()
                {
                    Source = new BitmapImage(new Uri("Resources/paste.png", UriKind.Relative))
                };
                menu.Items.Add(paste);

                var remove = new MenuItem()
                    {
                        Header = Properties.Resources.RemoveNote
                    };
                remove.Click += this.RemoveNotesClicked;
                remove.Icon = new Image()
                {
                    Source = new BitmapImage(new Uri("Resources/remove.png", UriKind.Relative))
                };
                menu.Items.Add(remove);
                menu.Items.Add(new Separator());

                // One entry per score part, each shown with a dot in the part's color and named
                // with Part.ToID of its index, so PartChangeClicked can recover which part was
                // chosen.
                for (int i = 0; i < MainWindow.Model.Editor.Score.Parts.Count; i++)
                {
                    var item = new MenuItem()
                    {
                        Header = string.Format(Properties.Resources.PartChange, MainWindow.Model.Editor.Score.Parts[i].Name),
                        Icon = new Ellipse()
                        {
                            Fill = GradationBrush.From(MainWindow.Model.Editor.Score.Parts[i].Color),
                            Width = 10,
                            Height = 10
                        },
                        Name = Part.ToID(i)
                    };
                    item.Click += this.PartChangeClicked;
                    menu.Items.Add(item);
                }
                menu.Items.Add(new Separator());

                var upshift = new MenuItem()
                    {
                        Header = Properties.Resources.ShiftUp
                    };
                upshift.Click += this.UpNotesClicked;
                menu.Items.Add(upshift);

                var downshift = new MenuItem()
                    {
                        Header = Properties.Resources.ShiftDown
                    };
                downshift.Click += this.DownNotesClicked;
                menu.Items.Add(downshift);
                menu.Items.Add(new Separator());

                // The chord-generation and search items carry the clicked note's ID so their
                // handlers receive its part and tick.
                var generateUpChord = new MenuItem()
                    {
                        Header = Properties.Resources.GenerateChordAsHighest,
                        Name = editNote.Location.ToID()
                    };
                generateUpChord.Click += this.GenerateChordForUpperNoteClicked;
                menu.Items.Add(generateUpChord);

                var generateDownChord = new MenuItem()
                    {
                        Header = Properties.Resources.GenerateChordAsLowest,
                        Name = editNote.Location.ToID()
                    };
                generateDownChord.Click += this.GenerateChordForLowerNoteClicked;
                menu.Items.Add(generateDownChord);

                var searchChord = new MenuItem()
                    {
                        Header = Properties.Resources.SearchChord,
                        Name = editNote.Location.ToID()
                    };
                searchChord.Click += this.SearchChordClicked;
                menu.Items.Add(searchChord);
                menu.Items.Add(new Separator());

                var searchTonic = new MenuItem()
                    {
                        Header = Properties.Resources.SearchTonic,
                        Name = editNote.Location.ToID()
                    };
                searchTonic.Click += this.SearchTonicClicked;
                menu.Items.Add(searchTonic);

                var searchSubdominant = new MenuItem()
                    {
                        Header = Properties.Resources.SearchSubdominant,
                        Name = editNote.Location.ToID()
                    };
                searchSubdominant.Click += this.SearchSubdominantClicked;
                menu.Items.Add(searchSubdominant);

                var searchDominant = new MenuItem()
                    {
                        Header = Properties.Resources.SearchDominant,
                        Name = editNote.Location.ToID()
                    };
                searchDominant.Click += this.SearchDominantClicked;
                menu.Items.Add(searchDominant);
                menu.Items.Add(new Separator());

                var generateSustain = new MenuItem()
                    {
                        Header = Properties.Resources.GenerateSustain
                    };
                generateSustain.Click += this.GenerateSustainClicked;
                menu.Items.Add(generateSustain);

                var generateEcho = new MenuItem()
                    {
                        Header = Properties.Resources.GenerateEcho
                    };
                generateEcho.Click += this.GenerateEchoClicked;
                menu.Items.Add(generateEcho);

                var generateChorus = new MenuItem()
                    {
                        Header = Properties.Resources.GenerateChorus
                    };
                generateChorus.Click += this.GenerateChorusClicked;
                menu.Items.Add(generateChorus);
                menu.Items.Add(new Separator());

                var generateMelody = new MenuItem()
                    {
                        Header = Properties.Resources.GenerateMelody
                    };
                generateMelody.Click += this.GenerateMelodyClicked;
                menu.Items.Add(generateMelody);

                var generateRoot = new MenuItem()
                    {
                        Header = Properties.Resources.GenerateRoot
                    };
                generateRoot.Click += this.GenerateRootClicked;
                menu.Items.Add(generateRoot);
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
            }
        }

        /// <summary>
        /// ノートに対して設定されている音量を変更するときに実行されます。
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントのデータ</param>
        private void NoteVolumeChanged(object sender, RoutedEventArgs e)
        {
            // Applies the slider value as the volume of the note whose location is encoded in the
            // slider's Name, then updates the label held in its Tag and redraws the volume view.
            try
            {
                this.SetHandled(e);
                // If either OnEditStarted or OnEditing returns true, the slider still moves, but
                // the model keeps the old volume.
                if (this.OnEditStarted() ||
                    this.OnEditing())
                {
                    return;
                }

                var trackbar = sender as Slider;
                var loc = Location.FromID(trackbar.Name);
                // Snap-to-tick keeps the slider value whole, so the int cast passed to the model
                // and the "0" format shown in the label give the same number.
                ModelUtil.SetVolume(
                    (int)trackbar.Value,
                    MainWindow.Model.Editor.Score.Parts[loc.Part],
                    loc.Tick);
                (trackbar.Tag as TextBlock).Text = trackbar.Value.ToString("0");

                this.UpdateViews(this.UpdateViewVolumes);
                this.OnEditCompleted();
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
            }
        }

        /// <summary>
        /// ノートの全選択をします。
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントのデータ</param>
        private void SelectAllNotesClicked(object sender, RoutedEventArgs e)
        {
            // Selects every note in every part, visiting each note once at the slot where the step
            // lands.
            try
            {
                this.SetHandled(e);
                if (this.OnEditStarted() ||
                    this.OnEditing())
                {
                    return;
                }

                foreach (var part in MainWindow.Model.Editor.Score.Parts)
                {
                    for (int i = 0; i < part.Notes.Count; i = ModelUtil.GetNoteEndPosition(part, i) + 1)
                    {
                        if (part.Notes[i] != null)
                        {
                            ModelUtil.SetSelection(true, part, i);
                        }
                    }
                }

                this.UpdateViews(this.UpdateViewSelections);
                this.OnEditCompleted();
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
            }
        }

        /// <summary>
        /// ノートのパートの全選択をします。
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントのデータ</param>
        private void SelectPartClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.SetHandled(e);
                if (this.OnEditStarted() ||
                    this.OnEditing())
                {
                    return;
                }

                var menuItem = sender as MenuItem;
                // Only the Part of the decoded location is used; its tick is ignored.
                var part = Location.FromID(menuItem.Name).Part;

                for (int i = 0; i < MainWindow.Model.Editor.Score.Parts[part].Notes.Count; i = ModelUtil.GetNoteEndPosition(MainWindow.Model.Editor.Score.Parts[part], i) + 1)
                {
                    if (MainWindow.Model.Editor.Score.Parts[part].Notes[i] != null)
                    {
                        ModelUtil.SetSelection(true, MainWindow.Model.Editor.Score.Parts[part], i);
                    }
                }

                this.UpdateViews(this.UpdateViewSelections);
                this.OnEditCompleted();
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
            }
        }

        /// <summary>
        /// 対象ノートより前にある全てのノートを選択します。
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントのデータ</param>
        private void SelectBeforeClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.SetHandled(e);
                if (this.OnEditStarted() ||
                    this.OnEditing())
                {
                    return;
                }

                var menuItem = sender as MenuItem;
                var loc = Location.FromID(menuItem.Name);
                var part = MainWindow.Model.Editor.Score.Parts[loc.Part];
                // start is the first tick of the clicked note. The walk from slot 0 therefore
                // selects every note beginning at or before it, the clicked note included, in the
                // clicked note's part only.
                int start = ModelUtil.GetNoteStartPosition(part, loc.Tick);

                var i = 0;
                while (i <= start)
                {
                    if (part.Notes[i] != null)
                    {
                        ModelUtil.SetSelection(true, part, i);
                    }
                    i = ModelUtil.GetNoteEndPosition(part, i) + 1;
                }

                this.UpdateViews(this.UpdateViewSelections);
                this.OnEditCompleted();
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
            }
        }

        /// <summary>
        /// 対象ノートより後にある全てのノートを選択します。
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントのデータ</param>
        private void SelectAfterClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.SetHandled(e);
                if (this.OnEditStarted() ||
                    this.OnEditing())
                {
                    return;
                }

                var menuItem = sender as MenuItem;
                var loc = Location.FromID(menuItem.Name);
                var part = MainWindow.Model.Editor.Score.Parts[loc.Part];
                // The walk begins at the end position ModelUtil returns for the clicked tick and
                // steps note by note to the end of the part, selecting notes in that one part
                // only.
                for (int i = ModelUtil.GetNoteEndPosition(part, loc.Tick); i < part.Notes.Count; i = ModelUtil.GetNoteEndPosition(part, i) + 1)
                {
                    if (part.Notes[i] != null)
                    {
                        ModelUtil.SetSelection(true, part, i);
                    }
                }

                this.UpdateViews(this.UpdateViewSelections);
                this.OnEditCompleted();
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
            }
        }

        /// <summary>
        /// ノートの全選択を解除します。
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントのデータ</param>
        private void DeselectAllNotesClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.SetHandled(e);
                if (this.OnEditStarted() || 
                    this.OnEditing())
                {
                    return;
                }

                foreach (var part in MainWindow.Model.Editor.Score.Parts)
                {
                    for (int i = 0; i < part.Notes.Count; i = ModelUtil.GetNoteEndPosition(part, i) + 1)
                    {
                        if (part.Notes[i] != null)
                        {
                            ModelUtil.SetSelection(false, part, i);
                        }
                    }
                }

                this.UpdateViews(this.UpdateViewSelections);
                this.OnEditCompleted();
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
            }
        }

        /// <summary>
        /// 選択されたノートをコピーします。
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントのデータ</param>
        private void CopyNotesClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.SetHandled(e);
                // CopyNotes reports problems as a message, and a null result raises no ErrorCaused
                // event.
                string errorMessage = this.CopyNotes();
                this.OnErrorCausedIfNeed(errorMessage);
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
            }
        }

        /// <summary>
        /// エラーが発生していた場合は、エラーイベントを発生させます。
        /// </summary>
        /// <param name="message">エラーの内容</param>
        private void OnErrorCausedIfNeed(string message)
        {
            // No event is raised for a null message or when nothing is subscribed to ErrorCaused.
            if (message != null && this.ErrorCaused != null)
            {
                this.ErrorCaused(this, new EditErrorEventArgs() { Message = message });
            }
        }

        /// <summary>
        /// 選択されたノートをクリップボードにコピーします。
        /// </summary>
        private string CopyNotes()
        {
            // Builds MML text from the selected notes and puts it on the clipboard, leaving parts
            // without any selected note out of the text.
            try
            {
                // With nothing selected the clipboard is left untouched and a message is returned.
                if (!IsAnyNoteSelected())
                {
                    return Properties.Resources.NothingSelected;
                }

                List<Part> targetParts = new List<Part>();
                foreach (var part in MainWindow.Model.Editor.Score.Parts)
                {
                    if (part.Notes.Any(n => n != null && n.Selected))
                    {
                        // Each part with at least one selected note is cloned, and the clones keep
                        // the score's part order.
                        targetParts.Add(part.Clone());
                    }
                }

                foreach (Part part in targetParts)
                {
                    // Unselected notes become rests in the clones. Only the selection is written,
                    // and selected notes keep their ticks relative to each other.
                    for (int i = 0; i < part.Notes.Count; i++)
                    {
                        if (part.Notes[i] != null && !part.Notes[i].Selected)
                        {
                            part.Notes[i] = null;
                        }
                    }
                }

                // One part is written as a single event sequence with ToMmlEvent. Two or more go
                // through ToMml with one empty starting-volume map per part, and a count of zero
                // cannot occur because a note is selected.
                if (targetParts.Count == 1)
                {
                    Clipboard.SetText(Mml.ToMmlEvent(targetParts.First()));
                }
                else if (targetParts.Count >= 2)
                {
                    List<IDictionary<int, int>> startVolumes = new List<IDictionary<int,int>>();
                    for (int i = 0; i < targetParts.Count; i++)
                    {
                        startVolumes.Add(new SortedDictionary<int, int>());
                    }
                    Clipboard.SetText(Mml.ToMml(targetParts, startVolumes));
                }
            }
            catch (ExternalException)
            {
                // A failed clipboard write is reported, so a cut keeps its notes.
                return Properties.Resources.ClipboardOpenError;
            }
            // null signals success to CopyNotesClicked and CutNotes.
            return null;
        }

        /// <summary>
        /// Scans every slot of every part and stops at the first selected note, so an empty score
        /// returns false.
        /// </summary>
        private static bool IsAnyNoteSelected()
        {
            foreach (var part in MainWindow.Model.Editor.Score.Parts)
            {
                foreach (var note in part.Notes)
                {
                    if (note != null && note.Selected)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 選択されたノートを切り取ります。
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントのデータ</param>
        private void CutNotesClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.SetHandled(e);
                string errorMessage = this.CutNotes();
                this.OnErrorCausedIfNeed(errorMessage);
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
            }
        }

        /// <summary>
        /// Copies the selection to the clipboard and then clears the selected slots in the model.
        /// Any message from the copy stops the cut before anything is deleted.
        /// </summary>
        private string CutNotes()
        {
            if (this.OnEditStarted() ||
                this.OnEditing())
            {
                // A refused edit is returned as a message, which CutNotesClicked raises through
                // ErrorCaused.
                return Properties.Resources.OperationCanceled;
            }

            string result = this.CopyNotes();
            if (result != null)
            {
                return result;
            }

            // 選択されているノートを削除する。
            foreach (var part in MainWindow.Model.Editor.Score.Parts)
            {
                // Every tick slot is checked, so all slots of a multi-tick note are cleared, not
                // only its first.
                for (int i = 0; i < part.Notes.Count; i++)
                {
                    if (part.Notes[i] != null && part.Notes[i].Selected)
                    {
                        part.Notes[i] = null;
                    }
                }
            }

            // Notes, selection, cursor and volumes may all have changed, so all four views are
            // redrawn.
            this.UpdateViews(this.UpdateViewNotes, this.UpdateViewSelections, this.UpdateViewCursor, this.UpdateViewVolumes);
            this.OnEditCompleted();
            return null;
        }

        /// <summary>
        /// 選択されたノートを貼り付けます。
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントのデータ</param>
        private void PasteNoteClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.SetHandled(e);
                string errorMessage = this.PasteNotes();
                this.OnErrorCausedIfNeed(errorMessage);
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
            }
        }

        /// <summary>
        /// エディタ上の選択中のノート列に対しノートをペーストします。
        /// </summary>
        private string PasteNotes()
        {
            // Parses MML from the clipboard and writes its notes into the score starting at the
            // editor cursor, then normalizes lengths and redraws everything.
            if (this.OnEditStarted() ||
                this.OnEditing())
            {
                return Properties.Resources.OperationCanceled;
            }

            try
            {
                // Mmlをクリップボードから読み込む
                var source = Clipboard.GetText();
                // A missing or empty text is reported as nothing copied, and the score is left unchanged.
                if (string.IsNullOrEmpty(source))
                {
                    return Properties.Resources.NothingCopied;
                }
                else
                {
                    IList<Part> parts;
                    IDictionary<int, int> _;
                    // The second output of Parse is discarded; only the parsed parts are used.
                    parts = Mml.Parse(source, out _);
                    
                    // A single copied part is pasted into the active part, whatever part it came
                    // from.
                    if (parts.Count == 1)
                    {
                        // Trimming leading and trailing rests puts the first copied note exactly
                        // at the cursor.
                        var notes = parts.First().Notes;

                        // コピーされたノートの先頭にある空ノートをスキップ
                        while (notes.Count() > 0 && notes.First() == null) { notes.RemoveAt(0); }
                        // コピーされたノートの末尾にある空ノートをスキップ
                        while (notes.Count() > 0 && notes.Last() == null) { notes.RemoveAt(notes.Count - 1); }

                        // トラックにノートを挿入する。
                        var cursor = MainWindow.Model.Editor.Cursor;
                        // Rests among the copied notes are not written, so existing notes under
                        // them survive, but the cursor still advances. With the cursor at 10 and
                        // trimmed notes A, A, rest, B, slots 10 and 11 get A, slot 12 keeps its
                        // note and slot 13 gets B.
                        for (int i = 0; i < notes.Count; i++)
                        {
                            if (notes[i] != null)
                            {
                                // The target part is padded with empty slots until the write
                                // position exists, so a paste past its end lengthens the part.
                                while (cursor >= MainWindow.Model.Editor.Score.Parts[MainWindow.Model.Editor.ActivePart].Notes.Count)
                                {
                                    MainWindow.Model.Editor.Score.Parts[MainWindow.Model.Editor.ActivePart].Notes.Add(null);
                                }
                                MainWindow.Model.Editor.Score.Parts[MainWindow.Model.Editor.ActivePart].Notes[cursor] = notes[i];
                            }
                            cursor++;
                        }
                    }
                    else if (parts.Count >= 2)
                    {
                        // コピーされたトラックを挿入するためのトラックをあらかじめ作る
                        while (MainWindow.Model.Editor.Score.Parts.Count < parts.Count)
                        {
                            // Parts are added until the score has at least as many as the
                            // clipboard, because copied part p is pasted into score part p by
                            // index, not by name.
                            MainWindow.Model.Editor.Score.Parts.Add(new Part()
                            {
                                Name = Properties.Resources.NewPart,
                                Type = PartType.Chord,
                                Instrument = MainWindow.Model.ToneSetting.DefaultInstrument,
                                Color = PartColor.Generate()
                            });
                        }

                        // Part lengths are equalized by CeilingPartsLengthToLongest after parts
                        // are added and before any note is written.
                        ModelUtil.CeilingPartsLengthToLongest(MainWindow.Model);

                        // 貼り付け先のトラックが空ノートから始まるとき、それらの空ノートを一緒に削ってしまわないように、
                        // 貼り付け先トラックの先頭から共通して始まる空ノートの長さを数える
                        int commonLeadingSpaces = int.MaxValue;
                        foreach (var part in parts)
                        {
                            int spaces = 0;
                            foreach (var note in part.Notes)
                            {
                                if (note != null) { break; }
                                spaces++;
                            }

                            // The minimum over all copied parts is kept. With 3 leading rests in
                            // one part and 1 in another, 1 is removed from each, so the first part
                            // still starts 2 ticks after the second and the parts stay aligned.
                            commonLeadingSpaces = Math.Min(spaces, commonLeadingSpaces);
                        }

                        // トラックにノートを挿入する
                        for (int p = 0; p < parts.Count; p++)
                        {
                            var notes = parts[p].Notes;
                            // A copied part with an empty note list gives a minimum of 0, so
                            // nothing is removed from any part.
                            for (var i = 0; i < commonLeadingSpaces; i++)
                            {
                                notes.RemoveAt(0);
                            }

                            // コピーされたノートの末尾にある空ノートをスキップ
                            while (notes.Count > 0 && notes.Last() == null) { notes.RemoveAt(notes.Count - 1); }

                            // トラックにノートを挿入する。
                            var cursor = MainWindow.Model.Editor.Cursor;
                            // The same write rule as the single-part case applies: rests are
                            // skipped, the cursor still advances, and each target part is padded
                            // as needed.
                            for (int i = 0; i < notes.Count; i++)
                            {
                                if (notes[i] != null)
                                {
                                    while (cursor >= MainWindow.Model.Editor.Score.Parts[p].Notes.Count)
                                    {
                                        MainWindow.Model.Editor.Score.Parts[p].Notes.Add(null);
                                    }
                                    MainWindow.Model.Editor.Score.Parts[p].Notes[cursor] = notes[i];
                                }
                                cursor++;
                            }
                        }
                    }

                    // Normalization runs after either branch, and also when Parse returns no parts
                    // and nothing was written. CeilingPartsLengthToBarSize then runs
                    // unconditionally.
                    if (MainWindow.Model.BasicSetting.FixInvalidLengthNotes)
                    {
                        ModelUtil.FixInvalidLengthNotes(MainWindow.Model);
                    }
                    ModelUtil.CeilingPartsLengthToBarSize(MainWindow.Model);

                    // The full UpdateView redraw is used because parts, notes and lengths may all
                    // have changed.
                    this.UpdateViews(this.UpdateView);
                    this.AppendBarsIfNeed();
                    this.OnEditCompleted();

                    return null;
                }
            }
            catch (ExternalException)
            {
                // A clipboard access failure is mapped to a fixed message instead of a dialog.
                return Properties.Resources.ClipboardOpenError;
            }
            catch (Exception ex)
            {
                // Any other exception from parsing or writing is returned as its own message, so
                // PasteNoteClicked raises it through ErrorCaused rather than showing a dialog.
                return ex.Message;
            }
        }
    }
}
