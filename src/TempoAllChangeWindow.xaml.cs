/*
 * Dialog for choosing one signed offset to add to every tempo in the current score. The
 * constructor scans all tempos in the main model and limits the offset so each shifted tempo stays
 * within 32 to 255. The Up, Down and OK handlers all enforce that range, and the caller reads
 * IncreaseDecrease once SuccessfullyClosed is true.
 */
using System;
using System.Windows;
using System.Windows.Input;
using WPFKeyboard=System.Windows.Input.Keyboard;

namespace NekoChord
{

    public partial class TempoAllChangeWindow : Window
    {

        public bool SuccessfullyClosed;

        public int IncreaseDecrease = 0;

        private int upperBound, lowerBound;

        public TempoAllChangeWindow()
        {
            InitializeComponent();

            int maxTempo = Int32.MinValue, minTempo = Int32.MaxValue;
            foreach (var pair in MainWindow.Model.Editor.Score.Tempos)
            {
                maxTempo = Math.Max(pair.Value, maxTempo);
                minTempo = Math.Min(pair.Value, minTempo);
            }
            // With tempos 100 and 200, upperBound is 55 and lowerBound is -68, so 200 can rise to
            // 255 and 100 can fall to 32.
            upperBound = 255 - maxTempo;
            lowerBound = 32 - minTempo;

            this.Loaded += (s, e) => { textTempo.Focus(); };
            textTempo.KeyDown += (s, e) => { if (e.Key == Key.Return) { OKClicked(this, new RoutedEventArgs()); } };
            buttonUp.Click += UpClicked;
            buttonDown.Click += DownClicked;
            buttonOK.Click += OKClicked;
            buttonCancel.Click += CancelClicked;

            this.Closed += (s, e) => { SuccessfullyClosed = false; };
        }

        private void UpClicked(object sender, RoutedEventArgs e)
        {
            int d;
            // Positive values get a leading plus sign, which TryParse accepts when the text is
            // read back.
            if (Int32.TryParse(textTempo.Text, out d)) { d++; if (lowerBound <= d && d <= upperBound) { textTempo.Text = (d > 0 ? "+" : "") + d.ToString(); } }
        }
        private void DownClicked(object sender, RoutedEventArgs e)
        {
            int d;
            if (Int32.TryParse(textTempo.Text, out d)) { d--; if (lowerBound <= d && d <= upperBound) { textTempo.Text = d.ToString(); } }
        }

        private void OKClicked(object sender, RoutedEventArgs e)
        {
            int offset;
            // Text that fails to parse or falls outside the range closes the dialog as if it were
            // cancelled, rather than leaving it open.
            if (Int32.TryParse(textTempo.Text, out offset) && lowerBound <= offset && offset <= upperBound) { IncreaseDecrease = offset; Close(); SuccessfullyClosed = true; }
            else { Close(); SuccessfullyClosed = false; }
        }

        private void CancelClicked(object sender, RoutedEventArgs e) { Close(); SuccessfullyClosed = false; }

    }

}
