// Stand-in for the editor's object model: a dialog, whose children are its fragments and connections.
using Elravo.ModelFramework;
using Elravo.ModelFramework.Attributes;
using Elravo.Models.General;

namespace Elravo.Models.Story
{
	public class Dialog : ConnectableModel, IAttachmentsHolder
	{
		public Dialog()
		{
			Attachments = new CustodianObservableList<ModelDependency>();
		}

		[ApiExposedProperty(ReadOnly = true)]
		public CustodianObservableList<ModelDependency> Attachments { get; private set; }
	}
}
