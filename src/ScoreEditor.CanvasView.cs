using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;


namespace NekoChord {
	partial class ScoreEditor: Grid {

		/// <summary>
		/// Width is the tick count of the first part times PixsInTick. Height is GetY(107) +
		/// NoteHeight, which spans all 108 key rows.
		/// </summary>
		void UpdateViewBackground() {
			var width = PixsInTick * MainWindow.Model.Editor.Score.Parts.First().Notes.Count;
			var height = GetY(107) + NoteHeight;
			// Each geometry key maps to a list because several identical tiles may already be on
			// the canvas. Each reuse takes one tile from its list, and any surplus tiles stay in
			// the list and are removed later.
			var tilesOld = new Dictionary<BackgroundTileViewBufferKey, IList<Rectangle>>();
			foreach (var child in canvasEditor.Children) {
				if (child is Rectangle rect && rect.Name == "backgroundTile") {
					var key = new BackgroundTileViewBufferKey {
						Left = Canvas.GetLeft(rect), Top = Canvas.GetTop(rect), Width = rect.Width
					};
					if (!tilesOld.ContainsKey(key)) {
						tilesOld.Add(key, new List<Rectangle>());
					}
					tilesOld[key].Add(rect);
				}
			}
			// Sharp keys get LightGray and all other keys WhiteSmoke, so a reused tile is always
			// refilled in case its key colour differs.
			for (var key = 0; key < 108; key++) {
				var background = Brushes.WhiteSmoke;
				if (Pitch.IsSharp(key)) {
					background = Brushes.LightGray;
				}
				// Rows are reversed, so key 0 uses GetY(107) and key 107 uses GetY(0).
				var top = GetY(108 - key - 1);
				var tileNew = new BackgroundTileViewBufferKey {
					Left = 0, Top = top, Width = width
				};
				if (tilesOld.ContainsKey(tileNew)) {
					var rect = tilesOld[tileNew].First();
					rect.Fill = background;
					tilesOld[tileNew].Remove(rect);
					if (tilesOld[tileNew].Count == 0) {
						tilesOld.Remove(tileNew);
					}
				}
				else {
					var rect = new Rectangle {
						Fill = background, Width = width, Height = NoteHeight, Name = "backgroundTile",
						Tag = key
					};
					Canvas.SetTop(rect, top);
					Canvas.SetLeft(rect, 0);
					Panel.SetZIndex(rect, 1);
					canvasEditor.Children.Add(rect);
				}
			}
			// Whatever is left in the index matched no wanted tile, for example after the width
			// changed, so it is taken off the canvas.
			foreach (var tilesOldEntry in tilesOld) {
				foreach (var tile in tilesOldEntry.Value) {
					canvasEditor.Children.Remove(tile);
				}
			}
			var linesKeyOld = new Dictionary<BackgroundLineViewBufferKey, IList<Line>>();
			foreach (var child in canvasEditor.Children) {
				if (child is Line line && line.Name == "backgroundKey") {
					var key = new BackgroundLineViewBufferKey {
						X1 = line.X1, Y1 = line.Y1, X2 = line.X2, Y2 = line.Y2
					};
					if (!linesKeyOld.ContainsKey(key)) {
						linesKeyOld.Add(key, new List<Line>());
					}
					linesKeyOld[key].Add(line);
				}
			}
			for (var key = 0; key < 108; key++) {
				// Each key line sits half a pixel above the top of its row and is dashed 2 on, 1.5
				// off.
				var y = GetY(108 - key - 1) - 0.5;
				var lineNew = new BackgroundLineViewBufferKey {X1 = 0, Y1 = y, X2 = width, Y2 = y};
				if (linesKeyOld.ContainsKey(lineNew)) {
					var line = linesKeyOld[lineNew].First();
					linesKeyOld[lineNew].Remove(line);
					if (linesKeyOld[lineNew].Count == 0) {
						linesKeyOld.Remove(lineNew);
					}
				}
				else {
					var line = new Line {
						Stroke = BorderColor, StrokeThickness = 1, StrokeDashArray = new DoubleCollection {
							2, 1.5
						},
						X1 = 0, Y1 = y, X2 = width, Y2 = y, Name = "backgroundKey"
					};
					Panel.SetZIndex(line, 10);
					canvasEditor.Children.Add(line);
				}
			}
			foreach (var linesKeyOldEntry in linesKeyOld) {
				foreach (var line in linesKeyOldEntry.Value) {
					canvasEditor.Children.Remove(line);
				}
			}
			var linesOcturveOld = new Dictionary<BackgroundLineViewBufferKey, IList<Line>>();
			foreach (var child in canvasEditor.Children) {
				if (child is Line line && line.Name == "backgroundOcturve") {
					var key = new BackgroundLineViewBufferKey {
						X1 = line.X1, Y1 = line.Y1, X2 = line.X2, Y2 = line.Y2
					};
					if (!linesOcturveOld.ContainsKey(key)) {
						linesOcturveOld.Add(key, new List<Line>());
					}
					linesOcturveOld[key].Add(line);
				}
			}
			for (var key = 0; key < 108; key++) {
				// An octave line is drawn only for keys whose relative key is 10. It is placed
				// NoteHeight + 0.5 above that row's top, which is the top edge of the row above
				// it.
				if (Pitch.ToRelativeKey(key) == 10) {
					var y = GetY(108 - key - 1) - NoteHeight - 0.5;
					var lineNew = new BackgroundLineViewBufferKey {X1 = 0, Y1 = y, X2 = width, Y2 = y};
					if (linesOcturveOld.ContainsKey(lineNew)) {
						var line = linesOcturveOld[lineNew].First();
						linesOcturveOld[lineNew].Remove(line);
						if (linesOcturveOld[lineNew].Count == 0) {
							linesOcturveOld.Remove(lineNew);
						}
					}
					else {
						var line = new Line {
							Stroke = BorderColor, StrokeThickness = 1, X1 = 0, Y1 = y, X2 = width,
							Y2 = y, Name = "backgroundOcturve"
						};
						Panel.SetZIndex(line, 20);
						canvasEditor.Children.Add(line);
					}
				}
			}
			foreach (var linesOcturveOldEntry in linesOcturveOld) {
				foreach (var line in linesOcturveOldEntry.Value) {
					canvasEditor.Children.Remove(line);
				}
			}
			var linesBarOld = new Dictionary<BackgroundLineViewBufferKey, IList<Line>>();
			foreach (var child in canvasEditor.Children) {
				if (child is Line line && line.Name == "backgroundBar") {
					var key = new BackgroundLineViewBufferKey {
						X1 = line.X1, Y1 = line.Y1, X2 = line.X2, Y2 = line.Y2
					};
					if (!linesBarOld.ContainsKey(key)) {
						linesBarOld.Add(key, new List<Line>());
					}
					linesBarOld[key].Add(line);
				}
			}
			var linesBeatOld = new Dictionary<BackgroundLineViewBufferKey, IList<Line>>();
			foreach (var child in canvasEditor.Children) {
				if (child is Line line && line.Name == "backgroundBeat") {
					var key = new BackgroundLineViewBufferKey {
						X1 = line.X1, Y1 = line.Y1, X2 = line.X2, Y2 = line.Y2
					};
					if (!linesBeatOld.ContainsKey(key)) {
						linesBeatOld.Add(key, new List<Line>());
					}
					linesBeatOld[key].Add(line);
				}
			}
			// beat stays null until tick 0 is found in Score.Beats. The loop therefore needs Beats
			// to hold an entry at tick 0; otherwise beat.ToBarSizeInTick is called on null.
			Beat beat = null;
			var tick = 0;
			// tick jumps one bar at a time, so a new Beats entry takes effect only when a bar
			// start lands exactly on its tick. Entries falling inside a bar are never read.
			while (tick < MainWindow.Model.Editor.Score.Parts.First().Notes.Count) {
				if (MainWindow.Model.Editor.Score.Beats.ContainsKey(tick)) {
					beat = MainWindow.Model.Editor.Score.Beats[tick];
				}
				var x = PixsInTick * tick;
				var xBarLine = x - 0.5;
				var barLineNew = new BackgroundLineViewBufferKey {
					X1 = xBarLine, Y1 = 0, X2 = xBarLine, Y2 = height
				};
				if (linesBarOld.ContainsKey(barLineNew)) {
					var line = linesBarOld[barLineNew].First();
					linesBarOld[barLineNew].Remove(line);
					if (linesBarOld[barLineNew].Count == 0) {
						linesBarOld.Remove(barLineNew);
					}
				}
				else {
					var barLine = new Line {
						Stroke = BorderColor, StrokeThickness = 1, X1 = xBarLine, Y1 = 0,
						X2 = xBarLine, Y2 = height, Name = "backgroundBar"
					};
					Panel.SetZIndex(barLine, 30);
					canvasEditor.Children.Add(barLine);
				}
				// This is integer division, so a remainder is dropped. With a bar of 12 ticks and
				// a numerator of 5, interval is 2, and beat lines fall at 2, 4, 6 and 8 ticks into
				// the bar, with none after 8.
				var interval = beat.ToBarSizeInTick() / (int)beat.Numerator;
				// Starting at 1 skips the bar start, because the bar line already covers it, and
				// yields Numerator - 1 dashed beat lines per bar.
				for (var i = 1; i < (int)beat.Numerator; i++) {
					var xBeatLine = x + interval * PixsInTick * i - 0.5;
					var beatLineNew = new BackgroundLineViewBufferKey {
						X1 = xBeatLine, Y1 = 0, X2 = xBeatLine, Y2 = height
					};
					if (linesBeatOld.ContainsKey(beatLineNew)) {
						var line = linesBeatOld[beatLineNew].First();
						linesBeatOld[beatLineNew].Remove(line);
						if (linesBeatOld[beatLineNew].Count == 0) {
							linesBeatOld.Remove(beatLineNew);
						}
					}
					else {
						var beatLine = new Line {
							Stroke = BorderColor, StrokeThickness = 1, StrokeDashArray = new DoubleCollection() {
								2, 1
							},
							X1 = xBeatLine, Y1 = 0, X2 = xBeatLine, Y2 = height, Name = "backgroundBeat"
						};
						Panel.SetZIndex(beatLine, 40);
						canvasEditor.Children.Add(beatLine);
					}
				}
				tick += beat.ToBarSizeInTick();
			}
			foreach (var linesBarOldEntry in linesBarOld) {
				foreach (var line in linesBarOldEntry.Value) {
					canvasEditor.Children.Remove(line);
				}
			}
			foreach (var linesBeatOldEntry in linesBeatOld) {
				foreach (var line in linesBeatOldEntry.Value) {
					canvasEditor.Children.Remove(line);
				}
			}
			// The canvas size is set last. Later updates read canvasEditor.Width, so the
			// background should be updated before them.
			canvasEditor.Width = width;
			canvasEditor.Height = height;
		}

