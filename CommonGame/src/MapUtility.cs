/*
 * Builds the names of companion map assets by appending a fixed suffix to a map name, e.g. arena
 * becomes arena_waypoints; no separator is added and the name is not checked.
 */
namespace Common.Game
{
    public static class MapUtility
    {
        public const string WayPointsNameExtension = "_waypoints";
        public const string MapPointsNameExtension = "_mappoints";
        public const string LaddersNameExtension = "_ladders";

        public static string AddWayPointsNameExtension(string name)
        {
            return name + WayPointsNameExtension;
        }

        public static string AddMapPointsNameExtension(string name)
        {
            return name + MapPointsNameExtension;
        }

        public static string AddLaddersNameExtension(string name)
        {
            return name + LaddersNameExtension;
        }
    }
}
