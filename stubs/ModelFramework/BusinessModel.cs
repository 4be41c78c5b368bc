// Stand-in for the editor's object model: a user-made object, which belongs to one project partition.
using System;
using Elravo.ModelFramework.ProjPartitioning;

namespace Elravo.ModelFramework
{
	public abstract class BusinessModel : HierarchicalModel
	{
		protected BusinessModel()
		{
			ProjPartitionModel = new ModelReference<ProjPartitionModel>(Guid.Empty);
		}

		/// <summary>
		/// The partition whose claim decides who may edit the model.
		/// </summary>
		public ModelReference<ProjPartitionModel> ProjPartitionModel { get; set; }
	}
}