		/// <summary>
		/// The loop runs backwards so that RemoveAt does not shift children that have not been
		/// visited yet. Every child is expected to be a FrameworkElement.
		/// </summary>
		void RemoveCanvasElements(string name) {
			for (var i = canvasEditor.Children.Count - 1; i >= 0; i--) {
				if ((canvasEditor.Children[i] as FrameworkElement).Name == name) {
					canvasEditor.Children.RemoveAt(i);
				}
			}
		}

		void UpdateViewNotes() {
			// Every EditorNote on the canvas is indexed by its left, top and width, whatever its
			// Name.
			var notesOld = new Dictionary<NoteViewBufferKey, IList<EditorNote>>();
			foreach (var child in canvasEditor.Children) {
				if (child is EditorNote note) {
					var key = new NoteViewBufferKey {
						Left = Canvas.GetLeft(note), Top = Canvas.GetTop(note), Width = note.Width
					};
					if (!notesOld.ContainsKey(key)) {
						notesOld.Add(key, new List<EditorNote>());
					}
					notesOld[key].Add(note);
				}
			}
			for (var i = 0; i < MainWindow.Model.Editor.Score.Parts.Count; i++) {
				var part = MainWindow.Model.Editor.Score.Parts[i];
				var gradationBrush = GradationBrush.From(MainWindow.Model.Editor.Score.Parts[i].Color);
				gradationBrush.Opacity = 0.8;
				// Every note gets the whole canvas width, 0 to canvasEditor.Width, as its
				// horizontal bounds. That width is the one UpdateViewBackground last set.
				var entryMin = 0;
				var entryMax = canvasEditor.Width;
				int length;
				// j advances by each note's length, and the end position is inclusive, hence the
				// +1. A note at tick 4 that ends at 7 has length 4 and width 4 * PixsInTick, and
				// the next slot checked is tick 8. Null slots are stepped over by the length
				// computed for them.
				for (var j = 0; j < part.Notes.Count; j += length) {
					length = ModelUtil.GetNoteEndPosition(part, j) - j + 1;
					if (part.Notes[j] != null) {
						var left = j * PixsInTick;
						var top = GetY(108 - part.Notes[j].Key - 1);
						var width = length * PixsInTick;
						var noteNew = new NoteViewBufferKey {Left = left, Top = top, Width = width};
						var location = new Location {Part = i, Tick = j};
						// A reused note already has the right position and width because those
						// form the key. Only its brush, location and bounds are refreshed.
						if (notesOld.ContainsKey(noteNew)) {
							var note = notesOld[noteNew].First();
							note.Fill = gradationBrush;
							note.Location = location;
							note.MinBoundX = entryMin;
							note.MaxBoundX = entryMax;
							notesOld[noteNew].Remove(note);
							if (notesOld[noteNew].Count == 0) {
								notesOld.Remove(noteNew);
							}
						}
						else {
							var note = new EditorNote(location, PixsInTick, entryMin, entryMax) {
								Fill = gradationBrush, Width = width, Height = NoteHeight, Name = "note"
							};
							Canvas.SetLeft(note, left);
							Canvas.SetTop(note, top);
							Panel.SetZIndex(note, 900);
							canvasEditor.Children.Add(note);
						}
					}
				}
			}
			foreach (var notesOldEntry in notesOld) {
				foreach (var note in notesOldEntry.Value) {
					canvasEditor.Children.Remove(note);
				}
			}
			// this.notes is rebuilt from the canvas rather than from the loop, so it holds exactly
			// the notes left on the canvas. Dictionary.Add throws if two notes share a Location.
			this.notes.Clear();
			foreach (var child in canvasEditor.Children) {
				if (child is EditorNote note) {
					this.notes.Add(note.Location, note);
				}
			}
			UpdateViewNoteZIndex();
		}

