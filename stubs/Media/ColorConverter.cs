// Stand-in for the desktop UI framework's System.Windows.Media.ColorConverter: reads "#RRGGBB", "#AARRGGBB" and colour names.
using System.Globalization;

namespace System.Windows.Media
{
	public static class ColorConverter
	{
		/// <summary>
		/// "#RRGGBB" is opaque; a name goes through System.Drawing's table of known colours. Anything
		/// else throws a FormatException.
		/// </summary>
		public static object ConvertFromString(string aValue)
		{
			if (aValue == null)
				throw new ArgumentNullException("aValue");

			string text = aValue.Trim();
			if (text.StartsWith("#"))
			{
				string digits = text.Substring(1);
				uint argb;
				if ((digits.Length != 6 && digits.Length != 8) || !uint.TryParse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out argb))
					throw new FormatException(string.Format("'{0}' is no colour value", aValue));

				byte alpha = digits.Length == 6 ? (byte)255 : (byte)(argb >> 24);
				return Color.FromArgb(alpha, (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
			}

			System.Drawing.Color named = System.Drawing.Color.FromName(text);
			if (!named.IsKnownColor)
				throw new FormatException(string.Format("'{0}' is no known colour name", aValue));

			return Color.FromArgb(named.A, named.R, named.G, named.B);
		}
	}
}
