/*
 * Connects the score editor's WPF controls to their handlers and implements the handlers for note
 * length, default volume, part settings, adding, removing and reordering parts, and the beat menu
 * on bar headers. Most handlers follow one sequence: mark the routed event handled, ask
 * subscribers whether to cancel, change MainWindow.Model, redraw through UpdateViews, then raise a
 * completion event. Setting handlers use the SettingChangeStarted, SettingChanging and
 * SettingChangeCompleted events, and beat handlers use EditStarted, Editing and EditCompleted.
 * InstallEvents and UninstallEvents walk the child collections as they are at call time, so the
 * two lists must stay mirror images. Exceptions are caught in each handler and shown through
 * MainWindow.ShowExceptionDialog.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Text.RegularExpressions;
using DrawingColor = System.Drawing.Color;

namespace NekoChord
{
	// N分音符長変更イベント、パート追加／削除、小節メニューなどを担当
	internal partial class ScoreEditor
	{
		/// <summary>
		/// Subscribes to controls that exist at the moment of the call, so controls created later
		/// get no handlers until this runs again. Calling it twice without UninstallEvents in
		/// between attaches every handler twice, and each event then runs its handler twice.
		/// </summary>
		internal void InstallEvents()
		{
			// N分音符
			this.comboNoteLength.SelectionChanged += NoteLengthChanged;

			// デフォルトボリューム
			this.sliderDefaultVolume.ValueChanged += DefaultVolumeChanged;

			// パート
			foreach (var child in this.panelParts.Children)
			{
				// Each part row is a Grid whose children are matched by type. The two combo boxes
				// in a row share a type, so they are told apart by their Name, "type" or
				// "instrument".
				if (child is Grid g)
				{
					foreach (var partControl in g.Children)
					{
						if (partControl is RadioButton rb)
						{
							rb.Checked += ActivePartChanged;
						}

						if (partControl is TextBox t)
						{
							t.TextChanged += PartNameChanged;
							t.GotFocus += PartNameGotFocus;
							t.LostFocus += PartNameLostFocus;
							t.PreviewKeyDown += PartNameKeyDowned;
						}

						if (partControl is ComboBox typeBox && typeBox.Name == "type")
						{
							typeBox.SelectionChanged += PartTypeChanged;
						}

						// Every Button in a part row is treated as the color button.
						if (partControl is Button b)
						{
							b.Click += ColorChangeClicked;
						}

						// RadioButton derives from ToggleButton. Without the exclusion, the
						// active-part radio button would also toggle mute.
						if (partControl is ToggleButton tb && !(tb is RadioButton))
						{
							tb.Checked += MuteChanged;
							tb.Unchecked += MuteChanged;
						}

						if (partControl is ComboBox instrumentBox && instrumentBox.Name == "instrument")
						{
							instrumentBox.SelectionChanged += InstrumentChanged;
						}
					}
				}
			}

			this.buttonPartAdd.Click += AddPartClicked;
			this.buttonPartRemove.Click += RemovePartClicked;
			this.buttonPartLeftShift.Click += LeftShiftClicked;
			this.buttonPartRightShift.Click += RightShiftClicked;

			// 小節ヘッダーのコンテキストメニュー
			foreach (var child in this.panelHeader.Children)
			{
				// Only TextBlock children of the header panel get the bar context menu.
				if (child is TextBlock b)
				{
					b.ContextMenuOpening += HeaderContextMenuOpening;
				}
			}

			// コメント
			foreach (var child in this.canvasComment.Children)
			{
				if (child is EditorComment c)
				{
					c.Changing += CommentChanging;
					c.CommentChanged += CommentChanged;
					c.CommentRemoved += CommentRemoved;
				}
			}

			// テンポ
			foreach (var child in this.canvasTempo.Children)
			{
				if (child is EditorTempo c)
				{
					c.Changing += TempoChanging;
					c.TempoChanged += TempoChanged;
					c.TempoRemoved += TempoRemoved;
					c.AllTempoChanged += AllTempoChanged;
				}
			}

			// 音符
			foreach (KeyValuePair<Location, EditorNote> item in this.notes)
			{
				// Each note in the notes dictionary gets the full set of click, move, resize and
				// context-menu handlers.
				item.Value.ClickStarted += NoteClickStarted;
				item.Value.Clicked += NoteClicked;
				item.Value.MoveStarted += NoteMoveStarted;
				item.Value.Moving += NoteMoving;
				item.Value.MoveCompleted += NoteMoveCompleted;
				item.Value.ResizeStarted += NoteResizeStarted;
				item.Value.Resizing += NoteResizing;
				item.Value.ResizeCompleted += NoteResizeCompleted;
				item.Value.ContextMenuOpening += NoteContextMenuOpening;
			}

			// 音符挿入
			foreach (var child in this.canvasEditor.Children)
			{
				if (child is Rectangle r)
				{
					// Only rectangles named "background…" or "highlight", and lines named
					// "background…", start a note insertion. Other canvas children, such as notes,
					// do not.
					if (r.Name.StartsWith("background") ||
						r.Name == "highlight")
					{
						r.MouseLeftButtonDown += NoteInsertStarted;
					}
				}

				if (child is Line l)
				{
					if (l.Name.StartsWith("background"))
					{
						l.MouseLeftButtonDown += NoteInsertStarted;
					}
				}
			}
			// MouseMove on canvasEditor carries two handlers, this one and RangeSelectionMoved,
			// and both run on every move.
			this.canvasEditor.MouseMove += NoteInsertLengthChanged;
			this.canvasEditor.MouseLeftButtonUp += NoteInsertCompleted;
			this.canvasEditor.MouseLeave += NoteInsertCompleted; // マウスが領域外に出る事も想定しておく

			// 範囲選択
			this.canvasEditor.MouseRightButtonDown += RangeSelectionStarted;
			this.canvasEditor.MouseMove += RangeSelectionMoved;
			this.canvasEditor.MouseRightButtonUp += RangeSelectionEnded;

			// 再生カーソル操作
			this.cursorGrip.DragStarted += CursorDragStarted;
			this.cursorGrip.DragDelta += CursorDragDelta;
			this.cursorGrip.DragCompleted += CursorDragCompleted;
			// Clicks on the comment, tempo and cursor-background canvases all go to the same
			// cursor handler.
			this.canvasComment.MouseLeftButtonDown += CursorCanvasClicked;
			this.canvasTempo.MouseLeftButtonDown += CursorCanvasClicked;
			this.canvasCursorBackground.MouseLeftButtonDown += CursorCanvasClicked;

			// カーソルドラッグのコンテキストメニュー
			this.cursorGrip.TempoAdded += TempoAdded;
			this.cursorGrip.CommentAdded += CommentAdded;

			// Alt+Scrollでボリューム変更
			this.AltScrolled += VolumeChanged;
		}

		/// <summary>
		/// Detaches only from controls that are in the collections now. A control removed from a
		/// collection before this runs keeps its handlers. Any subscription added to InstallEvents
		/// needs a matching removal here.
		/// </summary>
		internal void UninstallEvents()
		{
			// N分音符
			this.comboNoteLength.SelectionChanged -= NoteLengthChanged;

			// デフォルトボリューム
			this.sliderDefaultVolume.ValueChanged -= DefaultVolumeChanged;

			// パート
			foreach (var child in this.panelParts.Children)
			{
				if (child is Grid g)
				{
					foreach (var partControl in g.Children)
					{
						if (partControl is RadioButton rb)
						{
							rb.Checked -= ActivePartChanged;
						}

						if (partControl is TextBox t)
						{
							t.TextChanged -= PartNameChanged;
							t.GotFocus -= PartNameGotFocus;
							t.LostFocus -= PartNameLostFocus;
							t.PreviewKeyDown -= PartNameKeyDowned;
						}

						if (partControl is ComboBox typeBox && typeBox.Name == "type")
						{
							typeBox.SelectionChanged -= PartTypeChanged;
						}

						if (partControl is Button b)
						{
							b.Click -= ColorChangeClicked;
						}

						if (partControl is ToggleButton tb && !(tb is RadioButton))
						{
							tb.Checked -= MuteChanged;
							tb.Unchecked -= MuteChanged;
						}

						if (partControl is ComboBox instrumentBox && instrumentBox.Name == "instrument")
						{
							instrumentBox.SelectionChanged -= InstrumentChanged;
						}
					}
				}
			}

			this.buttonPartAdd.Click -= AddPartClicked;
			this.buttonPartRemove.Click -= RemovePartClicked;
			this.buttonPartLeftShift.Click -= LeftShiftClicked;
			this.buttonPartRightShift.Click -= RightShiftClicked;

			// 小節ヘッダーのコンテキストメニュー
			foreach (var child in this.panelHeader.Children)
			{
				if (child is TextBlock b)
				{
					b.ContextMenuOpening -= HeaderContextMenuOpening;
				}
			}

			// コメント
			foreach (var child in this.canvasComment.Children)
			{
				if (child is EditorComment c)
				{
					c.Changing -= CommentChanging;
					c.CommentChanged -= CommentChanged;
					c.CommentRemoved -= CommentRemoved;
				}
			}

			// テンポ
			foreach (var child in this.canvasTempo.Children)
			{
				if (child is EditorTempo c)
				{
					c.Changing -= TempoChanging;
					c.TempoChanged -= TempoChanged;
					c.TempoRemoved -= TempoRemoved;
					c.AllTempoChanged -= AllTempoChanged;
				}
			}

			// 音符
			foreach (KeyValuePair<Location, EditorNote> item in this.notes)
			{
				item.Value.ClickStarted -= NoteClickStarted;
				item.Value.Clicked -= NoteClicked;
				item.Value.MoveStarted -= NoteMoveStarted;
				item.Value.Moving -= NoteMoving;
				item.Value.MoveCompleted -= NoteMoveCompleted;
				item.Value.ResizeStarted -= NoteResizeStarted;
				item.Value.Resizing -= NoteResizing;
				item.Value.ResizeCompleted -= NoteResizeCompleted;
				item.Value.ContextMenuOpening -= NoteContextMenuOpening;
			}

			// 音符挿入
			foreach (var child in this.canvasEditor.Children)
			{
				if (child is Rectangle r)
				{
					if (r.Name.StartsWith("background") ||
						r.Name == "highlight")
					{
						r.MouseLeftButtonDown -= NoteInsertStarted;
					}
				}

				if (child is Line l)
				{
					if (l.Name.StartsWith("background"))
					{
						l.MouseLeftButtonDown -= NoteInsertStarted;
					}
				}
			}
			this.canvasEditor.MouseMove -= NoteInsertLengthChanged;
			this.canvasEditor.MouseLeftButtonUp -= NoteInsertCompleted;
			this.canvasEditor.MouseLeave -= NoteInsertCompleted;

			// 範囲選択
			this.canvasEditor.MouseRightButtonDown -= RangeSelectionStarted;
			this.canvasEditor.MouseMove -= RangeSelectionMoved;
			this.canvasEditor.MouseRightButtonUp -= RangeSelectionEnded;

			// 再生カーソル操作
			this.cursorGrip.DragStarted -= CursorDragStarted;
			this.cursorGrip.DragDelta -= CursorDragDelta;
			this.cursorGrip.DragCompleted -= CursorDragCompleted;
			this.canvasComment.MouseLeftButtonDown -= CursorCanvasClicked;
			this.canvasTempo.MouseLeftButtonDown -= CursorCanvasClicked;
			this.canvasCursorBackground.MouseLeftButtonDown -= CursorCanvasClicked;

			// カーソルドラッグのコンテキストメニュー
			this.cursorGrip.TempoAdded -= TempoAdded;
			this.cursorGrip.CommentAdded -= CommentAdded;

			// Alt+Scrollでボリューム変更
			this.AltScrolled -= VolumeChanged;
		}

		// N分音符
		private void NoteLengthChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				// The event is marked handled before the cancel check, so it stops here even when
				// the change is cancelled.
				SetHandled(e);

				// The || short-circuits: if SettingChangeStarted cancels, SettingChanging is never
				// raised. On cancel, the control panel is redrawn from the model, which puts the
				// control back to the stored value.
				if (OnSettingChangeStarted() || OnSettingChanging())
				{ // 変更キャンセル
					UpdateViews(UpdateViewControlPanel);

					return;
				}

				// A null SelectedItem makes ToString throw, and the catch below shows the
				// exception.
				MainWindow.Model.Editor.NoteType = NoteNameTable.ToType(this.comboNoteLength.SelectedItem.ToString());

				OnSettingChangeCompleted();
			}
			catch (Exception ex)
			{
				MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
			}
		}

		/// <summary>
		/// Returns false when nobody subscribes. All subscribers share one EditorEventArgs, so the
		/// Cancel value left after the last subscriber runs decides the result.
		/// </summary>
		private bool OnSettingChangeStarted()
		{
			if (this.SettingChangeStarted == null)
			{
				return false;
			}

			var ee = new EditorEventArgs();

			this.SettingChangeStarted(this, ee);

			return ee.Cancel;
		}

		/// <summary>
		/// Same cancel rule as OnSettingChangeStarted, raised second.
		/// </summary>
		private bool OnSettingChanging()
		{
			if (this.SettingChanging == null)
			{
				return false;
			}

			var ee = new EditorEventArgs();

			this.SettingChanging(this, ee);

			return ee.Cancel;
		}

		/// <summary>
		/// Raised only after the model change, or after the dialog in handlers that open one.
		/// </summary>
		private void OnSettingChangeCompleted()
		{
			if (this.SettingChangeCompleted == null)
			{
				return;
			}

			var ee = new EditorEventArgs();

			this.SettingChangeCompleted(this, ee);
		}

		/// <summary>
		/// Args that carry no RoutedEvent are left untouched. Only args raised as a routed event
		/// are marked handled.
		/// </summary>
		private void SetHandled(RoutedEventArgs e)
		{
			if (e.RoutedEvent != null)
			{
				e.Handled = true;
			}
		}

		// デフォルトボリューム
		private void DefaultVolumeChanged(object sender, RoutedEventArgs e)
		{
			try
			{
				SetHandled(e);

				if (OnSettingChangeStarted() || OnSettingChanging())
				{ // 変更キャンセル
					UpdateViews(UpdateViewControlPanel);

					return;
				}

				// The cast truncates the slider value, for example 63.8 becomes 63. The text is
				// filled from the stored int, so it shows the model value and not the raw slider
				// value.
				MainWindow.Model.Editor.DefaultVolume = (int)this.sliderDefaultVolume.Value;
				this.textDefaultVolume.Text = MainWindow.Model.Editor.DefaultVolume.ToString("0");

				OnSettingChangeCompleted();
			}
			catch (Exception ex)
			{
				MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
			}
		}

		// パート
		private void ActivePartChanged(object sender, RoutedEventArgs e)
		{
			try
			{
				SetHandled(e);

				if (OnSettingChangeStarted() || OnSettingChanging())
				{ // 変更キャンセル
					UpdateViews(UpdateViewControlPanel);

					return;
				}

				// Each radio button's Tag must hold the part index as a boxed int, or the unboxing
				// cast throws.
				MainWindow.Model.Editor.ActivePart = (int)((RadioButton)sender).Tag;

				// Only the notes' Z-index view is redrawn here, not the whole editor.
				UpdateViews(UpdateViewNoteZIndex);

				OnSettingChangeCompleted();
			}
			catch (Exception ex)
			{
				MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
			}
		}

		private void PartNameChanged(object sender, RoutedEventArgs e)
		{
			try
			{
				SetHandled(e);

				if (OnSettingChangeStarted() || OnSettingChanging())
				{ // 変更キャンセル
					UpdateViews(UpdateViewControlPanel);

					return;
				}

				var box = (TextBox)sender;
				// TextChanged fires on every keystroke, so each character runs the whole start,
				// changing and completed cycle.
				MainWindow.Model.Editor.Score.Parts[(int)box.Tag].Name = box.Text;

				OnSettingChangeCompleted();
			}
			catch (Exception ex)
			{
				MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
			}
		}

		private void PartNameGotFocus(object sender, RoutedEventArgs e)
		{
			try
			{
				SetHandled(e);

				// Shortcuts are removed while a name box has focus and put back in
				// PartNameLostFocus. The two handlers must stay paired.
				MainWindow.Instance.UninstallShortcuts();
			}
			catch (Exception ex)
			{
				MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
			}
		}

		private void PartNameLostFocus(object sender, RoutedEventArgs e)
		{
			try
			{
				SetHandled(e);

				MainWindow.Instance.InstallShortcuts();
			}
			catch (Exception ex)
			{
				MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
			}
		}

		private void PartNameKeyDowned(object sender, KeyEventArgs e)
		{
			try
			{
				// Return moves focus to the next control, which fires LostFocus and restores the
				// shortcuts. The key event is not marked handled here.
				if (e.Key == Key.Return)
				{
					((TextBox)sender).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
				}
			}
			catch (Exception ex)
			{
				MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
			}
		}

		private void PartTypeChanged(object sender, RoutedEventArgs e)
		{
			try
			{
				SetHandled(e);

				if (OnSettingChangeStarted() || OnSettingChanging())
				{ // 変更キャンセル
					UpdateViews(UpdateViewControlPanel);

					return;
				}

				var box = (ComboBox)sender;
				// SelectedIndex is cast straight to PartType, so the combo's item order must match
				// the enum order. An index of -1 gives an undefined PartType value without
				// throwing.
				MainWindow.Model.Editor.Score.Parts[(int)box.Tag].Type = (PartType)box.SelectedIndex;

				UpdateViews(UpdateView);

				OnSettingChangeCompleted();
			}
			catch (Exception ex)
			{
				MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
			}
		}

		private void ColorChangeClicked(object sender, RoutedEventArgs e)
		{
			try
			{
				SetHandled(e);

				if (OnSettingChangeStarted() || OnSettingChanging())
				{ // 変更キャンセル
					UpdateViews(UpdateViewControlPanel);

					return;
				}

				var btn = (Button)sender;

				// 色情報を取得
				Rgb rgb = MainWindow.Model.Editor.Score.Parts[(int)btn.Tag].Color;

				// カラーダイアログを表示して色変更
				var dialog = new System.Windows.Forms.ColorDialog { Color = DrawingColor.FromArgb(rgb.R, rgb.G, rgb.B) };
				// If the dialog is cancelled, the color stays as it was, but the view is still
				// redrawn and completion is still raised.
				if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					rgb.R = dialog.Color.R;
					rgb.G = dialog.Color.G;
					rgb.B = dialog.Color.B;
				}

				UpdateViews(UpdateView);

				OnSettingChangeCompleted();
			}
			catch (Exception ex)
			{
				MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
			}
		}

		private void MuteChanged(object sender, RoutedEventArgs e)
		{
			try
			{
				SetHandled(e);

				if (OnSettingChangeStarted() || OnSettingChanging())
				{ // 変更キャンセル
					UpdateViews(UpdateViewControlPanel);

					return;
				}

				var toggle = (ToggleButton)sender;
				// A three-state null IsChecked counts as not muted.
				MainWindow.Model.Editor.Score.Parts[(int)toggle.Tag].Mute = toggle.IsChecked ?? false;

				// Mute changes redraw only the control panel.
				UpdateViews(UpdateViewControlPanel);

				OnSettingChangeCompleted();
			}
			catch (Exception ex)
			{
				MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
			}
		}

		private void InstrumentChanged(object sender, RoutedEventArgs e)
		{
			try
			{
				SetHandled(e);

				if (OnSettingChangeStarted() || OnSettingChanging())
				{ // 変更キャンセル
					UpdateViews(UpdateViewControlPanel);

					return;
				}

				var box = (ComboBox)sender;
				// The instrument is stored as the ToString text of the selected item.
				MainWindow.Model.Editor.Score.Parts[(int)box.Tag].Instrument = box.SelectedItem.ToString();

				OnSettingChangeCompleted();
			}
			catch (Exception ex)
			{
				MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
			}
		}

		private void AddPartClicked(object sender, RoutedEventArgs e)
		{
			try
			{
				SetHandled(e);

				if (OnSettingChangeStarted() || OnSettingChanging())
				{ // 変更キャンセル
					UpdateViews(UpdateViewControlPanel);

					return;
				}

				// The add dialog opens with a color from PartColor.Generate, and the user's chosen
				// color comes back in PartColor.
				var window = new PartAddWindow(PartColor.Generate()) { Owner = MainWindow.Instance };
				window.ShowDialog();

				if (window.SuccessfullyClosed)
				{
					var part = new Part
					{
						Name = window.PartName,
						Type = window.PartType,
						Instrument = MainWindow.Model.ToneSetting.DefaultInstrument,
						Color = window.PartColor
					};
					MainWindow.Model.Editor.Score.Parts.Add(part);
					// Called after Add so that the new part is included in the adjustment.
					ModelUtil.CeilingPartsLengthToBarSize(MainWindow.Model);

					// The new part is last in the list, so its index Count - 1 becomes the active
					// part.
					MainWindow.Model.Editor.ActivePart = MainWindow.Model.Editor.Score.Parts.Count - 1;

					UpdateViews(UpdateView);
				}

				// Completion is raised even when the add dialog was closed without success.
				OnSettingChangeCompleted();
			}
			catch (Exception ex)
			{
				MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
			}
		}

		private void RemovePartClicked(object sender, RoutedEventArgs e)
		{
			try
			{
				SetHandled(e);

				if (OnSettingChangeStarted() || OnSettingChanging())
				{ // 変更キャンセル
					UpdateViews(UpdateViewControlPanel);

					return;
				}

				// The last part is never removed. It is reset instead, so Parts never becomes
				// empty. Instrument is set after SetInitialValue, so the default instrument
				// replaces whatever the reset left.
				if (MainWindow.Model.Editor.Score.Parts.Count == 1)
				{ // パートが1つのときは削除せずに初期値に戻す
					MainWindow.Model.Editor.Score.Parts.First().SetInitialValue();
					MainWindow.Model.Editor.Score.Parts.First().Instrument = MainWindow.Model.ToneSetting.DefaultInstrument;
				}
				else
				{ // パートが2つ以上なら削除
					// Removes the active part and makes part 0 active. For example, with 3 parts
					// and active part 2, index 2 is removed and the active part becomes 0.
					MainWindow.Model.Editor.Score.Parts.RemoveAt(MainWindow.Model.Editor.ActivePart);
					MainWindow.Model.Editor.ActivePart = 0;
				}

				UpdateViews(UpdateView);

				OnSettingChangeCompleted();
			}
			catch (Exception ex)
			{
				MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
			}
		}

		private void LeftShiftClicked(object sender, RoutedEventArgs e)
		{
			try
			{
				SetHandled(e);

				if (OnSettingChangeStarted() || OnSettingChanging())
				{ // 変更キャンセル
					UpdateViews(UpdateViewControlPanel);

					return;
				}

				// Swaps the active part with the one before it, and the active index follows the
				// moved part. For example, [A,B,C] with active 1 becomes [B,A,C] with active 0. At
				// index 0 nothing moves, but completion is still raised.
				if (MainWindow.Model.Editor.Score.Parts.Count >= 2 && MainWindow.Model.Editor.ActivePart > 0)
				{
					Part part = MainWindow.Model.Editor.Score.Parts[MainWindow.Model.Editor.ActivePart - 1];
					MainWindow.Model.Editor.Score.Parts[MainWindow.Model.Editor.ActivePart - 1] = MainWindow.Model.Editor.Score.Parts[MainWindow.Model.Editor.ActivePart];
					MainWindow.Model.Editor.Score.Parts[MainWindow.Model.Editor.ActivePart] = part;
					MainWindow.Model.Editor.ActivePart--;

					UpdateViews(UpdateView);
				}

				OnSettingChangeCompleted();
			}
			catch (Exception ex)
			{
				MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
			}
		}

		private void RightShiftClicked(object sender, RoutedEventArgs e)
		{
			try
			{
				SetHandled(e);

				if (OnSettingChangeStarted() || OnSettingChanging())
				{ // 変更キャンセル
					UpdateViews(UpdateViewControlPanel);

					return;
				}

				// Mirror of LeftShiftClicked. For example, [A,B,C] with active 1 becomes [A,C,B]
				// with active 2. The last part cannot move right.
				if (MainWindow.Model.Editor.Score.Parts.Count >= 2 && MainWindow.Model.Editor.ActivePart < MainWindow.Model.Editor.Score.Parts.Count - 1)
				{
					Part part = MainWindow.Model.Editor.Score.Parts[MainWindow.Model.Editor.ActivePart + 1];
					MainWindow.Model.Editor.Score.Parts[MainWindow.Model.Editor.ActivePart + 1] = MainWindow.Model.Editor.Score.Parts[MainWindow.Model.Editor.ActivePart];
					MainWindow.Model.Editor.Score.Parts[MainWindow.Model.Editor.ActivePart] = part;
					MainWindow.Model.Editor.ActivePart++;

					UpdateViews(UpdateView);
				}

				OnSettingChangeCompleted();
			}
			catch (Exception ex)
			{
				MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
			}
		}

		// 小節メニュー
		private void HeaderContextMenuOpening(object sender, RoutedEventArgs e)
		{
			try
			{
				var header = (TextBlock)sender;
				var menu = header.ContextMenu;
				// The header text starts with a 1-based bar number. The leading digits minus one
				// give a 0-based index, stored in the item Name, for example "5…" becomes "bar_4".
				// Text with no leading digits makes int.Parse fail, and the catch below handles
				// it.
				string itemName = "bar_" + (int.Parse(Regex.Match(header.Text, "^[0-9]+").Value) - 1).ToString();

				// The menu is rebuilt on every opening, so its items always carry the bar index of
				// the header that was clicked.
				menu.Items.Clear();

				// 拍子変更
				var itemChange = new MenuItem
				{
					Header = Properties.Resources.BeatChange,
					Name = itemName
				};
				itemChange.Click += BeatChangeClicked;
				menu.Items.Add(itemChange);

				// 拍子削除
				var itemRemove = new MenuItem
				{
					Header = Properties.Resources.BeatRemove,
					Name = itemName
				};
				itemRemove.Click += BeatRemoveClicked;
				menu.Items.Add(itemRemove);
			}
			catch (Exception ex)
			{
				MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
			}
		}

		private void BeatChangeClicked(object sender, RoutedEventArgs e)
		{
			try
			{
				SetHandled(e);

				// Beat handlers use the edit events rather than the setting events. On cancel,
				// nothing is redrawn.
				if (OnEditStarted() || OnEditing())
				{ // 編集キャンセル
					return;
				}

				BeatSettingWindow window = new BeatSettingWindow { Owner = MainWindow.Instance };
				window.ShowDialog();

				if (window.SuccessfullyClosed)
				{
					// Splitting "bar_N" on '_' gives back the bar index set in
					// HeaderContextMenuOpening. BarIndexToTick then turns it into the key of the
					// Beats dictionary.
					var nameParts = ((MenuItem)sender).Name.Split('_');
					int tick = ModelUtil.BarIndexToTick(int.Parse(nameParts[1]), MainWindow.Model);

					// An existing beat at that tick is replaced, and otherwise a new one is added,
					// so there is never a duplicate-key failure.
					if (MainWindow.Model.Editor.Score.Beats.ContainsKey(tick))
					{
						MainWindow.Model.Editor.Score.Beats[tick] = window.Beat;
					}
					else
					{
						MainWindow.Model.Editor.Score.Beats.Add(tick, window.Beat);
					}

					// After any beat change, invalid beats are fixed first, then the part lengths
					// are adjusted to the bar sizes.
					ModelUtil.FixInvalidBeats(MainWindow.Model);
					ModelUtil.CeilingPartsLengthToBarSize(MainWindow.Model);

					UpdateViews(UpdateView);
				}

				// Raised even when the beat dialog was cancelled.
				OnEditCompleted();
			}
			catch (Exception ex)
			{
				MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
			}
		}

		/// <summary>
		/// Same cancel rule as OnSettingChangeStarted, for edit operations.
		/// </summary>
		private bool OnEditStarted()
		{
			if (this.EditStarted == null)
			{
				return false;
			}

			var ee = new EditorEventArgs();

			this.EditStarted(this, ee);

			return ee.Cancel;
		}

		private bool OnEditing()
		{
			if (this.Editing == null)
			{
				return false;
			}

			var ee = new EditorEventArgs();

			this.Editing(this, ee);

			return ee.Cancel;
		}

		private void OnEditCompleted()
		{
			if (this.EditCompleted == null)
			{
				return;
			}

			var ee = new EditorEventArgs();

			this.EditCompleted(this, ee);
		}

		private void BeatRemoveClicked(object sender, RoutedEventArgs e)
		{
			try
			{
				SetHandled(e);

				if (OnEditStarted() || OnEditing())
				{ // 編集キャンセル
					return;
				}

				var nameParts = ((MenuItem)sender).Name.Split('_');
				int tick = ModelUtil.BarIndexToTick(int.Parse(nameParts[1]), MainWindow.Model);

				// The beat at tick 0 is not removed. A dialog replaces it instead. Cancelling that
				// dialog returns before the fix-up, the redraw and EditCompleted.
				if (tick == 0)
				{
					BeatSettingWindow window = new BeatSettingWindow { Owner = MainWindow.Instance };
					window.ShowDialog();

					if (window.SuccessfullyClosed)
					{
						MainWindow.Model.Editor.Score.Beats[0] = window.Beat;
					}
					else
					{
						return;
					}
				}
				else
				{
					// Removing a bar that has no beat changes nothing, but the fix-up, redraw and
					// completion below still run.
					if (MainWindow.Model.Editor.Score.Beats.ContainsKey(tick))
					{
						MainWindow.Model.Editor.Score.Beats.Remove(tick);
					}
				}

				ModelUtil.FixInvalidBeats(MainWindow.Model);
				ModelUtil.CeilingPartsLengthToBarSize(MainWindow.Model);

				UpdateViews(UpdateView);

				OnEditCompleted();
			}
			catch (Exception ex)
			{
				MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
			}
		}
	}
}
