/*
 * Stores chord presets in an editable DataTable and converts them to and from ChordSetting
 * objects. The All getter parses each row into a name, a favorite flag and one to five ratios, and
 * the setter rewrites the table from such objects, writing ratios as text. Clone copies the table
 * row by row so the copy owns its rows, and Equals compares the tables cell by cell together with
 * AddLowerAsChord.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Data;

namespace NekoChord
{
    public class ChordSettingModel
    {
        public bool AddLowerAsChord;

        /// <summary>
        /// The column order is set by SetInitialValue: IsFavorite, Name, then Ratio1 to Ratio5. All
        /// reads cells by these positions, so it needs at least seven columns.
        /// </summary>
        public DataTable Settings = new DataTable();

        /// <summary>
        /// Only IsFavorite is typed bool; the other columns are string columns, so ratios are kept
        /// as text.
        /// </summary>
        public void SetInitialValue()
        {
            Settings.Columns.Clear();
            Settings.Columns.Add(new DataColumn("IsFavorite", typeof(bool)));
            Settings.Columns.Add("Name");
            Settings.Columns.Add("Ratio1");
            Settings.Columns.Add("Ratio2");
            Settings.Columns.Add("Ratio3");
            Settings.Columns.Add("Ratio4");
            Settings.Columns.Add("Ratio5");
            AddLowerAsChord = false;
        }

        /// <summary>
        /// Each get builds new objects, so changing them leaves the table as it was until a list is
        /// assigned back through the setter.
        /// </summary>
        public IList<ChordSetting> All
        {
            get
            {
                var result = new List<ChordSetting>();
                foreach (DataRow row in Settings.Rows)
                {
                    bool isFavorite;
                    double ratio1;
                    double ratio2;
                    double ratio3;
                    double ratio4;
                    double ratio5;
                    // A row is skipped unless IsFavorite parses as a bool, Name is non-empty and
                    // Ratio1 parses. Ratios are then taken in column order up to the first cell
                    // that fails to parse, and later cells are ignored: Ratio1 "1", Ratio2 "" and
                    // Ratio3 "1.5" yield Ratios { 1 }.
                    if (bool.TryParse(row[0].ToString(), out isFavorite)
                        && row[1].ToString().Length > 0
                        && double.TryParse(row[2].ToString(), out ratio1))
                    {
                        if (double.TryParse(row[3].ToString(), out ratio2))
                        {
                            if (double.TryParse(row[4].ToString(), out ratio3))
                            {
                                if (double.TryParse(row[5].ToString(), out ratio4))
                                {
                                    if (double.TryParse(row[6].ToString(), out ratio5))
                                    {
                                        result.Add(new ChordSetting
                                        {
                                            Name = row[1].ToString(),
                                            IsFavorite = isFavorite,
                                            Ratios = { ratio1, ratio2, ratio3, ratio4, ratio5 }
                                        });
                                    }
                                    else
                                    {
                                        result.Add(new ChordSetting
                                        {
                                            Name = row[1].ToString(),
                                            IsFavorite = isFavorite,
                                            Ratios = { ratio1, ratio2, ratio3, ratio4 }
                                        });
                                    }
                                }
                                else
                                {
                                    result.Add(new ChordSetting
                                    {
                                        Name = row[1].ToString(),
                                        IsFavorite = isFavorite,
                                        Ratios = { ratio1, ratio2, ratio3 }
                                    });
                                }
                            }
                            else
                            {
                                result.Add(new ChordSetting
                                {
                                    Name = row[1].ToString(),
                                    IsFavorite = isFavorite,
                                    Ratios = { ratio1, ratio2 }
                                });
                            }
                        }
                        else
                        {
                            result.Add(new ChordSetting
                            {
                                Name = row[1].ToString(),
                                IsFavorite = isFavorite,
                                Ratios = { ratio1 }
                            });
                        }
                    }
                }
                return result;
            }
            set
            {
                // Replaces every row. A chord whose Ratios has zero or more than five entries adds
                // no row. Unused ratio cells are written as empty strings, which the getter reads
                // as the end of the list.
                Settings.Rows.Clear();
                foreach (var chord in value)
                {
                    if (chord.Ratios.Count == 1)
                    {
                        Settings.Rows.Add(chord.IsFavorite, chord.Name, ToString(chord.Ratios[0]), "", "", "", "");
                    }
                    else if (chord.Ratios.Count == 2)
                    {
                        Settings.Rows.Add(chord.IsFavorite, chord.Name, ToString(chord.Ratios[0]), ToString(chord.Ratios[1]), "", "", "");
                    }
                    else if (chord.Ratios.Count == 3)
                    {
                        Settings.Rows.Add(chord.IsFavorite, chord.Name, ToString(chord.Ratios[0]), ToString(chord.Ratios[1]), ToString(chord.Ratios[2]), "", "");
                    }
                    else if (chord.Ratios.Count == 4)
                    {
                        Settings.Rows.Add(chord.IsFavorite, chord.Name, ToString(chord.Ratios[0]), ToString(chord.Ratios[1]), ToString(chord.Ratios[2]), ToString(chord.Ratios[3]), "");
                    }
                    else if (chord.Ratios.Count == 5)
                    {
                        Settings.Rows.Add(chord.IsFavorite, chord.Name, ToString(chord.Ratios[0]), ToString(chord.Ratios[1]), ToString(chord.Ratios[2]), ToString(chord.Ratios[3]), ToString(chord.Ratios[4]));
                    }
                }
            }
        }

        /// <summary>
        /// NaN becomes an empty cell, so reading it back ends the ratio list: Ratios { 1, NaN, 1.5
        /// } is stored as "1", "", "1.5" and read back as { 1 }. Other values are formatted in the
        /// current culture, the same culture that double.TryParse uses in the getter.
        /// </summary>
        private static string ToString(double v)
        {
            if (double.IsNaN(v)) return string.Empty;
            return v.ToString();
        }

        public ChordSettingModel Clone()
        {
            return new ChordSettingModel
            {
                Settings = Clone(Settings),
                AddLowerAsChord = AddLowerAsChord,
            };
        }

        private static DataTable Clone(DataTable src)
        {
            // DataTable.Clone copies the columns but no rows. Rows are then added from each source
            // row's values, so the copy's rows are separate from the source's.
            DataTable table = src.Clone();
            table.Rows.Clear();
            foreach (DataRow row in src.Rows)
            {
                table.Rows.Add(row.ItemArray);
            }
            return table;
        }

        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(this, obj)) return true;
            var other = obj as ChordSettingModel;
            if (other == null) return false;
            // Both arguments are DataTable, so this call resolves to the static DataTable overload
            // below rather than to object.Equals(object, object).
            return Equals(other.Settings, Settings)
                && other.AddLowerAsChord == AddLowerAsChord;
        }

        /// <summary>
        /// Returns true only when both tables are non-null, have the same column and row counts,
        /// and match cell by cell by Equals in the same row order. Column names are not compared,
        /// and an unset cell holds DBNull.Value, which equals itself.
        /// </summary>
        public static bool Equals(DataTable left, DataTable right)
        {
            if (left != null && right != null && left.Columns.Count == right.Columns.Count && left.Rows.Count == right.Rows.Count)
            {
                for (int i = 0; i < left.Rows.Count; i++)
                {
                    object[] leftItems = left.Rows[i].ItemArray;
                    object[] rightItems = right.Rows[i].ItemArray;
                    if (leftItems.Length == rightItems.Length)
                    {
                        for (int j = 0; j < leftItems.Length; j++)
                        {
                            if (!leftItems[j].Equals(rightItems[j]))
                            {
                                return false;
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses only the names and ratio counts of the rows that All parses. Tables that Equals
        /// calls equal parse to the same chords, so they hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            int result = 0;
            foreach (ChordSetting chord in All)
            {
                result ^= chord.Name.GetHashCode() ^ chord.Ratios.Count;
            }
            return result;
        }
    }

    /// <summary>
    /// One chord preset, as read from or written to a table row; Ratios holds one to five values
    /// when it comes from ChordSettingModel.All.
    /// </summary>
    public class ChordSetting
    {
        public bool IsFavorite;
        public string Name = "";
        public IList<double> Ratios = new List<double>();
    }
}
