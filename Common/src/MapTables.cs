/*
 * Holds the map catalogue: a table of map names, plus tables giving each map a maximum player
 * count and a required player level.
 */
namespace Common
{
	public class MapTables : ES.TableSet<MapTables>
	{
		public ES.Table<Map> map;
		public ES.Table<MapMaxPlayers> mapMaxPlayers;
		public ES.Table<MapRequiredPlayerLevel> mapRequiredPlayerLevel;
	}

	public struct Map : ES.IComponent
	{
		public string name;
	}

	public struct MapRequiredPlayerLevel : ES.IComponent
	{
		public int level;
	}

	public struct MapMaxPlayers : ES.IComponent
	{
		public int count;
	}
}
