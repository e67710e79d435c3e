/*
 * Describes one highlighted span as a key row, start, length, colour and name. Reset, Clone and
 * Equals handle the colour through Rgb's own methods, so it is reset in place, copied and compared
 * by value.
 */
namespace NekoChord
{
	/// <summary>ハイライトを示すデータ</summary>
	public class Highlight
	{
		/// <summary>キー位置</summary>
		public int Key;
		/// <summary>開始位置</summary>
		public int Start;
		/// <summary>長さ</summary>
		public int Length;
		/// <summary>色</summary>
		public Rgb Color = new Rgb();
		/// <summary>名称</summary>
		public string Name = string.Empty;

		/// <summary>初期値に戻す</summary>
		public void SetInitialValue()
		{
			// Reset uses -1 for the key, while a freshly constructed Highlight has 0 until this is
			// called.
			Key = -1;
			Start = 0;
			Length = 0;
			Color.SetInitialValue();
			Name = string.Empty;
		}

		/// <summary>クローンを作成する</summary>
		/// <returns>クローン</returns>
		public Highlight Clone() => new Highlight()
		{
			Key = Key,
			Start = Start,
			Length = Length,
			Color = Color.Clone(),
			Name = Name
		};

		/// <summary>等価かどうかを確認する</summary>
		/// <param name="obj">比較対象</param>
		/// <returns>比較結果</returns>
		public override bool Equals(object obj)
		{
			if(this == obj) { return true; }

			var o = obj as Highlight;
			if(o == null) { return false; }

			// All five fields must match, with the colour compared by value.
			return o.Key == Key && o.Start == Start && o.Length == Length && o.Color.Equals(Color) && o.Name == Name;
		}

		/// <summary>ハッシュコードを取得する</summary>
		/// <returns>ハッシュコード</returns>
		public override int GetHashCode()
			=> Key.GetHashCode() ^ Start.GetHashCode() ^ Length.GetHashCode() ^ Color.GetHashCode() ^ Name.GetHashCode();
	}
}
