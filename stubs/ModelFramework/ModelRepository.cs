// Stand-in for the editor's model repository: holds every model of the open project, in the order they were added.
using System;
using System.Collections.Generic;
using System.Linq;
using Elravo.ModelFramework.Utils;

namespace Elravo.ModelFramework
{
	public class ModelRepository
	{
		private static readonly ModelRepository sInstance = new ModelRepository();

		private readonly List<BaseModel> mModels = new List<BaseModel>();
		private readonly Dictionary<Guid, BaseModel> mModelsById = new Dictionary<Guid, BaseModel>();

		public static ModelRepository Instance
		{
			get { return sInstance; }
		}

		/// <summary>
		/// Empties the repository, as closing a project does.
		/// </summary>
		public void Clear()
		{
			mModels.Clear();
			mModelsById.Clear();
		}

		public void Add(BaseModel aModel)
		{
			mModelsById.Add(aModel.Id, aModel);
			mModels.Add(aModel);
		}

		/// <summary>
		/// Hangs aChild below aParent and adds it to the repository. A business model without a
		/// partition takes its parent's.
		/// </summary>
		public T AddChild<T>(HierarchicalModel aParent, T aChild) where T : HierarchicalModel
		{
			BusinessModel business = aChild as BusinessModel;
			BusinessModel businessParent = aParent as BusinessModel;
			if (business != null && businessParent != null && business.ProjPartitionModel.Guid == Guid.Empty)
				business.ProjPartitionModel = businessParent.ProjPartitionModel;

			aChild.Parent = aParent;
			aParent.Children.Add(aChild);
			Add(aChild);
			return aChild;
		}

		/// <summary>
		/// Takes the model, its children and its pins out of the repository and out of its
		/// parent's children; they are no longer sane.
		/// </summary>
		public void Remove(BaseModel aModel)
		{
			HierarchicalModel hierarchical = aModel as HierarchicalModel;
			if (hierarchical != null)
			{
				if (hierarchical.Parent != null)
					hierarchical.Parent.Children.Remove(hierarchical);
				hierarchical.Parent = null;
				hierarchical.IsSane = false;

				foreach (HierarchicalModel child in hierarchical.Children.ToList())
					Remove(child);

				Elravo.Models.General.ConnectableModel connectable = aModel as Elravo.Models.General.ConnectableModel;
				if (connectable != null)
				{
					foreach (BaseModel pin in connectable.InputPins.Concat(connectable.OutputPins))
						Remove(pin);
				}
			}

			if (mModelsById.Remove(aModel.Id))
				mModels.Remove(aModel);
		}

		/// <summary>
		/// Null when no model has that id.
		/// </summary>
		public BaseModel GetModel(Guid aId)
		{
			BaseModel model;
			return mModelsById.TryGetValue(aId, out model) ? model : null;
		}

		public List<T> GetModels<T>() where T : BaseModel
		{
			return mModels.OfType<T>().ToList();
		}

		/// <summary>
		/// Every model whose class is aType or derives from it.
		/// </summary>
		public List<T> GetModels<T>(Type aType) where T : BaseModel
		{
			return mModels.Where(aModel => aType.IsInstanceOfType(aModel)).OfType<T>().ToList();
		}

		/// <summary>
		/// The ids of the models whose technical name is aSystemName; null when there are none.
		/// </summary>
		public List<Guid> GetModelIdsBySystemName(string aSystemName)
		{
			if (string.IsNullOrEmpty(aSystemName))
				return null;

			List<Guid> ids = mModels.Where(aModel => aModel.GetTechnicalName() == aSystemName).Select(aModel => aModel.Id).ToList();
			return ids.Count == 0 ? null : ids;
		}
	}
}
