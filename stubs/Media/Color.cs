// Stand-in for the desktop UI framework's System.Windows.Media.Color, which does not load on these machines: an ARGB colour value.
namespace System.Windows.Media
{
	public struct Color
	{
		public byte A { get; set; }
		public byte R { get; set; }
		public byte G { get; set; }
		public byte B { get; set; }

		public static Color FromArgb(byte aA, byte aR, byte aG, byte aB)
		{
			return new Color { A = aA, R = aR, G = aG, B = aB };
		}

		public static Color FromRgb(byte aR, byte aG, byte aB)
		{
			return FromArgb(255, aR, aG, aB);
		}

		public override string ToString()
		{
			return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
		}
	}
}
