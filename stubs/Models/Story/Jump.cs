// Stand-in for the editor's object model: a jump to another place of the flow.
using Elravo.Models.General;

namespace Elravo.Models.Story
{
	public class Jump : ConnectableModel
	{
	}
}
