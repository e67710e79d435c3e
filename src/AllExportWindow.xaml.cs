/*
 * Lists either the tracks built from the current score or its single parts, and copies the chosen
 * one to the clipboard as MML text. The radio buttons switch mode and rebuild the list, and the
 * list's row order is what ties a selected row back to its source. Track export runs Mml.ToMml
 * over the track's parts. Before that, it asks for confirmation when a tempo change falls inside a
 * held note. Part export uses Mml.ToMmlEvent with no tempo check. After each successful export the
 * selection moves to the next row, so repeated clicks walk through the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using NekoChord.Properties;

namespace NekoChord
{
    /// <summary>
    /// AllExportWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class AllExportWindow : Window
    {
        /// <summary>
        /// Built once when the window opens; in track mode row i of the list is tracks[i], so the
        /// two must stay in the same order.
        /// </summary>
        private IList<Track> tracks;

        internal AllExportWindow()
        {
            InitializeComponent();
            // Later edits to the score are not reflected in this list until the window is opened
            // again.
            tracks = Track.Generate(MainWindow.Model.Editor.Score);
            InitListView();
            // Either radio button turning on rebuilds the list, because the two modes index
            // different collections.
            radioTrack.Checked += (s, e) => InitListView();
            radioPart.Checked += (s, e) => InitListView();
            buttonExport.Click += ExportButtonClicked;
            buttonClose.Click += (s, e) => Close();
        }

        /// <summary>
        /// Rebuilds the list for the current mode and selects the first row, so Export works
        /// without a manual click.
        /// </summary>
        private void InitListView()
        {
            listView.Items.Clear();

            if (radioTrack.IsChecked == true)
            {
                foreach (var track in tracks)
                {
                    // The label joins the non-null part names with "/", e.g. melody "A", chord1
                    // "B" and the rest null give the Track resource text followed by "/A/B".
                    var name = Properties.Resources.Track;
                    if (track.Melody != null)
                    {
                        name += "/" + track.Melody.Name;
                    }
                    if (track.Chord1 != null)
                    {
                        name += "/" + track.Chord1.Name;
                    }
                    if (track.Chord2 != null)
                    {
                        name += "/" + track.Chord2.Name;
                    }
                    if (track.Chorus != null)
                    {
                        name += "/" + track.Chorus.Name;
                    }

                    listView.Items.Add(name);
                }
            }
            else
            {
                // One row per score part in score order, so SelectedIndex indexes Score.Parts
                // directly in export.
                for (var i = 0; i < MainWindow.Model.Editor.Score.Parts.Count; i++)
                {
                    var name = Properties.Resources.Part + "/" + MainWindow.Model.Editor.Score.Parts[i].Name + "/";
                    if (MainWindow.Model.Editor.Score.Parts[i].Type == PartType.Melody)
                    {
                        name += Properties.Resources.Melody;
                    }
                    else if (MainWindow.Model.Editor.Score.Parts[i].Type == PartType.Root)
                    {
                        name += Properties.Resources.Root;
                    }
                    else if (MainWindow.Model.Editor.Score.Parts[i].Type == PartType.Chord)
                    {
                        name += Properties.Resources.Chord;
                    }
                    else if (MainWindow.Model.Editor.Score.Parts[i].Type == PartType.Chorus)
                    {
                        name += Properties.Resources.Chorus;
                    }
                    else
                    {
                        // Only the four listed part types have a label; any other type throws out
                        // of the constructor or the Checked handler.
                        throw new InvalidOperationException();
                    }
                    listView.Items.Add(name);
                }
            }

            if (listView.Items.Count > 0)
            {
                listView.SelectedIndex = 0;
            }
        }

        private void ExportButtonClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no row selected, a message is shown and nothing is exported.
                if (listView.SelectedIndex < 0)
                {
                    textMessage.Text = Properties.Resources.ExportSourceNotSelected;
                    return;
                }

                string mml;
                if (radioTrack.IsChecked == true)
                {
                    var melodyPart = tracks[listView.SelectedIndex].Melody;
                    var chord1Part = tracks[listView.SelectedIndex].Chord1;
                    var chord2Part = tracks[listView.SelectedIndex].Chord2;
                    var chorusPart = tracks[listView.SelectedIndex].Chorus;

                    // Without a chorus, three parts are exported and only the melody carries the
                    // score's tempo map; the chord parts get empty maps.
                    if (chorusPart == null)
                    {
                        var barIndex = ExtractBarThatContainsInvalidTempo(melodyPart, MainWindow.Model.Editor.Score.Tempos);
                        // barIndex is zero-based and shown plus one; answering anything but Yes
                        // cancels the export.
                        if (barIndex >= 0 && MessageBox.Show(MainWindow.Instance, string.Format(Properties.Resources.TempoIgnoreWarn, barIndex + 1), Properties.Resources.Question, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                        {
                            return;
                        }

                        mml = Mml.ToMml(new List<Part>() { melodyPart, chord1Part, chord2Part }, new List<IDictionary<int, int>>() { MainWindow.Model.Editor.Score.Tempos, new SortedDictionary<int, int>(), new SortedDictionary<int, int>() });
                    }
                    else
                    {
                        var melodyBarIndex = ExtractBarThatContainsInvalidTempo(melodyPart, MainWindow.Model.Editor.Score.Tempos);
                        var chorusBarIndex = ExtractBarThatContainsInvalidTempo(chorusPart, MainWindow.Model.Editor.Score.Tempos);
                        // Each check returns -1 when it finds nothing, so Max gives -1 only when
                        // neither part has a problem, and otherwise the larger bar index.
                        var barIndex = Math.Max(melodyBarIndex, chorusBarIndex);
                        if (barIndex >= 0 && MessageBox.Show(MainWindow.Instance, string.Format(Properties.Resources.TempoIgnoreWarn, barIndex + 1), Properties.Resources.Question, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                        {
                            return;
                        }

                        // With a chorus, the chorus part also carries the score's tempo map.
                        mml = Mml.ToMml(new List<Part>() { melodyPart, chord1Part, chord2Part, chorusPart }, new List<IDictionary<int, int>>() { MainWindow.Model.Editor.Score.Tempos, new SortedDictionary<int, int>(), new SortedDictionary<int, int>(), MainWindow.Model.Editor.Score.Tempos });
                    }
                }
                else
                {
                    mml = Mml.ToMmlEvent(MainWindow.Model.Editor.Score.Parts[listView.SelectedIndex]);
                }

                try
                {
                    // A clipboard failure is ignored, and the completion message is still shown.
                    Clipboard.SetText(mml);
                }
                catch (System.Runtime.InteropServices.ExternalException)
                {
                    // コピーに失敗した場合は処理を継続
                }
                textMessage.Text = Properties.Resources.ExportCompleted + listView.SelectedItem?.ToString();

                // Advances to the next row unless the last row is selected, and scrolls it into
                // view.
                if (listView.SelectedIndex + 1 < listView.Items.Count)
                {
                    listView.SelectedIndex++;
                }
                listView.ScrollIntoView(listView.SelectedItem);

            }
            catch (FormatException exp)
            {
                // Format errors are shown inline in the message text; any other exception opens
                // the exception dialog.
                textMessage.Text = exp.Message;
            }
            catch (Exception exp)
            {
                MainWindow.ShowExceptionDialog(exp, this);
            }
        }
              
        /// <summary>
        /// Returns the zero-based bar index of a tempo change that lands inside a note of the part,
        /// i.e. after the note's start and up to its end, or -1. Only the first such tempo key in
        /// the dictionary's enumeration order is checked before returning. The bar is found by
        /// stepping posTick forward one bar at a time, using the most recent Beats entry. Example
        /// with 96-tick bars and a tempo at tick 150: posTick goes 0, 96, 192 while posBar reaches
        /// 2; 192 exceeds 150, so the result is 1.
        /// </summary>
        private static int ExtractBarThatContainsInvalidTempo(Part part, IDictionary<int, int> tempos)
        {
            var badBarIndex = -1;
            foreach (var tick in tempos.Keys)
            {
                // A null part, no note at the tick, or a note that starts exactly at the tick
                // means this tempo does not split a note.
                if (part != null && part.Notes[tick] != null && ModelUtil.GetNoteStartPosition(part, tick) < tick && tick <= ModelUtil.GetNoteEndPosition(part, tick))
                {
                    Beat beat = null;
                    var posTick = 0;
                    var posBar = 0;
                    // The walk stops at the part's Notes.Count; if the tempo tick is never passed
                    // before then, the result stays -1.
                    while (posTick < part.Notes.Count)
                    {
                        if (MainWindow.Model.Editor.Score.Beats.ContainsKey(posTick))
                        {
                            beat = MainWindow.Model.Editor.Score.Beats[posTick];
                        }
                        if (posTick > tick)
                        {
                            badBarIndex = posBar - 1;
                            break;
                        }

                        posTick += beat.ToBarSizeInTick();
                        posBar++;
                    }
                    // Stops at the first offending tempo, whether or not a bar was found for it.
                    break;
                }
            }
            return badBarIndex;
        }
    }
}
