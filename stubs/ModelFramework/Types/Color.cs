// Stand-in for the editor's colour type: the colour of a model object.
namespace Elravo.ModelFramework.Types
{
	public class Color
	{
		/// <summary>
		/// The grey that new objects get.
		/// </summary>
		public Color() : this(System.Windows.Media.Color.FromRgb(128, 128, 128))
		{
		}

		public Color(System.Windows.Media.Color aNativeColor)
		{
			NativeColor = aNativeColor;
		}

		public System.Windows.Media.Color NativeColor { get; private set; }
	}
}
