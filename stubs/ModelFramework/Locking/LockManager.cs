// Stand-in for the editor's locking: a user may edit a business model only while holding the claim on its partition.
using System;
using Elravo.ModelFramework.ProjPartitioning;

namespace Elravo.ModelFramework.Locking
{
	public class LockManager
	{
		private static readonly LockManager sInstance = new LockManager();

		private LockManager()
		{
			CurrentUser = Environment.UserName;
			LockingStrategy = new LockingStrategy(this);
		}

		public static LockManager Instance
		{
			get { return sInstance; }
		}

		/// <summary>
		/// The name of the user working in the editor.
		/// </summary>
		public string CurrentUser { get; set; }

		public LockingStrategy LockingStrategy { get; private set; }

		/// <summary>
		/// Claims aPartition for aUser, as that user does in the editor. Fails, returning false,
		/// when another user holds it.
		/// </summary>
		public bool Claim(ProjPartitionModel aPartition, string aUser)
		{
			if (!string.IsNullOrEmpty(aPartition.Owner) && !string.Equals(aPartition.Owner, aUser, StringComparison.OrdinalIgnoreCase))
				return false;

			aPartition.Owner = aUser;
			return true;
		}

		/// <summary>
		/// True only when the current user holds the claim on the model's partition.
		/// </summary>
		public bool IsAcquired(BaseModel aModel)
		{
			BusinessModel business = aModel as BusinessModel;
			if (business == null)
				return false;

			ProjPartitionModel partition = business.ProjPartitionModel.Model;
			return partition != null && IsCurrentUser(partition.Owner);
		}

		internal bool IsCurrentUser(string aUser)
		{
			return !string.IsNullOrEmpty(aUser) && string.Equals(aUser, CurrentUser, StringComparison.OrdinalIgnoreCase);
		}
	}
}
