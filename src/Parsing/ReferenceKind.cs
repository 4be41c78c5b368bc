/*
 * Ways a parsed reference can name its target, with Unknown as zero.
 */
namespace Elravo.Api.Parsing
{
    public enum ReferenceKind
    {
        Unknown = 0,
        Guid,
        TechName,
        DisplayName,
        NumericValue,
        ReservedName
    }
}
