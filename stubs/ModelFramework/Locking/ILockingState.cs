// Stand-in for the editor's locking: who holds the claim on one partition.
using System;

namespace Elravo.ModelFramework.Locking
{
	public interface ILockingState
	{
		Guid PartitionGuid { get; }

		/// <summary>
		/// Empty when nobody claimed the partition.
		/// </summary>
		string Owner { get; }

		bool LockedByMe { get; }
	}
}