		/// <summary>
		/// Selected notes go to 1001, notes of the active part to 1000 and all others to 900, so a
		/// selected note is drawn above every other note. Entries whose model slot is now null are
		/// left unchanged.
		/// </summary>
		void UpdateViewNoteZIndex() {
			foreach (var note in this.notes) {
				var noteModel = MainWindow.Model.Editor.Score.Parts[note.Key.Part].Notes[note.Key.Tick];
				if (noteModel != null) {
					Panel.SetZIndex(note.Value, noteModel.Selected ? 1001 : note.Key.Part == MainWindow.Model.Editor.ActivePart ? 1000 : 900);
				}
			}
		}

		/// <summary>
		/// Selected notes get the selection colour with an opacity pulse from 0.5 to 1 over 440 ms
		/// each way. Unselected notes get back their part brush at 0.8 opacity, and passing null
		/// stops any running animation. This replaces the Fill set by UpdateViewNotes, so it
		/// belongs after that update.
		/// </summary>
		void UpdateViewSelections() {
			var opacity = new DoubleAnimation(0.5, 1, new TimeSpan(0, 0, 0, 0, 440)) {
				RepeatBehavior = RepeatBehavior.Forever, AutoReverse = true
			};
			foreach (var child in canvasEditor.Children) {
				if (child is EditorNote note) {
					var noteModel = MainWindow.Model.Editor.Score.Parts[note.Location.Part].Notes[note.Location.Tick];
					if (noteModel != null) {
						if (noteModel.Selected) {
							note.Fill = GradationBrush.From(GlobalConst.SelectionColor);
							note.BeginAnimation(UIElement.OpacityProperty, opacity);
						}
						else {
							var gradationBrush = GradationBrush.From(MainWindow.Model.Editor.Score.Parts[note.Location.Part].Color);
							gradationBrush.Opacity = 0.8;
							note.Fill = gradationBrush;
							note.BeginAnimation(UIElement.OpacityProperty, null);
						}
					}
				}
			}
		}

