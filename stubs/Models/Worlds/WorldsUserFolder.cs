// Stand-in for the editor's object model: a user's folder of locations.
using Elravo.Models.General;

namespace Elravo.Models.Worlds
{
	public class WorldsUserFolder : UserFolder
	{
	}
}
