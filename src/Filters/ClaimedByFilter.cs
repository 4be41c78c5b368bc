/*
 * Matches business models by the lock state of their project partition. Initialize copies every
 * locking state from the LockManager's strategy into lookup tables, and IsMatch answers only from
 * that copy, so locks taken or released later are not seen until Initialize runs again. Owner
 * names and the configured LockerNames are both lowercased, and the name list is sorted so
 * CheckPartition can binary-search it. Deinitialize drops the copy but keeps Relation, LockerNames
 * and LockerGuids for the next run.
 */
using System;
using System.Collections.Generic;
using Elravo.ModelFramework;
using Elravo.ModelFramework.Locking;
using Elravo.ModelFramework.ProjPartitioning;
using Elravo.ModelFramework.Search;

namespace Elravo.Api.Filters
{
    public class ClaimedByFilter : FilterBase
    {
        #region Sub-Types

        /// <summary>
        /// Chooses the test in IsMatch; AnyOf and NoneOf both first require the partition to have
        /// an owner, so an unlocked partition fails both.
        /// </summary>
        public enum CheckType
        {
            Me,
            NoOne,
            AnyOne,
            AnyOf,
            NoneOf
        }

        #endregion

        #region Fields

        /// <summary>
        /// Lowercased owner name per partition id; only partitions whose owner is non-empty appear
        /// here.
        /// </summary>
        private readonly Dictionary<Guid, String> mPartitionsByLocker;

        /// <summary>
        /// Every locking state from the copy, keyed by partition id and including those with no
        /// owner; the Me check reads LockedByMe from it.
        /// </summary>
        private readonly Dictionary<Guid, ILockingState> mPartitionsByLockerId;

        /// <summary>
        /// Lowercased, non-empty entries of LockerNames, kept sorted because CheckPartition finds
        /// names with BinarySearch.
        /// </summary>
        private readonly List<String> mInternalLockerNames;

        /// <summary>
        /// Partition ids whose owner is non-empty; AnyOne, NoOne, AnyOf and NoneOf all test
        /// membership here.
        /// </summary>
        private readonly HashSet<Guid> mLockedPartitions; 

        #endregion

        #region Properties

        public CheckType Relation { get; set; }

        public HashSet<String> LockerNames { get; private set; }

        public HashSet<Guid> LockerGuids { get; private set; }

        #endregion

        public ClaimedByFilter()
        {
            mCostClass = EvaluationCostClass.Constant;
            mReductionLikelihood = ReductionLikelihood.Strongest;
            mPartitionsByLocker = new Dictionary<Guid, String>();
            LockerNames = new HashSet<String>();
            LockerGuids = new HashSet<Guid>();
            mInternalLockerNames = new List<string>();
            mPartitionsByLockerId = new Dictionary<Guid, ILockingState>();
            mLockedPartitions = new HashSet<Guid>();
        }

        #region Implementation of FilterBase

        public override void Initialize()
        {
            // Clearing first makes Initialize repeatable; without it a partition unlocked since
            // the previous run would still count as locked.
            mPartitionsByLocker.Clear();
            mInternalLockerNames.Clear();
            mPartitionsByLockerId.Clear();
            mLockedPartitions.Clear();
            foreach (var lockingState in LockManager.Instance.LockingStrategy.GetLockingStates())
            {
                var partitionGuid = lockingState.PartitionGuid;
                // Indexer assignment replaces, so if two states name the same partition the later
                // one wins.
                mPartitionsByLockerId[partitionGuid] = lockingState;
                if (!String.IsNullOrEmpty(lockingState.Owner))
                {
                    mLockedPartitions.Add(partitionGuid);
                    // Lowercasing here and for LockerNames makes name matching case-insensitive:
                    // an owner "Admin" and a LockerNames entry "ADMIN" both become "admin".
                    mPartitionsByLocker[partitionGuid] = lockingState.Owner.ToLowerInvariant();
                }
            }
            foreach (var lockerName in LockerNames)
            {
                if (!String.IsNullOrEmpty(lockerName))
                {
                    mInternalLockerNames.Add(lockerName.ToLowerInvariant());
                }
            }
            // Sort and BinarySearch both use the default string comparer; searching an unsorted
            // list could miss names that are present.
            mInternalLockerNames.Sort();
            base.Initialize();
        }

        public override void Deinitialize()
        {
            mPartitionsByLocker.Clear();
            mInternalLockerNames.Clear();
            mPartitionsByLockerId.Clear();
            mLockedPartitions.Clear();
            base.Deinitialize();
        }

        /// <summary>
        /// Checks if the passed candidate matches this filter or not.
        /// Do not override if you don't have a decent reason...
        /// </summary>
        /// <param name="aCandidate">The candidate that the filter should test.</param>
        /// <returns>True if the candidate matches.</returns>
        public override bool IsMatch(BaseModel aCandidate)
        {
            var candidate = aCandidate as BusinessModel;
            if (candidate == null)
            {
                return false;
            }

            var partition = candidate.ProjPartitionModel.Model;
            if (partition == null)
            {
                return false;
            }

            switch (Relation)
            {
                case CheckType.Me:
                    ILockingState state;
                    // A partition with a recorded state matches if LockedByMe is set, whether or
                    // not it has an owner; a partition with no state never matches.
                    return mPartitionsByLockerId.TryGetValue(partition.Id, out state) && state.LockedByMe;
                case CheckType.AnyOne:
                    return mLockedPartitions.Contains(partition.Id);
                case CheckType.NoOne:
                    return !mLockedPartitions.Contains(partition.Id);
                case CheckType.AnyOf:
                    return mLockedPartitions.Contains(partition.Id) && this.CheckPartition(partition);
                case CheckType.NoneOf:
                    return mLockedPartitions.Contains(partition.Id) && !this.CheckPartition(partition);
                default:
                    return false;
            }
        }

        #endregion

        private Boolean CheckPartition(ProjPartitionModel aPartition)
        {
            // A partition matches when its id is among the GUIDs or its owner among the names.
            if (LockerGuids.Contains(aPartition.Id))
            {
                return true;
            }

            String lockerName;
            // Partitions without a recorded owner cannot match by name.
            if (!mPartitionsByLocker.TryGetValue(aPartition.Id, out lockerName))
            {
                return false;
            }
            // BinarySearch returns the index when found and a negative value otherwise, so result
            // >= 0 means the owner is one of the listed names.
            Int32 result = mInternalLockerNames.BinarySearch(lockerName);

            return result >= 0;
        }
    }
}
