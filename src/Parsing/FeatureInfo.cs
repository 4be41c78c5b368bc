/*
 * Resolves a field, named by a feature and a trait, against every model template. It finds the one
 * home feature that defines the field, the field's data type, and the templates that carry it. The
 * constructor does all the work and throws ParseException when the feature or trait can't be
 * found. DetectDataType runs once, for the first matching trait, to fill DataType, DataSubType and
 * the enum data. After construction, IsInTemplate answers membership from the collected template
 * set.
 */
using System;
using System.Collections.Generic;
using Elravo.Api.Filters;
using Elravo.ModelFramework;
using Elravo.Models.General.ModelCustomization;
using Elravo.Models.General.ModelCustomization.Tools;
using Elravo.Utils.Exceptions;
using Elravo.Utils.Manifests;

namespace Elravo.Api.Parsing
{
    public class FeatureInfo
    {
        public Guid HomeFeatureGuid { get; private set; }
        public PropertyDataType DataType { get; private set; }
        public PropertyDataSubType DataSubType { get; private set; }
        public string FeatureName { get; private set; }
        public string TraitName { get; private set; }
        public Dictionary<string, Int32> EnumValues { get; private set; }
        public EnumTraitValueDefinition EnumDefinition { get; private set; }

        /// <summary>
        /// Ids of templates whose features include the field's home feature and trait; construction
        /// fails if this set stays empty.
        /// </summary>
        private readonly HashSet<Guid> mTemplatesWithFeature;




        public FeatureInfo(FieldDescriptor aField)
        {
            var manager = TraitManager.Instance;
            mTemplatesWithFeature = new HashSet<Guid>();
            HomeFeatureGuid = Guid.Empty;
            FeatureName = aField.FeatureName;
            TraitName = aField.FieldName;
            // Home features already examined, so each one is name-checked and trait-searched once
            // even when many templates override it.
            var testedFeatures = new HashSet<Guid>();
            foreach (var template in ModelRepository.Instance.GetModels<ModelTemplate>())
            {
                foreach (var featureOverride in template.Features)
                {
                    var homeFeature = manager.GetHomeFeature(featureOverride);
                    // A repeated home feature only adds the template when it is the one already
                    // found; this relies on its first occurrence having set HomeFeatureGuid.
                    if (testedFeatures.Contains(homeFeature.Id))
                    {
                        if (HomeFeatureGuid == homeFeature.Id)
                        {
                            mTemplatesWithFeature.Add(template.Id);
                        }
                        continue;
                    }
                    testedFeatures.Add(homeFeature.Id);
                    if (homeFeature.TechnicalName != aField.FeatureName)
                    {
                        continue;
                    }

                    var found = false;
                    foreach (var traitOverride in featureOverride.Traits)
                    {
                        if (traitOverride.TechnicalName == aField.FieldName)
                        {
                            mTemplatesWithFeature.Add(template.Id);
                            // Only the first match sets the home feature and the data type; a
                            // second, different home feature with the same feature and trait names
                            // ends the application through FatalExit.
                            if (HomeFeatureGuid == Guid.Empty)
                            {
                                HomeFeatureGuid = homeFeature.Id;
                                DetectDataType(traitOverride);
                            }
                            else
                            {
                                ApplicationManifest.Instance.FatalExit("Field '{0}' belongs to more than one home-features!", aField.ToString());
                            }
                            found = true;
                            break;
                        }
                    }

                    // A home feature with the right name but without the trait is an error at
                    // once, even if another template's feature would have it.
                    if (!found)
                    {
                        throw new ParseException(aField.EntryToken, "The property '{1}' does not exist in feature '{0}'", aField.FeatureName, aField.FieldName);
                    }
                }
            }
            // Reached only when no home feature carried the name at all, since a name match
            // without the trait has already thrown.
            if (mTemplatesWithFeature.Count == 0)
            {
                throw new ParseException(aField.EntryToken, "The given feature name '{0}' is unknown", aField.FeatureName);
            }
        }


        private void DetectDataType(TraitOverride aTrait)
        {
            var manager = TraitManager.Instance;
            // The type is decided by the basic-layer trait's id; the small, medium and large text
            // kinds all map to String.
            var basic = manager.GetTraitPerLayer(aTrait, TraitOverride.TraitLayers.BasicTrait);
            if (basic.Id == TraitManager.BasicTraitIds.sSmallTextBasicTraitId)
            {
                DataType = PropertyDataType.String;
                return;
            }
            if (basic.Id == TraitManager.BasicTraitIds.sMediumTextBasicTraitId)
            {
                DataType = PropertyDataType.String;
                return;
            }
            if (basic.Id == TraitManager.BasicTraitIds.sLargeTextBasicTraitId)
            {
                DataType = PropertyDataType.String;
                return;
            }
            if (basic.Id == TraitManager.BasicTraitIds.sBooleanBasicTraitId)
            {
                DataType = PropertyDataType.Boolean;
                return;
            }
            if (basic.Id == TraitManager.BasicTraitIds.sNumberBasicTraitId)
            {
                // Precision starts at 2, and the number is Integer only when it ends up 0; a
                // resolved Precision of 3, for example, gives Float.
                var precision = 2;
                manager.TryToGetResolvedUserMetaData(aTrait, "Precision", TraitOverrideMetaData.MetaDataTypes.Standard, ref precision);
                DataType = precision == 0 ? PropertyDataType.Integer : PropertyDataType.Float;
                return;
            }
            if (basic.Id == TraitManager.BasicTraitIds.sReferenceSlotBasicTraitId)
            {
                DataType = PropertyDataType.RefSlot;
                // Slot and strip differ only in DataType; both mark their values as model
                // dependencies.
                DataSubType = PropertyDataSubType.ModelDependency;
                return;
            }
            if (basic.Id == TraitManager.BasicTraitIds.sReferenceStripBasicTraitId)
            {
                DataType = PropertyDataType.RefStrip;
                DataSubType = PropertyDataSubType.ModelDependency;
                return;
            }
            if (basic.Id == TraitManager.BasicTraitIds.sEnumBasicTraitId)
            {
                DataType = PropertyDataType.Enum;
                EnumTraitValueDefinition enumDef = null;
                // An enum trait must resolve a Definition; otherwise a plain Exception is thrown
                // rather than a ParseException.
                if (!manager.TryToGetResolvedUserMetaData(aTrait, "Definition", TraitOverrideMetaData.MetaDataTypes.Standard, ref enumDef))
                {
                    throw new Exception("Failed to retrieve Enum values");
                }
                EnumDefinition = enumDef;
                EnumValues = new Dictionary<string, int>();
                // Maps each entry's technical name to its value; a repeated name keeps the last
                // entry's value.
                foreach (var entry in EnumDefinition.Entries)
                {
                    EnumValues[entry.TechnicalName] = entry.Value;
                }
            }
            else
            {
                // Reached for any basic trait id not matched above, since every earlier branch
                // returns.
                throw new Exception("Unsupported trait-type found");
            }
        }


        public bool IsInTemplate(Guid aTemplateGuid)
        {
            return mTemplatesWithFeature.Contains(aTemplateGuid);
        }
    }
}
