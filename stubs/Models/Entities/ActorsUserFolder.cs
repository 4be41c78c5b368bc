// Stand-in for the editor's object model: a user's folder of entities.
using Elravo.Models.General;

namespace Elravo.Models.Entities
{
	public class ActorsUserFolder : UserFolder
	{
	}
}
