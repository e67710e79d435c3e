namespace NekoChord
{
	/// <summary>新しいパートの色を決める</summary>
	public static class PartColor
	{
		/// <summary>順に使う色</summary>
		private static readonly Rgb[] palette =
		{
			new Rgb() { R = 255, G = 0, B = 0 },
			new Rgb() { R = 0, G = 160, B = 0 },
			new Rgb() { R = 0, G = 80, B = 255 },
			new Rgb() { R = 255, G = 140, B = 0 },
			new Rgb() { R = 160, G = 0, B = 200 },
			new Rgb() { R = 0, G = 170, B = 170 },
			new Rgb() { R = 200, G = 0, B = 120 },
			new Rgb() { R = 120, G = 90, B = 40 },
		};

		/// <summary>次に使う色の位置</summary>
		private static int next;

		/// <summary>前回と異なる色を生成する</summary>
		/// <returns>色</returns>
		public static Rgb Generate() => palette[next++ % palette.Length].Clone();
	}
}
