/*
 * Identifies a note position by part index and tick, and converts it to and from a text ID of the
 * form location_part_tick. Equals compares both numbers, which lets DissonanceError and
 * OutOfKeyError compare positions by value.
 */
namespace NekoChord
{
	/// <summary>音符の配置状況を示すデータ</summary>
	public class Location
	{
		/// <summary>パートの位置</summary>
		public int Part;
		/// <summary>開始位置</summary>
		public int Tick;


		/// <summary>初期値に戻す</summary>
		public void SetInitialValue()
		{
			Part = 0;
			Tick = 0;
		}

		/// <summary>クローンを作成する</summary>
		/// <returns>クローン</returns>
		public Location Clone() => new Location() { Part = Part, Tick = Tick };

		/// <summary>等価かどうかを確認する</summary>
		/// <param name="obj">比較対象</param>
		/// <returns>比較結果</returns>
		public override bool Equals(object obj)
		{
			if(this == obj) { return true; }

			var o = obj as Location;
			if(o == null) { return false; }

			return o.Part == Part && o.Tick == Tick;
		}

		/// <summary>ハッシュコードを取得する</summary>
		/// <returns>ハッシュコード</returns>
		public override int GetHashCode() => Part.GetHashCode() ^ Tick.GetHashCode();

		/// <summary>IDに変換する</summary>
		/// <returns>ID</returns>
		public string ToID() => "location_" + Part.ToString() + "_" + Tick.ToString();

		/// <summary>IDから位置を復元する</summary>
		/// <param name="s">ID</param>
		/// <returns>位置</returns>
		public static Location FromID(string s)
		{
			// "location_2_96" splits into three pieces, giving Part 2 and Tick 96. Any other
			// number of pieces throws InvalidOperationException, and a non-numeric piece makes
			// int.Parse throw.
			var ss = s.Split('_');
			if(ss.Length == 3) { return new Location() { Part = int.Parse(ss[1]), Tick = int.Parse(ss[2]) }; }
			else { throw new System.InvalidOperationException(); }
		}
	}
}
