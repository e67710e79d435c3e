/*
 * Draws the main window's live waveform and refreshes the settings window's controls and preview
 * plots from Model, and also holds status-message, error-dialog and CSV-export helpers.
 * UpdateViewWaveform plots either the samples PlayThread is playing or a short mix rendered from
 * the notes under the cursor, and between calls it reuses its canvas segments through the
 * waveformLength field. The DLS and manual tone previews render a test note through
 * Sound.PrepareNoteSoundSource, crop it to the configured start fraction and time range, normalize
 * it, and thin it to roughly 200 points. UpdateViews runs any of these refresh actions with event
 * handlers detached, so setting controls does not feed back into the model.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace NekoChord
{
    public partial class MainWindow : Window
    {
        #region Update View
        /// <summary>
        /// Child 0 of canvasWaveform is the horizontal axis, and child k (k ≥ 1) is the segment
        /// from sample k-1 to sample k. Segments are rebuilt only when the sample count changes;
        /// otherwise only their Y values move.
        /// </summary>
        private void UpdateViewWaveform()
        {
            // Holds raw sample values before scaling. If it stays empty, the plot has only the
            // axis and no segments.
            var wave = new List<double>();

            if (PlayThread.IsPlaying)
            {
                //再生中
                var time = 1.0 / 220;
                // At 22050 samples per second, 1/220 s gives (int)100.2 = 100 samples, read from
                // PlayThread's current position and cut short at the end of PlayThread.Wave.
                var length = (int)(22050 * time);
                var position = PlayThread.WavePosition;

                for (int i = position; i < position + length && i < PlayThread.Wave.Length; i++)
                {
                    wave.Add(PlayThread.Wave[i]);
                }
            }
            else
            {
                //再生終了済、または再生開始前
                var notes = ModelUtil.GetNotesOnCursor(Model);

                var time = double.NaN;
                // Notes are sorted by key, so the first note visited is the lowest one, and its
                // period sets the window length.
                foreach (var n in notes.OrderBy(n => Model.Editor.Score.Parts[n.Location.Part].Notes[n.Location.Tick].Key))
                {
                    if (double.IsNaN(time))
                    {
                        // This is two periods of the lowest note. If Frequency.Of gives 220 for
                        // it, time is 2/220 s, which becomes (int)(22050 × 0.00909) = 200 samples
                        // below.
                        time = 2.0 / Frequency.Of[n.Note.Key];
                    }

                    // Each note is rendered alone in a scratch part. The part borrows the
                    // instrument of the part the note came from and repeats the note in 96 slots.
                    var newPart = new Part()
                    {
                        Instrument = Model.Editor.Score.Parts[n.Location.Part].Instrument,
                    };
                    for (int i = 0; i < 96; i++)
                    {
                        newPart.Notes.Add(n.Note);
                    }

                    // Item1 holds the rendered samples. The dictionary maps position 0 to 120, the
                    // same map the settings previews pass.
                    var newTone = Sound.PrepareNoteSoundSource(newPart, 0, Model.ToneSetting.OvertoneRatios, Model.ToneSetting.DecayRatios, new Dictionary<int, int> { { 0, 120 } });

                    // The first note's samples set the buffer length. Later notes are added only
                    // up to the shorter of the two lengths, so the mix never grows past the first
                    // rendering.
                    if (wave.Count == 0)
                    {
                        foreach (var x in newTone.Item1)
                        {
                            wave.Add(x);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < wave.Count && i < newTone.Item1.Length; i++)
                        {
                            wave[i] += newTone.Item1[i];
                        }
                    }
                }

                // The window starts at the highest sample, putting a peak at its left edge.
                // Example: with 1000 samples, a peak at 900 and a length of 200, 900+200 ≥ 1000,
                // so the start moves back to 700 and samples 700..899 are kept.
                var length = (int)(22050 * time);
                var maxIndex = -1;
                var maxValue = double.MinValue;
                for (int i = 0; i < wave.Count; i++)
                {
                    if (maxValue < wave[i])
                    {
                        maxIndex = i;
                        maxValue = wave[i];
                    }
                }
                if (maxIndex + length >= wave.Count)
                {
                    maxIndex -= length;
                }
                wave = wave.Skip(maxIndex).Take(length).ToList();
            }

            // The values are scaled by (Height/2 - 10) / 1638350. The drawing loop below then
            // doubles the value and multiplies it by (Height/2 - 5).
            for (int i = 0; i < wave.Count; i++)
            {
                wave[i] = wave[i] * ((this.canvasWaveform.Height / 2 - 10) / 1638350);
            }

            // waveformLength is the sample count the existing segments were built for. If the
            // count matches, the current Lines are reused and only their Y values change.
            if (wave.Count != waveformLength)
            {
                this.canvasWaveform.Children.Clear();

                // 横
                this.canvasWaveform.Children.Add(new Line()
                {
                    X1 = 5,
                    Y1 = this.canvasWaveform.Height / 2,
                    X2 = this.canvasWaveform.Width - 5,
                    Y2 = this.canvasWaveform.Height / 2,
                    Stroke = Brushes.WhiteSmoke,
                    StrokeThickness = 1,
                });

                // New segments start flat on the centre line; the next loop sets their heights. X
                // runs from 5 to just short of Width-5: with 100 samples and Width 410, i=0 gives
                // 5 and the last endpoint, j=99, gives 401.
                for (int i = 0; i < wave.Count - 1; i++)
                {
                    var j = i + 1;

                    var x1 = ((double)i) / wave.Count * (this.canvasWaveform.Width - 10) + 5;
                    var x2 = ((double)j) / wave.Count * (this.canvasWaveform.Width - 10) + 5;

                    this.canvasWaveform.Children.Add(new Line()
                    {
                        X1 = x1,
                        Y1 = this.canvasWaveform.Height / 2,
                        X2 = x2,
                        Y2 = this.canvasWaveform.Height / 2,
                        Stroke = Brushes.OrangeRed,
                        StrokeThickness = 1.5,
                    });
                }

                this.waveformLength = wave.Count;
            }

            // Sets the heights on every call, whether the segments were just built or reused.
            for (int i = 0; i < wave.Count - 1; i++)
            {
                var j = i + 1;

                // NaN samples are drawn on the centre line. The sign is flipped below because
                // canvas Y grows downward.
                var y1Value = double.IsNaN(wave[i]) ? 0 : wave[i] * 2;
                var y2Value = double.IsNaN(wave[j]) ? 0 : wave[j] * 2;

                var y1 = -y1Value * (this.canvasWaveform.Height / 2 - 5) + this.canvasWaveform.Height / 2;
                var y2 = -y2Value * (this.canvasWaveform.Height / 2 - 5) + this.canvasWaveform.Height / 2;

                // Both endpoints are clamped to [0, Height-1] so large peaks stay inside the
                // canvas.
                if (y1 < 0)
                {
                    y1 = 0;
                }
                if (y1 >= this.canvasWaveform.Height)
                {
                    y1 = this.canvasWaveform.Height - 1u;
                }
                if (y2 < 0)
                {
                    y2 = 0;
                }
                if (y2 >= this.canvasWaveform.Height)
                {
                    y2 = this.canvasWaveform.Height - 1u;
                }

                // The segment sits at Children[j] because index 0 holds the axis, so segment i is
                // at i+1.
                var line = this.canvasWaveform.Children[j] as Line;

                line.Y1 = y1;
                line.Y2 = y2;
            }
        }

        /// <summary>
        /// Copies the DLS folder and the basic-setting flags into their settings-window controls,
        /// one to one.
        /// </summary>
        private void UpdateViewBasicSetting()
        {
            this.settingWindow.textDlsFolder.Text = Model.BasicSetting.DlsFolder;
            this.settingWindow.checkFixNote.IsChecked = Model.BasicSetting.FixInvalidLengthNotes;
            this.settingWindow.checkAdjustChord.IsChecked = Model.BasicSetting.AdjustToHarmonic;
            this.settingWindow.checkAvoidContinuousHidden.IsChecked = Model.BasicSetting.AvoidConsecutiveHidden;
            this.settingWindow.checkOcturveJump.IsChecked = Model.BasicSetting.AllowOcturveJump;
            this.settingWindow.checkFavoritePreferentially.IsChecked = Model.BasicSetting.FavoritePreferentially;
        }

        private void UpdateViewChordSetting()
        {
            // The grid is rebound only when ChordSettingModel.Equals reports that the bound table
            // differs from the model's; an unchanged table keeps its current binding.
            if (!ChordSettingModel.Equals(this.settingWindow.gridChordSetting.DataContext as DataTable, Model.ChordSetting.Settings))
            {
                this.settingWindow.gridChordSetting.DataContext = Model.ChordSetting.Settings;
            }
            this.settingWindow.checkSameChord.IsChecked = Model.ChordSetting.AddLowerAsChord;
        }

        private void UpdateViewProgressionSetting()
        {
            // Uses the same compare-then-rebind rule as the chord grid, applied to the progression
            // summary.
            if (!ProgressionSettingModel.Equals(this.settingWindow.gridProgressionSummary.DataContext as DataTable, Model.ProgressionSetting.Settings))
            {
                this.settingWindow.gridProgressionSummary.DataContext = Model.ProgressionSetting.Settings;
            }

            // The detail grid is cleared first, so a negative index such as -1, or one past the
            // last row, leaves it empty. Otherwise it binds column 2 of the selected summary row.
            this.settingWindow.gridProgressionDetail.DataContext = null;
            if (0 <= Model.ProgressionSetting.SelectedIndex && Model.ProgressionSetting.SelectedIndex < Model.ProgressionSetting.Settings.Rows.Count)
            {
                this.settingWindow.gridProgressionDetail.DataContext = Model.ProgressionSetting.Settings.Rows[Model.ProgressionSetting.SelectedIndex][2];
            }
        }

        /// <summary>
        /// Refreshes each tone-setting group in this order. The overtone and decay steps each
        /// redraw the manual preview, so that preview is drawn twice per call.
        /// </summary>
        private void UpdateViewToneSetting()
        {
            this.UpdateViewDlsSetting();
            this.UpdateViewTuningSetting();
            this.UpdateViewToneSetModeSetting();
            this.UpdateViewOvertoneSetting();
            this.UpdateViewDecaySetting();
            this.UpdateViewWaveformSettingManual();
        }

        /// <summary>
        /// Sets the instrument combo and the DLS display sliders, then redraws the DLS preview from
        /// the model values.
        /// </summary>
        private void UpdateViewDlsSetting()
        {
            this.settingWindow.comboInstrument.SelectedItem = Model.ToneSetting.DefaultInstrument;
            this.settingWindow.sliderDisplayStartPosition.Value = Model.ToneSetting.DisplayStartPositionDls;
            this.settingWindow.sliderDisplayRange.Value = Model.ToneSetting.DisplayRangeDls;
            this.UpdateViewWaveformDls();
        }

        /// <summary>
        /// Rebuilds the whole canvas on every call: it clears it, draws the axes, renders a test
        /// note with the default instrument, then draws the curve and the labels.
        /// </summary>
        private void UpdateViewWaveformDls()
        {
            this.settingWindow.canvasWaveformDls.Children.Clear();

            // 横
            this.settingWindow.canvasWaveformDls.Children.Add(new Line()
            {
                X1 = 5,
                Y1 = this.settingWindow.canvasWaveformDls.Height / 2,
                X2 = this.settingWindow.canvasWaveformDls.Width - 5,
                Y2 = this.settingWindow.canvasWaveformDls.Height / 2,
                Stroke = Brushes.WhiteSmoke,
                StrokeThickness = 1,
            });

            // 縦
            this.settingWindow.canvasWaveformDls.Children.Add(new Line()
            {
                X1 = 4.5,
                Y1 = 5,
                X2 = 4.5,
                Y2 = this.settingWindow.canvasWaveformDls.Height - 5,
                Stroke = Brushes.WhiteSmoke,
                StrokeThickness = 1,
            });

            var part = new Part()
            {
                Instrument = Model.ToneSetting.DefaultInstrument,
            };

            // The note from Pitch.ToAbsoluteKey(4, 9) is repeated (int)NoteType.Whole times, so
            // the rendering is long enough to crop.
            var note = new Note(Pitch.ToAbsoluteKey(4, 9), 10, false);
            for (int i = 0; i < (int)NoteType.Whole; i++)
            {
                part.Notes.Add(note);
            }

            var tone = Sound.PrepareNoteSoundSource(part, 0, Model.ToneSetting.OvertoneRatios, Model.ToneSetting.DecayRatios, new Dictionary<int, int> { { 0, 120 } });
            var wave = tone.Item1.ToList();
            // DisplayStartPositionDls is used as a fraction of the whole rendering: 0.25 of 8000
            // samples drops the first 2000. A value above 1 would make RemoveRange throw.
            int displayStartIndex = (int)(wave.Count * Model.ToneSetting.DisplayStartPositionDls);
            wave.RemoveRange(0, displayStartIndex);
            // DisplayRangeDls is in milliseconds at 22050 samples per second, so 50 ms keeps 1102
            // samples. A shorter remainder is kept whole.
            int displayRangeEndIndex = (int)(22050 * Model.ToneSetting.DisplayRangeDls / 1000);
            if (wave.Count > displayRangeEndIndex)
            {
                wave.RemoveRange(displayRangeEndIndex, wave.Count - displayRangeEndIndex);
            }

            // Dividing by the largest magnitude maps the curve into [-1, 1]. For an all-silent
            // slice, 0/0 gives NaN, which the drawing loop puts on the centre line.
            short absMax = Math.Max(Math.Abs(wave.Max()), Math.Abs(wave.Min()));

            var sourceWave = new List<double>();
            for (int i = 0; i < wave.Count; i++)
            {
                sourceWave.Add((double)wave[i] / absMax);
            }

            var points = new List<double>();
            // Thins the curve to about 200 points: step is count/200, but at least 1. For example,
            // 1102 samples give step 5 and 221 points, and fewer than 200 samples are all kept.
            int step = sourceWave.Count / 200;
            if (step == 0)
            {
                step = 1;
            }

            for (int i = 0; i < sourceWave.Count; i += step)
            {
                points.Add(sourceWave[i]);
            }

            for (int i = 0; i < points.Count - 1; i++)
            {
                var j = i + 1;

                var y1 = double.IsNaN(points[i]) ? 0 : points[i];
                var y2 = double.IsNaN(points[j]) ? 0 : points[j];

                // X spreads the points from 5 toward Width-5. Y is scaled so that ±1 lands 5 px
                // from the top or bottom edge.
                var x1 = ((double)i) / points.Count * (this.settingWindow.canvasWaveformDls.Width - 10) + 5;
                var x2 = ((double)j) / points.Count * (this.settingWindow.canvasWaveformDls.Width - 10) + 5;

                var dy1 = -y1 * (this.settingWindow.canvasWaveformDls.Height / 2 - 5) + this.settingWindow.canvasWaveformDls.Height / 2;
                var dy2 = -y2 * (this.settingWindow.canvasWaveformDls.Height / 2 - 5) + this.settingWindow.canvasWaveformDls.Height / 2;

                this.settingWindow.canvasWaveformDls.Children.Add(new Line()
                {
                    X1 = x1,
                    Y1 = dy1,
                    X2 = x2,
                    Y2 = dy2,
                    Stroke = Brushes.OrangeRed,
                    StrokeThickness = 1.5,
                });
            }


            // The Time label sits just under the right end of the horizontal axis, and the Volume
            // label at the top of the vertical axis.
            var textTime = new TextBlock()
            {
                Text = Properties.Resources.Time,
                Foreground = Brushes.WhiteSmoke
            };
            Canvas.SetTop(textTime, this.settingWindow.canvasWaveformDls.Height / 2 + 2);
            Canvas.SetLeft(textTime, this.settingWindow.canvasWaveformDls.Width - 35);
            this.settingWindow.canvasWaveformDls.Children.Add(textTime);

            var textVolume = new TextBlock()
            {
                Text = Properties.Resources.Volume,
                Foreground = Brushes.WhiteSmoke
            };
            Canvas.SetTop(textVolume, 5);
            Canvas.SetLeft(textVolume, 5.5);
            this.settingWindow.canvasWaveformDls.Children.Add(textVolume);
        }

        /// <summary>
        /// Each radio button is checked only for its own mode; any other Tuning value leaves both
        /// unchecked.
        /// </summary>
        private void UpdateViewTuningSetting()
        {
            this.settingWindow.radioTuning440.IsChecked = Model.ToneSetting.Tuning == TuningMode.Hz440;
            this.settingWindow.radioTuning442.IsChecked = Model.ToneSetting.Tuning == TuningMode.Hz442;
        }

        private void UpdateViewToneSetModeSetting()
        {
            // The combo order is All 0, KeynoteAndOvertones 1, DecayCurve 2. Any other value
            // leaves the current selection as it is.
            switch (Model.ToneSetting.ToneSetMode)
            {
                case ToneSetMode.All:
                    this.settingWindow.comboToneSetMode.SelectedIndex = 0;
                    break;
                case ToneSetMode.KeynoteAndOvertones:
                    this.settingWindow.comboToneSetMode.SelectedIndex = 1;
                    break;
                case ToneSetMode.DecayCurve:
                    this.settingWindow.comboToneSetMode.SelectedIndex = 2;
                    break;
                default:
                    break;
            }
        }

        private void UpdateViewOvertoneSetting()
        {
            // Slider i takes OvertoneRatios[i], so the ratio array must be at least as long as the
            // slider array.
            for (int i = 0; i < this.settingWindow.OvertoneSliders.Length; i++)
            {
                this.settingWindow.OvertoneSliders[i].Value = Model.ToneSetting.OvertoneRatios[i];
            }
            UpdateViewWaveformManual();
        }

        /// <summary>
        /// Works like the DLS preview, but uses the source named by
        /// Properties.Resources.SolrivikInternalSoundSource and the Manual display settings. Both
        /// previews pass the current overtone and decay ratios.
        /// </summary>
        private void UpdateViewWaveformManual()
        {
            this.settingWindow.canvasWaveformManual.Children.Clear();

            // 横
            this.settingWindow.canvasWaveformManual.Children.Add(new Line()
            {
                X1 = 5,
                Y1 = this.settingWindow.canvasWaveformManual.Height / 2,
                X2 = this.settingWindow.canvasWaveformManual.Width - 5,
                Y2 = this.settingWindow.canvasWaveformManual.Height / 2,
                Stroke = Brushes.WhiteSmoke,
                StrokeThickness = 1,
            });

            // 縦
            this.settingWindow.canvasWaveformManual.Children.Add(new Line()
            {
                X1 = 4.5,
                Y1 = 5,
                X2 = 4.5,
                Y2 = this.settingWindow.canvasWaveformManual.Height - 5,
                Stroke = Brushes.WhiteSmoke,
                StrokeThickness = 1,
            });

            var part = new Part()
            {
                Instrument = Properties.Resources.SolrivikInternalSoundSource,
            };

            var note = new Note(Pitch.ToAbsoluteKey(4, 9), 10, false);
            // Fills 1920 slots with the same test note.
            for (int i = 0; i < 1920; i++)
            {
                part.Notes.Add(note);
            }

            var tone = Sound.PrepareNoteSoundSource(part, 0, Model.ToneSetting.OvertoneRatios, Model.ToneSetting.DecayRatios, new Dictionary<int, int> { { 0, 120 } });
            var wave = tone.Item1.ToList();
            // Uses the same fraction-based start and millisecond range as the DLS preview, read
            // from the Manual settings.
            int displayStartIndex = (int)(wave.Count * Model.ToneSetting.DisplayStartPositionManual);
            wave.RemoveRange(0, displayStartIndex);
            int displayRangeEndIndex = (int)(22050 * Model.ToneSetting.DisplayRangeManual / 1000);
            if (wave.Count > displayRangeEndIndex)
            {
                wave.RemoveRange(displayRangeEndIndex, wave.Count - displayRangeEndIndex);
            }

            // Normalizes in the same way; a silent slice yields NaN points drawn on the centre
            // line.
            short absMax = Math.Max(Math.Abs(wave.Max()), Math.Abs(wave.Min()));

            var sourceWave = new List<double>();
            for (int i = 0; i < wave.Count; i++)
            {
                sourceWave.Add((double)wave[i] / absMax);
            }

            var points = new List<double>();
            int step = sourceWave.Count / 200;
            if (step == 0)
            {
                step = 1;
            }

            for (int i = 0; i < sourceWave.Count; i += step)
            {
                points.Add(sourceWave[i]);
            }

            for (int i = 0; i < points.Count - 1; i++)
            {
                var j = i + 1;

                var y1 = double.IsNaN(points[i]) ? 0 : points[i];
                var y2 = double.IsNaN(points[j]) ? 0 : points[j];

                var x1 = ((double)i) / points.Count * (this.settingWindow.canvasWaveformManual.Width - 10) + 5;
                var x2 = ((double)j) / points.Count * (this.settingWindow.canvasWaveformManual.Width - 10) + 5;

                var dy1 = -y1 * (this.settingWindow.canvasWaveformManual.Height / 2 - 5) + this.settingWindow.canvasWaveformManual.Height / 2;
                var dy2 = -y2 * (this.settingWindow.canvasWaveformManual.Height / 2 - 5) + this.settingWindow.canvasWaveformManual.Height / 2;

                this.settingWindow.canvasWaveformManual.Children.Add(new Line()
                {
                    X1 = x1,
                    Y1 = dy1,
                    X2 = x2,
                    Y2 = dy2,
                    Stroke = Brushes.OrangeRed,
                    StrokeThickness = 1.5,
                });
            }


            var textTime = new TextBlock()
            {
                Text = Properties.Resources.Time,
                Foreground = Brushes.WhiteSmoke
            };
            Canvas.SetTop(textTime, this.settingWindow.canvasWaveformManual.Height / 2 + 2);
            Canvas.SetLeft(textTime, this.settingWindow.canvasWaveformManual.Width - 35);
            this.settingWindow.canvasWaveformManual.Children.Add(textTime);

            var textVolume = new TextBlock()
            {
                Text = Properties.Resources.Volume,
                Foreground = Brushes.WhiteSmoke
            };
            Canvas.SetTop(textVolume, 5);
            Canvas.SetLeft(textVolume, 5.5);
            this.settingWindow.canvasWaveformManual.Children.Add(textVolume);
        }

        private void UpdateViewDecaySetting()
        {
            // Slider i takes DecayRatios[i], then the manual preview is redrawn so it reflects the
            // new values.
            for (int i = 0; i < this.settingWindow.DecaySliders.Length; i++)
            {
                this.settingWindow.DecaySliders[i].Value = Model.ToneSetting.DecayRatios[i];
            }
            UpdateViewWaveformManual();
        }

        /// <summary>
        /// Only sets the two Manual display sliders; it does not redraw the preview.
        /// </summary>
        private void UpdateViewWaveformSettingManual()
        {
            this.settingWindow.sliderDisplayStartPositionManual.Value = Model.ToneSetting.DisplayStartPositionManual;
            this.settingWindow.sliderDisplayRangeManual.Value = Model.ToneSetting.DisplayRangeManual;
        }
        #endregion



        /// <summary>
        /// Runs the given actions in the order passed.
        /// </summary>
        private void UpdateViews(params Action[] updateActions)
        {
            try
            {
                //update時もmodelが更新されて共通関数に入ってくるので、
                //uninstall/installを挟んで無限ループを防ぐ
                this.UninstallEvents();

                foreach (var a in updateActions)
                {
                    a();
                }
            }
            finally
            {
                // Runs in finally, so handlers are reattached even when an action throws; the
                // exception still propagates to the caller.
                this.InstallEvents();
            }
        }

        internal void ShowSystemMessage(string message)
        {
            // Invoke runs the update on the UI thread, so worker threads can call this; it blocks
            // until the update is done. The timestamp uses the current culture's format.
            Dispatcher.Invoke(new Action(() =>
            {
                this.textTimestamp.Text = DateTime.Now.ToString();
                this.textMessage.Text = message;
            }));
        }

        /// <summary>
        /// Static and dispatched through Instance, so it can be called from any thread without a
        /// window reference. A null owner leaves the dialog unowned.
        /// </summary>
        internal static void ShowExceptionDialog(Exception e, Window owner)
        {
            Instance.Dispatcher.Invoke(new Action(() =>
            {
                // Any exception raised while showing the dialog or saving is swallowed, so
                // reporting one error cannot throw another from here.
                try
                {
                    var dialog = new ExceptionWindow(e);
                    if (owner != null)
                    {
                        dialog.Owner = owner;
                    }
                    dialog.ShowDialog();
                    // When the user asks to save and exit, they are prompted for a file. Choosing
                    // OK saves through SaveTo and ends the process with exit code -2, while
                    // cancelling returns without exiting.
                    if (dialog.SaveAndExitRequired)
                    {
                        var dialogFile = new System.Windows.Forms.SaveFileDialog()
                        {
                            Title = Properties.Resources.ChooseSaveDest,
                            Filter = Properties.Resources.SupportedFileFilters,
                        };
                        if (dialogFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            SaveTo(dialogFile.FileName);
                            Environment.Exit(-2);
                        }
                    }
                }
                catch
                {
                }
            }));
        }

        private void ExportTrainDataClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialogFile = new System.Windows.Forms.SaveFileDialog()
                {
                    Title = Properties.Resources.ChooseSaveDest,
                    Filter = Properties.Resources.CsvFilter
                };
                // Cancelling writes nothing. Choosing a file overwrites any existing one.
                if (dialogFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // One line per melody part, one melody-to-root frequency ratio per bar; a bar that
                    // lacks either note is left empty.
                    using (var writer = new StreamWriter(dialogFile.FileName))
                    {
                        foreach (var ratios in ChordGeneration.GetTrainData())
                        {
                            // NaN becomes an empty field. InvariantCulture keeps '.' as the
                            // decimal point in every locale, so commas only ever separate fields.
                            writer.WriteLine(string.Join(",", ratios.Select(r => double.IsNaN(r) ? "" : r.ToString(System.Globalization.CultureInfo.InvariantCulture))));
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure, including a write error, is shown in the exception dialog owned by
                // this window.
                ShowExceptionDialog(exception, this);
            }
        }
    }
}
