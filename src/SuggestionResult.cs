/*
 * One suggested chord, with its name, favourite flag and the keys that make it up. Clone copies
 * the keys into the new instance's own list, and Equals compares name, flag and keys in order,
 * which KeyboardModel relies on when comparing its suggestion lists.
 */
using System.Collections.Generic;

namespace NekoChord
{
	/// <summary>対応を示す行単位のデータ</summary>
	public class SuggestionResult
	{
		/// <summary>お気に入りの和音かどうか</summary>
		public bool IsFavorite;
		/// <summary>和音の名称</summary>
		public string ChordName = string.Empty;
		/// <summary>和音を構成するキー</summary>
		public IList<int> ConstituentKeys = new List<int>();


		/// <summary>初期値に戻す</summary>
		public void SetInitialValue()
		{
			ChordName = string.Empty;
			IsFavorite = false;
			ConstituentKeys.Clear();
		}

		/// <summary>クローンを作成する</summary>
		/// <returns>クローン</returns>
		public SuggestionResult Clone()
		{
			var clone = new SuggestionResult()
			{
				ChordName = ChordName,
				IsFavorite = IsFavorite
			};

			// Copying key by key gives the clone a separate list, so adding or removing keys on
			// one side does not affect the other.
			clone.ConstituentKeys.Clear();
			foreach(var x in ConstituentKeys) { clone.ConstituentKeys.Add(x); }

			return clone;
		}

		/// <summary>等価かどうかを確認する</summary>
		/// <param name="obj">比較対象</param>
		/// <returns>比較結果</returns>
		public override bool Equals(object obj)
		{
			if(this == obj) { return true; }

			var o = obj as SuggestionResult;
			if(o == null) { return false; }

			// Keys must match position by position, so the same keys in a different order are not
			// equal.
			if(o.ChordName == ChordName && o.IsFavorite == IsFavorite
				&& o.ConstituentKeys.Count == ConstituentKeys.Count)
			{
				for(int i = 0;i < o.ConstituentKeys.Count;i++)
				{
					if(o.ConstituentKeys[i] != ConstituentKeys[i]) { return false; }
				}

				return true;
			}

			return false;
		}

		/// <summary>ハッシュコードを取得する</summary>
		/// <returns>ハッシュコード</returns>
		public override int GetHashCode()
		{
			// Every key is XORed in, so order does not affect the hash, which stays consistent
			// with the ordered Equals.
			var hash = ChordName.GetHashCode() ^ IsFavorite.GetHashCode();
			foreach(var x in ConstituentKeys)
			{
				hash = hash ^ x.GetHashCode();
			}

			return hash;
		}
	}
}
