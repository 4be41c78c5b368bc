// Stand-in for the editor's object model: a reference to a model by its id.
using System;

namespace Elravo.ModelFramework
{
	public interface IModelReference
	{
		Guid Guid { get; }

		/// <summary>
		/// The referenced model, or null when no model has the id.
		/// </summary>
		BaseModel BaseModel { get; }

		/// <summary>
		/// The class the reference may point at.
		/// </summary>
		Type ModelType { get; }

		IModelReference Clone(Guid aGuid);
	}
}
