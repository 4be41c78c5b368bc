// Stand-in for the editor's object model: a typed reference to a model, resolved through the repository.
using System;

namespace Elravo.ModelFramework
{
	public class ModelReference<T> : IModelReference where T : BaseModel
	{
		public ModelReference(Guid aGuid)
		{
			Guid = aGuid;
		}

		public Guid Guid { get; private set; }

		public T Model
		{
			get { return ModelRepository.Instance.GetModel(Guid) as T; }
		}

		public BaseModel BaseModel
		{
			get { return Model; }
		}

		public Type ModelType
		{
			get { return typeof(T); }
		}

		public IModelReference Clone(Guid aGuid)
		{
			return new ModelReference<T>(aGuid);
		}
	}
}
