// Stand-in for the editor's object model: a fragment of the story flow that holds no dialog.
using Elravo.Models.General;

namespace Elravo.Models.Story
{
	public class FlowFragment : ConnectableModel
	{
	}
}
