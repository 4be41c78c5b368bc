// Stand-in for the editor's custodian of model dependencies: decides which models a slot may point at.
namespace Elravo.ModelFramework.Custodian
{
	public static class ModelDependencyCustodian
	{
		/// <summary>
		/// The candidate must be of the dependency's allowed type; any business model when none
		/// is set.
		/// </summary>
		public static bool DoesModelFitAttributeConstraints(BusinessModel aParent, string aPropertyName, ModelDependency aDependency, BusinessModel aCandidate)
		{
			if (aCandidate == null)
				return false;

			if (aDependency != null && aDependency.AllowedType != null)
				return aDependency.AllowedType.IsInstanceOfType(aCandidate);
			return true;
		}
	}
}
