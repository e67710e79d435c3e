/*
 * Keeps progression presets in a DataTable whose Chords column holds, per row, a nested
 * DetailDataTable with one row per chord and up to seven key cells. The All getter parses these
 * tables into ProgressionPrimitive objects and drops empty chords and progressions; the setter
 * writes them back as text. Clone copies both the outer rows and each nested table, and Equals
 * walks both levels cell by cell together with SelectedIndex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace NekoChord
{
    public class ProgressionSettingModel
    {
        public int SelectedIndex;

        public DataTable Settings = new DataTable();

        /// <summary>
        /// Sets the three columns that the rest of the class reads by position: Name at 0,
        /// Description at 1 and the nested chord table at 2.
        /// </summary>
        public void SetInitialValue()
        {
            Settings.Columns.Clear();
            Settings.Columns.Add("Name");
            Settings.Columns.Add("Description");
            Settings.Columns.Add("Chords", typeof(DetailDataTable));
            SelectedIndex = -1;
        }

        /// <summary>
        /// The nested table for one progression. Each row is one chord, with its keys in Key1 to
        /// Key7 as strings and empty strings in unused cells.
        /// </summary>
        public class DetailDataTable : DataTable
        {
            public DetailDataTable()
            {
                this.Columns.Add("Key1");
                this.Columns.Add("Key2");
                this.Columns.Add("Key3");
                this.Columns.Add("Key4");
                this.Columns.Add("Key5");
                this.Columns.Add("Key6");
                this.Columns.Add("Key7");
            }
        }

        public IList<ProgressionPrimitive> All
        {
            get
            {
                var result = new List<ProgressionPrimitive>();
                foreach (DataRow row in Settings.Rows)
                {
                    string name = row[0].ToString();
                    string description = row[1].ToString();
                    var chords = new List<ProgressionChord>();
                    foreach (DataRow detailRow in (row[2] as DetailDataTable).Rows)
                    {
                        var keys = new List<int>();
                        // Cells that do not parse as int, such as empty strings, are skipped
                        // without ending the row, so "3", "", "5" gives keys { 3, 5 }.
                        foreach (object key in detailRow.ItemArray)
                        {
                            int r;
                            if (int.TryParse(key.ToString(), out r))
                            {
                                keys.Add(r);
                            }
                        }
                        // Chord rows with no parsable key are dropped, and below, progressions
                        // left with no chord are dropped too, so All can return fewer items than
                        // Settings has rows.
                        if (keys.Count > 0)
                        {
                            chords.Add(new ProgressionChord
                            {
                                Keys = keys
                            });
                        }
                    }
                    if (chords.Count > 0)
                    {
                        result.Add(new ProgressionPrimitive
                        {
                            Name = name,
                            Description = description,
                            Chords = chords
                        });
                    }
                }
                return result;
            }
            set
            {
                // Replaces every row. Each chord fills its cells from Key1 in key order and leaves
                // the rest as empty strings, so keys { 60, 64, 67 } become "60", "64", "67"
                // followed by four empty cells.
                Settings.Rows.Clear();
                foreach (var p in value)
                {
                    var details = new DetailDataTable();
                    foreach (var chord in p.Chords)
                    {
                        object[] row = new object[] { "", "", "", "", "", "", "" };
                        for (int i = 0; i < chord.Keys.Count; i++)
                        {
                            row[i] = chord.Keys[i].ToString();
                        }
                        details.Rows.Add(row);
                    }
                    Settings.Rows.Add(p.Name, p.Description, details);
                }
            }
        }

        public ProgressionSettingModel Clone()
        {
            return new ProgressionSettingModel
            {
                Settings = Clone(Settings),
                SelectedIndex = SelectedIndex,
            };
        }

        /// <summary>
        /// An outer row's ItemArray holds a reference to its nested table, so each nested table is
        /// cloned and refilled here. Copying only the outer values would leave the source and the
        /// copy sharing the same chord rows.
        /// </summary>
        private static DataTable Clone(DataTable src)
        {
            DataTable table = src.Clone();
            table.Rows.Clear();
            foreach (DataRow row in src.Rows)
            {
                DataTable details = row.ItemArray[2] as DataTable;
                DataTable detailClone = details.Clone();
                foreach (DataRow detailRow in details.Rows)
                {
                    detailClone.Rows.Add(detailRow.ItemArray);
                }
                table.Rows.Add(row.ItemArray[0], row.ItemArray[1], detailClone);
            }
            return table;
        }

        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(this, obj)) return true;
            var other = obj as ProgressionSettingModel;
            if (other == null) return false;
            // Both arguments are DataTable, so this call resolves to the static overload below.
            return Equals(other.Settings, Settings)
                && other.SelectedIndex == SelectedIndex;
        }

        /// <summary>
        /// Returns true when both tables are non-null and have equal column and row counts, every
        /// cell but the last matches by Equals, and the last cells, read as DetailDataTable, have
        /// equal counts and equal cells row by row in order.
        /// </summary>
        public static bool Equals(DataTable left, DataTable right)
        {
            if (left != null && right != null && left.Columns.Count == right.Columns.Count && left.Rows.Count == right.Rows.Count)
            {
                for (int i = 0; i < left.Rows.Count; i++)
                {
                    object[] leftCells = left.Rows[i].ItemArray;
                    object[] rightCells = right.Rows[i].ItemArray;
                    if (leftCells.Length == rightCells.Length)
                    {
                        for (int j = 0; j < leftCells.Length - 1; j++)
                        {
                            if (!leftCells[j].Equals(rightCells[j]))
                            {
                                return false;
                            }
                        }
                        var leftChords = leftCells[leftCells.Length - 1] as DetailDataTable;
                        var rightChords = rightCells[rightCells.Length - 1] as DetailDataTable;
                        if (leftChords.Columns.Count == rightChords.Columns.Count && leftChords.Rows.Count == rightChords.Rows.Count)
                        {
                            for (int j = 0; j < leftChords.Rows.Count; j++)
                            {
                                object[] leftDetailCells = leftChords.Rows[j].ItemArray;
                                object[] rightDetailCells = rightChords.Rows[j].ItemArray;
                                if (leftDetailCells.Length == rightDetailCells.Length)
                                {
                                    for (int k = 0; k < leftDetailCells.Length; k++)
                                    {
                                        if (!leftDetailCells[k].Equals(rightDetailCells[k]))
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
                        }
                        else
                        {
                            return false;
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
        /// Uses SelectedIndex and the parsed names and descriptions only. Chords are left out,
        /// which is allowed, since Equals compares everything these values are read from.
        /// </summary>
        public override int GetHashCode()
        {
            int result = SelectedIndex.GetHashCode();
            foreach (ProgressionPrimitive p in this.All)
            {
                result ^= p.Name.GetHashCode() ^ p.Description.GetHashCode();
            }
            return result;
        }
    }
}
