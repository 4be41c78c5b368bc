// Stand-in for the editor's object model: an asset, i.e. a file of the project (scripts know it as an Image).
using Elravo.ModelFramework;
using Elravo.ModelFramework.Attributes;

namespace Elravo.Models.Assets
{
	public class Asset : BusinessModel
	{
		public Asset()
		{
			FileName = string.Empty;
		}

		[ApiExposedProperty, LocalizedStringModelProperty]
		public string DisplayName { get; set; }

		[ApiExposedProperty]
		public string TechnicalName { get; set; }

		[ApiExposedProperty]
		public int ShortId { get; set; }

		[ApiExposedProperty]
		public string ExternalId { get; set; }

		/// <summary>
		/// The file the asset stands for, relative to AssetManager's root folder.
		/// </summary>
		public string FileName { get; set; }
	}
}
