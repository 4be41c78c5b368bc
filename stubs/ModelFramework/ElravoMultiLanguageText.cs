// Stand-in for the editor's localizable text: one string per language id.
using System.Collections.Generic;
using Elravo.ModelFramework.Localization;

namespace Elravo.ModelFramework
{
	public class ElravoMultiLanguageText
	{
		private readonly Dictionary<int, string> mTexts = new Dictionary<int, string>();

		/// <summary>
		/// Null when there is no text in that language.
		/// </summary>
		public string GetString(int aLanguageId)
		{
			string text;
			return mTexts.TryGetValue(aLanguageId, out text) ? text : null;
		}

		public void SetString(int aLanguageId, string aText)
		{
			mTexts[aLanguageId] = aText;
		}

		public override string ToString()
		{
			return GetString(CommonConsts.sUnlocalizedStringLanguageId) ?? string.Empty;
		}
	}
}