		/// <summary>
		/// Both error updates find note positions through this.notes, so they reflect the notes
		/// from the last UpdateViewNotes call.
		/// </summary>
		void UpdateViewErrors() {
			UpdateViewDissonanceErrors();
			UpdateViewKeyErrors();
		}

		void UpdateViewDissonanceErrors() {
			// Existing dissonance lines are indexed by their endpoints, and a match only needs its
			// tooltip refreshed.
			var errorsOld = new Dictionary<DissonanceErrorViewBufferKey, IList<Line>>();
			foreach (var child in canvasEditor.Children) {
				if (child is Line line && line.Name == "dissonanceError") {
					var key = new DissonanceErrorViewBufferKey {
						X1 = line.X1, Y1 = line.Y1, X2 = line.X2, Y2 = line.Y2
					};
					if (!errorsOld.ContainsKey(key)) {
						errorsOld.Add(key, new List<Line>());
					}
					errorsOld[key].Add(line);
				}
			}
			foreach (var error in MainWindow.Model.Editor.Dissonances) {
				var point1 = GetCenterOfNote(error.Note1);
				var point2 = GetCenterOfNote(error.Note2);
				// A dissonance is drawn only when both of its notes have a view in this.notes.
				if (point1 != null && point2 != null) {
					var start = point1.Value;
					var end = point2.Value;
					// The two endpoints are shifted 4.5 pixels vertically in opposite directions,
					// and the direction depends on which note has the higher key. This keeps the
					// line from starting and ending exactly at the note centres.
					if (MainWindow.Model.Editor.Score.Parts[error.Note1.Part].Notes[error.Note1.Tick].Key > MainWindow.Model.Editor.Score.Parts[error.Note2.Part].Notes[error.Note2.Tick].Key) {
						start.Y += 4.5;
						end.Y -= 4.5;
					}
					else {
						end.Y += 4.5;
						start.Y -= 4.5;
					}
					var errorNew = new DissonanceErrorViewBufferKey {
						X1 = start.X, Y1 = start.Y, X2 = end.X, Y2 = end.Y
					};
					if (errorsOld.ContainsKey(errorNew)) {
						var line = errorsOld[errorNew].First();
						line.ToolTip = error.Message;
						errorsOld[errorNew].Remove(line);
						if (errorsOld[errorNew].Count == 0) {
							errorsOld.Remove(errorNew);
						}
					}
					else {
						var line = new Line {
							X1 = start.X, Y1 = start.Y, X2 = end.X, Y2 = end.Y,
							Stroke = ErrorColor,
							StrokeThickness = 1.5,
							StrokeDashArray = new DoubleCollection(new double[] {2, 1}),
							ToolTip = error.Message, Name = "dissonanceError"
						};
						// Setting both tooltip delays to 1 ms makes the message show almost at
						// once on hover.
						ToolTipService.SetInitialShowDelay(line, 1);
						ToolTipService.SetBetweenShowDelay(line, 1);
						Panel.SetZIndex(line, 3000);
						canvasEditor.Children.Add(line);
					}
				}
			}
			foreach (var errorsOldEntry in errorsOld) {
				foreach (var line in errorsOldEntry.Value) {
					canvasEditor.Children.Remove(line);
				}
			}
		}

