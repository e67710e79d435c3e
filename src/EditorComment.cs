/*
 * Draws a fixed-size comment label on a Canvas, made of a downward triangle and a text block, and
 * gives it a context menu to edit or remove the comment. Edits go through a modal dialog and are
 * then reported with CommentChanged. Removal is only announced through CommentRemoved, for a
 * listener to act on. Before the menu opens, Changing lets a listener veto it. Tick is stored for
 * listeners and travels in the event arguments, but it plays no part in drawing here.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;

namespace NekoChord
{
    /// <summary>
    /// コメント - Editor上に表示されるコメントラベルを表します。
    /// </summary>
    public class EditorComment : Canvas
    {
        /// <summary>
        /// Label size in layout units; the arrow takes the left ArrowWidth units and the text
        /// starts right after it.
        /// </summary>
        internal const double CommentHeight = 10;
        internal const double CommentWidth = 200;
        internal const double ArrowHeight = 10;
        internal const double ArrowWidth = 8;

        /// <summary>
        /// The text block is the only store of the comment, so Comment reads and writes its Text
        /// directly.
        /// </summary>
        private TextBlock contentText;
        private Polygon contentPolygon;

        /// <summary>
        /// コメント
        /// </summary>
        public string Comment
        {
            get { return contentText.Text; }
            set { contentText.Text = value; }
        }

        /// <summary>
        /// キャンバス上の表示位置
        /// </summary>
        public int Tick { get; set; }

        /// <summary>
        /// 初期化
        /// </summary>
        public EditorComment()
        {
            contentText = new TextBlock { Text = "", FontSize = 9, HorizontalAlignment = HorizontalAlignment.Left, TextAlignment = TextAlignment.Center };
            Canvas.SetTop(contentText, 0);
            Canvas.SetLeft(contentText, ArrowWidth);
            this.Children.Add(contentText);

            // Triangle with corners (0,0), (8,0) and (4,10): a downward arrow whose tip sits below
            // the middle of its 8-unit top edge.
            contentPolygon = new Polygon { Stroke = System.Windows.Media.Brushes.Gray, Points = { new System.Windows.Point(0, 0), new System.Windows.Point(ArrowWidth, 0), new System.Windows.Point(4, ArrowHeight) }, Fill = System.Windows.Media.Brushes.DarkBlue };
            Canvas.SetTop(contentPolygon, 0);
            Canvas.SetLeft(contentPolygon, 0);
            this.Children.Add(contentPolygon);

            MenuItem changeComment = new MenuItem() { Header = NekoChord.Properties.Resources.CommentChange };
            changeComment.Click += (s, e) =>
            {
                try
                {
                    // The dialog starts with the current text and is modal, so the lines below run
                    // only after it closes.
                    var window = new CommentSettingWindow(Comment) { Owner = MainWindow.Instance };
                    window.ShowDialog();
                    // If the dialog was not closed successfully, the text stays as it was and no
                    // event is raised.
                    if (window.SuccessfullyClosed)
                    {
                        // The text is updated before CommentChanged is raised, so a handler sees
                        // the new value both in the arguments and in Comment.
                        Comment = window.Comment;
                        // An event with no subscribers is null, hence the check before raising it.
                        if (CommentChanged != null)
                            CommentChanged(this, new CommentChangedEventArgs { Comment = Comment, Tick = Tick });
                    }
                }
                catch (Exception ex) { MainWindow.ShowExceptionDialog(ex, MainWindow.Instance); }
            };

            MenuItem remove = new MenuItem() { Header = NekoChord.Properties.Resources.Remove };
            remove.Click += (s, e) =>
            {
                // The label does not take itself out of its parent; it only reports its text and
                // Tick, and a CommentRemoved handler must do the removal.
                if (CommentRemoved != null)
                    CommentRemoved(this, new CommentChangedEventArgs { Comment = Comment, Tick = Tick });
            };

            this.Width = CommentWidth;
            this.Height = CommentHeight;
            this.ContextMenu = new ContextMenu() { Items = { changeComment, remove } };

            // コンテキストメニューが表示される前にイベントを発生させる
            this.ContextMenuOpening += (s, e) =>
            {
                // An exception from a Changing handler is shown in a dialog instead of escaping
                // the menu-opening event.
                try
                {
                    if (Changing != null)
                    {
                        var ev = new CommentChangingEventArgs();
                        Changing(this, ev);
                        // A cancelled Changing event keeps the menu from opening, so neither item
                        // can be chosen.
                        if (ev.Cancel) e.Handled = true;
                    }
                }
                catch (Exception ex) { MainWindow.ShowExceptionDialog(ex, MainWindow.Instance); }
            };
        }

        /// <summary>
        /// 変更中
        /// </summary>
        public event Action<object, CommentChangingEventArgs> Changing;

        /// <summary>
        /// 変更完了
        /// </summary>
        public event Action<object, CommentChangedEventArgs> CommentChanged;

        /// <summary>
        /// コメント削除
        /// </summary>
        public event Action<object, CommentChangedEventArgs> CommentRemoved;
    }

    /// <summary>
    /// コメント変更開始のイベントで使用する
    /// </summary>
    public class CommentChangingEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// 取り消しを行う場合は値を true に設定します
        /// </summary>
        public bool Cancel = false;
    }

    /// <summary>
    /// コメント変更のイベントで使用する
    /// </summary>
    public class CommentChangedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// コメント
        /// </summary>
        public string Comment;
        /// <summary>
        /// 位置
        /// </summary>
        public int Tick;
    }
}
