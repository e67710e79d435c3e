/*
 * A colour made of three bytes, each from 0 to 255. Reset gives black (0, 0, 0), and Clone and
 * Equals copy and compare all three channels, which Part and Highlight rely on to compare colours
 * by value.
 */
namespace NekoChord
{
	/// <summary>色を示すデータ</summary>
	public class Rgb
	{
		/// <summary>赤</summary>
		public byte R;
		/// <summary>緑</summary>
		public byte G;
		/// <summary>青</summary>
		public byte B;


		/// <summary>初期値に戻す</summary>
		public void SetInitialValue()
		{
			R = 0;
			G = 0;
			B = 0;
		}

		/// <summary>クローンを作成する</summary>
		/// <returns>クローン</returns>
		public Rgb Clone() => new Rgb() { R = R, G = G, B = B };

		/// <summary>等価かどうかを確認する</summary>
		/// <param name="obj">比較対象</param>
		/// <returns>比較結果</returns>
		public override bool Equals(object obj)
		{
			if(this == obj) { return true; }

			var o = obj as Rgb;
			if(o == null) { return false; }

			// All three channels must match.
			return o.R == R && o.G == G && o.B == B;
		}

		/// <summary>ハッシュコードを取得する</summary>
		/// <returns>ハッシュコード</returns>
		public override int GetHashCode() => R.GetHashCode() ^ G.GetHashCode() ^ B.GetHashCode();
	}
}
