/*
 * Pickup component holding the avatar that picked it up, the drop type, the amount and a
 * disappearance time.
 */
namespace Common.Game
{
	using ES;
	using ES.Constraints;

	public enum DropType { Health, Ammo }
	public struct PickupEffect : IComponent
	{
		[Refer("avatar")] public ulong pickuper;
		public DropType type;
		[Size(8)] public uint amount;
		[DontPack] public int dissapearTime;
	}
}
