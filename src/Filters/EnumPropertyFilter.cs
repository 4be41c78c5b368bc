/*
 * Filters models by an enum property. The value read through ModelTypeRegistry is turned into an
 * int and compared with EnumValue. Only Equal and NotEqual are handled, and any other relation
 * goes to DebugUtils.Fail and returns false.
 */
using System;
using Elravo.ModelFramework;
using Elravo.ModelFramework.Search;
using Elravo.Utils.StaticUtils;

namespace Elravo.Api.Filters
{
    /// <summary>
    /// Matches an enum property against EnumValue; a missing value matches only NotEqual.
    /// </summary>
    public class EnumPropertyFilter : PropertyFilter
    {
        /// <summary>
        /// As in the date/time filter, Initialize sets this, and before Initialize a missing value
        /// gives false.
        /// </summary>
        private bool mTerminalResult;

        public int EnumValue { get; set; }

        public EnumPropertyFilter()
        {
            mCostClass = EvaluationCostClass.TrivialExpression;
            mReductionLikelihood = ReductionLikelihood.Unlikely;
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

            // Convert.ToInt32 on a boxed enum yields its underlying number, so a member declared
            // as 20 equals an EnumValue of 20.
            int theValue = Convert.ToInt32(theModelValue);
            switch (Relation)
            {
                case CommonFilterRelation.Equal:
                    return theValue == EnumValue;
                case CommonFilterRelation.NotEqual:
                    return theValue != EnumValue;
                default:
                    DebugUtils.Fail("Unsupported enum filter-relation found: '{0}'", Relation);
                    return false;
            }
        }
    }
}
