/*
 * Note lengths whose values share a unit in which a whole note is 384, with Order attributes
 * giving a display order from 0 to 16.
 */
using System;
using System.Reflection;


namespace NekoChord {
	#region NoteType列挙型

	public enum NoteType {
		[Order(Value = 0)]
		Whole = 384,

		[Order(Value = 1)]
		Half = 192,

		[Order(Value = 2)]
		Quarter = 96,

		[Order(Value = 3)]
		Eighth = 48,

		[Order(Value = 4)]
		Sixteenth = 24,

		[Order(Value = 5)]
		ThirtySecond = 12,

		[Order(Value = 6)]
		SixtyFourth = 6,

		/// <summary>
		/// Twelfth, TwentyFourth and FortyEighth are 384 divided by 12, 24 and 48, outside the
		/// halving run above.
		/// </summary>
		[Order(Value = 7)]
		Twelfth = 32,

		[Order(Value = 8)]
		TwentyFourth = 16,

		[Order(Value = 9)]
		FortyEighth = 8,

		/// <summary>
		/// Each dotted value is 1.5 times its plain one, e.g. DottedWhole 576 = 384 × 1.5.
		/// </summary>
		[Order(Value = 10)]
		DottedWhole = 576,

		[Order(Value = 11)]
		DottedHalf = 288,

		[Order(Value = 12)]
		DottedQuarter = 144,

		[Order(Value = 13)]
		DottedEighth = 72,

		[Order(Value = 14)]
		DottedSixteenth = 36,

		[Order(Value = 15)]
		DottedThirtySecond = 18,

		[Order(Value = 16)]
		DottedSixtyFourth = 9

	}

	#endregion
}
