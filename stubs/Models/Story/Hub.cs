// Stand-in for the editor's object model: a node where several flow paths meet.
using Elravo.Models.General;

namespace Elravo.Models.Story
{
	public class Hub : ConnectableModel
	{
	}
}
