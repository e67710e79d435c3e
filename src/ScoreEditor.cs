/*
 * Builds a score editor as a grid of horizontal strips that scroll together: header, comment,
 * tempo, cursor, the note editor, loudness, and an options row for note length, default volume and
 * parts. The constructor lays out every control and then adds keyboard shortcuts to the main
 * window. EndInit must run afterwards, because it measures the scrollbar width and connects
 * scrolling and Alt-wheel handling. Only the editor's horizontal offset drives the other strips.
 * The public Copy, Cut, Paste and Remove methods pass through to note helpers of the same partial
 * class. SetDifferenceMarks draws blinking outlines over the notes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

using Wpf = System.Windows.Media.Animation;

namespace NekoChord {
	internal partial class ScoreEditor : Grid {
		#region Private

		private const double BorderThickness = 1;
		/// <summary>
		/// Stroke width of the vertical cursor line. The line is shifted left by half this value so
		/// that it is centred on its x position.
		/// </summary>
		private const double CursorThickness = 1.2;

		/// <summary>
		/// Each strip is a ScrollViewer that wraps a panel or canvas. Only scrollEditor shows
		/// scrollbars; the other viewers hide them and copy its horizontal offset in EndInit.
		/// </summary>
		private ScrollViewer scrollHeader;
		private StackPanel panelHeader;

		private ScrollViewer scrollComment;
		private Canvas canvasComment;
		private System.Windows.Shapes.Rectangle canvasCommentBackground;

		private ScrollViewer scrollTempo;
		private Canvas canvasTempo;
		private System.Windows.Shapes.Rectangle canvasTempoBackground;

		private ScrollViewer scrollCursor;
		private Canvas canvasCursor;
		private System.Windows.Shapes.Rectangle canvasCursorBackground;
		private EditorCursor cursorGrip;
		private System.Windows.Shapes.Line lineCursor;

		private ScrollViewer scrollEditor;
		private Canvas canvasEditor;

		private ScrollViewer scrollLoudness;
		private Canvas canvasLoudness;

		private ComboBox comboNoteLength;
		private Slider sliderDefaultVolume;
		private TextBlock textDefaultVolume;
		private StackPanel panelParts;

		private RoundButton buttonPartAdd;
		private RoundButton buttonPartRemove;
		private RoundButton buttonPartLeftShift;
		private RoundButton buttonPartRightShift;

		/// <summary>
		/// Set once in EndInit from a temporary ScrollBar's Width and exposed through ScrollHeight.
		/// </summary>
		private double pixsMeasuredScrollWidth;

		private Point? insertStartPoint;
		private EditorNote movingNote;
		private (double leftBound, double rightBound) movingNoteBounds;
		private Point? selectionStartPoint;

		/// <summary>
		/// These fields hold Alt-wheel state. systemKeyIsDown follows Key.System presses on the
		/// main window. hasScrolledWithSystemKeyDown records that a wheel event was taken over
		/// during the current Alt press. lastFocusedControl is the element focused before the first
		/// such wheel, and focus goes back to it when Alt is released.
		/// </summary>
		private bool hasScrolledWithSystemKeyDown;
		private bool systemKeyIsDown;
		private IInputElement lastFocusedControl;
		private int movingKeysDelta;

		#endregion

		#region Internal

		/// <summary>
		/// Pixel height of one key row. Difference rectangles use it as their height, and the
		/// cursor line spans 108 of these rows.
		/// </summary>
		internal const double NoteHeight = 9;
		/// <summary>
		/// Default horizontal zoom. A tick position is multiplied by it to give x, so tick 480
		/// lands at 81.6 px.
		/// </summary>
		internal const double InitialTickWidth = 0.17;

		public event Action<object, EditorEventArgs> SettingChangeStarted;
		public event Action<object, EditorEventArgs> SettingChanging;
		public event Action<object, EditorEventArgs> SettingChangeCompleted;
		public event Action<object, EditorEventArgs> EditStarted;
		public event Action<object, EditorEventArgs> Editing;
		public event Action<object, EditorEventArgs> EditCompleted;
		public event Action<object, EditErrorEventArgs> ErrorCaused;
		public event ScrollChangedEventHandler ScrollChanged;
		/// <summary>
		/// Raised from the editor's PreviewMouseWheel only while Alt is held. The normal scroll is
		/// cancelled in that case.
		/// </summary>
		private event Action<object, MouseWheelEventArgs> AltScrolled;

		/// <summary>
		/// When Alt is released after an Alt-scroll, every note in this dictionary has its Cursor
		/// reset to null.
		/// </summary>
		private IDictionary<Location, EditorNote> notes = new Dictionary<Location, EditorNote>();

		/// <summary>
		/// Returns the scrollbar Width measured in EndInit, despite the property's name.
		/// </summary>
		public double ScrollHeight => pixsMeasuredScrollWidth;
		/// <summary>
		/// Ticks to pixels factor. SetDifferenceMarks uses it to turn a start and length into x and
		/// width.
		/// </summary>
		public double PixsInTick { get; set; } = InitialTickWidth;

		#endregion

		/// <summary>
		/// InitLayout creates every control that the other methods touch. InitShortcut uses
		/// MainWindow.Instance, so the window must exist before an editor is built, and each new
		/// editor adds another set of bindings.
		/// </summary>
		public ScoreEditor() {
			InitLayout();
			InitShortcut();
		}

		/// <summary>
		/// These four pass straight through to helpers in the same partial class and return their
		/// string results.
		/// </summary>
		public string Copy() => CopyNotes();

		public string Cut() => CutNotes();

		public string Paste() => PasteNotes();

		public string Remove() => RemoveNotes();

		/// <summary>
		/// The cursor's x is the grip's left edge plus half its width, which is its centre. The
		/// view does not move if that point is strictly inside the viewport. Otherwise the view
		/// scrolls so the cursor sits 10% from the left: with a viewport of 1000 and a cursor at
		/// 5000, the offset becomes 4900.
		/// </summary>
		public void ScrollToCursor() {
			double cursorX = Canvas.GetLeft(cursorGrip) + cursorGrip.Width / 2;
			if (scrollEditor.HorizontalOffset < cursorX
					&& cursorX < scrollEditor.HorizontalOffset + scrollEditor.ViewportWidth) return;
			scrollEditor.ScrollToHorizontalOffset(
				cursorX - scrollEditor.ViewportWidth * 0.1);
		}

		public void SetDifferenceMarks(
				IList<Difference> differences) {
			// Clears the marks from the previous call, matched by the Name "difference". After
			// each RemoveAt, i is decremented so the child that shifts into slot i is still
			// checked.
			for (int i = 0; i < canvasEditor.Children.Count; i++) {
				if (canvasEditor.Children[i] is System.Windows.Shapes.Rectangle rect
					&& rect.Name == "difference") {
					canvasEditor.Children.RemoveAt(i--);
				}
			}
			// One animation object is shared by all marks. Opacity rises from 0.2 to 1 in 440 ms,
			// reverses and repeats forever, so one blink cycle lasts 880 ms.
			var animation = new Wpf::DoubleAnimation(
				0.2,
				1,
				new TimeSpan(0, 0, 0, 0, 440)) {
				RepeatBehavior = Wpf::RepeatBehavior.Forever,
				AutoReverse = true
			};
			foreach (Difference diff in differences) {
				double x = diff.Start * PixsInTick;
				// The key is flipped into a row index before calling GetY, so key 107 becomes row
				// 0 and key 60 becomes row 47.
				double y = GetY(108 - diff.Key - 1);
				double width = diff.Length * PixsInTick;
				string message = "";
				if (diff.Type == DifferenceType.Added) {
					message = Properties.Resources.Added;
				} else if (diff.Type == DifferenceType.Removed) {
					message = Properties.Resources.Removed;
				} else if (diff.Type == DifferenceType.Modified) {
					message = Properties.Resources.Modified;
					// Deltas are appended with their sign. A positive value gets an explicit " +",
					// as in "+2". A negative value already prints its own minus, as in " -3". A
					// zero delta is left out.
					if (diff.KeyDelta != 0) {
						message += ", " + Properties.Resources.Key
								+ (diff.KeyDelta > 0 ? " +" : " ")
								+ diff.KeyDelta;
					}
					if (diff.VolumeDelta != 0) {
						message += ", " + Properties.Resources.Volume
								+ (diff.VolumeDelta > 0 ? " +" : " ")
								+ diff.VolumeDelta;
					}
				} else if (diff.Type == DifferenceType.Replaced) {
					message = Properties.Resources.Replaced;
				} else {
					// Any type other than the four handled above throws, so the final Yellow in
					// the brush chain below only applies to Replaced.
					throw new InvalidOperationException();
				}
				// Added is shown in magenta, Removed in blue, Modified in light green, and
				// Replaced in yellow.
				SolidColorBrush stroke = diff.Type == DifferenceType.Added
						? Brushes.Magenta
						: diff.Type == DifferenceType.Removed
						? Brushes.Blue
						: diff.Type == DifferenceType.Modified
						? Brushes.LightGreen
						: Brushes.Yellow;
				var rect = new System.Windows.Shapes.Rectangle {
					Stroke = stroke,
					StrokeThickness = 2,
					Fill = null,
					Width = width,
					Height = NoteHeight,
					ToolTip = message,
					Name = "difference"
				};
				// Tooltip delays of 1 ms make the message appear almost as soon as the mouse
				// reaches a mark.
				ToolTipService.SetInitialShowDelay(rect, 1);
				ToolTipService.SetBetweenShowDelay(rect, 1);
				Canvas.SetLeft(rect, x);
				Canvas.SetTop(rect, y);
				// Z-index 10000 puts the marks above the cursor line, which uses 5000.
				Panel.SetZIndex(rect, 10000);
				rect.BeginAnimation(OpacityProperty, animation);
				canvasEditor.Children.Add(rect);
			}
		}

		public override void EndInit() {
			base.EndInit();

			// The ScrollBar is added to the grid only long enough to read its Width, then it is
			// removed again.
			var dummyScroll = new ScrollBar();
			Children.Add(dummyScroll);
			pixsMeasuredScrollWidth = dummyScroll.Width;
			Children.Remove(dummyScroll);

			// The editor's horizontal offset is pushed to the five other strips, and then the same
			// event args are forwarded to ScrollChanged subscribers. Vertical offset is not passed
			// on.
			scrollEditor.ScrollChanged += (s, e) => {
				scrollHeader.ScrollToHorizontalOffset(
						scrollEditor.HorizontalOffset);
				scrollCursor.ScrollToHorizontalOffset(
						scrollEditor.HorizontalOffset);
				scrollTempo.ScrollToHorizontalOffset(
						scrollEditor.HorizontalOffset);
				scrollComment.ScrollToHorizontalOffset(
						scrollEditor.HorizontalOffset);
				scrollLoudness.ScrollToHorizontalOffset(
						scrollEditor.HorizontalOffset);
				ScrollChanged?.Invoke(this, e);
			};

			// WPF reports Alt and Alt-key combinations as Key.System, which is why this checks for
			// it.
			MainWindow.Instance.KeyDown += (s, e) => {
				if (e.Key == Key.System) systemKeyIsDown = true;
			};

			// On Alt release after an Alt-scroll, the work is sent to the thread pool and then
			// back with Dispatcher.Invoke, so it runs after this handler returns. That work
			// restores the saved focus and clears every note's Cursor. The scroll flag is reset
			// even when nothing was scrolled.
			MainWindow.Instance.KeyUp += (s, e) => {
				if (e.Key == Key.System) {
					systemKeyIsDown = false;
					if (hasScrolledWithSystemKeyDown) {
						Task.Delay(0).ContinueWith(t => {
							Dispatcher.Invoke(() => {
								lastFocusedControl?.Focus();
								foreach (KeyValuePair<Location, EditorNote> pair in notes) {
									pair.Value.Cursor = null;
								}
							});
						});
					}
					hasScrolledWithSystemKeyDown = false;
				}
			};

			// PreviewMouseWheel tunnels before the ScrollViewer scrolls. Marking the event handled
			// stops the normal scroll, and AltScrolled is raised instead. Focus is saved only on
			// the first wheel event of each Alt press.
			scrollEditor.PreviewMouseWheel += (s, e) => {
				// Alt must still be held: a release outside the window leaves the flag set.
				if (systemKeyIsDown && Keyboard.Modifiers.HasFlag(ModifierKeys.Alt)) {
					if (!hasScrolledWithSystemKeyDown) {
						lastFocusedControl = Keyboard.FocusedElement;
					}
					hasScrolledWithSystemKeyDown = true;
					e.Handled = true;
					AltScrolled?.Invoke(s, e);
				}
			};
		}

		#region Initialization

		/// <summary>
		/// Builds nine rows: header (auto), comment (10), tempo (10), cursor (15), editor (star),
		/// gap (5), loudness (auto), gap (5), and options (auto). The SetRow indices below depend
		/// on this order.
		/// </summary>
		private void InitLayout() {
			RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
			RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
			RowDefinitions.Add(new RowDefinition { Height = new GridLength(15) });
			RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
			RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
			RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			#region HeaderLayer

			// CanContentScroll false makes the strip scroll by pixels, so the offset copied from
			// the editor lines up. The right padding of 5 matches the editor's padding.
			scrollHeader = new ScrollViewer {
				HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
				VerticalScrollBarVisibility = ScrollBarVisibility.Hidden,
				Padding = new Thickness(0, 0, 5, 1),
				CanContentScroll = false
			};
			SetRow(scrollHeader, 0);
			Children.Add(scrollHeader);
			panelHeader = new StackPanel {
				Orientation = Orientation.Horizontal,
				HorizontalAlignment = HorizontalAlignment.Left,
				Height = 15
			};
			scrollHeader.Content = panelHeader;

			#endregion

			#region CommentLayer

			scrollComment = new ScrollViewer {
				HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
				VerticalScrollBarVisibility = ScrollBarVisibility.Hidden,
				Padding = new Thickness(0, 0, 5, 0),
				CanContentScroll = false
			};
			SetRow(scrollComment, 1);
			Children.Add(scrollComment);
			canvasComment = new Canvas {
				HorizontalAlignment = HorizontalAlignment.Left,
				Height = 10,
				Background = Brushes.Transparent
			};
			scrollComment.Content = canvasComment;
			// A transparent fill, rather than null, keeps the rectangle hit-testable. No Width is
			// set here.
			canvasCommentBackground = new System.Windows.Shapes.Rectangle {
				Fill = Brushes.Transparent,
				Height = 10
			};
			Canvas.SetLeft(canvasCommentBackground, 0);
			Canvas.SetTop(canvasCommentBackground, 0);
			canvasComment.Children.Add(canvasCommentBackground);

			#endregion

			#region TempoLayer

			scrollTempo = new ScrollViewer {
				HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
				VerticalScrollBarVisibility = ScrollBarVisibility.Hidden,
				Padding = new Thickness(0, 0, 5, 0),
				CanContentScroll = false
			};
			SetRow(scrollTempo, 2);
			Children.Add(scrollTempo);
			canvasTempo = new Canvas {
				HorizontalAlignment = HorizontalAlignment.Left,
				Height = 10,
				Background = Brushes.Transparent
			};
			scrollTempo.Content = canvasTempo;
			canvasTempoBackground = new System.Windows.Shapes.Rectangle {
				Fill = Brushes.Transparent,
				Height = 10
			};
			Canvas.SetLeft(canvasTempoBackground, 0);
			Canvas.SetTop(canvasTempoBackground, 0);
			canvasTempo.Children.Add(canvasTempoBackground);

			#endregion

			#region CursorLayer

			scrollCursor = new ScrollViewer {
				HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
				VerticalScrollBarVisibility = ScrollBarVisibility.Hidden,
				Padding = new Thickness(0, 0, 5, 0),
				CanContentScroll = false
			};
			SetRow(scrollCursor, 3);
			Children.Add(scrollCursor);
			// This canvas has no Background, so hit testing on it depends on the transparent
			// rectangle added below.
			canvasCursor = new Canvas {
				HorizontalAlignment = HorizontalAlignment.Left,
				Height = 15
			};
			scrollCursor.Content = canvasCursor;
			canvasCursorBackground = new System.Windows.Shapes.Rectangle {
				Fill = Brushes.Transparent,
				Height = 15
			};
			Canvas.SetLeft(canvasCursorBackground, 0);
			Canvas.SetTop(canvasCursorBackground, 0);
			canvasCursor.Children.Add(canvasCursorBackground);
			cursorGrip = new EditorCursor {
				Fill = CursorColor
			};
			// Moving the grip left by half its width centres it on x = 0. ScrollToCursor adds that
			// half back to find the cursor's x.
			Canvas.SetLeft(cursorGrip, -cursorGrip.Width / 2);
			Canvas.SetTop(cursorGrip, 0);
			canvasCursor.Children.Add(cursorGrip);

			#endregion

			#region EditorLayer

			scrollEditor = new ScrollViewer {
				HorizontalScrollBarVisibility = ScrollBarVisibility.Visible,
				VerticalScrollBarVisibility = ScrollBarVisibility.Visible,
				Padding = new Thickness(0, 0, 5, 0)
			};
			SetRow(scrollEditor, 4);
			Children.Add(scrollEditor);
			canvasEditor = new Canvas {
				HorizontalAlignment = HorizontalAlignment.Left
			};
			scrollEditor.Content = canvasEditor;
			// The line is 972 px tall, which is 108 rows of NoteHeight 9. It is shifted by half
			// its thickness to centre it, and its z-index keeps it under the difference marks.
			lineCursor = new System.Windows.Shapes.Line {
				Stroke = CursorColor,
				StrokeThickness = CursorThickness,
				X1 = 0,
				Y1 = 0,
				X2 = 0,
				Y2 = 972
			};
			Canvas.SetLeft(lineCursor, -CursorThickness / 2);
			Canvas.SetTop(lineCursor, 0);
			Panel.SetZIndex(lineCursor, 5000);
			canvasEditor.Children.Add(lineCursor);

			#endregion

			#region LoudnessLayer

			// This is the only strip without the right padding of 5.
			scrollLoudness = new ScrollViewer {
				HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
				VerticalScrollBarVisibility = ScrollBarVisibility.Hidden,
				CanContentScroll = false
			};
			SetRow(scrollLoudness, 6);
			Children.Add(scrollLoudness);
			canvasLoudness = new Canvas {
				HorizontalAlignment = HorizontalAlignment.Left,
				Background = Brushes.DarkSlateBlue,
				Height = 30
			};
			scrollLoudness.Content = canvasLoudness;

			#endregion

			#region OptionLayer

			// Five columns: the option texts on the left, the parts list stretching in the centre,
			// and the part buttons on the right, with 10 px gaps between them.
			var panelOptions = new Grid {
				Height = 64
			};
			panelOptions.ColumnDefinitions.Add(new ColumnDefinition {
				Width = GridLength.Auto
			});
			panelOptions.ColumnDefinitions.Add(new ColumnDefinition {
				Width = new GridLength(10)
			});
			panelOptions.ColumnDefinitions.Add(new ColumnDefinition {
				Width = new GridLength(1, GridUnitType.Star)
			});
			panelOptions.ColumnDefinitions.Add(new ColumnDefinition {
				Width = new GridLength(10)
			});
			panelOptions.ColumnDefinitions.Add(new ColumnDefinition {
				Width = GridLength.Auto
			});
			SetRow(panelOptions, 8);
			Children.Add(panelOptions);

			// Columns hold a label, a gap, a 150 px control, a gap, and a value text. Rows hold
			// note length, a gap, and default volume.
			var panelOptionTexts = new Grid();
			panelOptionTexts.ColumnDefinitions.Add(new ColumnDefinition {
				Width = GridLength.Auto
			});
			panelOptionTexts.ColumnDefinitions.Add(new ColumnDefinition {
				Width = new GridLength(5)
			});
			panelOptionTexts.ColumnDefinitions.Add(new ColumnDefinition {
				Width = new GridLength(150)
			});
			panelOptionTexts.ColumnDefinitions.Add(new ColumnDefinition {
				Width = new GridLength(5)
			});
			panelOptionTexts.ColumnDefinitions.Add(new ColumnDefinition {
				Width = GridLength.Auto
			});
			panelOptionTexts.RowDefinitions.Add(new RowDefinition {
				Height = GridLength.Auto
			});
			panelOptionTexts.RowDefinitions.Add(new RowDefinition {
				Height = new GridLength(5)
			});
			panelOptionTexts.RowDefinitions.Add(new RowDefinition {
				Height = GridLength.Auto
			});
			SetColumn(panelOptionTexts, 0);
			panelOptions.Children.Add(panelOptionTexts);

			var textNoteLength = new TextBlock {
				Text = Properties.Resources.NoteLength,
				VerticalAlignment = VerticalAlignment.Center,
				TextAlignment = TextAlignment.Right
			};
			SetColumn(textNoteLength, 0);
			SetRow(textNoteLength, 0);
			panelOptionTexts.Children.Add(textNoteLength);

			comboNoteLength = new ComboBox {
				VerticalAlignment = VerticalAlignment.Center
			};
			// Entries are ordered by GetOrder rather than by enum value, so a combo index follows
			// that order. NoteNameTable supplies each entry's text.
			comboNoteLength.Items.Clear();
			foreach (NoteType type in Enum.GetValues(typeof(NoteType))
					.Cast<NoteType>()
					.OrderBy(t => t.GetOrder())) {
				comboNoteLength.Items.Add(NoteNameTable.Contents[type]);
			}
			SetColumn(comboNoteLength, 2);
			SetRow(comboNoteLength, 0);
			panelOptionTexts.Children.Add(comboNoteLength);

			// This local variable shadows the field of the same name. The field is assigned later
			// through this.
			var textDefaultVolume = new TextBlock {
				Text = Properties.Resources.DefaultVolume,
				VerticalAlignment = VerticalAlignment.Center,
				TextAlignment = TextAlignment.Right
			};
			SetColumn(textDefaultVolume, 0);
			SetRow(textDefaultVolume, 2);
			panelOptionTexts.Children.Add(textDefaultVolume);

			// Integer volumes from 0 to 15, snapped to each tick. The start value of 10 matches
			// the "10" text set below. Nothing in this method links the slider to that text.
			sliderDefaultVolume = new Slider {
				Minimum = 0,
				Maximum = 15,
				TickFrequency = 1,
				IsSnapToTickEnabled = true,
				Value = 10,
				VerticalAlignment = VerticalAlignment.Center
			};
			SetColumn(sliderDefaultVolume, 2);
			SetRow(sliderDefaultVolume, 2);
			panelOptionTexts.Children.Add(sliderDefaultVolume);

			this.textDefaultVolume = new TextBlock {
				Text = "10",
				VerticalAlignment = VerticalAlignment.Center
			};
			SetColumn(this.textDefaultVolume, 4);
			SetRow(this.textDefaultVolume, 2);
			panelOptionTexts.Children.Add(this.textDefaultVolume);


			var scrollParts = new ScrollViewer {
				HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
				VerticalScrollBarVisibility = ScrollBarVisibility.Hidden
			};
			SetColumn(scrollParts, 2);
			panelOptions.Children.Add(scrollParts);
			panelParts = new StackPanel {
				Orientation = Orientation.Horizontal,
				HorizontalAlignment = HorizontalAlignment.Center,
				Margin = new Thickness(0, 0, 0, 5)
			};
			scrollParts.Content = panelParts;

			// A 2×2 grid with + and - on the top row and < and > below.
			var panelPart = new Grid();
			panelPart.ColumnDefinitions.Add(new ColumnDefinition {
				Width = GridLength.Auto
			});
			panelPart.ColumnDefinitions.Add(new ColumnDefinition {
				Width = new GridLength(5)
			});
			panelPart.ColumnDefinitions.Add(new ColumnDefinition {
				Width = GridLength.Auto
			});
			panelPart.RowDefinitions.Add(new RowDefinition {
				Height = GridLength.Auto
			});
			panelPart.RowDefinitions.Add(new RowDefinition {
				Height = new GridLength(5)
			});
			panelPart.RowDefinitions.Add(new RowDefinition {
				Height = GridLength.Auto
			});
			SetColumn(panelPart, 4);
			panelOptions.Children.Add(panelPart);

			buttonPartAdd = new RoundButton {
				Content = "+",
				Width = 25,
				Height = 25
			};
			SetColumn(buttonPartAdd, 0);
			SetRow(buttonPartAdd, 0);
			panelPart.Children.Add(buttonPartAdd);

			buttonPartRemove = new RoundButton {
				Content = "-",
				Width = 25,
				Height = 25
			};
			SetColumn(buttonPartRemove, 2);
			SetRow(buttonPartRemove, 0);
			panelPart.Children.Add(buttonPartRemove);

			buttonPartLeftShift = new RoundButton {
				Content = "<",
				Width = 25,
				Height = 25
			};
			SetColumn(buttonPartLeftShift, 0);
			SetRow(buttonPartLeftShift, 2);
			panelPart.Children.Add(buttonPartLeftShift);

			buttonPartRightShift = new RoundButton {
				Content = ">",
				Width = 25,
				Height = 25
			};
			SetColumn(buttonPartRightShift, 2);
			SetRow(buttonPartRightShift, 2);
			panelPart.Children.Add(buttonPartRightShift);

			#endregion
		}

		/// <summary>
		/// Bindings are added to the main window, so they fire for key presses that reach it.
		/// Delete has no modifier; the other shortcuts use Ctrl with A, R, C, X, V, U or D.
		/// </summary>
		private void InitShortcut() {
			MainWindow.Instance.InputBindings.Add(
					new InputBinding(
							new ShortcutCommand(ShortcutSelectAll),
							new KeyGesture(Key.A, ModifierKeys.Control)));
			MainWindow.Instance.InputBindings.Add(
					new InputBinding(
							new ShortcutCommand(ShortcutDeselect),
							new KeyGesture(Key.R, ModifierKeys.Control)));
			MainWindow.Instance.InputBindings.Add(
					new InputBinding(
							new ShortcutCommand(ShortcutCopy),
							new KeyGesture(Key.C, ModifierKeys.Control)));
			MainWindow.Instance.InputBindings.Add(
					new InputBinding(
							new ShortcutCommand(ShortcutCut),
							new KeyGesture(Key.X, ModifierKeys.Control)));
			MainWindow.Instance.InputBindings.Add(
					new InputBinding(
							new ShortcutCommand(ShortcutPaste),
							new KeyGesture(Key.V, ModifierKeys.Control)));
			MainWindow.Instance.InputBindings.Add(
					new InputBinding(
							new ShortcutCommand(ShortcutRemove),
							new KeyGesture(Key.Delete)));
			MainWindow.Instance.InputBindings.Add(
					new InputBinding(
							new ShortcutCommand(ShortcutUp),
							new KeyGesture(Key.U, ModifierKeys.Control)));
			MainWindow.Instance.InputBindings.Add(
					new InputBinding(
							new ShortcutCommand(ShortcutDown),
							new KeyGesture(Key.D, ModifierKeys.Control)));
		}

		#endregion

		#region Shortcut Commands

		/// <summary>
		/// Each shortcut calls the matching click handler with this editor as sender and a new,
		/// empty RoutedEventArgs.
		/// </summary>
		private void ShortcutSelectAll() => SelectAllNotesClicked(
			this,
			new RoutedEventArgs());

		private void ShortcutDeselect() => DeselectAllNotesClicked(
			this,
			new RoutedEventArgs());

		private void ShortcutCopy() => CopyNotesClicked(
			this,
			new RoutedEventArgs());

		private void ShortcutCut() => CutNotesClicked(
			this,
			new RoutedEventArgs());

		private void ShortcutPaste() => PasteNoteClicked(
			this,
			new RoutedEventArgs());

		private void ShortcutRemove() => RemoveNotesClicked(
			this,
			new RoutedEventArgs());

		private void ShortcutUp() => UpNotesClicked(
			this,
			new RoutedEventArgs());

		private void ShortcutDown() => DownNotesClicked(
			this,
			new RoutedEventArgs());

		#endregion
	}
}
