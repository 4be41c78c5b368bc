// Stand-in for the editor's model tools: makes the dependency by which one model refers to another.
using Elravo.ModelFramework;

namespace Elravo.Models.Tools
{
	public static class ModelDependencyHelper
	{
		public static ModelDependency CreateGenericModelDependency(BusinessModel aOwner, BusinessModel aTarget)
		{
			ModelDependency dependency = new ModelDependency(aOwner, null);
			dependency.CurrentModel = new ModelReference<BaseModel>(aTarget.Id);
			return dependency;
		}
	}
}
