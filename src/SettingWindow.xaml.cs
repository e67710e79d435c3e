/*
 * Settings window that exposes its sliders as fixed-order arrays for the caller to read or set.
 * Closing it normally only hides it, so the same instance can be shown again.
 */
using System.Windows;
using System.Windows.Controls;

namespace NekoChord
{
    public partial class SettingWindow : Window
    {

        public Slider[] OvertoneSliders
        {
            // Index 0 is the keynote and index n is overtone n+1, ten sliders in all. Each get
            // builds a new array.
            get { return new Slider[] { sliderKeynotePower, sliderOvertone2Power, sliderOvertone3Power, sliderOvertone4Power, sliderOvertone5Power, sliderOvertone6Power,
                                        sliderOvertone7Power, sliderOvertone8Power, sliderOvertone9Power, sliderOvertone10Power }; }
        }
        public Slider[] DecaySliders
        {
            get
            {
                // Twenty-one sliders in time order: index i is the slider named for time 5*i, so
                // index 4 is T20.
                return new Slider[]
                { sliderPowerT0, sliderPowerT5, sliderPowerT10, sliderPowerT15, sliderPowerT20, sliderPowerT25, sliderPowerT30, sliderPowerT35,
                                        sliderPowerT40, sliderPowerT45, sliderPowerT50, sliderPowerT55, sliderPowerT60, sliderPowerT65,
                                        sliderPowerT70, sliderPowerT75, sliderPowerT80, sliderPowerT85, sliderPowerT90, sliderPowerT95, sliderPowerT100 };
            }
        }

        public bool ForceClose { get; set; }

        public SettingWindow()
        {
            InitializeComponent();

            Closing += (s, e) =>
            {
                this.Hide();
                // The window is hidden even when the close goes ahead. Unless ForceClose is set
                // first, the close is cancelled and the window stays alive but hidden.
                if (!ForceClose) { e.Cancel = true; }
            };

        }

        /// <summary>
        /// The chords of a progression are edited in the detail grid, not as a summary column.
        /// </summary>
        private void ProgressionColumnGenerating(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            if (e.PropertyType == typeof(ProgressionSettingModel.DetailDataTable)) { e.Cancel = true; }
        }

    }

}
