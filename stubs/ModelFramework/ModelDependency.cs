// Stand-in for the editor's object model: a reference owned by a model's property (a slot, or one entry of a strip).
using System;

namespace Elravo.ModelFramework
{
	public class ModelDependency
	{
		public ModelDependency(BaseModel aParent, string aParentPropertyName)
		{
			Parent = aParent;
			ParentPropertyName = aParentPropertyName;
			CurrentModel = new ModelReference<BaseModel>(Guid.Empty);
		}

		/// <summary>
		/// The model it points at; an empty Guid when it points nowhere.
		/// </summary>
		public IModelReference CurrentModel { get; set; }

		public BaseModel Parent { get; private set; }

		public string ParentPropertyName { get; private set; }

		/// <summary>
		/// The class a target must be of; null allows any business model.
		/// </summary>
		public Type AllowedType { get; set; }
	}
}
