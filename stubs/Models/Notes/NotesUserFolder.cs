// Stand-in for the editor's object model: a user's folder of notes.
using Elravo.Models.General;

namespace Elravo.Models.Notes
{
	public class NotesUserFolder : UserFolder
	{
	}
}
