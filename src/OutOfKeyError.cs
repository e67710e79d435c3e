/*
 * Records one note that strays from the key, as a message and the note's location. Reset works on
 * the same Location instance, Clone copies it, and Equals compares it by value along with the
 * message.
 */
namespace NekoChord
{
	/// <summary>調整からのずれを示すエラー</summary>
	public class OutOfKeyError
	{
		/// <summary>エラーを出力する文章</summary>
		public string Message = string.Empty;

		/// <summary>対象となる音符の位置</summary>
		public Location Note = new Location();

		/// <summary>初期値に戻す</summary>
		public void SetInitialValue()
		{
			Message = string.Empty;
			Note.SetInitialValue();
		}

		/// <summary>クローンを取得する</summary>
		/// <returns>クローン</returns>
		public OutOfKeyError Clone() => new OutOfKeyError() { Message = Message, Note = Note.Clone() };

		/// <summary>等価かどうかを確認する</summary>
		/// <param name="obj">比較対象</param>
		/// <returns>比較結果</returns>
		public override bool Equals(object obj)
		{
			if(this == obj) { return true; }

			var o = obj as OutOfKeyError;
			if(o == null) { return false; }

			// Both the message text and the location must match.
			return o.Message == Message && o.Note.Equals(Note);
		}

		/// <summary>ハッシュコードを取得する</summary>
		/// <returns>ハッシュコード</returns>
		public override int GetHashCode() => Message.GetHashCode() ^ Note.GetHashCode();
	}
}
