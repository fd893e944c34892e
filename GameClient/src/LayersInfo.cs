/*
 * Named layer numbers as plain ints; build masks with 1 << layer.
 */
namespace GameClient
{
	public static class LayersInfo
	{
		public const int Default = 0; //Unity default layer
		public const int Weapon = 8;
		public const int Nick = 11;
		public const int Character = 12;
		public const int Ragdoll = 13;
	}
}
