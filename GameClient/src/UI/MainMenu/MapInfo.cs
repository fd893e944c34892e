/*
 * Map name with a level requirement; defaults are null and zero.
 */
namespace GameClient.UI.MainMenu
{
	public struct MapInfo
	{
		public string name;
		public int levelRequirement;
	}
}
