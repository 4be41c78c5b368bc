// Stand-in for the editor's customization: a model that a template can give user-defined features.
namespace Elravo.Models.General.ModelCustomization
{
	public interface ICustomizableModel
	{
		FeatureStorage FeatureStorage { get; }
	}
}
