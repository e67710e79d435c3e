/*
 * Bundles what the editor works on: the score, the active part, the note length and volume for new
 * notes, the cursor, and the dissonance, out-of-key, highlight and loudness lists. Clone
 * deep-copies the score and each list entry. Equals compares all of it, VerificationContentEquals
 * only what verification reads (the score's parts), and OperationContentEquals the cursor, the
 * active part and the score's musical content, so callers can choose how much of a change matters.
 */
using System.Collections.Generic;
using System.Linq;

namespace NekoChord
{
	/// <summary>編集関連の一通りの要素を示すデータ</summary>
	public class EditorModel
	{
		/// <summary>楽曲</summary>
		public Score Score = new Score();
		/// <summary>編集中のパート</summary>
		public int ActivePart;
		/// <summary>呼び出し時の追加先音価</summary>
		public NoteType NoteType;
		/// <summary>編集位置</summary>
		public int Cursor;
		/// <summary>新規配置音符の標準音量</summary>
		public int DefaultVolume;

		/// <summary>不協和音のエラー</summary>
		public IList<DissonanceError> Dissonances = new List<DissonanceError>();
		/// <summary>調整関連のエラー</summary>
		public IList<OutOfKeyError> OutOfKeys = new List<OutOfKeyError>();
		/// <summary>ハイライトの一覧</summary>
		public IList<Highlight> Highlights = new List<Highlight>();
		/// <summary>ハイライト用の情報</summary>
		public IList<double> Loudness = new List<double>();


		/// <summary>初期値に戻す</summary>
		public void SetInitialValue()
		{
			// The score rebuilds its default parts, beat and tempo here, and the lists below are
			// emptied in place rather than replaced.
			Score.SetInitialValue();

			ActivePart = 0;
			NoteType = NoteType.Quarter;
			Cursor = 0;
			DefaultVolume = 10;

			Dissonances.Clear();
			OutOfKeys.Clear();
			Highlights.Clear();
			Loudness.Clear();
		}

		/// <summary>クローンを作成する</summary>
		/// <returns>クローン</returns>
		public EditorModel Clone()
		{
			var clone = new EditorModel()
			{
				Score = Score.Clone(),
				ActivePart = ActivePart,
				NoteType = NoteType,
				Cursor = Cursor,
				DefaultVolume = DefaultVolume
			};

			// Each error and highlight is cloned, so editing an entry in the copy leaves this
			// model's entries untouched.
			clone.Dissonances.Clear();
			foreach(var x in Dissonances) { clone.Dissonances.Add(x.Clone()); }

			clone.OutOfKeys.Clear();
			foreach(var x in OutOfKeys) { clone.OutOfKeys.Add(x.Clone()); }

			clone.Highlights.Clear();
			foreach(var x in Highlights) { clone.Highlights.Add(x.Clone()); }

			clone.Loudness = new List<double>(Loudness);

			return clone;
		}

		/// <summary>等価かどうかを確認する</summary>
		/// <param name="obj">比較対象</param>
		/// <returns>比較結果</returns>
		public override bool Equals(object obj)
		{
			if(this == obj) { return true; }

			var o = obj as EditorModel;
			if(o == null) { return false; }

			// Counts are checked first so the index loops below never run past the shorter list,
			// and entries must match in the same order.
			if(o.Score.Equals(Score) && o.ActivePart == ActivePart && o.NoteType == NoteType && o.Cursor == Cursor
				&& o.Dissonances.Count == Dissonances.Count && o.OutOfKeys.Count == OutOfKeys.Count
				&& o.DefaultVolume == DefaultVolume && o.Highlights.Count == Highlights.Count
				&& o.Loudness.SequenceEqual(Loudness))
			{
				for(int i = 0;i < o.Dissonances.Count;i++)
				{
					if(!o.Dissonances[i].Equals(Dissonances[i])) { return false; }
				}

				for(int i = 0;i < o.OutOfKeys.Count;i++)
				{
					if(!o.OutOfKeys[i].Equals(OutOfKeys[i])) { return false; }
				}

				for(int i = 0;i < o.Highlights.Count;i++)
				{
					if(!o.Highlights[i].Equals(Highlights[i])) { return false; }
				}

				return true;
			}

			return false;
		}

		/// <summary>検証処理に影響する要素のみ比較する</summary>
		/// <param name="target">比較対象</param>
		/// <returns>比較結果</returns>
		public bool VerificationContentEquals(EditorModel target) => target.Score.VerificationContentEquals(Score);

		/// <summary>音楽の表現に影響する要素のみ比較する</summary>
		/// <param name="target">比較対象</param>
		/// <returns>比較結果</returns>
		public bool OperationContentEquals(EditorModel target)
		{
			// NoteType, DefaultVolume, the error lists, highlights and loudness are ignored here,
			// and a null target throws rather than returning false.
			if(this == target) { return true; }

			return target.Cursor == Cursor && target.ActivePart == ActivePart
				&& target.Score.OperationContentEquals(Score);
		}

		/// <summary>ハッシュコードを取得する</summary>
		/// <returns>ハッシュコード</returns>
		public override int GetHashCode() => Score.GetHashCode();
	}
}
