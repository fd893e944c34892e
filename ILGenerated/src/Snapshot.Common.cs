/*
 * Blends six tables of two GameStateTables snapshots using one fraction. Each TableSet is cast to
 * GameStateTables, and each pair of matching tables goes to ES.TableInterpolator.Interpolate in a
 * fixed order.
 */
using ES;
using Common.Game;

namespace ILGenerated
{
    public static partial class ILGenerated
    {
        /// <summary>
        /// Only aiming, bodyVelocity, jumpCooldown, look, shootCooldown and transformation are
        /// passed here. fraction reaches every call unchanged, so any range limits are those that
        /// Interpolate enforces.
        /// </summary>
        public static void DoInterpolate
        (
        ES.TableSet<Common.Game.GameStateTables> snapshotA,
        ES.TableSet<Common.Game.GameStateTables> snapshotB,
        float fraction
        )
        {
            ES.TableInterpolator.Interpolate<Common.Game.Aiming>(((Common.Game.GameStateTables)snapshotA).aiming, ((Common.Game.GameStateTables)snapshotB).aiming, fraction);
            ES.TableInterpolator.Interpolate<Common.Game.BodyVelocity>(((Common.Game.GameStateTables)snapshotA).bodyVelocity, ((Common.Game.GameStateTables)snapshotB).bodyVelocity, fraction);
            ES.TableInterpolator.Interpolate<Common.Game.JumpCooldown>(((Common.Game.GameStateTables)snapshotA).jumpCooldown, ((Common.Game.GameStateTables)snapshotB).jumpCooldown, fraction);
            ES.TableInterpolator.Interpolate<Common.Game.Look>(((Common.Game.GameStateTables)snapshotA).look, ((Common.Game.GameStateTables)snapshotB).look, fraction);
            ES.TableInterpolator.Interpolate<Common.Game.ShootCooldown>(((Common.Game.GameStateTables)snapshotA).shootCooldown, ((Common.Game.GameStateTables)snapshotB).shootCooldown, fraction);
            ES.TableInterpolator.Interpolate<Common.Game.Transformation>(((Common.Game.GameStateTables)snapshotA).transformation, ((Common.Game.GameStateTables)snapshotB).transformation, fraction);
        }

    }
}
