// Stand-in for the editor's object model: a diagram object with input and output pins that connections join.
using Elravo.ModelFramework;

namespace Elravo.Models.General
{
	public abstract class ConnectableModel : DiagramItem
	{
		protected ConnectableModel()
		{
			InputPins = new CustodianObservableList<Pin>();
			OutputPins = new CustodianObservableList<Pin>();
		}

		public CustodianObservableList<Pin> InputPins { get; private set; }

		public CustodianObservableList<Pin> OutputPins { get; private set; }
	}
}
