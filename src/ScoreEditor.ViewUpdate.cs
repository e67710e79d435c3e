/*
 * Handles cursor, tempo, comment and volume edits in the score editor, and rebuilds the control
 * panel, loudness graph and bar header from MainWindow.Model.Editor. Each handler marks its event
 * handled, returns early while OnEditStarted or OnEditing reports true, changes the model, redraws
 * through UpdateViews and then calls OnEditCompleted. UpdateViews detaches the editor's events
 * while redraw actions run and reattaches them in a finally block. Exceptions in any handler are
 * caught and shown through MainWindow.ShowExceptionDialog instead of escaping into the dispatcher.
 * UpdateView runs every view updater in a fixed sequence for a full refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace NekoChord
{
    internal partial class ScoreEditor : Grid
    {
        // イベントハンドラ ***************************************************************************************************

        private async void CursorDragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                SetHandled(e);

                if (OnEditing())
                {
                    // While another edit is under way the drag is not applied to the model; only
                    // the cursor view is refreshed from the model.
                    UpdateViews(() => UpdateViewCursor());
                    return;
                }

                // カーソルを移動します
                Canvas.SetTop(cursorGrip, Canvas.GetTop(cursorGrip));
                // The grip's left edge is clamped to these bounds, so its centre always stays
                // between 0 and the editor canvas width.
                double left = -cursorGrip.Width / 2;
                double right = canvasEditor.Width - cursorGrip.Width / 2;
                Canvas.SetLeft(cursorGrip, Canvas.GetLeft(cursorGrip) + e.HorizontalChange);
                if (Canvas.GetLeft(cursorGrip) < left)
                {
                    Canvas.SetLeft(cursorGrip, left);
                }
                if (Canvas.GetLeft(cursorGrip) > right)
                {
                    Canvas.SetLeft(cursorGrip, right);
                }

                // カーソル位置を更新します
                double cursor = (Canvas.GetLeft(cursorGrip) + cursorGrip.Width / 2) / canvasEditor.Width * MainWindow.Model.Editor.Score.Parts.First().Notes.Count;
                // The grip centre becomes a tick index, which is rounded to the nearest multiple
                // of the note length. With a canvas 960 wide, 1536 ticks, the centre at 300 and a
                // step of 48: 300/960*1536 = 480, and 480/48 = 10 gives 480. A quotient of exactly
                // 9.5 rounds to 10.
                cursor = Math.Round(cursor / (int)MainWindow.Model.Editor.NoteType, MidpointRounding.AwayFromZero) * (int)MainWindow.Model.Editor.NoteType;
                // Rounding at the far right can land exactly on the tick count, which is past the
                // last index. For example, 1536 steps back to 1488.
                if (cursor >= MainWindow.Model.Editor.Score.Parts.First().Notes.Count)
                {
                    cursor -= (int)MainWindow.Model.Editor.NoteType;
                }
                // The chord plays only when the snapped position actually changes, so small drags
                // within one step stay silent.
                if (MainWindow.Model.Editor.Cursor != (int)cursor)
                {
                    MainWindow.Model.Editor.Cursor = (int)cursor;
                    // The cursor view is redrawn only after PlayChord's task completes. Because
                    // the handler is async void, a fault in playback reaches the catch below.
                    await Sound.PlayChord(MainWindow.Model.Editor.Score.Parts, MainWindow.Model.Editor.Cursor, MainWindow.Model.Editor.Score.Tempos, true);
                }

                UpdateViews(() => UpdateViewCursor());
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
            }
        }

        /// <summary>
        /// The cursor is already stored during the drag deltas; releasing the grip only finishes
        /// the edit.
        /// </summary>
        private void CursorDragCompleted(object sender, DragCompletedEventArgs e)
        {
            try
            {
                SetHandled(e);

                if (OnEditing())
                {
                    UpdateViews(() => UpdateViewCursor());
                    return;
                }

                OnEditCompleted();
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
            }
        }

        /// <summary>
        /// Unlike the drag handler, a click also refuses to act when OnEditStarted reports true.
        /// </summary>
        private async void CursorCanvasClicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SetHandled(e);

                if (OnEditStarted() || OnEditing())
                {
                    UpdateViews(() => UpdateViewCursor());
                    return;
                }

                // カーソルを移動します
                double cursor = e.GetPosition(canvasCursor).X / (MainWindow.Model.Editor.Score.Parts.First().Notes.Count * PixsInTick) * MainWindow.Model.Editor.Score.Parts.First().Notes.Count;
                // The click's x position divided by Notes.Count*PixsInTick and multiplied by
                // Notes.Count reduces to x/PixsInTick, the tick under the pointer. That tick is
                // then snapped the same way as a drag: x=250 with 0.5 pixels per tick gives tick
                // 500, and 500/48 ≈ 10.42 rounds to 10, giving 480.
                cursor = Math.Round(cursor / (int)MainWindow.Model.Editor.NoteType, MidpointRounding.AwayFromZero) * (int)MainWindow.Model.Editor.NoteType;
                if (cursor >= MainWindow.Model.Editor.Score.Parts.First().Notes.Count)
                {
                    cursor -= (int)MainWindow.Model.Editor.NoteType;
                }
                if (MainWindow.Model.Editor.Cursor != (int)cursor)
                {
                    MainWindow.Model.Editor.Cursor = (int)cursor;
                    await Sound.PlayChord(MainWindow.Model.Editor.Score.Parts, MainWindow.Model.Editor.Cursor, MainWindow.Model.Editor.Score.Tempos, true);
                }
                UpdateViews(() => UpdateViewCursor());

                // A click completes the edit immediately, since there is no drag-end event to do
                // it.
                OnEditCompleted();
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
            }
        }

        private void TempoAdded(object sender, RoutedEventArgs e)
        {
            try
            {
                SetHandled(e);
                if (OnEditStarted() || OnEditing())
                {
                    return;
                }

                // エラーチェック
                if (MainWindow.Model.Editor.Score.Tempos.ContainsKey(MainWindow.Model.Editor.Cursor))
                {
                    // Only one tempo may exist per tick. A duplicate is reported through
                    // ErrorCaused and the score is left unchanged.
                    ErrorCaused?.Invoke(this, new EditErrorEventArgs { Message = Properties.Resources.TempoDuplicated });
                    return;
                }

                // The new tempo copies the value of the last entry, in enumeration order, whose
                // key is at or before the cursor. If no entry qualifies, Last throws and the catch
                // shows the dialog.
                MainWindow.Model.Editor.Score.Tempos.Add(MainWindow.Model.Editor.Cursor,
                    MainWindow.Model.Editor.Score.Tempos.Last(t => t.Key <= MainWindow.Model.Editor.Cursor).Value);

                UpdateViews(() => UpdateViewTempos());
                OnEditCompleted();
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
            }
        }

        private void CommentAdded(object sender, RoutedEventArgs e)
        {
            try
            {
                SetHandled(e);
                if (OnEditStarted() || OnEditing())
                {
                    return;
                }

                // ダイアログを開く
                string oldComment = "";
                // The dialog is pre-filled with the comment already stored at the cursor, or with
                // an empty string.
                if (MainWindow.Model.Editor.Score.Comments.ContainsKey(MainWindow.Model.Editor.Cursor))
                {
                    oldComment = MainWindow.Model.Editor.Score.Comments[MainWindow.Model.Editor.Cursor];
                }
                CommentSettingWindow dlg = new CommentSettingWindow(oldComment)
                {
                    Owner = MainWindow.Instance
                };
                dlg.ShowDialog();
                // Cancelling leaves the comments untouched and skips both the redraw and
                // OnEditCompleted.
                if (!dlg.SuccessfullyClosed)
                {
                    return;
                }

                // An existing comment at the cursor is overwritten; otherwise a new entry is
                // added. The dialog's text is stored as returned, even if empty.
                if (MainWindow.Model.Editor.Score.Comments.ContainsKey(MainWindow.Model.Editor.Cursor))
                {
                    MainWindow.Model.Editor.Score.Comments[MainWindow.Model.Editor.Cursor] = dlg.Comment;
                }
                else
                {
                    MainWindow.Model.Editor.Score.Comments.Add(MainWindow.Model.Editor.Cursor, dlg.Comment);
                }

                UpdateViews(() => UpdateViewComments());
                OnEditCompleted();
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
            }
        }

        private void VolumeChanged(object sender, MouseWheelEventArgs e)
        {
            try
            {
                SetHandled(e);
                if (OnEditStarted() || OnEditing())
                {
                    return;
                }

                foreach (Part part in MainWindow.Model.Editor.Score.Parts)
                {
                    // The index jumps to one past the end position returned by GetNoteEndPosition,
                    // so each note is handled once at its start index rather than at every tick it
                    // spans.
                    for (int i = 0; i < part.Notes.Count; i = ModelUtil.GetNoteEndPosition(part, i) + 1)
                    {
                        Note n = part.Notes[i];
                        if (n == null || !n.Selected)
                        {
                            continue;
                        }

                        // Only the sign of the wheel delta counts: a positive delta adds 1 and
                        // anything else subtracts 1, whatever its size.
                        ModelUtil.SetVolume(n.Volume + (e.Delta > 0 ? 1 : -1), part, i);
                        // The result is clamped to 0..15 by a second SetVolume call. For example,
                        // a selected note at 15 wheeled up is first set to 16 and then back to 15.
                        if (part.Notes[i].Volume < 0)
                        {
                            ModelUtil.SetVolume(0, part, i);
                        }
                        else if (part.Notes[i].Volume > 15)
                        {
                            ModelUtil.SetVolume(15, part, i);
                        }
                    }
                }

                UpdateViews(() => UpdateViewVolumes());
                OnEditCompleted();
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
            }
        }

        // ビュー処理 ***************************************************************************************************

        private void UpdateViews(params Action[] updateActions)
        {
            try
            {
                // Events are detached while views are rebuilt, so that control values set in code,
                // such as combo selections, do not fire the edit handlers. The finally block
                // reattaches them even if an action throws.
                UninstallEvents();
                foreach (Action action in updateActions)
                {
                    action.Invoke();
                }
            }
            finally
            {
                InstallEvents();
            }
        }

        /// <summary>
        /// ビューを更新します
        /// </summary>
        public void UpdateView()
        {
            // Every area is refreshed in this order. Unlike UpdateViews, this method does not
            // detach events itself.
            UpdateViewControlPanel();
            UpdateViewHeader();
            UpdateViewBackground();
            UpdateViewNotes();
            UpdateViewSelections();
            UpdateViewErrors();
            UpdateViewCursor();
            UpdateViewTempos();
            UpdateViewHighlights();
            UpdateViewVolumes();
            UpdateViewComments();
            UpdateViewLoudness();
        }

        /// <summary>
        /// These two entry points let a caller redraw only the error marks or only the loudness
        /// graph after changing just that data.
        /// </summary>
        public void UpdateViewErrorsOnly()
        {
            UpdateViewErrors();
        }

        public void UpdateViewLoudnessOnly()
        {
            UpdateViewLoudness();
        }

        private void UpdateViewControlPanel()
        {
            // The default volume is shown as text with format "0", which rounds to a whole number.
            comboNoteLength.SelectedItem = NoteNameTable.ToName(MainWindow.Model.Editor.NoteType);
            sliderDefaultVolume.Value = MainWindow.Model.Editor.DefaultVolume;
            textDefaultVolume.Text = MainWindow.Model.Editor.DefaultVolume.ToString("0");

            // Part情報
            panelParts.Children.Clear();
            // The panel is rebuilt from scratch with one grid per part. Each grid has columns 15,
            // 80, 70 and 20 pixels wide and two 20-pixel rows, and every control's Tag carries the
            // part index i.
            for (int i = 0; i < MainWindow.Model.Editor.Score.Parts.Count; i++)
            {
                Grid grid = new Grid
                {
                    Margin = new Thickness(0, 0, 10, 0)
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });

                // All radios share the group name "part", so checking one unchecks the others; the
                // one for ActivePart starts checked.
                RadioButton radio = new RadioButton
                {
                    IsChecked = i == MainWindow.Model.Editor.ActivePart,
                    GroupName = "part",
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 0, 0),
                    Tag = i
                };
                Grid.SetColumn(radio, 0);
                Grid.SetRow(radio, 0);
                grid.Children.Add(radio);

                TextBox name = new TextBox
                {
                    Text = MainWindow.Model.Editor.Score.Parts[i].Name,
                    VerticalAlignment = VerticalAlignment.Center,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Width = 80,
                    Height = 20,
                    Margin = new Thickness(0, 0, 0, 0),
                    Tag = i
                };
                Grid.SetColumn(name, 1);
                Grid.SetRow(name, 0);
                grid.Children.Add(name);

                // SelectedIndex is the part's Type cast to int, so these four items must stay in
                // the same order as that type's values.
                ComboBox type = new ComboBox
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 1, 0),
                    Width = 70,
                    Height = 20,
                    FontSize = 11,
                    Items = { Properties.Resources.Melody, Properties.Resources.Root, Properties.Resources.Chord, Properties.Resources.Chorus },
                    SelectedIndex = (int)MainWindow.Model.Editor.Score.Parts[i].Type,
                    Name = "type",
                    Tag = i
                };
                Grid.SetColumn(type, 2);
                Grid.SetRow(type, 0);
                grid.Children.Add(type);

                Button color = new Button
                {
                    Background = GradationBrush.From(MainWindow.Model.Editor.Score.Parts[i].Color),
                    VerticalAlignment = VerticalAlignment.Center,
                    Width = 20,
                    Height = 20,
                    Margin = new Thickness(0, 0, 0, 0),
                    Tag = i
                };
                Grid.SetColumn(color, 3);
                Grid.SetRow(color, 0);
                grid.Children.Add(color);

                ComboBox instrument = new ComboBox
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 1, 0),
                    Width = 150,
                    Height = 20,
                    FontSize = 11,
                    Name = "instrument",
                    Tag = i
                };
                foreach (Instrument instInfo in Sound.Instruments)
                {
                    instrument.Items.Add(instInfo.Name);
                }
                // The internal sound source is appended after every entry from Sound.Instruments.
                // Selection is by the stored name string, so a name that is not in the list leaves
                // no item selected.
                instrument.Items.Add(Properties.Resources.SolrivikInternalSoundSource);
                instrument.SelectedItem = MainWindow.Model.Editor.Score.Parts[i].Instrument;
                Grid.SetColumn(instrument, 1);
                Grid.SetColumnSpan(instrument, 2);
                Grid.SetRow(instrument, 1);
                grid.Children.Add(instrument);

                // The mute or speaker icon is picked from the part's Mute state at the time the
                // panel is built.
                ToggleButton mute = new ToggleButton
                {
                    IsChecked = MainWindow.Model.Editor.Score.Parts[i].Mute,
                    Content = new Image
                    {
                        Source = new System.Windows.Media.Imaging.BitmapImage(
                            new Uri(MainWindow.Model.Editor.Score.Parts[i].Mute ? "Resources/mute.png" : "Resources/speaker.png", UriKind.Relative))
                    },
                    VerticalAlignment = VerticalAlignment.Center,
                    Width = 20,
                    Height = 20,
                    Margin = new Thickness(0, 0, 0, 0),
                    Tag = i
                };
                Grid.SetColumn(mute, 3);
                Grid.SetRow(mute, 1);
                grid.Children.Add(mute);

                panelParts.Children.Add(grid);
            }
        }

        /// <summary>
        /// Draws the loudness samples as a polyline in which each sample's x position comes from
        /// accumulated tick durations under the score's tempos.
        /// </summary>
        private void UpdateViewLoudness()
        {
            canvasLoudness.Width = canvasEditor.Width + pixsMeasuredScrollWidth;

            // With no samples there is nothing to draw, so every line is removed.
            if (MainWindow.Model.Editor.Loudness.Count == 0)
            {
                canvasLoudness.Children.Clear();
                return;
            }

            // 点リストを作成します
            List<double> dots = new List<double>();
            double min = MainWindow.Model.Editor.Loudness.Min();
            double max = MainWindow.Model.Editor.Loudness.Max();
            double height = canvasLoudness.Height - 6;
            foreach (double t in MainWindow.Model.Editor.Loudness)
            {
                // Each sample is scaled so that the minimum sits at height+3 and the maximum at 3,
                // leaving a 3-pixel margin. For example, a canvas 106 high gives a height of 100;
                // with min -30 and max -10, a sample of -20 lands at 100-50+3 = 53. If all samples
                // are equal, every point goes to y 0.
                dots.Add(max - min != 0 ? height - (t - min) / (max - min) * height + 3 : 0);
            }

            // テンポリストを作成します
            List<double> tickTimes = new List<double>();
            double time = 0;
            // nowTempo holds the tempo of the most recent key at or before tick i.
            int nowTempo = -1;
            for (int i = 0; i < MainWindow.Model.Editor.Score.Parts.First().Notes.Count; i++)
            {
                if (MainWindow.Model.Editor.Score.Tempos.ContainsKey(i))
                {
                    nowTempo = MainWindow.Model.Editor.Score.Tempos[i];
                }
                double tempoScale = (double)120 / nowTempo;
                // One tick lasts 1/192 of a second scaled by 120/tempo. That is about 5.2 ms at
                // 120 and twice that at 60. tickTimes[i] is the start time of tick i.
                double tickTIme = (double)1 / 32 / 6 * tempoScale;
                tickTimes.Add(time);
                time += tickTIme;
            }

            // ビート秒数から実際の点の時刻を算出します
            List<double> actualBeats = new List<double>();
            int indexDeduct = 0;
            for (int i = 0; i < dots.Count; i++)
            {
                // For sample i at i*IntervalSeconds, this finds the first remaining tick starting
                // at or after it, then drops every tick up to and including that one, so the next
                // search continues from there. If none is found, FindIndex returns -1, nothing is
                // removed, and the sample reuses the previous x position.
                int start = tickTimes.FindIndex(s => s >= i * Loudness.IntervalSeconds);
                tickTimes.RemoveRange(0, start + 1);
                // indexDeduct accumulates the ticks trimmed so far, so minus one it is the tick
                // found, which is scaled by PixsInTick and shifted 5 pixels left.
                indexDeduct += start + 1;
                actualBeats.Add((indexDeduct - 1) * PixsInTick - 5);
            }

            // 足りないオブジェクトを生成します
            // One line joins each point to the next.
            while (canvasLoudness.Children.Count < MainWindow.Model.Editor.Loudness.Count - 1)
            {
                // n samples need n-1 segments. Line objects are reused across refreshes, and only
                // their count is adjusted to match.
                canvasLoudness.Children.Add(
                    new Line
                    {
                        Stroke = Brushes.OrangeRed,
                        StrokeThickness = 1.5
                    });
            }

            // 余分なオブジェクトを削除します
            while (canvasLoudness.Children.Count > MainWindow.Model.Editor.Loudness.Count - 1)
            {
                canvasLoudness.Children.RemoveAt(canvasLoudness.Children.Count - 1);
            }

            // オブジェクトの座標を移動させる
            for (int i = 0; i < actualBeats.Count - 1; i++)
            {
                // Segment i runs from sample i to sample i+1.
                Line line = (Line)canvasLoudness.Children[i];
                line.X1 = actualBeats[i];
                line.Y1 = dots[i];
                line.X2 = actualBeats[i + 1];
                line.Y2 = dots[i + 1];
            }
        }

        // ユーティリティ ***************************************************************************************************

        public static double GetY(int rowIndex)
        {
            // Converts a row index to its top y pixel. For example, row 3 with NoteHeight 12 gives
            // 36.
            return rowIndex * NoteHeight;
        }

        /// <summary>
        /// ヘッダーを更新します
        /// </summary>
        private void UpdateViewHeader()
        {
            // The header is rebuilt as one label per bar, and the last label gets a right margin
            // of pixsMeasuredScrollWidth.
            panelHeader.Children.Clear();

            Beat beat = null;
            int measure = 0;
            int number = 1;
            // measure is the start tick of the current bar. beat starts null and is used for every
            // label width, so Beats needs an entry at tick 0.
            while (measure < MainWindow.Model.Editor.Score.Parts.First().Notes.Count)
            {
                bool numbered = false;
                if (MainWindow.Model.Editor.Score.Beats.ContainsKey(measure))
                {
                    beat = MainWindow.Model.Editor.Score.Beats[measure];
                    numbered = true;
                }

                TextBlock text = new TextBlock();
                // The time signature is appended only on bars where a Beats entry begins, giving
                // labels like "3 (Beat=3/4)"; other bars show just the number.
                text.Text = number.ToString() + (numbered ? " (" + Properties.Resources.Beat + "=" + ((int)beat.Numerator).ToString() + "/" + ((int)beat.Denominator).ToString() + ")" : "");
                text.TextAlignment = TextAlignment.Center;
                text.Foreground = Brushes.MidnightBlue;
                text.FontWeight = FontWeights.SemiBold;
                text.FontSize = 10;
                // Each label is as wide as its bar in pixels, so the labels line up with the notes
                // below. For example, a bar of 192 ticks at 0.5 pixels per tick is 96 pixels wide.
                text.Width = beat.ToBarSizeInTick() * PixsInTick;
                text.ContextMenu = new ContextMenu();
                panelHeader.Children.Add(text);

                // The walk advances by one bar of the current time signature until it passes the
                // last tick.
                measure += beat.ToBarSizeInTick();
                number++;
            }

            (panelHeader.Children[panelHeader.Children.Count - 1] as TextBlock).Margin = new Thickness(0, 0, pixsMeasuredScrollWidth, 0);
        }
    }
}
