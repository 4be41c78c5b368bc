// Stand-in for the editor's model helpers: names of models, read through reflection as the editor's helpers do.
using System;
using System.Reflection;

namespace Elravo.ModelFramework.Utils
{
	public static class ModelHelper
	{
		private const string DisplayNameProperty = "DisplayName";
		private const string TechnicalNameProperty = "TechnicalName";

		/// <summary>
		/// The model's DisplayName in the user's language; null when the model has none.
		/// </summary>
		public static string GetLocalizedDisplayname(this BaseModel aModel)
		{
			object value = GetPropertyValue(aModel, DisplayNameProperty);
			ElravoMultiLanguageText text = value as ElravoMultiLanguageText;
			if (text != null)
				return LocalizationHelper.Instance.GetText(text);
			return value as string;
		}

		/// <summary>
		/// Null when the model has no technical name.
		/// </summary>
		public static string GetTechnicalName(this BaseModel aModel)
		{
			return GetPropertyValue(aModel, TechnicalNameProperty) as string;
		}

		public static bool HasTechnicalName(this BaseModel aModel)
		{
			return aModel.GetType().GetProperty(TechnicalNameProperty, BindingFlags.Public | BindingFlags.Instance) != null;
		}

		/// <summary>
		/// The technical name the editor derives from an id: the prefix, an underscore and eight
		/// upper-case hex digits of a hash (FNV-1a) of the id's bytes, e.g. "Ent_1A2B3C4D".
		/// </summary>
		public static string BuildTechName(this string aPrefix, Guid aId)
		{
			uint hash = 2166136261;
			foreach (byte value in aId.ToByteArray())
				hash = (hash ^ value) * 16777619;
			return aPrefix + "_" + hash.ToString("X8");
		}

		private static object GetPropertyValue(BaseModel aModel, string aPropertyName)
		{
			PropertyInfo property = aModel.GetType().GetProperty(aPropertyName, BindingFlags.Public | BindingFlags.Instance);
			return property == null ? null : property.GetValue(aModel, null);
		}
	}
}
