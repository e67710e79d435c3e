/*
 * Holds the options for score verification. These cover whether to look for dissonance and how
 * combinations are checked, four checks for consecutive and hidden octaves and fifths, a volume
 * threshold for ignoring notes, and the out-of-key check. All fields are plain values, so Clone
 * produces a fully independent copy, and Equals and the hash cover all eight fields.
 */
namespace NekoChord
{
	/// <summary>検証設定を示すデータ</summary>
	public class VerificationSettingModel
	{
		/// <summary>和音間違いの発見</summary>
		public bool CheckDissonance;
		/// <summary>確認方式</summary>
		public VerificationType VerificationType;
		/// <summary>連続する同音程の発見「ユニゾン」</summary>
		public bool CheckConsecutive8th;
		/// <summary>連続する完全５度の発見</summary>
		public bool CheckConsecutive5th;
		/// <summary>隠れ連続の発見（同時に変化する同音程の発見）「ユニゾン」</summary>
		public bool CheckHidden8th;
		/// <summary>隠れ連続の発見（同時に変化する完全５度の発見）</summary>
		public bool CheckHidden5th;
		/// <summary>無視する閾値音量</summary>
		public int IgnoreThresholdVolume;

		/// <summary>調整から外れた音の発見</summary>
		public bool CheckOutOfKey;

		/// <summary>初期値に戻す</summary>
		public void SetInitialValue()
		{
			// Reset turns every check off, selects AllCombination and sets the threshold to 3, the
			// same default that ChordPropertyModel uses.
			CheckDissonance = false;
			VerificationType = VerificationType.AllCombination;
			CheckConsecutive8th = false;
			CheckConsecutive5th = false;
			CheckHidden8th = false;
			CheckHidden5th = false;
			IgnoreThresholdVolume = 3;

			CheckOutOfKey = false;
		}

		/// <summary>クローンを作成する</summary>
		/// <returns>クローン</returns>
		public VerificationSettingModel Clone() => new VerificationSettingModel()
		{
			CheckDissonance = CheckDissonance,
			VerificationType = VerificationType,
			CheckConsecutive8th = CheckConsecutive8th,
			CheckConsecutive5th = CheckConsecutive5th,
			CheckHidden8th = CheckHidden8th,
			CheckHidden5th = CheckHidden5th,
			IgnoreThresholdVolume = IgnoreThresholdVolume,
			CheckOutOfKey = CheckOutOfKey
		};

		/// <summary>等価かどうかを確認する</summary>
		/// <param name="obj">比較対象</param>
		/// <returns>比較結果</returns>
		public override bool Equals(object obj)
		{
			if(this == obj) { return true; }

			var o = obj as VerificationSettingModel;
			if(o == null) { return false; }

			// Every field is compared, so a change to any single option makes two settings
			// unequal.
			return o.CheckDissonance == CheckDissonance && o.VerificationType == VerificationType
				&& o.CheckConsecutive8th == CheckConsecutive8th && o.CheckConsecutive5th == CheckConsecutive5th
				&& o.CheckHidden8th == CheckHidden8th && o.CheckHidden5th == CheckHidden5th
				&& o.IgnoreThresholdVolume == IgnoreThresholdVolume && o.CheckOutOfKey == CheckOutOfKey;
		}

		/// <summary>ハッシュコードを取得する</summary>
		/// <returns>ハッシュコード</returns>
		public override int GetHashCode() => CheckDissonance.GetHashCode() ^ VerificationType.GetHashCode()
			^ CheckConsecutive8th.GetHashCode() ^ CheckConsecutive5th.GetHashCode() ^ CheckHidden8th.GetHashCode()
			^ CheckHidden5th.GetHashCode() ^ IgnoreThresholdVolume.GetHashCode() ^ CheckOutOfKey.GetHashCode();
	}
}