		void UpdateViewKeyErrors() {
			// Warning images are indexed by their top-left corner only, because their size is
			// fixed at 16 by 16.
			var errorsOld = new Dictionary<KeyErrorViewBufferKey, IList<Image>>();
			foreach (var child in canvasEditor.Children) {
				if (child is Image image && image.Name == "keyError") {
					var key = new KeyErrorViewBufferKey {
						Top = Canvas.GetTop(image), Left = Canvas.GetLeft(image)
					};
					if (!errorsOld.ContainsKey(key)) {
						errorsOld.Add(key, new List<Image>());
					}
					errorsOld[key].Add(image);
				}
			}
			foreach (var error in MainWindow.Model.Editor.OutOfKeys) {
				var point = GetCenterOfNote(error.Note);
				if (point != null) {
					var center = point.Value;
					// Moving left by 8, half the 16-pixel image width, centres the icon
					// horizontally on the note. Moving down by 4.5 puts its top edge 4.5 pixels
					// below the note's centre.
					center.X -= 8;
					center.Y += 4.5;
					var errorNew = new KeyErrorViewBufferKey {Top = center.Y, Left = center.X};
					if (errorsOld.ContainsKey(errorNew)) {
						var image = errorsOld[errorNew].First();
						image.ToolTip = error.Message;
						errorsOld[errorNew].Remove(image);
						if (errorsOld[errorNew].Count == 0) {
							errorsOld.Remove(errorNew);
						}
					}
					else {
						var image = new Image {
							Source = new BitmapImage(new Uri("Resources/warning.png", UriKind.Relative)),
							Width = 16, Height = 16,
							ToolTip = error.Message, Name = "keyError"
						};
						ToolTipService.SetInitialShowDelay(image, 1);
						ToolTipService.SetBetweenShowDelay(image, 1);
						Canvas.SetTop(image, center.Y);
						Canvas.SetLeft(image, center.X);
						Panel.SetZIndex(image, 3000);
						canvasEditor.Children.Add(image);
					}
				}
			}
			foreach (var errorsOldEntry in errorsOld) {
				foreach (var image in errorsOldEntry.Value) {
					canvasEditor.Children.Remove(image);
				}
			}
		}

