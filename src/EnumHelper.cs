/*
 * Reads attributes attached to enum members by looking up the field whose name matches the value.
 * GetOrder uses this to fetch the number from OrderAttribute and falls back to 0 when a member has
 * none.
 */
using System;
using System.Reflection;

namespace NekoChord
{
	/// <summary>列挙型の拡張メソッドを定義するクラス</summary>
	/// <remarks>列挙型の値に対応するフィールドをGetField()で取得し、その属性を読み取る</remarks>
	public static class EnumExtension
	{
		/// <summary>列挙型の属性値を取得する</summary>
		/// <typeparam name="T">列挙型</typeparam>
		/// <param name="e">列挙型の値</param>
		/// <returns>属性値</returns>
		public static T GetAttrubute<T>(this Enum e) where T : Attribute
		{
			// A value with no single named member, such as a combined or undefined value, produces
			// a ToString that matches no field, so fi is null and the next call fails.
			var fi = e.GetType().GetField(e.ToString());
			var attr = fi.GetCustomAttribute<T>();
			// A missing attribute yields null, which GetOrder turns into 0.
			if(attr != null) { return attr; }

			return null;
		}

		/// <summary>属性を送るための順序を取得する</summary>
		/// <param name="enumKey">取得したい列挙型</param>
		/// <returns>順序</returns>
		public static int GetOrder(this Enum enumKey) => GetAttrubute<OrderAttribute>(enumKey)?.Value ?? 0;
	}

	/// <summary>Enumのソートを行うための属性</summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public class OrderAttribute : Attribute
	{
		/// <summary>列挙型のソートに利用する属性値</summary>
		public int Value { get; set; }
	}
}
