/*
 * Carries the keyboard view's state: which notes to emphasise, the favourites filter, the list of
 * suggested chords and the keys being edited. Clone copies each suggestion and the key list so the
 * copy can change independently, and Equals compares the suggestions in order.
 */
using System.Collections.Generic;
using System.Linq;

namespace NekoChord
{
	/// <summary>鍵盤に与えるデータの一覧</summary>
	public class KeyboardModel
	{
		/// <summary>どの音を発音するかを強調表示する</summary>
		public DisplayMode DisplayMode;
		/// <summary>お気に入りのみ絞り込む</summary>
		public bool IsFavoriteOnly;
		/// <summary>候補となる和音の一覧</summary>
		public IList<SuggestionResult> SuggestionResults = new List<SuggestionResult>();
		/// <summary>編集中のキー一覧</summary>
		public IList<int> EditingKeys = new List<int>();


		/// <summary>初期値に戻す</summary>
		public void SetInitialValue()
		{
			DisplayMode = DisplayMode.Intersect;
			IsFavoriteOnly = false;
			SuggestionResults.Clear();
			EditingKeys.Clear();
		}

		/// <summary>クローンを作成する</summary>
		/// <returns>クローン</returns>
		public KeyboardModel Clone()
		{
			var clone = new KeyboardModel() { DisplayMode = DisplayMode, IsFavoriteOnly = IsFavoriteOnly };

			clone.SuggestionResults.Clear();
			// Each suggestion is cloned, and EditingKeys gets a new list holding the same values.
			foreach(var x in SuggestionResults) { clone.SuggestionResults.Add(x.Clone()); }
			clone.EditingKeys = new List<int>(EditingKeys);

			return clone;
		}

		/// <summary>等価かどうかを確認する</summary>
		/// <param name="obj">比較対象</param>
		/// <returns>比較結果</returns>
		public override bool Equals(object obj)
		{
			if(this == obj) { return true; }

			var o = obj as KeyboardModel;
			if(o == null) { return false; }

			if(o.DisplayMode == DisplayMode && o.IsFavoriteOnly == IsFavoriteOnly
				&& o.SuggestionResults.Count == SuggestionResults.Count)
			{
				for(int i = 0;i < o.SuggestionResults.Count;i++)
				{
					if(!o.SuggestionResults[i].Equals(SuggestionResults[i])) { return false; }
				}

				// EditingKeys must also match in the same order.
				if(!o.EditingKeys.SequenceEqual(EditingKeys)) { return false; }
				return true;
			}

			return false;
		}

		/// <summary>ハッシュコードを取得する</summary>
		/// <returns>ハッシュコード</returns>
		public override int GetHashCode()
		{
			// Only the first suggestion feeds the hash, and EditingKeys does not feed it at all;
			// equal models still agree on these, so the hash stays consistent with Equals.
			var hash = DisplayMode.GetHashCode() ^ IsFavoriteOnly.GetHashCode();

			if(SuggestionResults.Count > 0)
			{
				hash = hash ^ SuggestionResults.First().GetHashCode();
			}

			return hash;
		}
	}
}
