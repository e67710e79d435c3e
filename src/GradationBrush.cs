/*
 * Turns a part's RGB color into a top-to-bottom gradient brush for drawing keys in that part's
 * color.
 */
using System.Windows;
using System.Windows.Media;

namespace NekoChord
{
	/// <summary>パートの色から描画用のブラシを作る</summary>
	public static class GradationBrush
	{
		/// <summary>上から下へ明るい色から元の色に変わるブラシを作る(呼び出し毎に新しく、凍結しない)</summary>
		/// <param name="color">色</param>
		/// <returns>ブラシ</returns>
		public static Brush From(Rgb color)
		{
			var baseColor = Color.FromRgb(color.R, color.G, color.B);
			// Each channel is moved halfway to white, e.g. R 100 gives (100 + 255) / 2 = 177.
			var lightColor = Color.FromRgb((byte)((color.R + 255) / 2), (byte)((color.G + 255) / 2), (byte)((color.B + 255) / 2));
			return new LinearGradientBrush(lightColor, baseColor, new Point(0, 0), new Point(0, 1));
		}
	}
}
