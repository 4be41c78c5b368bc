// Stand-in for the editor's assets: whether an asset's file is there.
namespace Elravo.Models.Assets
{
	public enum AssetState
	{
		Missing,
		Present
	}
}
