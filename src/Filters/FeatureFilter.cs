/*
 * Matches models by whether their origin template carries given features. Initialize scans every
 * ModelTemplate in the repository once and stores the ids of those whose home features relate to
 * FeatureGuids as Relation asks. IsMatch then reduces each candidate to its origin template Guid
 * and does a single set lookup. Initialize must run before IsMatch, since the template set is only
 * built there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elravo.ModelFramework;
using Elravo.ModelFramework.Search;
using Elravo.Models.General.ModelCustomization;

namespace Elravo.Api.Filters
{
    public class FeatureFilter : FilterBase
    {
        /// <summary>
        /// Ids of templates that pass Relation, rebuilt on each Initialize call.
        /// </summary>
        private HashSet<Guid> mMatchingTemplates;
        private readonly Elravo.Models.General.ModelCustomization.Tools.TraitManager mTraitManager;
        /// <summary>
        /// Answer for candidates that have no usable origin template; true only under
        /// ContainsNonOf, so such models count as having none of the features.
        /// </summary>
        private bool mTerminalResult;

        public CommonFilterRelation Relation { get; set; }

        public List<Guid> FeatureGuids { get; private set; }

        public FeatureFilter()
        {
            mCostClass = EvaluationCostClass.Low;
            mReductionLikelihood = ReductionLikelihood.High;
            FeatureGuids = new List<Guid>();
            mTraitManager = Elravo.Models.General.ModelCustomization.Tools.TraitManager.Instance;
        }

        public override void Initialize()
        {
            base.Initialize();

            // Prepare set of required features
            var searchedFeatureGuidSet = new HashSet<Guid>(FeatureGuids);

            mMatchingTemplates = new HashSet<Guid>();

            foreach (var template in ModelRepository.Instance.GetModels<ModelTemplate>())
            {
                // Relations other than the three set ones add no template, so every candidate with
                // a template then fails. With empty FeatureGuids, ContainsAll and ContainsNonOf
                // accept every template (0 == 0) and ContainsAny accepts none.
                switch (Relation)
                {
                    case CommonFilterRelation.ContainsAll:
                        if (CountFeatures(template, searchedFeatureGuidSet) == searchedFeatureGuidSet.Count)
                        {
                            mMatchingTemplates.Add(template.Id);
                        }
                        break;
                    case CommonFilterRelation.ContainsAny:
                        if (CountFeatures(template, searchedFeatureGuidSet) > 0)
                        {
                            mMatchingTemplates.Add(template.Id);
                        }
                        break;
                    case CommonFilterRelation.ContainsNonOf:
                        if (CountFeatures(template, searchedFeatureGuidSet) == 0)
                        {
                            mMatchingTemplates.Add(template.Id);
                        }
                        break;
                }
            }

            mTerminalResult = Relation == CommonFilterRelation.ContainsNonOf;
        }

        /// <summary>
        /// Counts the distinct home features of the template that are in the set, so two features
        /// sharing one home count once.
        /// </summary>
        private int CountFeatures(ModelTemplate aTemplate, HashSet<Guid> aFeatureSet)
        {
            var found = new HashSet<Guid>();

            foreach (var feature in aTemplate.Features)
            {
                // Each feature is mapped to its home feature first, so FeatureGuids are compared
                // against home feature ids, not the template's own feature ids.
                var homeId = mTraitManager.GetHomeFeature(feature).Id;

                if (aFeatureSet.Contains(homeId))
                {
                    found.Add(homeId);
                }
            }

            return found.Count;
        }

        public override bool IsMatch(BaseModel aCandidate)
        {
            var owner = aCandidate as ICustomizableModel;
            if (owner == null)
            {
                return mTerminalResult;
            }

            var ownerTemplateReference = owner.FeatureStorage.OriginTemplate;
            if (ownerTemplateReference == null)
            {
                return mTerminalResult;
            }
            var ownerTemplateGuid = ownerTemplateReference.Guid;
            if (ownerTemplateGuid == Guid.Empty)
            {
                return mTerminalResult;
            }

            // A template Guid missing from the repository scan is never in the set, so it fails
            // even under ContainsNonOf.
            return mMatchingTemplates.Contains(ownerTemplateGuid);
        }
    }
}
