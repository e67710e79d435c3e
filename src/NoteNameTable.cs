using System.Collections.Generic;
using System.Linq;

namespace NekoChord
{
	/// <summary>音符の種類と表示名の対応表</summary>
	public static class NoteNameTable
	{
		/// <summary>音符の種類ごとの表示名</summary>
		public static readonly IDictionary<NoteType, string> Contents = new Dictionary<NoteType, string>
		{
			{ NoteType.Whole, Properties.Resources.WholeNote },
			{ NoteType.Half, Properties.Resources.HalfNote },
			{ NoteType.Quarter, Properties.Resources.QuarterNote },
			{ NoteType.Eighth, Properties.Resources._8thNote },
			{ NoteType.Sixteenth, Properties.Resources._16thNote },
			{ NoteType.ThirtySecond, Properties.Resources._32ndNote },
			{ NoteType.SixtyFourth, Properties.Resources._64thNote },
			{ NoteType.Twelfth, Properties.Resources._12thNote },
			{ NoteType.TwentyFourth, Properties.Resources._24thNote },
			{ NoteType.FortyEighth, Properties.Resources._48thNote },
			{ NoteType.DottedWhole, Properties.Resources.DottedWholeNote },
			{ NoteType.DottedHalf, Properties.Resources.DottedHalfNote },
			{ NoteType.DottedQuarter, Properties.Resources.DottedQuarterNote },
			{ NoteType.DottedEighth, Properties.Resources.Dotted8thNote },
			{ NoteType.DottedSixteenth, Properties.Resources.Dotted16thNote },
			{ NoteType.DottedThirtySecond, Properties.Resources.Dotted32ndNote },
			{ NoteType.DottedSixtyFourth, Properties.Resources.Dotted64thNote },
		};

		/// <summary>表示名を取得する</summary>
		public static string ToName(NoteType type) => Contents[type];

		/// <summary>表示名から音符の種類を取得する</summary>
		public static NoteType ToType(string name) => Contents.First(pair => pair.Value == name).Key;
	}
}
