// Stand-in for the editor's undo/redo order manager: only the flag that tells the views that the model changed.
namespace Elravo.Wpf.Framework.Commands
{
	public class OrderManager
	{
		private static readonly OrderManager sInstance = new OrderManager();

		public static OrderManager Instance
		{
			get { return sInstance; }
		}

		/// <summary>
		/// Set after a script changed the model, so the editor refreshes its views.
		/// </summary>
		public bool IsNotAtCheckPointOverride { get; set; }
	}
}
