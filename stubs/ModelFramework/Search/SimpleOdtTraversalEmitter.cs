// Stand-in for the editor's search engine: the start of a search graph, which walks the object tree below a root.
using System;
using System.Collections.Generic;
using Elravo.Models.General;

namespace Elravo.ModelFramework.Search
{
	public class SimpleOdtTraversalEmitter : ISearcherNode
	{
		public Guid RootId { get; set; }

		/// <summary>
		/// The root, then its children depth first, then the input and output pins of a
		/// connectable model; nothing when the root is not in the repository.
		/// </summary>
		internal List<BaseModel> Walk()
		{
			List<BaseModel> result = new List<BaseModel>();
			BaseModel root = ModelRepository.Instance.GetModel(RootId);
			if (root != null)
				Walk(root, result);
			return result;
		}

		private static void Walk(BaseModel aModel, List<BaseModel> aResult)
		{
			aResult.Add(aModel);

			HierarchicalModel hierarchical = aModel as HierarchicalModel;
			if (hierarchical != null)
			{
				foreach (HierarchicalModel child in hierarchical.Children)
					Walk(child, aResult);
			}

			ConnectableModel connectable = aModel as ConnectableModel;
			if (connectable != null)
			{
				aResult.AddRange(connectable.InputPins);
				aResult.AddRange(connectable.OutputPins);
			}
		}
	}
}
