// Stand-in for the editor's object model: the base of every model object, known by its id.
using System;

namespace Elravo.ModelFramework
{
	public abstract class BaseModel
	{
		protected BaseModel()
		{
			Id = Guid.NewGuid();
		}

		public Guid Id { get; set; }
	}
}
