using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace NekoChord
{
	/// <summary>
	/// TaskWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class TaskWindow : Window
	{
		private readonly CancellationTokenSource tokenSource = new CancellationTokenSource();

		/// <summary>
		/// 表示するメッセージ。UIスレッドから設定する (作業側はDispatcher経由で設定する)
		/// </summary>
		public string Message
		{
			set { textMessage.Text = value; }
		}

		/// <summary>
		/// Runs work off the UI thread once the window is shown, and closes the window when the
		/// work returns or throws.
		/// </summary>
		public TaskWindow(Action<TaskWindow, CancellationTokenSource> work, bool cancelable)
		{
			InitializeComponent();
			Title = Properties.Resources.TaskWindowTitle;
			buttonCancel.Visibility = cancelable ? Visibility.Visible : Visibility.Collapsed;
			bool finished = false;

			Loaded += (s, e) => Task.Run(() => {
				try
				{
					work(this, tokenSource);
				}
				catch (Exception ex)
				{
					MainWindow.ShowExceptionDialog(ex, this);
				}
				finally
				{
					Dispatcher.Invoke(() => {
						finished = true;
						Close();
					});
				}
			});
			// Closing is cancelled until the work has finished; the title-bar button then acts as
			// Cancel when the work is cancelable.
			Closing += (s, e) => {
				if (!finished)
				{
					e.Cancel = true;
					if (cancelable)
						tokenSource.Cancel();
				}
			};
		}

		private void CancelClicked(object sender, RoutedEventArgs e)
		{
			buttonCancel.IsEnabled = false;
			tokenSource.Cancel();
		}
	}
}
