/*
 * Part of the score editor pane. It holds the pane's colors, position-key classes used to reuse
 * canvas elements, the redraw of per-note volume labels and comment markers, scroll helpers, and
 * the event-argument types raised by editing controls. UpdateViewVolumes reconciles the editor
 * canvas with the model: it indexes every existing TextBlock by position, reuses those at
 * positions still needed, creates the missing ones, and removes the rest, so labels that did not
 * change stay in place. Comment markers, by contrast, are cleared and recreated on each call. The
 * key classes compare coordinates with a 0.1-pixel tolerance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using NekoChord.Properties;

namespace NekoChord
{
    /// <summary>
    /// 楽譜エディタペイン
    /// </summary>
    internal partial class ScoreEditor : Grid
    {
        // エディタペイン枠線の色
        private static readonly Brush BorderColor = Brushes.Gray;

        // エラーの色
        private static readonly Brush ErrorColor = Brushes.DarkOrange;

        // エディタペイン再生カーソルの色
        private static readonly Brush CursorColor = Brushes.RoyalBlue;

        #region バッファ用クラス

        // 背景のタイルリスト用ビューバッファのキー
        private class BackgroundTileViewBufferKey
        {
            /// <summary>
            /// Canvas coordinates of one tile; Equals treats two keys as equal when every field
            /// differs by less than 0.1.
            /// </summary>
            public double Left;
            public double Top;
            public double Width;

            public override bool Equals(object obj)
            {
                var key = obj as BackgroundTileViewBufferKey;
                return Math.Abs(Left - key.Left) < 0.1 &&
                       Math.Abs(Top - key.Top) < 0.1 &&
                       Math.Abs(Width - key.Width) < 0.1;
            }

            public override int GetHashCode()
            {
                // The hash XORs each coordinate after scaling it by 100 and truncating it to int;
                // for example, a Left of 12.345 contributes 1234.
                return ((int) (Left * 100)).GetHashCode() ^ ((int) (Top * 100)).GetHashCode() ^
                       ((int) (Width * 100)).GetHashCode();
            }
        }

        // 背景の縦線リスト用ビューバッファのキー
        private class BackgroundLineViewBufferKey
        {
            /// <summary>
            /// The two endpoints of a line, compared field by field with the same 0.1 tolerance.
            /// </summary>
            public double X1;
            public double Y1;
            public double X2;
            public double Y2;

            public override bool Equals(object obj)
            {
                var key = obj as BackgroundLineViewBufferKey;
                return Math.Abs(X1 - key.X1) < 0.1 &&
                       Math.Abs(Y1 - key.Y1) < 0.1 &&
                       Math.Abs(X2 - key.X2) < 0.1 &&
                       Math.Abs(Y2 - key.Y2) < 0.1;
            }

            public override int GetHashCode()
            {
                return ((int) (X1 * 100)).GetHashCode() ^ ((int) (Y1 * 100)).GetHashCode() ^
                       ((int) (X2 * 100)).GetHashCode() ^ ((int) (Y2 * 100)).GetHashCode();
            }
        }

        // ノートリスト用ビューバッファのキー
        private class NoteViewBufferKey
        {
            /// <summary>
            /// Position and width of a note element, matched with the 0.1 tolerance like the tile
            /// key.
            /// </summary>
            public double Left;
            public double Top;
            public double Width;

            public override bool Equals(object obj)
            {
                var key = obj as NoteViewBufferKey;
                return Math.Abs(Left - key.Left) < 0.1 &&
                       Math.Abs(Top - key.Top) < 0.1 &&
                       Math.Abs(Width - key.Width) < 0.1;
            }

            public override int GetHashCode()
            {
                return ((int) (Left * 100)).GetHashCode() ^ ((int) (Top * 100)).GetHashCode() ^
                       ((int) (Width * 100)).GetHashCode();
            }
        }

        // 不協和エラーノートリスト用ビューバッファのキー
        private class DissonanceErrorViewBufferKey
        {
            /// <summary>
            /// The two endpoints of an error marker line.
            /// </summary>
            public double X1;
            public double Y1;
            public double X2;
            public double Y2;

            public override bool Equals(object obj)
            {
                var key = obj as DissonanceErrorViewBufferKey;
                return Math.Abs(X1 - key.X1) < 0.1 &&
                       Math.Abs(Y1 - key.Y1) < 0.1 &&
                       Math.Abs(X2 - key.X2) < 0.1 &&
                       Math.Abs(Y2 - key.Y2) < 0.1;
            }

            public override int GetHashCode()
            {
                return ((int) (X1 * 100)).GetHashCode() ^ ((int) (Y1 * 100)).GetHashCode() ^
                       ((int) (X2 * 100)).GetHashCode() ^ ((int) (Y2 * 100)).GetHashCode();
            }
        }

        // 調性エラーノートリスト用ビューバッファのキー
        private class KeyErrorViewBufferKey
        {
            /// <summary>
            /// A position made of only two coordinates; the hash and equality use the same
            /// scale-and-tolerance scheme as the keys above.
            /// </summary>
            public double Top;
            public double Left;

            public override bool Equals(object obj)
            {
                var key = obj as KeyErrorViewBufferKey;
                return Math.Abs(Left - key.Left) < 0.1 &&
                       Math.Abs(Top - key.Top) < 0.1;
            }

            public override int GetHashCode()
            {
                return ((int) (Left * 100)).GetHashCode() ^ ((int) (Top * 100)).GetHashCode();
            }
        }

        // ベロシティリスト用ビューバッファのキー
        private class VolumeViewBufferKey
        {
            /// <summary>
            /// Left and top of a volume label. UpdateViewVolumes builds its lookup buffer on this
            /// key.
            /// </summary>
            public double Left;
            public double Top;

            public override bool Equals(object obj)
            {
                var key = obj as VolumeViewBufferKey;
                return Math.Abs(Left - key.Left) < 0.1 && Math.Abs(Top - key.Top) < 0.1;
            }

            public override int GetHashCode()
            {
                return ((int) (Left * 100)).GetHashCode() ^ ((int) (Top * 100)).GetHashCode();
            }
        }

        #endregion

        #region ビューの更新処理（速度表示）


        /// <summary>
        /// 速度表示の再描画を行います
        /// </summary>
        public void UpdateViewVolumes()
        {
            // ビューをバッファに登録し
            var viewBuffer = new Dictionary<VolumeViewBufferKey, IList<TextBlock>>();

            // Every TextBlock child of canvasEditor goes into the buffer, grouped by position,
            // because several can sit at the same point.
            foreach (var item in canvasEditor.Children)
            {
                var textBlock = item as TextBlock;
                if (textBlock != null)
                {
                    var key = new VolumeViewBufferKey {
                        Left = Canvas.GetLeft(textBlock),
                        Top = Canvas.GetTop(textBlock)
                    };
                    if (!viewBuffer.ContainsKey(key))
                    {
                        viewBuffer.Add(key, new List<TextBlock>());
                    }
                    viewBuffer[key].Add(textBlock);
                }
            }

            // すべての
            for (var i = 0; i < MainWindow.Model.Editor.Score.Parts.Count; i++)
            {
                // Partに対し
                var currentPart = MainWindow.Model.Editor.Score.Parts[i];

                // ベロシティの値を初期化し
                var previousVolume = -1;

                // ノートすべてに対し
                for (var tick = 0; tick < currentPart.Notes.Count; tick = ModelUtil.GetNoteEndPosition(currentPart, tick) + 1)
                {
                    // Notes is indexed by tick, and the loop jumps to one past
                    // ModelUtil.GetNoteEndPosition, so each note is read at its starting index. A
                    // label is produced only when a note's volume differs from the previous
                    // labelled volume in the same part; previousVolume starts at -1 so that the
                    // part's first note is compared against a non-volume.
                    if (currentPart.Notes[tick] != null)
                    {
                        // ベロシティが前の値と異なる場合
                        if (currentPart.Notes[tick].Volume != previousVolume)
                        {
                            // The label sits 2 pixels right of the note start. The row comes from
                            // GetY(108 - key - 1), so higher keys get a smaller Y, and the label
                            // is then offset by NoteHeight - 3. Example: tick 10 with PixsInTick 2
                            // gives left 22.
                            var left = tick * PixsInTick + 2;
                            var top = GetY(108 - currentPart.Notes[tick].Key - 1) + NoteHeight - 3;

                            TextBlock textBlock;
                            var key = new VolumeViewBufferKey {
                                Left = left,
                                Top = top
                            };

                            // キーに対応オブジェクトがあれば更新処理、なければ生成処理
                            if (viewBuffer.ContainsKey(key))
                            {
                                // Reuse takes one element from that position's list and removes
                                // it, so it is neither reused twice nor deleted in the cleanup. An
                                // emptied list drops its key.
                                textBlock = viewBuffer[key].First();
                                textBlock.Text = currentPart.Notes[tick].Volume.ToString();
                                viewBuffer[key].Remove(textBlock);
                                if (viewBuffer[key].Count == 0)
                                {
                                    viewBuffer.Remove(key);
                                }
                            }
                            else
                            {
                                // The position is set only on creation, because a reused block
                                // already sits at the key's position.
                                textBlock = new TextBlock
                                {
                                    Text = currentPart.Notes[tick].Volume.ToString(),
                                    FontSize = 9,
                                    Width = 11,
                                    Height = 11,
                                    VerticalAlignment = VerticalAlignment.Top,
                                    TextAlignment = TextAlignment.Left,
                                    Name = "volume"
                                };
                                Canvas.SetLeft(textBlock, left);
                                Canvas.SetTop(textBlock, top);
                                canvasEditor.Children.Add(textBlock);
                            }

                            // Stacking order: selected notes get 1501, the active part 1500, and
                            // other parts 1400. This runs for reused labels too, since selection
                            // and the active part can change between redraws.
                            Panel.SetZIndex(textBlock,
                                currentPart.Notes[tick].Selected
                                    ? 1501
                                    : i == MainWindow.Model.Editor.ActivePart
                                        ? 1500
                                        : 1400);

                            previousVolume = currentPart.Notes[tick].Volume;
                        }
                    }
                }
            }

            // バッファに残っているものを削除
            foreach (var disusedViwBuffer in viewBuffer)
            {
                // Anything still in the buffer matched no labelled note position in this pass and
                // is removed from canvasEditor. This applies to every TextBlock that was indexed,
                // whatever created it.
                foreach (var item in disusedViwBuffer.Value)
                {
                    canvasEditor.Children.Remove(item);
                }
            }
        }

        #endregion

        #region コメントの更新

        /// <summary>
        /// コメント表示の再描画を行います
        /// </summary>
        private void UpdateViewComments()
        {
            // Comment markers are fully rebuilt. The comment canvas and its background are widened
            // to the editor width plus pixsMeasuredScrollWidth.
            canvasComment.Children.Clear();

            canvasComment.Width = this.canvasEditor.Width + this.pixsMeasuredScrollWidth;
            this.canvasCommentBackground.Width = canvasComment.Width;

            foreach (var keyvalue in MainWindow.Model.Editor.Score.Comments)
            {
                var comment = new EditorComment
                                  {
                                      Tick = keyvalue.Key,
                                      Comment = keyvalue.Value
                                  };
                // Each marker is placed at tick × PixsInTick, shifted 4 pixels left; for example,
                // tick 100 with PixsInTick 2 lands at 196.
                Canvas.SetLeft(comment, keyvalue.Key * PixsInTick - 4);
                Canvas.SetTop(comment, 0);
                canvasComment.Children.Add(comment);
            }
        }

        #endregion

        #region エディタペイン の操作

        /// <summary>
        /// 垂直スクロールバーのオフセット値を指定した値に変更します
        /// </summary>
        /// <param name="offset"></param>
        public void ScrollToVerticalOffset(double offset)
        {
            // Forwards to the editor's ScrollViewer; the offset is in the same units as its
            // VerticalOffset.
            this.scrollEditor.ScrollToVerticalOffset(offset);
        }

        /// <summary>
        /// 水平スクロールバーのオフセット値を指定した値に変更します
        /// </summary>
        /// <param name="offset"></param>
        public void ScrollToHorizontalOffset(double offset)
        {
            this.scrollEditor.ScrollToHorizontalOffset(offset);
        }

        /// <summary>
        /// 水平スクロールバーのオフセット値を取得します
        /// </summary>
        public double GetHorizontalScrollOffset()
        {
            // Reads the current horizontal offset of that same ScrollViewer.
            return this.scrollEditor.HorizontalOffset;
        }
        #endregion
    }

    /// <summary>
    /// 各種編集操作で発生するイベントの引数です
    /// </summary>
    public class EditorEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// イベントリスナでこのプロパティを変更した場合、操作がキャンセルされます
        /// </summary>
        public bool Cancel = false;
    }

    /// <summary>
    /// ノート追加・移動・変更・削除で発生するイベントの引数です
    /// </summary>
    public class NoteEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Identifies the note that raised the event.
        /// </summary>
        public Location Location;
    }

    /// <summary>
    /// ノート移動で発生するイベントの引数です
    /// </summary>
    public class NoteMoveEventArgs : RoutedEventArgs
    {
        public Location Location;
        /// <summary>
        /// In Moving these are per-step increments; in MoveCompleted they are totals since the drag
        /// start. A positive KeysDelta means the note moved up, and PixsDeltaX and PixsDeltaY are
        /// the matching snapped pixel offsets.
        /// </summary>
        public int TicksDelta;
        public int KeysDelta;
        public double PixsDeltaX;
        public double PixsDeltaY;
    }

    /// <summary>
    /// ノートリサイズで発生するイベントの引数です
    /// </summary>
    public class NoteResizeEventArgs : RoutedEventArgs
    {
        public Location Location;
        /// <summary>
        /// The note length in ticks after the width has been snapped, rounded half away from zero
        /// from width divided by pixels per tick.
        /// </summary>
        public int TickLength;
    }

    /// <summary>
    /// 編集エラー時に発生するイベントの引数です
    /// </summary>
    public class EditErrorEventArgs : RoutedEventArgs
    {
        public string Message;
    }
}
