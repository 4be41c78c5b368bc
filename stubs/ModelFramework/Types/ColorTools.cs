// Stand-in for the editor's colour helpers.
namespace Elravo.ModelFramework.Types
{
	public static class ColorTools
	{
		/// <summary>
		/// Packs the colour as 0x00RRGGBB; the alpha is left out.
		/// </summary>
		public static uint ToUInt(System.Windows.Media.Color aColor)
		{
			return ((uint)aColor.R << 16) | ((uint)aColor.G << 8) | aColor.B;
		}
	}
}
