/*
 * Pairs an integer key with an RGB color.
 */
namespace NekoChord
{
	public class KeyAndColor
	{
		public int Key;
		public Rgb Color;
	}
}
