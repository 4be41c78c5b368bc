// Stand-in for the editor's object model: a user's folder of assets.
using Elravo.Models.General;

namespace Elravo.Models.Assets
{
	public class AssetsUserFolder : UserFolder
	{
	}
}
