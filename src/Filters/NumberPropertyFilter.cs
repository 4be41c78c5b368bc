/*
 * Matches a model against a numeric comparison. IsMatch reads the value of Field from the
 * candidate through ModelTypeRegistry, converts it to double and compares it with Number according
 * to Relation. Initialize must run before IsMatch, because it fixes the result returned when the
 * candidate has no value for the field.
 */
using System;
using Elravo.ModelFramework.Search;
using Elravo.Utils.StaticUtils;

namespace Elravo.Api.Filters
{
  public class NumberPropertyFilter : PropertyFilter
  {
    private bool mTerminalResult;

    #region properties

    public double Number
    {
      get; set;
    }

    #endregion

    public NumberPropertyFilter()
    {
      mCostClass = EvaluationCostClass.Trivial;
      mReductionLikelihood = ReductionLikelihood.High;
    }

    public override void Initialize()
    {
      // A missing value passes only a NotEqual filter; every other relation, including Equal,
      // rejects it.
      mTerminalResult = Relation == CommonFilterRelation.NotEqual;
      base.Initialize();
    }

    public override bool IsMatch(ModelFramework.BaseModel aCandidate)
    {
      object theModelValue = ModelTypeRegistry.GetModelValue(aCandidate, Field);
      if (theModelValue == null)
      {
        return mTerminalResult;
      }

      // Any numeric field value converts, so an integer 3 compared with Number 3.0 counts as
      // Equal.
      double theDouble = Convert.ToDouble(theModelValue);

      switch (Relation)
      {
        case CommonFilterRelation.Equal:
          return theDouble == Number;

        case CommonFilterRelation.NotEqual:
          return theDouble != Number;

        case CommonFilterRelation.Less:
          return theDouble < Number;

        case CommonFilterRelation.LessOrEqual:
          return theDouble <= Number;

        case CommonFilterRelation.Greater:
          return theDouble > Number;

        case CommonFilterRelation.GreaterOrEqual:
          return theDouble >= Number;

        default:
          DebugUtils.Fail("Unsupported number filter-relation found: '{0}'", Relation);
          return false;
      }
    }

  }

}
