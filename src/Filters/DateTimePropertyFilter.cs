/*
 * Filters models by a date/time property. Initialize fixes the result for models that have no
 * value. IsMatch reads the field through ModelTypeRegistry, converts both sides to UTC and maps
 * the sign of DateTime.Compare onto the relation.
 */
using System;
using Elravo.ModelFramework;
using Elravo.ModelFramework.Search;
using Elravo.Utils.StaticUtils;

namespace Elravo.Api.Filters
{
    /// <summary>
    /// Compares a date/time property with DateTime; both sides are compared in UTC. A missing value
    /// matches only NotEqual.
    /// </summary>
    public class DateTimePropertyFilter : PropertyFilter
    {
        /// <summary>
        /// Set in Initialize, so Initialize has to run before IsMatch. Before it runs, a missing
        /// value gives false even for NotEqual.
        /// </summary>
        private bool mTerminalResult;

        public DateTime DateTime { get; set; }

        public DateTimePropertyFilter()
        {
            mCostClass = EvaluationCostClass.Trivial;
            mReductionLikelihood = ReductionLikelihood.High;
        }

        public override void Initialize()
        {
            mTerminalResult = Relation == CommonFilterRelation.NotEqual;
            base.Initialize();
        }

        public override bool IsMatch(BaseModel aCandidate)
        {
            object theModelValue = ModelTypeRegistry.GetModelValue(aCandidate, Field);
            if (theModelValue == null)
            {
                return mTerminalResult;
            }

            // ToUniversalTime treats an Unspecified kind as local time, so such a value is shifted
            // by the local offset before the comparison. For example, a model value earlier than
            // DateTime gives a negative result, which matches Less and LessOrEqual. A value that
            // is not a DateTime fails the cast.
            int theResult = DateTime.Compare(((DateTime)theModelValue).ToUniversalTime(), DateTime.ToUniversalTime());
            switch (Relation)
            {
                case CommonFilterRelation.Equal:
                    return theResult == 0;
                case CommonFilterRelation.NotEqual:
                    return theResult != 0;
                case CommonFilterRelation.Less:
                    return theResult < 0;
                case CommonFilterRelation.LessOrEqual:
                    return theResult <= 0;
                case CommonFilterRelation.Greater:
                    return theResult > 0;
                case CommonFilterRelation.GreaterOrEqual:
                    return theResult >= 0;
                default:
                    DebugUtils.Fail("Unsupported date time filter-relation found: '{0}'", Relation);
                    return false;
            }
        }
    }
}
