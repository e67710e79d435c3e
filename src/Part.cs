/*
 * A part of the score holds its identity and display data plus a flat list of note slots, one per
 * tick, where null means no note starts there. SetInitialValue gives the part a fresh random
 * InternalName and an empty grid. Clone copies the slot list but shares the Note objects and keeps
 * the same InternalName. Three comparisons of different reach (full, verification, operation) walk
 * both slot lists in parallel. The static ID helpers turn a part index into "part_n" and back.
 */
using System.Collections.Generic;
using System.Linq;

namespace NekoChord
{
	/// <summary>音楽の構成要素となる音楽の１パートを示すデータ</summary>
	public class Part
	{
		/// <summary>音源やMIDIチャンネルへの紐付けに利用する内部名称（重複しないユニークな名称）</summary>
		public string InternalName { get; private set; } = string.Empty;
		/// <summary>表示に利用するパート名称</summary>
		public string Name = string.Empty;

		/// <summary>パートの分類</summary>
		public PartType Type;

		/// <summary>割り当てられている音源の名前</summary>
		public string Instrument = string.Empty;
		/// <summary>表示に利用する色</summary>
		public Rgb Color = new Rgb();
		/// <summary>ミュートしているかどうか</summary>
		public bool Mute = false;

		/// <summary>検証対象から外すかどうか</summary>
		public bool IgnoreVerification = false;

		/// <summary>音楽の構成要素となる音符一覧</summary>
		public IList<Note> Notes = new List<Note>();

		/// <summary>初期値に戻す</summary>
		public void SetInitialValue()
		{
			// InternalNameは他のコレクションでも利用されているので、一連の挿入・削除処理では変更しない
			InternalName = System.IO.Path.GetRandomFileName();
			Name = Properties.Resources.NewPart;
			Type = PartType.Chord;
			Instrument = Properties.Resources.SolrivikInternalSoundSource;
			Color.SetInitialValue();
			Mute = false;
			IgnoreVerification = false;
			Notes.Clear();
			// This creates 32 × 384 = 12288 empty slots; in 4/4 Beat.ToBarSizeInTick gives 384
			// ticks per bar, so the grid covers 32 bars of that signature.
			for(var i = 0;i < 32;i++)
			{
				for(var j = 0;j < 384;j++) { Notes.Add(null); }
			}
		}

		/// <summary>クローンを作成する</summary>
		/// <returns>クローン</returns>
		public Part Clone() => new Part()
		{
			InternalName = InternalName,
			Name = Name,
			Type = Type,
			Instrument = Instrument,
			Color = Color.Clone(),
			Mute = Mute,
			IgnoreVerification = IgnoreVerification,
			Notes = new List<Note>(Notes)
		};

		/// <summary>等価かどうかを確認する</summary>
		/// <param name="obj">比較対象</param>
		/// <returns>比較結果</returns>
		public override bool Equals(object obj)
		{
			if(this == obj) { return true; }

			var o = obj as Part;
			if(o == null) { return false; }

			if(o.InternalName != InternalName || o.Name != Name || o.Type != Type || o.Instrument != Instrument
				|| !o.Color.Equals(Color) || o.Mute != Mute || o.IgnoreVerification != IgnoreVerification
				|| o.Notes.Count != Notes.Count)
			{
				return false;
			}

			for(var i = 0;i < o.Notes.Count;i++)
			{
				// Two empty slots match, while an empty slot against a note, or two unequal notes,
				// ends the comparison.
				if(o.Notes[i] != null || Notes[i] != null)
				{
					if(o.Notes[i] == null || Notes[i] == null || !o.Notes[i].Equals(Notes[i])) { return false; }
				}
			}

			return true;
		}

		/// <summary>検証処理に影響する要素のみ比較する</summary>
		/// <param name="target">比較対象</param>
		/// <returns>比較結果</returns>
		public bool VerificationContentEquals(Part target)
		{
			if(this == target) { return true; }

			// Name, instrument, colour and mute are ignored here; only the type, the verification
			// opt-out and the note keys are compared.
			if(target.Type != Type || target.IgnoreVerification != IgnoreVerification
				|| target.Notes.Count != Notes.Count)
			{
				return false;
			}

			for(var i = 0;i < target.Notes.Count;i++)
			{
				if(target.Notes[i] != null || Notes[i] != null)
				{
					if(target.Notes[i] == null || Notes[i] == null
						|| !target.Notes[i].VerificationContentEquals(Notes[i]))
					{
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>音楽の表現に影響する要素のみ比較する</summary>
		/// <param name="target">比較対象</param>
		/// <returns>比較結果</returns>
		public bool OperationContentEquals(Part target)
		{
			if(this == target) { return true; }

			if(target.Name != Name || target.Type != Type
				|| !target.Color.Equals(Color) || target.Notes.Count != Notes.Count)
			{
				return false;
			}

			// The loop advances run by run: at each i both parts must report the same end position
			// from ModelUtil.GetNoteEndPosition, and the start slots must both be empty or both
			// hold notes equal in key and volume.
			for(var i = 0;i < target.Notes.Count;)
			{
				var tEndPos = ModelUtil.GetNoteEndPosition(target, i);
				var mEndPos = ModelUtil.GetNoteEndPosition(this, i);
				if(tEndPos != mEndPos) { return false; }

				// For example, i = 0 with an end of 95 gives a length of 96, so the next check is
				// at slot 96.
				var tLength = tEndPos - i + 1;
				var mLength = mEndPos - i + 1;
				if(tLength != mLength) { return false; }

				if(target.Notes[i] == null && Notes[i] == null)
				{
					i += tLength;
				}
				else if(target.Notes[i] != null && Notes[i] != null && target.Notes[i].OperationContentEquals(Notes[i]))
				{
					i += tLength;
				}
				else
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>ハッシュコードを取得する</summary>
		/// <returns>ハッシュコード</returns>
		public override int GetHashCode()
		{
			// Only every 384th slot (0, 384, 768 and so on) feeds the hash, along with the type
			// and the verification flag. This stays consistent with Equals, because equal parts
			// also match on those slots and fields.
			if(Notes.Count == 0) { return Type.GetHashCode() ^ IgnoreVerification.GetHashCode(); }

			var hash = Type.GetHashCode() ^ IgnoreVerification.GetHashCode();
			var length = 384;
			for(int i = 0;i < Notes.Count;i += length)
			{
				if(Notes[i] != null) { hash = hash ^ Notes[i].GetHashCode(); }
			}

			return hash;
		}

		/// <summary>IDに変換する</summary>
		/// <param name="index">ID化したいパートのインデックス</param>
		/// <returns>ID</returns>
		public static string ToID(int index) => "part_" + index.ToString();

		/// <summary>IDからパートのインデックスを復元する</summary>
		/// <param name="id">ID</param>
		/// <returns>パートのインデックス</returns>
		public static int FromID(string id) => int.Parse((id.Split('_')[1]));
	}
}
