// Stand-in for the editor's assets: the kind of file an asset is.
namespace Elravo.Models.Assets
{
	public class FileCategory
	{
		public enum Names
		{
			Undefined,
			Image,
			Audio,
			Video,
			Document
		}

		public FileCategory(Names aCategory)
		{
			Category = aCategory;
		}

		public Names Category { get; private set; }
	}
}
