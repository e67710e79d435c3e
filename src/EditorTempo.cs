/*
 * Shows a tempo label (a downward triangle and a number) that can be dragged up or down to change
 * the tempo, with a context menu to set it, shift all tempos, or remove it. The Thumb gets a
 * code-built template whose named Canvas holds the drawn parts. A drag follows a fixed cycle:
 * DragStarted saves the current tempo, each DragDelta recomputes the tempo from that saved value
 * and the drag distance, and DragCompleted reports the result through TempoChanged. Each drag step
 * and the menu opening first raise Changing, and a listener that sets Cancel stops that step.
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
    /// テンポ - Editor上に表示されるテンポラベルを表します。
    /// </summary>
    public class EditorTempo : Thumb
    {
        /// <summary>
        /// Label size in layout units; TempoHeight also serves as the drag distance for one tempo
        /// step.
        /// </summary>
        internal const double TempoHeight = 10;
        internal const double TempoWidth = 25;
        internal const double ArrowHeight = 10;
        internal const double ArrowWidth = 8;

        // Thumb の Template 内の Canvas の Name
        private const string CanvasName = "contentCanvas";

        // Thumb の Template 内の Canvas のインスタンス
        private Canvas contentCanvas;
        /// <summary>
        /// The text block is the only store of the tempo; Tempo converts to and from its text.
        /// </summary>
        private TextBlock contentText;
        private Polygon contentPolygon;

        /// <summary>
        /// テンポ値
        /// </summary>
        public int Tempo
        {
            // int.Parse runs on every read, so the text must stay a whole number; the setter and
            // the initial "120" both keep it so.
            get { return int.Parse(contentText.Text); }
            set { contentText.Text = value.ToString(); }
        }

        /// <summary>
        /// キャンバス上の表示位置
        /// </summary>
        public int Tick { get; set; }

        /// <summary>
        /// 初期化
        /// </summary>
        public EditorTempo()
        {
            // コントロールテンプレートを生成
            this.Template = CreateControlTemplate();
            // A template is not applied until needed, so the visual tree is built now; otherwise
            // FindName below would not find the canvas.
            this.ApplyTemplate();

            contentCanvas = (Canvas)this.Template.FindName(CanvasName, this);

            contentCanvas.Width = TempoWidth;
            contentCanvas.Height = TempoHeight;

            contentText = new TextBlock { Text = "120", FontSize = 9, HorizontalAlignment = HorizontalAlignment.Left, TextAlignment = TextAlignment.Center };
            Canvas.SetTop(contentText, 0);
            Canvas.SetLeft(contentText, ArrowWidth);
            contentCanvas.Children.Add(contentText);

            contentPolygon = new Polygon { Stroke = System.Windows.Media.Brushes.Gray, Points = { new Point(0, 0), new Point(ArrowWidth, 0), new Point(4, ArrowHeight) }, Fill = System.Windows.Media.Brushes.OrangeRed };
            Canvas.SetTop(contentPolygon, 0);
            Canvas.SetLeft(contentPolygon, 0);
            contentCanvas.Children.Add(contentPolygon);

            MenuItem tempoChange = new MenuItem() { Header = NekoChord.Properties.Resources.TempoChange };
            tempoChange.Click += (s, e) =>
            {
                try
                {
                    // Modal dialog seeded with the current tempo; the tempo changes and
                    // TempoChanged is raised only if it closes successfully.
                    var window = new TempoInputWindow(Tempo) { Owner = MainWindow.Instance };
                    window.ShowDialog();
                    if (window.SuccessfullyClosed)
                    {
                        Tempo = window.Tempo;
                        if (TempoChanged != null)
                            TempoChanged(this, new TempoChangedEventArgs { Tempo = Tempo, Tick = Tick });
                    }
                }
                catch (Exception ex) { MainWindow.ShowExceptionDialog(ex, MainWindow.Instance); }
            };

            MenuItem tempoAllChange = new MenuItem() { Header = NekoChord.Properties.Resources.TempoAllChange };
            tempoAllChange.Click += (s, e) =>
            {
                try
                {
                    var window = new TempoAllChangeWindow { Owner = MainWindow.Instance };
                    window.ShowDialog();
                    // Here Tempo carries the dialog's increase or decrease amount, not a tempo,
                    // and this label's own value is left unchanged; applying the change is up to
                    // the AllTempoChanged handler.
                    if (window.SuccessfullyClosed && AllTempoChanged != null)
                        AllTempoChanged(this, new TempoChangedEventArgs { Tempo = window.IncreaseDecrease, Tick = Tick });
                }
                catch (Exception ex) { MainWindow.ShowExceptionDialog(ex, MainWindow.Instance); }
            };

            MenuItem remove = new MenuItem() { Header = NekoChord.Properties.Resources.Remove };
            remove.Click += (s, e) =>
            {
                // Only reports the removal with the current tempo and Tick; the label stays in its
                // parent unless a handler removes it.
                if (TempoRemoved != null)
                    TempoRemoved(this, new TempoChangedEventArgs { Tempo = Tempo, Tick = Tick });
            };

            this.Width = TempoWidth;
            this.Height = TempoHeight;
            // Vertical resize cursor, matching the up/down drag that changes the tempo.
            this.Cursor = Cursors.SizeNS;
            this.ContextMenu = new ContextMenu() { Items = { tempoChange, tempoAllChange, remove } };

            // コンテキストメニューが表示される前にイベントを発生させる
            this.ContextMenuOpening += (s, e) =>
            {
                try
                {
                    if (Changing != null)
                    {
                        var ev = new TempoChangingEventArgs();
                        Changing(this, ev);
                        // A cancelled Changing event keeps the menu from opening, so none of its
                        // items can be chosen.
                        if (ev.Cancel) e.Handled = true;
                    }
                }
                catch (Exception ex) { MainWindow.ShowExceptionDialog(ex, MainWindow.Instance); }
            };

            DragStarted += (s, e) =>
            {
                try
                {
                    if (Changing != null)
                    {
                        var ev = new TempoChangingEventArgs();
                        Changing(this, ev);
                        // A cancelled start returns before saving, so tempoBeforeChange keeps the
                        // value from an earlier drag.
                        if (ev.Cancel) return;
                    }
                    // テンポ変更前のテンポ
                    tempoBeforeChange = Tempo;
                }
                catch (Exception ex) { MainWindow.ShowExceptionDialog(ex, MainWindow.Instance); }
            };
            DragDelta += (s, e) =>
            {
                try
                {
                    if (Changing != null)
                    {
                        var ev = new TempoChangingEventArgs();
                        Changing(this, ev);
                        if (ev.Cancel) return;
                    }
                    // With Top put back to 0 after every step the thumb stays put, so Thumb
                    // reports VerticalChange relative to the drag start and top equals that
                    // change; the tempo is therefore based on tempoBeforeChange, not on the
                    // previous step.
                    Canvas.SetTop(this, Canvas.GetTop(this) + e.VerticalChange);
                    var top = Canvas.GetTop(this);
                    Canvas.SetTop(this, 0);
                    // Upward drags are negative, so the sign is flipped: one tempo per 10 units,
                    // truncated toward zero. From 120, dragging up 25 units gives 25/10 + 120 =
                    // 122.5, stored as 122; dragging down 15 gives 118.5, stored as 118.
                    Tempo = (int)(-top / TempoHeight + tempoBeforeChange);
                    // Limits the result to 32..255; dragging up 1500 units from 120 would give 270
                    // and is set to 255.
                    if (Tempo > 255) Tempo = 255;
                    else if (Tempo < 32) Tempo = 32;
                }
                catch (Exception ex) { MainWindow.ShowExceptionDialog(ex, MainWindow.Instance); }
            };
            DragCompleted += (s, e) =>
            {
                try
                {
                    if (Changing != null)
                    {
                        var ev = new TempoChangingEventArgs();
                        Changing(this, ev);
                        // A cancelled end raises no TempoChanged, even though the displayed tempo
                        // may already have moved during the drag.
                        if (ev.Cancel) return;
                    }
                    // TempoChanged carries the final clamped value and Tick once per completed
                    // drag.
                    if (TempoChanged != null)
                        TempoChanged(this, new TempoChangedEventArgs { Tempo = Tempo, Tick = Tick });
                }
                catch (Exception ex) { MainWindow.ShowExceptionDialog(ex, MainWindow.Instance); }
            };
        }

        // コントロールテンプレート用のコントロールを定義
        private static ControlTemplate CreateControlTemplate()
        {
            // The name given here is what FindName in the constructor looks up.
            var canvas = new FrameworkElementFactory(typeof(Canvas), CanvasName);

            var grid = new FrameworkElementFactory(typeof(Grid));
            grid.AppendChild(canvas);

            // Grid at the root with the named Canvas as its only child.
            return new ControlTemplate { VisualTree = grid };
        }


        /// <summary>
        /// 変更中
        /// </summary>
        public event Action<object, TempoChangingEventArgs> Changing;

        /// <summary>
        /// テンポ変更完了
        /// </summary>
        public event Action<object, TempoChangedEventArgs> TempoChanged;

        /// <summary>
        /// テンポ削除
        /// </summary>
        public event Action<object, TempoChangedEventArgs> TempoRemoved;

        /// <summary>
        /// テンポ変更
        /// </summary>
        public event Action<object, TempoChangedEventArgs> AllTempoChanged;

        /// <summary>
        /// テンポ変更前のテンポ
        /// </summary>
        private int tempoBeforeChange;
    }

    /// <summary>
    /// テンポ変更開始のイベントで使用する
    /// </summary>
    public class TempoChangingEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// 取り消しを行う場合は値を true に設定します
        /// </summary>
        public bool Cancel = false;
    }

    /// <summary>
    /// テンポ変更のイベントで使用する
    /// </summary>
    public class TempoChangedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// テンポ
        /// </summary>
        public int Tempo;
        /// <summary>
        /// 位置
        /// </summary>
        public int Tick;
    }
}
