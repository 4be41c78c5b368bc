// Stand-in for the editor's object model: one line of a dialog, with a speaker's text and stage directions.
using Elravo.ModelFramework.Attributes;
using Elravo.Models.General;

namespace Elravo.Models.Story
{
	public class DialogFragment : ConnectableModel
	{
		private const int PreviewLength = 20;

		[ApiExposedProperty, LocalizedStringModelProperty]
		public string StageDirections { get; set; }

		/// <summary>
		/// The start of the text, as the diagram shows it.
		/// </summary>
		[ApiExposedProperty, CalculatedModelProperty]
		public string PreviewText
		{
			get { return Text == null || Text.Length <= PreviewLength ? Text : Text.Substring(0, PreviewLength) + "..."; }
		}
	}
}
