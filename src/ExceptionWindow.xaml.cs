using System;
using System.Windows;
using System.Windows.Controls;

namespace NekoChord
{
    /// <summary>
    /// ExceptionWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ExceptionWindow : Window
    {
        /// <summary>
        /// Gets whether the app will save the source and quit immediately.
        /// </summary>
        public bool SaveAndExitRequired;

        /// <summary>
        /// Initializes a new instance of ExceptionWindow.
        /// </summary>
        /// <param name="source">The source of this exception.</param>
        public ExceptionWindow(Exception source)
        {
            InitializeComponent();
            // ToString gives the type, message, stack trace and inner exceptions; source must not
            // be null.
            textError.Text = source.ToString();
        }


        /// <summary>
        /// The flag starts false, so closing by the title bar acts the same as Ignore.
        /// </summary>
        private void buttonIgnore_Click(object sender, RoutedEventArgs e)
        {
            SaveAndExitRequired = false;
            Close();
        }

        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            SaveAndExitRequired = true;
            Close();
        }

    }
}
