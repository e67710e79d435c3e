/*
 * Holds the static Model and Instance that every window uses, and loads the settings behind a
 * splash window at start and saves them on close. It also attaches the handlers of the main
 * window, the settings window and the score editor, and runs the analysis after each change. A
 * control event reaches a handler that copies the control values into Model, writes the matching
 * settings file at once, and then calls Analyze or redraws views through UpdateViews. Analyze
 * works on a clone of Model and, stage by stage, writes results back and redraws only what
 * changed, dropping out once a newer call cancels its token. fileName and savedScore drive saving
 * and difference marks, and a 50 ms timer follows playback.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace NekoChord
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Fields
        /// <summary>
        /// The model of the whole program; every window and the logic read it from here.
        /// </summary>
        internal static AppModel Model;

        /// <summary>
        /// Set first in the constructor; used as the owner of exception dialogs raised from other
        /// windows and from App.
        /// </summary>
        internal static MainWindow Instance;

        /// <summary>
        /// Created once and shown again by SettingsClicked; WindowClosing closes it for good,
        /// setting ForceClose first.
        /// </summary>
        private SettingWindow settingWindow;

        /// <summary>
        /// The sample count the waveform lines were built for.
        /// </summary>
        private int waveformLength;

        /// <summary>
        /// The file last opened or saved; null for a new score.
        /// </summary>
        private string fileName;

        /// <summary>
        /// The score as last opened, saved or made new, which the difference marks compare with.
        /// </summary>
        private Score savedScore;

        /// <summary>
        /// Cancels the analysis of the previous edit when a new one starts.
        /// </summary>
        private CancellationTokenSource analysisToken = new CancellationTokenSource();

        /// <summary>
        /// Runs on the UI thread; PlayClicked starts it, StopClicked stops it, and PlayTimerTicked
        /// stops it after playback ends.
        /// </summary>
        private readonly DispatcherTimer playTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };

        /// <summary>
        /// Set once playback has really started, so the timer stops when it ends.
        /// </summary>
        private bool playStarted;

        /// <summary>
        /// The score editor's key bindings while a part name is edited.
        /// </summary>
        private readonly List<InputBinding> shortcuts = new List<InputBinding>();
        #endregion

        public MainWindow()
        {
            // The score editor reads Instance and Model while InitializeComponent builds it.
            Instance = this;
            // Model must exist before the splash runs LoadSettings, which fills it.
            Model = new AppModel();
            Model.SetInitialValue();
            InitializeComponent();
            // Built before LoadSettings runs, so its controls exist when InstallEvents first hooks
            // them.
            this.settingWindow = new SettingWindow();

            // Settings, tuning, DLS instruments and the play thread load behind the splash window.
            var splash = new SplashWindow(LoadSettings);
            // ShowDialog blocks until loading ends; a load failure is shown, but the main window
            // still opens.
            splash.ShowDialog();
            if (splash.ErrorSource != null)
            {
                // No owner is passed, since this window has not been shown yet.
                ShowExceptionDialog(splash.ErrorSource, null);
            }

            // The first baseline for difference marks is the score present at start.
            this.savedScore = Model.Editor.Score.Clone();
            // All four starting events go to EditorEditStarted, which refuses them during
            // playback.
            this.editor.SettingChangeStarted += EditorEditStarted;
            this.editor.EditStarted += EditorEditStarted;
            this.editor.SettingChanging += EditorEditStarted;
            this.editor.Editing += EditorEditStarted;
            // Only completed changes run the analysis; the events raised while changing do not.
            this.editor.SettingChangeCompleted += (s, e) => Analyze();
            this.editor.EditCompleted += (s, e) => Analyze();
            this.editor.ErrorCaused += (s, e) => ShowSystemMessage(e.Message);
            this.playTimer.Tick += PlayTimerTicked;
            Closing += WindowClosing;

            // Fills the instrument list from the DLS files loaded behind the splash.
            this.UpdateViewInstruments();
            this.UpdateViews(this.UpdateViewAll);
            // The first analysis runs before the window is shown, so suggestions and marks are
            // there from the start.
            Analyze();
        }

        #region Start and close
        /// <summary>
        /// Runs on the splash window's worker: nothing here touches a control.
        /// </summary>
        private static void LoadSettings()
        {
            // File and model names differ, e.g. FixToneLength fills FixInvalidLengthNotes;
            // SaveBasicSetting holds the reverse mapping, and both must change together.
            var basic = BasicSettingFile.Load();
            Model.BasicSetting.DlsFolder = basic.DlsFolder;
            Model.BasicSetting.FixInvalidLengthNotes = basic.FixToneLength;
            Model.BasicSetting.AdjustToHarmonic = basic.AdjustGeneratedChord;
            Model.BasicSetting.AvoidConsecutiveHidden = basic.AvoidConsecutiveHidden;
            Model.BasicSetting.AllowOcturveJump = basic.AllowOcturveJumpGenerate;
            Model.BasicSetting.FavoritePreferentially = basic.FavoritePreferentially;

            // The file holds as many decay ratios as there are sliders, the model default one less.
            var tone = ToneSettingFile.Load();
            Model.ToneSetting.DefaultInstrument = tone.DefaultInstrument;
            Model.ToneSetting.Tuning = tone.Tuning;
            Model.ToneSetting.OvertoneRatios = tone.OvertoneRatios;
            Model.ToneSetting.DecayRatios = tone.DecayRatios;

            // The chord list must be in Model before Analyze, since every chord search reads
            // Model.ChordSetting.All.
            var chord = ChordSettingFile.Load();
            Model.ChordSetting.All = chord.Chords;
            Model.ChordSetting.AddLowerAsChord = chord.AddLowerAsChord;
            Model.ProgressionSetting.All = ProgressionSettingFile.Load().Progressions;

            // Frequency.Of must be filled before the DLS files are parsed.
            Frequency.Init(Model.ToneSetting.Tuning == TuningMode.Hz442 ? 442 : 440);
            // Reloads the instruments from the DLS folder in the settings just read.
            Sound.Init(Model.BasicSetting.DlsFolder);
            // Started last, once the tuning and instruments it plays with are ready.
            PlayThread.Init();
        }

        /// <summary>
        /// Writes all four settings files at close; each settings handler also saves its own file
        /// as soon as it changes.
        /// </summary>
        private static void SaveSettingFiles()
        {
            SaveBasicSetting();
            SaveToneSetting();
            SaveChordSetting();
            SaveProgressionSetting();
        }

        /// <summary>
        /// The reverse of the mapping in LoadSettings.
        /// </summary>
        private static void SaveBasicSetting()
        {
            new BasicSettingFile
            {
                DlsFolder = Model.BasicSetting.DlsFolder,
                FixToneLength = Model.BasicSetting.FixInvalidLengthNotes,
                AdjustGeneratedChord = Model.BasicSetting.AdjustToHarmonic,
                AvoidConsecutiveHidden = Model.BasicSetting.AvoidConsecutiveHidden,
                AllowOcturveJumpGenerate = Model.BasicSetting.AllowOcturveJump,
                FavoritePreferentially = Model.BasicSetting.FavoritePreferentially,
            }.Save();
        }

        private static void SaveToneSetting()
        {
            new ToneSettingFile
            {
                DefaultInstrument = Model.ToneSetting.DefaultInstrument,
                Tuning = Model.ToneSetting.Tuning,
                OvertoneRatios = Model.ToneSetting.OvertoneRatios,
                DecayRatios = Model.ToneSetting.DecayRatios,
            }.Save();
        }

        private static void SaveChordSetting()
        {
            new ChordSettingFile { AddLowerAsChord = Model.ChordSetting.AddLowerAsChord, Chords = Model.ChordSetting.All }.Save();
        }

        private static void SaveProgressionSetting()
        {
            new ProgressionSettingFile { Progressions = Model.ProgressionSetting.All }.Save();
        }

        /// <summary>
        /// A failure is shown, but e.Cancel is never set, so the window closes anyway.
        /// </summary>
        private void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // The play thread is a foreground thread: it must end for the process to end.
                PlayThread.Dispose();
                // Stops any sound still playing.
                Sound.Stop();
                // ForceClose is set before Close; only this path sets it.
                this.settingWindow.ForceClose = true;
                this.settingWindow.Close();
                // Saved last, after playback has ended.
                SaveSettingFiles();
            }
            catch (Exception ex)
            {
                ShowExceptionDialog(ex, this);
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Every handler of the main window, the settings window and the score editor. UpdateViews
        /// detaches them while it writes the controls.
        /// </summary>
        private void InstallEvents()
        {
            // The editor's own handlers go first.
            this.editor.InstallEvents();
            this.editor.ScrollChanged += EditorScrollChanged;
            // Added after the constructor attached EditorEditStarted to the same events, so
            // EditingKeysChanged runs second and already sees e.Cancel set by a refusal.
            this.editor.EditStarted += EditingKeysChanged;
            this.editor.Editing += EditingKeysChanged;
            this.editor.EditCompleted += EditingKeysChanged;
            this.scrollKeyboard.PreviewMouseWheel += KeyboardMouseWheel;

            this.comboDisplayMode.SelectionChanged += KeyboardSettingChanged;
            this.checkFavoriteOnly.Checked += KeyboardSettingChanged;
            this.checkFavoriteOnly.Unchecked += KeyboardSettingChanged;
            // VerificationChecks builds a new array on each read, but it holds the same six boxes,
            // so UninstallEvents removes exactly what is added here.
            foreach (var check in VerificationChecks)
            {
                check.Checked += VerificationSettingChanged;
                check.Unchecked += VerificationSettingChanged;
            }
            this.comboVerificationType.SelectionChanged += VerificationSettingChanged;

            foreach (var check in BasicSettingChecks)
            {
                check.Checked += BasicSettingChanged;
                check.Unchecked += BasicSettingChanged;
            }
            this.settingWindow.buttonFolderChange.Click += FolderChangeClicked;

            // Adding, changing or deleting a chord row saves the chord settings and analyzes
            // again.
            Model.ChordSetting.Settings.RowChanged += ChordSettingChanged;
            Model.ChordSetting.Settings.RowDeleted += ChordSettingChanged;
            this.settingWindow.buttonAddChord.Click += AddChordClicked;
            this.settingWindow.buttonImportSetting.Click += ImportChordSettingClicked;
            this.settingWindow.checkSameChord.Checked += ChordSettingChanged;
            this.settingWindow.checkSameChord.Unchecked += ChordSettingChanged;

            Model.ProgressionSetting.Settings.RowChanged += ProgressionSettingChanged;
            Model.ProgressionSetting.Settings.RowDeleted += ProgressionSettingChanged;
            // Column 2 of each progression row holds that progression's own chord table, so each
            // table is hooked on its own.
            foreach (DataRow row in Model.ProgressionSetting.Settings.Rows)
            {
                ((DataTable)row[2]).RowChanged += ProgressionSettingChanged;
                ((DataTable)row[2]).RowDeleted += ProgressionSettingChanged;
            }
            this.settingWindow.gridProgressionSummary.SelectionChanged += ProgressionSelectionChanged;
            this.settingWindow.buttonAddProgression.Click += AddProgressionClicked;
            this.settingWindow.buttonImportProgression.Click += ImportProgressionClicked;

            this.settingWindow.comboInstrument.SelectionChanged += ToneSettingChanged;
            this.settingWindow.sliderDisplayStartPosition.ValueChanged += ToneSettingChanged;
            this.settingWindow.sliderDisplayRange.ValueChanged += ToneSettingChanged;
            // Only Checked is hooked: one radio is checked per change of tuning, so TuningChanged
            // runs once.
            this.settingWindow.radioTuning440.Checked += TuningChanged;
            this.settingWindow.radioTuning442.Checked += TuningChanged;
            this.settingWindow.comboToneSetMode.SelectionChanged += ToneSettingChanged;
            this.settingWindow.buttonToneAutoSet.Click += ToneAutoSetClicked;
            // Every overtone and decay slider goes to ToneSettingChanged, which reads all of them
            // back.
            foreach (var slider in this.settingWindow.OvertoneSliders.Concat(this.settingWindow.DecaySliders))
            {
                slider.ValueChanged += ToneSettingChanged;
            }
            this.settingWindow.sliderDisplayStartPositionManual.ValueChanged += ToneSettingChanged;
            this.settingWindow.sliderDisplayRangeManual.ValueChanged += ToneSettingChanged;
            this.settingWindow.buttonTonePlay.Click += TonePlayClicked;
            this.settingWindow.buttonToneExport.Click += ToneExportClicked;
        }

        /// <summary>
        /// The exact mirror of InstallEvents.
        /// </summary>
        private void UninstallEvents()
        {
            // Each line here must match an attach in InstallEvents; an unmatched handler would
            // fire while UpdateViews writes the controls.
            this.editor.UninstallEvents();
            this.editor.ScrollChanged -= EditorScrollChanged;
            this.editor.EditStarted -= EditingKeysChanged;
            this.editor.Editing -= EditingKeysChanged;
            this.editor.EditCompleted -= EditingKeysChanged;
            this.scrollKeyboard.PreviewMouseWheel -= KeyboardMouseWheel;

            this.comboDisplayMode.SelectionChanged -= KeyboardSettingChanged;
            this.checkFavoriteOnly.Checked -= KeyboardSettingChanged;
            this.checkFavoriteOnly.Unchecked -= KeyboardSettingChanged;
            foreach (var check in VerificationChecks)
            {
                check.Checked -= VerificationSettingChanged;
                check.Unchecked -= VerificationSettingChanged;
            }
            this.comboVerificationType.SelectionChanged -= VerificationSettingChanged;

            foreach (var check in BasicSettingChecks)
            {
                check.Checked -= BasicSettingChanged;
                check.Unchecked -= BasicSettingChanged;
            }
            this.settingWindow.buttonFolderChange.Click -= FolderChangeClicked;

            Model.ChordSetting.Settings.RowChanged -= ChordSettingChanged;
            Model.ChordSetting.Settings.RowDeleted -= ChordSettingChanged;
            this.settingWindow.buttonAddChord.Click -= AddChordClicked;
            this.settingWindow.buttonImportSetting.Click -= ImportChordSettingClicked;
            this.settingWindow.checkSameChord.Checked -= ChordSettingChanged;
            this.settingWindow.checkSameChord.Unchecked -= ChordSettingChanged;

            Model.ProgressionSetting.Settings.RowChanged -= ProgressionSettingChanged;
            Model.ProgressionSetting.Settings.RowDeleted -= ProgressionSettingChanged;
            foreach (DataRow row in Model.ProgressionSetting.Settings.Rows)
            {
                ((DataTable)row[2]).RowChanged -= ProgressionSettingChanged;
                ((DataTable)row[2]).RowDeleted -= ProgressionSettingChanged;
            }
            this.settingWindow.gridProgressionSummary.SelectionChanged -= ProgressionSelectionChanged;
            this.settingWindow.buttonAddProgression.Click -= AddProgressionClicked;
            this.settingWindow.buttonImportProgression.Click -= ImportProgressionClicked;

            this.settingWindow.comboInstrument.SelectionChanged -= ToneSettingChanged;
            this.settingWindow.sliderDisplayStartPosition.ValueChanged -= ToneSettingChanged;
            this.settingWindow.sliderDisplayRange.ValueChanged -= ToneSettingChanged;
            this.settingWindow.radioTuning440.Checked -= TuningChanged;
            this.settingWindow.radioTuning442.Checked -= TuningChanged;
            this.settingWindow.comboToneSetMode.SelectionChanged -= ToneSettingChanged;
            this.settingWindow.buttonToneAutoSet.Click -= ToneAutoSetClicked;
            foreach (var slider in this.settingWindow.OvertoneSliders.Concat(this.settingWindow.DecaySliders))
            {
                slider.ValueChanged -= ToneSettingChanged;
            }
            this.settingWindow.sliderDisplayStartPositionManual.ValueChanged -= ToneSettingChanged;
            this.settingWindow.sliderDisplayRangeManual.ValueChanged -= ToneSettingChanged;
            this.settingWindow.buttonTonePlay.Click -= TonePlayClicked;
            this.settingWindow.buttonToneExport.Click -= ToneExportClicked;
        }

        /// <summary>
        /// A new array on every read; InstallEvents and UninstallEvents both walk it.
        /// </summary>
        private CheckBox[] VerificationChecks => new[] { checkDissonance, checkConsecutive8th, checkConsecutive5th, checkHidden8th, checkHidden5th, checkOutOfKey };

        /// <summary>
        /// The five basic-setting boxes of the settings window, each handled by
        /// BasicSettingChanged.
        /// </summary>
        private CheckBox[] BasicSettingChecks => new[] { settingWindow.checkFixNote, settingWindow.checkAdjustChord, settingWindow.checkAvoidContinuousHidden, settingWindow.checkOcturveJump, settingWindow.checkFavoritePreferentially };

        /// <summary>
        /// Takes away the score editor's key bindings, so keys typed into a part name stay there.
        /// </summary>
        internal void UninstallShortcuts()
        {
            // Bindings are appended before the clear; a second call before InstallShortcuts finds
            // none left and adds nothing.
            this.shortcuts.AddRange(InputBindings.Cast<InputBinding>());
            InputBindings.Clear();
        }

        internal void InstallShortcuts()
        {
            // Puts back each binding taken by UninstallShortcuts, then empties the list for the
            // next round.
            foreach (var binding in this.shortcuts)
            {
                InputBindings.Add(binding);
            }
            this.shortcuts.Clear();
        }

        /// <summary>
        /// Edits and setting changes are refused while the score plays.
        /// </summary>
        private void EditorEditStarted(object sender, EditorEventArgs e)
        {
            // Used for edits and setting changes alike; setting Cancel makes the editor drop the
            // change.
            if (PlayThread.IsPlaying)
            {
                e.Cancel = true;
                ShowSystemMessage(Properties.Resources.CannotEdit);
            }
        }

        /// <summary>
        /// The editor fills EditingKeys before it raises these events and clears them before the
        /// last one; a refused edit clears them as soon as the event returns.
        /// </summary>
        private void EditingKeysChanged(object sender, EditorEventArgs e)
        {
            if (e.Cancel)
            {
                Model.Keyboard.EditingKeys.Clear();
            }
            // Redraws the keyboard on every start, step and end of an edit, so the marked keys
            // follow the drag.
            this.UpdateViews(this.UpdateViewKeyboard);
        }

        /// <summary>
        /// The keyboard stands level with the editor layer (the fifth row of the editor's grid)
        /// and follows its vertical offset.
        /// </summary>
        private void EditorScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The top margin is the summed height of the editor's first four rows, e.g. rows of
            // 20, 30, 0 and 10 give 60.
            this.scrollKeyboard.Margin = new Thickness(0, this.editor.RowDefinitions.Take(4).Sum(r => r.ActualHeight), 0, 0);
            // As tall as the editor's fifth row, so both scroll areas show the same span of keys.
            this.scrollKeyboard.Height = this.editor.RowDefinitions[4].ActualHeight;
            this.scrollKeyboard.ScrollToVerticalOffset(e.VerticalOffset);
        }

        /// <summary>
        /// The wheel over the keyboard scrolls the editor, which the keyboard then follows.
        /// </summary>
        private void KeyboardMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Handled keeps the keyboard's own ScrollViewer from scrolling too; the editor's
            // ScrollChanged then moves the keyboard.
            e.Handled = true;
            // Delta is positive for a wheel turn away from the user, so e.g. 120 moves the offset
            // up by 120.
            this.editor.ScrollToVerticalOffset(this.scrollKeyboard.VerticalOffset - e.Delta);
        }
        #endregion

        #region Update View
        /// <summary>
        /// Redraws every view of both windows; the constructor runs it once through UpdateViews.
        /// </summary>
        private void UpdateViewAll()
        {
            this.editor.UpdateView();
            this.UpdateViewKeyboard();
            this.UpdateViewSuggestions();
            this.UpdateViewChordProperty();
            this.UpdateViewVerificationSetting();
            this.UpdateViewWaveform();
            this.UpdateViewBasicSetting();
            this.UpdateViewChordSetting();
            this.UpdateViewProgressionSetting();
            this.UpdateViewToneSetting();
        }

        /// <summary>
        /// One key per editor row, highest first, padded at the bottom by the editor's horizontal
        /// scrollbar; the keys being edited are marked.
        /// </summary>
        private void UpdateViewKeyboard()
        {
            // Built on the first call only: 108 TextBlocks for keys 107 down to 0, then a Border
            // as tall as the editor's scrollbar. Later calls only recolor them.
            if (this.panelKeyboard.Children.Count == 0)
            {
                for (int key = 107; key >= 0; key--)
                {
                    this.panelKeyboard.Children.Add(new TextBlock { Height = ScoreEditor.NoteHeight, FontSize = 7, Text = ChordSelectionWindow.ToKeyNames(new[] { key }), Tag = key });
                }
                this.panelKeyboard.Children.Add(new Border { Height = this.editor.ScrollHeight });
            }
            foreach (var text in this.panelKeyboard.Children.OfType<TextBlock>())
            {
                var key = (int)text.Tag;
                var editing = Model.Keyboard.EditingKeys.Contains(key);
                // Editing wins: a key being edited is orange with black text; otherwise sharp keys
                // are black with white text and the rest white with black.
                text.Background = editing ? Brushes.DarkOrange : Pitch.IsSharp(key) ? Brushes.Black : Brushes.White;
                text.Foreground = Pitch.IsSharp(key) && !editing ? Brushes.White : Brushes.Black;
            }
        }

        private void UpdateViewSuggestions()
        {
            // The combo index is the DisplayMode value, so the combo items must keep the enum's
            // order.
            this.comboDisplayMode.SelectedIndex = (int)Model.Keyboard.DisplayMode;
            this.checkFavoriteOnly.IsChecked = Model.Keyboard.IsFavoriteOnly;
            // A favorite chord named C with keys 60, 64 and 67 shows as "* C (C4 E4 G4)" if those
            // keys are named C4, E4 and G4.
            this.listSuggestions.ItemsSource = Model.Keyboard.SuggestionResults
                .Select(s => (s.IsFavorite ? "* " : "") + s.ChordName + " (" + ChordSelectionWindow.ToKeyNames(s.ConstituentKeys) + ")")
                .ToList();
        }

        private void UpdateViewChordProperty()
        {
            this.textChordName.Text = Model.ChordProperty.Name;
            this.textChordKeys.Text = ChordSelectionWindow.ToKeyNames(Model.ChordProperty.Keys);
            this.textChordFunction.Text = Model.ChordProperty.Function.ToString();
            // One decimal place, e.g. 3.14 shows as 3.1.
            this.textLoudness.Text = Properties.Resources.Loudness + ": " + Model.ChordProperty.Loudness.ToString("0.0");
        }

        private void UpdateViewVerificationSetting()
        {
            this.checkDissonance.IsChecked = Model.VerificationSetting.CheckDissonance;
            // The combo index is the VerificationType value, so the combo items must keep the
            // enum's order.
            this.comboVerificationType.SelectedIndex = (int)Model.VerificationSetting.VerificationType;
            this.checkConsecutive8th.IsChecked = Model.VerificationSetting.CheckConsecutive8th;
            this.checkConsecutive5th.IsChecked = Model.VerificationSetting.CheckConsecutive5th;
            this.checkHidden8th.IsChecked = Model.VerificationSetting.CheckHidden8th;
            this.checkHidden5th.IsChecked = Model.VerificationSetting.CheckHidden5th;
            this.checkOutOfKey.IsChecked = Model.VerificationSetting.CheckOutOfKey;
        }

        /// <summary>
        /// The instrument lists follow the DLS files loaded last.
        /// </summary>
        private void UpdateViewInstruments()
        {
            // The internal sound source is always item 0, followed by each loaded DLS instrument
            // name.
            this.settingWindow.comboInstrument.ItemsSource = new[] { Properties.Resources.SolrivikInternalSoundSource }
                .Concat(Sound.Instruments.Select(i => i.Name)).ToList();
            // Item order must match ToneSetMode, since ToneSettingChanged casts the selected index
            // to it.
            this.settingWindow.comboToneSetMode.ItemsSource = new[] { Properties.Resources.All, Properties.Resources.KeynoteAndOvertones, Properties.Resources.DecayCurve };
        }
        #endregion

        #region Analysis
        /// <summary>
        /// After each edit or cursor move: chord suggestion, chord detection and function,
        /// loudness, and the verifications, each drawn as soon as it is ready. A newer call
        /// cancels an older one.
        /// </summary>
        private async void Analyze()
        {
            try
            {
                // Cancels the run in progress; a stage of that run checks its token and stops
                // writing results.
                this.analysisToken.Cancel();
                var token = this.analysisToken = new CancellationTokenSource();
                // The stages run on a clone, some on worker threads, so they see a fixed snapshot
                // while the user keeps editing the live Model.
                var model = Model.Clone();

                var suggestion = await ChordSuggestion.Execute(model, token);
                // Null or a cancelled token means a newer call has taken over; results reach the
                // live Model only while this call is current.
                if (suggestion == null || token.IsCancellationRequested) return;
                Model.Keyboard.SuggestionResults = suggestion.Value.Chords;
                Model.Editor.Highlights = suggestion.Value.Highlights;
                // Suggestions appear first, before the slower stages finish.
                this.UpdateViews(this.editor.UpdateViewHighlights, this.UpdateViewSuggestions, this.UpdateViewWaveform);

                // Chord name and function both read the clone's cursor, the position the analysis
                // started at.
                var chord = await Task.Run(() => ChordDetection.Execute(model, model.Editor.Cursor, token));
                var function = await Task.Run(() => ChordFunctionDetection.Execute(model, model.Editor.Cursor, 0, token));
                var loudness = await Loudness.Calculate(token);
                // If any of the three is missing, nothing of this stage is written and the later
                // stages do not run.
                if (chord == null || function == null || loudness == null || token.IsCancellationRequested) return;
                Model.ChordProperty.Name = chord.Name;
                Model.ChordProperty.Keys = chord.Keys;
                Model.ChordProperty.Function = function.Value;
                Model.ChordProperty.Loudness = loudness.Value;
                this.UpdateViews(this.UpdateViewChordProperty);

                // Both checks must finish before either result is shown, so the error marks change
                // together.
                var dissonances = await DissonanceVerification.Execute(model, token);
                var outOfKeys = await KeyVerification.Execute(model, token);
                if (dissonances == null || outOfKeys == null || token.IsCancellationRequested) return;
                Model.Editor.Dissonances = dissonances;
                Model.Editor.OutOfKeys = outOfKeys;
                this.UpdateViews(this.editor.UpdateViewErrorsOnly);

                // The loudness graph comes last, after the error marks are drawn.
                var graph = await Loudness.CalculateGraph(token);
                if (graph == null || token.IsCancellationRequested) return;
                Model.Editor.Loudness = graph;
                this.UpdateViews(this.editor.UpdateViewLoudnessOnly);
            }
            catch (Exception ex)
            {
                // A failure in any stage shows the dialog and skips the stages after it.
                ShowExceptionDialog(ex, this);
            }
        }

        /// <summary>
        /// While notes are dragged, the suggestions are for the notes that stay where they are.
        /// </summary>
        internal async Task UpdateChordSuggectionsWithoutSelectedNote()
        {
            // Shares analysisToken with Analyze, so either one cancels the other.
            this.analysisToken.Cancel();
            var token = this.analysisToken = new CancellationTokenSource();
            var model = Model.Clone();
            foreach (var part in model.Editor.Score.Parts)
            {
                for (int i = 0; i < part.Notes.Count; i++)
                {
                    // Selected notes are removed from the clone only; the live score keeps them.
                    if (part.Notes[i] != null && part.Notes[i].Selected)
                    {
                        part.Notes[i] = null;
                    }
                }
            }

            var suggestion = await ChordSuggestion.Execute(model, token);
            if (suggestion == null || token.IsCancellationRequested) return;
            Model.Keyboard.SuggestionResults = suggestion.Value.Chords;
            Model.Editor.Highlights = suggestion.Value.Highlights;
            // Only highlights and suggestions are redrawn; the other results of the last Analyze
            // stay.
            this.UpdateViews(this.editor.UpdateViewHighlights, this.UpdateViewSuggestions);
        }

        private void KeyboardSettingChanged(object sender, RoutedEventArgs e)
        {
            // Writes both keyboard controls back, then analyzes again, since the suggestions
            // depend on them.
            Model.Keyboard.DisplayMode = (DisplayMode)this.comboDisplayMode.SelectedIndex;
            Model.Keyboard.IsFavoriteOnly = this.checkFavoriteOnly.IsChecked == true;
            Analyze();
        }

        private void VerificationSettingChanged(object sender, RoutedEventArgs e)
        {
            // All verification controls are read back whichever one changed, then the analysis
            // runs again with the new checks.
            Model.VerificationSetting.CheckDissonance = this.checkDissonance.IsChecked == true;
            Model.VerificationSetting.VerificationType = (VerificationType)this.comboVerificationType.SelectedIndex;
            Model.VerificationSetting.CheckConsecutive8th = this.checkConsecutive8th.IsChecked == true;
            Model.VerificationSetting.CheckConsecutive5th = this.checkConsecutive5th.IsChecked == true;
            Model.VerificationSetting.CheckHidden8th = this.checkHidden8th.IsChecked == true;
            Model.VerificationSetting.CheckHidden5th = this.checkHidden5th.IsChecked == true;
            Model.VerificationSetting.CheckOutOfKey = this.checkOutOfKey.IsChecked == true;
            Analyze();
        }
        #endregion

        #region File menu
        private void NewClicked(object sender, RoutedEventArgs e)
        {
            // New is refused while playing, since the play thread is sounding the current score.
            if (PlayThread.IsPlaying)
            {
                ShowSystemMessage(Properties.Resources.CannotCreateWhilePlaying);
                return;
            }
            // Resets the editor state, score included, before the new baseline is taken.
            Model.Editor.SetInitialValue();
            this.fileName = null;
            // With fileName null, the next Save asks for a file name.
            this.savedScore = Model.Editor.Score.Clone();
            this.UpdateViews(this.editor.UpdateView);
            ShowSystemMessage(Properties.Resources.Newed);
            Analyze();
        }

        private void OpenClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (PlayThread.IsPlaying)
                {
                    ShowSystemMessage(Properties.Resources.CannotOpenWhilePlaying);
                    return;
                }
                // A Windows Forms dialog, whose result is DialogResult.OK on success.
                var dialog = new System.Windows.Forms.OpenFileDialog()
                {
                    Title = Properties.Resources.OpenDocument,
                    Filter = Properties.Resources.ReadableFormats,
                };
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                // Old .wdf versions are converted inside WdfFile.Load, which asks for the length.
                var score = dialog.FileName.ToLower().EndsWith(".wdf") ? WdfFile.Load(dialog.FileName).Score : MmiFile.Load(dialog.FileName).Score;
                // The editor is reset first and the opened score then replaces the empty one.
                Model.Editor.SetInitialValue();
                Model.Editor.Score = score;
                this.fileName = dialog.FileName;
                // The opened score becomes the baseline for difference marks.
                this.savedScore = score.Clone();
                this.UpdateViews(this.editor.UpdateView);
                ShowSystemMessage(Properties.Resources.FileOpened);
                Analyze();
            }
            catch (Exception exception)
            {
                ShowExceptionDialog(exception, this);
            }
        }

        private void SaveClicked(object sender, RoutedEventArgs e)
        {
            // SaveAsClicked sets fileName and calls back here, so both menu items save through one
            // path; a cancelled Save As changes nothing.
            if (this.fileName == null)
            {
                SaveAsClicked(sender, e);
                return;
            }
            try
            {
                SaveTo(this.fileName);
                // The baseline moves only after the write succeeds; a failed save keeps the old
                // one.
                this.savedScore = Model.Editor.Score.Clone();
                ShowSystemMessage(Properties.Resources.Saved);
            }
            catch (Exception exception)
            {
                ShowExceptionDialog(exception, this);
            }
        }

        private void SaveAsClicked(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.SaveFileDialog()
            {
                Title = Properties.Resources.ChooseSaveDest,
                Filter = Properties.Resources.SupportedFileFilters,
            };
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // fileName changes before the save; if the write then fails, the next Save still
                // uses this name.
                this.fileName = dialog.FileName;
                SaveClicked(sender, e);
            }
        }

        private static void SaveTo(string file)
        {
            // Same rule as opening: ".wdf" in any case writes WDF, anything else MMI.
            if (file.ToLower().EndsWith(".wdf"))
            {
                new WdfFile() { Score = Model.Editor.Score }.Save(file);
            }
            else
            {
                new MmiFile() { Score = Model.Editor.Score }.Save(file);
            }
        }

        private void ExportClicked(object sender, RoutedEventArgs e)
        {
            new AllExportWindow() { Owner = this }.ShowDialog();
        }

        private void ExitClicked(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion

        #region Edit menu
        private void CopyClicked(object sender, RoutedEventArgs e)
        {
            // The editor returns a message when it could not act and null on success; null shows
            // the done message.
            ShowSystemMessage(this.editor.Copy() ?? Properties.Resources.NoteCopied);
        }

        private void CutClicked(object sender, RoutedEventArgs e)
        {
            ShowSystemMessage(this.editor.Cut() ?? Properties.Resources.NoteCut);
        }

        private void PasteClicked(object sender, RoutedEventArgs e)
        {
            ShowSystemMessage(this.editor.Paste() ?? Properties.Resources.NotePasted);
        }

        private void DeleteClicked(object sender, RoutedEventArgs e)
        {
            ShowSystemMessage(this.editor.Remove() ?? Properties.Resources.NoteRemoved);
        }
        #endregion

        #region Play menu
        private async void PlayClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reset before playing, so the timer does not stop until it has seen playback
                // running.
                this.playStarted = false;
                await PlayThread.Play();
                // The timer starts only after PlayThread.Play returns.
                this.playTimer.Start();
            }
            catch (Exception exception)
            {
                ShowExceptionDialog(exception, this);
            }
        }

        private async void StopClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                // The timer stops first, so no tick during the stop runs Analyze.
                this.playTimer.Stop();
                await PlayThread.Stop();
                // The waveform is drawn once more after playback stops.
                this.UpdateViewWaveform();
            }
            catch (Exception exception)
            {
                ShowExceptionDialog(exception, this);
            }
        }

        /// <summary>
        /// The editor cursor follows the play cursor, and the timer stops once playback ends.
        /// </summary>
        private void PlayTimerTicked(object sender, EventArgs e)
        {
            if (PlayThread.IsPlaying)
            {
                this.playStarted = true;
                Model.Editor.Cursor = PlayThread.Cursor;
                this.editor.UpdateViewCursor();
                this.editor.ScrollToCursor();
            }
            else if (this.playStarted)
            {
                this.playTimer.Stop();
                // Editing was refused during playback, so the analysis runs again once playback
                // ends.
                Analyze();
            }
            // Redrawn on every tick, playing or not.
            this.UpdateViewWaveform();
        }
        #endregion

        #region Tools menu
        private void CompositionWizardClicked(object sender, RoutedEventArgs e)
        {
            var window = new CompositionWizardWindow() { Owner = this };
            window.ShowDialog();
            // The score is redrawn only if the wizard was closed with success.
            if (window.SuccessfullyClosed)
            {
                this.UpdateViews(this.editor.UpdateView);
                Analyze();
            }
        }

        private void DifferenceMarksClicked(object sender, RoutedEventArgs e)
        {
            var differences = new List<Difference>();
            // Parts are paired by index up to the shorter count; parts added or removed beyond it
            // get no marks.
            for (int i = 0; i < Math.Min(this.savedScore.Parts.Count, Model.Editor.Score.Parts.Count); i++)
            {
                differences.AddRange(PartDifference.Extract(this.savedScore.Parts[i], Model.Editor.Score.Parts[i]));
            }
            this.editor.SetDifferenceMarks(differences);
        }

        private void SettingsClicked(object sender, RoutedEventArgs e)
        {
            // Shown without blocking; Activate brings it forward when it is already open.
            this.settingWindow.Owner = this;
            this.settingWindow.Show();
            this.settingWindow.Activate();
        }
        #endregion

        #region Settings window
        private void BasicSettingChanged(object sender, RoutedEventArgs e)
        {
            Model.BasicSetting.FixInvalidLengthNotes = this.settingWindow.checkFixNote.IsChecked == true;
            Model.BasicSetting.AdjustToHarmonic = this.settingWindow.checkAdjustChord.IsChecked == true;
            Model.BasicSetting.AvoidConsecutiveHidden = this.settingWindow.checkAvoidContinuousHidden.IsChecked == true;
            Model.BasicSetting.AllowOcturveJump = this.settingWindow.checkOcturveJump.IsChecked == true;
            Model.BasicSetting.FavoritePreferentially = this.settingWindow.checkFavoritePreferentially.IsChecked == true;
            // Saved at once, so a crash later keeps the change.
            SaveBasicSetting();
        }

        private void FolderChangeClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialog = new System.Windows.Forms.FolderBrowserDialog() { Description = Properties.Resources.SelectDlsFolder, SelectedPath = Model.BasicSetting.DlsFolder };
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                Model.BasicSetting.DlsFolder = dialog.SelectedPath;
                // Returns the count of parsed files and of all files, shown below as e.g. "3/4".
                var (parsedFiles, files) = Sound.Init(dialog.SelectedPath);
                SaveBasicSetting();
                this.UpdateViewInstruments();
                // The editor is redrawn too, after the instrument list is refilled from the new
                // folder.
                this.UpdateViews(this.UpdateViewBasicSetting, this.UpdateViewDlsSetting, this.editor.UpdateView);
                this.settingWindow.textMessage.Text = Properties.Resources.Loaded + ": " + parsedFiles + "/" + files;
            }
            catch (Exception ex)
            {
                ShowExceptionDialog(ex, this.settingWindow);
            }
        }

        private void ChordSettingChanged(object sender, EventArgs e)
        {
            // The check box is read back on every chord-setting event, whichever one fired.
            Model.ChordSetting.AddLowerAsChord = this.settingWindow.checkSameChord.IsChecked == true;
            SaveChordSetting();
            Analyze();
        }

        private void AddChordClicked(object sender, RoutedEventArgs e)
        {
            // Adding the row raises RowChanged, which saves the chord settings and analyzes again.
            Model.ChordSetting.Settings.Rows.Add(false, Properties.Resources.NewChord, "", "", "", "", "");
        }

        private void ImportChordSettingClicked(object sender, RoutedEventArgs e)
        {
            var folder = ChooseImportFolder();
            if (folder == null)
            {
                return;
            }
            // When error is set, the message is shown and the current settings are left unchanged.
            var file = ChordSettingFile.LoadFrom(folder, out var error);
            if (error != null)
            {
                this.settingWindow.textMessage.Text = error;
                return;
            }
            // The model is replaced inside UpdateViews, while the handlers are detached; saving
            // and analysis then run once below.
            this.UpdateViews(() =>
            {
                Model.ChordSetting.All = file.Chords;
                Model.ChordSetting.AddLowerAsChord = file.AddLowerAsChord;
            }, this.UpdateViewChordSetting);
            SaveChordSetting();
            this.settingWindow.textMessage.Text = Properties.Resources.ImportExecuted;
            Analyze();
        }

        /// <summary>
        /// The folder to import settings from; null when the dialog is cancelled.
        /// </summary>
        private static string ChooseImportFolder()
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog() { Description = Properties.Resources.ImportSetting };
            return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dialog.SelectedPath : null;
        }

        private void ProgressionSettingChanged(object sender, EventArgs e)
        {
            // Progressions are only saved; no analysis runs.
            SaveProgressionSetting();
        }

        private void ProgressionSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The detail grid follows the row selected in the summary grid.
            Model.ProgressionSetting.SelectedIndex = this.settingWindow.gridProgressionSummary.SelectedIndex;
            this.UpdateViews(this.UpdateViewProgressionSetting);
        }

        private void AddProgressionClicked(object sender, RoutedEventArgs e)
        {
            // UpdateViews hooks the new row's chord table as well.
            this.UpdateViews(() => Model.ProgressionSetting.Settings.Rows.Add(Properties.Resources.NewProgression, "", new ProgressionSettingModel.DetailDataTable()), this.UpdateViewProgressionSetting);
            SaveProgressionSetting();
        }

        private void ImportProgressionClicked(object sender, RoutedEventArgs e)
        {
            var folder = ChooseImportFolder();
            if (folder == null)
            {
                return;
            }
            var file = ProgressionSettingFile.LoadFrom(folder, out var error);
            if (error != null)
            {
                this.settingWindow.textMessage.Text = error;
                return;
            }
            // Replaced inside UpdateViews, like the chord import, and then saved once.
            this.UpdateViews(() => Model.ProgressionSetting.All = file.Progressions, this.UpdateViewProgressionSetting);
            SaveProgressionSetting();
            this.settingWindow.textMessage.Text = Properties.Resources.ImportExecuted;
        }

        /// <summary>
        /// One handler for the instrument, the display sliders, the tone-set mode and the overtone
        /// and decay sliders: it reads them all back into the model.
        /// </summary>
        private void ToneSettingChanged(object sender, RoutedEventArgs e)
        {
            // SelectedItem is null when nothing is selected; the old instrument is then kept.
            Model.ToneSetting.DefaultInstrument = this.settingWindow.comboInstrument.SelectedItem as string ?? Model.ToneSetting.DefaultInstrument;
            Model.ToneSetting.DisplayStartPositionDls = this.settingWindow.sliderDisplayStartPosition.Value;
            Model.ToneSetting.DisplayRangeDls = this.settingWindow.sliderDisplayRange.Value;
            // The selected index is cast to ToneSetMode, so the combo order set in
            // UpdateViewInstruments must match it.
            Model.ToneSetting.ToneSetMode = (ToneSetMode)this.settingWindow.comboToneSetMode.SelectedIndex;
            // New lists are built from the slider values, in slider order.
            Model.ToneSetting.OvertoneRatios = this.settingWindow.OvertoneSliders.Select(s => s.Value).ToList();
            Model.ToneSetting.DecayRatios = this.settingWindow.DecaySliders.Select(s => s.Value).ToList();
            Model.ToneSetting.DisplayStartPositionManual = this.settingWindow.sliderDisplayStartPositionManual.Value;
            Model.ToneSetting.DisplayRangeManual = this.settingWindow.sliderDisplayRangeManual.Value;
            SaveToneSetting();
            // Redraws the tone view so the display follows the new values.
            this.UpdateViews(this.UpdateViewToneSetting);
        }

        private void TuningChanged(object sender, RoutedEventArgs e)
        {
            Model.ToneSetting.Tuning = this.settingWindow.radioTuning442.IsChecked == true ? TuningMode.Hz442 : TuningMode.Hz440;
            // Frequency is set before the instruments reload, the same order as at start.
            Frequency.Init(Model.ToneSetting.Tuning == TuningMode.Hz442 ? 442 : 440);
            // The DLS instruments were resampled to the old tuning when they were loaded.
            Sound.Init(Model.BasicSetting.DlsFolder);
            SaveToneSetting();
            // The instrument list is refilled from the reloaded DLS files.
            this.UpdateViews(this.UpdateViewInstruments, this.UpdateViewToneSetting);
            this.settingWindow.textMessage.Text = Model.ToneSetting.Tuning == TuningMode.Hz442 ? Properties.Resources.Tuning442Selected : Properties.Resources.Tuning440Selected;
        }

        /// <summary>
        /// Reads the overtones, the decay curve or both from a .wav file, as the tone-set mode says.
        /// </summary>
        private async void ToneAutoSetClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialog = new System.Windows.Forms.OpenFileDialog() { Title = Properties.Resources.SelectWaveFile, Filter = Properties.Resources.WaveFilter };
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                this.settingWindow.textMessage.Text = Properties.Resources.AnalyzingWave;
                // Mode and counts are read on the UI thread, so the worker below reads neither the
                // model nor a control.
                var mode = Model.ToneSetting.ToneSetMode;
                var overtoneCount = Model.ToneSetting.OvertoneRatios.Count;
                var decayCount = Model.ToneSetting.DecayRatios.Count;
                var (overtones, decays) = await Task.Run(() =>
                {
                    var wave = Wave.ReadFrom(dialog.FileName);
                    // DecayCurve reads only the decays, KeynoteAndOvertones only the overtones,
                    // any other mode both.
                    return (mode != ToneSetMode.DecayCurve ? ToneAnalysis.ExecuteForOvertones(wave, overtoneCount) : null,
                            mode != ToneSetMode.KeynoteAndOvertones ? ToneAnalysis.ExecuteForDecays(wave, decayCount) : null);
                });
                // A null result keeps the current setting.
                Model.ToneSetting.OvertoneRatios = overtones ?? Model.ToneSetting.OvertoneRatios;
                Model.ToneSetting.DecayRatios = decays ?? Model.ToneSetting.DecayRatios;
                SaveToneSetting();
                this.UpdateViews(this.UpdateViewToneSetting);
                this.settingWindow.textMessage.Text = Properties.Resources.AnalysisCompleted;
            }
            catch (Exception ex)
            {
                ShowExceptionDialog(ex, this.settingWindow);
            }
        }

        private async void TonePlayClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                // The same note that ToneExportClicked writes to a file.
                await Sound.PlaySimpleNote(Pitch.ToAbsoluteKey(4, 9), 10, NoteType.Whole, Properties.Resources.SolrivikInternalSoundSource);
            }
            catch (Exception ex)
            {
                ShowExceptionDialog(ex, this.settingWindow);
            }
        }

        /// <summary>
        /// Writes the note that Play sounds as a .wav file.
        /// </summary>
        private void ToneExportClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialog = new System.Windows.Forms.SaveFileDialog() { Title = Properties.Resources.ChooseSaveDest, Filter = Properties.Resources.WaveFilter };
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                // The same note repeated once per tick for a whole note, at tempo 120 from tick 0,
                // as PlayKeys builds its parts.
                var note = new Note(Pitch.ToAbsoluteKey(4, 9), 10, false);
                var part = new Part() { Instrument = Properties.Resources.SolrivikInternalSoundSource };
                for (int i = 0; i < (int)NoteType.Whole; i++)
                {
                    part.Notes.Add(note);
                }
                // Built straight from the overtone and decay ratios in the settings.
                var wave = new Wave { Body = Sound.PrepareNoteSoundSource(part, 0, Model.ToneSetting.OvertoneRatios, Model.ToneSetting.DecayRatios, new Dictionary<int, int> { { 0, 120 } }).Item1 };
                wave.InitHeaderByBody(22050);
                // File.Create overwrites a file that already exists.
                using (var stream = File.Create(dialog.FileName))
                {
                    wave.WriteTo(stream);
                }
                this.settingWindow.textMessage.Text = Properties.Resources.WaveExport;
            }
            catch (Exception ex)
            {
                ShowExceptionDialog(ex, this.settingWindow);
            }
        }
        #endregion
    }
}
