/*
 * Sub-kinds of model-related property data, with Unknown as zero.
 */
namespace Elravo.Api
{
    public enum PropertyDataSubType
    {
        Unknown = 0,
        ModelDependency,
        ModelReference,
        
        Model
    }
}
