/*
 * The whole piece: an ordered list of parts and three tick-keyed sorted maps for time signature,
 * tempo and comment changes. SetInitialValue builds a default three-part score, and Clone
 * deep-copies the parts and beats. The three comparisons, from strictest to most lenient, call the
 * matching Part method for each part in order. CountBars combines the beat map with the longest
 * part's slot count to work out how many whole bars the score spans.
 */
using System.Collections.Generic;
using System.Linq;

namespace NekoChord
{
	/// <summary>楽譜に相当する要素</summary>
	public class Score
	{
		/// <summary>楽曲を構成するパートの一覧</summary>
		public IList<Part> Parts = new List<Part>();
		/// <summary>拍子と開始位置</summary>
		public IDictionary<int, Beat> Beats = new SortedDictionary<int, Beat>();
		/// <summary>テンポと開始位置</summary>
		public IDictionary<int, int> Tempos = new SortedDictionary<int, int>();
		/// <summary>コメントの内容と開始位置</summary>
		public IDictionary<int, string> Comments = new SortedDictionary<int, string>();


		/// <summary>初期値に戻す</summary>
		public void SetInitialValue()
		{
			// Three parts are created in order (melody, chord, root). Each is reset first so it
			// gets its own random InternalName and empty grid, and then its type, name and colour
			// are overridden.
			Parts.Clear();

			// ここでInternalNameを指定すると動的に作成するデータでも衝突する可能性がある
			var melody = new Part();
			melody.SetInitialValue();
			melody.Type = PartType.Melody;
			melody.Name = Properties.Resources.Melody;
			melody.Color = new Rgb() { R = 255, G = 0, B = 0 }; // Red
			Parts.Add(melody);

			var chord = new Part();
			chord.SetInitialValue();
			chord.Type = PartType.Chord;
			chord.Name = Properties.Resources.NewPart;
			chord.Color = new Rgb() { R = 0, G = 255, B = 0 }; // Lime
			Parts.Add(chord);

			var root = new Part();
			root.SetInitialValue();
			root.Type = PartType.Root;
			root.Name = Properties.Resources.Root;
			root.Color = new Rgb() { R = 0, G = 0, B = 255 }; // Blue
			Parts.Add(root);

			Beats.Clear();
			// Every score starts with 4/4 at tick 0 and tempo 120 at tick 0; CountBars reads the
			// last key of Beats, so it needs at least one entry.
			Beats.Add(0, new Beat() { Numerator = Numerator._4, Denominator = Denominator._4 });

			Tempos.Clear();
			Tempos.Add(0, 120);

			Comments.Clear();
		}

		/// <summary>クローンを作成する</summary>
		/// <returns>クローン</returns>
		public Score Clone()
		{
			var clone = new Score();

			// Parts and beats are cloned, while tempo numbers and comment strings are copied as
			// they are.
			foreach(var part in Parts) { clone.Parts.Add(part.Clone()); }
			foreach(var beat in Beats) { clone.Beats.Add(beat.Key, beat.Value.Clone()); }
			foreach(var tempo in Tempos) { clone.Tempos.Add(tempo.Key, tempo.Value); }
			foreach(var comment in Comments) { clone.Comments.Add(comment.Key, comment.Value); }

			return clone;
		}

		/// <summary>等価かどうかを確認する</summary>
		/// <param name="obj">比較対象</param>
		/// <returns>比較結果</returns>
		public override bool Equals(object obj)
		{
			if(this == obj) { return true; }

			var o = obj as Score;
			if(o == null) { return false; }

			// Counts are compared first so the pairwise loops below stay in range.
			if(o.Parts.Count != Parts.Count || o.Beats.Count != Beats.Count
				|| o.Tempos.Count != Tempos.Count || o.Comments.Count != Comments.Count)
			{
				return false;
			}

			// パートは順序を持っている
			for(var i = 0;i < o.Parts.Count;i++)
			{
				if(!o.Parts[i].Equals(Parts[i])) { return false; }
			}

			// The sorted maps enumerate in ascending tick order, so the i-th pairs line up. Each
			// pair matches only when both tick and value are equal, with beats compared through
			// Beat.Equals.
			var oBeats = o.Beats.ToList();
			var beats = Beats.ToList();
			for(var i = 0;i < oBeats.Count;i++)
			{
				if(!oBeats[i].Equals(beats[i])) { return false; }
			}

			var oTempos = o.Tempos.ToList();
			var tempos = Tempos.ToList();
			for(var i = 0;i < oTempos.Count;i++)
			{
				if(!oTempos[i].Equals(tempos[i])) { return false; }
			}

			var oComments = o.Comments.ToList();
			var comments = Comments.ToList();
			for(var i = 0;i < oComments.Count;i++)
			{
				if(!oComments[i].Equals(comments[i])) { return false; }
			}

			return true;
		}

