// Stand-in for the editor's localization: picks the text of a localizable text for the user's language.
using System.Globalization;
using Elravo.ModelFramework.Localization;

namespace Elravo.ModelFramework.Utils
{
	public class LocalizationHelper
	{
		private static readonly LocalizationHelper sInstance = new LocalizationHelper();

		public static LocalizationHelper Instance
		{
			get { return sInstance; }
		}

		/// <summary>
		/// The text in the UI culture's language (by LCID), else the unlocalized text.
		/// </summary>
		public string GetText(ElravoMultiLanguageText aText)
		{
			return aText.GetString(CultureInfo.CurrentUICulture.LCID) ?? aText.GetString(CommonConsts.sUnlocalizedStringLanguageId);
		}
	}
}
