// Stand-in for the editor's root object: knows the project that is open.
namespace Elravo.ModelFramework
{
	public class RootModel
	{
		private static readonly RootModel sInstance = new RootModel();

		public static RootModel Instance
		{
			get { return sInstance; }
		}

		public BaseModel CurrentProjectInterface { get; set; }
	}
}
