/*
 * Dialog that lets the user pick a note length from a combo box and reports the chosen index and
 * whether OK was pressed.
 */
using System;
using System.Linq;
using System.Windows;

namespace NekoChord.Legacy {
	/// <summary>
	/// VersionConvertWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class VersionConvertWindow : Window
	{
		#region 公開メソッド

		public VersionConvertWindow() {
			InitializeComponent();

			foreach (NoteType noteType in Enum.GetValues(typeof(NoteType)).Cast<NoteType>().OrderBy(t => t.GetOrder())) {
				// DottedWhole is left out, so combo indexes past its place in the order are
				// shifted down by one.
				if (noteType != NoteType.DottedWhole)
					comboLength.Items.Add(NoteNameTable.Contents[noteType]);
			}
			comboLength.SelectedIndex = 0;

			buttonOk.Click += delegate {
				// Length holds the combo index, not a NoteType value.
				this.Length = comboLength.SelectedIndex;
				Close();
				SuccessfullyClosed = true;
			};
			buttonCancel.Click += delegate {
				Close();
				SuccessfullyClosed = false;
			};
			// Closing by any other route, such as the title bar, leaves SuccessfullyClosed false.
			this.Closed += delegate {
				SuccessfullyClosed = false;
			};
		}

		#endregion

		#region クラス変数

		internal int Length;
		internal bool SuccessfullyClosed;

		#endregion
	}
}
