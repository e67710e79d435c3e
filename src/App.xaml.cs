using System.Windows;
using System.Windows.Threading;

namespace NekoChord
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Errors that no handler caught go to the exception dialog, and the program keeps running.
        /// </summary>
        private void ExceptionUnhandled(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            NekoChord.MainWindow.ShowExceptionDialog(e.Exception, NekoChord.MainWindow.Instance);
            e.Handled = true;
        }
    }
}
