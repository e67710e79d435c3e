/*
 * Implements a tabbed wizard that walks the user through song form, time signature, bar count and
 * chord progression, then writes a new score into the main window's shared model. The window's own
 * ChordProgression model holds every choice, and UpdateView copies it into the controls while the
 * handlers are detached, so those assignments do not loop back into the model. Each song form maps
 * to a fixed order of the model's parts, and that order is repeated in UpdateView, PlayClicked and
 * the GenerateParts methods, so the copies must stay in step. Preview playback lights up the
 * current progression label by polling elapsed time. Completion turns each form into chord parts,
 * one chord per bar, and joins them end to end.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace NekoChord
{
    public partial class CompositionWizardWindow : Window
    {
        /// <summary>
        /// Set by the constructor, so it points at the most recently built wizard; PlayClicked and
        /// StopClicked report errors against it rather than this.
        /// </summary>
        public static CompositionWizardWindow Instance { get; private set; }
        /// <summary>
        /// Set to true only after CompleteClicked has written the score; the Closed handler resets
        /// it to false, so any other way of closing leaves it false.
        /// </summary>
        public bool SuccessfullyClosed;
        /// <summary>
        /// The wizard's working state, read and changed by every handler and turned into parts only
        /// by CompleteClicked.
        /// </summary>
        public ChordProgression Model = new ChordProgression();
        /// <summary>
        /// Volatile because the polling loop in PlayClicked reads it across awaits while
        /// StopClicked can clear it; it also stops a second Play click from starting another
        /// preview.
        /// </summary>
        private volatile bool playing;

        /// <summary>
        /// コンストラクター。
        /// </summary>
        public CompositionWizardWindow()
        {
            Instance = this;
            this.InitializeComponent();
            // The combos hold boxed int values rather than enum values, so the selection handlers
            // cast SelectedItem back to the enum types.
            foreach (int item in Enum.GetValues(typeof(Numerator)))
                comboNumerator.Items.Add(item);
            foreach (int item in Enum.GetValues(typeof(Denominator)))
                comboDenominator.Items.Add(item);
            foreach (int item in new[] { 4, 8, 16, 32 })
                comboLength.Items.Add(item);
            // Any close, including the one in CompleteClicked, clears the success flag, so
            // CompleteClicked must set it again after calling Close.
            Closed += (s, e) =>
            {
                SuccessfullyClosed = false;
            };
            // Popular is the starting form, matching the first choice that UpdateView selects from
            // Model.Format.
            Model.SetInitialValueForPopular();
            UpdateView();
        }

        /// <summary>
        /// 画面表示を更新します。
        /// </summary>
        public void UpdateView()
        {
            // Detach the handlers first so the SelectedIndex and SelectedItem assignments below do
            // not fire FormatChanged or LengthChanged, which would reset the model or call
            // UpdateView again.
            UninstallEvents();
            try
            {
                // The format combo's item order must match the SongFormat numeric values, because
                // the enum is used directly as the index here and cast back from the index in
                // FormatChanged.
                comboFormat.SelectedIndex = (int)Model.Format;
                switch (Model.Format)
                {
                    case SongFormat.Popular:
                        textFormatDetail.Text = Properties.Resources.PopularInfo;
                        break;
                    case SongFormat.OnePart:
                        textFormatDetail.Text = Properties.Resources.OnePartInfo;
                        break;
                    case SongFormat.TwoPart:
                        textFormatDetail.Text = Properties.Resources.TwoPartInfo;
                        break;
                    case SongFormat.ThreePart:
                        textFormatDetail.Text = Properties.Resources.ThreePartInfo;
                        break;
                    case SongFormat.Rondo:
                        textFormatDetail.Text = Properties.Resources.RondoInfo;
                        break;
                    default:
                        // An unknown format throws, but the finally block still reattaches the
                        // handlers.
                        throw new InvalidOperationException();
                }
                comboNumerator.SelectedItem = (int)Model.Beat.Numerator;
                comboDenominator.SelectedItem = (int)Model.Beat.Denominator;
                // All parts share one MaxLength (FormatChanged and LengthChanged set it on every
                // part), so the first part stands for them all.
                comboLength.SelectedItem = Model.Parts.First().MaxLength;
                // The embedded editor shares the same model instance, so its edits are seen
                // directly by this window.
                progressionEditor.Model = Model;
                progressionEditor.UpdateView();
                // The panel is rebuilt from scratch, which also clears any highlight colour left
                // by playback.
                panelProgression.Children.Clear();
                // One label per primitive, in song order; for example ThreePart shows part 0, part
                // 1, then part 0 again. PlayClicked depends on this same order to map a bar to a
                // panel child index.
                switch (Model.Format)
                {
                    case SongFormat.Popular:
                        AddProgressionPrimitivesToPanel(Model.Parts[0].Primitives);
                        AddProgressionPrimitivesToPanel(Model.Parts[1].Primitives);
                        AddProgressionPrimitivesToPanel(Model.Parts[2].Primitives);
                        break;
                    case SongFormat.OnePart:
                        AddProgressionPrimitivesToPanel(Model.Parts[0].Primitives);
                        AddProgressionPrimitivesToPanel(Model.Parts[0].Primitives);
                        break;
                    case SongFormat.TwoPart:
                        AddProgressionPrimitivesToPanel(Model.Parts[0].Primitives);
                        AddProgressionPrimitivesToPanel(Model.Parts[1].Primitives);
                        break;
                    case SongFormat.ThreePart:
                        AddProgressionPrimitivesToPanel(Model.Parts[0].Primitives);
                        AddProgressionPrimitivesToPanel(Model.Parts[1].Primitives);
                        AddProgressionPrimitivesToPanel(Model.Parts[0].Primitives);
                        break;
                    case SongFormat.Rondo:
                        AddProgressionPrimitivesToPanel(Model.Parts[0].Primitives);
                        AddProgressionPrimitivesToPanel(Model.Parts[1].Primitives);
                        AddProgressionPrimitivesToPanel(Model.Parts[0].Primitives);
                        AddProgressionPrimitivesToPanel(Model.Parts[2].Primitives);
                        AddProgressionPrimitivesToPanel(Model.Parts[0].Primitives);
                        break;
                    default:
                        throw new InvalidOperationException();
                }
            }
            finally
            {
                // Reattached in finally so the wizard stays responsive even when the format switch
                // above throws.
                InstallEvents();
            }
        }

        /// <summary>
        /// プログレッション要素をパネルに追加します。
        /// </summary>
        private void AddProgressionPrimitivesToPanel(IList<ProgressionPrimitive> primitives)
        {
            // Each primitive becomes one centred TextBlock with its name on the first line and its
            // description on the second; PlayClicked casts every panel child to TextBlock.
            foreach (ProgressionPrimitive primitive in primitives)
                panelProgression.Children.Add(new TextBlock() { Text = primitive.Name + "\r\n" + primitive.Description, Margin = new Thickness(5, 5, 0, 0), TextAlignment = TextAlignment.Center });
        }

        /// <summary>
        /// イベントを有効にします。
        /// </summary>
        private void InstallEvents()
        {
            // Must stay paired with UninstallEvents: adding a handler twice would make it fire
            // twice per change, while removing one that was never added does nothing.
            comboFormat.SelectionChanged += FormatChanged;
            buttonFormatNext.Click += FormatNextClicked;
            comboNumerator.SelectionChanged += NumeratorChanged;
            comboDenominator.SelectionChanged += DenominatorChanged;
            buttonBeatPrevious.Click += BeatPreviousClicked;
            buttonBeatNext.Click += BeatNextClicked;
            comboLength.SelectionChanged += LengthChanged;
            buttonLengthPrevious.Click += LengthPreviousClicked;
            buttonLengthNext.Click += LengthNextClicked;
            buttonProgressionPrevious.Click += ProgressionPreviousClicked;
            buttonProgressionNext.Click += ProgressionNextClicked;
            buttonPlay.Click += PlayClicked;
            buttonStop.Click += StopClicked;
            buttonConfirmationPrevious.Click += ConfirmationPreviousClicked;
            buttonComplete.Click += CompleteClicked;
        }

        /// <summary>
        /// イベントを無効にします。
        /// </summary>
        private void UninstallEvents()
        {
            // Lists exactly the same handlers as InstallEvents, so a detach followed by an attach
            // leaves each handler attached once.
            comboFormat.SelectionChanged -= FormatChanged;
            buttonFormatNext.Click -= FormatNextClicked;
            comboNumerator.SelectionChanged -= NumeratorChanged;
            comboDenominator.SelectionChanged -= DenominatorChanged;
            buttonBeatPrevious.Click -= BeatPreviousClicked;
            buttonBeatNext.Click -= BeatNextClicked;
            comboLength.SelectionChanged -= LengthChanged;
            buttonLengthPrevious.Click -= LengthPreviousClicked;
            buttonLengthNext.Click -= LengthNextClicked;
            buttonProgressionPrevious.Click -= ProgressionPreviousClicked;
            buttonProgressionNext.Click -= ProgressionNextClicked;
            buttonPlay.Click -= PlayClicked;
            buttonStop.Click -= StopClicked;
            buttonConfirmationPrevious.Click -= ConfirmationPreviousClicked;
            buttonComplete.Click -= CompleteClicked;
        }

        /// <summary>
        /// 形式が変更されたときの処理です。
        /// </summary>
        private void FormatChanged(object sender, EventArgs e)
        {
            try
            {
                // The combo index is cast straight to SongFormat, relying on the item order
                // matching the enum.
                Model.Format = (SongFormat)comboFormat.SelectedIndex;
                // The beat is cloned before the SetInitialValueFor call below so the user's time
                // signature survives the reset that follows.
                var previousBeat = Model.Beat.Clone();
                // Read before the reset for the same reason; it is then applied to every part,
                // because the new form may have a different number of parts.
                var previousLength = Model.Parts.First().MaxLength;
                switch (Model.Format)
                {
                    case SongFormat.Popular:
                        Model.SetInitialValueForPopular();
                        break;
                    case SongFormat.OnePart:
                        Model.SetInitialValueForOnePart();
                        break;
                    case SongFormat.TwoPart:
                        Model.SetInitialValueForTwoPart();
                        break;
                    case SongFormat.ThreePart:
                        Model.SetInitialValueForThreePart();
                        break;
                    case SongFormat.Rondo:
                        Model.SetInitialValueForRondo();
                        break;
                    default:
                        throw new InvalidOperationException();
                }
                Model.Beat = previousBeat;
                foreach (var part in Model.Parts)
                    part.MaxLength = previousLength;
                // Redraws the controls and the progression panel for the new form's part layout.
                UpdateView();
            }
            catch (Exception ex)
            {
                // Errors are shown in a dialog instead of propagating out of the event handler.
                MainWindow.ShowExceptionDialog(ex, this);
            }
        }

        /// <summary>
        /// 「次へ」ボタンがクリックされたときの処理です。
        /// </summary>
        private void FormatNextClicked(object sender, EventArgs e)
        {
            try
            {
                // The tabs go Format, Beat, Length, Progression, Confirmation; each Next and
                // Previous button moves one step along this order.
                tabs.SelectedItem = tabBeat;
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, this);
            }
        }

        /// <summary>
        /// 分子が変更されたときの処理です。
        /// </summary>
        private void NumeratorChanged(object sender, EventArgs e)
        {
            try
            {
                // Unboxes the int item added by the constructor into Numerator, which works
                // because the enum's underlying type matches the boxed int.
                Model.Beat.Numerator = (Numerator)comboNumerator.SelectedItem;
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, this);
            }
        }

        /// <summary>
        /// 分母が変更されたときの処理です。
        /// </summary>
        private void DenominatorChanged(object sender, EventArgs e)
        {
            try
            {
                // Same unboxing as in NumeratorChanged, this time into Denominator.
                Model.Beat.Denominator = (Denominator)comboDenominator.SelectedItem;
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, this);
            }
        }

        /// <summary>
        /// 「戻る」ボタンがクリックされたときの処理です。
        /// </summary>
        private void BeatPreviousClicked(object sender, EventArgs e)
        {
            try
            {
                tabs.SelectedItem = tabFormat;
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, this);
            }
        }

        /// <summary>
        /// 「次へ」ボタンがクリックされたときの処理です。
        /// </summary>
        private void BeatNextClicked(object sender, EventArgs e)
        {
            try
            {
                tabs.SelectedItem = tabLength;
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, this);
            }
        }

        /// <summary>
        /// 曲の最大の小節数が変更されたときの処理です。
        /// </summary>
        private void LengthChanged(object sender, EventArgs e)
        {
            try
            {
                // Every part gets the same bar count, keeping the rule that UpdateView reads from
                // the first part.
                foreach (var part in Model.Parts)
                    part.MaxLength = (int)comboLength.SelectedItem;
                // Refreshes the controls and the embedded editor so they pick up the new bar
                // count.
                UpdateView();
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, this);
            }
        }

        /// <summary>
        /// 「戻る」ボタンがクリックされたときの処理です。
        /// </summary>
        private void LengthPreviousClicked(object sender, EventArgs e)
        {
            try
            {
                tabs.SelectedItem = tabBeat;
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, this);
            }
        }

        /// <summary>
        /// 「次へ」ボタンがクリックされたときの処理です。
        /// </summary>
        private void LengthNextClicked(object sender, EventArgs e)
        {
            try
            {
                tabs.SelectedItem = tabProgression;
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, this);
            }
        }

        /// <summary>
        /// 「戻る」ボタンがクリックされたときの処理です。
        /// </summary>
        private void ProgressionPreviousClicked(object sender, EventArgs e)
        {
            try
            {
                tabs.SelectedItem = tabLength;
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, this);
            }
        }

        /// <summary>
        /// 「次へ」ボタンがクリックされたときの処理です。
        /// </summary>
        private void ProgressionNextClicked(object sender, EventArgs e)
        {
            try
            {
                tabs.SelectedItem = tabConfirmation;
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, this);
            }
        }

        /// <summary>
        /// 「再生」ボタンがクリックされたときの処理です。
        /// </summary>
        private async void PlayClicked(object sender, EventArgs e)
        {
            try
            {
                // A click during playback is ignored; the flag is cleared on normal finish, on
                // Stop, and in the catch block.
                if (playing)
                    return;
                playing = true;
                // The chords are flattened in the same part order that UpdateView uses for the
                // panel labels.
                var sequence = new List<ProgressionChord>();
                switch (Model.Format)
                {
                    case SongFormat.Popular:
                        AddRange(Model.Parts[0].Primitives, sequence);
                        AddRange(Model.Parts[1].Primitives, sequence);
                        AddRange(Model.Parts[2].Primitives, sequence);
                        break;
                    case SongFormat.OnePart:
                        AddRange(Model.Parts[0].Primitives, sequence);
                        AddRange(Model.Parts[0].Primitives, sequence);
                        break;
                    case SongFormat.TwoPart:
                        AddRange(Model.Parts[0].Primitives, sequence);
                        AddRange(Model.Parts[1].Primitives, sequence);
                        break;
                    case SongFormat.ThreePart:
                        AddRange(Model.Parts[0].Primitives, sequence);
                        AddRange(Model.Parts[1].Primitives, sequence);
                        AddRange(Model.Parts[0].Primitives, sequence);
                        break;
                    case SongFormat.Rondo:
                        AddRange(Model.Parts[0].Primitives, sequence);
                        AddRange(Model.Parts[1].Primitives, sequence);
                        AddRange(Model.Parts[0].Primitives, sequence);
                        AddRange(Model.Parts[2].Primitives, sequence);
                        AddRange(Model.Parts[0].Primitives, sequence);
                        break;
                    default:
                        throw new InvalidOperationException();
                }
                // With tempo 255, baseSecond is 120 / 255 ≈ 0.4706 s, and one tick is that value
                // divided by 192.
                const int tempo = 255;
                var baseSecond = 120.0 / tempo;
                var tickSecond = 1.0 / 192 * baseSecond;
                // Timing uses a fixed 4/4 bar, matching Play, which also lays out every chord over
                // a 4/4 bar whatever beat the user chose.
                var barSizeInTick = new Beat() { Numerator = Numerator._4, Denominator = Denominator._4 }.ToBarSizeInTick();
                var secondOfBar = tickSecond * barSizeInTick; //小節ごとの周期
                // Each chord fills one bar, so the preview length is the chord count times the bar
                // length; for example 8 chords give 8 × secondOfBar.
                var totalPlaySecond = sequence.Count * secondOfBar; //なる時間
                await Play(sequence, tempo);
                // The clock starts once the sound has started, so time spent preparing the sound
                // source does not count against the bar clock.
                var startedTime = DateTime.Now;
                // Polls until the computed length has passed or StopClicked clears the flag.
                while (startedTime.AddSeconds(totalPlaySecond) >= DateTime.Now && playing) //曲の長さになるまではTask.Delayし続ける
                {
                    // Elapsed seconds divided by the bar length, rounded down, gives the index of
                    // the chord now sounding; for example 2.5 bars in gives nowBar = 2.
                    var nowBar = (int)Math.Floor((DateTime.Now - startedTime).TotalSeconds / secondOfBar);
                    // Rebuilt on each pass in the same form order as the panel, so index i here
                    // matches panel child i.
                    var progressions = new List<ProgressionPrimitive>();
                    switch (Model.Format)
                    {
                        case SongFormat.Popular:
                            progressions.AddRange(Model.Parts[0].Primitives);
                            progressions.AddRange(Model.Parts[1].Primitives);
                            progressions.AddRange(Model.Parts[2].Primitives);
                            break;
                        case SongFormat.OnePart:
                            progressions.AddRange(Model.Parts[0].Primitives);
                            progressions.AddRange(Model.Parts[0].Primitives);
                            break;
                        case SongFormat.TwoPart:
                            progressions.AddRange(Model.Parts[0].Primitives);
                            progressions.AddRange(Model.Parts[1].Primitives);
                            break;
                        case SongFormat.ThreePart:
                            progressions.AddRange(Model.Parts[0].Primitives);
                            progressions.AddRange(Model.Parts[1].Primitives);
                            progressions.AddRange(Model.Parts[0].Primitives);
                            break;
                        case SongFormat.Rondo:
                            progressions.AddRange(Model.Parts[0].Primitives);
                            progressions.AddRange(Model.Parts[1].Primitives);
                            progressions.AddRange(Model.Parts[0].Primitives);
                            progressions.AddRange(Model.Parts[2].Primitives);
                            progressions.AddRange(Model.Parts[0].Primitives);
                            break;
                        default:
                            throw new InvalidOperationException();
                    }
                    // Running chord counts find the primitive containing nowBar; for example with
                    // primitives of 2 and 4 chords, nowBar 3 passes the first (count 2) and stops
                    // at the second (count 6), lighting label 1.
                    int count = 0;
                    for (int i = 0; i < progressions.Count; i++)
                    {
                        count += progressions[i].Chords.Count;
                        if (nowBar < count)
                        {
                            // Every label is reset to black before the current one is coloured, so
                            // only one is highlighted at a time.
                            foreach (var child in panelProgression.Children)
                                ((TextBlock)child).Foreground = Brushes.Black;
                            ((panelProgression.Children[i] as TextBlock)).Foreground = Brushes.DarkOrange; //nowBarに対応するワードをマーキング
                            break;
                        }
                    }
                    // Waits 100 ms between checks; awaiting keeps the UI thread free so the Stop
                    // button can still be clicked.
                    await Task.Delay(100);
                }
                playing = false;
                // Rebuilds the panel, which removes the last highlight.
                UpdateView();
            }
            catch (Exception ex)
            {
                playing = false;
                // Clears the flag first so a later Play click is not blocked by a failed preview.
                MainWindow.ShowExceptionDialog(ex, Instance);
            }
        }

        /// <summary>
        /// プログレッション要素の配列を和音の配列に展開して配列に加えます。
        /// </summary>
        private static void AddRange(IList<ProgressionPrimitive> primitives, IList<ProgressionChord> chords)
        {
            // Flattens each primitive into its chords, in order, appending to the caller's list.
            foreach (var primitive in primitives)
                foreach (var chord in primitive.Chords)
                    chords.Add(chord);
        }

        /// <summary>
        /// 和音リストを実行します。
        /// </summary>
        internal static async Task Play(IList<ProgressionChord> chords, int tempo)
        {
            // The widest chord decides how many voice parts are needed; a chord with no keys adds
            // nothing.
            int maxKeyLength = 0;
            foreach (var chord in chords)
                maxKeyLength = Math.Max(maxKeyLength, chord.Keys.Count);
            // With no keys in any chord there is nothing to sound, so no score is built.
            if (maxKeyLength == 0)
                return;
            // One part per voice, all using the main window's default instrument.
            var parts = new List<Part>();
            for (int i = 0; i < maxKeyLength; i++)
                parts.Add(new Part() { Instrument = MainWindow.Model.ToneSetting.DefaultInstrument });
            foreach (var chord in chords)
            {
                var notes = new List<Note>();
                // The chord's keys go to voice parts in order; key j goes to part j.
                foreach (var key in chord.Keys)
                    notes.Add(new Note(key, MainWindow.Model.Editor.DefaultVolume, false));
                // Every tick of one 4/4 bar gets the chord's notes; voices the chord has fewer
                // keys for get null, so all parts stay the same length.
                for (int i = 0; i < new Beat() { Numerator = Numerator._4, Denominator = Denominator._4 }.ToBarSizeInTick(); i++)
                {
                    for (int j = 0; j < parts.Count; j++)
                        parts[j].Notes.Add(j < notes.Count ? notes[j] : null);
                }
            }
            var score = new Score();
            score.SetInitialValue();
            // The score's initial values are set first so that tempo slot 0 exists before it is
            // overwritten.
            score.Tempos[0] = tempo;
            score.Parts = parts;
            // Builds the sound source from the main model's tone settings, then plays it.
            await Sound.Play(await Sound.PrepareScoreSoundSource(score, MainWindow.Model.ToneSetting.OvertoneRatios, MainWindow.Model.ToneSetting.DecayRatios), true);
        }

        /// <summary>
        /// 「停止」ボタンがクリックされたときの処理です。
        /// </summary>
        private void StopClicked(object sender, EventArgs e)
        {
            try
            {
                // Stops the sound, then clears the flag so the polling loop in PlayClicked ends on
                // its next check.
                Sound.Stop();
                playing = false;
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, Instance);
            }
        }

        /// <summary>
        /// 「戻る」ボタンがクリックされたときの処理です。
        /// </summary>
        private void ConfirmationPreviousClicked(object sender, EventArgs e)
        {
            try
            {
                tabs.SelectedItem = tabProgression;
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, this);
            }
        }

        /// <summary>
        /// 「完了」ボタンがクリックされたときの処理です。
        /// </summary>
        private void CompleteClicked(object sender, EventArgs e)
        {
            try
            {
                // The chord count is compared with MaxLength because one chord makes one bar. Every
                // part is counted, so sum covers them all.
                int sum = 0;
                // Set when any part's chord count differs from its MaxLength, which leads to the
                // confirmation question below.
                bool Length_differ = false;
                foreach (var part in Model.Parts)
                {
                    int sub_sum = 0;
                    foreach (var p in part.Primitives)
                    {
                        sub_sum += p.Chords.Count;
                        sum += p.Chords.Count;
                    }
                    if (sub_sum != part.MaxLength)
                    {
                        Length_differ = true;
                    }
                }
                // An empty progression closes nothing and shows no message; the wizard simply
                // stays open.
                if (sum == 0)
                    return;
                // When the lengths differ, generation goes ahead only if the user answers Yes.
                if (Length_differ && MessageBox.Show(this, Properties.Resources.ForceGenerateQuestion, Properties.Resources.Question, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return;
                // The editor is reset, but the user's default volume and note type are kept by
                // saving them before the reset and restoring them after.
                var previousVolume = MainWindow.Model.Editor.DefaultVolume;
                var previousNoteType = MainWindow.Model.Editor.NoteType;
                MainWindow.Model.Editor.SetInitialValue();
                MainWindow.Model.Editor.DefaultVolume = previousVolume;
                MainWindow.Model.Editor.NoteType = previousNoteType;
                // The new score has the wizard's beat and tempo 120 at position 0, then a melody
                // part, which comes before the chord parts added below.
                MainWindow.Model.Editor.Score = new Score();
                MainWindow.Model.Editor.Score.Beats.Add(0, Model.Beat);
                MainWindow.Model.Editor.Score.Tempos.Add(0, 120);
                MainWindow.Model.Editor.Score.Parts.Add(new Part() { Color = PartColor.Generate(), IgnoreVerification = false, Instrument = MainWindow.Model.ToneSetting.DefaultInstrument, Mute = false, Name = Properties.Resources.Melody,Type = PartType.Melody });
                // Each generator appends the chord parts for its form's section order after the
                // melody part.
                switch (Model.Format)
                {
                    case SongFormat.Popular:
                        GeneratePartsForPolular();
                        break;
                    case SongFormat.OnePart:
                        GeneratePartsForOnePart();
                        break;
                    case SongFormat.TwoPart:
                        GeneratePartsForTwoPart();
                        break;
                    case SongFormat.ThreePart:
                        GeneratePartsForThreePart();
                        break;
                    case SongFormat.Rondo:
                        GeneratePartsForRondo();
                        break;
                    default:
                        throw new InvalidOperationException();
                }
                // Pads the parts so they all reach the length of the longest one.
                ModelUtil.CeilingPartsLengthToLongest(MainWindow.Model);
                // Close comes first because the Closed handler sets SuccessfullyClosed to false;
                // setting it afterwards leaves it true.
                Close();
                SuccessfullyClosed = true;
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, this);
            }
        }

        /// <summary>
        /// ポピュラー形式の楽曲を生成します。
        /// </summary>
        private void GeneratePartsForPolular()
        {
            // Each section becomes its own set of voice parts, which Concat then joins end to end.
            var part1 = GenerateParts(Model.Parts[0].Primitives, Model.Beat);
            var part2 = GenerateParts(Model.Parts[1].Primitives, Model.Beat);
            var part3 = GenerateParts(Model.Parts[2].Primitives, Model.Beat);
            // Popular plays parts 0, 1 and 2 once each, in that order.
            var result = Concat(Concat(part1, part2), part3);
            // Sets the chord-part attributes once, on the joined result, before it is added to the
            // score.
            InitParts(result);
            foreach (var item in result)
                MainWindow.Model.Editor.Score.Parts.Add(item);
        }

        /// <summary>
        /// 小型１部形式の楽曲を生成します。
        /// </summary>
        private void GeneratePartsForOnePart()
        {
            // The one-part form plays part 0 twice; generating it twice gives two independent part
            // lists to join.
            var part1 = GenerateParts(Model.Parts[0].Primitives, Model.Beat);
            var part2 = GenerateParts(Model.Parts[0].Primitives, Model.Beat);
            var result = Concat(part1, part2);
            InitParts(result);
            foreach (var item in result)
                MainWindow.Model.Editor.Score.Parts.Add(item);
        }

        /// <summary>
        /// 小型２部形式の楽曲を生成します。
        /// </summary>
        private void GeneratePartsForTwoPart()
        {
            // The two-part form plays part 0 then part 1.
            var part1 = GenerateParts(Model.Parts[0].Primitives, Model.Beat);
            var part2 = GenerateParts(Model.Parts[1].Primitives, Model.Beat);
            var result = Concat(part1, part2);
            InitParts(result);
            foreach (var item in result)
                MainWindow.Model.Editor.Score.Parts.Add(item);
        }

        /// <summary>
        /// 小型３部形式の楽曲を生成します。
        /// </summary>
        private void GeneratePartsForThreePart()
        {
            var part1 = GenerateParts(Model.Parts[0].Primitives, Model.Beat);
            var part2 = GenerateParts(Model.Parts[1].Primitives, Model.Beat);
            // The three-part form returns to part 0 after part 1.
            var part3 = GenerateParts(Model.Parts[0].Primitives, Model.Beat);
            var result = Concat(Concat(part1, part2), part3);
            InitParts(result);
            foreach (var item in result)
                MainWindow.Model.Editor.Score.Parts.Add(item);
        }

        /// <summary>
        /// 小型ロンド形式の楽曲を生成します。
        /// </summary>
        private void GeneratePartsForRondo()
        {
            var part1 = GenerateParts(Model.Parts[0].Primitives, Model.Beat);
            var part2 = GenerateParts(Model.Parts[1].Primitives, Model.Beat);
            var part3 = GenerateParts(Model.Parts[0].Primitives, Model.Beat);
            var part4 = GenerateParts(Model.Parts[2].Primitives, Model.Beat);
            var part5 = GenerateParts(Model.Parts[0].Primitives, Model.Beat);
            // Rondo order is 0, 1, 0, 2, 0, joined left to right.
            var result = Concat(Concat(Concat(Concat(part1, part2), part3), part4), part5);
            InitParts(result);
            foreach (var item in result)
                MainWindow.Model.Editor.Score.Parts.Add(item);
        }

        /// <summary>
        /// プログレッション要素の配列から拍子に従ってパートの配列を生成します。
        /// </summary>
        private static IList<Part> GenerateParts(IList<ProgressionPrimitive> progression, Beat beat)
        {
            // The widest chord in this section sets the voice count, so different sections can
            // have different numbers of parts.
            int maxKeyLength = 0;
            foreach (var primitive in progression)
                foreach (var c in primitive.Chords)
                    maxKeyLength = Math.Max(c.Keys.Count, maxKeyLength);
            // With no chords, the result is an empty list, and Concat skips it.
            var parts = new List<Part>();
            for (int i = 0; i < maxKeyLength; i++)
                parts.Add(new Part());
            foreach (var primitive in progression)
            {
                foreach (var c in primitive.Chords)
                {
                    var notes = new List<Note>();
                    for (int k = 0; k < c.Keys.Count; k++)
                        notes.Add(new Note(c.Keys[k], MainWindow.Model.Editor.DefaultVolume, false));
                    // Bar length comes from the wizard's beat here, unlike Play, which always uses
                    // 4/4.
                    for (int i = 0; i < beat.ToBarSizeInTick(); i++)
                    {
                        // A null is added to every part for each tick, then the last slot is
                        // overwritten for voices the chord has keys for, so all parts grow in step
                        // and unused voices stay null.
                        for (int j = 0; j < parts.Count; j++)
                            parts[j].Notes.Add(null); //バーサイズ分nullを追加
                        for (int j = 0; j < notes.Count; j++)
                            parts[j].Notes[parts[j].Notes.Count - 1] = notes[j];
                    }
                }
            }
            // All returned parts have the same length, namely the chord count times ticks per bar,
            // which Concat relies on.
            return parts;
        }

        /// <summary>
        /// 2つのパート配列を連結したものを返します。
        /// </summary>
        private static IList<Part> Concat(IList<Part> left, IList<Part> right)
        {
            // The result has as many parts as the wider input; for example 2 voices joined with 3
            // voices gives 3.
            var result = new List<Part>();
            for (int i = 0; i < Math.Max(left.Count, right.Count); i++)
                result.Add(new Part());
            // The left notes go in first; a voice the left side lacks is padded with nulls to the
            // length of the left side's first part.
            if (left.Count > 0)
            {
                for (int i = 0; i < result.Count; i++)
                {
                    if (i < left.Count)
                    {
                        for (int j = 0; j < left[i].Notes.Count; j++)
                            result[i].Notes.Add(left[i].Notes[j]);
                    }
                    else
                    {
                        // Uses left.First() as the length for every padded voice, which holds only
                        // because GenerateParts makes parts of equal length.
                        for (int j = 0; j < left.First().Notes.Count; j++)
                            result[i].Notes.Add(null);
                    }
                }
            }
            // The right notes are then appended, so in the example of 2 voices over 10 ticks
            // joined with 3 voices over 20 ticks, each result part has 30 entries and the third
            // starts with 10 nulls.
            if (right.Count > 0)
            {
                for (int i = 0; i < result.Count; i++)
                {
                    if (i < right.Count)
                    {
                        for (int j = 0; j < right[i].Notes.Count; j++)
                            result[i].Notes.Add(right[i].Notes[j]);
                    }
                    else
                    {
                        // Same padding rule for the right side, based on the length of the right
                        // side's first part.
                        for (int j = 0; j < right.First().Notes.Count; j++)
                            result[i].Notes.Add(null);
                    }
                }
            }
            // Returns new Part objects, but the Note objects are shared with the inputs rather
            // than copied here.
            return result;
        }

        /// <summary>
        /// 新規に生成した複数のパートを初期化します。
        /// </summary>
        private static void InitParts(IList<Part> target)
        {
            // Gives every generated part the chord type, the resource name for chords, a new
            // colour, the default instrument, and sets it unmuted and checked.
            foreach (var part in target)
            {
                part.IgnoreVerification = false;
                part.Color = PartColor.Generate();
                part.Instrument = MainWindow.Model.ToneSetting.DefaultInstrument;
                part.Mute = false;
                part.Name = Properties.Resources.Chord;
                part.Type = PartType.Chord;
            }
        }
    }
}
