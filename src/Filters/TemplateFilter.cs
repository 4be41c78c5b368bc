/*
 * Filters models by the template they were created from. Customizable models supply
 * FeatureStorage.OriginTemplate.Guid, and every other model is given Guid.Empty. IsSet and
 * IsNotSet test that Guid against Guid.Empty. The other relations compare it with TemplateGuids in
 * the same way ObjectTypeFilter compares types.
 */
using System;
using System.Collections.Generic;
using Elravo.ModelFramework;
using Elravo.ModelFramework.Search;
using Elravo.Models.General.ModelCustomization;
using Elravo.Utils.StaticUtils;

namespace Elravo.Api.Filters
{
    /// <summary>
    /// Matches the candidate's origin template against TemplateGuids; a candidate that can't be
    /// customized counts as having no template.
    /// </summary>
    public class TemplateFilter : FilterBase
    {
        public CommonFilterRelation Relation { get; set; }

        public List<Guid> TemplateGuids { get; private set; }

        public TemplateFilter()
        {
            mCostClass = EvaluationCostClass.Low;
            mReductionLikelihood = ReductionLikelihood.High;
            TemplateGuids = new List<Guid>();
        }

        public override bool IsMatch(BaseModel aCandidate)
        {
            var owner = aCandidate as ICustomizableModel;
            // A model that cannot be customized gets Guid.Empty. It therefore matches IsNotSet
            // and, for example, ContainsNonOf with any list that lacks Guid.Empty.
            Guid theTemplateGuid = owner == null ? Guid.Empty : owner.FeatureStorage.OriginTemplate.Guid;

            switch (Relation)
            {
                case CommonFilterRelation.IsSet:
                    return theTemplateGuid != Guid.Empty;
                case CommonFilterRelation.IsNotSet:
                    return theTemplateGuid == Guid.Empty;
                case CommonFilterRelation.Equal:
                    // Equal and NotEqual read only TemplateGuids[0] and need at least one entry.
                    return theTemplateGuid == TemplateGuids[0];
                case CommonFilterRelation.NotEqual:
                    return theTemplateGuid != TemplateGuids[0];
                case CommonFilterRelation.ContainsAny:
                    return TemplateGuids.Contains(theTemplateGuid);
                case CommonFilterRelation.ContainsNonOf:
                    return !TemplateGuids.Contains(theTemplateGuid);
                default:
                    DebugUtils.Fail("Unsupported template filter-relation found: '{0}'", Relation);
                    return false;
            }
        }
    }
}