		/// <summary>検証処理に影響する要素のみ比較する</summary>
		/// <param name="target">比較対象</param>
		/// <returns>比較結果</returns>
		public bool VerificationContentEquals(Score target)
		{
			if(this == target) { return true; }

			// Beats, tempos and comments play no part in verification; only each part's content is
			// compared, in order.
			if(Parts.Count != target.Parts.Count) { return false; }

			for(var i = 0;i < Parts.Count;i++)
			{
				if(!Parts[i].VerificationContentEquals(target.Parts[i])) { return false; }
			}

			return true;
		}

		/// <summary>音楽の表現に影響する要素のみ比較する</summary>
		/// <param name="target">比較対象</param>
		/// <returns>比較結果</returns>
		public bool OperationContentEquals(Score target)
		{
			if(this == target) { return true; }

			// Unlike Equals, this compares parts with OperationContentEquals, so changes to mute,
			// instrument or note selection do not count.
			if(Parts.Count != target.Parts.Count || Beats.Count != target.Beats.Count
				|| Tempos.Count != target.Tempos.Count || Comments.Count != target.Comments.Count)
			{
				return false;
			}

			for(var i = 0;i < Parts.Count;i++)
			{
				if(!Parts[i].OperationContentEquals(target.Parts[i])) { return false; }
			}

			var targetBeats = target.Beats.ToList();
			var beats = Beats.ToList();
			for(var i = 0;i < targetBeats.Count;i++)
			{
				if(!targetBeats[i].Equals(beats[i])) { return false; }
			}

			var targetTempos = target.Tempos.ToList();
			var tempos = Tempos.ToList();
			for(var i = 0;i < targetTempos.Count;i++)
			{
				if(!targetTempos[i].Equals(tempos[i])) { return false; }
			}

			var targetComments = target.Comments.ToList();
			var comments = Comments.ToList();
			for(var i = 0;i < targetComments.Count;i++)
			{
				if(!targetComments[i].Equals(comments[i])) { return false; }
			}

			return true;
		}

		/// <summary>ハッシュコードを取得する</summary>
		/// <returns>ハッシュコード</returns>
		public override int GetHashCode()
		{
			// Only the parts feed the hash, and an empty part list gives 0.
			int hash = 0;
			foreach(var part in Parts) { hash = hash ^ part.GetHashCode(); }
			return hash;
		}

		/// <summary>小節数を取得する</summary>
		/// <returns> 小節数</returns>
		public int CountBars()
		{
			// The longest part, by slot count, sets where the score ends; First throws when there
			// are no parts.
			var max = Parts.First();
			foreach(var part in Parts) { if(part.Notes.Count > max.Notes.Count) { max = part; } }

			var result = 0;

			var positions = Beats.Keys.ToList();
			// Each beat section contributes its tick span divided by the bar size of the beat that
			// starts it, and integer division drops any partial bar.
			for(var i = 1;i < positions.Count;i++)
			{
				result += (positions[i] - positions[i - 1]) / Beats[positions[i - 1]].ToBarSizeInTick();
			}

			// Example: beats at 0 (4/4, 384 ticks) and 768 (3/4, 288 ticks) with a 12288-slot part
			// give 768 / 384 = 2 plus (12288 − 768) / 288 = 40, so 42 bars.
			result += (max.Notes.Count - positions.Last()) / Beats[positions.Last()].ToBarSizeInTick();// 末尾だけは存在するパートを基に算出

			return result;
		}
	}
}
