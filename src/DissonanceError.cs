/*
 * Records one dissonance finding as a message plus the two note locations involved. Reset, Clone
 * and Equals all work through Location's own methods, so the two positions are reset in place,
 * deep-copied and compared by value.
 */
namespace NekoChord
{
	/// <summary>和音違いのエラーを示すデータ</summary>
	public class DissonanceError
	{
		/// <summary>メッセージ</summary>
		public string Message = string.Empty;

		/// <summary>音符１</summary>
		public Location Note1 = new Location();

		/// <summary>音符２</summary>
		public Location Note2 = new Location();

		/// <summary>初期値に戻す</summary>
		public void SetInitialValue()
		{
			Message = string.Empty;
			Note1.SetInitialValue();
			Note2.SetInitialValue();
		}

		/// <summary>クローンを取得する</summary>
		/// <returns>クローン</returns>
		public DissonanceError Clone() => new DissonanceError()
		{
			Message = Message,
			Note1 = Note1.Clone(),
			Note2 = Note2.Clone(),
		};

		/// <summary>等価かどうかを確認する</summary>
		/// <param name="obj">比較対象</param>
		/// <returns>比較結果</returns>
		public override bool Equals(object obj)
		{
			if(this == obj) { return true; }

			var o = obj as DissonanceError;
			if(o == null) { return false; }

			// Note1 and Note2 are matched position by position, so the same pair stored in swapped
			// order is not equal.
			return o.Message == Message && o.Note1.Equals(Note1) && o.Note2.Equals(Note2);
		}

		/// <summary>ハッシュコードを取得する</summary>
		/// <returns>ハッシュコード</returns>
		public override int GetHashCode() => Message.GetHashCode() ^ Note1.GetHashCode() ^ Note2.GetHashCode();
	}
}