		/// <summary>
		/// Returns the midpoint of the note's view, left + width / 2 and top + height / 2, or null
		/// when no view exists for the location.
		/// </summary>
		Point? GetCenterOfNote(Location location) {
			if (this.notes.ContainsKey(location)) {
				var note = this.notes[location];
				return new Point {
					X = Canvas.GetLeft(note) + note.Width / 2,
					Y = Canvas.GetTop(note) + note.Height / 2
				};
			}
			return null;
		}

		public void UpdateViewCursor() {
			// The cursor line sits 0.6 pixels left of the cursor tick's x, and the grip is centred
			// on that tick.
			var left = MainWindow.Model.Editor.Cursor * PixsInTick;
			Canvas.SetLeft(lineCursor, left - 0.6);
			Canvas.SetTop(lineCursor, 0);
			// The cursor canvas and its background are made pixsMeasuredScrollWidth wider than the
			// editor canvas.
			canvasCursor.Width = canvasEditor.Width + pixsMeasuredScrollWidth;
			canvasCursorBackground.Width = canvasCursor.Width;
			Canvas.SetLeft(cursorGrip, left - cursorGrip.Width / 2);
			Canvas.SetTop(cursorGrip, 0);
		}

		/// <summary>
		/// Unlike the other updates, the tempo marks are not reused. They are cleared and recreated
		/// on every call, each shifted 4 pixels left of its tick's x.
		/// </summary>
		void UpdateViewTempos() {
			canvasTempo.Children.Clear();
			canvasTempo.Width = canvasEditor.Width + pixsMeasuredScrollWidth;
			canvasTempoBackground.Width = canvasTempo.Width;
			foreach (var tempo in MainWindow.Model.Editor.Score.Tempos) {
				var editorTempo = new EditorTempo {Tick = tempo.Key, Tempo = tempo.Value};
				Canvas.SetLeft(editorTempo, tempo.Key * PixsInTick - 4);
				Canvas.SetTop(editorTempo, 0);
				canvasTempo.Children.Add(editorTempo);
			}
		}

		public void UpdateViewHighlights() {
			// Highlights are rebuilt from scratch every time, so each call restarts their
			// animations.
			RemoveCanvasElements("highlight");
			foreach (var highlight in MainWindow.Model.Editor.Highlights) {
				var rectangle = new Rectangle {
					Fill = GradationBrush.From(highlight.Color),
					Width = highlight.Length * PixsInTick,
					Height = NoteHeight,
					RadiusX = 3,
					RadiusY = double.MaxValue,
					ToolTip = highlight.Name,
					Name = "highlight"
				};
				Canvas.SetTop(rectangle, GetY(108 - highlight.Key - 1));
				Canvas.SetLeft(rectangle, highlight.Start * PixsInTick);
				Panel.SetZIndex(rectangle, 500);
				ToolTipService.SetInitialShowDelay(rectangle, 1);
				ToolTipService.SetBetweenShowDelay(rectangle, 1);
				ToolTipService.SetPlacement(rectangle, PlacementMode.Right);
				canvasEditor.Children.Add(rectangle);
				// Each highlight pulses its opacity between 0.2 and 0.5 over 880 ms each way,
				// repeating forever.
				var animation = new DoubleAnimation(0.2, 0.5, new TimeSpan(0, 0, 0, 0, 880)) {
					RepeatBehavior = RepeatBehavior.Forever, AutoReverse = true
				};
				rectangle.BeginAnimation(OpacityProperty, animation);
			}
		}
	}
}
