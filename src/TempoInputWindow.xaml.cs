/*
 * Dialog for entering one tempo from 32 to 255, prefilled with the caller's value. Enter acts as
 * OK, and the Up and Down buttons step the value by one. The caller reads Tempo only when
 * SuccessfullyClosed is true.
 */
using System;
using System.Windows;

namespace NekoChord
{

    public partial class TempoInputWindow : Window
    {

        public bool SuccessfullyClosed;

        public int Tempo = 120;

        public TempoInputWindow(int initialValue)
        {
            InitializeComponent();

            textTempo.Text = initialValue.ToString();

            this.Loaded += (s, e) => { textTempo.Focus(); };
            textTempo.KeyDown += (s, e) => { if (e.Key == System.Windows.Input.Key.Return) { OKClicked(this, new RoutedEventArgs()); } };
            buttonUp.Click += UpClicked;
            buttonDown.Click += DownClicked;
            buttonOK.Click += OKClicked;
            buttonCancel.Click += CancelClicked;

            this.Closed += (s, e) => { SuccessfullyClosed = false; };
        }

        private void UpClicked(object sender, RoutedEventArgs e)
        {
            int tempo;
            // Each button checks only the limit it moves toward, so from 300 Down still steps to
            // 299, while Up does nothing.
            if (Int32.TryParse(textTempo.Text, out tempo)) { tempo++; if (tempo <= 255) { textTempo.Text = tempo.ToString(); } }
        }
        private void DownClicked(object sender, RoutedEventArgs e)
        {
            int tempo;
            if (Int32.TryParse(textTempo.Text, out tempo)) { tempo--; if (tempo >= 32) { textTempo.Text = tempo.ToString(); } }
        }

        private void OKClicked(object sender, RoutedEventArgs e)
        {
            int tempo;
            // Tempo keeps its previous value, 120 at first, when the entry is rejected or the
            // dialog is cancelled.
            if (Int32.TryParse(textTempo.Text, out tempo) && 32 <= tempo && tempo <= 255) { Tempo = tempo; Close(); SuccessfullyClosed = true; }
            else { Close(); SuccessfullyClosed = false; }
        }

        private void CancelClicked(object sender, RoutedEventArgs e) { Close(); SuccessfullyClosed = false; }

    }

}
