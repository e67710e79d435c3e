/*
 * Every method here works on a single absolute key number, octave times 12 plus pitch class, so C0
 * is 0 and B8 is 107. The pitch class (key % 12) drives the black-key lookup, the same-name
 * enumeration and the display name. Octave shifts add or subtract 12 without checking the range.
 */
using System.Collections.Generic;

namespace NekoChord
{
	/// <summary>絶対音階の計算</summary>
	/// <remarks>絶対音階はオクターブ * 12 + 音名で、C0を0、B8を107とする</remarks>
	public static class Pitch
	{
		/// <summary>音名ごとの黒鍵の有無(C, C#, D, ... B)</summary>
		private static readonly bool[] sharps = { false, true, false, true, false, false, true, false, true, false, true, false };

		/// <summary>ハ長調の音階の音名(ド, レ, ミ, ... シ)</summary>
		private static readonly int[] diatonicKeys = { 0, 2, 4, 5, 7, 9, 11 };

		/// <summary>オクターブと音名から絶対音階を求める(範囲外の音名もそのまま計算する)</summary>
		public static int ToAbsoluteKey(int octurve, int relativeKey) => octurve * 12 + relativeKey;

		/// <summary>オクターブを取得する</summary>
		public static int ToOcturve(int key) => key / 12;

		/// <summary>音名(0から11)を取得する</summary>
		public static int ToRelativeKey(int key) => key % 12;

		/// <summary>同じ音名のオクターブ4の絶対音階を取得する</summary>
		public static int ToKeyInOcturve4(int key) => ToAbsoluteKey(4, ToRelativeKey(key));

		/// <summary>1オクターブ上を取得する(範囲は呼び出し側で確認する)</summary>
		public static int ToUpperOcturve(int key) => key + 12;

		/// <summary>1オクターブ下を取得する(範囲は呼び出し側で確認する)</summary>
		public static int ToLowerOcturve(int key) => key - 12;

		/// <summary>黒鍵かどうか</summary>
		public static bool IsSharp(int key) => sharps[ToRelativeKey(key)];

		/// <summary>0から107のうち同じ音名の絶対音階を昇順で列挙する</summary>
		public static IEnumerable<int> GetPerfect8thKeys(int key)
		{
			// The loop starts at the key's pitch class and steps up one octave at a time. For key
			// 50, the remainder is 2, so it yields 2, 14, … 98. It stops there because 110 would
			// pass 107.
			for (int k = ToRelativeKey(key); k < 108; k += 12)
			{
				// Values are produced lazily, so the loop only advances as far as the caller
				// enumerates.
				yield return k;
			}
		}

		/// <summary>ハ長調の音階の度数(0から6)を音名に変換する</summary>
		public static int DiatonicToChromatic(int degree) => diatonicKeys[degree];

		/// <summary>音名の表示名を取得する</summary>
		public static string ToName(int key)
		{
			// The pitch class picks the name. For key 61, 61 % 12 is 1, so it returns the C#
			// resource. Pitch class 11 goes to the default branch, which returns B.
			switch (ToRelativeKey(key))
			{
				case 0: return Properties.Resources.KeyC;
				case 1: return Properties.Resources.KeyCSharp;
				case 2: return Properties.Resources.KeyD;
				case 3: return Properties.Resources.KeyDSharp;
				case 4: return Properties.Resources.KeyE;
				case 5: return Properties.Resources.KeyF;
				case 6: return Properties.Resources.KeyFSharp;
				case 7: return Properties.Resources.KeyG;
				case 8: return Properties.Resources.KeyGSharp;
				case 9: return Properties.Resources.KeyA;
				case 10: return Properties.Resources.KeyASharp;
				default: return Properties.Resources.KeyB;
			}
		}

		/// <summary>和音の根音の表示名を取得する</summary>
		public static string ToChordRootName(int key) => ToName(key);
	}
}
