/*
 * Matches a model's color field against a packed unsigned integer under an equal or not-equal
 * relation. The stored color is converted with ColorTools.ToUInt before comparing, so Color must
 * hold the same packed form. Initialize also runs the base initialization. It must be called once
 * Relation is set and before IsMatch.
 */
namespace Elravo.Api.Filters {
    #region Using Directives

    using Elravo.ModelFramework;
    using Elravo.Utils;
    using Elravo.Utils.StaticUtils;
    using Elravo.ModelFramework.Search;
    using Elravo.ModelFramework.Types;

    #endregion

    public class ColorPropertyFilter : PropertyFilter {
        //IMP relation always involves a single operand, but two results are still supported "(not) equal"
        private bool mTerminalResult;

        public uint Color {
            get; set;
        }

        public ColorPropertyFilter() :
            base() {
            mCostClass = EvaluationCostClass.TrivialExpression;
            mReductionLikelihood = ReductionLikelihood.Unlikely; //likely is not supposed to be used for equals
        }

        public override void Initialize() {
            mTerminalResult = (Relation == CommonFilterRelation.NotEqual); //equal =false, not-equal=true
            base.Initialize();
        }

        public override bool IsMatch(BaseModel aCandidate) {
            object raw = ModelTypeRegistry.GetModelValue(aCandidate, Field);
            if (raw == null)
                return mTerminalResult;

            // The raw value must be the framework Color type; its native color is packed so a
            // plain integer comparison can be used.
            uint candidateValue = ColorTools.ToUInt(((Elravo.ModelFramework.Types.Color)raw).NativeColor);

            switch (Relation) {
                case CommonFilterRelation.Equal:
                    return (candidateValue == Color);
                case CommonFilterRelation.NotEqual:
                    return (!(candidateValue == Color));
                default:
                    DebugUtils.Fail("Unsupported color filter-relation found: '{0}'", Relation);
                    return false;
            }
        }
    }
}
