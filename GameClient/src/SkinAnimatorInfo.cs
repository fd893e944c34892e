/*
 * Animator parameter names kept as constants; Unity matches them as exact, case-sensitive strings,
 * so mixed casing such as IsMoving and isCrouch must stay exactly as written.
 */
namespace GameClient
{
	public static class SkinAnimatorInfo
	{
		public const string MoveParameter = "IsMoving";

		public const string CrouchParameter = "isCrouch";

		public const string JumpParameter = "isJump";

		public const string LandingParameter = "isLanding";

		public const string ReloadingParameter = "IsReload";

		public const string GrenadeParameter = "IsGrenade";

		public const string ShootParameter = "IsShoot";

		public const string DeadParameter = "IsDead";

		public const string MoveSpeedParameter = "Vertical";

		public const string InputMagnitude = "InputMagnitude";
	}
}
