/*
 * Matches a model against a boolean field value under an equal or not-equal relation. Initialize
 * must run after Relation is set and before IsMatch, because it fixes the result returned when the
 * field holds no value.
 */
namespace Elravo.Api.Filters {
    #region Using Directives

    using Elravo.ModelFramework;
    using Elravo.ModelFramework.Search;
    using Elravo.Utils.StaticUtils;

    #endregion

    public class BooleanPropertyFilter : PropertyFilter {
        //IMP relation always involves a single operand, but two results are still supported "(not) equal"
        private bool mTerminalResult;

        public bool Value {
            get; set;
        }

        public BooleanPropertyFilter() :
            base() {
            mCostClass = EvaluationCostClass.TrivialExpression;
            mReductionLikelihood = ReductionLikelihood.Unlikely;
        }

        public override void Initialize() {
            mTerminalResult = (Relation == CommonFilterRelation.NotEqual); //equal =false, not-equal=true
        }

        public override bool IsMatch(BaseModel aCandidate) {
            object raw = ModelTypeRegistry.GetModelValue(aCandidate, Field);
            if (raw == null)
                return mTerminalResult;

            // A non-null value is cast directly, so the field must hold a bool.
            bool candidateValue = (bool) raw;
            switch (Relation) {
                case CommonFilterRelation.Equal:
                    return (candidateValue == Value);
                case CommonFilterRelation.NotEqual:
                    return (!(candidateValue == Value));
                default:
                    DebugUtils.Fail("Unsupported boolean filter-relation found: '{0}'", Relation);
                    return false;
            }
        }
    }
}
