/*
 * A WPF grid control for assembling a chord progression part from a catalogue of primitives. The
 * left side shows the part's title, a counter of bars used against Model.MaxLength, a horizontally
 * scrolling strip with one TextBlock per entry of Model.Primitives, and play, stop, remove and
 * move buttons. The right side lists MainWindow.Model.ProgressionSetting.All in a read-only
 * DataGrid, with an add button between the two sides. Each handler edits Model.Primitives or
 * selectedProgression and then calls UpdateView, which detaches every handler, rebuilds the strip
 * and reattaches them. The volatile playing flag is set by PlayClicked and cleared by StopClicked
 * or when playback ends; while it is set, the other handlers except StopClicked return without
 * acting.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace NekoChord
{
    /// <summary>
    /// Editor for one ProgressionPart; it builds its whole visual tree in code, and the strip's
    /// child order mirrors Model.Primitives.
    /// </summary>
    public class ProgressionPartEditor : Grid
    {
        /// <summary>
        /// 本体
        /// </summary>
        public ProgressionPart Model;

        /// <summary>
        /// 再生状態
        /// </summary>

        volatile bool playing;

        /// <summary>
        /// Index shared by Model.Primitives and panelProgression.Children; -1 means no selection.
        /// Remove resets it to -1, and the move buttons shift it so it follows the moved item.
        /// </summary>
        private int selectedProgression;

        private TextBlock textTitle;
        private TextBlock textNumerator, textDenominator;
        /// <summary>
        /// The strip holds only TextBlocks, because InstallEvents and UninstallEvents cast every
        /// child to TextBlock.
        /// </summary>
        private StackPanel panelProgression;
        private RoundButton buttonPlay, buttonStop, buttonRemove, buttonLeft, buttonRight;
        private RoundButton buttonAdd;
        private DataGrid dataGrid;

        public ProgressionPartEditor()
        {
            // Set before UpdateView runs, so the first render highlights nothing.
            selectedProgression = -1;
            // Layout must exist before UpdateView touches the text blocks and panel. It also
            // builds the catalogue list, so MainWindow.Model.ProgressionSetting must already be
            // populated.
            InitLayout();

            Model = new ProgressionPart();

            // The strip is still empty here, so UninstallEvents has no subscriptions to remove,
            // and InstallEvents subscribes each handler once.
            UpdateView();
        }

        private void InitLayout()
        {
            /*
             * +---+---+---+---+---+
             * |   横線        |   |0
             * +---+---+---+---+---+
             * |   |   |   |   |   |1
             * |   +---+   +---+   |
             * |   |   |   |   |   |
             * +---+---+---+---+---+
             * ０   １   ２   ３   ４
             */
            RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            // Row 0 holds the separator; row 1 takes the remaining height.
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            // The left panel and the list share the leftover width 0.6 to 0.4; for example, 500 px
            // left over gives 300 and 200. Fixed 10 px gaps sit around the auto-sized add button.
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.6, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.4, GridUnitType.Star) });

            Rectangle hr = new Rectangle()
            {
                Height = 1,
                Fill = Brushes.DarkGray,
                Margin = new Thickness(0, 5, 0, 5)
            };
            SetColumn(hr, 0);
            SetRow(hr, 0);
            // The separator spans all five columns of row 0.
            SetColumnSpan(hr, 5);
            this.Children.Add(hr);

            UIElement leftPanel = CreateLefterPanel();
            SetColumn(leftPanel, 0);
            SetRow(leftPanel, 1);
            this.Children.Add(leftPanel);

            UIElement addButton= CreateAddButton();
            SetColumn(addButton, 2);
            SetRow(addButton, 1);
            this.Children.Add(addButton);

            UIElement progressionList= CreateProgressionList();
            SetColumn(progressionList, 4);
            SetRow(progressionList, 1);
            this.Children.Add(progressionList);
        }

        private UIElement CreateLefterPanel()
        {
            // Rows: info line, 5 px gap, progression strip taking the spare height, 5 px gap,
            // button row.
            Grid grid = new Grid()
            {
                RowDefinitions =
                {
                    new RowDefinition(){ Height=GridLength.Auto },
                    new RowDefinition(){ Height=new GridLength(5) },
                    new RowDefinition(){ Height=new GridLength(1,GridUnitType.Star) },
                    new RowDefinition(){ Height=new GridLength(5) },
                    new RowDefinition(){ Height=GridLength.Auto },
                }
            };

            UIElement infoGrid = CreateInfoGrid();
            // SetRow sets an attached property, so calling it through this class still places the
            // element in the inner grid.
            SetRow(infoGrid, 0);
            grid.Children.Add(infoGrid);

            UIElement progressionPanel = CreateProgressionPanel();
            SetRow(progressionPanel, 2);
            grid.Children.Add(progressionPanel);

            UIElement consolePanel = CreateConsolePanel();
            SetRow(consolePanel, 4);
            grid.Children.Add(consolePanel);

            return grid;
        }

        private UIElement CreateInfoGrid()
        {
            // The star column pushes the "bars / max" counter to the right edge, away from the
            // bold title.
            Grid grid = new Grid()
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(){ Width=GridLength.Auto },
                    new ColumnDefinition(){ Width=new GridLength(1,GridUnitType.Star) },
                    new ColumnDefinition(){ Width=GridLength.Auto },
                    new ColumnDefinition(){ Width=new GridLength(5) },
                    new ColumnDefinition(){ Width=GridLength.Auto },
                    new ColumnDefinition(){ Width=new GridLength(5) },
                    new ColumnDefinition(){ Width=GridLength.Auto },
                }
            };

            textTitle = new TextBlock()
            {
                FontWeight = FontWeights.Bold
            };
            SetColumn(textTitle, 0);
            grid.Children.Add(textTitle);

            textNumerator = new TextBlock();
            SetColumn(textNumerator, 2);
            grid.Children.Add(textNumerator);

            TextBlock sl = new TextBlock()
            {
                Text = "/"
            };
            SetColumn(sl, 4);
            grid.Children.Add(sl);

            textDenominator = new TextBlock();
            SetColumn(textDenominator, 6);
            grid.Children.Add(textDenominator);

            return grid;
        }

        private UIElement CreateProgressionPanel()
        {
            // The fixed 50 px height fits the two text lines, name and description, that
            // UpdateView writes into each entry.
            panelProgression = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                Height = 50,
                Background = Brushes.Azure
            };

            // Long progressions scroll sideways; the vertical bar stays hidden because the strip
            // has a fixed height.
            return new ScrollViewer()
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Hidden,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Visible,
                Content = panelProgression,
            };
        }

        private UIElement CreateConsolePanel()
        {
            // Play and Stop sit on the left, and the star column pushes Remove and the two move
            // buttons to the right.
            Grid grid = new Grid()
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(){ Width=GridLength.Auto },
                    new ColumnDefinition(){ Width=new GridLength(10) },
                    new ColumnDefinition(){ Width=GridLength.Auto },
                    new ColumnDefinition(){ Width=new GridLength(1,GridUnitType.Star) },
                    new ColumnDefinition(){ Width=GridLength.Auto },
                    new ColumnDefinition(){ Width=new GridLength(10) },
                    new ColumnDefinition(){ Width=GridLength.Auto },
                    new ColumnDefinition(){ Width=new GridLength(10) },
                    new ColumnDefinition(){ Width=GridLength.Auto },
                }
            };

            buttonPlay = new RoundButton()
            {
                Content = Properties.Resources.ProgressionPlay,
                Width = 75,
                Height = 25,
            };
            SetColumn(buttonPlay, 0);
            grid.Children.Add(buttonPlay);

            buttonStop = new RoundButton()
            {
                Content = Properties.Resources.ProgressionStop,
                Width = 75,
                Height = 25,
            };
            SetColumn(buttonStop, 2);
            grid.Children.Add(buttonStop);

            buttonRemove = new RoundButton()
            {
                Content = Properties.Resources.ProgressionRemove,
                Width = 75,
                Height = 25,
            };
            SetColumn(buttonRemove, 4);
            grid.Children.Add(buttonRemove);

            buttonLeft = new RoundButton()
            {
                Content = "<",
                Width = 25,
                Height = 25,
            };
            SetColumn(buttonLeft, 6);
            grid.Children.Add(buttonLeft);

            buttonRight = new RoundButton()
            {
                Content = ">",
                Width = 25,
                Height = 25,
            };
            SetColumn(buttonRight, 8);
            grid.Children.Add(buttonRight);

            return grid;
        }

        private UIElement CreateAddButton()
        {
            // Appends the catalogue row selected in the DataGrid to the end of Model.Primitives
            // (see AddClicked).
            buttonAdd = new RoundButton()
            {
                Content = "<",
                Width = 50,
                Height = 25,
            };

            return buttonAdd;
        }

        private UIElement CreateProgressionList()
        {
            // The DataGrid row index is used directly as an index into ProgressionSetting.All, so
            // sorting, adding and deleting rows are disabled to keep the two in step.
            dataGrid = new DataGrid()
            {
                CanUserSortColumns = false,
                CanUserAddRows = false,
                CanUserDeleteRows = false,
                CanUserReorderColumns = false,
                AutoGenerateColumns = false,
                IsReadOnly = true,
                SelectionMode = DataGridSelectionMode.Single,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                Height = 150,
            };
            dataGrid.Columns.Add(new DataGridTextColumn() { Header = Properties.Resources.Name, Binding = new System.Windows.Data.Binding(nameof(Row.Name)) });
            dataGrid.Columns.Add(new DataGridTextColumn() { Header = Properties.Resources.NumBars, Binding = new System.Windows.Data.Binding(nameof(Row.Bars)) });
            dataGrid.Columns.Add(new DataGridTextColumn() { Header = Properties.Resources.ChordProgression, Binding = new System.Windows.Data.Binding(nameof(Row.Description)) });

            // The rows are built once here; UpdateView does not rebuild them. Bars is the chord
            // count, which UpdateView also treats as one bar per chord.
            List<Row> data = new List<Row>();
            foreach (ProgressionPrimitive p in (MainWindow.Model.ProgressionSetting.All))
            {
                data.Add(new Row()
                {
                    Name = p.Name,
                    Bars = p.Chords.Count,
                    Description = p.Description,
                });
            }
            dataGrid.ItemsSource = data;

            return dataGrid;
        }

        /// <summary>
        /// Redraws the counter and the strip from Model and selectedProgression. Handlers are
        /// removed first so that rebuilding, and repeated calls, do not stack duplicate
        /// subscriptions.
        /// </summary>
        public void UpdateView()
        {
            UninstallEvents();
            try
            {
                textTitle.Text = Model.Name;

                // Total bars is the sum of chord counts; for example, primitives with 4 and 2
                // chords give 6.
                int bars = 0;
                foreach (ProgressionPrimitive p in Model.Primitives)
                {
                    bars += p.Chords.Count;
                }
                textNumerator.Text = bars.ToString();
                // The counter is red unless the total exactly equals MaxLength, so both under and
                // over show red: 6 of 8 is red, 8 of 8 is dark blue.
                textNumerator.Foreground = Brushes.IndianRed;
                if (bars == Model.MaxLength)
                {
                    textNumerator.Foreground = Brushes.DarkBlue;
                }

                textDenominator.Text = Model.MaxLength.ToString();

                // Clearing comes after UninstallEvents, which had to walk the old children to
                // unsubscribe them.
                panelProgression.Children.Clear();
                foreach (ProgressionPrimitive p in Model.Primitives)
                {
                    panelProgression.Children.Add(new TextBlock()
                    {
                        Text = p.Name + "\r\n" + p.Description,
                        Margin = new Thickness(5, 0, 0, 0),
                        TextAlignment = TextAlignment.Center,
                        Cursor = Cursors.Hand,
                    });
                }
                // A bounds check keeps a stale index from throwing; the selected entry is drawn
                // dark orange.
                if (0 <= selectedProgression && selectedProgression < panelProgression.Children.Count)
                {
                    (panelProgression.Children[selectedProgression] as TextBlock).Foreground = Brushes.DarkOrange;
                }
            }
            finally
            {
                // In finally, so handlers are reattached even if drawing throws part-way.
                InstallEvents();
            }
        }

        /// <summary>
        /// Always paired with UninstallEvents, so each UpdateView leaves exactly one subscription
        /// per control. Both DataGrid events route to PrimitiveClicked.
        /// </summary>
        private void InstallEvents()
        {
            foreach (object childObj in panelProgression.Children)
            {
                TextBlock child = (TextBlock)childObj;
                child.MouseLeftButtonDown += ProgressionClicked;
            }
            buttonPlay.Click += PlayClicked;
            buttonStop.Click += StopClicked;
            buttonRemove.Click += RemoveClicked;
            buttonLeft.Click += LeftClicked;
            buttonRight.Click += RightClicked;
            buttonAdd.Click += AddClicked;
            dataGrid.SelectionChanged += PrimitiveClicked;
            dataGrid.MouseLeftButtonDown += PrimitiveClicked;
        }

        private void UninstallEvents()
        {
            foreach (object childObj in panelProgression.Children)
            {
                TextBlock child = (TextBlock)childObj;
                child.MouseLeftButtonDown -= ProgressionClicked;
            }
            buttonPlay.Click -= PlayClicked;
            buttonStop.Click -= StopClicked;
            buttonRemove.Click -= RemoveClicked;
            buttonLeft.Click -= LeftClicked;
            buttonRight.Click -= RightClicked;
            buttonAdd.Click -= AddClicked;
            dataGrid.SelectionChanged -= PrimitiveClicked;
            dataGrid.MouseLeftButtonDown -= PrimitiveClicked;
        }

        /// <summary>
        /// Selects the clicked strip entry by reference comparison with the panel's children,
        /// previews its chords at tempo 255, then redraws the highlight after the await.
        /// </summary>
        private async void ProgressionClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (playing)
                {
                    return;
                }

                for (int i = 0; i < panelProgression.Children.Count; i++)
                {
                    if (sender == panelProgression.Children[i])
                    {
                        selectedProgression = i;
                        break;
                    }
                }
                // If the sender is not found in the panel, the previous selection, if any, is the
                // one played.
                if (selectedProgression >= 0)
                {
                    await CompositionWizardWindow.Play(Model.Primitives[selectedProgression].Chords, 255);
                }
                UpdateView();
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, CompositionWizardWindow.Instance);
            }
        }

        /// <summary>
        /// Plays from the selected primitive to the end of the part, then moves the highlight
        /// through the primitives in step with elapsed time until the computed length passes or
        /// Stop clears playing.
        /// </summary>
        private async void PlayClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (playing)
                {
                    return;
                }

                if (Model.Primitives.Count == 0)
                {
                    return;
                }

                // Set before any await, so other clicks are ignored for the whole playback.
                playing = true;

                for (int i = 0; i < panelProgression.Children.Count; i++)
                {
                    if (sender == panelProgression.Children[i])
                    {
                        selectedProgression = i;
                        break;
                    }
                }
                // With nothing selected, playback starts from the first primitive.
                if (selectedProgression < 0)
                {
                    selectedProgression = 0;
                }
                int tempo = 255;
                List<ProgressionChord> allChords = new List<ProgressionChord>();
                for(int i = selectedProgression; i < Model.Primitives.Count; i++)
                {
                    allChords.AddRange(Model.Primitives[i].Chords);
                }

                // Tick length scales by 120/tempo; at tempo 255 it is about 0.00245 s.
                double secondPerTick = 0.005208333333333333 * (120.0 / tempo);
                int barSizeInTick = new Beat() { Numerator = Numerator._4, Denominator = Denominator._4 }.ToBarSizeInTick();
                double secondOfBar = secondPerTick * barSizeInTick;
                // Each chord is treated as one 4/4 bar; for example, 6 chords last 6 ×
                // secondOfBar.
                double totalPlaySecond = allChords.Count * secondOfBar;
                int startedProgression = selectedProgression;
                // startedTime is taken before awaiting Play, so any time spent inside Play counts
                // toward the elapsed bars.
                DateTime startedTime = DateTime.Now;
                await CompositionWizardWindow.Play(allChords, tempo);
                while (startedTime.AddSeconds(totalPlaySecond) >= DateTime.Now && playing)
                {
                    // Zero-based bar index from elapsed time: floor(elapsed / secondOfBar).
                    int bar = (int)Math.Floor((DateTime.Now - startedTime).TotalSeconds / secondOfBar);
                    int lap = 0;
                    // Walks the cumulative chord counts from the start point and selects the first
                    // primitive whose running total exceeds bar. For example, counts 4 and 2 with
                    // bar 5 give laps 4 and then 6, so the second primitive is selected.
                    for (int i = startedProgression; i < Model.Primitives.Count; i++)
                    {
                        lap += Model.Primitives[i].Chords.Count;
                        if (bar < lap)
                        {
                            selectedProgression = i;
                            break;
                        }
                    }
                    UpdateView();
                    // Redraws about ten times a second, rebuilding the strip each time.
                    await Task.Delay(100);
                }
                // Clears the flag so edits work again; the final redraw keeps the last highlighted
                // entry.
                playing = false;
                UpdateView();
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, CompositionWizardWindow.Instance);
            }
        }

        /// <summary>
        /// Not guarded by playing; it stops sound and clears the flag, which ends PlayClicked's
        /// loop at its next check, within about 100 ms.
        /// </summary>
        private void StopClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                Sound.Stop();
                playing = false;
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, CompositionWizardWindow.Instance);
            }
        }

        /// <summary>
        /// Deletes the selected primitive and clears the selection; with nothing selected it only
        /// redraws.
        /// </summary>
        private void RemoveClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (playing)
                {
                    return;
                }

                if (selectedProgression >= 0)
                {
                    Model.Primitives.RemoveAt(selectedProgression);
                    selectedProgression = -1;
                }
                UpdateView();
                // The wizard window is refreshed after every edit so it reflects the changed part.
                CompositionWizardWindow.Instance.UpdateView();
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, CompositionWizardWindow.Instance);
            }
        }

        /// <summary>
        /// Swaps the selected primitive with the one before it. Index 0 cannot move, and the
        /// selection follows the item: index 2 becomes 1.
        /// </summary>
        private void LeftClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (playing)
                {
                    return;
                }

                if (selectedProgression >= 1)
                {
                    ProgressionPrimitive primitive = Model.Primitives[selectedProgression - 1];
                    Model.Primitives[selectedProgression - 1] = Model.Primitives[selectedProgression];
                    Model.Primitives[selectedProgression] = primitive;
                    selectedProgression--;
                }
                UpdateView();
                CompositionWizardWindow.Instance.UpdateView();
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, CompositionWizardWindow.Instance);
            }
        }

        private void RightClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (playing)
                {
                    return;
                }

                // Upper bound Count - 1 keeps the swap partner inside the list, so the last entry
                // cannot move right.
                if (selectedProgression >= 0 && selectedProgression < Model.Primitives.Count - 1)
                {
                    ProgressionPrimitive primitive = Model.Primitives[selectedProgression + 1];
                    Model.Primitives[selectedProgression + 1] = Model.Primitives[selectedProgression];
                    Model.Primitives[selectedProgression] = primitive;
                    selectedProgression++;
                }
                UpdateView();
                CompositionWizardWindow.Instance.UpdateView();
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, CompositionWizardWindow.Instance);
            }
        }

        /// <summary>
        /// Appends the catalogue entry selected in the DataGrid; the same entry can be added more
        /// than once.
        /// </summary>
        private void AddClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (playing)
                {
                    return;
                }

                if (dataGrid.SelectedIndex >= 0)
                {
                    // Nothing here limits the total against MaxLength; UpdateView only colours the
                    // counter.
                    Model.Primitives.Add(MainWindow.Model.ProgressionSetting.All[dataGrid.SelectedIndex]);
                }
                UpdateView();
                CompositionWizardWindow.Instance.UpdateView();
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, CompositionWizardWindow.Instance);
            }
        }

        /// <summary>
        /// Previews the selected catalogue entry at tempo 255 on each selection change or left
        /// mouse press, unless the part is playing.
        /// </summary>
        private async void PrimitiveClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (playing)
                {
                    return;
                }

                if (dataGrid.SelectedIndex >= 0)
                {
                    await CompositionWizardWindow.Play(MainWindow.Model.ProgressionSetting.All[dataGrid.SelectedIndex].Chords, 255);
                }
            }
            catch (Exception ex)
            {
                MainWindow.ShowExceptionDialog(ex, CompositionWizardWindow.Instance);
            }
        }

        /// <summary>
        /// Row model for the DataGrid. WPF bindings resolve properties, not fields, so these are
        /// auto-properties.
        /// </summary>
        private class Row
        {
            public string Name { get; set; }
            public int Bars { get; set; }
            public string Description { get; set; }
        }
    }
}
