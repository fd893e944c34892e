/*
 * Holds one table per kind of player input action, plus an entity ID range bounded from 1 for
 * action entities.
 */
using BEPUutilities;
using static Common.Game.Commands;

namespace Common.Game {
// Game action can be just single command, or multiple commands in move.
public class InputActionTables : ES.TableSet<InputActionTables> {
	public ES.Table<PlaceBeacon> placeBeacon;
	public ES.Table<TakeDropAction> takeDropAction;
	public ES.Table<StartChangingWeapon> startChangingWeapon;
	public ES.Table<KnifeAction> knifeAction;
	public ES.Table<Suicide> suicide;
	/// <summary>
	/// throwGrenade and placeMine are the only tables marked with Packets.DontPack.
	/// </summary>
	[Packets.DontPack]
	public ES.Table<ThrowGrenade> throwGrenade;
	[Packets.DontPack]
	public ES.Table<PlaceMine> placeMine;
	public ES.Table<QteAction> qteAction;
	/// <summary>
	/// The lower bound of 1 keeps zero out of the allocated action IDs.
	/// </summary>
	[ES.Range(1, ulong.MaxValue)]
	public ES.EIDRange actionEntity;

	public ES.Table<InputAction> inputAction;
	public ES.Table<MoveAction> moveAction;

	public ES.Table<ChangeBodyState> changeBodyState;
	public ES.Table<ChangeMoveState> changeMoveState;
	public ES.Table<ChangeAimState> changeAimState;
	public ES.Table<StartReloadingWeapon> startReloadingWeapon;
	public ES.Table<CancelReloadingWeapon> cancelReloadingWeapon;
	public ES.Table<ShotAction> shotAction;
}
}
