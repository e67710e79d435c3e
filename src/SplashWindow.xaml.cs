/*
 * Shows a splash while a given action runs on a background thread after a 0.3 s delay. Any
 * exception is stored in ErrorSource, and the window then closes itself on the UI thread.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

namespace NekoChord
{
    /// <summary>
    /// SplashWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SplashWindow : Window
    {
        public Exception ErrorSource;

        public SplashWindow(Action action)
        {
            InitializeComponent();
            bool forceClose = false;

            Loaded += (s, e) => Task.Run(async () => {
                // スプラッシュウィンドウが確実に表示されるように、最低0.3秒間はスリープしてから、計算を開始
                await Task.Delay(300);

                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    ErrorSource = ex;
                }
                finally
                {
                    // Setting forceClose on the UI thread just before Close lets this close
                    // through the Closing handler, which cancels every earlier close request.
                    Dispatcher.Invoke(() => {
                        forceClose = true;
                        Close();
                    });
                }
            });
            Closing += (s, e) => { if (!forceClose) e.Cancel = true; }; // 自動でClose()すると、閉じるボタンを押さなくても終了するので防止
        }
    }
}
