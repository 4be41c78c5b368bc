// Stand-in for the editor's customization: the value of a reference strip trait, a list of references.
using Elravo.ModelFramework;

namespace Elravo.Models.General.ModelCustomization
{
	public class ReferenceStripTraitValueModelDependencyCollection
	{
		public ReferenceStripTraitValueModelDependencyCollection()
		{
			ModelDependencies = new CustodianObservableList<ModelDependency>();
		}

		public CustodianObservableList<ModelDependency> ModelDependencies { get; private set; }
	}
}
