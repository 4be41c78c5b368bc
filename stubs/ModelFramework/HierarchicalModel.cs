// Stand-in for the editor's object model: a model that sits in the object tree, with a parent and children.
namespace Elravo.ModelFramework
{
	public abstract class HierarchicalModel : BaseModel
	{
		protected HierarchicalModel()
		{
			Children = new CustodianObservableList<HierarchicalModel>();
			IsSane = true;
		}

		public HierarchicalModel Parent { get; internal set; }

		public CustodianObservableList<HierarchicalModel> Children { get; private set; }

		/// <summary>
		/// False once the model was removed from the repository.
		/// </summary>
		public bool IsSane { get; internal set; }
	}
}
