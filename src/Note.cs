/*
 * A single note with its key, volume and selected flag, which can be set only through the
 * constructor or SetInitialValue. It offers three comparisons of different reach: Equals checks
 * all three fields, OperationContentEquals checks key and volume, and VerificationContentEquals
 * checks the key alone. Part calls the matching one slot by slot.
 */
namespace NekoChord
{
	/// <summary>音符を示すデータ</summary>
	public class Note
	{
		/// <summary>音階</summary>
		public int Key { get; private set; }
		/// <summary>音量（0-127）</summary>
		public int Volume { get; private set; }
		/// <summary>選択状態かどうか</summary>
		public bool Selected { get; private set; }


		/// <summary>コンストラクタ</summary>
		/// <param name="key">初期値（キー）</param>
		/// <param name="volume">初期値（ボリューム）</param>
		/// <param name="selected">初期値（選択状態）</param>
		public Note(int key, int volume, bool selected)
		{
			Key = key;
			Volume = volume;
			Selected = selected;
		}

		/// <summary>初期値に戻す</summary>
		public void SetInitialValue()
		{
			// Reset restores key 48 and volume 10 on this same instance.
			Key = 48;
			Volume = 10;
			Selected = false;
		}

		/// <summary>クローンを取得する</summary>
		/// <returns>クローン</returns>
		public Note Clone() => new Note(Key, Volume, Selected);

		/// <summary>等価かどうかを確認する</summary>
		/// <param name="obj">比較対象</param>
		/// <returns>比較結果</returns>
		public override bool Equals(object obj)
		{
			// The hash uses only the key, which all three comparisons check, so notes that compare
			// equal in any of them hash alike.
			if(this == obj) { return true; }

			var o = obj as Note;
			if(o == null) { return false; }

			return o.Key == Key && o.Volume == Volume && o.Selected == Selected;
		}

		/// <summary>検証処理に影響する要素のみ比較する</summary>
		/// <param name="target">比較対象</param>
		/// <returns>比較結果</returns>
		public bool VerificationContentEquals(Note target)
		{
			if(this == target) { return true; }

			// Only the key matters to verification, and volume and selection are ignored.
			return target.Key == Key;
		}

		/// <summary>音楽の表現に影響する要素のみ比較する</summary>
		/// <param name="target">比較対象</param>
		/// <returns>比較結果</returns>
		public bool OperationContentEquals(Note target)
		{
			if(this == target) { return true; }

			// Selection is ignored, so selecting a note does not count as a musical change.
			return target.Key == Key && target.Volume == Volume;
		}

		/// <summary>ハッシュコードを取得する</summary>
		/// <returns>ハッシュコード</returns>
		public override int GetHashCode() => Key.GetHashCode();

		/// <summary>表示名称を取得する</summary>
		/// <returns>表示名称</returns>
		public override string ToString() => Pitch.ToName(Key) + " in oct." + Pitch.ToOcturve(Key).ToString();
	}
}
