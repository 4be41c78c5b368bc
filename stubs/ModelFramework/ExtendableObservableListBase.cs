// Stand-in for the editor's model list base: names the static property through which a list type tells its element type.
namespace Elravo.ModelFramework
{
	public static class ExtendableObservableListBase
	{
		/// <summary>
		/// Every model list type has a public static property of this name that returns the
		/// TypeInfo of its elements.
		/// </summary>
		public const string ElementTypeStaticProperty = "StaticElementType";
	}
}
