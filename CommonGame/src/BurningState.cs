/*
 * Component, required with "avatar", holding the time burning ends.
 */
namespace Common.Game
{
	using ES;
	using ES.Constraints;

	[Require("avatar")]
	public struct BurningState : IComponent
	{
		[Size(24)] public int endTime;
	}
}
