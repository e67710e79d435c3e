using System;
using System.Reflection;


namespace NekoChord {
	#region OrderAttribute クラス

	/// <summary>
	/// 列挙型のメンバーを正しい順に並び替えるために、この属性をメンバーに付与する必要があります。
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	sealed class OrderAttribute : Attribute {
		#region プロパティー

		/// <summary>
		/// 列挙型メンバーが持つ、順番に並び替えることが可能なインデックスを取得します。
		/// </summary>
		public int Value { get; set; }

		#endregion
	}

	#endregion

	#region EnumExtensionクラス

	static class EnumExtension {
		#region 公開メソッド

		/// <summary>
		/// 指定した列挙型メンバーのOrderAttributeが持つ値を返します。
		/// </summary>
		/// <param name="enum">値を返したい、列挙型メンバー。</param>
		/// <returns>列挙型メンバーが持つ、順番に並び替えることが可能なインデックス。</returns>

		public static int GetOrder(this Enum @enum) {
			// Every member needs an Order attribute; without one this call throws.
			return @enum.GetType().GetField(@enum.ToString()).GetCustomAttribute<OrderAttribute>().Value;
		}

		#endregion
	}

	#endregion

	#region NoteType列挙型

	/// <summary>
	/// Values are lengths with a whole note as 384. Dotted ones are 1.5 times plain, e.g. Quarter
	/// 96 and DottedQuarter 144, and Twelfth is 384 / 12 = 32.
	/// </summary>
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

		[Order(Value = 7)]
		Twelfth = 32,

		[Order(Value = 8)]
		TwentyFourth = 16,

		[Order(Value = 9)]
		FortyEighth = 8,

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
