// Stand-in for the editor's object model: an object to which other objects can be attached.
using Elravo.ModelFramework;

namespace Elravo.Models.General
{
	public interface IAttachmentsHolder
	{
		CustodianObservableList<ModelDependency> Attachments { get; }
	}
}
