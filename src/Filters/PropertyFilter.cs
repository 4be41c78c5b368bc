/*
 * Filters models by the reference value found at a property's FieldDescriptor. The slot filter
 * handles one reference and the strip filter handles a list of them. Each IsMatch reads the
 * candidate's value through ModelTypeRegistry and resolves each reference to a Guid with
 * GetObjectGuid. It then compares that Guid with ObjectGuids under the chosen Relation. Initialize
 * must run after ObjectGuids and Relation are filled and before any IsMatch call, because it
 * caches the first Guid, the lookup set and the answer for a missing value.
 * ApiSupportedModelFilter is separate: it keeps any model whose runtime type the registry knows.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Elravo.Api.Parsing;
using Elravo.ModelFramework;
using Elravo.ModelFramework.Search;
using Elravo.Models.General.ModelCustomization;
using Elravo.Utils.StaticUtils;

namespace Elravo.Api.Filters
{
    /// <summary>
    /// Base for filters that test a single property: Field says where the candidate's value is read
    /// and Relation says how it is compared.
    /// </summary>
    public abstract class PropertyFilter : FilterBase
    {
        public FieldDescriptor Field { get; set; }
        public CommonFilterRelation Relation { get; set; }
    }


    public abstract class ReferencePropertyFiler : PropertyFilter
    {
        // ReSharper disable once InconsistentNaming
        public List<System.Guid> ObjectGuids { get; private set; }

        protected ReferencePropertyFiler()
        {
            mCostClass = EvaluationCostClass.ExpensiveScan;
            mReductionLikelihood = ReductionLikelihood.NotIntended;
            ObjectGuids = new List<System.Guid>();
        }

        // ReSharper disable once InconsistentNaming
        protected System.Guid GetObjectGuid(object aValue)
        {
            // Tries three shapes in order: ModelDependency gives its CurrentModel's Guid, then
            // IModelReference gives its Guid, then BaseModel gives its Id. The first that fits
            // wins, and anything else gives Guid.Empty, which the filters read as no reference.
            var dependency = aValue as ModelDependency;
            if (dependency != null)
            {
                return dependency.CurrentModel.Guid;
            }
            var reference = aValue as IModelReference;
            if (reference != null)
            {
                return reference.Guid;
            }
            var model = aValue as BaseModel;
            if (model != null)
            {
                return model.Id;
            }
            return System.Guid.Empty;
        }
    }


    /// <summary>
    /// Matches a property that holds a single reference.
    /// </summary>
    public class RefSlotPropertyFilter : ReferencePropertyFiler
    {
        /// <summary>
        /// First entry of ObjectGuids, or Guid.Empty when the list is empty; with ObjectGuids {A,
        /// B}, Equal matches only A.
        /// </summary>
        private System.Guid mPrimaryObjectGuid;
        private bool mTerminalResult;


        public override void Initialize()
        {
            mPrimaryObjectGuid = ObjectGuids.Count > 0 ? ObjectGuids.First() : System.Guid.Empty;
            // A missing value counts as a match only for IsNotSet and the negative relations, since
            // an absent reference can't equal or contain anything.
            mTerminalResult = Relation == CommonFilterRelation.NotEqual || Relation == CommonFilterRelation.ContainsNonOf || Relation == CommonFilterRelation.IsNotSet;
            base.Initialize();
        }


        public override bool IsMatch(BaseModel aCandidate)
        {
            // A null value returns the answer cached by Initialize; a non-null value that resolves
            // to Guid.Empty still goes through the switch, so IsNotSet is true in both cases.
            var value = ModelTypeRegistry.GetModelValue(aCandidate, Field);
            if (value == null)
            {
                return mTerminalResult;
            }
            var objectGuid = GetObjectGuid(value);
            switch (Relation)
            {
                case CommonFilterRelation.IsSet:
                    return objectGuid != System.Guid.Empty;

                case CommonFilterRelation.IsNotSet:
                    return objectGuid == System.Guid.Empty;

                // With an empty ObjectGuids the primary Guid is Empty, so Equal then matches only
                // values that resolve to no reference.
                case CommonFilterRelation.Equal:
                    return objectGuid == mPrimaryObjectGuid;

                case CommonFilterRelation.NotEqual:
                    return objectGuid != mPrimaryObjectGuid;

                // Linear scan of ObjectGuids; when nothing matches, the break falls through to the
                // final return false.
                case CommonFilterRelation.ContainsAny:
                    if (objectGuid == System.Guid.Empty)
                    {
                        return false;
                    }
                    foreach (var guid in ObjectGuids)
                    {
                        if (objectGuid == guid)
                        {
                            return true;
                        }
                    }
                    break;

                // A value that resolves to no Guid counts as containing none of the searched
                // references.
                case CommonFilterRelation.ContainsNonOf:
                    if (objectGuid == System.Guid.Empty)
                    {
                        return true;
                    }
                    foreach (var guid in ObjectGuids)
                    {
                        if (objectGuid == guid)
                        {
                            return false;
                        }
                    }
                    return true;

                // Relations not handled here, such as ContainsAll, are reported through
                // DebugUtils.Fail and then give false.
                default:
                    DebugUtils.Fail("Unsupported reference slot filter-relation found: '{0}'", Relation);
                    break;
            }
            return false;
        }
    }


    /// <summary>
    /// Matches a property holding a list of references; it inherits GetObjectGuid but replaces
    /// IsMatch completely.
    /// </summary>
    public class RefStripPropertyFilter : RefSlotPropertyFilter
    {
        /// <summary>
        /// ObjectGuids as a set, for quick lookups in the Contains cases; duplicates collapse here,
        /// while PairsOneForOne works on the list and keeps them.
        /// </summary>
        private HashSet<System.Guid> mObjectSet;
        /// <summary>
        /// This field hides the base class's field of the same name; it is the answer for a null
        /// value, true for NotEqual and ContainsNonOf.
        /// </summary>
        private bool mTerminalResult;


        public override void Initialize()
        {
            mObjectSet = new HashSet<System.Guid>(ObjectGuids);
            // Unlike the slot filter, IsNotSet gets false here for a null value.
            mTerminalResult = Relation == CommonFilterRelation.NotEqual || Relation == CommonFilterRelation.ContainsNonOf;
            // The base call sets the slot filter's own private mTerminalResult and
            // mPrimaryObjectGuid, which this class's IsMatch never reads.
            base.Initialize();
        }


        public override bool IsMatch(BaseModel aCandidate)
        {
            var value = ModelTypeRegistry.GetModelValue(aCandidate, Field);
            if (value == null)
            {
                return mTerminalResult;
            }

            IList strip;
            // The collection type is unwrapped to its ModelDependencies list; any other value must
            // itself be an IList, otherwise the candidate fails under every relation.
            if (value is ReferenceStripTraitValueModelDependencyCollection)
            {
                strip = ((ReferenceStripTraitValueModelDependencyCollection)value).ModelDependencies; 
            }
            else
            {
                strip = value as IList;
            }
            if (strip == null)
            {
                return false;
            }

            switch (Relation)
            {
                // Equal needs the same Guids with the same repeat counts, in any order.
                case CommonFilterRelation.Equal:
                    return PairsOneForOne(strip);

                case CommonFilterRelation.NotEqual:
                    // Basically the opposite of CommonFilterRelation.Equal
                    return !PairsOneForOne(strip);


                case CommonFilterRelation.ContainsAny:
                {
                    // There has to be an intersection between search-set and candidate set
                    foreach (var t in strip)
                    {
                        // An entry that resolves to Guid.Empty is found only if ObjectGuids itself
                        // holds Guid.Empty; the same holds in the ContainsNonOf loop.
                        var objectGuid = GetObjectGuid(t);
                        if (mObjectSet.Contains(objectGuid))
                        {
                            return true;
                        }
                    }
                    return false;
                }


                case CommonFilterRelation.ContainsNonOf:
                {
                    // The candidate set has to be provably NOT have any intersection with the search-set
                    foreach (var t in strip)
                    {
                        var objectGuid = GetObjectGuid(t);
                        if (mObjectSet.Contains(objectGuid))
                        {
                            return false;
                        }
                    }
                    return true;
                }


                case CommonFilterRelation.ContainsAll:
                {
                    // The candidate set has to be a super-set of the search-set
                    var candidateSet = new HashSet<System.Guid>();
                    // Entries without a Guid are dropped. For example, strip [A, A, C] with search
                    // {A, B} builds {A, C}, which intersects to {A}; its count of 1 is below 2, so
                    // there is no match. An empty search set always matches.
                    foreach (var t in strip)
                    {
                        var objectGuid = GetObjectGuid(t);
                        if (objectGuid != System.Guid.Empty)
                        {
                            candidateSet.Add(objectGuid);
                        }
                    }
                    candidateSet.IntersectWith(mObjectSet);
                    return candidateSet.Count == mObjectSet.Count;
                }


                // IsSet and IsNotSet aren't handled for strips; they end here and give false.
                default:
                    DebugUtils.Fail("Unsupported reference slot filter-relation found: '{0}'", Relation);
                    break;
            }
            return false;
        }

        /// <summary>
        /// A one-to-one comparison: each searched Guid pairs with one strip entry, so repeats must
        /// agree too, and an entry without a Guid never pairs.
        /// </summary>
        private bool PairsOneForOne(IList aStrip)
        {
            // Equal lengths come first, then each strip Guid must remove one remaining copy from a
            // working copy of ObjectGuids. For example, [A, A] matches strip [A, A] but not [A,
            // B], since B finds nothing to remove. Because the counts are equal and every removal
            // succeeded, nothing can be left over.
            if (aStrip.Count != ObjectGuids.Count)
            {
                return false;
            }
            var unpaired = new List<System.Guid>(ObjectGuids);
            foreach (var t in aStrip)
            {
                var  objectGuid = GetObjectGuid(t);
                if (objectGuid == System.Guid.Empty)
                {
                    return false;
                }
                if (!unpaired.Remove(objectGuid))
                {
                    return false;
                }
            }
            return true;
        }
    }


    /// <summary>
    /// Keeps any candidate whose runtime type has a descriptor in ModelTypeRegistry, whatever its
    /// property values are.
    /// </summary>
    public class ApiSupportedModelFilter : FilterBase
    {
        public override bool IsMatch(BaseModel aCandidate)
        {
            return ModelTypeRegistry.GetDescriptor(aCandidate.GetType()) != null;
        }
    }
}
