/*
 * Relations a filter may apply: ordering comparisons, string prefix, suffix and substring tests,
 * set membership tests, regex matching, and set/unset checks, with Undefined as the zero default.
 */
namespace Elravo.Api.Filters
{
    public enum CommonFilterRelation
    {
        Undefined = 0,
        Equal = 1,
        NotEqual = 2,
        Less = 3,
        LessOrEqual = 4,
        Greater = 5,
        GreaterOrEqual = 6,

        BeginsWith = 7,
        DoesNotBeginWith = 8,
        EndsWith = 9,
        DoesNotEndWith = 10,
        Contains = 11,
        DoesNotContain = 12,

        ContainsAny = 13,
        ContainsNonOf = 14,
        ContainsAll = 15,

        MatchRegex = 16,
        DoesNotMatchRegex = 17,
        
        IsSet = 18,
        IsNotSet = 19
    }
}
