/*
 * Dialog that asks which other score part to pair with a source part and which note length to use
 * as the delay, reading the parts from MainWindow.Model.Editor.Score. The constructor fills both
 * combo boxes, and OK copies the choices into SelectedPart and Delay. SuccessfullyClosed tells the
 * caller whether to use those values. A Closed handler resets that flag to false, so only OK,
 * which sets it after Close returns, leaves it true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace NekoChord
{
    /// <summary>
    /// EchoSettingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class EchoSettingWindow : Window
    {
        /// <summary>
        /// Gets or sets whether the window is closed by user's intent or not.
        /// </summary>
        public bool SuccessfullyClosed;

        /// <summary>
        /// Gets the index of the selected part.
        /// </summary>
        public int SelectedPart = -1;
        /// <summary>
        /// Gets the delayed type of notes.
        /// </summary>
        public NoteType Delay = NoteType.ThirtySecond;

        /// <summary>
        /// Initializes a new instance of EchoSettingWindow class.
        /// </summary>
        /// <param name="sourcePartIndex">The index of the source part.</param>
        public EchoSettingWindow(int sourcePartIndex)
        {
            InitializeComponent();

            // The source part is skipped, so combo positions don't match part indices. Each
            // entry's Tag keeps the real index i: with source 1 of three parts, the entries hold 0
            // and 2.
            for (int i = 0; i < MainWindow.Model.Editor.Score.Parts.Count; i++)
                if (i != sourcePartIndex)
                {
                    var sp = new StackPanel() { Orientation = Orientation.Horizontal, Tag = i };
                    sp.Children.Add(new Ellipse() { Width = 10, Height = 10, Fill = GradationBrush.From(MainWindow.Model.Editor.Score.Parts[i].Color) });
                    // The label is the part name, a slash and its type; any type other than
                    // Melody, Root or Chord shows as Chorus.
                    sp.Children.Add(new TextBlock() { Margin = new Thickness(5, 0, 0, 0), Text = MainWindow.Model.Editor.Score.Parts[i].Name + "/" + (MainWindow.Model.Editor.Score.Parts[i].Type == PartType.Melody ? Properties.Resources.Melody : MainWindow.Model.Editor.Score.Parts[i].Type == PartType.Root ? Properties.Resources.Root : MainWindow.Model.Editor.Score.Parts[i].Type == PartType.Chord ? Properties.Resources.Chord : Properties.Resources.Chorus) });
                    comboPart.Items.Add(sp);
                }
            // With a single part in the score the list is empty and nothing is selected.
            if (comboPart.Items.Count > 0)
                comboPart.SelectedIndex = 0;

            comboDelay.Items.Add(new ComboBoxItem() { Content = Properties.Resources._16thNote, Tag = NoteType.Sixteenth });
            comboDelay.Items.Add(new ComboBoxItem() { Content = Properties.Resources._32ndNote, Tag = NoteType.ThirtySecond });
            comboDelay.Items.Add(new ComboBoxItem() { Content = Properties.Resources._64thNote, Tag = NoteType.SixtyFourth });
            comboDelay.Items.Add(new ComboBoxItem() { Content = Properties.Resources._12thNote, Tag = NoteType.Twelfth });
            comboDelay.Items.Add(new ComboBoxItem() { Content = Properties.Resources._24thNote, Tag = NoteType.TwentyFourth });
            comboDelay.Items.Add(new ComboBoxItem() { Content = Properties.Resources._48thNote, Tag = NoteType.FortyEighth });
            comboDelay.Items.Add(new ComboBoxItem() { Content = Properties.Resources.Dotted16thNote, Tag = NoteType.DottedSixteenth });
            comboDelay.Items.Add(new ComboBoxItem() { Content = Properties.Resources.Dotted32ndNote, Tag = NoteType.DottedThirtySecond });
            comboDelay.Items.Add(new ComboBoxItem() { Content = Properties.Resources.Dotted64thNote, Tag = NoteType.DottedSixtyFourth });
            // Index 1 is the 32nd note, matching the default of Delay.
            comboDelay.SelectedIndex = 1;

            Closed += (s,e) => 
            {
                SuccessfullyClosed = false;
            };
        }

        private void OKClicked(object sender, RoutedEventArgs e)
        {
            // With no part other than the source, OK closes like Cancel.
            if (comboPart.SelectedItem == null)
            {
                Close();
                return;
            }
            // Tag gives the index in Score.Parts, not the position in the combo box.
            SelectedPart = (int)(comboPart.SelectedItem as StackPanel).Tag;
            Delay = (NoteType)(comboDelay.SelectedItem as ComboBoxItem).Tag;
            Close();
            // This must follow Close, because Close raises Closed, whose handler clears the flag.
            SuccessfullyClosed = true;
        }

        private void CancelClicked(object sender, RoutedEventArgs e)
        {
            Close();
            // Close has already cleared the flag through the Closed handler, so this keeps the
            // result false.
            SuccessfullyClosed = false;
        }

    }
}
