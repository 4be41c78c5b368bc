// Stand-in for the editor's project partitions: a part of the project that one user at a time may claim for editing.
namespace Elravo.ModelFramework.ProjPartitioning
{
	/// <summary>
	/// Kept in the repository, not in the object tree.
	/// </summary>
	public class ProjPartitionModel : BaseModel
	{
		/// <summary>
		/// The user who claimed the partition; null while nobody has. Set through LockManager.Claim.
		/// </summary>
		public string Owner { get; internal set; }
	}
}
