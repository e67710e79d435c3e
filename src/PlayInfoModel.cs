/*
 * Holds the detection mode used for playback information. SetInitialValue restores Auto, Clone
 * copies the mode, and Equals and the hash both depend on that one field.
 */
namespace NekoChord
{
	/// <summary>演奏情報を示すデータ</summary>
	public class PlayInfoModel
	{
		/// <summary>どのような検出方法を利用するか</summary>
		public DetectionMode Mode;


		/// <summary>初期値に戻す</summary>
		public void SetInitialValue() => Mode = DetectionMode.Auto;

		/// <summary>クローンを取得する</summary>
		/// <returns>クローン</returns>
		public PlayInfoModel Clone() => new PlayInfoModel() { Mode = Mode };

		/// <summary>等価かどうかを確認する</summary>
		/// <param name="obj">比較対象</param>
		/// <returns>比較結果</returns>
		public override bool Equals(object obj)
		{
			if(this == obj) { return true; }

			var o = obj as PlayInfoModel;
			if(o == null) { return false; }

			return o.Mode == Mode;
		}

		/// <summary>ハッシュコードを取得する</summary>
		/// <returns>ハッシュコード</returns>
		public override int GetHashCode() => Mode.GetHashCode();
	}
}
