// Stand-in for the editor's localization constants.
namespace Elravo.ModelFramework.Localization
{
	public static class CommonConsts
	{
		/// <summary>
		/// The language id under which a text is kept before it is translated.
		/// </summary>
		public static readonly int sUnlocalizedStringLanguageId = 0;
	}
}
