/*
 * Holds the chord shown in the property view (function, name and keys) together with the detection
 * options used with it: lowest note as root, the volume threshold for ignoring notes, octave
 * checking and loudness. SetInitialValue resets it in place, Clone gives the copy its own key
 * list, and Equals compares every field.
 */
using System.Collections.Generic;
using System.Linq;

namespace NekoChord
{
	/// <summary>和音のプロパティ表示関連の情報を示すデータ</summary>
	public class ChordPropertyModel
	{
		/// <summary>機能</summary>
		public ChordFunction Function;
		/// <summary>和音</summary>
		public string Name = string.Empty;
		/// <summary>キー</summary>
		public IList<int> Keys = new List<int>();

		/// <summary>最も低い音を根音に利用する</summary>
		public bool UseLowestAsRoot;
		/// <summary>無視する閾値音量</summary>
		public int IgnoreThresholdVolume;
		/// <summary>完全８度を発見対象とする</summary>
		public bool CheckPerfect8th;
		/// <summary>音量</summary>
		public double Loudness;

		/// <summary>初期値に戻す</summary>
		public void SetInitialValue()
		{
			Function = ChordFunction.Non;
			Name = "---";
			// The same Keys list instance is kept and only emptied, so anything holding a
			// reference to it sees it cleared.
			Keys.Clear();

			UseLowestAsRoot = true;
			IgnoreThresholdVolume = 3;
			CheckPerfect8th = false;
			Loudness = 0;
		}

		/// <summary>クローンを作成する</summary>
		/// <returns>クローン</returns>
		public ChordPropertyModel Clone() => new ChordPropertyModel()
		{
			Function = Function,
			Name = Name,
			Keys = new List<int>(Keys),
			UseLowestAsRoot = UseLowestAsRoot,
			IgnoreThresholdVolume = IgnoreThresholdVolume,
			CheckPerfect8th = CheckPerfect8th,
			Loudness = Loudness
		};

		/// <summary>等価かどうかを確認する</summary>
		/// <param name="obj">比較対象</param>
		/// <returns>比較結果</returns>
		public override bool Equals(object obj)
		{
			if(this == obj) { return true; }

			var o = obj as ChordPropertyModel;
			if(o == null) { return false; }

			// Keys must match element by element in the same order, so {60, 64} and {64, 60}
			// differ, and Loudness is compared as an exact double. The hash uses only the key
			// count, which stays consistent with this ordered check.
			return o.Function == Function && o.Name == Name && o.Keys.SequenceEqual(Keys)
				&& o.UseLowestAsRoot == UseLowestAsRoot && o.IgnoreThresholdVolume == IgnoreThresholdVolume
				&& o.CheckPerfect8th == CheckPerfect8th && o.Loudness == Loudness;
		}

		/// <summary>ハッシュコードを取得する</summary>
		/// <returns>ハッシュコード</returns>
		public override int GetHashCode() => Function.GetHashCode() ^ Name.GetHashCode() ^ Keys.Count.GetHashCode()
			^ UseLowestAsRoot.GetHashCode() ^ IgnoreThresholdVolume.GetHashCode()
			^ CheckPerfect8th.GetHashCode() ^ Loudness.GetHashCode();

	}
}
