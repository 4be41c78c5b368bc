// Stand-in for the editor's object model: a user's folder of journeys.
using Elravo.Models.General;

namespace Elravo.Models.Journeys
{
	public class JourneysUserFolder : UserFolder
	{
	}
}
