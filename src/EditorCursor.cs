/*
 * Builds a small draggable triangle marker for the editor pane. The constructor installs a
 * template that is built in code and holds a named Canvas, then applies it at once so the Canvas
 * can be looked up. It then draws a gray-outlined triangle into that Canvas and sizes both the
 * Canvas and the control to the triangle. A context menu with two entries forwards its clicks as
 * the TempoAdded and CommentAdded events. The horizontal-resize mouse cursor marks the control as
 * something dragged sideways.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using NekoChord.Properties;

namespace NekoChord
{
    /// <summary>
    /// エディタペインに表示されるテンポ変更カーソルです
    /// </summary>
    public class EditorCursor : Thumb
    {
        #region カーソル コントロール

        /// <summary>
        /// The template factory and the FindName lookup both use this name, so they must stay
        /// identical; otherwise contentCanvas is null and the constructor fails when it first
        /// touches the Canvas.
        /// </summary>
        private const string CanvasName = "contentCanvas";
        private Canvas contentCanvas;
        private Polygon contentPolygon;

        #endregion

        #region カーソルの描画

        /// <summary>
        /// Triangle size in device-independent pixels; the polygon points, the inner Canvas and the
        /// control's own Width and Height all take these two values.
        /// </summary>
        internal const double CursorHeight = 15;
        internal const double CursorWidth = 15;

        /// <summary>
        /// Passes straight through to the polygon, which the constructor always creates before
        /// returning.
        /// </summary>
        public Brush Fill
        {
            get => contentPolygon.Fill;
            set => contentPolygon.Fill = value;
        }

        #endregion

        #region コンストラクタ

        public EditorCursor()
        {
            Template = CreateControlTemplate();
            // ApplyTemplate builds the visual tree immediately, so the FindName call below can
            // return the Canvas inside the constructor instead of only after layout.
            ApplyTemplate();

            contentCanvas = (Canvas)Template.FindName(CanvasName, this);

            // カーソルの形状

            contentPolygon = new Polygon {
                                             Stroke = Brushes.Gray,
                                             Points = {
                                                 new Point(0,0),
                                                 new Point(EditorCursor.CursorWidth,0)
                                                 ,new Point(EditorCursor.CursorWidth / 2.0 ,EditorCursor.CursorHeight)},
                                         };
            // The points (0,0), (15,0) and (7.5,15) form a triangle with a flat top edge and its
            // tip at the bottom centre, pinned to the Canvas origin.
            Canvas.SetTop(contentPolygon, 0);
            Canvas.SetLeft(contentPolygon, 0);

            contentCanvas.Children.Add(contentPolygon);

            contentCanvas.Width = EditorCursor.CursorWidth;
            contentCanvas.Height = EditorCursor.CursorHeight;

            this.Width = EditorCursor.CursorWidth;
            this.Height = EditorCursor.CursorHeight;


            var menuItemAddTempo = new MenuItem { Header = Properties.Resources.AddTempo };
            // Each menu handler raises its event only when a listener is attached, and passes the
            // cursor itself as sender rather than the menu item.
            menuItemAddTempo.Click += (s, e) => {
                                          if (TempoAdded != null)
                                          {
                                              TempoAdded(this, new RoutedEventArgs());
                                          }
                                      };
            var menuItemAddComment = new MenuItem { Header = Properties.Resources.AddComment };
            menuItemAddComment.Click += (s, e) => {
                                            if (CommentAdded != null)
                                            {
                                                CommentAdded(this, new RoutedEventArgs());
                                            }
                                        };

            this.Cursor = Cursors.SizeWE;

            this.ContextMenu = new ContextMenu { Items = { menuItemAddTempo, menuItemAddComment } };
        }

        /// <summary>
        /// カーソルのコントロールテンプレートを生成します。
        /// </summary>
        /// <returns></returns>
        private static ControlTemplate CreateControlTemplate()
        {
            // カーソルのビジュアルツリーをプログラムで構築する

            var factoryCanvas = new FrameworkElementFactory(typeof(Canvas), EditorCursor.CanvasName);

            // A Grid is the template root, and the named Canvas is its only child.
            var factoryGrid = new FrameworkElementFactory(typeof(Grid));
            factoryGrid.AppendChild(factoryCanvas);

            var template = new ControlTemplate();
            template.VisualTree = factoryGrid;
            return template;
        }
       
        #endregion

        #region 編集関連のイベント

        /// <summary>
        /// カーソルの追加操作メニューがクリックされたときに発生します
        /// </summary>
        public event Action<object, RoutedEventArgs> TempoAdded;

        /// <summary>
        /// コメントの追加操作メニューがクリックされたときに発生します
        /// </summary>
        public event Action<object, RoutedEventArgs> CommentAdded;
        #endregion
    }
}
