/*
 * Describes a time signature as a numerator and denominator pair and converts it to ticks per bar.
 * Clone and Equals treat two beats as the same when both parts match, which lets Score compare its
 * tick-keyed beat changes by value.
 */
namespace NekoChord
{
	/// <summary>拍子を示すデータ</summary>
	public class Beat
	{
		/// <summary>拍子や拍子の定義で使う分子</summary>
		public Numerator Numerator;
		/// <summary>拍子や拍子の定義で使う分母</summary>
		public Denominator Denominator;

		/// <summary>初期値に戻す</summary>
		public void SetInitialValue()
		{
			Numerator = Numerator._4;
			Denominator = Denominator._4;
		}

		/// <summary>クローンを取得する</summary>
		/// <returns>クローン</returns>
		public Beat Clone() => new Beat() { Numerator = Numerator, Denominator = Denominator };

		/// <summary>等価かどうかを確認する</summary>
		/// <param name="obj">比較対象</param>
		/// <returns>比較結果</returns>
		public override bool Equals(object obj)
		{
			// The same instance short-circuits before the type check.
			if(this == obj) { return true; }

			var o = obj as Beat;
			if(o == null) { return false; }

			return o.Numerator == Numerator && o.Denominator == Denominator;
		}

		/// <summary>ハッシュコードを取得する</summary>
		/// <returns>ハッシュコード</returns>
		public override int GetHashCode() => Numerator.GetHashCode() ^ Denominator.GetHashCode();

		/// <summary>拍子の状態に基づく小節あたりの刻み数での表現に変換する</summary>
		/// <returns>小節あたりの刻み数</returns>
		/// <remarks>全音符を384刻みとし、分母が倍になる毎に１拍の刻み数が半分になる</remarks>
		public int ToBarSizeInTick()
		{
			int bar;
			switch(Denominator)
			{
				case Denominator._1: bar = 384; break;
				case Denominator._2: bar = 192; break;
				case Denominator._4: bar = 96; break;
				case Denominator._8: bar = 48; break;
				case Denominator._16: bar = 24; break;
				case Denominator._32: bar = 12; break;
				case Denominator._64: bar = 6; break;
				// Any denominator outside the seven listed cases, such as an integer cast to the
				// enum, has no tick size and throws.
				default: throw new System.InvalidOperationException();
			}
			// Per-beat ticks are multiplied by the numerator's integer value; for Denominator._4
			// with a value of 3 this gives 96 × 3 = 288.
			return bar * (int)Numerator;
		}
	}
}
