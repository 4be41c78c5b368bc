// Stand-in for the editor's object model: a comment placed in a flow diagram.
namespace Elravo.Models.General
{
	public class Comment : DiagramItem
	{
	}
}
