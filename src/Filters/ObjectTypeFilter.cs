/*
 * Filters models by their exact runtime type, reading no field and needing no Initialize step.
 * Equality and List.Contains are used rather than assignability, so a subclass does not match a
 * listed base type.
 */
using System;
using System.Collections.Generic;
using Elravo.ModelFramework;
using Elravo.ModelFramework.Search;
using Elravo.Utils.StaticUtils;

namespace Elravo.Api.Filters
{
    /// <summary>
    /// Matches the candidate's own .NET type against Types: equal to the one type, or any/none of
    /// the list.
    /// </summary>
    public class ObjectTypeFilter : FilterBase
    {
        public CommonFilterRelation Relation { get; set; }

        public List<Type> Types { get; private set; }

        public ObjectTypeFilter()
        {
            mCostClass = EvaluationCostClass.Trivial;
            mReductionLikelihood = ReductionLikelihood.High;
            Types = new List<Type>();
        }

        public override bool IsMatch(BaseModel aCandidate)
        {
            Type theType = aCandidate.GetType();
            switch (Relation)
            {
                case CommonFilterRelation.Equal:
                    // Equal and NotEqual look only at Types[0] and need at least one entry, or
                    // indexing throws ArgumentOutOfRangeException.
                    return theType == Types[0];
                case CommonFilterRelation.NotEqual:
                    return theType != Types[0];
                // With an empty list, ContainsAny matches nothing and ContainsNonOf matches every
                // model.
                case CommonFilterRelation.ContainsAny:
                    return Types.Contains(theType);
                case CommonFilterRelation.ContainsNonOf:
                    return !Types.Contains(theType);
                default:
                    DebugUtils.Fail("Unsupported object type filter-relation found: '{0}'", Relation);
                    return false;
            }
        }
    }
}
