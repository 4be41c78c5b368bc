// Stand-in for the editor's locking: reports the claims on the partitions of the open project.
using System;
using System.Collections.Generic;
using Elravo.ModelFramework.ProjPartitioning;

namespace Elravo.ModelFramework.Locking
{
	public class LockingStrategy
	{
		private readonly LockManager mManager;

		internal LockingStrategy(LockManager aManager)
		{
			mManager = aManager;
		}

		/// <summary>
		/// One state per partition in the repository.
		/// </summary>
		public List<ILockingState> GetLockingStates()
		{
			List<ILockingState> states = new List<ILockingState>();
			foreach (ProjPartitionModel partition in ModelRepository.Instance.GetModels<ProjPartitionModel>())
				states.Add(new LockingState(partition.Id, partition.Owner ?? string.Empty, mManager.IsCurrentUser(partition.Owner)));
			return states;
		}

		private class LockingState : ILockingState
		{
			public LockingState(Guid aPartitionGuid, string aOwner, bool aLockedByMe)
			{
				PartitionGuid = aPartitionGuid;
				Owner = aOwner;
				LockedByMe = aLockedByMe;
			}

			public Guid PartitionGuid { get; private set; }

			public string Owner { get; private set; }

			public bool LockedByMe { get; private set; }
		}
	}
}
