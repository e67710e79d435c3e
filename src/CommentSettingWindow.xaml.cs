/*
 * Dialog for editing one comment string. The caller passes the starting text, shows the window,
 * then reads SuccessfullyClosed and Comment. Pressing Enter in the text box acts like OK.
 */
using System.Windows;

namespace NekoChord
{
    public partial class CommentSettingWindow : Window
    {

        public bool SuccessfullyClosed;

        public string Comment = "";

        public CommentSettingWindow(string initialValue)
        {
            InitializeComponent();

            textComment.Text = initialValue;

            this.Loaded += (s, e) => { textComment.Focus(); };
            textComment.KeyDown += (s, e) => { if (e.Key == System.Windows.Input.Key.Return) { OKClicked(this, new RoutedEventArgs()); } };
            buttonOK.Click += OKClicked;
            buttonCancel.Click += CancelClicked;

            this.Closed += (s, e) => { SuccessfullyClosed = false; };

        }

        /// <summary>
        /// The flag is set to true after Close so the Closed handler's reset to false cannot
        /// overwrite it. Closing by any other route leaves it false.
        /// </summary>
        private void OKClicked(object sender, RoutedEventArgs e) { this.Comment = textComment.Text; Close(); SuccessfullyClosed = true; }

        private void CancelClicked(object sender, RoutedEventArgs e) { Close(); SuccessfullyClosed = false; }

    }

}
