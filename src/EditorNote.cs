/*
 * Represents one note in the editor pane as a Thumb drawing a rounded Rectangle on a named Canvas
 * built from a code-generated template. On every mouse move, the pointer position chooses the
 * mode: the right 40% of the width shows the resize cursor and the rest shows the move cursor.
 * DragStarted reads that cursor to decide whether the drag that follows is a move or a resize.
 * Moves are clamped to the bounds, snapped to the editor's note-type grid and to whole key rows,
 * and report per-step deltas through Moving. Resizes snap the width to that grid. On completion
 * the note raises MoveCompleted or ResizeCompleted with totals from the drag start, or Clicked
 * when nothing changed. Each handler catches exceptions and shows them in a dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace NekoChord
{
    /// <summary>
    /// エディタペインに表示されるノートツールです
    /// </summary>
    internal class EditorNote : Thumb
    {
        #region ノートツール コントロール

        private const string CanvasName = "contentCanvas";
        private Canvas contentCanvas;
        private Rectangle contentRect;

        #endregion

        #region 編集関連のイベント

        /// <summary>
        /// ノートツールがクリックされたときに発生します
        /// </summary>
        public event Action<object, NoteEventArgs> ClickStarted;

        /// <summary>
        /// ノートツールのクリックが終了したときに発生します
        /// </summary>
        public event Action<object, NoteEventArgs> Clicked;

        /// <summary>
        /// ノートツールが移動されたときに発生します
        /// </summary>
        public event Action<object, NoteEventArgs> MoveStarted;

        /// <summary>
        /// ノートツールの移動中に発生します
        /// </summary>
        public event Action<object, NoteMoveEventArgs> Moving;

        /// <summary>
        /// ノートツールの移動が終了したときに発生します
        /// </summary>
        public event Action<object, NoteMoveEventArgs> MoveCompleted;

        /// <summary>
        /// ノートツールのリサイズが開始されたときに発生します
        /// </summary>
        public event Action<object, NoteEventArgs> ResizeStarted;

        /// <summary>
        /// ノートツールのリサイズ中に発生します
        /// </summary>
        public event Action<object, NoteResizeEventArgs> Resizing;

        /// <summary>
        /// ノートツールのリサイズが終了したときに発生します
        /// </summary>
        public event Action<object, NoteResizeEventArgs> ResizeCompleted;

        #endregion

        #region ノートの座標、塗り、サイズ

        /// <summary>
        /// Horizontal bounds in canvas pixels: OnMoving keeps the left edge at or after MinBoundX
        /// and the right edge at or before MaxBoundX, and OnResizing shrinks the width to respect
        /// MaxBoundX.
        /// </summary>
        public double MinBoundX { get; set; }

        public double MaxBoundX { get; set; }

        /// <summary>
        /// By default, the vertical range for the note's top runs from the Y that ScoreEditor.GetY
        /// gives for row 0 to the Y it gives for row 107; OnMoving clamps into it.
        /// </summary>
        public double MinBoundY { get; set; } = ScoreEditor.GetY(0);

        public double MaxBoundY { get; set; } = ScoreEditor.GetY(107);

        /// <summary>
        /// Passed unchanged in every event argument so listeners can tell which note fired; nothing
        /// in this class updates it after a move or resize.
        /// </summary>
        public Location Location { get; set; }

        public Brush Fill
        {
            get => contentRect.Fill;
            set => contentRect.Fill = value;
        }
        /// <summary>
        /// Hides FrameworkElement.Width so that one assignment keeps the Canvas, the Rectangle and
        /// the Thumb the same width. Code holding the note as a FrameworkElement sets only the
        /// Thumb's width. Reading returns the Canvas width.
        /// </summary>
        public new double Width
        {
            get => contentCanvas.Width;
            set
            {
                contentCanvas.Width = value;
                contentRect.Width = value;
                base.Width = value;
            }
        }

        public new double Height
        {
            get => contentCanvas.Height;
            set
            {
                contentCanvas.Height = value;
                contentRect.Height = value;
                base.Height = value;
            }
        }

        /// <summary>
        /// Pixels per tick, fixed at construction. It converts pixel offsets into tick counts and
        /// scales the note-type snap step.
        /// </summary>
        private double pixsInTick;

        #endregion

        #region ドラッグ関連の操作補助プロパティ

        /// <summary>
        /// Set at DragStarted from the current cursor: true for a move, false for a resize.
        /// DragDelta and DragCompleted branch on it for the rest of the drag.
        /// </summary>
        private bool isMoving;
        private double leftBeforeMove;
        private double topBeforeMove;
        private double widthBeforeResize;
        private double resizingTotalHorizontalChange;
        /// <summary>
        /// These four hold the totals reached at the previous OnMoving step, so the next step can
        /// report only the increment. anywhereMoved records whether any Moving event was actually
        /// raised during the drag.
        /// </summary>
        private int previousMovingTicksAbsolute;
        private int previousMovingKeysAbsolute;
        private double previousMovingLeftAbsolute;
        private double previousMovingTopAbsolute;
        private bool anywhereMoved;

        #endregion

        #region コンストラクタ

        public EditorNote(Location location, double pixsInTick, double xMinBound, double xMaxBound)
        {
            this.Location = location;
            this.pixsInTick = pixsInTick;
            this.MinBoundX = xMinBound;
            this.MaxBoundX = xMaxBound;

            Template = CreateControlTemplate();
            ApplyTemplate();

            this.contentCanvas = (Canvas)this.Template.FindName(CanvasName, this);
            // RadiusX gives small rounded corners horizontally, while the very large RadiusY asks
            // for maximum vertical rounding.
            contentRect = new Rectangle { RadiusX = 3, RadiusY = double.MaxValue };
            Canvas.SetTop(contentRect, 0);
            Canvas.SetLeft(contentRect, 0);
            contentCanvas.Children.Add(contentRect);

            ContextMenu = new ContextMenu();

            //ノートツール操作関連の各種イベントに処理を追加
            MouseMove += (s, e) => {
                try
                {
                    var mousePoint = e.GetPosition(this);
                    // Example: with Width 40, a pointer X above 24 selects the resize cursor and
                    // anything up to 24 selects the move cursor.
                    if ((Width * 0.6) < mousePoint.X)
                    {
                        Cursor = Cursors.SizeWE;

                    }
                    else
                    {
                        Cursor = Cursors.SizeAll;
                    }
                } catch (Exception ex)
                {
                    MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
                }
            };
            DragStarted += (s, e) => {
                try {
                    if (ClickStarted != null) ClickStarted(this, new NoteEventArgs { Location = this.Location });

                    // The mode comes from whatever cursor the last MouseMove set. If no MouseMove
                    // has set one yet, the cursor is not SizeAll, so the drag is treated as a
                    // resize.
                    isMoving = (Cursor == Cursors.SizeAll);

                    // The left and top at the start of the drag are the origin for every tick and
                    // key total computed during it; OnResizing also uses this left to check the
                    // right bound.
                    leftBeforeMove = Canvas.GetLeft(this);
                    topBeforeMove = Canvas.GetTop(this);

                    widthBeforeResize = Width;
                    resizingTotalHorizontalChange = 0;

                    // These totals are reset so the first Moving event of a new drag reports its
                    // delta from the starting position.
                    previousMovingTicksAbsolute = 0;
                    previousMovingKeysAbsolute = 0;
                    previousMovingLeftAbsolute = 0;
                    previousMovingTopAbsolute = 0;
                    anywhereMoved = false;

                    // Order per drag: ClickStarted always fires first, then exactly one of
                    // MoveStarted or ResizeStarted.
                    if (isMoving && MoveStarted != null) MoveStarted(this, new NoteEventArgs { Location = this.Location });
                    if (!isMoving && ResizeStarted != null) ResizeStarted(this, new NoteEventArgs { Location = this.Location });
                } catch (Exception ex) {
                    MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
                }
            };
            DragDelta += (s, e) => {
                try {
                    if (isMoving) {
                        OnMoving(e);
                    } else {
                        OnResizing(e);
                    }
                } catch (Exception ex) {
                    MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
                }
            };
            DragCompleted += (s, e) => {
                try {
                    if (isMoving) {
                        OnMoved(e);
                    } else {
                        OnResized(e);
                    }
                } catch (Exception ex) {
                    MainWindow.ShowExceptionDialog(ex, MainWindow.Instance);
                }
            };
        }

        /// <summary>
        /// ノートツールのコントロールテンプレートを生成します
        /// </summary>
        /// <returns></returns>
        private static ControlTemplate CreateControlTemplate()
        {
            // ノートツールのビジュアルツリーをプログラムで構築する
            var factoryCanvas = new FrameworkElementFactory(typeof(Canvas), CanvasName);

            var factoryGrid = new FrameworkElementFactory(typeof(Grid));
            factoryGrid.AppendChild(factoryCanvas);

            var template = new ControlTemplate();
            template.VisualTree = factoryGrid;
            return template;
        }

        #endregion
        #region ドラッグによる操作を行っているときに呼び出されます

        /// <summary>
        /// ドラッグ中に呼び出されます
        /// </summary>
        /// <param name="e"></param>
        private void OnMoving(DragDeltaEventArgs e)
        {
            // The raw drag change is applied first; the position is then clamped and snapped, and
            // the snapped values are written back.
            Canvas.SetLeft(this, Canvas.GetLeft(this) + e.HorizontalChange);
            Canvas.SetTop(this, Canvas.GetTop(this) + e.VerticalChange);

            var left = Canvas.GetLeft(this);
            var top = Canvas.GetTop(this);

            // When the right edge passes MaxBoundX, left is shifted back by the overshoot so the
            // right edge lands exactly on MaxBoundX.
            if (left < MinBoundX)
            {
                left = MinBoundX;
            }
            if (left + Width > MaxBoundX)
            {
                left -= (left + Width) - MaxBoundX;
            }
            if (top < MinBoundY)
            {
                top = MinBoundY;
            }
            if (top > MaxBoundY)
            {
                top = MaxBoundY;
            }

            // The snap step is pixsInTick times NoteType cast to int. Example: pixsInTick 2 and
            // NoteType 10 give a 20-pixel step, so a left of 47 becomes round(2.35) = 2, then 2 ×
            // 20 = 40.
            var noteTypePix = pixsInTick * (int)MainWindow.Model.Editor.NoteType;
            Canvas.SetLeft(this, Math.Round(left / noteTypePix, MidpointRounding.AwayFromZero) * noteTypePix);
            // The top snaps to whole rows of NoteHeight, with halves rounded away from zero.
            Canvas.SetTop(this, Math.Round(top / ScoreEditor.NoteHeight, MidpointRounding.AwayFromZero) * ScoreEditor.NoteHeight);

            // These are totals since the drag start, computed from the snapped position. Ticks
            // come from the pixel offset and keys from the row offset.
            int ticksAbsolute = (int)Math.Round((Canvas.GetLeft(this) - leftBeforeMove) / pixsInTick, MidpointRounding.AwayFromZero);
            int keysAbsolute = (int)Math.Round((Canvas.GetTop(this) - topBeforeMove) / ScoreEditor.NoteHeight, MidpointRounding.AwayFromZero);

            // KeysDelta is negated because a larger top means a lower key. Example: a previous
            // total of 1 row down and a current total of 3 rows down give keysDelta -2; a tick
            // total going from 20 to 30 gives ticksDelta 10.
            int ticksDelta = ticksAbsolute - previousMovingTicksAbsolute;
            int keysDelta = -(keysAbsolute - previousMovingKeysAbsolute);

            double leftDelta = Canvas.GetLeft(this) - leftBeforeMove;
            double topDelta = Canvas.GetTop(this) - topBeforeMove;

            // An event fires only once the snapped position crosses a grid step or row, so motion
            // inside one cell raises nothing. anywhereMoved is set only when a Moving listener is
            // attached.
            if (ticksDelta != 0 || keysDelta != 0)
            {
                if (Moving != null) {
                    Moving(this, new NoteMoveEventArgs() {
                        Location = this.Location,
                        TicksDelta = ticksDelta,
                        KeysDelta = keysDelta,
                        PixsDeltaX = leftDelta - previousMovingLeftAbsolute,
                        PixsDeltaY = topDelta - previousMovingTopAbsolute
                    });
                    anywhereMoved = true;
                }
            }

            // The totals are stored even when no event fired, so the next increment is measured
            // from this step.
            previousMovingTicksAbsolute = ticksAbsolute;
            previousMovingKeysAbsolute = keysAbsolute;
            previousMovingTopAbsolute = topDelta;
            previousMovingLeftAbsolute = leftDelta;
        }

        /// <summary>
        /// リサイズ中に呼び出されます
        /// </summary>
        /// <param name="e"></param>
        private void OnResizing(DragDeltaEventArgs e)
        {
            // This stores only the latest HorizontalChange. The new width is always the starting
            // width plus this change in whole steps, never an accumulation of earlier widths.
            resizingTotalHorizontalChange = e.HorizontalChange;

            var noteTypePix = pixsInTick * (int)MainWindow.Model.Editor.NoteType;
            // Ceiling rounds toward positive infinity. Example with a 20-pixel step and a starting
            // width of 40: a change of 5 gives ceil(0.25) = 1, so 60; a change of -25 gives
            // ceil(-1.25) = -1, so 20.
            var afterWidth = widthBeforeResize + Math.Ceiling(resizingTotalHorizontalChange / noteTypePix) * noteTypePix;

            // The width is kept at one step or more, then reduced a step at a time until the right
            // edge, measured from the starting left, fits within MaxBoundX.
            if (afterWidth < noteTypePix)
            {
                afterWidth = noteTypePix;
            }
            while (leftBeforeMove + afterWidth > MaxBoundX)
            {
                afterWidth -= noteTypePix;
            }

            // Resizing fires only when the width really changed. TickLength is the new width
            // converted back to ticks, with halves rounded away from zero.
            var changed = false;
            if (Width != afterWidth)
            {
                Width = afterWidth;
                changed = true;
            }

            if (changed && Resizing != null) Resizing(this, new NoteResizeEventArgs { Location = this.Location, TickLength = (int)Math.Round(Width / pixsInTick, MidpointRounding.AwayFromZero) });
        }

        /// <summary>
        /// ドラッグによる操作が終了状態になったときに呼び出されます
        /// </summary>
        /// <param name="e"></param>
        private void OnMoved(DragCompletedEventArgs e)
        {
            // A drag that raised no Moving event counts as a click. MoveCompleted carries totals
            // since the drag start, unlike Moving's per-step increments.
            if (anywhereMoved)
            {
                if (MoveCompleted != null)
                {
                    MoveCompleted(this,
                                  new NoteMoveEventArgs {
                                      Location = this.Location,
                                      TicksDelta = (int)Math.Round((Canvas.GetLeft(this) - leftBeforeMove) / pixsInTick, MidpointRounding.AwayFromZero),
                                      KeysDelta = -(int)Math.Round((Canvas.GetTop(this) - topBeforeMove) / ScoreEditor.NoteHeight, MidpointRounding.AwayFromZero),
                                      PixsDeltaX = Canvas.GetLeft(this) - leftBeforeMove,
                                      PixsDeltaY = Canvas.GetTop(this) - topBeforeMove
                });
                }
            }
            else if (Clicked != null)
            {
                Clicked(this, new NoteEventArgs { Location = Location });
            }
        }

        /// <summary>
        /// リサイズによる操作が終了状態になったときに呼び出されます
        /// </summary>
        /// <param name="e"></param>
        private void OnResized(DragCompletedEventArgs e)
        {
            // The width equals the starting width when the drag ends on the original step count,
            // including a drag that produced no DragDelta at all.
            if (this.widthBeforeResize == this.Width)
            {
                // サイズ未変更ならクリックイベント

                if (Clicked != null) Clicked(this, new NoteEventArgs { Location = Location });
            }
            else
            {
                // サイズ変更があればリサイズイベント

                if (ResizeCompleted != null) ResizeCompleted(this, new NoteResizeEventArgs { Location = Location, TickLength = (int)Math.Round(Width / pixsInTick, MidpointRounding.AwayFromZero) });
            }
        }

        #endregion
    }
}
